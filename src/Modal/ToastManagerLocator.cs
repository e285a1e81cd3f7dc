/*
 * Finds the scene's toast manager on demand and caches it. The cache is cleared on scene change
 * and at subsystem registration, so a stale reference from an earlier scene or play session is
 * never returned.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Modal
{
    public static class ToastManagerLocator
    {
        private static Managers.ToastManager CachedToastManager { get; set; }

        /// <summary>
        /// Runs at subsystem registration, so the static cache starts empty even when domain reload
        /// is turned off between play sessions.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetCacheOnDomain()
        {
            CachedToastManager = null;
        }

        [RuntimeInitializeOnLoadMethod]
        private static void HookSceneChange()
        {
            // Any active-scene change drops the cache, so the next Get searches the new scene.
            SceneManager.activeSceneChanged += (_, _) => CachedToastManager = null;
        }

        public static Managers.ToastManager Get()
        {
            // Unity's overloaded null check also treats a destroyed manager as null, which
            // triggers a new search; if no manager exists, Get returns null.
            if (CachedToastManager == null)
            {
                CachedToastManager = UnityEngine.Object.FindFirstObjectByType<Managers.ToastManager>();
            }
            return CachedToastManager;
        }
    }
}
