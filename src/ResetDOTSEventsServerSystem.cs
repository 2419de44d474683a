/*
 * Clears SpawnBallServerEvent entities at the end of each server simulation frame. Because the
 * system is ordered last in LateSimulationSystemGroup, the systems that update before it see each
 * event only during one frame.
 */
using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
[UpdateInGroup(typeof(LateSimulationSystemGroup), OrderLast = true)]
[BurstCompile]
internal partial struct ResetDOTSEventsServerSystem : ISystem
{
    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        // The command buffer defers the destroys until after the query loop has finished
        // iterating.
        var entityCommandBuffer = new EntityCommandBuffer(Allocator.Temp);
        
        foreach (var (_, entity) in SystemAPI.Query<RefRO<SpawnBallServerEvent>>().WithEntityAccess())
        {
            entityCommandBuffer.DestroyEntity(entity);
        }
        
        entityCommandBuffer.Playback(state.EntityManager);
    }
}
