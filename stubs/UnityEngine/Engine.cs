// Stand-in for the Unity player: its start (the game's bootstrap), its frame loop, and SceneManager over scenes that the host registers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Entities;

namespace UnityEngine
{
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
}

namespace UnityEngine.SceneManagement
{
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
}
