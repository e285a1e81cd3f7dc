/*
 * Immutable description of one side-menu entry: icon name, label, click action, and whether
 * clicking closes the menu (true unless stated otherwise).
 */
using System;

namespace UiUtils
{
    public class RightPanelButtonInfo
    {
        public string IconName { get; }
        public string Text { get; }
        public Action ClickAction { get; }

        public bool CloseMenu { get; }

        public RightPanelButtonInfo(string iconName, string text, Action clickAction, bool closeMenu = true)
        {
            IconName = iconName;
            Text = text;
            ClickAction = clickAction;
            CloseMenu = closeMenu;
        }
    }
}
