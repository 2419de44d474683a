/*
 * Registers netcode serialization for the player input type once, when the world is created.
 * OnCreate gets the shared serializer collection singleton. It adds one strategy for
 * NetcodePlayerInput, marked as an input component, and one for its InputBufferData buffer, marked
 * as an input buffer. It then pairs the two with AddInputComponent. The CreateAfter and
 * CreateBefore attributes place this creation after the collection group exists and before the
 * default-variant group is created, and OnUpdate switches the system off, so all the work happens
 * in OnCreate.
 */
using Unity.Entities;
using Unity.NetCode;
using Unity.Collections;
using Unity.Networking.Transport;
using Unity.Burst;
using Unity.Mathematics;

namespace Assembly_CSharp.Generated
{
    [BurstCompile]
    [UpdateInGroup(typeof(GhostComponentSerializerCollectionSystemGroup))]
    [CreateAfter(typeof(GhostComponentSerializerCollectionSystemGroup))]
    [CreateBefore(typeof(DefaultVariantSystemGroup))]
    [BakingVersion(true)]
    public partial struct GhostComponentSerializerRegistrationSystem : ISystem, IGhostComponentSerializerRegistration
    {
        public void OnCreate(ref SystemState state)
        {
            // A Temp allocation is enough because the builder is only used to create the query
            // within this call.
            var queryBuilder = new EntityQueryBuilder(Allocator.Temp).WithAllRW<GhostComponentSerializerCollectionData>();
            var query = state.EntityManager.CreateEntityQuery(queryBuilder);
            // GetSingletonRW requires exactly one entity holding the collection data, and the ref
            // local writes straight into that component.
            ref var singleton = ref query.GetSingletonRW<GhostComponentSerializerCollectionData>().ValueRW;
            var strategy = new ComponentTypeSerializationStrategy();
            strategy = new ComponentTypeSerializationStrategy{
                        DisplayName = "NetcodePlayerInput",
                        Component = ComponentType.ReadWrite<NetcodePlayerInput>(),
                        Hash = 8964778669317387090ul,
                        SelfIndex = -1,
                        SerializerIndex = -1,
                        PrefabType = GhostPrefabType.All,
                        SendTypeOptimization = GhostSendType.AllClients,
                        SendForChildEntities = 0,
                        IsDefaultSerializer = 1,
                        IsInputComponent = 1,
                        IsInputBuffer = 0,
                        IsTestVariant = 0,
                        HasDontSupportPrefabOverridesAttribute = 0,
                    };
            // The strategy variable is reused for the second registration, so each strategy is
            // added before it is overwritten.
            singleton.AddSerializationStrategy(ref strategy);
            strategy = new ComponentTypeSerializationStrategy{
                        DisplayName = "Unity.NetCode.InputBufferData<NetcodePlayerInput>",
                        Component = ComponentType.ReadWrite<InputBufferData<NetcodePlayerInput>>(),
                        Hash = 8796590218032338650ul,
                        SelfIndex = -1,
                        SerializerIndex = -1,
                        PrefabType = GhostPrefabType.All,
                        SendTypeOptimization = GhostSendType.AllClients,
                        SendForChildEntities = 0,
                        IsDefaultSerializer = 1,
                        IsInputComponent = 0,
                        IsInputBuffer = 1,
                        IsTestVariant = 0,
                        HasDontSupportPrefabOverridesAttribute = 0,
                    };
            singleton.AddSerializationStrategy(ref strategy);
            // Called only after both strategies above are added, this links the input component
            // with the buffer type that holds its per-tick history.
            singleton.AddInputComponent(ComponentType.ReadWrite<NetcodePlayerInput>(), ComponentType.ReadWrite<InputBufferData<NetcodePlayerInput>>());
        }
        [BurstCompile]
        public void OnUpdate(ref SystemState state)
        {
            // Disabling stops any further updates, because the registration needs only OnCreate.
            state.Enabled = false;
        }
    }
}
