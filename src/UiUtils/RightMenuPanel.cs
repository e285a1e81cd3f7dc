/*
 * Side menu panel whose contents are rebuilt by UpdateButtons. It sets the title and icon, removes
 * the old buttons, then instantiates and initialises one RightMenuPanelButton per entry, in list
 * order. Awake sets the title font and, on mobile only, recolours the close button.
 */
using System.Collections.Generic;
using Managers.UiManager;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class RightMenuPanel : MonoBehaviour
    {
        public GameObject rightPanelItemsLayout;
        public GameObject rightPanelButtonPrefab;
        public TMP_Text titleText;
        public Image iconImage;
        public Button closeButton;

        private void Awake()
        {
            if (PlatformTool.IsMobile)
            {
                UiTool.ApplyMobileWhiteButtonColor(closeButton);
            }

            titleText.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType, true, false);
        }

        public void UpdateButtons(CommonUiManager commonUiManager, string title, string icon,
            List<RightPanelButtonInfo> buttonInfos)
        {
            titleText.text = title;
            // Resources.Load returns null when nothing exists at the built path, which leaves the
            // image without a sprite.
            iconImage.sprite = Resources.Load<Sprite>(UiTool.GetIconFilepath(icon));

            // Clearing first makes repeated calls replace the buttons rather than append to them.
            LayoutTool.ClearChildren(rightPanelItemsLayout);

            foreach (var buttonInfo in buttonInfos)
            {
                var buttonObject = InstantiateTool.InstantiatePrefab<RightMenuPanelButton>(
                    rightPanelButtonPrefab, rightPanelItemsLayout);
                buttonObject.Init(commonUiManager, buttonInfo);
            }
        }
    }
}
