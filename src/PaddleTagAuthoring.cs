/*
 * Bakes a PaddleTag component onto this GameObject's dynamic entity, so paddle entities can be
 * matched by queries for PaddleTag.
 */
using Unity.Entities;
using UnityEngine;

public class PaddleTagAuthoring : MonoBehaviour
{
    public class Baker : Baker<PaddleTagAuthoring>
    {
        public override void Bake(PaddleTagAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);

            AddComponent<PaddleTag>(entity);
        }
    }
}
