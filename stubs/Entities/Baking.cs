// Stand-in for Unity.Entities baking: the bakers of a scene's authoring components run into every client and server world.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

namespace Unity.Entities;

public abstract class IBaker
{
    internal Baking context;
    internal GameObject current;
    internal abstract void BakeComponent(Component authoring);
}

public abstract class Baker<TAuthoring> : IBaker where TAuthoring : Component
{
    public abstract void Bake(TAuthoring authoring);
    internal override void BakeComponent(Component authoring) => Bake((TAuthoring)authoring);

    public Entity GetEntity(TransformUsageFlags flags) => context.EntityOf(current);
    public Entity GetEntity(GameObject authoring, TransformUsageFlags flags) => authoring == null ? Entity.Null : context.EntityOf(authoring);
    public void AddComponent<T>(Entity entity, in T component) where T : struct => context.manager.AddComponentData(entity, component);
    public void AddComponent<T>(Entity entity) where T : struct => AddComponent(entity, default(T));
    public void SetComponentEnabled<T>(Entity entity, bool enabled) where T : struct => context.manager.SetComponentEnabled<T>(entity, enabled);
}

/// <summary>One bake of a scene into one world. Each baked GameObject becomes one entity with its LocalTransform;
/// a GameObject that is an asset (a prefab) becomes a prefab entity.</summary>
public class Baking
{
    private static Dictionary<Type, Type> bakers;
    internal readonly EntityManager manager;
    private readonly Dictionary<GameObject, Entity> entities = new Dictionary<GameObject, Entity>();

    private Baking(EntityManager manager) { this.manager = manager; }

    private static Type BakerOf(Type authoring)
    {
        bakers ??= World.Types()
            .Where(t => !t.IsAbstract && t.BaseType != null && t.BaseType.IsGenericType && t.BaseType.GetGenericTypeDefinition() == typeof(Baker<>))
            .ToDictionary(t => t.BaseType.GetGenericArguments()[0]);
        return bakers.TryGetValue(authoring, out Type baker) ? baker : null;
    }

    /// <summary>Bakes into each client and server world that does not hold this scene yet.</summary>
    internal static void BakeScene(string sceneName, List<GameObject> gameObjects)
    {
        foreach (World world in World.All.Where(w => (w.Flags & (WorldFlags.GameClient | WorldFlags.GameServer) & ~WorldFlags.Game) != 0).ToList())
        {
            if (!world.bakedScenes.Add(sceneName)) continue;
            var baking = new Baking(world.EntityManager);
            foreach (GameObject gameObject in gameObjects)
                if (!gameObject.destroyed && gameObject.Components.Any(c => BakerOf(c.GetType()) != null)) baking.EntityOf(gameObject);
        }
    }

    internal Entity EntityOf(GameObject gameObject)
    {
        if (entities.TryGetValue(gameObject, out Entity entity)) return entity;
        entity = manager.CreateEntity();
        entities[gameObject] = entity;
        manager.SetName(entity, gameObject.name);
        Transform transform = gameObject.transform;
        Vector3 euler = transform.eulerAngles;
        quaternion rotation = math.mul(quaternion.AxisAngle(new float3(0, 1, 0), math.radians(euler.y)),
            math.mul(quaternion.AxisAngle(new float3(1, 0, 0), math.radians(euler.x)), quaternion.AxisAngle(new float3(0, 0, 1), math.radians(euler.z))));
        manager.AddComponentData(entity, new LocalTransform { Position = transform.position, Rotation = rotation, Scale = transform.localScale.x });
        if (gameObject.isAsset) manager.AddComponentData(entity, new Prefab());
        foreach (Component component in gameObject.Components.ToList())
        {
            Type bakerType = BakerOf(component.GetType());
            if (bakerType == null) continue;
            var baker = (IBaker)Activator.CreateInstance(bakerType);
            baker.context = this;
            baker.current = gameObject;
            baker.BakeComponent(component);
        }
        return entity;
    }
}
