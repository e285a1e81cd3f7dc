/*
 * Lazily finds and caches the scene's GameUiManager, clearing the cache on domain reload and on
 * every active-scene change.
 */
using UnityEngine.SceneManagement;

namespace Managers.UiManager
{
    public static class GameUiManagerLocator
    {
        private static UiManager.GameUiManager CachedGameUiManager { get; set; }

        [UnityEngine.RuntimeInitializeOnLoadMethod(UnityEngine.RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetCacheOnDomain() => CachedGameUiManager = null;

        [UnityEngine.RuntimeInitializeOnLoadMethod]
        private static void HookSceneChange() => SceneManager.activeSceneChanged += (_, __) => CachedGameUiManager = null;

        public static UiManager.GameUiManager Get()
        {
            // Unity's overloaded == also treats a destroyed object as null, so a stale cached
            // manager triggers a fresh search, which may still return null if none exists.
            if (CachedGameUiManager == null)
            {
                CachedGameUiManager = UnityEngine.Object.FindFirstObjectByType<UiManager.GameUiManager>();
            }
            return CachedGameUiManager;
        }
    }
}
