/*
 * Plays a brief green flash over the board. Alpha fades from 0 to 0.3 in 25 ms, holds for 100 ms
 * and fades to 0 in 300 ms, then the layer hides. Timing uses unscaled time, so it runs regardless
 * of Time.timeScale.
 */
using Tools;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Board.BoardLayers
{
    public class FlashLayer : BaseLayer
    {
        private const uint FLASH_FADE_IN_TIME = 25;
        private const int FLASH_STAY_TIME = 100;
        private const uint FLASH_FADE_OUT_TIME = 300;

        private static Color FlashColor => Color.forestGreen;

        public CanvasGroup canvasGroup;
        public Image flashImage;
        public RectTransform imageRectTransform;

        private Coroutine FlashRoutine { get; set; }

        private void Awake()
        {
            UiTool.UpdateViewImageColor(flashImage, FlashColor);
        }

        public void UpdateSize()
        {
            float newSize = boardLayout.CurrentBoardSide;
            imageRectTransform.sizeDelta = new Vector2(newSize, newSize);
        }

        public void ShowGreenFlash()
        {
            // Hide first stops any running flash and resets alpha, so repeated calls restart
            // cleanly. Show must come before StartCoroutine because a coroutine cannot start on an
            // inactive object.
            Hide();
            Show();
            FlashRoutine = StartCoroutine(FlashCoroutine());
        }

        public override void Hide()
        {
            ResetFlashCoroutine();
            canvasGroup.alpha = 0;
            base.Hide();
        }

        //* Coroutines
        private IEnumerator FlashCoroutine()
        {
            yield return FadeAlphaRoutine(0, 0.3f, FLASH_FADE_IN_TIME);
            yield return new WaitForSecondsRealtime(FLASH_STAY_TIME * 0.001f);
            yield return FadeAlphaRoutine(canvasGroup.alpha, 0, FLASH_FADE_OUT_TIME);

            // Cleared before Hide so that Hide's reset does not stop the routine that is calling
            // it.
            FlashRoutine = null;
            Hide();
        }

        private IEnumerator FadeAlphaRoutine(float from, float to, uint durationMs)
        {
            canvasGroup.alpha = from;
            float duration = durationMs * 0.001f;

            float currentTime = 0f;
            // With a 0 ms duration the loop is skipped and alpha jumps straight to the target.
            while (currentTime < duration)
            {
                currentTime += Time.unscaledDeltaTime;
                float during = Mathf.Clamp01(currentTime / duration);
                canvasGroup.alpha = Mathf.Lerp(from, to, during);
                yield return null;
            }

            canvasGroup.alpha = to;
        }

        private void ResetFlashCoroutine()
        {
            if (FlashRoutine == null) { return; }

            StopCoroutine(FlashRoutine);
            FlashRoutine = null;
        }
    }
}
