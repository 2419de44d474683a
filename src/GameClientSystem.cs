/*
 * Runs in client and thin-client worlds after GoInGameClientSystem, turning network events into
 * client state and managed-side events. OnCreate makes the GameClientDataSingleton that OnUpdate
 * fills with the connection id. Each frame, received game-start, game-over and rematch RPC
 * entities are forwarded to DOTSEventsMonoBehaviour and queued for destruction in one command
 * buffer played back at the end.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using UnityEngine;

[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
[UpdateAfter(typeof(GoInGameClientSystem))]
[BurstCompile]
internal partial struct GameClientSystem : ISystem
{
    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        var entityManager = state.EntityManager;
        
        entityManager.CreateSingleton<GameClientDataSingleton>();
    }
    
    /// <summary>
    /// Not Burst-compiled, because it calls into a managed MonoBehaviour instance.
    /// </summary>
    public void OnUpdate(ref SystemState state)
    {
        // Destroys are deferred here since structural changes are not allowed while
        // SystemAPI.Query is iterating.
        EntityCommandBuffer entityCommandBuffer = new EntityCommandBuffer(Allocator.Temp);

        foreach (var onConnectedEvent in SystemAPI.Query<RefRO<OnConnectedEvent>>())
        {
            // If several connection events exist in one frame, the last one iterated sets
            // ClientId.
            var gameClientDataSingleton = SystemAPI.GetSingletonRW<GameClientDataSingleton>();
            
            gameClientDataSingleton.ValueRW.ClientId = onConnectedEvent.ValueRO.ConnectionId;
        }
        
        foreach (var (hostGameStartedRpc, entity) in SystemAPI.Query<RefRO<GameStartedRpc>>()
                     .WithEntityAccess())
        {
            // Trigger game started for the player as an event

            DOTSEventsMonoBehaviour.Instance.TriggerOnGameStartedEvent(hostGameStartedRpc.ValueRO.PlayerId);
            
            entityCommandBuffer.DestroyEntity(entity);
        }
        
        foreach (var (gameOverRpc, entity) in SystemAPI.Query<RefRO<GameOverRpc>>()
                     .WithEntityAccess())
        {
            // Trigger game over score update
            DOTSEventsMonoBehaviour.Instance.TriggerOnGameOverEvent(gameOverRpc.ValueRO.Player1Score, gameOverRpc.ValueRO.Player2Score);
            
            entityCommandBuffer.DestroyEntity(entity);
        }
        
        foreach (var (_, rpcRequest) in SystemAPI.Query<RefRO<ReceiveRpcCommandRequest>>()
                     .WithAll<RematchRpc>()
                     .WithEntityAccess())
        {
            DOTSEventsMonoBehaviour.Instance.TriggerOnRematchEvent();

            entityCommandBuffer.DestroyEntity(rpcRequest);
        }

        // Applies all queued destroys so each RPC entity is forwarded only once.
        entityCommandBuffer.Playback(state.EntityManager);
    }
}
