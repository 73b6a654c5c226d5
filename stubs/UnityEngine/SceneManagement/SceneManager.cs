// Stand-in for the Unity engine's UnityEngine.SceneManagement (scenes in build order, loading),
// written for this project from its callers in src/. A scene's content is built by code that the
// host registers for its path, as a .unity file would hold it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string path { get; internal set; }
        public string name => path == null ? "" : Path.GetFileNameWithoutExtension(path);
        public int buildIndex => SceneUtility.GetBuildIndexByScenePath(path);
    }

    public static class SceneManager
    {
        internal static readonly List<(string path, Action build)> Registered = new List<(string, Action)>();
        private static readonly List<Action> PendingLoads = new List<Action>();
        private static Scene _active = new Scene { path = "" };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        static SceneManager() => Host.ResetHooks += () =>
        {
            Registered.Clear();
            foreach (Action poll in PendingLoads) Host.BeforeUpdate -= poll;
            PendingLoads.Clear();
            _active = new Scene { path = "" };
            sceneLoaded = null;
        };

        /// <summary>The host registers each scene of the build, in build order, with the code that builds it.</summary>
        public static void Register(string path, Action build) => Registered.Add((path, build));

        public static Scene GetActiveScene() => _active;

        private static (string path, Action build) Lookup(string sceneNameOrPath)
        {
            foreach (var scene in Registered)
                if (scene.path == sceneNameOrPath || Path.GetFileNameWithoutExtension(scene.path) == sceneNameOrPath)
                    return scene;
            throw new ArgumentException($"Scene '{sceneNameOrPath}' couldn't be loaded because it has not been added to the build settings.");
        }

        public static void LoadScene(string sceneName) => Activate(Lookup(sceneName));

        public static void LoadScene(int buildIndex) => Activate(Registered[buildIndex]);

        /// <summary>Loads as Unity does: progress reaches 0.9 while activation is held, then the scene replaces the old one, after loads asked for earlier. A reset drops loads under way.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var scene = Lookup(sceneName);
            var operation = new AsyncOperation();
            void Poll()
            {
                operation.progress = Mathf.Min(0.9f, operation.progress + 0.3f);
                // Loads activate in the order they were asked for, as Unity queues them.
                if (operation.progress < 0.9f || !operation.allowSceneActivation || !PendingLoads[0].Equals((Action)Poll)) return;
                Host.BeforeUpdate -= Poll;
                PendingLoads.Remove(Poll);
                Activate(scene);
                operation.Complete();
            }
            Host.BeforeUpdate += Poll;
            PendingLoads.Add(Poll);
            return operation;
        }

        /// <summary>Destroys all that isn't kept across loads, then builds the scene and makes it active.</summary>
        internal static void Activate((string path, Action build) scene)
        {
            foreach (GameObject go in Host.GameObjects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList())
                go.DestroyNow();
            _active = new Scene { path = scene.path };
            Time.levelLoadTime = Time.time;
            scene.build();
            sceneLoaded?.Invoke(_active, LoadSceneMode.Single);
        }
    }

    public static class SceneUtility
    {
        public static int GetBuildIndexByScenePath(string scenePath) => SceneManager.Registered.FindIndex(s => s.path == scenePath);

        public static string GetScenePathByBuildIndex(int buildIndex)
            => buildIndex >= 0 && buildIndex < SceneManager.Registered.Count ? SceneManager.Registered[buildIndex].path : "";
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; private set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
