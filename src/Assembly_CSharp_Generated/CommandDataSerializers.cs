/*
 * Moves NetcodePlayerInput command buffers over the network and carries one RPC. A serializer
 * struct writes and reads the two input fields, either raw or packed as deltas against a baseline,
 * and computes a change mask. The send and receive systems give that serializer to netcode's
 * CommandSendSystem and CommandReceiveSystem helpers and schedule their chunk jobs. A compare
 * system reuses the same change mask to add ticks to the UniqueInputTickMap singleton. GameOverRpc
 * gets its own serializer with an executor function pointer, and the input type gets an event
 * helper whose methods do nothing.
 */
using AOT;
using Unity.Entities;
using Unity.Collections;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Networking.Transport;
using Unity.NetCode;
using Unity.Collections.LowLevel.Unsafe;
using Unity.NetCode.LowLevel.Unsafe;

namespace Assembly_CSharp_Generated
{
    /// <summary>
    /// Field order is the wire format: each Serialize writes VerticalInput then RotationInput, and
    /// the matching Deserialize reads them in that order, so adding or reordering a field means
    /// changing all four methods together.
    /// </summary>
    internal struct Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataSerializer : ICommandDataSerializer<InputBufferData<NetcodePlayerInput>>
    {
        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in InputBufferData<NetcodePlayerInput> data)
        {
            writer.WriteFloat(data.InternalInput.VerticalInput);
            writer.WriteInt(data.InternalInput.RotationInput);
        }
        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref InputBufferData<NetcodePlayerInput> data)
        {
            data.InternalInput.VerticalInput = reader.ReadFloat();
            data.InternalInput.RotationInput = reader.ReadInt();
        }

        /// <summary>
        /// In the delta form, each field is encoded relative to the baseline's value with the given
        /// compression model, so an unchanged field costs few bits. The reader needs the identical
        /// baseline and model to recover the value.
        /// </summary>
        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in InputBufferData<NetcodePlayerInput> data, in InputBufferData<NetcodePlayerInput> baseline, StreamCompressionModel compressionModel)
        {
            writer.WritePackedFloatDelta(data.InternalInput.VerticalInput, baseline.InternalInput.VerticalInput, compressionModel);
            writer.WritePackedIntDelta(data.InternalInput.RotationInput, baseline.InternalInput.RotationInput, compressionModel);
        }

        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref InputBufferData<NetcodePlayerInput> data, in InputBufferData<NetcodePlayerInput> baseline, StreamCompressionModel compressionModel)
        {
            data.InternalInput.VerticalInput = reader.ReadPackedFloatDelta(baseline.InternalInput.VerticalInput, compressionModel);
            data.InternalInput.RotationInput = reader.ReadPackedIntDelta(baseline.InternalInput.RotationInput, compressionModel);
        }

        /// <summary>
        /// Returns 1 if either field differs from the baseline and 0 if both match. For example,
        /// VerticalInput 0.5 against 0.5 and RotationInput 1 against 0 gives 0 | 1 = 1. Both fields
        /// set the same bit, so the mask shows that something changed, not which field.
        /// </summary>
        public uint CalculateChangeMask(in InputBufferData<NetcodePlayerInput> snapshot, in   InputBufferData<NetcodePlayerInput> baseline)
        {
            // Float inequality treats NaN as unequal to itself, so a NaN VerticalInput always
            // counts as a change.
            int changeMask = (snapshot.InternalInput.VerticalInput != baseline.InternalInput.VerticalInput) ? 1 : 0;
            changeMask |= (snapshot.InternalInput.RotationInput != baseline.InternalInput.RotationInput) ? 1 : 0;
            return (uint)changeMask;
        }

        public FixedString64Bytes ToFixedString()
        {
            return (FixedString64Bytes)"NetcodePlayerInput";
        }
    }

    // SEND SYSTEM
    [UpdateInGroup(typeof(CommandSendSystemGroup))]
    [BurstCompile]
    internal partial struct Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataSendCommandSystem : ISystem
    {
        /// <summary>
        /// Holds netcode's send state and query; it is set up in OnCreate, which ECS runs before
        /// any OnUpdate that reads Query or InitJobData.
        /// </summary>
        CommandSendSystem<Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataSerializer, InputBufferData<NetcodePlayerInput>> m_CommandSend;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            m_CommandSend.OnCreate(ref state);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Skips scheduling on updates where the helper reports nothing to send.
            if (!m_CommandSend.ShouldRunCommandJob(ref state))
                return;

            var sendJob = new SendJob
            {
                data = m_CommandSend.InitJobData(ref state),
            };
            // Chaining onto state.Dependency makes the job wait for earlier writers of the same
            // components and makes later systems wait for it.
            state.Dependency = sendJob.Schedule(m_CommandSend.Query, state.Dependency);
        }

        [BurstCompile]
        partial struct SendJob : IJobChunk
        {
            public CommandSendSystem<Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataSerializer, InputBufferData<NetcodePlayerInput>>.SendJobData data;
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                data.Execute(chunk, unfilteredChunkIndex);
            }
        }

    }

    // RECEIVE SYSTEM
    [UpdateInGroup(typeof(CommandReceiveSystemGroup))]
    [BurstCompile]
    internal partial struct Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataReceiveCommandSystem : ISystem
    {
        CommandReceiveSystem<Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataSerializer, InputBufferData<NetcodePlayerInput>> m_CommandRecv;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            m_CommandRecv.OnCreate(ref state);
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Unlike the send system, this has no early-exit check, so the receive job is
            // scheduled on every update that runs.
            var receiveJob = new ReceiveJob
            {
                data = m_CommandRecv.InitJobData(ref state),
            };

            state.Dependency = receiveJob.Schedule(m_CommandRecv.Query, state.Dependency);
        }

        [BurstCompile]
        partial struct ReceiveJob : IJobChunk
        {
            public CommandReceiveSystem<Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataSerializer, InputBufferData<NetcodePlayerInput>>.ReceiveJobData data;
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                data.Execute(chunk, unfilteredChunkIndex);
            }
        }

    }

    [UpdateInGroup(typeof(CompareCommandSystemGroup))]
    [BurstCompile]
    internal partial struct Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataCompareCommandSystem : ISystem
    {
        /// <summary>
        /// A read-only buffer handle that OnUpdate refreshes with Update before each use in a job.
        /// </summary>
        BufferTypeHandle<InputBufferData<NetcodePlayerInput>> m_Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataHandle;
        EntityQuery m_Query;
        EntityQuery m_TickMapQuery;

        [BurstCompile]
        public void OnCreate(ref SystemState state)
        {
            // One builder produces both queries; Reset clears the first description, so the second
            // query matches only UniqueInputTickMap.
            var builder = new EntityQueryBuilder(Allocator.Temp)
                .WithAllRW<InputBufferData<NetcodePlayerInput>>();
            m_Query = state.GetEntityQuery(builder);
            builder.Reset();
            builder.WithAllRW<UniqueInputTickMap>();
            m_TickMapQuery = state.GetEntityQuery(builder);
            m_Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataHandle =
                state.GetBufferTypeHandle<InputBufferData<NetcodePlayerInput>>(true);
            // The system runs only when some entity has an input buffer and the tick-map singleton
            // exists, which also keeps the GetSingletonRW call in OnUpdate from failing.
            state.RequireForUpdate(m_Query);
            state.RequireForUpdate<UniqueInputTickMap>();
        }

        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            m_Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataHandle.Update(ref state);

            // The map's ParallelWriter lets chunk jobs add ticks concurrently.
            var compareJob = new CompareJob
            {
                inputTypeHandle = m_Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataHandle,
                map = m_TickMapQuery.GetSingletonRW<UniqueInputTickMap>().ValueRW.Value
            };
            // Parallel scheduling works because the buffers are only read and the map is written
            // only through its parallel writer.
            state.Dependency = compareJob.ScheduleParallel(m_Query, state.Dependency);
        }

        [BurstCompile]
        partial struct CompareJob : IJobChunk
        {
            [ReadOnly] public BufferTypeHandle<InputBufferData<NetcodePlayerInput>> inputTypeHandle;
            public NativeParallelHashMap<NetworkTick, NetworkTick>.ParallelWriter map;

            /// <summary>
            /// Records each tick whose input differs from the input of the tick before it.
            /// </summary>
            public void Execute(in ArchetypeChunk chunk, int unfilteredChunkIndex, bool useEnabledMask, in v128 chunkEnabledMask)
            {
                // The serializer holds no state, so a default instance is enough to call
                // CalculateChangeMask.
                var serializer = new Assembly_CSharp_Generated_NetcodePlayerInputNetcodePlayerInputInputBufferDataSerializer();
                var inputBuffers = chunk.GetBufferAccessor(ref inputTypeHandle);
                for (int i = 0; i < inputBuffers.Length; i++)
                {
                    var inputBuffer = inputBuffers[i];
                    // Starting at 1 compares each element with the one stored before it in the
                    // buffer, so a buffer with 0 or 1 entries adds nothing.
                    for (int j = 1; j < inputBuffer.Length; j++)
                    {
                        // TryAdd leaves an existing key in place, so a tick found in several
                        // entities or chunks is stored once; the tick is both key and value.
                        if (serializer.CalculateChangeMask(inputBuffer[j], inputBuffer[j - 1]) != 0)
                            map.TryAdd(inputBuffer[j].Tick, inputBuffer[j].Tick);
                    }
                }
            }
        }

    }

    /// <summary>
    /// The RPC payload is two ints, Player1Score then Player2Score, and Deserialize reads them in
    /// that same order.
    /// </summary>
    [BurstCompile]
    internal struct Assembly_CSharp_Generated_GameOverRpcSerializer : IComponentData, IQueryTypeParameter, IRpcCommandSerializer<GameOverRpc>
    {
        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in GameOverRpc data)
        {
            writer.WriteInt(data.Player1Score);
            writer.WriteInt(data.Player2Score);
        }

        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref GameOverRpc data)
        {
            data.Player1Score = reader.ReadInt();
            data.Player2Score = reader.ReadInt();
        }

        /// <summary>
        /// Netcode calls this entry point for a received GameOverRpc. RpcExecutor's helper reads
        /// the payload through this serializer and creates a request entity carrying the component.
        /// DisableDirectCall and MonoPInvokeCallback let it be called through a function pointer.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(RpcExecutor.ExecuteDelegate))]
        private static void InvokeExecute(ref RpcExecutor.Parameters parameters)
        {
            RpcExecutor.ExecuteCreateRequestComponent<Assembly_CSharp_Generated_GameOverRpcSerializer, GameOverRpc>(ref parameters);
        }
        /// <summary>
        /// The pointer is built once in the static initializer, so every CompileExecute call
        /// returns the same pointer.
        /// </summary>
        static readonly PortableFunctionPointer<RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer =
            new PortableFunctionPointer<RpcExecutor.ExecuteDelegate>(InvokeExecute);
        public PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute()
        {
            return InvokeExecuteFunctionPointer;
        }

    }
}

namespace Assembly_CSharp_Generated
{
    /// <summary>
    /// Both methods have empty bodies, so any input passed through them is left as it was.
    /// </summary>
    internal struct Assembly_CSharp_Generated_NetcodePlayerInputEventHelper : IInputEventHelper<NetcodePlayerInput>
    {
        public void DecrementEvents(ref NetcodePlayerInput input, in NetcodePlayerInput prevInput)
        {
        }

        public void IncrementEvents(ref NetcodePlayerInput input, in NetcodePlayerInput lastInput)
        {
        }
    }
}
