// Stand-in for UnityEngine.SceneManagement: a scene is a name; the host's Engine.SceneBuilder builds its objects.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    /// <summary>
    /// Scene holds only a name in this stub, and two scenes with the same name are equal; Unity's
    /// Scene also carries a handle, buildIndex, path and isLoaded.
    /// </summary>
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static string activeScene = "";
        internal static string loadingScene;
        static readonly List<string> loaded = new List<string>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        public static Scene GetActiveScene() => new Scene { name = activeScene };

        /// <summary>Loads the scene at the start of the next frame, as the engine does.</summary>
        public static void LoadScene(string sceneName)
        {
            var op = new AsyncOperation();
            op.step = () =>
            {
                Load(sceneName, LoadSceneMode.Single);
                return true;
            };
            Engine.operations.Add(op);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        /// <summary>Loads on a later frame, once allowSceneActivation is true; the operation is then done.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            int frame = Time.frameCount;
            op.step = () =>
            {
                if (Time.frameCount <= frame + 1 || !op.allowSceneActivation)
                    return false;
                Load(sceneName, mode);
                return true;
            };
            Engine.operations.Add(op);
            return op;
        }

        /// <summary>Removes the scene's objects on the next frame and raises sceneUnloaded.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            // This stub always returns an operation, and it will unload the last loaded scene or a
            // name that was never loaded; Unity refuses to unload the last loaded scene and
            // returns null for a scene that is not valid.
            var op = new AsyncOperation();
            op.step = () =>
            {
                Unload(sceneName);
                return true;
            };
            Engine.operations.Add(op);
            return op;
        }

        static void Unload(string sceneName)
        {
            foreach (GameObject root in Engine.SceneRoots())
                if (!root.keepOnLoad && root.sceneName == sceneName)
                    Engine.DestroyNow(root);
            if (loaded.Remove(sceneName))
                sceneUnloaded?.Invoke(new Scene { name = sceneName });
            if (activeScene == sceneName)
                activeScene = loaded.Count > 0 ? loaded[0] : "";
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in Engine.SceneRoots())
                    if (!root.keepOnLoad)
                        Engine.DestroyNow(root);
                foreach (string old in loaded.ToArray())
                {
                    loaded.Remove(old);
                    sceneUnloaded?.Invoke(new Scene { name = old });
                }
            }
            loaded.Add(sceneName);
            if (mode == LoadSceneMode.Single || activeScene == "")
                activeScene = sceneName;
            try
            {
                loadingScene = sceneName;
                Engine.Build(() => Engine.BuildScene(sceneName));
            }
            finally
            {
                loadingScene = null;
            }
            foreach (GameObject root in Engine.SceneRoots())
                Engine.Refresh(root, true);
            sceneLoaded?.Invoke(new Scene { name = sceneName }, mode);
        }

        internal static void Reset()
        {
            activeScene = "";
            loadingScene = null;
            loaded.Clear();
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
