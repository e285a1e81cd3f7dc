/*
 * Starts scene loads through SceneManager, logging a screen view and setting the screen lock for
 * named scenes. PreloadScene begins loading with activation held back, and ActivatePreloadedScene
 * later logs, sets the lock and releases activation on that same operation. The int overload loads
 * by build index without logging or changing the lock.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tools {
	public static class ScenesTool {
        public static void LoadScene(string sceneName, bool lockScreenOn = false) {
            Firebase.AnalyticsManager.LogScreenViewEvent(sceneName);
            SceneManager.LoadSceneAsync(sceneName);
            DeviceTool.LockScreenOn(lockScreenOn);
        }

        public static AsyncOperation PreloadScene(string sceneName) {
            var op = SceneManager.LoadSceneAsync(sceneName);
            op.allowSceneActivation = false;
            return op;
        }

        public static void ActivatePreloadedScene(AsyncOperation loadOperation, string sceneName, bool lockScreenOn = false) {
            Firebase.AnalyticsManager.LogScreenViewEvent(sceneName);
            DeviceTool.LockScreenOn(lockScreenOn);
            loadOperation.allowSceneActivation = true; // Main thread: 1 call
        }

        public static void LoadScene(int sceneName) {
            SceneManager.LoadSceneAsync(sceneName);
        }
    }
}
