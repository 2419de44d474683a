/*
 * Bakes references to the paddle and ball prefabs into an EntitiesReferences component, so systems
 * can reach them as entity prefabs.
 */
using Unity.Entities;
using UnityEngine;

public class EntitiesReferencesAuthoring : MonoBehaviour
{
    public GameObject PaddlePrefabGameObject;
    public GameObject BallPrefabGameObject;

    public class Baker : Baker<EntitiesReferencesAuthoring>
    {
        public override void Bake(EntitiesReferencesAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);

            AddComponent(entity, new EntitiesReferences
            {
                PaddlePrefabEntity = GetEntity(authoring.PaddlePrefabGameObject, TransformUsageFlags.Dynamic),
                BallPrefabEntity = GetEntity(authoring.BallPrefabGameObject, TransformUsageFlags.Dynamic)
            });
        }
    }
}
