/*
 * Lazily finds the scene's CommonUiManager and caches it. The cache is cleared at subsystem
 * registration and on every active-scene change, so a manager from an earlier scene or play
 * session is not returned.
 */
using UiUtils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Managers.UiManager
{
    public static class CommonUiManagerLocator
    {
        private static CommonUiManager CachedCommonManager { get; set; }

        // Called when domain shutdown
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetCacheOnDomain()
        {
            CachedCommonManager = null;
        }

        // Resets the cache when scene changes
        [RuntimeInitializeOnLoadMethod]
        private static void HookSceneChange()
        {
            SceneManager.activeSceneChanged += (_, _) =>
            {
                CachedCommonManager = null;
            };
        }

        // Gets the CommonUiManager
        public static CommonUiManager Get()
        {
            // Under Unity's equality a destroyed cached object also counts as null, which triggers
            // a fresh search; if none is found, null is returned.
            if (CachedCommonManager == null)
            {
                CachedCommonManager = Object.FindFirstObjectByType<CommonUiManager>();
            }

            return CachedCommonManager;
        }
    }
}
