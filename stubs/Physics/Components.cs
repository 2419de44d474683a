// Stand-in for Unity.Physics: body components, ray casts against boxes, the world singleton.
using System;
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Physics;

public struct PhysicsVelocity : IComponentData
{
    public float3 Linear;
    public float3 Angular;
}

/// <summary>A box, half its size on each axis before the entity's scale.</summary>
public struct PhysicsCollider : IComponentData
{
    public float3 HalfExtents;
}

/// <summary>Dynamic: 1, kinematic: 0; static bodies have neither this nor PhysicsVelocity.</summary>
public struct PhysicsMass : IComponentData
{
    public float InverseMass;
}

public struct CollisionFilter
{
    public uint BelongsTo;
    public uint CollidesWith;
    public int GroupIndex;
}

public struct RaycastInput
{
    public float3 Start;
    public float3 End;
    public CollisionFilter Filter;
}

public struct RaycastHit
{
    public Entity Entity;
    public float3 Position;
    public float3 SurfaceNormal;
    public float Fraction;
}

internal struct Body
{
    public Entity Entity;
    public float3 Position;
    public quaternion Rotation;
    public float3 HalfExtents;
}

public struct CollisionWorld
{
    /// <summary>Every body with a collider as the last step left it, half extents scaled.</summary>
    internal Body[] Bodies;

    /// <summary>Appends a hit for every box the segment crosses (every body belongs to all layers).</summary>
    public bool CastRay(RaycastInput input, ref NativeList<RaycastHit> allHits)
    {
        int count = allHits.Length;
        if (Bodies == null || input.Filter.CollidesWith == 0) return false;
        foreach (Body body in Bodies)
        {
            quaternion toLocal = math.inverse(body.Rotation);
            float3 start = math.rotate(toLocal, input.Start - body.Position);
            float3 delta = math.rotate(toLocal, input.End - body.Position) - start;
            float enter = 0, exit = 1;
            int axis = -1;
            for (int i = 0; i < 3 && enter <= exit; i++)
            {
                float s = Get(start, i), d = Get(delta, i), h = Get(body.HalfExtents, i);
                if (MathF.Abs(d) < 1e-9f) { if (MathF.Abs(s) > h) exit = -1; continue; }
                float t0 = (-h - s) / d, t1 = (h - s) / d;
                if (t0 > t1) (t0, t1) = (t1, t0);
                if (t0 > enter) { enter = t0; axis = i; }
                exit = MathF.Min(exit, t1);
            }
            if (enter > exit) continue;
            float3 normal = axis < 0 ? -delta : Axis(axis, -MathF.Sign(Get(delta, axis)));
            allHits.Add(new RaycastHit
            {
                Entity = body.Entity,
                Position = input.Start + (input.End - input.Start) * enter,
                SurfaceNormal = math.normalize(math.rotate(body.Rotation, normal)),
                Fraction = enter,
            });
        }
        return allHits.Length > count;
    }

    internal static float Get(float3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
    internal static float3 Axis(int i, float sign) => new float3(i == 0 ? sign : 0, i == 1 ? sign : 0, i == 2 ? sign : 0);
}

public struct PhysicsWorldSingleton : IComponentData
{
    public CollisionWorld CollisionWorld;
}
