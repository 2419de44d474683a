using Unity.Entities;

public struct GameSettingsSingleton : IComponentData
{
    public float BallSpawnTime;
    /// <summary>
    /// Counts toward BallSpawnTime before the next ball appears.
    /// </summary>
    public float BallSpawnTimer;

    public int GameOverScore; // score at which the game ends

    public float EndZoneDistance; // how far away from the center the goal zones are
    public float CeilingHeight; // how high the ceilings are from center
    public float PaddleSpawnDistance; // how far from the center of the x-axis will the paddles spawn
    public float playerMoveSpeed; // how fast a paddle moves up and down
    public float playerTurnSpeed; // how fast a paddle turns, in degrees per second
}
