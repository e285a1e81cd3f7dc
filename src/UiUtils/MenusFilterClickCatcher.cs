/*
 * Turns a left click on this exact object into an outside-menu notice for the UI manager. Init
 * must supply the manager; until then clicks do nothing.
 */
using Managers.UiManager;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UiUtils
{
    public class MenusFilterClickCatcher : MonoBehaviour, IPointerClickHandler
    {
        private CommonUiManager UiManager { get; set; }

        public void Init(CommonUiManager uiManager)
        {
            UiManager = uiManager;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // A click that lands on a child object is ignored, so only clicks on the backdrop
            // itself count as outside the menu.
            if (eventData.pointerCurrentRaycast.gameObject != this.gameObject)
            {
                return;
            }

            UiManager?.OutsideMenuClicked();
        }
    }
}
