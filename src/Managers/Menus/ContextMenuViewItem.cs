/*
 * Represents one context menu button. Init stores the click callback and sets up the font and
 * button colors, and UpdateItem sets its visibility, label and icon, loading the sprite from
 * Resources on each update.
 */
using System;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Managers.Menus
{

    public class ContextMenuViewItem : MenuViewItem
    {

        public Image iconImage;

        private Action ClickAction { get; set; }

        public void UpdateItem(bool isVisible, string text, string iconImageName)
        {
            itemLayout.SetActive(isVisible);
            itemText.text = text;
            iconImage.sprite = Resources.Load<Sprite>(UiTool.GetIconFilepath(iconImageName));
        }

        public void Init(Action clickAction)
        {
            ClickAction = clickAction;

            InitText();
            InitButtonUi();
        }

        private void InitText()
        {
            itemText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
        }

        /// <summary>
        /// Before Init the callback is null, so a click does nothing.
        /// </summary>
        public void ItemClicked()
        {
            ClickAction?.Invoke();
        }
    }

}
