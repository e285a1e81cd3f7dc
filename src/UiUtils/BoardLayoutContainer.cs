/*
 * Wraps a BoardLayout with a CanvasGroup whose alpha sets the whole board's opacity.
 */
using UnityEngine;

namespace UiUtils
{
    public class BoardLayoutContainer : MonoBehaviour
    {
        public CanvasGroup canvasGroup;

        public BoardLayout boardLayout;

        public void SetOpacity(float boardOpacity)
        {
            canvasGroup.alpha = boardOpacity;
        }
    }
}
