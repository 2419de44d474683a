/*
 * Tests the game-over panel and the rematch and exit flows. Clear empties the shared screen
 * buffer, so later checks see only what prints afterward. Shown looks up a sibling of the rematch
 * button by name and reports whether it is active, or false if there is none. The rematch tests
 * use Play.Match for a host and a joiner; they click the host's button directly and send the
 * joiner's RematchRpc by hand. The leave and exit tests check which worlds are gone and that the
 * lobby scene has loaded.
 */
using System.Linq;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MatchEndTests
{
    private static void Clear() => Play.Screen.GetStringBuilder().Clear();

    private static bool Shown(string name)
    {
        Transform container = Scenes.RematchButton.transform.parent;
        for (int i = 0; i < container.childCount; i++)
            if (container.GetChild(i).name == name) return container.GetChild(i).gameObject.activeSelf;
        return false;
    }

    [Fact]
    public void GameOverShowsVictoryToTheWinnerByPlayerIdAndDefeatOtherwise()
    {
        Play.Reset();
        SceneManager.LoadScene("GameScene");
        Play.Frames(1);
        // Cases: player 2 wins 1 to 3, player 1 loses 1 to 3, player 1 wins 3 to 1, and a 2 to 2
        // tie shows Defeat to player 2.
        foreach (var (playerId, player1Score, player2Score, victory) in new[] { (2, 1, 3, true), (1, 1, 3, false), (1, 3, 1, true), (2, 2, 2, false) })
        {
            GameManager.Instance.SetPlayerId(playerId);
            DOTSEventsMonoBehaviour.Instance.TriggerOnGameOverEvent(player1Score, player2Score);
            Assert.True(Scenes.RematchButton.transform.parent.gameObject.activeSelf);
            Assert.Equal(victory, Shown("Victory"));
            Assert.Equal(!victory, Shown("Defeat"));
        }
    }

    [Fact]
    public void BothAskingForARematchResetsTheMatch()
    {
        var (server, host, joiner) = Play.Match();
        Play.SetSingleton(server, new GameScoreServerSingleton { Player1Score = 2, Player2Score = 1 });
        // Holding W for 20 frames moves paddle 1 off its spawn point, so the later position check
        // shows the rematch put it back.
        Input.SetKey(KeyCode.W, true);
        Play.Frames(20);
        Input.SetKey(KeyCode.W, false);

        Scenes.RematchButton.onClick.Invoke();
        Play.Frames(10);
        // After one request, the button shows the requested sprite, one RematchPlayer waits on the
        // server and the score is untouched.
        Assert.Contains("RematchButton sprite RematchRequested", Play.Screen.ToString());
        Assert.Single(Play.All<RematchPlayer>(server));
        Assert.Equal(2, Play.Singleton<GameScoreServerSingleton>(server).Player1Score);

        Clear();
        // The joiner's request completes the pair.
        Play.SendRpc(joiner, new RematchRpc { WantsToRematch = true });
        Play.Until(() => Play.Screen.ToString().Contains("Player1Score: 0"));
        Play.Frames(5);
        // The score is back to its default, all zero.
        Assert.Equal(new GameScoreServerSingleton(), Play.Singleton<GameScoreServerSingleton>(server));
        Assert.Empty(Play.All<RematchPlayer>(server));
        Assert.Equal(new float3(-Scenes.PaddleSpawnDistance, 0, 0), Play.Paddle(server, 1).Position);
        Assert.Equal(new float3(-Scenes.PaddleSpawnDistance, 0, 0), Play.Paddle(joiner, 1).Position);
        GameSettingsSingleton settings = Play.Singleton<GameSettingsSingleton>(server);
        // The ball spawn timer has restarted: it is within 0.2 s of BallSpawnTime despite the
        // frames run since.
        Assert.True(settings.BallSpawnTimer > settings.BallSpawnTime - 0.2f);
        // The newline makes the sprite name exactly Rematch rather than a prefix of
        // RematchRequested; carriage returns are removed first.
        Assert.Contains("RematchButton sprite Rematch\n", Play.Screen.ToString().Replace("\r", ""));
    }

    [Fact]
    public void AWithdrawnRequestAndARepeatedOneDoNotStartARematch()
    {
        var (server, host, joiner) = Play.Match();
        Play.SetSingleton(server, new GameScoreServerSingleton { Player1Score = 2, Player2Score = 1 });

        Scenes.RematchButton.onClick.Invoke();
        Play.Frames(5);
        // A second click withdraws the host's request, leaving no RematchPlayer.
        Scenes.RematchButton.onClick.Invoke();
        Play.Frames(5);
        Assert.Empty(Play.All<RematchPlayer>(server));

        Play.SendRpc(joiner, new RematchRpc { WantsToRematch = true });
        Play.Frames(5);
        // The same joiner asking twice still leaves one pending request, for player 2, and the
        // score is not reset.
        Play.SendRpc(joiner, new RematchRpc { WantsToRematch = true });
        Play.Frames(5);
        RematchPlayer pending = Play.Singleton<RematchPlayer>(server);
        Assert.Equal(2, pending.PlayerId);
        Assert.Equal(2, Play.Singleton<GameScoreServerSingleton>(server).Player1Score);
    }

    [Fact]
    public void WhenTheOtherPlayerLeavesRematchHidesAndExitReturnsToTheLobby()
    {
        var (server, host, joiner) = Play.Match();
        // The joiner's process goes away.
        joiner.Dispose();
        // Losing the other player hides the rematch button, marks the connection as lost, and
        // disposes both the server and the host worlds.
        Play.Until(() => Play.Screen.ToString().Contains("hide RematchButton"));
        Assert.True(GameConnectionManager.Instance.IsDisconnected);
        Assert.False(server.IsCreated || host.IsCreated);
        Assert.Null(World.DefaultGameObjectInjectionWorld);

        Scenes.ExitButton.onClick.Invoke();
        Assert.Contains("scene LobbyScene", Play.Screen.ToString());
        // Exit from the disconnected state still loads the lobby and leaves no client world.
        Assert.Null(ClientServerBootstrap.ClientWorld);
    }

    [Fact]
    public void ExitDisposesTheClientAndServerWorldsAndLoadsTheLobby()
    {
        var (server, host, joiner) = Play.Match();
        Scenes.ExitButton.onClick.Invoke();
        Assert.Contains("scene LobbyScene", Play.Screen.ToString());
        // Exit during a match disposes all three worlds.
        Assert.False(server.IsCreated || host.IsCreated || joiner.IsCreated);
        Assert.Null(World.DefaultGameObjectInjectionWorld);
        Assert.NotNull(Scenes.Lobby);
    }
}
