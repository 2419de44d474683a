// Stand-in for Unity.Entities component storage: one array a component type, indexed by entity, with enabled bits.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;

namespace Unity.Entities;

internal interface IStore
{
    bool Has(int index);
    bool IsEnabled(int index);
    void SetEnabled(int index, bool enabled);
    void Remove(int index);
    object Get(int index);
    void Set(int index, object value);
    void Copy(int from, int to);
}

internal class Store<T> : IStore
{
    public T[] Data = new T[64];
    public bool[] Present = new bool[64];
    public bool[] Enabled = new bool[64];

    public void Ensure(int index)
    {
        if (index < Data.Length) return;
        int size = Math.Max(index + 1, Data.Length * 2);
        Array.Resize(ref Data, size);
        Array.Resize(ref Present, size);
        Array.Resize(ref Enabled, size);
    }

    public void Add(int index, T value)
    {
        Ensure(index);
        if (!Present[index]) Enabled[index] = true;
        Present[index] = true;
        Data[index] = value;
    }

    public bool Has(int index) => index < Present.Length && Present[index];
    public bool IsEnabled(int index) => Has(index) && Enabled[index];
    public void SetEnabled(int index, bool enabled) => Enabled[index] = enabled;
    public void Remove(int index) { if (Has(index)) { Present[index] = false; Data[index] = default; } }
    public object Get(int index) => Data[index];
    public void Set(int index, object value) => Add(index, (T)value);
    public void Copy(int from, int to) { Add(to, Data[from]); Enabled[to] = Enabled[from]; }
}

public enum QueryMode { Enabled, Disabled, Present, Absent }

public class EntityManager
{
    internal readonly Dictionary<Type, IStore> stores = new Dictionary<Type, IStore>();
    private readonly List<int> versions = new List<int>();
    private readonly List<bool> alive = new List<bool>();
    private readonly Stack<int> free = new Stack<int>();
    internal readonly Dictionary<int, string> names = new Dictionary<int, string>();

    public World World { get; internal set; }

    internal Store<T> StoreOf<T>()
    {
        if (!stores.TryGetValue(typeof(T), out IStore store)) stores[typeof(T)] = store = new Store<T>();
        return (Store<T>)store;
    }

    internal IStore StoreOf(Type type)
    {
        if (!stores.TryGetValue(type, out IStore store))
            stores[type] = store = (IStore)Activator.CreateInstance(typeof(Store<>).MakeGenericType(type));
        return store;
    }

    public bool Exists(Entity entity) => entity.Index > 0 && entity.Index < alive.Count && alive[entity.Index] && versions[entity.Index] == entity.Version;

    private void Check(Entity entity) { if (!Exists(entity)) throw new ArgumentException($"{entity} does not exist"); }

    public Entity CreateEntity(params ComponentType[] types)
    {
        int index;
        if (free.Count > 0) index = free.Pop();
        else
        {
            if (alive.Count == 0) { alive.Add(false); versions.Add(0); }
            index = alive.Count;
            alive.Add(false);
            versions.Add(0);
        }
        alive[index] = true;
        versions[index]++;
        Entity entity = new Entity { Index = index, Version = versions[index] };
        foreach (ComponentType type in types) AddComponent(entity, type);
        return entity;
    }

    public Entity CreateSingleton<T>(T data = default) where T : struct
    {
        Entity entity = CreateEntity();
        AddComponentData(entity, data);
        return entity;
    }

    public void DestroyEntity(Entity entity)
    {
        if (!Exists(entity)) return;
        foreach (IStore store in stores.Values) store.Remove(entity.Index);
        alive[entity.Index] = false;
        names.Remove(entity.Index);
        free.Push(entity.Index);
    }

    public Entity Instantiate(Entity prefab)
    {
        Check(prefab);
        Entity entity = CreateEntity();
        foreach (var pair in stores)
            if (pair.Key != typeof(Prefab) && pair.Value.Has(prefab.Index)) pair.Value.Copy(prefab.Index, entity.Index);
        if (names.TryGetValue(prefab.Index, out string name)) names[entity.Index] = name;
        return entity;
    }

