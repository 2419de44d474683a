// Stand-in for Unity.NetCode's systems: connections, RPCs, ghosts and commands carried by the transport, and the screen's ghost positions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;
using Unity.Transforms;
using UnityEngine;

namespace Unity.NetCode;

using Unity.Networking.Transport;

internal static class Netcode
{
    public static Driver DriverOf(EntityManager manager) =>
        manager.CreateEntityQuery(typeof(NetworkStreamDriver)).GetSingleton<NetworkStreamDriver>().Driver;

    public static Link LinkOf(Driver driver, Entity connection) => driver.Links.Values.FirstOrDefault(l => l.Connection == connection);

    /// <summary>The game's IRpcCommandSerializer for this RPC, if it holds one.</summary>
    public static Type SerializerOf(Type rpc) => serializers.TryGetValue(rpc, out Type serializer) ? serializer
        : serializers[rpc] = World.Types().FirstOrDefault(t => t.IsValueType &&
            t.GetInterfaces().Contains(typeof(IRpcCommandSerializer<>).MakeGenericType(rpc)));

    private static readonly Dictionary<Type, Type> serializers = new Dictionary<Type, Type>();

    public static byte[] Serialize<TSerializer, TRpc>(object value)
        where TRpc : struct, IRpcCommand where TSerializer : struct, IRpcCommandSerializer<TRpc>
    {
        var stream = new MemoryStream();
        var writer = new DataStreamWriter(stream);
        default(TSerializer).Serialize(ref writer, default, (TRpc)value);
        writer.Writer.Flush();
        return stream.ToArray();
    }

    public static void Execute<TSerializer, TRpc>(EntityManager manager, Entity source, byte[] payload)
        where TRpc : struct, IRpcCommand where TSerializer : struct, IRpcCommandSerializer<TRpc>
    {
        var parameters = new RpcExecutor.Parameters { Reader = new DataStreamReader(payload), Connection = source, Manager = manager };
        default(TSerializer).CompileExecute().Delegate(ref parameters);
    }

    /// <summary>An RPC without a serializer of the game's goes as its raw bytes.</summary>
    public static byte[] Raw(object value)
    {
        byte[] bytes = new byte[Marshal.SizeOf(value.GetType())];
        IntPtr buffer = Marshal.AllocHGlobal(bytes.Length);
        Marshal.StructureToPtr(value, buffer, false);
        Marshal.Copy(buffer, bytes, 0, bytes.Length);
        Marshal.FreeHGlobal(buffer);
        return bytes;
    }

    public static object FromRaw(Type type, byte[] bytes)
    {
        IntPtr buffer = Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, buffer, bytes.Length);
        object value = Marshal.PtrToStructure(buffer, type);
        Marshal.FreeHGlobal(buffer);
        return value;
    }

    public static object Generic(string method, Type[] arguments, params object[] values) =>
        typeof(Netcode).GetMethod(method).MakeGenericMethod(arguments).Invoke(null, values);
}

internal struct ReceivedCommand
{
    public string Type;
    public int GhostId;
    public byte[] Payload;
    public Entity Source;
}

