/*
 * Checks the start of play: what GameScene bakes into fresh server and client worlds, and how a
 * host waits alone until a joiner arrives. It then checks that both players get ids, paddles,
 * colours and the countdown.
 */
using System.Linq;
using Unity.Entities;
using Unity.NetCode;
using Unity.Rendering;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void GameSceneIsBakedIntoServerAndClientWorldsWhereTheGameSystemsRun()
    {
        Play.Reset();
        // The worlds exist before the scene loads and have no connection yet, so the client's id
        // is still 0.
        World server = ClientServerBootstrap.CreateServerWorld("ServerWorld");
        World client = ClientServerBootstrap.CreateClientWorld("ClientWorld");
        SceneManager.LoadScene("GameScene");
        Play.Frames(30);

        Assert.Equal(GameServerDataSingleton.State.WaitingForPlayers, Play.Singleton<GameServerDataSingleton>(server).state);
        Assert.Equal(0, Play.Singleton<GameScoreServerSingleton>(server).Player1Score);
        Assert.False(Play.Singleton<BallSpawnerServerSingleton>(server).Spawned);
        Assert.Equal(0, Play.Singleton<GameClientDataSingleton>(client).ClientId);
        Assert.Equal(Scenes.PaddleSpawnDistance, Play.Singleton<GameSettingsSingleton>(client).PaddleSpawnDistance);
    }

    [Fact]
    public void HostWaitsAloneThenBothPlayersGetIdsPaddlesAndTheCountdown()
    {
        Play.Reset();
        ushort port = Play.FreePort();
        Scenes.Lobby.Host(port);
        World server = ClientServerBootstrap.ServerWorld, host = ClientServerBootstrap.ClientWorld;
        // The host's own paddle appears first; 60 further frames show that the state stays
        // WaitingForPlayers with one player.
        Play.Until(() => Play.All<PaddleTag>(host).Length == 1);
        Play.Frames(60);
        // The host is player 1, with its paddle on the left at -PaddleSpawnDistance.
        Assert.Equal(1, Play.Singleton<GameClientDataSingleton>(host).ClientId);
        Assert.Equal(-Scenes.PaddleSpawnDistance, Play.Paddle(host, 1).Position.x);
        Assert.Equal(GameServerDataSingleton.State.WaitingForPlayers, Play.Singleton<GameServerDataSingleton>(server).state);
        Assert.DoesNotContain("hide WaitingForPlayersScreen", Play.Screen.ToString());

        Scenes.Lobby.Join("127.0.0.1", port);
        World joiner = World.All.Last();
        Play.Until(() => Play.Screen.ToString().Contains("hide Countdown"));

        Assert.Equal(2, Play.Singleton<GameClientDataSingleton>(joiner).ClientId);
        // After the join, GameManager's PlayerId is 2, the joiner's id.
        Assert.Equal(2, GameManager.Instance.PlayerId);
        foreach (World client in new[] { host, joiner })
        {
            Assert.Equal(-Scenes.PaddleSpawnDistance, Play.Paddle(client, 1).Position.x);
            Assert.Equal(Scenes.PaddleSpawnDistance, Play.Paddle(client, 2).Position.x);
            Assert.Single(Play.All<URPMaterialPropertyBaseColor>(client));
            // In each client, only the locally owned paddle has a base colour set.
            Assert.Equal(Play.All<GhostOwnerIsLocal>(client), Play.All<URPMaterialPropertyBaseColor>(client));
        }
        string screen = Play.Screen.ToString();
        Assert.Contains("hide WaitingForPlayersScreen", screen);
        // The countdown prints 3, 2 and 1 in that order.
        Assert.True(screen.IndexOf("Countdown: 3") < screen.IndexOf("Countdown: 2") && screen.IndexOf("Countdown: 2") < screen.IndexOf("Countdown: 1"));
        // The one screen of this process shows the first client world's indicator, client 1's: top-left.
        Assert.Contains("YouIndicator at anchor (0.00, 1.00) offset (125.00, -50.00)", screen);
    }
}
