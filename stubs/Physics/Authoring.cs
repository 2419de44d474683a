// Stand-in for Unity Physics authoring: BoxCollider and Rigidbody and their bakers.
using Unity.Entities;
using Unity.Physics;

namespace UnityEngine;

public class BoxCollider : Component
{
    public Vector3 size = Vector3.one;
}

public class Rigidbody : Component
{
    public bool isKinematic;
}

public class BoxColliderBaker : Baker<BoxCollider>
{
    public override void Bake(BoxCollider authoring)
    {
        Entity entity = GetEntity(TransformUsageFlags.Dynamic);
        AddComponent(entity, new PhysicsCollider { HalfExtents = authoring.size * 0.5f });
    }
}

public class RigidbodyBaker : Baker<Rigidbody>
{
    public override void Bake(Rigidbody authoring)
    {
        Entity entity = GetEntity(TransformUsageFlags.Dynamic);
        AddComponent(entity, new PhysicsVelocity());
        // Inverse mass is fixed at 1 for any non-kinematic body, where Unity Physics bakes one
        // over the Rigidbody's mass.
        AddComponent(entity, new PhysicsMass { InverseMass = authoring.isKinematic ? 0 : 1 });
    }
}
