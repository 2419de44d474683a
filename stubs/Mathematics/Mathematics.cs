// Stand-in for Unity.Mathematics: the vector, quaternion, math and Random members the game calls.
using System;

namespace Unity.Mathematics;

/// <summary>
/// Vectors and quaternions are plain structs computed with single-precision MathF calls, and float3
/// converts implicitly to and from UnityEngine.Vector3.
/// </summary>
public struct float3 : IEquatable<float3>
{
    public float x, y, z;
    public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static float3 operator +(float3 a, float3 b) => new float3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static float3 operator -(float3 a, float3 b) => new float3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static float3 operator -(float3 a) => new float3(-a.x, -a.y, -a.z);
    public static float3 operator *(float3 a, float s) => new float3(a.x * s, a.y * s, a.z * s);
    public static float3 operator *(float s, float3 a) => a * s;
    public bool Equals(float3 o) => x == o.x && y == o.y && z == o.z;
    public override bool Equals(object o) => o is float3 f && Equals(f);
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    public static implicit operator UnityEngine.Vector3(float3 v) => new UnityEngine.Vector3(v.x, v.y, v.z);
    public static implicit operator float3(UnityEngine.Vector3 v) => new float3(v.x, v.y, v.z);
}

public struct float4
{
    public float x, y, z, w;
    public float4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
}

public struct quaternion
{
    public float4 value;
    public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
    public static readonly quaternion identity = new quaternion(0, 0, 0, 1);

    public static quaternion AxisAngle(float3 axis, float angle)
    {
        float s = MathF.Sin(angle * 0.5f);
        axis = math.normalize(axis);
        return new quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(angle * 0.5f));
    }

    public static quaternion RotateZ(float angle) => AxisAngle(new float3(0, 0, 1), angle);
}

public static class math
{
    public static float lengthsq(float3 v) => v.x * v.x + v.y * v.y + v.z * v.z;
    public static float length(float3 v) => MathF.Sqrt(lengthsq(v));
    public static float3 normalize(float3 v) => v * (1f / length(v));
    public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static float radians(float degrees) => degrees * MathF.PI / 180f;
    public static float degrees(float radians) => radians * 180f / MathF.PI;
    public static float abs(float v) => MathF.Abs(v);
    public static float clamp(float v, float min, float max) => MathF.Max(min, MathF.Min(max, v));

    public static float3 rotate(quaternion q, float3 v)
    {
        float3 u = new float3(q.value.x, q.value.y, q.value.z);
        float3 t = 2f * cross(u, v);
        return v + q.value.w * t + cross(u, t);
    }

    public static quaternion inverse(quaternion q) => new quaternion(-q.value.x, -q.value.y, -q.value.z, q.value.w);

    public static quaternion mul(quaternion a, quaternion b)
    {
        float4 p = a.value, q = b.value;
        return new quaternion(
            p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
            p.w * q.y - p.x * q.z + p.y * q.w + p.z * q.x,
            p.w * q.z + p.x * q.y - p.y * q.x + p.z * q.w,
            p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
    }
}

/// <summary>A xorshift generator; a zero seed is refused, as the game's comment says.</summary>
public struct Random
{
    public uint state;

    public Random(uint seed)
    {
        if (seed == 0) throw new ArgumentException("Random seed must be non-zero");
        state = seed;
    }

    /// <summary>
    /// This returns the new state, while Unity.Mathematics returns the state from before the step
    /// minus one, so the same seed yields other numbers here, and NextBool other bits.
    /// </summary>
    public uint NextUInt()
    {
        uint t = state;
        t ^= t << 13; t ^= t >> 17; t ^= t << 5;
        state = t;
        return t;
    }

    public bool NextBool() => (NextUInt() & 1) == 1;
}
