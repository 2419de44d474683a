using Unity.Entities;

public struct BallSpawnerServerSingleton : IComponentData
{
    /// <summary>
    /// Guards against spawning a second ball while one is already live.
    /// </summary>
    public bool Spawned;
}