    public bool AddComponent(Entity entity, ComponentType type)
    {
        Check(entity);
        IStore store = StoreOf(type.Type);
        if (store.Has(entity.Index)) return false;
        store.Set(entity.Index, Activator.CreateInstance(type.Type));
        return true;
    }

    public bool AddComponent<T>(Entity entity) => AddComponent(entity, typeof(T));

    public bool AddComponentData<T>(Entity entity, T data) where T : struct
    {
        Check(entity);
        bool added = !StoreOf<T>().Has(entity.Index);
        StoreOf<T>().Add(entity.Index, data);
        return added;
    }

    internal void AddComponentObject(Entity entity, object data)
    {
        Check(entity);
        StoreOf(data.GetType()).Set(entity.Index, data);
    }

    public bool HasComponent<T>(Entity entity) => Exists(entity) && stores.TryGetValue(typeof(T), out IStore store) && store.Has(entity.Index);

    public T GetComponentData<T>(Entity entity)
    {
        if (!HasComponent<T>(entity)) throw new ArgumentException($"{entity} has no {typeof(T).Name}");
        return StoreOf<T>().Data[entity.Index];
    }

    public void SetComponentData<T>(Entity entity, T data)
    {
        if (!HasComponent<T>(entity)) throw new ArgumentException($"{entity} has no {typeof(T).Name}");
        StoreOf<T>().Data[entity.Index] = data;
    }

    public void SetComponentEnabled<T>(Entity entity, bool value)
    {
        if (!HasComponent<T>(entity)) throw new ArgumentException($"{entity} has no {typeof(T).Name}");
        StoreOf<T>().SetEnabled(entity.Index, value);
    }

    public DynamicBuffer<T> AddBuffer<T>(Entity entity)
    {
        Check(entity);
        // A buffer is kept under its element type, so that queries name it as Unity's do.
        if (!stores.TryGetValue(typeof(T), out IStore store)) stores[typeof(T)] = store = new Store<DynamicBuffer<T>>();
        var buffer = new DynamicBuffer<T>(new List<T>());
        ((Store<DynamicBuffer<T>>)store).Add(entity.Index, buffer);
        return buffer;
    }

    public DynamicBuffer<T> GetBuffer<T>(Entity entity)
    {
        if (!HasComponent<T>(entity)) throw new ArgumentException($"{entity} has no buffer of {typeof(T).Name}");
        return ((Store<DynamicBuffer<T>>)stores[typeof(T)]).Data[entity.Index];
    }

    public void SetName(Entity entity, string name) => names[entity.Index] = name;
    public string GetName(Entity entity) => names.TryGetValue(entity.Index, out string name) ? name : "";

    public EntityQuery CreateEntityQuery(params ComponentType[] types)
    {
        var query = new EntityQuery(this);
        foreach (ComponentType type in types) query.Require(type.Type, QueryMode.Enabled);
        return query;
    }

    public EntityQuery CreateEntityQuery(EntityQueryBuilder builder) => builder.Build(this);

    internal List<Entity> Match(List<KeyValuePair<Type, QueryMode>> requirements)
    {
        var result = new List<Entity>();
        var checks = requirements.Select(r => (store: stores.TryGetValue(r.Key, out IStore s) ? s : null, mode: r.Value)).ToList();
        if (checks.Any(c => c.store == null && c.mode != QueryMode.Absent)) return result;
        stores.TryGetValue(typeof(Prefab), out IStore prefabs);
        for (int index = 1; index < alive.Count; index++)
        {
            if (!alive[index] || (prefabs != null && prefabs.Has(index))) continue;
            bool ok = true;
            foreach (var (store, mode) in checks)
            {
                bool has = store != null && store.Has(index);
                ok = mode switch
                {
                    QueryMode.Enabled => has && store.IsEnabled(index),
                    QueryMode.Disabled => has && !store.IsEnabled(index),
                    QueryMode.Present => has,
                    _ => !has,
                };
                if (!ok) break;
            }
            if (ok) result.Add(new Entity { Index = index, Version = versions[index] });
        }
        return result;
    }

