/*
 * Turns event entities into calls on the DOTSEventsMonoBehaviour singleton, once per frame in
 * client and thin-client worlds. Each connected or point-scored event entity is forwarded with its
 * payload and then destroyed, so the event fires only in the frame it exists.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using UnityEngine;

[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
[UpdateInGroup(typeof(LateSimulationSystemGroup), OrderLast = true)]
[BurstCompile]
internal partial struct ResetDOTSEventsClientSystem : ISystem
{
    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
    }
    
    /// <summary>
    /// This method has no BurstCompile, because its body calls a managed MonoBehaviour instance and
    /// Burst-compiled code cannot reach managed objects.
    /// </summary>
    public void OnUpdate(ref SystemState state)
    {
        // Destruction is deferred through this buffer because entities cannot be destroyed
        // structurally while SystemAPI.Query is iterating over them.
        EntityCommandBuffer entityCommandBuffer = new EntityCommandBuffer(Allocator.Temp);
        
        foreach (var (onConnectedEvent, entity) in SystemAPI.Query<RefRO<OnConnectedEvent>>().WithEntityAccess())
        {
            DOTSEventsMonoBehaviour.Instance.TriggerOnClientConnectedEvent(onConnectedEvent.ValueRO.ConnectionId);
            entityCommandBuffer.DestroyEntity(entity);
        }

        foreach (var (onPointScoredEvent, entity) in SystemAPI.Query<RefRO<OnPointScoredEvent>>().WithEntityAccess())
        {
            DOTSEventsMonoBehaviour.Instance.TriggerOnPointScoredEvent(onPointScoredEvent.ValueRO.Player1Score, onPointScoredEvent.ValueRO.Player2Score,
                onPointScoredEvent.ValueRO.PlayerThatScored, onPointScoredEvent.ValueRO.ScorePosition);
            entityCommandBuffer.DestroyEntity(entity);
        }
        
        // The playback comes after both loops, so every queued destroy is applied once, after all
        // the events have been forwarded.
        entityCommandBuffer.Playback(state.EntityManager);
    }
}
