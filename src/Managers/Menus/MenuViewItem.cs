/*
 * Holds the common parts of a menu button: a measured text width used to align items, a
 * preferred-width setter, visibility, and platform-dependent button colors.
 */
using Tools;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Managers.Menus
{

    public abstract class MenuViewItem : MonoBehaviour
    {

        public GameObject itemLayout;
        public Button itemButton;
        public TMP_Text itemText;
        public LayoutElement itemTextLayoutElement;

        public float TextWidth => TextTool.GetTextWidth(itemText.text, itemText.font, itemText.fontSize);

        /// <summary>
        /// Uses activeSelf, so an item counts as visible even while its whole menu is hidden.
        /// </summary>
        public bool IsVisible => itemLayout.activeSelf;

        public void SetTextWidth(float textWidth)
        {
            itemTextLayoutElement.preferredWidth = textWidth;
        }

        protected virtual void InitButtonUi()
        {
            InitButtonUi(itemButton);
        }

        /// <summary>
        /// Mobile uses the main layout background at alpha 0.25 unpressed and 0.5 pressed, while
        /// desktop uses the secondary colors. The first and last colors passed are fully
        /// transparent white.
        /// </summary>
        protected static void InitButtonUi(Button button)
        {
            Color notPressedButtonColor = PlatformTool.IsMobile ? Colors.WithAlpha(Colors.MobileMainLayoutBackgroundColor, 0.25f) : Colors.SecondaryColorTransparent;
            Color pressedButtonColor = PlatformTool.IsMobile ? Colors.WithAlpha(Colors.MobileMainLayoutBackgroundColor, 0.5f) : Colors.SecondaryColor;
            UiTool.ApplyButtonColors(button,
                                     Colors.WithAlpha(Color.white, 0f),
                                     notPressedButtonColor, pressedButtonColor,
                                     Colors.WithAlpha(Color.white, 0f));
        }

    }

}
