// Stand-in for Unity.Transforms and Unity.Rendering: an entity's position, rotation and scale, and the colour the game sets on a paddle.
using Unity.Entities;
using Unity.Mathematics;

namespace Unity.Transforms
{
    public struct LocalTransform : IComponentData
    {
        public float3 Position;
        public quaternion Rotation;
        public float Scale;

        public static LocalTransform FromPosition(float3 position) => new LocalTransform { Position = position, Rotation = quaternion.identity, Scale = 1 };

        public static LocalTransform FromPositionRotation(float3 position, quaternion rotation) =>
            new LocalTransform { Position = position, Rotation = rotation, Scale = 1 };
    }
}

namespace Unity.Rendering
{
    public struct URPMaterialPropertyBaseColor : IComponentData
    {
        public float4 Value;
    }
}
