using Unity.Entities;

public struct PaddleTag : IComponentData
{
}
