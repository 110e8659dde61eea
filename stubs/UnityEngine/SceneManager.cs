// Stand-in for UnityEngine.SceneManagement (engine not available here): no scene files; LoadScene runs the builder the host registered.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get { return true; } }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> loaded = new List<string>();
        static readonly Dictionary<string, List<GameObject>> roots = new Dictionary<string, List<GameObject>>();

        // Host-facing (not Unity API): the code that builds a scene's objects.
        public static void Register(string sceneName, Action build)
        {
            builders[sceneName] = build;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        // Loads at once (Unity waits for the end of the frame). Single first destroys every loaded object.
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject g in EngineLoop.gameObjects.ToList())
                    if (g.transform.parentTransform == null) g.DestroyNow();
                loaded.Clear();
                roots.Clear();
            }
            loaded.Add(sceneName);
            var before = new HashSet<GameObject>(EngineLoop.gameObjects);
            build();
            roots[sceneName] = EngineLoop.gameObjects.Where(g => !before.Contains(g) && g.transform.parentTransform == null).ToList();
        }

        // Unloads a scene that LoadScene loaded: destroys the root objects its builder made, at once.
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            if (!loaded.Remove(sceneName)) return null;
            if (roots.TryGetValue(sceneName, out List<GameObject> made))
                foreach (GameObject g in made) if (g != null) g.DestroyNow();
            roots.Remove(sceneName);
            return new AsyncOperation();
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene { name = name, isLoaded = loaded.Contains(name) };
        }

        internal static void Clear()
        {
            loaded.Clear();
            roots.Clear();
        }
    }
}
