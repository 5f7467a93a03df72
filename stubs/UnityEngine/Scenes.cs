// Stand-in for the Unity engine (not on these machines): scenes, built by the builders the host registers, and their loading.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        internal readonly string sceneName;
        internal AsyncOperation(string sceneName) { this.sceneName = sceneName; }

        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active;
        static readonly List<AsyncOperation> loads = new List<AsyncOperation>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Engine.HasScene(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            var op = new AsyncOperation(sceneName);
            loads.Add(op);
            return op;
        }

        /// <summary>
        /// Loads under way advance 0 → 0.9 over three frames; the first one that stood at 0.9 with
        /// allowSceneActivation since the last frame is swapped in. One held at 0.9 without it keeps
        /// every later load waiting behind it, as in Unity.
        /// </summary>
        internal static void Advance()
        {
            foreach (AsyncOperation op in loads.ToArray())
            {
                if (op.progress >= 0.9f)
                {
                    if (!op.allowSceneActivation) return;
                    loads.Remove(op);
                    Activate(op.sceneName, op);
                    return;
                }
                op.progress = Mathf.Min(0.9f, op.progress + 0.3f);
            }
        }

        internal static void Activate(string sceneName, AsyncOperation op)
        {
            Engine.UnloadScene();
            active = new Scene { name = sceneName };
            Engine.BuildScene(sceneName);
            if (op != null)
            {
                op.progress = 1f;
                op.isDone = true;
            }
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Clear()
        {
            loads.Clear();
            active = default;
        }
    }
}
