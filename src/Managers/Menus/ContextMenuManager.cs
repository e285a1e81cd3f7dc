/*
 * Builds one button per context menu entry in a fixed order. On each refresh it pushes visibility,
 * label and icon from ContextMenuItemHelper into those buttons. InitItems must run before
 * UpdateItems, because updates look buttons up by entry in Items and would fail on a missing key.
 */
using System.Collections.Generic;
using System.Linq;
using Tools;
using Managers.UiManager;
using UnityEngine;

namespace Managers.Menus
{
    public class ContextMenuManager : BaseMenuManager
    {

        /// <summary>
        /// Filled by InitItems with one button per entry, keyed by entry; cleared and refilled on
        /// each init.
        /// </summary>
        public Dictionary<ContextMenuItem, ContextMenuViewItem> Items { get; } = new Dictionary<ContextMenuItem, ContextMenuViewItem>();

        /// <summary>
        /// Sets the order in which buttons are created, and so their order in the layout. A new
        /// list is built on each access.
        /// </summary>
        private static List<ContextMenuItem> OrderedItems
            => new()
               {
                       ContextMenuItem.PAUSE_RESUME_GAME,
                       ContextMenuItem.START_NEW_GAME,
                       ContextMenuItem.SWITCH_TO_SPECTATOR,
                       ContextMenuItem.ADJOURN_GAME,
                       ContextMenuItem.CANCEL_GAME,
                       ContextMenuItem.ABANDON_GAME,
                       ContextMenuItem.MAKE_OPPONENT_ABANDON,
                       ContextMenuItem.CANCEL_PREVIOUS_ROUND,
                       ContextMenuItem.DELAYED_GAMES,
                       ContextMenuItem.OPTIONS,
                       ContextMenuItem.LEAVE_ROOM
               };

        public void InitItems(GameUiManager gameUiManager)
        {
            // Clearing both the layout children and the dictionary keeps them in step. Without
            // this, a second init would leave old buttons on screen and Add would throw on the
            // repeated keys.
            LayoutTool.ClearChildren(itemsLayout);
            Items.Clear();

            foreach (ContextMenuItem moreMenuItem in OrderedItems)
            {
                Items.Add(moreMenuItem,
                          InitButton(gameUiManager, moreMenuItem));
            }
        }

        private ContextMenuViewItem InitButton(GameUiManager gameUiManager, ContextMenuItem contextMenuItem)
        {
            ContextMenuViewItem contextMenuViewItem = InstantiateTool.InstantiatePrefab<ContextMenuViewItem>(menuViewItemPrefab, itemsLayout);
            contextMenuViewItem.Init(gameUiManager.GetMoreMenuButtonClickEvent(contextMenuItem));
            return contextMenuViewItem;
        }

        /// <summary>
        /// When the session can't be interacted with, items keep their previous state and widths
        /// aren't renormalized.
        /// </summary>
        public override void UpdateItems(GameUiManager gameUiManager)
        {
            if (!gameUiManager.CanInteractWithGameSession)
            {
                return;
            }

            foreach (ContextMenuItem contextMenuItem in OrderedItems)
            {
                UpdateItem(gameUiManager, contextMenuItem);
            }

            base.UpdateItems(gameUiManager);
        }

        private void UpdateItem(GameUiManager gameUiManager, ContextMenuItem contextMenuItem)
        {
            Items[contextMenuItem].UpdateItem(ContextMenuItemHelper.IsVisible(gameUiManager, contextMenuItem),
                                              ContextMenuItemHelper.GetText(gameUiManager, contextMenuItem),
                                              ContextMenuItemHelper.GetLeftIconImageSourceName(gameUiManager, contextMenuItem));
        }

        /// <summary>
        /// This is a lazy query, so it is re-evaluated each time it is enumerated, including by
        /// both loops of the width pass.
        /// </summary>
        protected override IEnumerable<MenuViewItem> GetVisibleViewItems()
        {
            return Items.Where(item => item.Value.IsVisible)
                        .Select(item => item.Value);
        }
    }

}
