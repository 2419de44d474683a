/*
 * Scores a ball game across server and client worlds. On the server, each fixed step checks every
 * Ball entity's x position against the end-zone distance. A ball past that distance raises a score
 * held in a server singleton and is destroyed. It also triggers a GameScoreRpc broadcast, plus
 * either a GameOverRpc or a request to spawn the next ball. On clients, each received GameScoreRpc
 * becomes a local OnPointScoredEvent entity. Both systems queue structural changes in a temporary
 * command buffer and play it back after iterating.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;

[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation, WorldSystemFilterFlags.Default)]
[BurstCompile]
internal partial struct GameScoreClientSystem : ISystem
{
    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        var ecb = new EntityCommandBuffer(Allocator.Temp);

        // ReceiveRpcCommandRequest is matched but discarded, so the query only takes GameScoreRpc
        // entities that arrived from the network.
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
            // Destroying the RPC entity keeps the same point from being raised again on the next
            // update.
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
        // The system stays idle until settings exist, and the score singleton created just below
        // meets the second requirement.
        state.RequireForUpdate<GameSettingsSingleton>();
        state.RequireForUpdate<GameScoreServerSingleton>();

        var entityManager = state.EntityManager;
        entityManager.CreateSingleton<GameScoreServerSingleton>();
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        var ecb = new EntityCommandBuffer(Allocator.Temp);
        var gameSettings = SystemAPI.GetSingleton<GameSettingsSingleton>();

        foreach (var (localTransform, entity) in SystemAPI.Query<RefRO<LocalTransform>>().WithAll<Ball>().WithEntityAccess())
        {
            float3 ballPosition = localTransform.ValueRO.Position;
            // A ball scores once it reaches the end-zone distance on either side. With
            // EndZoneDistance 10, x = -10.5 gives 10.5, which is a point for player 2, while x =
            // 9.9 is skipped.
            if (math.abs(ballPosition.x) < gameSettings.EndZoneDistance)
                continue;

            // Past the right end zone is a point for player 1 on the left, past the left one for player 2.
            int playerThatScored = ballPosition.x > 0 ? 1 : 2;
            // Scores are written directly rather than through the buffer. Several balls scoring in
            // one update therefore add up, and the reads below see the new totals.
            var gameScore = SystemAPI.GetSingletonRW<GameScoreServerSingleton>();
            if (playerThatScored == 1)
                gameScore.ValueRW.Player1Score++;
            else
                gameScore.ValueRW.Player2Score++;

            // TargetConnection is left as Entity.Null, so every client gets the point.
            var scoreRpcEntity = ecb.CreateEntity();
            ecb.AddComponent(scoreRpcEntity, new GameScoreRpc
            {
                Player1Score = gameScore.ValueRO.Player1Score,
                Player2Score = gameScore.ValueRO.Player2Score,
                PlayerThatScored = playerThatScored,
                ScorePosition = ballPosition
            });
            ecb.AddComponent(scoreRpcEntity, new SendRpcCommandRequest());

            // The ball is removed only at playback, after the loop finishes.
            ecb.DestroyEntity(entity);

            // With GameOverScore 5, a point taking player 1 from 4 to 5 sends the final scores in
            // a GameOverRpc, and no new ball is queued.
            if (gameScore.ValueRO.Player1Score >= gameSettings.GameOverScore || gameScore.ValueRO.Player2Score >= gameSettings.GameOverScore)
            {
                var gameOverRpcEntity = ecb.CreateEntity();
                ecb.AddComponent(gameOverRpcEntity, new GameOverRpc
                {
                    Player1Score = gameScore.ValueRO.Player1Score,
                    Player2Score = gameScore.ValueRO.Player2Score
                });
                ecb.AddComponent(gameOverRpcEntity, new SendRpcCommandRequest());
            }
            else
            {
                // The next ball is served toward the player who conceded the point.
                var spawnBallEntity = ecb.CreateEntity();
                ecb.AddComponent(spawnBallEntity, new SpawnBallServerEvent
                {
                    PlayerSideToSpawnBall = playerThatScored == 1 ? 2 : 1
                });
            }
        }

        ecb.Playback(state.EntityManager);
    }
}
