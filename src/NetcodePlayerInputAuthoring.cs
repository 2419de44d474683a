/*
 * Bakes a zero-initialized NetcodePlayerInput component onto this GameObject's entity, which is
 * baked with dynamic transform usage.
 */
using Unity.Entities;
using UnityEngine;

public class NetcodePlayerInputAuthoring : MonoBehaviour
{
    public class Baker : Baker<NetcodePlayerInputAuthoring>
    {
        public override void Bake(NetcodePlayerInputAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);

            AddComponent<NetcodePlayerInput>(entity);
        }
    }
}
