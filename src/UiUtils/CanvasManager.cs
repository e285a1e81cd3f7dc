/*
 * Owns the scene's UI canvas: it caches the canvas RectTransform, styles the background for mobile
 * or desktop, and turns canvas size changes into deferred notifications to the common UI manager.
 * A size change sets a pending flag and starts at most one coroutine. On a later frame that
 * coroutine calls OnSizeUpdated, then waits one more frame and calls OnSizeLateUpdated. OnDisable
 * stops this work and OnEnable restarts it. CanvasManagerLocator finds the instance on demand and
 * forgets it on domain setup and on scene changes.
 */
using System.Collections;
using Managers.UiManager;
using Tools;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UiUtils
{
    public class CanvasManager : MonoBehaviour
    {
        public Canvas canvas;
        public Image backgroundImage;

        RectTransform CanvasRectTransform { get; set; }
        public Vector2 CanvasSize => CanvasRectTransform.rect.size;
        public Vector3 CanvasScale => canvas.transform.localScale;

        void Awake()
        {
            // CanvasSize and OnRectTransformDimensionsChange both read this cached transform, so
            // they depend on Awake having run.
            CanvasRectTransform = canvas.GetComponent<RectTransform>();
            ApplyBackgroundStyle(backgroundImage);
        }

        public Camera Camera => canvas.worldCamera;

        public static void ApplyBackgroundStyle(Image backgroundImage)
        {
            if (backgroundImage != null)
            {
                // On mobile the background shows a gradient sprite with a plain white tint. On
                // other platforms the sprite is removed and the image is filled with the secondary
                // color.
                backgroundImage.sprite = PlatformTool.IsMobile ? Resources.Load<Sprite>(UiTool.GetBackgroundFilepath("background_gradient")) : null;
                backgroundImage.color = PlatformTool.IsMobile ? Color.white : Colors.SecondaryColor;
                if (PlatformTool.IsMobile) {
                    backgroundImage.type = Image.Type.Simple;
                    backgroundImage.preserveAspect = false;
                }
            }
        }

        // Size change
        Vector2 LastCanvasSize { get; set; }
        bool IsSizeChangePending { get; set; }
        Coroutine SizeChangeCoroutine { get; set; }

        void OnRectTransformDimensionsChange()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            var canvasSize = CanvasRectTransform.rect.size;
            // Callbacks that leave the size unchanged are dropped, so the UI manager is notified
            // only when the rect differs from the last size seen.
            if (canvasSize == LastCanvasSize)
            {
                return;
            }
            LastCanvasSize = canvasSize;
            PropagateChange();
        }

        void PropagateChange()
        {
            IsSizeChangePending = true;
            // The ??= keeps a single coroutine running: later changes only set the flag, and the
            // running loop picks it up on its next pass.
            SizeChangeCoroutine ??= StartCoroutine(SizeChangeNextFrame());
        }

        IEnumerator SizeChangeNextFrame()
        {
            var pass = 0;
            // Each pass handles the changes that arrived during the previous pass. After five
            // passes the loop ends even if the flag was set again, and the next size change or
            // OnEnable starts a new run.
            while (pass < 5)
            {
                yield return null;
                if (!IsSizeChangePending)
                {
                    break;
                }
                IsSizeChangePending = false;

                var uiManager = CommonUiManagerLocator.Get();
                if (uiManager == null)
                {
                    break;
                }
                uiManager.OnSizeUpdated();
                yield return null;
                uiManager.OnSizeLateUpdated();

                pass++;
            }
            SizeChangeCoroutine = null;
        }

        void OnDisable()
        {
            // Deactivating the object stops the coroutine but disabling the component does not,
            // so it is stopped here in both cases; OnEnable starts a new one if a change is pending.
            if (SizeChangeCoroutine != null)
            {
                StopCoroutine(SizeChangeCoroutine);
                SizeChangeCoroutine = null;
            }
        }

        void OnEnable()
        {
            if (IsSizeChangePending)
            {
                PropagateChange();
            }
        }


    }

    public static class CanvasManagerLocator
    {
        static CanvasManager CachedCanvasManager { get; set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void ResetCacheOnDomain()
        {
            CachedCanvasManager = null;
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void HookSceneChange()
        {
            SceneManager.activeSceneChanged += (_, _) =>
            {
                CachedCanvasManager = null;
            };
        }

        public static CanvasManager Get()
        {
            if (CachedCanvasManager == null)
            {
                // Unity's overloaded == makes a destroyed CanvasManager compare equal to null, so
                // a destroyed instance is also searched for again.
                CachedCanvasManager = Object.FindFirstObjectByType<CanvasManager>();
            }

            return CachedCanvasManager;
        }
    }
}