    /// <summary>All live entities, prefabs included, for the stand-in's own lookups.</summary>
    internal IEnumerable<Entity> AllEntities()
    {
        for (int index = 1; index < alive.Count; index++)
            if (alive[index]) yield return new Entity { Index = index, Version = versions[index] };
    }
}

public class EntityQuery : IDisposable
{
    private readonly EntityManager entityManager;
    internal readonly List<KeyValuePair<Type, QueryMode>> requirements = new List<KeyValuePair<Type, QueryMode>>();

    internal EntityQuery(EntityManager entityManager) { this.entityManager = entityManager; }
    internal EntityManager Manager => entityManager;

    internal void Require(Type type, QueryMode mode)
    {
        int at = requirements.FindIndex(r => r.Key == type);
        if (at >= 0) requirements[at] = new KeyValuePair<Type, QueryMode>(type, mode);
        else requirements.Add(new KeyValuePair<Type, QueryMode>(type, mode));
    }

    internal List<Entity> Match() => entityManager.Match(requirements);

    /// <summary>Ignores enabled bits, as Unity's does: a disabled component still counts as there.</summary>
    public bool IsEmptyIgnoreFilter => entityManager.Match(requirements.Select(r =>
        new KeyValuePair<Type, QueryMode>(r.Key, r.Value == QueryMode.Absent ? r.Value : QueryMode.Present)).ToList()).Count == 0;
    public int CalculateEntityCount() => Match().Count;
    public NativeArray<Entity> ToEntityArray(Allocator allocator) => new NativeArray<Entity>(Match().ToArray());

    public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) =>
        new NativeArray<T>(Match().Select(e => entityManager.GetComponentData<T>(e)).ToArray());

    public Entity GetSingletonEntity()
    {
        List<Entity> match = Match();
        if (match.Count != 1) throw new InvalidOperationException($"Expected one entity for a singleton but found {match.Count}");
        return match[0];
    }

    public T GetSingleton<T>() => entityManager.GetComponentData<T>(GetSingletonEntity());
    public RefRW<T> GetSingletonRW<T>() => new RefRW<T>(entityManager.StoreOf<T>(), GetSingletonEntity().Index);
    public void SetSingleton<T>(T value) => entityManager.SetComponentData(GetSingletonEntity(), value);
    public void Dispose() { }
}

public class EntityQueryBuilder
{
    private readonly List<Type> all = new List<Type>();
    public EntityQueryBuilder(Allocator allocator) { }
    public EntityQueryBuilder WithAllRW<T>() { all.Add(typeof(T)); return this; }
    public void Reset() => all.Clear();

    internal EntityQuery Build(EntityManager entityManager)
    {
        var query = new EntityQuery(entityManager);
        foreach (Type type in all) query.Require(type, QueryMode.Enabled);
        return query;
    }
}

public struct RefRW<T>
{
    private readonly Store<T> store;
    private readonly int index;
    internal RefRW(Store<T> store, int index) { this.store = store; this.index = index; }
    public ref T ValueRW => ref store.Data[index];
    public T ValueRO => store.Data[index];
}

public struct RefRO<T>
{
    private readonly Store<T> store;
    private readonly int index;
    internal RefRO(Store<T> store, int index) { this.store = store; this.index = index; }
    public T ValueRO => store.Data[index];
}

public struct EnabledRefRW<T>
{
    private readonly Store<T> store;
    private readonly int index;
    internal EnabledRefRW(Store<T> store, int index) { this.store = store; this.index = index; }
    public ref bool ValueRW => ref store.Enabled[index];
}

public struct DynamicBuffer<T>
{
    private readonly List<T> items;
    internal DynamicBuffer(List<T> items) { this.items = items; }
    public int Length => items.Count;
    public T this[int index] => items[index];
    public void Add(T item) => items.Add(item);
    public void RemoveAt(int index) => items.RemoveAt(index);
}
