// Stand-in for UnityEngine.SceneManagement: SceneManager, Scene and AsyncOperation. A load runs at
// the end of the frame once its activation is allowed: every object not kept by DontDestroyOnLoad
// goes, and the scene that the host registered under that name is built.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        /// <summary>While false the load waits at progress 0.9, not yet done (LoadingManager).</summary>
        public bool allowSceneActivation { get; set; } = true;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> registered = new Dictionary<string, Action>();
        static string activeName;
        static readonly List<(string name, AsyncOperation op)> pending = new List<(string, AsyncOperation)>();

        static SceneManager()
        {
            Engine.AfterFrame += RunPendingLoads;
        }

        public static Scene GetActiveScene() => new Scene { name = activeName };

        public static void LoadScene(string sceneName) => Request(sceneName, new AsyncOperation());

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            Request(sceneName, op);
            return op;
        }

        static void Request(string sceneName, AsyncOperation op)
        {
            if (!registered.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            pending.Add((sceneName, op));
        }

        internal static void Reset()
        {
            pending.Clear();
            registered.Clear();
            activeName = null;
        }

        /// <summary>Loads at once, as the host does for the first scene.</summary>
        internal static void LoadNow(string sceneName)
        {
            Request(sceneName, new AsyncOperation());
            RunPendingLoads();
        }

        static void RunPendingLoads()
        {
            while (pending.Count > 0)
            {
                var (sceneName, op) = pending[0];
                if (!op.allowSceneActivation)
                {
                    op.progress = 0.9f;
                    return;
                }
                pending.RemoveAt(0);
                foreach (var go in Engine.objects.Where(o => !o.isAsset && !o.destroyed && o.transform.parent is null && !o.keptOnLoad).ToList())
                    Engine.DestroyNow(go);
                activeName = sceneName;
                Engine.BuildDeferred(registered[sceneName]);
                op.progress = 1f;
                op.isDone = true;
                Debug.Log("Scene loaded: " + sceneName);
            }
        }
    }
}
