// Stand-in for Unity.Entities: entities, component kinds, component types and the attributes that place systems.
using System;

namespace Unity.Entities;

public interface IComponentData { }
public interface IEnableableComponent { }
public interface IBufferElementData { }
public interface IQueryTypeParameter { }

/// <summary>Marks a baked prefab entity: queries skip it and Instantiate copies it without this tag.</summary>
public struct Prefab : IComponentData { }

public struct Entity : IEquatable<Entity>
{
    public int Index;
    public int Version;
    public static Entity Null => default;
    public bool Equals(Entity other) => Index == other.Index && Version == other.Version;
    public override bool Equals(object obj) => obj is Entity e && Equals(e);
    public override int GetHashCode() => HashCode.Combine(Index, Version);
    public static bool operator ==(Entity a, Entity b) => a.Equals(b);
    public static bool operator !=(Entity a, Entity b) => !a.Equals(b);
    public override string ToString() => $"Entity({Index}:{Version})";
}

public enum TransformUsageFlags { None = 0, Dynamic = 2 }

[Flags]
public enum WorldFlags { None = 0, Live = 1, Game = 2, GameClient = Game | 4, GameServer = Game | 8 }

[Flags]
public enum WorldSystemFilterFlags : uint
{
    Default = 1,
    ClientSimulation = 2,
    ServerSimulation = 4,
    ThinClientSimulation = 8,
}

public struct ComponentType
{
    public Type Type;
    public static ComponentType ReadOnly<T>() => new ComponentType { Type = typeof(T) };
    public static ComponentType ReadWrite<T>() => new ComponentType { Type = typeof(T) };
    public static implicit operator ComponentType(Type type) => new ComponentType { Type = type };
}

public struct TimeData
{
    public float DeltaTime;
    public double ElapsedTime;
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class WorldSystemFilterAttribute : Attribute
{
    public WorldSystemFilterFlags FilterFlags;
    public WorldSystemFilterAttribute(WorldSystemFilterFlags flags, WorldSystemFilterFlags childDefaultFlags = WorldSystemFilterFlags.Default)
    {
        FilterFlags = flags;
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class UpdateInGroupAttribute : Attribute
{
    public Type GroupType;
    public bool OrderFirst { get; set; }
    public bool OrderLast { get; set; }
    public UpdateInGroupAttribute(Type groupType) { GroupType = groupType; }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
public class UpdateBeforeAttribute : Attribute
{
    public Type SystemType;
    public UpdateBeforeAttribute(Type systemType) { SystemType = systemType; }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
public class UpdateAfterAttribute : Attribute
{
    public Type SystemType;
    public UpdateAfterAttribute(Type systemType) { SystemType = systemType; }
}

/// <summary>Groups are created before the systems in them, which is all that these two ask for here.</summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
public class CreateAfterAttribute : Attribute
{
    public CreateAfterAttribute(Type systemType) { }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
public class CreateBeforeAttribute : Attribute
{
    public CreateBeforeAttribute(Type systemType) { }
}

public class BakingVersionAttribute : Attribute
{
    public BakingVersionAttribute(bool excludeFromBaking) { }
}
