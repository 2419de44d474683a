using Unity.Entities;

public struct BallSpawnerServerSingleton : IComponentData
{
    /// <summary>
    /// Set once the match's first ball has spawned, so it spawns only once; a rematch clears it.
    /// </summary>
    public bool Spawned;
}
