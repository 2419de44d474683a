using Unity.Entities;

public struct SpawnBallServerEvent : IComponentData
{
    /// <summary>
    /// Chooses which side the next ball is served toward.
    /// </summary>
    public int PlayerSideToSpawnBall;
}
