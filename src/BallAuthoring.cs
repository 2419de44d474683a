/*
 * Bakes the ball's speed settings into a Ball component on a dynamic entity, with the speed
 * multiplier starting at 1.
 */
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;

public class BallAuthoring : MonoBehaviour
{
    [SerializeField] private float startSpeed;
    [SerializeField] private float maxSpeed;
    [SerializeField] private float speedIncrement;

    public class Baker : Baker<BallAuthoring>
    {
        public override void Bake(BallAuthoring authoring)
        {
            Entity entity = GetEntity(TransformUsageFlags.Dynamic);

            // MaxSpeedSq is worked out once here, so maxSpeed 8 gives 64. The integer Range seed
            // runs from 1 to 99999, so it is never the zero seed that Unity.Mathematics.Random
            // rejects.
            AddComponent(entity, new Ball
            {
                StartSpeed = authoring.startSpeed,
                MaxSpeed = authoring.maxSpeed,
                MaxSpeedSq = authoring.maxSpeed * authoring.maxSpeed,
                CurrentSpeedMultiplier = 1,
                SpeedIncrement = authoring.speedIncrement,
                Random = new Unity.Mathematics.Random((uint)UnityEngine.Random.Range(1, 100000))
            });
        }
    }
}
