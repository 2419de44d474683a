/*
 * On client and thin-client worlds, marks each locally owned player entity as initialized and
 * gives it an opaque blue base colour, once per entity.
 */
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Rendering;

[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ThinClientSimulation)]
[BurstCompile]
partial struct InitializePlayerClientSystem : ISystem
{
    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<NetworkStreamInGame>();
        state.RequireForUpdate<IsPlayerInitialized>();
        state.RequireForUpdate<GhostOwnerIsLocal>();
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        // Adding a component is a structural change, which cannot happen while the query is being
        // iterated, so it is recorded here and applied after the loop.
        var commandBuffer = new EntityCommandBuffer(Allocator.Temp);
        // Matches only local paddles whose flag is still disabled; enabling it drops them from later
        // updates, so each paddle is coloured once.
        foreach (var (isInitialized, entity) in SystemAPI.Query<EnabledRefRW<IsPlayerInitialized>>().WithDisabled<IsPlayerInitialized>().WithAll<GhostOwnerIsLocal>().WithEntityAccess())
        {
            isInitialized.ValueRW = true;
            // The float4 is RGBA: no red, half green, full blue, fully opaque.
            commandBuffer.AddComponent(entity, new URPMaterialPropertyBaseColor
            {
                Value = new Unity.Mathematics.float4(0f, 0.5f, 1f, 1f)
            });
        }
        commandBuffer.Playback(state.EntityManager);
    }
}
