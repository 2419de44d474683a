// Starts the engine stand-in as the Unity player would, then plays: `host PORT`, or `join ADDRESS PORT` in a second process.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main(string[] args)
    {
        if (!(args.Length == 2 && args[0] == "host") && !(args.Length == 3 && args[0] == "join"))
        {
            Console.Error.WriteLine("usage: host PORT | join ADDRESS PORT");
            return 2;
        }
        Scenes.Register();
        Engine.Start();
        SceneManager.LoadScene("LobbyScene");
        if (args[0] == "host") Scenes.Lobby.Host(ushort.Parse(args[1]));
        else Scenes.Lobby.Join(args[1], ushort.Parse(args[2]));
        Console.WriteLine("keys: W/S or arrows move, A/D turn, R rematch, E exit, T text popup, Q quit");

        var clock = Stopwatch.StartNew();
        double last = 0;
        while (true)
        {
            while (!Console.IsInputRedirected && Console.KeyAvailable)
            {
                ConsoleKey key = Console.ReadKey(true).Key;
                if (key == ConsoleKey.Q) return 0;
                Key(key);
            }
            double now = clock.Elapsed.TotalSeconds;
            Engine.Frame((float)(now - last));
            last = now;
            Thread.Sleep(16);
        }
    }

    private static int popups;

    private static void Key(ConsoleKey key)
    {
        switch (key)
        {
            case ConsoleKey.W: Input.Press(KeyCode.W); break;
            case ConsoleKey.S: Input.Press(KeyCode.S); break;
            case ConsoleKey.UpArrow: Input.Press(KeyCode.UpArrow); break;
            case ConsoleKey.DownArrow: Input.Press(KeyCode.DownArrow); break;
            case ConsoleKey.A: Input.Press(KeyCode.A); break;
            case ConsoleKey.D: Input.Press(KeyCode.D); break;
            case ConsoleKey.R: Click(Scenes.RematchButton); break;
            case ConsoleKey.E: Click(Scenes.ExitButton); break;
            // The popup goes under GameScene's canvas, so it is shown only there.
            case ConsoleKey.T when CanvasReference.Instance != null: UIPopupManager.Instance.ShowTextPopup($"Popup {++popups}"); break;
        }
    }

    /// <summary>A click reaches a button only while it is shown.</summary>
    public static void Click(Button button)
    {
        if (button != null && button.gameObject.activeInHierarchy) button.onClick.Invoke();
    }
}
