// Stand-in for Unity.NetCode: its components, groups, RPC and command interfaces, and ClientServerBootstrap.
using System;
using System.Linq;
using Unity.Collections;
using Unity.Entities;

namespace Unity.NetCode;

/// <summary>
/// Components carry only the fields the game reads, and the command and input interfaces keep only
/// their shapes. The system groups exist so that game systems can name them in UpdateInGroup,
/// UpdateBefore and UpdateAfter. Their WorldSystemFilter flags decide whether each group is created
/// in the client world, the server world or both.
/// </summary>
public interface IRpcCommand : IComponentData { }
public interface IInputComponentData : IComponentData { }

public interface ICommandData : IBufferElementData
{
    NetworkTick Tick { get; set; }
}

public struct NetworkTick : IEquatable<NetworkTick>
{
    public uint TickIndex;
    public bool Equals(NetworkTick other) => TickIndex == other.TickIndex;
    public override int GetHashCode() => (int)TickIndex;
}

public struct InputBufferData<T> : ICommandData where T : struct, IInputComponentData
{
    public NetworkTick Tick { get; set; }
    public T InternalInput;
}

public interface IInputEventHelper<T> where T : struct, IInputComponentData
{
    void DecrementEvents(ref T input, in T prevInput);
    void IncrementEvents(ref T input, in T lastInput);
}

/// <summary>The connection entity's link to its socket in the world's NetworkStreamDriver.</summary>
public struct NetworkStreamConnection : IComponentData
{
    internal int Link;
}

public struct NetworkId : IComponentData
{
    public int Value;
}

public struct NetworkStreamInGame : IComponentData { }
public struct NetworkStreamRequestDisconnect : IComponentData { }

public struct SendRpcCommandRequest : IComponentData
{
    /// <summary>Entity.Null sends to every connection.</summary>
    public Entity TargetConnection;
}

public struct ReceiveRpcCommandRequest : IComponentData
{
    public Entity SourceConnection;
}

public struct GhostOwner : IComponentData
{
    public int NetworkId;
}

public struct GhostOwnerIsLocal : IComponentData { }
public struct Simulate : IComponentData { }

/// <summary>On a ghost prefab: which prefab it is, the same number in every process that bakes the scene.</summary>
public struct GhostType : IComponentData
{
    public int Hash;
}

/// <summary>On a ghost instance, server and client: the id the server gave it.</summary>
public struct GhostInstance : IComponentData
{
    public int ghostId;
    public int ghostType;
}

public struct UniqueInputTickMap : IComponentData
{
    public NativeParallelHashMap<NetworkTick, NetworkTick>.ParallelWriter Value;
}

public enum GhostPrefabType { None = 0, All = 7 }
public enum GhostSendType { DontSend = 0, AllClients = 3 }

[UpdateInGroup(typeof(InitializationSystemGroup))]
public class NetworkReceiveSystemGroup : ComponentSystemGroup { }

[UpdateInGroup(typeof(InitializationSystemGroup))]
public class GhostComponentSerializerCollectionSystemGroup : ComponentSystemGroup
{
    protected internal override void OnCreate() =>
        EntityManager.CreateSingleton(new GhostComponentSerializerCollectionData { Strategies = new(), InputComponents = new() });
}

[UpdateInGroup(typeof(InitializationSystemGroup))]
public class DefaultVariantSystemGroup : ComponentSystemGroup { }

[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
[UpdateBefore(typeof(CompareCommandSystemGroup))]
public class GhostInputSystemGroup : ComponentSystemGroup { }

[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
[UpdateBefore(typeof(CommandSendSystemGroup))]
public class CompareCommandSystemGroup : ComponentSystemGroup { }

[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
public class CommandSendSystemGroup : ComponentSystemGroup { }

[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
[UpdateBefore(typeof(PredictedSimulationSystemGroup))]
public class CommandReceiveSystemGroup : ComponentSystemGroup { }

[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
public class PredictedSimulationSystemGroup : ComponentSystemGroup { }

[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
[UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
[UpdateAfter(typeof(LateSimulationSystemGroup))]
public class NetworkSendSystemGroup : ComponentSystemGroup { }

public class ClientServerBootstrap : ICustomBootstrap
{
    /// <summary>Without the game's own override: a server and a client world.</summary>
    public virtual bool Initialize(string defaultWorldName)
    {
        CreateServerWorld("ServerWorld");
        CreateClientWorld("ClientWorld");
        return true;
    }

    public static World ClientWorld => World.All.FirstOrDefault(w => (w.Flags & WorldFlags.GameClient) == WorldFlags.GameClient);
    public static World ServerWorld => World.All.FirstOrDefault(w => (w.Flags & WorldFlags.GameServer) == WorldFlags.GameServer);

    public static World CreateServerWorld(string name) => Create(name, WorldFlags.GameServer, WorldSystemFilterFlags.ServerSimulation);
    public static World CreateClientWorld(string name) => Create(name, WorldFlags.GameClient, WorldSystemFilterFlags.ClientSimulation);

    /// <summary>
    /// Each world gets Live plus its one role flag. It creates only those systems whose filter
    /// shares a bit with the given flag, or that have no filter at all.
    /// </summary>
    private static World Create(string name, WorldFlags flag, WorldSystemFilterFlags filter)
    {
        var world = new World(name, WorldFlags.Live | flag);
        world.CreateSystems(filter);
        return world;
    }
}
