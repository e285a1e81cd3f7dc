/*
 * Runs rightClickAction on a right click. When enableLongClick is set, it also runs the action
 * when the left button is held for 0.6 seconds. OnPointerDown records the press, Update checks the
 * elapsed time every frame, and OnPointerUp clears the pending press so a short tap never fires
 * it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UiUtils
{
    public class RightClickableObject : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        private const float LongClickDurationSeconds = 0.6f;

        public UnityEvent rightClickAction;
        
        public bool enableLongClick;

        private PointerEventData pointerEventData;
        private float pointerDownTime;
        private bool hasLongClickBeenTriggered;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                rightClickAction?.Invoke();
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!enableLongClick || eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // A stored event marks a pending press; Update does nothing while it is null.
            pointerEventData = eventData;
            // Unscaled time keeps the long press working when Time.timeScale is 0 or slowed.
            pointerDownTime = Time.unscaledTime;
            // Reset on each press so every new hold can fire once, and only once.
            hasLongClickBeenTriggered = false;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                pointerEventData = null;
            }
        }

        private void Update()
        {
            if (pointerEventData == null || hasLongClickBeenTriggered)
            {
                return;
            }

            if (Time.unscaledTime - pointerDownTime < LongClickDurationSeconds)
            {
                return;
            }

            hasLongClickBeenTriggered = true;
            // Marks the press as not eligible for a click, so releasing after the long press does
            // not also trigger a normal click.
            pointerEventData.eligibleForClick = false;
            rightClickAction?.Invoke();
        }
    }
}
