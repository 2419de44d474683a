/*
 * Tests ball behaviour on a server world built from GameScene: scoring through a full match,
 * speed-up on paddle hits, wall bounces and serving. ServerWithScene resets the process, creates
 * the server world and runs one frame after loading the scene, before any test reads
 * EntitiesReferences. GameStartedServer adds a NetworkStreamInGame entity and sets the game state
 * to started for the serving tests. Spawn places any prefab and gives balls a start velocity. The
 * tests then run frames with Play.Until and read the ball's linear velocity.
 */
using System;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Physics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BallTests
{
    private static World ServerWithScene()
    {
        Play.Reset();
        World server = ClientServerBootstrap.CreateServerWorld("ServerWorld");
        SceneManager.LoadScene("GameScene");
        Play.Frames(1);
        return server;
    }

    private static World GameStartedServer()
    {
        World server = ServerWithScene();
        server.EntityManager.CreateEntity(typeof(NetworkStreamInGame));
        Play.SetSingleton(server, new GameServerDataSingleton { state = GameServerDataSingleton.State.GameStarted });
        return server;
    }

    private static Entity Spawn(World server, Entity prefab, float3 position, float3 velocity = default, float multiplier = 1)
    {
        EntityManager manager = server.EntityManager;
        Entity entity = manager.Instantiate(prefab);
        manager.SetComponentData(entity, LocalTransform.FromPosition(position));
        // Non-ball prefabs are only placed; for a ball, LastFrameVelocity and PhysicsVelocity get
        // the same velocity, so the two start in step.
        if (manager.HasComponent<global::Ball>(entity))
        {
            var ball = manager.GetComponentData<global::Ball>(entity);
            ball.CurrentSpeedMultiplier = multiplier;
            ball.LastFrameVelocity = velocity;
            manager.SetComponentData(entity, ball);
            manager.SetComponentData(entity, new PhysicsVelocity { Linear = velocity });
        }
        return entity;
    }

    private static float3 Velocity(World server, Entity ball) => server.EntityManager.GetComponentData<PhysicsVelocity>(ball).Linear;

    [Fact]
    public void PointsAreScoredOnBothScreensUntilGameOver()
    {
        var (server, host, joiner) = Play.Match();
        // The process has one Input, so the joiner's input system is turned off and only the
        // host's client reads the held key.
        joiner.GetExistingSystemState(Type.GetType("NetcodePlayerInputSystem, Assembly-CSharp")).Enabled = false;
        // Player 1 moves out of the ball's way and lets every ball through.
        Input.SetKey(KeyCode.W, true);
        // Allows up to 2400 frames, 40 seconds at 1/60 s each, for player 2's three points to end
        // the match; 30 more frames run before the screen text is read.
        Play.Until(() => Play.Screen.ToString().Contains("show GameOverScreen"), 2400);
        Play.Frames(30);

        string screen = Play.Screen.ToString();
        foreach (string line in new[] { "Player2Score: 1", "Player2Score: 2", "Player2Score: 3", "GameOverPlayer1Score: 0", "GameOverPlayer2Score: 3", "camera shakes", "camera still" })
            Assert.Contains(line, screen);
        // The score effect plays near x = -10, on player 1's side, turned -45 degrees.
        Assert.Matches(@"effect ScoredVFX plays at \(-10\.\d+, [-\d.]+\) turned -45°", screen);
        Assert.Equal(3, Play.Singleton<GameScoreServerSingleton>(server).Player2Score);
        // No ball is left on the server once the game is over.
        Assert.Empty(Play.All<global::Ball>(server));
    }

    [Fact]
    public void PaddleHitsSpeedTheBallUpUntilTheCap()
    {
        World server = ServerWithScene();
        EntitiesReferences references = Play.Singleton<EntitiesReferences>(server);
        Spawn(server, references.PaddlePrefabEntity, new float3(8, 0, 0));

        // Paddle at x = 8 and ball at x = 6 moving +8 toward it. The hit flips x and multiplies
        // the speed by 1.1, giving 8.8 and a multiplier of 1.1.
        Entity ball = Spawn(server, references.BallPrefabEntity, new float3(6, 0, 0), new float3(8, 0, 0));
        Play.Until(() => Velocity(server, ball).x < 0, 120);
        Assert.Equal(8f * 1.1f, math.length(Velocity(server, ball)), 3);
        Assert.Equal(1.1f, server.EntityManager.GetComponentData<global::Ball>(ball).CurrentSpeedMultiplier, 5);
        server.EntityManager.DestroyEntity(ball);

        // Near the cap, 15.6 * 1.1 = 17.16, but the speed after the hit is 16. The multiplier
        // stays 1.95 instead of becoming 2.145.
        ball = Spawn(server, references.BallPrefabEntity, new float3(6, 0, 0), new float3(15.6f, 0, 0), 1.95f);
        Play.Until(() => Velocity(server, ball).x < 0, 120);
        Assert.Equal(16f, math.length(Velocity(server, ball)), 3);
        Assert.Equal(1.95f, server.EntityManager.GetComponentData<global::Ball>(ball).CurrentSpeedMultiplier, 5);
    }

    [Fact]
    public void WallBouncesKeepTheSpeed()
    {
        World server = ServerWithScene();
        // Speed 8 along the diagonal, about 5.657 on each axis, starting at y = 3 and moving
        // upward.
        float3 velocity = math.normalize(new float3(1, 1, 0)) * 8f;
        Entity ball = Spawn(server, Play.Singleton<EntitiesReferences>(server).BallPrefabEntity, new float3(0, 3, 0), velocity);
        // A flipped y with x still positive, the speed unchanged and the multiplier still 1 shows
        // the bounce came from a wall, not a paddle.
        Play.Until(() => Velocity(server, ball).y < 0, 120);
        Assert.Equal(8f, math.length(Velocity(server, ball)), 3);
        Assert.True(Velocity(server, ball).x > 0);
        Assert.Equal(1f, server.EntityManager.GetComponentData<global::Ball>(ball).CurrentSpeedMultiplier);
    }

    [Fact]
    public void ANewBallIsServedTowardTheSideTheEventNames()
    {
        World server = GameStartedServer();
        EntityManager manager = server.EntityManager;
        // Side 1 serves toward negative x and side 2 toward positive x, each at speed 8.
        foreach (var (side, direction) in new[] { (1, -1f), (2, 1f) })
        {
            Entity spawnEvent = manager.CreateEntity();
            manager.AddComponentData(spawnEvent, new SpawnBallServerEvent { PlayerSideToSpawnBall = side });
            Play.Frames(1);
            Entity ball = Assert.Single(Play.All<global::Ball>(server));
            Assert.Equal(direction * 8f, Velocity(server, ball).x, 1);
            // The spawn event is consumed in the same frame that it creates the ball.
            Assert.Empty(Play.All<SpawnBallServerEvent>(server));
            manager.DestroyEntity(ball);
        }
    }

    [Fact]
    public void EachFirstBallDrawsItsDirectionAnew()
    {
        World server = GameStartedServer();
        EntityManager manager = server.EntityManager;
        Entity prefab = Play.Singleton<EntitiesReferences>(server).BallPrefabEntity;
        var prefabBall = manager.GetComponentData<global::Ball>(prefab);
        // A fixed seed on the prefab's Random makes the two draws repeatable.
        prefabBall.Random = new Unity.Mathematics.Random(12345);
        manager.SetComponentData(prefab, prefabBall);
        var directions = new System.Collections.Generic.HashSet<int>();
        for (int i = 0; i < 2; i++)
        {
            // Spawned cleared as a rematch clears it; the timer has run out after the first ball.
            Play.SetSingleton(server, new BallSpawnerServerSingleton());
            Play.Until(() => Play.All<global::Ball>(server).Length == 1, 200);
            Entity ball = Play.All<global::Ball>(server)[0];
            directions.Add(Math.Sign(Velocity(server, ball).x));
            manager.DestroyEntity(ball);
        }
        // Both signs appear only if the two first balls went opposite ways.
        Assert.Equal(2, directions.Count);
    }
}
