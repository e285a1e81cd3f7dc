/*
 * Shared base for popup menus: Open activates the menu layout and refreshes its items, and Hide
 * deactivates it. After each refresh or size change, every visible item's text column is set to
 * the widest visible text so the entries line up. Subclasses supply the visible items and may
 * extend UpdateItems, calling the base to keep the width pass.
 */
using System.Collections.Generic;
using Managers.UiManager;
using UnityEngine;

namespace Managers.Menus
{

    public abstract class BaseMenuManager : MonoBehaviour
    {

        public GameObject menuLayout;
        public RectTransform menuLayoutRectTransform;
        public GameObject itemsLayout;
        public GameObject menuViewItemPrefab;

        public bool IsDisplayed => menuLayout.activeInHierarchy;

        public void Open(GameUiManager gameUiManager)
        {
            menuLayout.SetActive(true);
            UpdateItems(gameUiManager);
        }

        public void Hide()
        {
            menuLayout.SetActive(false);
        }

        public virtual void UpdateItems(GameUiManager gameUiManager)
        {
            NormalizeItemsWidth();
        }

        /// <summary>
        /// Finds the largest measured width, then applies it to every visible item. With no visible
        /// items both loops are empty and nothing changes.
        /// </summary>
        private void NormalizeItemsWidth()
        {
            float maxWidth = float.MinValue;

            IEnumerable<MenuViewItem> visibleViewItems = GetVisibleViewItems();
            foreach (MenuViewItem visibleViewItem in visibleViewItems)
            {
                maxWidth = Mathf.Max(maxWidth, visibleViewItem.TextWidth);
            }

            foreach (MenuViewItem viewItem in visibleViewItems)
            {
                viewItem.SetTextWidth(maxWidth);
            }
        }

        protected abstract IEnumerable<MenuViewItem> GetVisibleViewItems();

        public void OnSizeChanged()
        {
            NormalizeItemsWidth();
        }
    }

}
