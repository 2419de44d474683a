// Stand-in for the value types and static helpers of UnityEngine that the game calls: vectors, colours, Mathf, Time, Debug, Random, Input.
using System;
using System.Collections.Generic;

namespace UnityEngine;

/// <summary>
/// Plain value types and static helpers that keep only the members the game calls; Time's two
/// values are advanced by the frame loop rather than read from a clock.
/// </summary>
public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 operator *(Vector2 v, float s) => new Vector2(v.x * s, v.y * s);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public override string ToString() => $"({x:0.00}, {y:0.00})";
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 operator *(Vector3 v, float s) => new Vector3(v.x * s, v.y * s, v.z * s);
    public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
}

/// <summary>Kept as the Euler angles it stands for.</summary>
public struct Quaternion
{
    public Vector3 eulerAngles;
    public static Quaternion identity => new Quaternion();
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1, 1);
}

public static class Mathf
{
    public static float Abs(float f) => Math.Abs(f);
    public static int CeilToInt(float f) => (int)Math.Ceiling(f);
}

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float time { get; internal set; }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine("[log] " + message);
}

public static class Random
{
    private static readonly System.Random random = new System.Random();
    public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
}

public enum KeyCode { None, A, D, S, W, UpArrow, DownArrow }

/// <summary>
/// Keys held now. A terminal gives no key-up, so Press holds a key for a short while of game time;
/// SetKey holds or releases it until told otherwise (for tests).
/// </summary>
public static class Input
{
    public const float PressHoldSeconds = 0.3f;
    private static readonly Dictionary<KeyCode, float> heldUntil = new Dictionary<KeyCode, float>();

    public static void Press(KeyCode key) => heldUntil[key] = Time.time + PressHoldSeconds;
    public static void SetKey(KeyCode key, bool held) => heldUntil[key] = held ? float.MaxValue : float.MinValue;
    public static bool GetKey(KeyCode key) => heldUntil.TryGetValue(key, out float until) && Time.time <= until;

    public static float GetAxisRaw(string axisName)
    {
        if (axisName != "Vertical") throw new ArgumentException($"Input axis {axisName} is not set up");
        float up = GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1 : 0;
        float down = GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1 : 0;
        return up - down;
    }
}

public class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) { this.seconds = seconds; }
}

public class Coroutine { }

public struct Keyframe
{
    public float time, value;
    public Keyframe(float time, float value) { this.time = time; this.value = value; }
}

/// <summary>A curve through its keys, straight between them and flat outside them.</summary>
public class AnimationCurve
{
    public Keyframe[] keys;
    public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

    public float Evaluate(float time)
    {
        if (keys.Length == 0) return 0;
        if (time <= keys[0].time) return keys[0].value;
        for (int i = 1; i < keys.Length; i++)
        {
            if (time <= keys[i].time)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                // Unity's curve follows each key's tangents with cubic Hermite interpolation, so
                // between keys this stub gives other values than Unity unless the tangents make a
                // segment straight.
                return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
            }
        }
        return keys[keys.Length - 1].value;
    }
}
