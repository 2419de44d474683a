// Stand-in for UnityEngine.SceneManagement: SceneManager over the scenes that the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Entities;

namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

    /// <summary>Stand-in only: the host registers the code that builds a scene's content, as a scene file would hold it.</summary>
    public static void AddScene(string name, Action build) => scenes[name] = build;

    /// <summary>Destroys the old scene's objects (but those kept on load), builds the new one, wakes it and bakes it.</summary>
    public static void LoadScene(string sceneName)
    {
        if (!scenes.TryGetValue(sceneName, out Action build)) throw new ArgumentException($"Scene {sceneName} is not registered");
        foreach (GameObject gameObject in GameObjects.all.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList())
            GameObjects.Destroy(gameObject);
        GameObjects.Loading = true;
        GameObjects.loaded = new List<GameObject>();
        try { build(); }
        finally { GameObjects.Loading = false; }
        List<GameObject> loaded = GameObjects.loaded;
        Console.WriteLine($"[screen] scene {sceneName}");
        foreach (GameObject gameObject in loaded.Where(g => g.transform.parent == null)) GameObjects.Activate(gameObject);
        Baking.BakeScene(sceneName, loaded);
    }
}
