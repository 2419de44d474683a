// Stand-in for the attributes of UnityEngine, UnityEngine.Scripting, Unity.Burst and AOT that the game puts on its code,
// for Unity.Jobs' JobHandle, and for the namespaces the game only names.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }
}

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute { }
}

namespace Unity.Burst
{
    public class BurstCompileAttribute : Attribute
    {
        public bool DisableDirectCall { get; set; }
    }
}

namespace Unity.Burst.Intrinsics
{
    public struct v128 { public ulong ULong0, ULong1; }
}

namespace AOT
{
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}

namespace Unity.Jobs
{
    public struct JobHandle { }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    /// <summary>Only present so that the game's using of this namespace resolves.</summary>
    public static class UnsafeNamespace { }
}

namespace Unity.NetCode.LowLevel.Unsafe
{
    /// <summary>Only present so that the game's using of this namespace resolves.</summary>
    public static class UnsafeNamespace { }
}
