/*
 * Bakes a GameServerDataSingleton component with default values onto this GameObject's dynamic
 * entity, so systems can look it up.
 */
using Unity.Entities;
using UnityEngine;

public class GameServerDataAuthoring : MonoBehaviour
{
    public class Baker : Baker<GameServerDataAuthoring>
    {
        public override void Bake(GameServerDataAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);

            AddComponent<GameServerDataSingleton>(entity);
        }
    }
}