/// <summary>Accepts connections, gives them NetworkIds, closes what is asked or lost, and turns arriving messages into entities.</summary>
[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
[UpdateInGroup(typeof(NetworkReceiveSystemGroup))]
public partial class NetworkReceiveSystem : SystemBase
{
    internal readonly List<ReceivedCommand> Commands = new List<ReceivedCommand>();
    internal uint Tick;
    private Driver driver;

    protected internal override void OnCreate()
    {
        driver = new Driver();
        EntityManager.CreateSingleton(new NetworkStreamDriver { Driver = driver });
    }

    protected internal override void OnDestroy() => driver.Dispose();

    protected internal override void OnUpdate()
    {
        Tick++;
        Commands.Clear();
        while (driver.Listener != null && driver.Listener.Pending())
        {
            Link link = driver.Add(driver.Listener.AcceptTcpClient());
            link.Connection = EntityManager.CreateEntity();
            int networkId = driver.NextNetworkId++;
            EntityManager.AddComponentData(link.Connection, new NetworkStreamConnection { Link = driver.NextLink - 1 });
            EntityManager.AddComponentData(link.Connection, new NetworkId { Value = networkId });
            // Sends the NetworkId as soon as the socket is accepted, where Unity's server first
            // exchanges protocol versions with the client before assigning one.
            Driver.Send(link, MessageKind.NetworkId, w => w.Write(networkId));
        }
        foreach (Entity entity in EntityManager.CreateEntityQuery(typeof(NetworkStreamConnection), typeof(NetworkStreamRequestDisconnect)).Match())
        {
            driver.Close(EntityManager.GetComponentData<NetworkStreamConnection>(entity).Link);
            EntityManager.DestroyEntity(entity);
        }
        foreach (var (id, link) in driver.Links.ToList())
        {
            foreach (BinaryReader message in Driver.Receive(link)) Handle(link, message);
            if (!link.Closed) continue;
            driver.Close(id);
            EntityManager.DestroyEntity(link.Connection);
        }
    }

    private void Handle(Link link, BinaryReader message)
    {
        switch ((MessageKind)message.ReadByte())
        {
            case MessageKind.NetworkId:
                EntityManager.AddComponentData(link.Connection, new NetworkId { Value = message.ReadInt32() });
                break;
            case MessageKind.Rpc:
                string typeName = message.ReadString();
                byte[] payload = message.ReadBytes(message.ReadInt32());
                Type type = World.Types().First(t => t.FullName == typeName);
                Type serializer = Netcode.SerializerOf(type);
                if (serializer != null)
                {
                    Netcode.Generic(nameof(Netcode.Execute), new[] { serializer, type }, EntityManager, link.Connection, payload);
                    break;
                }
                // An RPC with no serializer of the game's is rebuilt by marshalling its raw bytes
                // back into the struct and added as a component object, where Unity always reads
                // an RPC through its generated serializer.
                Entity rpc = EntityManager.CreateEntity();
                EntityManager.AddComponentObject(rpc, Netcode.FromRaw(type, payload));
                EntityManager.AddComponentData(rpc, new ReceiveRpcCommandRequest { SourceConnection = link.Connection });
                break;
            case MessageKind.Snapshot:
                ApplySnapshot(message);
                break;
            case MessageKind.Command:
                Commands.Add(new ReceivedCommand { Type = message.ReadString(), GhostId = message.ReadInt32(), Payload = message.ReadBytes(message.ReadInt32()), Source = link.Connection });
                break;
        }
    }

    /// <summary>Client: ghosts appear from their prefab, follow the server's transform and go when the server no longer sends them.</summary>
    private void ApplySnapshot(BinaryReader message)
    {
        int ownId = EntityManager.CreateEntityQuery(typeof(NetworkId)).ToComponentDataArray<NetworkId>(Collections.Allocator.Temp).FirstOrDefault().Value;
        var ghosts = EntityManager.CreateEntityQuery(typeof(GhostInstance)).Match()
            .ToDictionary(e => EntityManager.GetComponentData<GhostInstance>(e).ghostId);
        var seen = new HashSet<int>();
        for (int count = message.ReadInt32(); count > 0; count--)
        {
            int ghostId = message.ReadInt32(), ghostType = message.ReadInt32(), owner = message.ReadInt32();
            var transform = new LocalTransform
            {
                Position = new float3(message.ReadSingle(), message.ReadSingle(), message.ReadSingle()),
                Rotation = new quaternion(message.ReadSingle(), message.ReadSingle(), message.ReadSingle(), message.ReadSingle()),
                Scale = message.ReadSingle()
            };
            seen.Add(ghostId);
            if (!ghosts.TryGetValue(ghostId, out Entity ghost))
            {
                Entity prefab = EntityManager.AllEntities().FirstOrDefault(e => EntityManager.HasComponent<Prefab>(e) &&
                    EntityManager.HasComponent<GhostType>(e) && EntityManager.GetComponentData<GhostType>(e).Hash == ghostType);
                if (prefab == Entity.Null) continue;
                ghost = EntityManager.Instantiate(prefab);
                EntityManager.AddComponentData(ghost, new GhostInstance { ghostId = ghostId, ghostType = ghostType });
                if (owner != 0) EntityManager.AddComponentData(ghost, new GhostOwner { NetworkId = owner });
                if (owner != 0 && owner == ownId) EntityManager.AddComponentData(ghost, new GhostOwnerIsLocal());
            }
            EntityManager.SetComponentData(ghost, transform);
        }
        // A ghost missing from a single snapshot is destroyed at once, where Unity despawns a
        // ghost only when the server's snapshot lists it as despawned.
        foreach (var (ghostId, ghost) in ghosts)
            if (!seen.Contains(ghostId)) EntityManager.DestroyEntity(ghost);
    }
}

/// <summary>Sends each RPC entity (TargetConnection Null: to every connection) and destroys it.</summary>
[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation | WorldSystemFilterFlags.ServerSimulation)]
[UpdateInGroup(typeof(NetworkSendSystemGroup))]
public partial class RpcSendSystem : SystemBase
{
    protected internal override void OnUpdate()
    {
        Driver driver = Netcode.DriverOf(EntityManager);
        foreach (Entity entity in EntityManager.CreateEntityQuery(typeof(SendRpcCommandRequest)).Match())
        {
            Entity target = EntityManager.GetComponentData<SendRpcCommandRequest>(entity).TargetConnection;
            foreach (var (type, store) in EntityManager.stores.ToList())
            {
                if (!typeof(IRpcCommand).IsAssignableFrom(type) || !store.Has(entity.Index)) continue;
                Type serializer = Netcode.SerializerOf(type);
                byte[] payload = serializer != null
                    ? (byte[])Netcode.Generic(nameof(Netcode.Serialize), new[] { serializer, type }, store.Get(entity.Index))
                    : Netcode.Raw(store.Get(entity.Index));
                foreach (Link link in driver.Links.Values.Where(l => target == Entity.Null || l.Connection == target))
                    Driver.Send(link, MessageKind.Rpc, w => { w.Write(type.FullName); w.Write(payload.Length); w.Write(payload); });
            }
            EntityManager.DestroyEntity(entity);
        }
    }
}

