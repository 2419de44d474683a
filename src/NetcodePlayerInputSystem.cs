using Unity.Burst;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;

[UpdateInGroup(typeof(GhostInputSystemGroup))]
[BurstCompile]
partial struct NetcodePlayerInputSystem : ISystem
{
    [BurstCompile]
    public void OnCreate(ref SystemState state)
    {
        state.RequireForUpdate<NetworkStreamInGame>();     //It states that our system runs only if a connection has been established
        state.RequireForUpdate<NetcodePlayerInput>();      //It ensures that this system only operates when there are entities with the NetcodePlayerInput component.
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        foreach (var rwInput in SystemAPI.Query<RefRW<NetcodePlayerInput>>().WithAll<GhostOwnerIsLocal>()) // only the entities owned by the local client
        {
            // Raw axis skips input smoothing.
            var verticalInput = Input.GetAxisRaw("Vertical");
            rwInput.ValueRW.VerticalInput = verticalInput;

            // D is checked first, so holding A and D together rotates with 1, not 0.
            if (Input.GetKey(KeyCode.D))
            {
                rwInput.ValueRW.RotationInput = 1;
            }
            else if (Input.GetKey(KeyCode.A))
            {
                rwInput.ValueRW.RotationInput = -1;
            }
            else
            {
                // Written every frame, so releasing both keys stops rotation instead of keeping
                // the last value.
                rwInput.ValueRW.RotationInput = 0;
            }
        }
    }
}
