using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
[BurstCompile]
partial struct GoInGameServerSystem : ISystem
{
    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<EntitiesReferences>();
        state.RequireForUpdate<GameSettingsSingleton>();
        state.RequireForUpdate<GoInGameRequestRpc>();
    }

    public void OnUpdate(ref SystemState state)
    {
        EntityCommandBuffer entityCommandBuffer = new EntityCommandBuffer(Allocator.Temp);
        EntitiesReferences entitiesReferences = SystemAPI.GetSingleton<EntitiesReferences>();
        GameSettingsSingleton gameSettings = SystemAPI.GetSingleton<GameSettingsSingleton>();

        int playersInGame = state.EntityManager.CreateEntityQuery(typeof(NetworkStreamInGame)).CalculateEntityCount();

        foreach (var (receiveRpcCommandRequest, entity) in SystemAPI.Query<RefRO<ReceiveRpcCommandRequest>>()
                     .WithAll<GoInGameRequestRpc>()
                     .WithEntityAccess())
        {
            Entity connection = receiveRpcCommandRequest.ValueRO.SourceConnection;
            entityCommandBuffer.AddComponent<NetworkStreamInGame>(connection);

            // The first player in game plays on the left, the second on the right.
            float paddleX = playersInGame == 0 ? -gameSettings.PaddleSpawnDistance : gameSettings.PaddleSpawnDistance;
            playersInGame++;

            Entity paddleEntity = state.EntityManager.Instantiate(entitiesReferences.PaddlePrefabEntity);
            entityCommandBuffer.SetComponent(paddleEntity, LocalTransform.FromPosition(new float3(paddleX, 0f, 0f)));
            entityCommandBuffer.AddComponent(paddleEntity, new GhostOwner
            {
                NetworkId = SystemAPI.GetComponent<NetworkId>(connection).Value
            });

            entityCommandBuffer.DestroyEntity(entity);
        }

        entityCommandBuffer.Playback(state.EntityManager);
    }
}
