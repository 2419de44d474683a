// Stand-in for Unity.Entities systems: ISystem and SystemBase, groups ordered by their attributes, RequireForUpdate, SystemAPI.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Jobs;

namespace Unity.Entities;

/// <summary>
/// World scans the loaded assemblies for ISystem structs and SystemBase classes and keeps those its
/// WorldSystemFilter allows. It drops any system whose group the world lacks, files each of the
/// rest under its group, sorts every group, and then calls OnCreate on the groups before the other
/// systems. World.Update takes its time from UnityEngine.Time and updates the three root groups in
/// turn, and each SystemState sets SystemAPI.current around its OnUpdate.
/// </summary>
public interface ISystem
{
    void OnCreate(ref SystemState state) { }
    void OnUpdate(ref SystemState state) { }
    void OnDestroy(ref SystemState state) { }
}

public class SystemState
{
    internal readonly List<EntityQuery> required = new List<EntityQuery>();
    internal object system;
    internal Type type;
    public World World { get; internal set; }
    public EntityManager EntityManager => World.EntityManager;
    public bool Enabled { get; set; } = true;
    public JobHandle Dependency { get; set; }

    public void RequireForUpdate<T>() => required.Add(EntityManager.CreateEntityQuery(typeof(T)));
    public void RequireForUpdate(EntityQuery query) => required.Add(query);
    public EntityQuery GetEntityQuery(EntityQueryBuilder builder) => EntityManager.CreateEntityQuery(builder);
    public EntityQuery GetEntityQuery(params ComponentType[] types) => EntityManager.CreateEntityQuery(types);
    public BufferTypeHandle<T> GetBufferTypeHandle<T>(bool isReadOnly) => new BufferTypeHandle<T>();

    internal void Update()
    {
        if (!Enabled || required.Any(q => q.IsEmptyIgnoreFilter)) return;
        SystemState previous = SystemAPI.current;
        SystemAPI.current = this;
        try
        {
            if (system is SystemBase managed) managed.OnUpdate();
            else { SystemState self = this; ((ISystem)system).OnUpdate(ref self); }
        }
        finally { SystemAPI.current = previous; }
    }
}

public abstract class SystemBase
{
    internal SystemState state;
    public World World => state.World;
    public EntityManager EntityManager => state.EntityManager;
    protected ForEachLambda Entities => new ForEachLambda(EntityManager);
    protected internal virtual void OnCreate() { }
    protected internal abstract void OnUpdate();
    protected internal virtual void OnDestroy() { }
}

public class ComponentSystemGroup : SystemBase
{
    internal readonly List<SystemState> systems = new List<SystemState>();

    protected internal override void OnUpdate()
    {
        foreach (SystemState system in systems) system.Update();
    }
}

public class InitializationSystemGroup : ComponentSystemGroup { }
public class SimulationSystemGroup : ComponentSystemGroup { }
public class PresentationSystemGroup : ComponentSystemGroup { }

[UpdateInGroup(typeof(SimulationSystemGroup), OrderLast = true)]
public class LateSimulationSystemGroup : ComponentSystemGroup { }

/// <summary>Runs its systems at a fixed 60 steps a second, with SystemAPI.Time.DeltaTime set to one step.</summary>
[UpdateInGroup(typeof(SimulationSystemGroup), OrderFirst = true)]
public class FixedStepSimulationSystemGroup : ComponentSystemGroup
{
    public const float Timestep = 1f / 60f;
    private float accumulated;

    protected internal override void OnUpdate()
    {
        TimeData frame = World.Time;
        accumulated = Math.Min(accumulated + frame.DeltaTime, Timestep * 4);
        while (accumulated >= Timestep)
        {
            accumulated -= Timestep;
            World.Time = new TimeData { DeltaTime = Timestep, ElapsedTime = frame.ElapsedTime };
            base.OnUpdate();
        }
        World.Time = frame;
    }
}

public class World : IDisposable
{
    private static World defaultWorld;
    public static readonly List<World> All = new List<World>();

    public static World DefaultGameObjectInjectionWorld
    {
        get => defaultWorld;
        set => defaultWorld = value;
    }

    public string Name { get; }
    public WorldFlags Flags { get; }
    public EntityManager EntityManager { get; }
    public bool IsCreated { get; private set; }
    public TimeData Time { get; internal set; }
    internal readonly HashSet<string> bakedScenes = new HashSet<string>();
    private readonly Dictionary<Type, SystemState> systems = new Dictionary<Type, SystemState>();
    private readonly List<SystemState> roots = new List<SystemState>();

    public World(string name, WorldFlags flags = WorldFlags.Game)
    {
        Name = name;
        Flags = flags;
        EntityManager = new EntityManager { World = this };
        IsCreated = true;
        All.Add(this);
    }

    private static List<Type> types;

