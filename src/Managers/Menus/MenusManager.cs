/*
 * Hosts the context and options menus in one shared layout. Each open call hides the other menu,
 * shows the shared layout, refreshes the target menu and anchors it to its opener button, or to
 * the screen centre on mobile. On resize, item widths are renormalized at once and the open menu
 * is repositioned one frame later, after layouts have been rebuilt. Init must run first so each
 * menu has its buttons.
 */
using System.Collections;
using Managers.UiManager;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Tools;

namespace Managers.Menus
{

    public class MenusManager : MonoBehaviour
    {

        public GameObject menusLayout;
        public RectTransform menusLayoutRectTransform;
        public ContextMenuManager contextMenuManager;
        public OptionsMenuManager optionsMenuManager;
        public RectTransform contextMenuButtonRectTransform;
        public RectTransform optionsMenuButtonRectTransform;
        public MenusFilterClickCatcher clickCatcher;

        public bool IsSomeMenuDisplayed => IsContextMenuDisplayed || IsOptionsMenuDisplayed;

        public bool IsContextMenuDisplayed => contextMenuManager.IsDisplayed;

        public bool IsOptionsMenuDisplayed => optionsMenuManager.IsDisplayed;

        public void Init(GameUiManager gameUiManager)
        {
            clickCatcher.Init(gameUiManager);

            contextMenuManager.InitItems(gameUiManager);
            optionsMenuManager.InitItems(gameUiManager);
        }

        /// <summary>
        /// Hides the shared layout and both menus, so neither reports as displayed afterwards.
        /// </summary>
        public void Hide()
        {
            menusLayout.SetActive(false);

            contextMenuManager.Hide();
            optionsMenuManager.Hide();
        }

        /// <summary>
        /// Does nothing when the session can't be interacted with. Open runs before positioning, so
        /// the menu is active and its items are refreshed before it is placed.
        /// </summary>
        public void OpenMoreMenu(GameUiManager gameUiManager)
        {
            if (!gameUiManager.CanInteractWithGameSession)
            {
                return;
            }

            optionsMenuManager.Hide();

            menusLayout.SetActive(true);
            contextMenuManager.Open(gameUiManager);
            AdjustMenuLocation(contextMenuManager.menuLayoutRectTransform, contextMenuButtonRectTransform);
        }

        public void OpenOptionsMenu(GameUiManager gameUiManager)
        {
            if (!gameUiManager.CanInteractWithGameSession)
            {
                return;
            }

            contextMenuManager.Hide();

            menusLayout.SetActive(true);
            optionsMenuManager.Open(gameUiManager);
            AdjustMenuLocation(optionsMenuManager.menuLayoutRectTransform, optionsMenuButtonRectTransform);
        }

        /// <summary>
        /// Places the menu in the shared layout's local space through the render camera. If the
        /// screen point can't be converted, the menu keeps its previous position.
        /// </summary>
        private void AdjustMenuLocation(RectTransform menuRectTransform, RectTransform openerButtonRect)
        {
            Camera renderCamera = CanvasManagerLocator.Get().Camera;

            if (PlatformTool.IsMobile)
            {
                // Set menu pivot to center for mobile
                menuRectTransform.pivot = new Vector2(0.5f, 0.5f);

                // Takes the screen centre in pixels, for example (960, 540) on a 1920x1080 screen;
                // with the centred pivot, this centres the menu.
                Vector2 position = new(Screen.width / 2f, Screen.height / 2f);

                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(menusLayoutRectTransform,
                                                                            position,
                                                                            renderCamera,
                                                                            out Vector2 localPos))
                {
                    menuRectTransform.anchoredPosition = localPos;
                }
            }
            else
            {
                // Set menu pivot appropriately for desktop (bottom right)
                menuRectTransform.pivot = new Vector2(1f, 0f);

                Vector3[] worldCorners = new Vector3[4];
                openerButtonRect.GetWorldCorners(worldCorners);

                // Unity returns world corners in the order bottom-left, top-left, top-right,
                // bottom-right, so this is the button's top-left corner. With the bottom-right
                // pivot, the menu opens above and to the left of the button.
                Vector3 pos = worldCorners[1];

                Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(renderCamera, pos);

                if (RectTransformUtility.ScreenPointToLocalPointInRectangle(menusLayoutRectTransform,
                                                                            screenPoint,
                                                                            renderCamera,
                                                                            out Vector2 localPos))
                {
                    menuRectTransform.anchoredPosition = localPos;
                }
            }
        }

        public void UpdateContextMenu(GameUiManager gameUiManager)
        {
            contextMenuManager.UpdateItems(gameUiManager);
        }

        private bool IsAdjustMenuLocationPending { get; set; }
        private Coroutine AdjustCoroutine { get; set; }

        /// <summary>
        /// Ignored when no menu is shown. Repeated calls before the next frame start only one
        /// coroutine, which repositions the menu once.
        /// </summary>
        public void OnSizeChanged()
        {
            if (!IsSomeMenuDisplayed)
            {
                return;
            }

            IsAdjustMenuLocationPending = true;
            AdjustCoroutine ??= StartCoroutine(AdjustOpenedMenuLocationNextFrame());

            if (IsContextMenuDisplayed)
            {
                contextMenuManager.OnSizeChanged();
            }

            if (IsOptionsMenuDisplayed)
            {
                optionsMenuManager.OnSizeChanged();
            }
        }

        /// <summary>
        /// Waits a frame, then forces a canvas update and layout rebuild so rect sizes reflect the
        /// new screen before positioning. Clearing AdjustCoroutine at the end lets the next resize
        /// start a new coroutine.
        /// </summary>
        private IEnumerator AdjustOpenedMenuLocationNextFrame()
        {
            yield return null;

            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(menusLayoutRectTransform);

            if (IsAdjustMenuLocationPending)
            {
                IsAdjustMenuLocationPending = false;
                AdjustOpenedMenuLocation();
            }

            AdjustCoroutine = null;
        }

        /// <summary>
        /// Only repositions menus that are still displayed, so a menu closed while an adjustment
        /// was pending is left alone.
        /// </summary>
        public void AdjustOpenedMenuLocation()
        {
            if (IsContextMenuDisplayed)
            {
                AdjustMenuLocation(contextMenuManager.menuLayoutRectTransform, contextMenuButtonRectTransform);
            }

            if (IsOptionsMenuDisplayed)
            {
                AdjustMenuLocation(optionsMenuManager.menuLayoutRectTransform, optionsMenuButtonRectTransform);
            }
        }

    }

}