/// <summary>Server: numbers new ghost instances and sends every in-game connection all ghosts with their transforms.</summary>
[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
[UpdateInGroup(typeof(NetworkSendSystemGroup))]
public partial class GhostSendSystem : SystemBase
{
    private int nextGhostId = 1;

    protected internal override void OnUpdate()
    {
        foreach (Entity entity in EntityManager.CreateEntityQuery(typeof(GhostType)).Match())
        {
            if (EntityManager.HasComponent<GhostInstance>(entity)) continue;
            // The stub's ghostType is the prefab's name hash, where Unity stores an index into the
            // client's ghost prefab collection.
            EntityManager.AddComponentData(entity, new GhostInstance { ghostId = nextGhostId++, ghostType = EntityManager.GetComponentData<GhostType>(entity).Hash });
            EntityManager.AddComponentData(entity, new Simulate());
        }
        List<Entity> ghosts = EntityManager.CreateEntityQuery(typeof(GhostInstance), typeof(LocalTransform)).Match();
        Driver driver = Netcode.DriverOf(EntityManager);
        foreach (Entity connection in EntityManager.CreateEntityQuery(typeof(NetworkStreamInGame), typeof(NetworkStreamConnection)).Match())
        {
            Link link = Netcode.LinkOf(driver, connection);
            if (link == null) continue;
            // Each entry carries only ghost id, type, owner and the transform's eight floats, sent
            // in full every update, where Unity replicates every ghost field and delta-compresses
            // snapshots against baselines the client has acknowledged.
            Driver.Send(link, MessageKind.Snapshot, w =>
            {
                w.Write(ghosts.Count);
                foreach (Entity ghost in ghosts)
                {
                    GhostInstance instance = EntityManager.GetComponentData<GhostInstance>(ghost);
                    LocalTransform t = EntityManager.GetComponentData<LocalTransform>(ghost);
                    w.Write(instance.ghostId);
                    w.Write(instance.ghostType);
                    w.Write(EntityManager.HasComponent<GhostOwner>(ghost) ? EntityManager.GetComponentData<GhostOwner>(ghost).NetworkId : 0);
                    foreach (float f in new[] { t.Position.x, t.Position.y, t.Position.z, t.Rotation.value.x, t.Rotation.value.y, t.Rotation.value.z, t.Rotation.value.w, t.Scale })
                        w.Write(f);
                }
            });
        }
    }
}

/// <summary>Copies between each input component and its InputBufferData, as the game's serializer registration pairs them.</summary>
public abstract class InputCopySystem : SystemBase
{
    protected internal override void OnUpdate()
    {
        var data = EntityManager.CreateEntityQuery(typeof(GhostComponentSerializerCollectionData)).GetSingleton<GhostComponentSerializerCollectionData>();
        foreach (var (input, _) in data.InputComponents)
            GetType().GetMethod(nameof(Copy), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .MakeGenericMethod(input).Invoke(this, null);
    }

    protected abstract void Copy<T>() where T : struct, IInputComponentData;
}

/// <summary>Client: the local ghost's input goes into its buffer, one entry a tick, the newest last.</summary>
[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
[UpdateInGroup(typeof(GhostInputSystemGroup), OrderLast = true)]
public partial class CopyInputToBufferSystem : InputCopySystem
{
    private readonly Collections.NativeParallelHashMap<NetworkTick, NetworkTick> uniqueTicks = new Collections.NativeParallelHashMap<NetworkTick, NetworkTick>();

    protected internal override void OnCreate() =>
        EntityManager.CreateSingleton(new UniqueInputTickMap { Value = uniqueTicks.AsParallelWriter() });

    protected internal override void OnUpdate()
    {
        uniqueTicks.Clear();
        base.OnUpdate();
    }

    protected override void Copy<T>()
    {
        // Stamps entries with the count of NetworkReceiveSystem updates, where Unity uses the
        // network time's current server tick.
        uint tick = World.GetExistingSystemManaged<NetworkReceiveSystem>().Tick;
        foreach (Entity entity in EntityManager.CreateEntityQuery(typeof(T), typeof(GhostOwnerIsLocal)).Match())
        {
            if (!EntityManager.HasComponent<InputBufferData<T>>(entity)) EntityManager.AddBuffer<InputBufferData<T>>(entity);
            DynamicBuffer<InputBufferData<T>> buffer = EntityManager.GetBuffer<InputBufferData<T>>(entity);
            buffer.Add(new InputBufferData<T> { Tick = new NetworkTick { TickIndex = tick }, InternalInput = EntityManager.GetComponentData<T>(entity) });
            // Keeps at most eight entries, so the ninth push drops the oldest, where Unity's input
            // buffers hold up to 64 ticks.
            if (buffer.Length > 8) buffer.RemoveAt(0);
        }
    }
}

/// <summary>Server: each owned ghost gets a buffer to receive into, and its input component takes the newest entry.</summary>
[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
[UpdateInGroup(typeof(PredictedSimulationSystemGroup), OrderFirst = true)]
public partial class CopyBufferToInputSystem : InputCopySystem
{
    protected override void Copy<T>()
    {
        foreach (Entity entity in EntityManager.CreateEntityQuery(typeof(T), typeof(GhostOwner)).Match())
        {
            if (!EntityManager.HasComponent<InputBufferData<T>>(entity)) EntityManager.AddBuffer<InputBufferData<T>>(entity);
            DynamicBuffer<InputBufferData<T>> buffer = EntityManager.GetBuffer<InputBufferData<T>>(entity);
            // Takes the newest entry whatever its tick, where Unity picks the entry for the tick
            // being simulated.
            if (buffer.Length > 0) EntityManager.SetComponentData(entity, buffer[buffer.Length - 1].InternalInput);
        }
    }
}

public struct CommandSendSystem<TCommandDataSerializer, TCommandData>
    where TCommandData : struct, ICommandData
    where TCommandDataSerializer : struct, ICommandDataSerializer<TCommandData>
{
    private EntityManager manager;
    public EntityQuery Query { get; private set; }

    public void OnCreate(ref SystemState state)
    {
        manager = state.EntityManager;
        Query = state.GetEntityQuery(ComponentType.ReadWrite<TCommandData>(), ComponentType.ReadOnly<GhostOwnerIsLocal>());
    }

    public bool ShouldRunCommandJob(ref SystemState state) =>
        !Query.IsEmptyIgnoreFilter && !manager.CreateEntityQuery(typeof(NetworkStreamInGame), typeof(NetworkStreamConnection)).IsEmptyIgnoreFilter;

    public SendJobData InitJobData(ref SystemState state) => new SendJobData { manager = manager };

    public struct SendJobData
    {
        internal EntityManager manager;

        /// <summary>Sends each entity's newest command, with the id of its ghost, to the server.</summary>
        public void Execute(ArchetypeChunk chunk, int orderIndex)
        {
            Driver driver = Netcode.DriverOf(manager);
            foreach (Entity entity in chunk.Entities)
            {
                DynamicBuffer<TCommandData> buffer = manager.GetBuffer<TCommandData>(entity);
                if (buffer.Length == 0 || !manager.HasComponent<GhostInstance>(entity)) continue;
                var stream = new MemoryStream();
                var writer = new DataStreamWriter(stream);
                // Sends only the newest command, fully serialized with no baseline, to every link,
                // where Unity also sends several earlier ticks delta-compressed against it.
                default(TCommandDataSerializer).Serialize(ref writer, default, buffer[buffer.Length - 1]);
                writer.Writer.Flush();
                int ghostId = manager.GetComponentData<GhostInstance>(entity).ghostId;
                foreach (Link link in driver.Links.Values)
                    Driver.Send(link, MessageKind.Command, w => { w.Write(typeof(TCommandData).FullName); w.Write(ghostId); w.Write((int)stream.Length); w.Write(stream.ToArray()); });
            }
        }
    }
}

public struct CommandReceiveSystem<TCommandDataSerializer, TCommandData>
    where TCommandData : struct, ICommandData
    where TCommandDataSerializer : struct, ICommandDataSerializer<TCommandData>
{
    private EntityManager manager;
    public EntityQuery Query { get; private set; }

    public void OnCreate(ref SystemState state)
    {
        manager = state.EntityManager;
        Query = state.GetEntityQuery(ComponentType.ReadWrite<TCommandData>(), ComponentType.ReadOnly<GhostOwner>());
    }

    public ReceiveJobData InitJobData(ref SystemState state) =>
        new ReceiveJobData { manager = manager, receive = manager.World.GetExistingSystemManaged<NetworkReceiveSystem>() };

    public struct ReceiveJobData
    {
        internal EntityManager manager;
        internal NetworkReceiveSystem receive;

        /// <summary>Reads the commands that arrived for each entity's ghost, from its owner's connection only, into its buffer.</summary>
        public void Execute(ArchetypeChunk chunk, int orderIndex)
        {
            foreach (Entity entity in chunk.Entities)
            {
                if (!manager.HasComponent<GhostInstance>(entity)) continue;
                int ghostId = manager.GetComponentData<GhostInstance>(entity).ghostId;
                int owner = manager.GetComponentData<GhostOwner>(entity).NetworkId;
                DynamicBuffer<TCommandData> buffer = manager.GetBuffer<TCommandData>(entity);
                foreach (ReceivedCommand command in receive.Commands)
                {
                    if (command.Type != typeof(TCommandData).FullName || command.GhostId != ghostId ||
                        !manager.HasComponent<NetworkId>(command.Source) || manager.GetComponentData<NetworkId>(command.Source).Value != owner)
                        continue;
                    TCommandData data = default;
                    var reader = new DataStreamReader(command.Payload);
                    default(TCommandDataSerializer).Deserialize(ref reader, default, ref data);
                    // Replaces the client's tick with the server's count of receive updates, where
                    // Unity keeps the tick that arrived with the command.
                    data.Tick = new NetworkTick { TickIndex = receive.Tick };
                    buffer.Add(data);
                    // The same eight-entry cap as the client's buffer, where Unity keeps 64.
                    if (buffer.Length > 8) buffer.RemoveAt(0);
                }
            }
        }
    }
}

/// <summary>Stand-in for a ghost prefab's authoring: marks the prefab as a ghost that the server's instances replicate.</summary>
public class GhostAuthoringComponent : MonoBehaviour
{
    public class Baker : Baker<GhostAuthoringComponent>
    {
        public override void Bake(GhostAuthoringComponent authoring)
        {
            int hash = unchecked((int)2166136261);
            foreach (char c in authoring.gameObject.name) hash = unchecked((hash ^ c) * 16777619);
            // The ghost type is a hash of the GameObject's name, where Unity derives GhostType
            // from the prefab's asset GUID.
            AddComponent(GetEntity(TransformUsageFlags.Dynamic), new GhostType { Hash = hash });
        }
    }
}

/// <summary>The plain renderer: once a second, where the client's ghosts are (marking a coloured one).</summary>
[WorldSystemFilter(WorldSystemFilterFlags.ClientSimulation)]
[UpdateInGroup(typeof(PresentationSystemGroup))]
public partial class GhostScreenSystem : SystemBase
{
    private double lastPrinted = -1;

    protected internal override void OnUpdate()
    {
        if (World.Time.ElapsedTime - lastPrinted < 1) return;
        lastPrinted = World.Time.ElapsedTime;
        var parts = EntityManager.CreateEntityQuery(typeof(GhostInstance), typeof(LocalTransform)).Match().Select(e =>
        {
            LocalTransform t = EntityManager.GetComponentData<LocalTransform>(e);
            float angle = math.degrees(2 * MathF.Atan2(t.Rotation.value.z, t.Rotation.value.w));
            string colour = EntityManager.HasComponent<URPMaterialPropertyBaseColor>(e) ? " coloured" : "";
            return $"{EntityManager.GetName(e)} ({t.Position.x:0.0}, {t.Position.y:0.0}) {angle:0}°{colour}";
        }).ToList();
        if (parts.Count > 0) Console.WriteLine($"[screen] {World.Name}: " + string.Join(" | ", parts));
    }
}
