/*
 * Netcode input component carrying per-tick vertical movement and integer rotation input.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

public struct NetcodePlayerInput : IInputComponentData
{
    public float VerticalInput;
    public int RotationInput;
}
