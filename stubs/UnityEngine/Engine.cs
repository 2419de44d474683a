// Stand-in for the Unity player: its start (the game's bootstrap) and its frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Entities;

namespace UnityEngine;

/// <summary>Stand-in only: what the Unity player does around the game's code.</summary>
public static class Engine
{
    public static event Action OnFrameEnd;

    /// <summary>Loads the game's assembly and runs its bootstrap, which makes the default world when it returns false.</summary>
    public static void Start()
    {
        Assembly.Load("Assembly-CSharp");
        DefaultWorldInitialization.Initialize("Default World");
    }

    /// <summary>One frame: the worlds, then the components' Start, Update, LateUpdate and coroutines, then the frame's end (tweens, screen).</summary>
    public static void Frame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        foreach (World world in World.All.ToList())
            if (world.IsCreated) world.Update();
        GameObjects.Update();
        OnFrameEnd?.Invoke();
    }
}
