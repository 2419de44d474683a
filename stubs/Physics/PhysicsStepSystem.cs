// Stand-in for Unity.Physics simulation: moves bodies, bounces dynamic ones (spheres) off the boxes, snapshots the world.
using System;
using System.Collections.Generic;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;

namespace Unity.Physics;

[UpdateInGroup(typeof(FixedStepSimulationSystemGroup), OrderFirst = true)]
public partial struct PhysicsStepSystem : ISystem
{
    public void OnCreate(ref SystemState state)
    {
        state.EntityManager.CreateSingleton(new PhysicsWorldSingleton());
    }

    public void OnUpdate(ref SystemState state)
    {
        float dt = SystemAPI.Time.DeltaTime;
        foreach (var (velocity, transform) in SystemAPI.Query<RefRO<PhysicsVelocity>, RefRW<LocalTransform>>())
        {
            // No gravity or damping is applied here, whereas Unity Physics adds its default
            // gravity to dynamic bodies.
            transform.ValueRW.Position += velocity.ValueRO.Linear * dt;
            // Only spin about z is integrated here; Unity Physics integrates all three axes.
            float turn = velocity.ValueRO.Angular.z * dt;
            if (turn != 0) transform.ValueRW.Rotation = math.mul(quaternion.RotateZ(turn), transform.ValueRO.Rotation);
        }

        EntityManager manager = state.EntityManager;
        var bodies = new List<Body>();
        var dynamic = new List<Body>();
        foreach (var (collider, transform, entity) in SystemAPI.Query<RefRO<PhysicsCollider>, RefRO<LocalTransform>>().WithEntityAccess())
        {
            LocalTransform t = transform.ValueRO;
            var body = new Body { Entity = entity, Position = t.Position, Rotation = t.Rotation, HalfExtents = collider.ValueRO.HalfExtents * t.Scale };
            bool isDynamic = manager.HasComponent<PhysicsMass>(entity) && manager.GetComponentData<PhysicsMass>(entity).InverseMass > 0;
            (isDynamic ? dynamic : bodies).Add(body);
        }

        int boxes = bodies.Count;
        foreach (Body ball in dynamic)
        {
            float3 h = ball.HalfExtents, position = ball.Position;
            PhysicsVelocity velocity = manager.GetComponentData<PhysicsVelocity>(ball.Entity);
            for (int i = 0; i < boxes; i++)
            {
                // Each dynamic body is treated as a sphere of its largest half extent, tested only
                // against non-dynamic bodies, and reflected at full speed; Unity Physics collides
                // the real shapes, dynamic pairs included, with friction and restitution.
                if (!Contact(bodies[i], position, MathF.Max(h.x, MathF.Max(h.y, h.z)), out float3 n, out float depth) || math.dot(velocity.Linear, n) >= 0) continue;
                velocity.Linear -= 2f * math.dot(velocity.Linear, n) * n;
                position += n * depth;
            }
            LocalTransform t = manager.GetComponentData<LocalTransform>(ball.Entity);
            t.Position = position;
            manager.SetComponentData(ball.Entity, t);
            manager.SetComponentData(ball.Entity, velocity);
            bodies.Add(new Body { Entity = ball.Entity, Position = position, Rotation = ball.Rotation, HalfExtents = h });
        }
        SystemAPI.SetSingleton(new PhysicsWorldSingleton { CollisionWorld = new CollisionWorld { Bodies = bodies.ToArray() } });
    }

    /// <summary>Whether the sphere touches the box; normal points out of the box, depth is the push out.</summary>
    private static bool Contact(Body box, float3 centre, float radius, out float3 normal, out float depth)
    {
        float3 local = math.rotate(math.inverse(box.Rotation), centre - box.Position);
        float3 h = box.HalfExtents;
        float3 closest = new float3(math.clamp(local.x, -h.x, h.x), math.clamp(local.y, -h.y, h.y), math.clamp(local.z, -h.z, h.z));
        float3 offset = local - closest;
        float distance = math.length(offset);
        if (distance > 0)
        {
            normal = math.rotate(box.Rotation, offset * (1f / distance));
            depth = radius - distance;
            return distance < radius;
        }
        // Centre inside: leave through the face of least penetration.
        int axis = 0;
        float3 p = new float3(h.x - math.abs(local.x), h.y - math.abs(local.y), h.z - math.abs(local.z));
        for (int i = 1; i < 3; i++) if (CollisionWorld.Get(p, i) < CollisionWorld.Get(p, axis)) axis = i;
        normal = math.rotate(box.Rotation, CollisionWorld.Axis(axis, CollisionWorld.Get(local, axis) < 0 ? -1 : 1));
        depth = CollisionWorld.Get(p, axis) + radius;
        return true;
    }
}
