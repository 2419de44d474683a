/*
 * Bakes designer-set game settings into a GameSettingsSingleton component. It turns three marker
 * Transforms into distances taken from their world positions.
 */
using Unity.Entities;
using UnityEngine;

public class GameSettingsSingletonAuthoring : MonoBehaviour
{
    [SerializeField] private float ballSpawnTime;
    [SerializeField] private int gameOverScore;
    [SerializeField] private float playerMoveSpeed;
    [SerializeField] private float playerTurnSpeed;
    [SerializeField] private Transform endZoneDistance;
    [SerializeField] private Transform ceilingDistance;
    [SerializeField] private Transform paddleSpawnDistance;

    public class GameSettingsSingletonBaker : Baker<GameSettingsSingletonAuthoring>
    {
        public override void Bake(GameSettingsSingletonAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);

            // The spawn timer starts full, equal to the spawn time. Each distance is the absolute
            // x or y of its marker, so a marker at x = -9 gives 9 and markers may sit on either
            // side of the origin. All three Transforms must be assigned.
            AddComponent(entity, new GameSettingsSingleton
            {
                BallSpawnTime = authoring.ballSpawnTime,
                BallSpawnTimer = authoring.ballSpawnTime,
                GameOverScore = authoring.gameOverScore,
                EndZoneDistance = Mathf.Abs(authoring.endZoneDistance.position.x),
                CeilingHeight = Mathf.Abs(authoring.ceilingDistance.position.y),
                PaddleSpawnDistance = Mathf.Abs(authoring.paddleSpawnDistance.position.x),
                playerMoveSpeed = authoring.playerMoveSpeed,
                playerTurnSpeed = authoring.playerTurnSpeed
            });
        }
    }
}