    /// <summary>Every type of the loaded assemblies that reference this stand-in, the stand-in's own included.</summary>
    internal static List<Type> Types()
    {
        var own = typeof(World).Assembly;
        return types ??= AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a == own || a.GetReferencedAssemblies().Any(r => r.Name == own.GetName().Name))
            .SelectMany(a => a.GetTypes()).OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
    }

    /// <summary>Creates the systems whose WorldSystemFilter takes this world; no filter takes every world.</summary>
    internal void CreateSystems(WorldSystemFilterFlags filter)
    {
        var chosen = Types().Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition &&
            ((t.IsValueType && typeof(ISystem).IsAssignableFrom(t)) || t.IsSubclassOf(typeof(SystemBase)))).Where(t =>
        {
            var attribute = t.GetCustomAttributes(typeof(WorldSystemFilterAttribute), true).FirstOrDefault() as WorldSystemFilterAttribute;
            return attribute == null || (attribute.FilterFlags & filter) != 0;
        }).ToList();
        Type[] rootTypes = { typeof(InitializationSystemGroup), typeof(SimulationSystemGroup), typeof(PresentationSystemGroup) };
        // Drops systems whose group is not in this world, until nothing more drops.
        while (true)
        {
            var kept = chosen.Where(t => rootTypes.Contains(t) || chosen.Contains(GroupOf(t))).ToList();
            if (kept.Count == chosen.Count) break;
            chosen = kept;
        }
        foreach (Type type in chosen.OrderBy(t => typeof(ComponentSystemGroup).IsAssignableFrom(t) ? 0 : 1))
            systems[type] = new SystemState { World = this, type = type, system = Activator.CreateInstance(type) };
        foreach (Type rootType in rootTypes) roots.Add(systems[rootType]);
        foreach (Type type in chosen.Where(t => !rootTypes.Contains(t)))
            ((ComponentSystemGroup)systems[GroupOf(type)].system).systems.Add(systems[type]);
        foreach (SystemState group in systems.Values.Where(s => s.system is ComponentSystemGroup))
            Sort(((ComponentSystemGroup)group.system).systems);
        foreach (Type type in chosen.OrderBy(t => typeof(ComponentSystemGroup).IsAssignableFrom(t) ? 0 : 1))
        {
            SystemState state = systems[type];
            if (state.system is SystemBase managed) { managed.state = state; managed.OnCreate(); }
            else { SystemState self = state; ((ISystem)state.system).OnCreate(ref self); }
        }
    }

    private static Type GroupOf(Type type) =>
        (type.GetCustomAttributes(typeof(UpdateInGroupAttribute), true).FirstOrDefault() as UpdateInGroupAttribute)?.GroupType
        ?? typeof(SimulationSystemGroup);

    /// <summary>OrderFirst, then the rest, then OrderLast; UpdateBefore and UpdateAfter inside the group.</summary>
    private static void Sort(List<SystemState> list)
    {
        int Bucket(Type t)
        {
            var attribute = t.GetCustomAttributes(typeof(UpdateInGroupAttribute), true).FirstOrDefault() as UpdateInGroupAttribute;
            return attribute == null ? 1 : attribute.OrderFirst ? 0 : attribute.OrderLast ? 2 : 1;
        }
        var types = list.Select(s => s.type).ToList();
        var after = types.ToDictionary(t => t, t => new HashSet<Type>());
        foreach (Type t in types)
        {
            foreach (UpdateAfterAttribute a in t.GetCustomAttributes(typeof(UpdateAfterAttribute), true))
                if (after.ContainsKey(a.SystemType)) after[t].Add(a.SystemType);
            foreach (UpdateBeforeAttribute b in t.GetCustomAttributes(typeof(UpdateBeforeAttribute), true))
                if (after.ContainsKey(b.SystemType)) after[b.SystemType].Add(t);
        }
        var order = new List<SystemState>();
        var pending = list.OrderBy(s => Bucket(s.type)).ToList();
        while (pending.Count > 0)
        {
            // A cycle of UpdateBefore and UpdateAfter is broken here by taking the first pending
            // system, with no error, while Unity reports such a cycle.
            SystemState next = pending.FirstOrDefault(s => after[s.type].All(t => order.Any(o => o.type == t))) ?? pending[0];
            order.Add(next);
            pending.Remove(next);
        }
        list.Clear();
        list.AddRange(order);
    }

    /// <summary>A system's state, as Unity's World.Unmanaged.GetExistingSystemState gives it.</summary>
    public SystemState GetExistingSystemState(Type systemType) => systems.TryGetValue(systemType, out SystemState s) ? s : null;

    public T GetExistingSystemManaged<T>() where T : SystemBase => systems.TryGetValue(typeof(T), out SystemState s) ? (T)s.system : null;

    public void Update()
    {
        Time = new TimeData { DeltaTime = UnityEngine.Time.deltaTime, ElapsedTime = Time.ElapsedTime + UnityEngine.Time.deltaTime };
        foreach (SystemState root in roots)
        {
            if (!IsCreated) return;
            root.Update();
        }
    }

    public void Dispose()
    {
        if (!IsCreated) return;
        foreach (SystemState state in systems.Values)
        {
            if (state.system is SystemBase managed) managed.OnDestroy();
            else { SystemState self = state; ((ISystem)state.system).OnDestroy(ref self); }
        }
        IsCreated = false;
        All.Remove(this);
        if (defaultWorld == this) defaultWorld = null;
    }

    public override string ToString() => Name;
}

public interface ICustomBootstrap
{
    bool Initialize(string defaultWorldName);
}

public static class DefaultWorldInitialization
{
    /// <summary>What Unity does at start: a custom bootstrap of the game may make the worlds; if it returns false the default world is made.</summary>
    public static void Initialize(string defaultWorldName)
    {
        // Bootstrap types from other assemblies sort ahead of those in this one, such as
        // ClientServerBootstrap, so a game's own bootstrap wins; among several, the first by full
        // name is used.
        Type bootstrapType = World.Types().Where(t => !t.IsAbstract && typeof(ICustomBootstrap).IsAssignableFrom(t))
            .OrderBy(t => t.Assembly == typeof(World).Assembly ? 1 : 0).FirstOrDefault();
        if (bootstrapType != null && ((ICustomBootstrap)Activator.CreateInstance(bootstrapType)).Initialize(defaultWorldName)) return;
        var world = new World(defaultWorldName, WorldFlags.Live | WorldFlags.Game);
        world.CreateSystems(WorldSystemFilterFlags.Default);
        World.DefaultGameObjectInjectionWorld = world;
    }
}
