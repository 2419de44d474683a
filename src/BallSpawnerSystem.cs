/*
 * Runs on the server while the game is started and spawns balls at the origin moving along the x
 * axis. The first ball appears once, when a shared countdown reaches zero, and gets a random
 * direction. Further balls are spawned for each SpawnBallServerEvent entity, aimed by the side
 * that event names. The prefab and the spawner singleton carry state from one frame to the next,
 * and component writes are deferred to a command buffer that is played back at the end of the
 * update.
 */
using Unity.Entities;
using Unity.Burst;
using Unity.Collections;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using Random = Unity.Mathematics.Random;

[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
[BurstCompile]
[UpdateAfter(typeof(GameScoreServerSystem))]
internal partial struct BallSpawnerSystem : ISystem {
    [BurstCompile]
    public void OnCreate(ref SystemState state){
        // The update stops running until these singletons exist, so the GetSingleton calls below
        // find exactly one match.
        state.RequireForUpdate<EntitiesReferences>();
        state.RequireForUpdate<NetworkStreamInGame>();
        state.RequireForUpdate<GameServerDataSingleton>();
        
        EntityManager entityManager = state.EntityManager;
        // This one entity holds the Spawned flag, which limits the timed spawn to a single ball.
        entityManager.CreateSingleton(new BallSpawnerServerSingleton{});
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state){
        EntitiesReferences entitiesReferences = SystemAPI.GetSingleton<EntitiesReferences>();

        EntityCommandBuffer ecb = new (Allocator.Temp);

        if(SystemAPI.GetSingleton<GameServerDataSingleton>().state != GameServerDataSingleton.State.GameStarted)
            return;

        foreach(RefRW<BallSpawnerServerSingleton> ballSpawnerSingleton in SystemAPI.Query<RefRW<BallSpawnerServerSingleton>>()) {
            RefRW<GameSettingsSingleton> gameSettingsSingleton = SystemAPI.GetSingletonRW<GameSettingsSingleton>();

            // The countdown keeps falling every frame, even after the ball has spawned; only the
            // flag blocks a second spawn.
            gameSettingsSingleton.ValueRW.BallSpawnTimer -= SystemAPI.Time.DeltaTime;

            if(gameSettingsSingleton.ValueRO.BallSpawnTimer <= 0f && ballSpawnerSingleton.ValueRW.Spawned == false) {
                //Instantiate ball
                Entity ballEntity = state.EntityManager.Instantiate(entitiesReferences.BallPrefabEntity);
                Ball ball = state.EntityManager.GetComponentData<Ball>(ballEntity);

                Random ballRandom = ball.Random;
                // With StartSpeed 5, the coin flip gives an x velocity of either 5 or -5.
                float randomDirection = ballRandom.NextBool() ? ball.StartSpeed : -ball.StartSpeed;
                // The advanced state goes back into the prefab, so the next ball draws anew.
                ball.Random = ballRandom;
                state.EntityManager.SetComponentData(entitiesReferences.BallPrefabEntity, ball);
                // The velocity is set only after the prefab write, so the prefab keeps its
                // velocity and receives only the advanced random state.
                ball.LastFrameVelocity = new float3(randomDirection, 0f, 0f);

                ecb.SetComponent(ballEntity, ball);
                ecb.SetComponent(ballEntity, LocalTransform.FromPosition(new float3(0f, 0f, 0f)));
                ecb.SetComponent(ballEntity, new PhysicsVelocity{
                    Linear = new float3(randomDirection, 0f, 0f),
                    Angular = new float3(0f, 0f, 0f)
                });

                ballSpawnerSingleton.ValueRW.Spawned = true;
            }
        }

        foreach(RefRO<SpawnBallServerEvent> spawnBallServerEvent in SystemAPI.Query<RefRO<SpawnBallServerEvent>>()) {
            //Instantiate ball
            Entity ballEntity = state.EntityManager.Instantiate(entitiesReferences.BallPrefabEntity);
            Ball ball = state.EntityManager.GetComponentData<Ball>(ballEntity);

            // Side 1 sends the ball toward negative x; any other value sends it toward positive x.
            float spawnBallDirection = spawnBallServerEvent.ValueRO.PlayerSideToSpawnBall == 1 ? -ball.StartSpeed : ball.StartSpeed;
            ball.LastFrameVelocity = new float3(spawnBallDirection, 0f, 0f);

            ecb.SetComponent(ballEntity, ball);
            ecb.SetComponent(ballEntity, LocalTransform.FromPosition(new float3(0f, 0f, 0f)));
            ecb.SetComponent(ballEntity, new PhysicsVelocity{
                Linear = new float3(spawnBallDirection, 0f, 0f),
                Angular = new float3(0f, 0f, 0f)
            });
        }

        // The entities were instantiated immediately, but their Ball, transform and velocity
        // values take effect only here.
        ecb.Playback(state.EntityManager);
        ecb.Dispose();
    }
}
