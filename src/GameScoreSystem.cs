using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation, WorldSystemFilterFlags.Default)]
[BurstCompile]
internal partial struct GameScoreClientSystem : ISystem
{
    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        // Structural changes are not allowed during query iteration, so they are recorded here and
        // applied after the loop.
        var ecb = new EntityCommandBuffer(Allocator.Temp);

        foreach (var (
                     _,
                     rpc,
                     entity) in SystemAPI.Query<RefRO<ReceiveRpcCommandRequest>, RefRO<GameScoreRpc>>()
                     .WithEntityAccess())
        {
            var newEntity = ecb.CreateEntity();

            ecb.AddComponent(newEntity,
                new OnPointScoredEvent
                {
                    Player1Score = rpc.ValueRO.Player1Score,
                    Player2Score = rpc.ValueRO.Player2Score,
                    PlayerThatScored = rpc.ValueRO.PlayerThatScored,
                    ScorePosition = rpc.ValueRO.ScorePosition
                });
            // Destroying the request entity consumes the RPC, so each score message raises one
            // event rather than one per update.
            ecb.DestroyEntity(entity);
        }
        
        ecb.Playback(state.EntityManager);
    }
}

[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation, WorldSystemFilterFlags.Default)]
[UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
[BurstCompile]
internal partial struct GameScoreServerSystem : ISystem
{
    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<GameSettingsSingleton>();
        state.RequireForUpdate<GameScoreServerSingleton>();

        var entityManager = state.EntityManager;
        // This creates the required singleton, so GameSettingsSingleton is what gates updates.
        entityManager.CreateSingleton<GameScoreServerSingleton>();
    }
}
