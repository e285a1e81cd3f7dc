using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;
using JetBrains.Annotations;
using AdvancedInputFieldPlugin;
using Board;
using ClientServer;
using Game;
using Game.Tile;
using Tools;
using UiUtils;
using Utils;

namespace Managers.UiManager
{
    public partial class GameUiManager : CommonUiManager
    {
        private enum MobilePlaySkipButtonState
        {
            Play = 0,
            Skip = 1,
            Restart = 2
        }

        private List<Square> HandTouchPreviewSquares { get; } = new List<Square>();
        private IList<HandTileSelectionHandler> ActiveHandTileSelectionHandlers { get; } = new List<HandTileSelectionHandler>();
        private int LastSavedTimeSec { get; set; } = -1;

        public void InitTabletLayout()
        {
            LayoutTool.SetNewParent(mobileWordAndDictLayout.gameObject, tabletMainLeftLayout);
            LayoutTool.SetNewParent(TchatLayout.gameObject, tabletMainLeftLayout);
            LayoutTool.SetNewParent(TopWordsListManager.gameObject, tabletTopWordsLayout);
            // The word and dictionary block is moved to the top of the left column, above the chat
            // that was reparented after it.
            mobileWordAndDictLayout.transform.SetAsFirstSibling();
            
            // The round buttons stay last in their parent after the reparenting above.
            tabletRoundButtonsLayout.transform.SetAsLastSibling();

            LayoutTool.SetNewParent(mobileMainBoardLayoutElement.gameObject, tabletMainCenterLayout);
            LayoutTool.SetNewParent(RoomMasterMenuLayout.gameObject, tabletMainCenterLayout);
            LayoutTool.SetNewParent(mobileHandLettersLayoutParent.gameObject, tabletMainCenterLayout);
            LayoutTool.SetNewParent(mobileActionButtonsLayout.gameObject, tabletMainCenterLayout);
            LayoutTool.SetNewParent(mobileRoundReplayButtonsLayout.gameObject, tabletMainRightLayout);
            LayoutTool.SetNewParent(mobileRoundInGameButtonsLayout.gameObject, tabletMainRightLayout);
            
            // The tablet columns provide their own margins, so the mobile side padding is removed
            // while the vertical padding is kept. The word and dictionary row loses all its
            // padding.
            mobileWordAndDictHorizontalLayout.padding = new RectOffset(0, 0, 0, 0);
            roomMasterMenuHorizontalLayout.padding = new RectOffset(0, 0,roomMasterMenuHorizontalLayout.padding.top, roomMasterMenuHorizontalLayout.padding.bottom);
            mobileHandLettersHorizontalLayoutParent.padding = new RectOffset(0, 0,mobileHandLettersHorizontalLayoutParent.padding.top, mobileHandLettersHorizontalLayoutParent.padding.bottom);
            mobileRoundButtonsHorizontalLayout.padding = new RectOffset(0, 0,mobileRoundButtonsHorizontalLayout.padding.top, mobileRoundButtonsHorizontalLayout.padding.bottom);
            mobileActionButtonsHorizontalLayout.padding = new RectOffset(0, 0,mobileActionButtonsHorizontalLayout.padding.top, mobileActionButtonsHorizontalLayout.padding.bottom);
            
            // Widths are set after reparenting so that the child count and padding used in the
            // calculation are the final ones.
            UpdateTabletLeftLayoutWidth();
            InitTabletRightLayoutButtons();
        }

        /// <summary>
        /// With zero flexible width the buttons keep their fixed size and do not stretch across the
        /// narrow right column.
        /// </summary>
        private void InitTabletRightLayoutButtons()
        {
            mobileSortLettersButtonLayoutLayoutElement.flexibleWidth = 0;
            mobileShuffleLettersButtonLayoutLayoutElement.flexibleWidth = 0;
            mobileTakeBackLastLetterButtonLayoutLayoutElement.flexibleWidth = 0;
            mobileFastBackwardReplayButtonLayoutLayoutElement.flexibleWidth = 0;
            mobileBackwardReplayButtonLayoutLayoutElement.flexibleWidth = 0;
            mobileForwardReplayButtonLayoutLayoutElement.flexibleWidth = 0;
            mobileFastForwardReplayButtonLayoutLayoutElement.flexibleWidth = 0;
            mobileTopWordsButtonLayoutLayoutElement.flexibleWidth = 0;
        }

        private void UpdateTabletLeftLayoutWidth()
        {
            // Only tablets use this layout, and an inactive layout can report a rect that does not
            // match the screen, so the width is left alone then.
            if (!PlatformTool.IsTablet || !tabletMainLayout.activeInHierarchy) return;
            RectTransform tabletMainLayoutRectTransform = tabletMainLayout.GetComponent<RectTransform>();
            HorizontalLayoutGroup tabletMainLayoutHorizontalLayout = tabletMainLayout.GetComponent<HorizontalLayoutGroup>();
            
            // Every child except one is separated by spacing, so n children leave n - 1 gaps.
            int childCount = tabletMainLayout.transform.childCount - 1;
            
            // The 70 taken off here is the fixed width of the right column set below. For example,
            // a 2000-wide layout with 40 horizontal padding, 20 spacing and 3 children passes 2000
            // - 40 - 40 - 70 = 1850.
            float tabletLeftLayoutWidth = LayoutTool.GetTabletLeftLayoutWidth(tabletMainLayoutRectTransform.rect.width - tabletMainLayoutHorizontalLayout.padding.horizontal - tabletMainLayoutHorizontalLayout.spacing * childCount - 70);
            tabletMainLeftLayoutElement.minWidth = tabletLeftLayoutWidth;
            tabletMainLeftLayoutElement.preferredWidth = tabletLeftLayoutWidth;
            
            tabletMainRightLayoutElement.minWidth = 70;
            tabletMainRightLayoutElement.preferredWidth = 70;
        }
        
        /// <summary>
        /// The chat and the best-words list share the left side, so an expanded chat hides the
        /// whole best-words container. The list itself is shown only during a replay.
        /// </summary>
        private void UpdateTabletTopWordsContainerVisibility()
        {
            if (!PlatformTool.IsTablet) return;
            bool isTchatExpanded = IsTchatExpanded;
            tabletTopWordsLayout.SetActive(!isTchatExpanded);
            TopWordsListManager.gameObject.SetActive(!isTchatExpanded && IsInReplay);
            UpdateTopWordsButtonColor();
        }
        
        private void UpdateTabletTchatButtonColor()
        {
            UiTool.ApplyButtonColors(tabletTchatButton.GetComponent<Button>(), IsTchatExpanded ? Colors.MobileTchatBackgroundColor : Color.white, null);
        }
        
        /// <summary>
        /// Searching only happens when the list can be seen. In every other case it is cleared.
        /// </summary>
        private void UpdateReplayTopWordsList()
        {
            if (PlatformTool.IsTablet && IsInReplay && !IsTchatExpanded)
            {
                StartSearchTopWords();
            }
            else
            {
                ClearAndTryUpdateTopWordsList();
            }
        }

        // Hand letters method
        
        private int GetFirstHandLetterIndex(char usedLetter)
        {
            // This throws if the letter is not in the hand, so callers must pass a letter that is
            // present.
            return HandLetters.IndicesOf(usedLetter)[0];
        }
        
        protected enum StartNewGameActionType
        {
            StartDirectly,
            ShowStartDialog
        }
    }
}
