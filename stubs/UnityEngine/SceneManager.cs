// Stand-in for UnityEngine.SceneManagement: LoadScene asks the player loop to replace the scene at
// the end of the frame (the old scene's objects are destroyed, DontDestroyOnLoad ones kept, and the
// host's Player.SceneBuilder builds the new one); sceneLoaded then fires.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        readonly string _name;
        internal Scene(string name) { _name = name; }
        public string name => _name;
    }

    public static class SceneManager
    {
        // Unity types this as UnityAction<Scene, LoadSceneMode>; the game only adds and removes
        // method groups, which fit this delegate the same way.
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName) => Player.RequestSceneLoad(sceneName);

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            var handlers = sceneLoaded;
            if (handlers == null) return;
            foreach (Action<Scene, LoadSceneMode> h in handlers.GetInvocationList())
            {
                try { h(scene, mode); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static void ClearHandlers() => sceneLoaded = null;
    }
}
