using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the engine stand-in with example's scenes, frame by frame, and reads what the screen printed.</summary>
public static class Play
{
    private static bool started;
    public static StringWriter Screen = new StringWriter();

    public static void Reset()
    {
        if (!started)
        {
            Scenes.Register();
            Engine.Start();
            started = true;
        }
        // The Game bit is masked out, so only worlds carrying the client or server bits are
        // disposed.
        foreach (World world in World.All.Where(w => (w.Flags & (WorldFlags.GameClient | WorldFlags.GameServer) & ~WorldFlags.Game) != 0).ToList())
            world.Dispose();
        foreach (KeyCode key in Enum.GetValues<KeyCode>()) Input.SetKey(key, false);
        SceneManager.LoadScene("LobbyScene");
        // The buffer is replaced after the lobby loads, so that load's output goes to the previous
        // writer.
        Screen = new StringWriter();
        Console.SetOut(Screen);
    }

    public static ushort FreePort()
    {
        // Port 0 lets the system pick a free loopback port, which is then read back from the
        // endpoint.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Each frame advances 1/60 s, so 60 frames are one second of game time.
            Engine.Frame(1f / 60f);
            Thread.Sleep(1);
        }
    }

    public static void Until(Func<bool> done, int maxFrames = 1200)
    {
        // The condition is checked before each frame, so it can pass with no frames run. On
        // timeout, the assertion message carries the whole screen.
        for (int i = 0; i < maxFrames && !done(); i++) Frames(1);
        Assert.True(done(), "not reached in time; screen:\n" + Screen);
    }

    /// <summary>
    /// GetSingleton in Entities throws unless exactly one entity matches the query.
    /// </summary>
    public static T Singleton<T>(World world) => world.EntityManager.CreateEntityQuery(typeof(T)).GetSingleton<T>();

    public static void SetSingleton<T>(World world, T value) => world.EntityManager.CreateEntityQuery(typeof(T)).SetSingleton(value);

    public static Entity[] All<T>(World world) => world.EntityManager.CreateEntityQuery(typeof(T)).ToEntityArray(Allocator.Temp).ToArray();

    /// <summary>The paddle of the player with this NetworkId, as this world holds it.</summary>
    public static LocalTransform Paddle(World world, int networkId)
    {
        EntityManager manager = world.EntityManager;
        // Single throws if this world holds no paddle, or more than one, with that NetworkId.
        Entity paddle = All<PaddleTag>(world).Single(e => manager.GetComponentData<GhostOwner>(e).NetworkId == networkId);
        return manager.GetComponentData<LocalTransform>(paddle);
    }

    public static void SendRpc<T>(World world, T rpc) where T : struct, IRpcCommand
    {
        Entity entity = world.EntityManager.CreateEntity(typeof(SendRpcCommandRequest));
        world.EntityManager.AddComponentData(entity, rpc);
    }

    /// <summary>A host and a joiner in this process, through the lobby's calls, until the match has started.</summary>
    public static (World server, World host, World joiner) Match()
    {
        Reset();
        ushort port = FreePort();
        LobbyManager lobby = Scenes.Lobby;
        lobby.Host(port);
        World server = ClientServerBootstrap.ServerWorld, host = ClientServerBootstrap.ClientWorld;
        lobby.Join("127.0.0.1", port);
        // The joiner's client is taken to be the most recently created world.
        World joiner = World.All.Last();
        // On the host's machine the default world is the server's.
        World.DefaultGameObjectInjectionWorld = server;
        // Waits until the server has started the game and both clients see both paddles.
        Until(() => Singleton<GameServerDataSingleton>(server).state == GameServerDataSingleton.State.GameStarted
            && All<PaddleTag>(joiner).Length == 2 && All<PaddleTag>(host).Length == 2);
        return (server, host, joiner);
    }
}
