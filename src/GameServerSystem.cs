/*
 * Runs only in the server world and drives the match lifecycle: it starts the game once two
 * clients are in game, and it settles rematch requests. Structural changes go through one
 * temporary command buffer that plays back at the end of each update, so queries made during the
 * update see the world as it was before any of them. A rematch needs requests from two different
 * connections. The first is stored as a RematchPlayer entity; the second resets scores, the ball
 * spawner, the spawn timer and paddle positions, then sends a RematchRpc to clients.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;

[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
[BurstCompile]
partial struct GameServerSystem : ISystem
{
    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        // The system does not update until an EntitiesReferences singleton exists.
        state.RequireForUpdate<EntitiesReferences>();
    }

    public void OnUpdate(ref SystemState state)
    {
        EntityCommandBuffer ecb = new EntityCommandBuffer(Allocator.Temp);

        // GetSingletonRW needs exactly one GameServerDataSingleton entity, and writes through
        // ValueRW change the component at once rather than through the command buffer.
        var gameServer = SystemAPI.GetSingletonRW<GameServerDataSingleton>();
        
        // check for connection...
        if (gameServer.ValueRO.state == GameServerDataSingleton.State.WaitingForPlayers)
        {
            EntityQuery connectedClients = state.EntityManager.CreateEntityQuery(typeof(NetworkStreamInGame));
            // This fires once, because the state then leaves WaitingForPlayers and is never set back
            // here.
            if (connectedClients.CalculateEntityCount() == 2)
            {
                gameServer.ValueRW.state = GameServerDataSingleton.State.GameStarted;
                NativeArray<Entity> playerEntitiesInGame = connectedClients.ToEntityArray(Allocator.Temp);
            
                for (int i = 0; i < playerEntitiesInGame.Length; i++)
                {
                    Entity startGameRpcEntity = ecb.CreateEntity();
                    // Ids follow query order, so the first connection in the array becomes player
                    // 1 and the second becomes player 2.
                    ecb.AddComponent(startGameRpcEntity, new GameStartedRpc
                    {
                        PlayerId = i+1
                    });
                    // Each RPC targets a single connection entity, so each client learns only its
                    // own id.
                    ecb.AddComponent(startGameRpcEntity, new SendRpcCommandRequest
                    {
                        TargetConnection = playerEntitiesInGame[i]
                    });
                }
        
                playerEntitiesInGame.Dispose();
            }
        }
       
        // Rematch check
        foreach (var(receiveRpcCommandRequest, rematchRpc, entity) in SystemAPI.Query<ReceiveRpcCommandRequest, RematchRpc>().WithEntityAccess())
        {
            // The NetworkId of the sending connection identifies the player across separate
            // requests.
            NetworkId clientNetworkId = SystemAPI.GetComponent<NetworkId>(receiveRpcCommandRequest.SourceConnection);
            // Check if one of the players already sent a rematch request
            EntityQuery rematchPlayer= state.EntityManager.CreateEntityQuery(typeof(RematchPlayer));
            // Only exactly one pending record takes this path, and the count leaves out records
            // created earlier in this same update, since those still wait in the command buffer.
            if (rematchPlayer.CalculateEntityCount() == 1) // 1 = there's already a request
            {
                var entities = rematchPlayer.ToEntityArray(Allocator.Temp);
                var rematchPlayerComponents = rematchPlayer.ToComponentDataArray<RematchPlayer>(Allocator.Temp);
                // Check if we're getting the same request from the same player
                bool hasSamePlayerId = false;
                for (int i = 0; i < entities.Length; i++)
                {
                    if(rematchPlayerComponents[i].PlayerId == clientNetworkId.Value)
                    {
                        hasSamePlayerId = true;
                        break; // Exit loop if same player ID is found
                    }
                }
                
                // If the requesting player was the same one, do nothing...
                if(hasSamePlayerId)
                {
                    // A repeat request with WantsToRematch false withdraws the pending request; a
                    // repeat with true changes nothing.
                    if(!rematchRpc.WantsToRematch) // if the player who asked for rematch opted out...
                    {
                        // Index 0 is the only record, since the count was checked to be 1.
                        ecb.DestroyEntity(entities[0]);
                    }

                    entities.Dispose();
                    rematchPlayerComponents.Dispose();
                    ecb.DestroyEntity(entity);
                    continue;
                }
                
                // Get all entities with RematchPlayer component and destroy them
                NativeArray<Entity> allRematchPlayers = rematchPlayer.ToEntityArray(Allocator.Temp);
                for (int i = 0; i < allRematchPlayers.Length; i++)
                {
                    ecb.DestroyEntity(allRematchPlayers[i]);
                }
                
                // Reset player scores singleton
                var gameScores = SystemAPI.GetSingleton<GameScoreServerSingleton>();
                // GetSingleton returns a copy, so each change must be written back with
                // SetSingleton.
                gameScores.Player1Score = 0;
                gameScores.Player2Score = 0;
                SystemAPI.SetSingleton(gameScores);
                
                var ballSpawner = SystemAPI.GetSingleton<BallSpawnerServerSingleton>();
                ballSpawner.Spawned = false;
                SystemAPI.SetSingleton(ballSpawner);
                
                var gameSettings = SystemAPI.GetSingleton<GameSettingsSingleton>();
                // Restarts the spawn countdown from the full BallSpawnTime.
                gameSettings.BallSpawnTimer = gameSettings.BallSpawnTime;
                SystemAPI.SetSingleton(gameSettings);
                
                // Reset paddles positions
                EntityQuery paddlesQuery = state.EntityManager.CreateEntityQuery(typeof(PaddleTag), typeof(LocalTransform));
                NativeArray<Entity> paddleEntities = paddlesQuery.ToEntityArray(Allocator.Temp);
                NativeArray<LocalTransform> paddlePositions = paddlesQuery.ToComponentDataArray<LocalTransform>(Allocator.Temp);
                for (int i = 0; i < paddleEntities.Length; i++)
                {
                    // Each paddle keeps its x position while y and z are zeroed and its rotation
                    // is reset; for example, a paddle at (-8, 2.5, 0) moves to (-8, 0, 0).
                    ecb.SetComponent(paddleEntities[i], LocalTransform.FromPositionRotation(new float3(paddlePositions[i].Position.x, 0f, 0f), quaternion.identity));
                }
                paddleEntities.Dispose();
                paddlePositions.Dispose();
                
                // Send rematch rpc to start client restart routines.
                Entity rematchStartedRpc = ecb.CreateEntity();
                ecb.AddComponent(rematchStartedRpc, new RematchRpc());
                // With no TargetConnection set, the RPC goes to every connection.
                ecb.AddComponent(rematchStartedRpc, new SendRpcCommandRequest
                {
                });
                
            }
            else // This is the first time a rematch request is being sent
            {
                // The first request is recorded whatever the value of WantsToRematch.
                Entity rematchPlayerEntity = ecb.CreateEntity();
                ecb.AddComponent(rematchPlayerEntity, new RematchPlayer
                {
                    PlayerId = clientNetworkId.Value
                });
            }
            // Each received RPC entity is destroyed after handling, so it is not processed again
            // in the next update.
            ecb.DestroyEntity(entity);
            
        }
        
        // Play back everything
        ecb.Playback(state.EntityManager);
    }
    
    
    
}
