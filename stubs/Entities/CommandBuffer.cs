// Stand-in for Unity.Entities EntityCommandBuffer: structural changes recorded and played back, new entities remapped.
using System;
using System.Collections.Generic;
using Unity.Collections;

namespace Unity.Entities;

public struct EntityCommandBuffer : IDisposable
{
    private readonly List<Action<EntityManager, Dictionary<Entity, Entity>>> commands;
    private int created;

    public EntityCommandBuffer(Allocator allocator)
    {
        commands = new List<Action<EntityManager, Dictionary<Entity, Entity>>>();
        created = 0;
    }

    private static Entity Real(Entity entity, Dictionary<Entity, Entity> remap) =>
        remap.TryGetValue(entity, out Entity real) ? real : entity;

    /// <summary>Returns a placeholder (negative index) that stands for the new entity until playback.</summary>
    public Entity CreateEntity()
    {
        Entity placeholder = new Entity { Index = -(++created), Version = 1 };
        commands.Add((m, remap) => remap[placeholder] = m.CreateEntity());
        return placeholder;
    }

    public void AddComponent<T>(Entity entity, T data) where T : struct =>
        commands.Add((m, remap) => m.AddComponentData(Real(entity, remap), data));

    public void AddComponent<T>(Entity entity) where T : struct => AddComponent(entity, default(T));

    public void SetComponent<T>(Entity entity, T data) where T : struct =>
        commands.Add((m, remap) => m.SetComponentData(Real(entity, remap), data));

    public void DestroyEntity(Entity entity) => commands.Add((m, remap) => m.DestroyEntity(Real(entity, remap)));

    public void Playback(EntityManager manager)
    {
        var remap = new Dictionary<Entity, Entity>();
        foreach (var command in commands) command(manager, remap);
    }

    public void Dispose() { }
}
