// Stand-in for Unity.NetCode and Unity.Networking.Transport serialization: data streams, RPC and command serializers, the serializer registry.
using System;
using System.Collections.Generic;
using System.IO;
using Unity.Collections;
using Unity.Entities;
using Unity.Networking.Transport;

namespace Unity.NetCode;

public struct RpcSerializerState { }
public struct RpcDeserializerState { }

public interface IRpcCommandSerializer<T> where T : struct, IRpcCommand
{
    void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in T data);
    void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref T data);
    PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute();
}

public interface ICommandDataSerializer<T> where T : struct, ICommandData
{
    void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in T data);
    void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref T data);
    void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in T data, in T baseline, StreamCompressionModel compressionModel);
    void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref T data, in T baseline, StreamCompressionModel compressionModel);
}

public struct PortableFunctionPointer<T> where T : Delegate
{
    /// <summary>
    /// Holds the managed delegate itself, where Unity keeps a Burst-compilable function pointer.
    /// </summary>
    internal readonly T Delegate;
    public PortableFunctionPointer(T function) { Delegate = function; }
}

public static class RpcExecutor
{
    public delegate void ExecuteDelegate(ref Parameters parameters);

    public struct Parameters
    {
        public DataStreamReader Reader;
        public Entity Connection;
        public RpcDeserializerState DeserializerState;
        internal EntityManager Manager;
    }

    /// <summary>Reads the RPC with its serializer and creates the request entity that the game's systems look for.</summary>
    public static void ExecuteCreateRequestComponent<TActionSerializer, TActionRequest>(ref Parameters parameters)
        where TActionRequest : struct, IRpcCommand
        where TActionSerializer : struct, IRpcCommandSerializer<TActionRequest>
    {
        TActionRequest request = default;
        default(TActionSerializer).Deserialize(ref parameters.Reader, parameters.DeserializerState, ref request);
        // Creates the request entity at once through the EntityManager, where Unity records it in
        // the parameters' command buffer for later playback.
        Entity entity = parameters.Manager.CreateEntity();
        parameters.Manager.AddComponentData(entity, request);
        parameters.Manager.AddComponentData(entity, new ReceiveRpcCommandRequest { SourceConnection = parameters.Connection });
    }
}

public interface IGhostComponentSerializerRegistration { }

public struct ComponentTypeSerializationStrategy
{
    public FixedString64Bytes DisplayName;
    public ComponentType Component;
    public ulong Hash;
    public short SelfIndex;
    public short SerializerIndex;
    public GhostPrefabType PrefabType;
    public GhostSendType SendTypeOptimization;
    public byte SendForChildEntities;
    public byte IsDefaultSerializer;
    public byte IsInputComponent;
    public byte IsInputBuffer;
    public byte IsTestVariant;
    public byte HasDontSupportPrefabOverridesAttribute;
}

public struct GhostComponentSerializerCollectionData : IComponentData
{
    internal List<ComponentTypeSerializationStrategy> Strategies;
    /// <summary>Each input component with the buffer that carries it, as the game's registration pairs them.</summary>
    internal List<(Type input, Type buffer)> InputComponents;

    public void AddSerializationStrategy(ref ComponentTypeSerializationStrategy strategy)
    {
        strategy.SelfIndex = (short)Strategies.Count;
        Strategies.Add(strategy);
    }

    public void AddInputComponent(ComponentType input, ComponentType buffer)
    {
        if (!Strategies.Exists(s => s.Component.Type == input.Type) || !Strategies.Exists(s => s.Component.Type == buffer.Type))
            throw new InvalidOperationException("Input component and buffer must be registered before they are paired");
        InputComponents.Add((input.Type, buffer.Type));
    }
}
