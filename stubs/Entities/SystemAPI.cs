// Stand-in for Unity.Entities SystemAPI: queries of one to three items, singletons and time of the system being updated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Entities;

/// <summary>
/// Every call works on the world of the system being updated, which SystemState.Update puts in the
/// thread-static field. A query matches its entities only when it is enumerated. Each item is read
/// through a delegate that QueryItem builds once per item type by reflection, where Unity generates
/// this code at compile time.
/// </summary>
public static class SystemAPI
{
    [ThreadStatic] internal static SystemState current;

    private static EntityManager Manager => current.EntityManager;

    public static TimeData Time => current.World.Time;

    public static QueryEnumerable<T1> Query<T1>() => new QueryEnumerable<T1>(Manager);
    public static QueryEnumerable<T1, T2> Query<T1, T2>() => new QueryEnumerable<T1, T2>(Manager);
    public static QueryEnumerable<T1, T2, T3> Query<T1, T2, T3>() => new QueryEnumerable<T1, T2, T3>(Manager);

    public static T GetSingleton<T>() => Manager.CreateEntityQuery(typeof(T)).GetSingleton<T>();
    public static RefRW<T> GetSingletonRW<T>() => Manager.CreateEntityQuery(typeof(T)).GetSingletonRW<T>();
    public static void SetSingleton<T>(T value) => Manager.CreateEntityQuery(typeof(T)).SetSingleton(value);
    public static T GetComponent<T>(Entity entity) => Manager.GetComponentData<T>(entity);
}

/// <summary>How one query item (RefRO, RefRW, EnabledRefRW or a plain component) names its component and is read.</summary>
internal static class QueryItem<T>
{
    public static readonly Type Component;
    public static readonly bool EnabledItem;
    public static readonly Func<EntityManager, Entity, T> Read;

    static QueryItem()
    {
        Type type = typeof(T);
        string make = "Plain";
        Component = type;
        if (type.IsGenericType)
        {
            Type definition = type.GetGenericTypeDefinition();
            if (definition == typeof(RefRO<>)) make = "RO";
            else if (definition == typeof(RefRW<>)) make = "RW";
            else if (definition == typeof(EnabledRefRW<>)) make = "EnabledRW";
            if (make != "Plain") Component = type.GetGenericArguments()[0];
        }
        EnabledItem = make == "EnabledRW";
        Read = (Func<EntityManager, Entity, T>)typeof(QueryItems).GetMethod(make).MakeGenericMethod(Component)
            .CreateDelegate(typeof(Func<EntityManager, Entity, T>));
    }
}

internal static class QueryItems
{
    public static RefRO<C> RO<C>(EntityManager m, Entity e) => new RefRO<C>(m.StoreOf<C>(), e.Index);
    public static RefRW<C> RW<C>(EntityManager m, Entity e) => new RefRW<C>(m.StoreOf<C>(), e.Index);
    public static EnabledRefRW<C> EnabledRW<C>(EntityManager m, Entity e) => new EnabledRefRW<C>(m.StoreOf<C>(), e.Index);
    public static C Plain<C>(EntityManager m, Entity e) => m.GetComponentData<C>(e);
}

public abstract class QueryEnumerableBase<TSelf> where TSelf : QueryEnumerableBase<TSelf>
{
    protected readonly EntityManager manager;
    private readonly EntityQuery query;

    protected QueryEnumerableBase(EntityManager manager, params Type[] items)
    {
        this.manager = manager;
        query = new EntityQuery(manager);
        foreach (Type item in items) query.Require(item, QueryMode.Enabled);
    }

    public TSelf WithAll<T>() { query.Require(typeof(T), QueryMode.Enabled); return (TSelf)this; }
    public TSelf WithDisabled<T>() { query.Require(typeof(T), QueryMode.Disabled); return (TSelf)this; }
    public TSelf WithNone<T>() { query.Require(typeof(T), QueryMode.Absent); return (TSelf)this; }
    protected List<Entity> Match() => query.Match();
}

public class QueryEnumerable<T1> : QueryEnumerableBase<QueryEnumerable<T1>>, IEnumerable<T1>
{
    internal QueryEnumerable(EntityManager manager) : base(manager, QueryItem<T1>.Component) { }

    public IEnumerable<(T1, Entity)> WithEntityAccess()
    {
        foreach (Entity e in Match()) yield return (QueryItem<T1>.Read(manager, e), e);
    }

    public IEnumerator<T1> GetEnumerator()
    {
        foreach (Entity e in Match()) yield return QueryItem<T1>.Read(manager, e);
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class QueryEnumerable<T1, T2> : QueryEnumerableBase<QueryEnumerable<T1, T2>>, IEnumerable<(T1, T2)>
{
    internal QueryEnumerable(EntityManager manager) : base(manager, QueryItem<T1>.Component, QueryItem<T2>.Component) { }

    public IEnumerable<(T1, T2, Entity)> WithEntityAccess()
    {
        foreach (Entity e in Match()) yield return (QueryItem<T1>.Read(manager, e), QueryItem<T2>.Read(manager, e), e);
    }

    public IEnumerator<(T1, T2)> GetEnumerator()
    {
        foreach (Entity e in Match()) yield return (QueryItem<T1>.Read(manager, e), QueryItem<T2>.Read(manager, e));
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class QueryEnumerable<T1, T2, T3> : QueryEnumerableBase<QueryEnumerable<T1, T2, T3>>, IEnumerable<(T1, T2, T3)>
{
    internal QueryEnumerable(EntityManager manager)
        : base(manager, QueryItem<T1>.Component, QueryItem<T2>.Component, QueryItem<T3>.Component) { }

    /// <summary>
    /// Unlike Unity, the three-item query here offers no WithEntityAccess.
    /// </summary>
    public IEnumerator<(T1, T2, T3)> GetEnumerator()
    {
        foreach (Entity e in Match())
            yield return (QueryItem<T1>.Read(manager, e), QueryItem<T2>.Read(manager, e), QueryItem<T3>.Read(manager, e));
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public delegate void EntityInDelegate<T>(Entity entity, in T component);

/// <summary>Entities.ForEach of SystemBase; Run goes through the matching entities at once.</summary>
public class ForEachLambda
{
    private readonly EntityManager manager;
    private Action run;
    internal ForEachLambda(EntityManager manager) { this.manager = manager; }

    /// <summary>
    /// Unlike Unity's Entities.ForEach, this takes a single component type and only Run, with no
    /// Schedule, and each component reaches the lambda as a copy.
    /// </summary>
    public ForEachLambda ForEach<T>(EntityInDelegate<T> action)
    {
        run = () =>
        {
            foreach (Entity e in manager.CreateEntityQuery(typeof(T)).Match()) action(e, manager.GetComponentData<T>(e));
        };
        return this;
    }

    public void Run() => run();
}
