/*
 * Moves and turns each simulated player entity in the predicted simulation group from its input,
 * scaling movement by the settings singleton's move and turn speeds and by frame delta time.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;
using Unity.Burst;
using Unity.Mathematics;


[UpdateInGroup(typeof(PredictedSimulationSystemGroup))]
[BurstCompile]
internal partial struct NetcodePlayerMovementSystem : ISystem
{
    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        // Skips updates until the settings singleton exists, so GetSingleton in OnUpdate can't
        // fail.
        state.RequireForUpdate<GameSettingsSingleton>();
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {

        GameSettingsSingleton settings = SystemAPI.GetSingleton<GameSettingsSingleton>();

        // WithAll<Simulate> limits this to entities that should be simulated this tick.
        foreach (var (input, trans) in SystemAPI.Query<RefRO<NetcodePlayerInput>, RefRW<LocalTransform>>().WithAll<Simulate>())
        {

            var move = new float3(0f, input.ValueRO.VerticalInput, 0f);
            // Inputs longer than one are normalized; smaller analog input keeps its magnitude.
            if (math.lengthsq(move) > 1f)           // optional clamp
                move = math.normalize(move);

            trans.ValueRW.Position +=
            move * settings.playerMoveSpeed * SystemAPI.Time.DeltaTime;
            // For example, rotation input 1, turn speed 90 and delta 0.02 add 1.8 degrees about Z
            // after the current rotation.
            trans.ValueRW.Rotation = math.mul(trans.ValueRO.Rotation,
                quaternion.RotateZ(math.radians(input.ValueRO.RotationInput * settings.playerTurnSpeed * SystemAPI.Time.DeltaTime)));
        }
    }
}
