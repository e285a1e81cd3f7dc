/*
 * Fades a full-screen overlay in and out by driving the alpha of the CanvasGroup on overallLayout.
 * A public call goes through StartTransition, which stores the end callback and direction and arms
 * a 0.2 second countdown. Update then eases the alpha each frame. Once the countdown is spent, it
 * snaps to the final alpha, hides the overlay after a fade-in and runs the callback.
 * HoldOpaqueTransition clears the countdown instead, leaving the overlay fully opaque with nothing
 * pending.
 */
using System;
using Managers;
using Managers.UiManager;
using ClientServer;
using Platforms;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Managers
{
    public class SceneTransitionManager : MonoBehaviour
    {
        public GameObject overallLayout;
        public Image backgroundImage;
        public const float TransitionMaxTime = 0.2f;

        public CanvasGroup CanvasGroup { get; set; }
        /// <summary>
        /// Null means no transition is running; Update only animates while it holds a value.
        /// </summary>
        public float? TransitionTimeRemaining { get; set; }

        private Action EndAction { get; set; }

        private bool IsFadeIn { get; set; }

        // Init
        private void Awake()
        {
            CanvasGroup = overallLayout.GetComponent<CanvasGroup>();
            CanvasManager.ApplyBackgroundStyle(backgroundImage);

            // Support notification match
            if (PlatformDependant.Get().MatchIdNotificationInfo != null)
            {
                // Don't display anything as we show the room directly
                HoldOpaqueTransition();
            }
        }

        public void FadeOutTransition(Action endAction, bool setTransitionOnlineGameUiManager)
        {
            if (setTransitionOnlineGameUiManager)
            {
                ConnectorManager.Connector?.SetOnlineUiManager(null);
            }

            StartTransition(endAction, false);
        }

        public void FadeInTransition(Action endAction = null)
        {
            StartTransition(endAction, true);
        }

        public void HoldOpaqueTransition()
        {
            // Clearing the countdown also cancels any running fade, and that fade's stored end
            // action is dropped without being invoked.
            TransitionTimeRemaining = null;
            EndAction = null;
            CanvasGroup.alpha = 1;
            Display(true);
        }

        public void CompleteOpaqueTransition(Action endAction, bool setTransitionOnlineGameUiManager)
        {
            if (setTransitionOnlineGameUiManager)
            {
                ConnectorManager.Connector?.SetOnlineUiManager(null);
            }

            HoldOpaqueTransition();

            endAction?.Invoke();
        }

        public void FadeInAndOutTransition(Action midAction, Action endAction)
        {
            // The mid action runs while the overlay is fully opaque; then the fade-in starts with
            // endAction as its own callback.
            FadeOutTransition(
                () => {
                    midAction?.Invoke();
                    FadeInTransition(endAction);
                },
                false);
        }

        private void StartTransition(Action endAction, bool isFadeIn)
        {
            EndAction = endAction;
            IsFadeIn = isFadeIn;
            // Fade-out takes the overlay from transparent to opaque, and fade-in does the reverse.
            CanvasGroup.alpha = IsFadeIn ? 1 : 0;
            Display(true);
            TransitionTimeRemaining = TransitionMaxTime;
        }

        // Update is called once per frame
        private void Update()
        {
            if (TransitionTimeRemaining > 0)
            {
                TransitionTimeRemaining -= Time.deltaTime;
                float lerpFrom = IsFadeIn ? 1 : 0;
                float lerpTo = IsFadeIn ? 0 : 1;
                // For example, in a fade-out with 0.15 s left, lerp is 1 - 0.15/0.2 = 0.25, and
                // SmoothStep(0, 1, 0.25) gives an alpha of 0.15625.
                float lerp = 1 - (float) TransitionTimeRemaining.Value / TransitionMaxTime;
                lerp = Mathf.SmoothStep(lerpFrom, lerpTo, Math.Clamp(lerp, 0f, 1f));
                CanvasGroup.alpha = lerp;
            }
            else if (TransitionTimeRemaining != null)
            {
                // This runs on the first frame after the countdown drops to zero or below. Nulling
                // it before invoking EndAction keeps a new transition started by that callback
                // from being cleared.
                TransitionTimeRemaining = null;
                CanvasGroup.alpha = IsFadeIn ? 0 : 1;
                if (IsFadeIn) Display(false);
                EndAction?.Invoke();
            }
        }

        private void Display(bool display)
        {
            overallLayout.SetActive(display);
        }
    }
}
