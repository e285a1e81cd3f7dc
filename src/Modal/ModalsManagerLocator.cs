/*
 * Finds the scene's ModalsManager on first request and caches it. The cache is cleared at
 * subsystem registration and again whenever the active scene changes, so a reference from a
 * previous scene is not reused.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Modal
{
    public static class ModalsManagerLocator
    {
        private static ModalsManager CachedModalsManager { get; set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetCacheOnDomain()
        {
            CachedModalsManager = null;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void HookSceneChange()
        {
            SceneManager.activeSceneChanged += (_, __) => { CachedModalsManager = null; };
        }

        public static ModalsManager Get()
        {
            if (CachedModalsManager == null)
            {
                // Unity's null comparison also treats a destroyed manager as null. If no
                // ModalsManager exists, the cache stays null and the next Get searches again.
                CachedModalsManager = Object.FindFirstObjectByType<ModalsManager>();
            }
            return CachedModalsManager;
        }
    }
}
