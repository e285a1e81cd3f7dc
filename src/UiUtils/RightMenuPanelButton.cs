/*
 * Sets up one side-menu button: its label, font and a click handler that optionally closes the
 * panel, then runs the entry's action.
 */
using Managers.UiManager;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class RightMenuPanelButton : MonoBehaviour
    {
        public Button button;
        public TMP_Text text;

        public void Init(CommonUiManager commonUiManager, RightPanelButtonInfo buttonInfo)
        {
            text.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType, false, false);
            text.text = buttonInfo.Text;
            // Clears earlier handlers so calling Init again on the same button does not stack
            // actions.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // The panel is closed before the action runs, so an action that opens something
                // new is not closed with it.
                if (buttonInfo.CloseMenu)
                {
                    commonUiManager.CloseRightMenuPanel();
                }

                buttonInfo.ClickAction.Invoke();
            });
        }
    }
}
