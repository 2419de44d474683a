/*
 * Bakes IsPlayerInitialized as an enableable component that starts switched off, so the entity
 * counts as uninitialized until the component is enabled.
 */
using Unity.Entities;
using UnityEngine;

public class IsPlayerInitializedAuthoring : MonoBehaviour
{
    public class Baker : Baker<IsPlayerInitializedAuthoring>
    {
        public override void Bake(IsPlayerInitializedAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);

            AddComponent<IsPlayerInitialized>(entity);
            SetComponentEnabled<IsPlayerInitialized>(entity, false);
        }
    }
}
