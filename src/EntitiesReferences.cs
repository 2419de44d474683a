/*
 * Component holding the paddle and ball prefabs as Entity references.
 */
using Unity.Entities;
using Unity.NetCode;

public struct EntitiesReferences : IComponentData
{
    public Entity PaddlePrefabEntity;
    public Entity BallPrefabEntity;
}
