/*
 * Runs only on the server, in the fixed-step simulation, keeping each ball at a managed speed and
 * speeding it up after it touches a paddle. When a ball's linear velocity differs from the one it
 * stored last step, two rays are cast backward along its travel to look for a paddle entity. The
 * velocity is then rescaled: after a paddle hit it is raised by the ball's increment and capped at
 * its maximum, and otherwise it is restored to the current multiplier. The result is written to
 * both the physics velocity and the ball, so the ball is skipped until its velocity changes again.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;

[UpdateInGroup(typeof(FixedStepSimulationSystemGroup))]
[WorldSystemFilter(WorldSystemFilterFlags.ServerSimulation)]
partial struct BallMovementServerSystem : ISystem
{
    public void OnUpdate(ref SystemState state)
    {
        CollisionWorld collisionWorld = SystemAPI.GetSingleton<PhysicsWorldSingleton>().CollisionWorld;
        foreach (var (ball, physicsVelocity, localTransform) in SystemAPI
            .Query<RefRW<Ball>, RefRW<PhysicsVelocity>, RefRO<LocalTransform>>())
        {
            float3 currentVelocity = physicsVelocity.ValueRO.Linear;
            // Exact equality means no collision or other force changed the ball since this system
            // last set its velocity, so there is nothing to correct.
            if (ball.ValueRO.LastFrameVelocity.Equals(currentVelocity)) continue;
            float3 velocityDirection = math.normalize(currentVelocity);
            // Rotating 90 degrees about Z gives a sideways offset in the XY plane; for example,
            // direction (1,0,0) becomes (0,1,0).
            float3 rotatedVector = math.rotate(quaternion.AxisAngle(new float3(0,0, 1),math.radians(90)), velocityDirection);

            // All bits are set and the group is 0, so rays can hit any collider; paddles are
            // picked out afterward by PaddleTag.
            CollisionFilter paddleFilter = new CollisionFilter
            {
                BelongsTo = ~0u,
                CollidesWith = ~0u,
                GroupIndex = 0
            };
            {
                // Starts one unit to one side of the ball's center and ends five units behind it,
                // because after a bounce the paddle lies behind the new direction of travel.
                RaycastInput raycastInput = new RaycastInput
                {
                    Start = localTransform.ValueRO.Position + rotatedVector,
                    End = localTransform.ValueRO.Position - velocityDirection * 5f,
                    Filter = paddleFilter
                };

                NativeList<RaycastHit> raycastHits = new NativeList<RaycastHit>(Allocator.Temp);
                collisionWorld.CastRay(raycastInput, ref raycastHits);

                bool hitPaddle = false;

                foreach (var hit in raycastHits)
                {
                    if (hit.Entity != Entity.Null)
                    {
                        if (state.EntityManager.HasComponent<PaddleTag>(hit.Entity))
                        {
                            hitPaddle = true;
                            break;
                        }
                    }
                }

                if (!hitPaddle)
                {
                    // Mirrors the first ray from the opposite flank, so a paddle on either side is
                    // detected.
                    raycastInput = new RaycastInput
                    {
                        Start = localTransform.ValueRO.Position - rotatedVector,
                        End = localTransform.ValueRO.Position - velocityDirection * 5f,
                        Filter = paddleFilter
                    };

                    collisionWorld.CastRay(raycastInput, ref raycastHits);

                    foreach (var hit in raycastHits)
                    {
                        if (hit.Entity != Entity.Null)
                        {
                            if (state.EntityManager.HasComponent<PaddleTag>(hit.Entity))
                            {
                                hitPaddle = true;
                                break;
                            }
                        }
                    }
                }

                raycastHits.Dispose();
                if (hitPaddle)
                {
                    // Example: StartSpeed 10, multiplier 1 and increment 0.1 give speed 11, which
                    // is accepted only while 121 is below MaxSpeedSq.
                    float3 newVelocity = math.normalize(currentVelocity) * ball.ValueRO.StartSpeed * (ball.ValueRO.CurrentSpeedMultiplier + ball.ValueRO.SpeedIncrement);
                    if (math.lengthsq(newVelocity) < ball.ValueRO.MaxSpeedSq)
                    {
                        ball.ValueRW.CurrentSpeedMultiplier += ball.ValueRO.SpeedIncrement;
                        currentVelocity = newVelocity;
                    }
                    else
                    {
                        // The multiplier is not raised here, so further paddle hits keep the ball
                        // at MaxSpeed.
                        currentVelocity = math.normalize(currentVelocity) * ball.ValueRO.MaxSpeed;
                    }
                }
                else
                {
                    // Other bounces, such as off walls, keep the new direction but restore the
                    // speed for the current multiplier.
                    currentVelocity = math.normalize(currentVelocity) * ball.ValueRO.StartSpeed * ball.ValueRO.CurrentSpeedMultiplier;
                }

                physicsVelocity.ValueRW.Linear = currentVelocity;
                // Storing the written value lets the equality check skip this ball until physics
                // changes it again.
                ball.ValueRW.LastFrameVelocity = currentVelocity;
            }
        }
    }
}
