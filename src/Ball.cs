/*
 * Per-ball component holding speed settings, a speed multiplier and increment, and last-frame
 * velocity.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;

public struct Ball : IComponentData
{
    public float StartSpeed;
    public float MaxSpeed;
    public float MaxSpeedSq;
    public float CurrentSpeedMultiplier;
    public float SpeedIncrement;
    public float3 LastFrameVelocity;
    /// <summary>
    /// This generator is a struct, so its state advances only when the updated component is written
    /// back.
    /// </summary>
    public Random Random;
}
