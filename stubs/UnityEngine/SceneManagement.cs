// Stand-in for the Unity engine (not Unity itself): UnityEngine.SceneManagement. Scenes are not
// loaded from files; LoadScene only raises the scene events.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene s_active;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() { return s_active; }

        /// <summary>Makes the scene of that build index the active one and raises both events.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            Scene previous = s_active;
            s_active = new Scene { buildIndex = sceneBuildIndex };
            activeSceneChanged?.Invoke(previous, s_active);
            sceneLoaded?.Invoke(s_active, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            s_active = new Scene();
            sceneLoaded = null;
            activeSceneChanged = null;
        }
    }
}
