/*
 * Runs a chat panel. It fills a scrolling list with one row per message from the session client,
 * sends typed text through that client, shows or hides the panel and an unread marker, and on
 * mobile reshapes the layout around the soft keyboard. Init must run first, because it stores the
 * UI manager that the session checks, client access and phone height all read; until then most
 * public actions return early. On phones, a keyboard lifts the panel while a placeholder holds its
 * slot in the parent layout; on tablets the message list shrinks instead. Scroll requests are
 * merged into one coroutine that runs a frame later.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AdvancedInputFieldPlugin;
using ClientServer;
using Managers.UiManager;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class TchatLayout: MonoBehaviour
    {
        public LayoutElement mainLayoutElement;
        public VerticalLayoutGroup verticalLayoutGroup;
        public LayoutElement insideTchatLayoutElement;
        public ScrollRect scrollRect;
        public Image backgroundImage;
        public GameObject messagesLayout;
        public GameObject tchatMessagePrefab;
        public Image sendButtonImage;
        public Button hideShowButton;
        public Image hideShowButtonImage;
        public AdvancedInputField inputField;
        public GameObject newMessageImageIndicator;

        /// <summary>
        /// Rows in the order they were added; replaced on ClearTchat and walked again to recolor
        /// sender names.
        /// </summary>
        private List<TchatMessageLayout> MessageLayouts { get; set; } = new List<TchatMessageLayout>();
        private GameUiManager GameUiManager { get; set; }
        /// <summary>
        /// Null until Init supplies a manager, so callers check CanUseSession before using it.
        /// </summary>
        private ClassicClient Client => GameUiManager == null ? null : GameUiManager.GameSessionClient;
        private bool CanUseSession => GameUiManager != null && GameUiManager.CanInteractWithGameSession;
        private RectTransform RectTransform { get; set; }
        private LayoutElement MobileTchatLayoutElement { get; set; }
        private GameObject MobileTchatLayoutPlaceholder { get; set; }
        /// <summary>
        /// Only meaningful while HasOriginalMobileAnchoredPosition is true; that flag also marks
        /// that the placeholder exists and the panel ignores layout.
        /// </summary>
        private Vector2 OriginalMobileAnchoredPosition { get; set; }
        private bool HasOriginalMobileAnchoredPosition { get; set; }
        /// <summary>
        /// Tablet layout values captured on the first keyboard event and put back by
        /// RestoreTabletKeyboardLayout; valid only while HasTabletKeyboardLayout is true.
        /// </summary>
        private float OriginalInsideTchatMinHeight { get; set; }
        private float OriginalInsideTchatPreferredHeight { get; set; }
        private float OriginalInsideTchatFlexibleHeight { get; set; }
        private float OriginalInsideTchatHeight { get; set; }
        private bool OriginalChildForceExpandHeight { get; set; }
        private TextAnchor OriginalChildAlignment { get; set; }
        private bool HasTabletKeyboardLayout { get; set; }
        /// <summary>
        /// Handle of the single pending scroll coroutine, or null when none is running.
        /// </summary>
        private Coroutine PendingScrollToBottom { get; set; }
        public bool UnreadTchatMessage { get; set; }
        public bool IsEntryFocused => inputField.Selected;

        /// <summary>
        /// The fixed margins and rows add up to 170. During a displayed game the hand tile width is
        /// added, so a 60 tile width gives 230; otherwise 120 is used, giving 290.
        /// </summary>
        private float MobileTchatHeight =>
            (GameUiManager != null && GameUiManager.IsDisplayedGameInProgress
                ? GameUiManager.GetHandTileWidth()
                : 120f)
            + 10f
            + 70f
            + 10f
            + 70f
            + 10f;

        private void OnEnable()
        {
            RequestScrollToBottom();

            if (!PlatformTool.IsMobile)
            {
                return;
            }

            // Static event, so it is unsubscribed in OnDisable to keep a disabled panel from
            // receiving keyboard changes.
            SoftKeyboardManager.KeyboardHeightChanged += KeyboardHeightChanged;
        }

        private void OnDisable()
        {
            // Clears the handle as well so the next request does not try to stop a coroutine that
            // no longer exists.
            if (PendingScrollToBottom != null)
            {
                StopCoroutine(PendingScrollToBottom);
                PendingScrollToBottom = null;
            }

            if (!PlatformTool.IsMobile)
            {
                return;
            }

            SoftKeyboardManager.KeyboardHeightChanged -= KeyboardHeightChanged;
            // Puts the panel back into its layout slot so it is not left lifted when enabled
            // again.
            RestoreMobileTchatPosition();
        }

        /// <summary>
        /// The order matters: UpdateUi needs GameUiManager for the phone height, and InitMessages
        /// needs the session to be usable.
        /// </summary>
        public void Init(GameUiManager gameUiManager, bool isTchatVisible)
        {
            GameUiManager = gameUiManager;
            InitInputField();

            if (PlatformTool.IsMobile)
            {
                InitMobileUi();
            }

            UpdateUi(isTchatVisible);
            InitMessages();
        }

        /// <summary>
        /// Caches RectTransform here; LateUpdate does nothing while it is null, which keeps it idle
        /// before Init and off mobile.
        /// </summary>
        private void InitMobileUi()
        {
            RectTransform = GetComponent<RectTransform>();

            if (PlatformTool.IsPhone)
            {
                InitPhoneTchatAnchors();
            }

            if (PlatformTool.IsTablet)
            {
                mainLayoutElement.flexibleHeight = 1.0f;
                verticalLayoutGroup.childForceExpandHeight = true;
                insideTchatLayoutElement.flexibleHeight = 1.0f;
                // Activated here, but UpdateUi runs right after Init calls this and sets the final
                // visibility.
                gameObject.SetActive(true);
            }

            sendButtonImage.sprite = Resources.Load<Sprite>("Images/Icons/mobile_send_tchat_message_icon");
            hideShowButton.gameObject.SetActive(false);
            MobileRoundedBackgroundStyle.ApplyMobileRoundedBackgroundStyle(
                backgroundImage,
                Colors.MobileTchatBackgroundColor,
                false,
                PlatformTool.IsTablet ? 3f : (float?)null
            );
        }

        /// <summary>
        /// Takes the inner chat out of the layout group and anchors it to the bottom edge,
        /// stretched across the width with a bottom pivot, so changing its height grows it upward.
        /// </summary>
        private void InitPhoneTchatAnchors()
        {
            insideTchatLayoutElement.ignoreLayout = true;

            RectTransform insideTchatRectTransform = (RectTransform)insideTchatLayoutElement.transform;
            insideTchatRectTransform.anchorMin = Vector2.zero;
            insideTchatRectTransform.anchorMax = Vector2.right;
            insideTchatRectTransform.pivot = new Vector2(0.5f, 0f);
            insideTchatRectTransform.anchoredPosition = Vector2.zero;
            insideTchatRectTransform.sizeDelta = new Vector2(0f, MobileTchatHeight);
        }

        /// <summary>
        /// Fixes the outer element at the computed height with no flexible share, then sizes the
        /// inner chat to match.
        /// </summary>
        private void UpdateMobileTchatHeight()
        {
            float height = MobileTchatHeight;
            mainLayoutElement.minHeight = height;
            mainLayoutElement.preferredHeight = height;
            mainLayoutElement.flexibleHeight = 0f;

            SetPhoneTchatHeight(height);
        }

        /// <summary>
        /// Both the layout values and the rect itself are set, because on phones the inner chat
        /// ignores layout and no group sizes it.
        /// </summary>
        private void SetPhoneTchatHeight(float height)
        {
            insideTchatLayoutElement.minHeight = height;
            insideTchatLayoutElement.preferredHeight = height;
            ((RectTransform)insideTchatLayoutElement.transform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        }

        /// <summary>
        /// Phone only, after Init, and not while the keyboard has lifted the panel. It converts the
        /// board's bottom centre into the panel's local space and lets the inner chat fill the gap
        /// down to the panel's bottom, minus a 10 margin, but never shorter than MobileTchatHeight.
        /// For example, a board bottom at local y 400 over a panel yMin of -100 gives 490, which
        /// beats 290. The checks for zero heights skip frames before layout has produced sizes.
        /// </summary>
        private void LateUpdate()
        {
            if (!PlatformTool.IsPhone || GameUiManager == null || RectTransform == null || HasOriginalMobileAnchoredPosition)
            {
                return;
            }

            BoardLayoutContainer boardLayoutContainer = GameUiManager.mobileBoardLayoutContainer;
            if (boardLayoutContainer == null || boardLayoutContainer.boardLayout == null)
            {
                return;
            }

            RectTransform boardRectTransform = boardLayoutContainer.boardLayout.boardRectTransform;
            if (boardRectTransform == null || boardRectTransform.rect.height <= 0f || RectTransform.rect.height <= 0f)
            {
                return;
            }

            Vector3 boardBottomWorldPosition = boardRectTransform.TransformPoint(new Vector3(boardRectTransform.rect.center.x, boardRectTransform.rect.yMin, 0f));
            Vector3 localBoardBottomPosition = RectTransform.InverseTransformPoint(boardBottomWorldPosition);
            float safeBottomHeight = localBoardBottomPosition.y - RectTransform.rect.yMin - 10f;
            float height = MobileTchatHeight;
            float availableHeight = Mathf.Max(height, safeBottomHeight);

            mainLayoutElement.minHeight = height;
            mainLayoutElement.preferredHeight = height;

            // Stops it from resizing and requesting a scroll on every frame once the height has
            // settled.
            if (Mathf.Approximately(insideTchatLayoutElement.preferredHeight, availableHeight))
            {
                return;
            }

            SetPhoneTchatHeight(availableHeight);
            RequestScrollToBottom();
        }

        /// <summary>
        /// A height of 0 means the keyboard closed. Otherwise the panel only moves when the session
        /// is usable and this input field has focus, so keyboards opened for other fields leave it
        /// alone.
        /// </summary>
        private void KeyboardHeightChanged(float keyboardHeight)
        {
            if (!isActiveAndEnabled)
            {
                return;
            }

            if (keyboardHeight == 0)
            {
                RestoreMobileTchatPosition();
            }
            else
            {
                if (!CanUseSession)
                {
                    return;
                }

                if (!inputField.Selected)
                {
                    return;
                }

                ApplyMobileKeyboardOffset(keyboardHeight);
            }
        }

        /// <summary>
        /// Tablets resize instead of moving. On the first phone call, the resting position is
        /// saved, a placeholder takes the panel's slot, the panel leaves layout, and the parent is
        /// rebuilt so its siblings stay put. Each call then offsets from that saved position, so
        /// offsets never pile up: an original (0, 20) with a 300 keyboard gives (0, 320).
        /// </summary>
        private void ApplyMobileKeyboardOffset(float keyboardHeight)
        {
            if (PlatformTool.IsTablet)
            {
                ApplyTabletKeyboardLayout(keyboardHeight);
                return;
            }

            if (!HasOriginalMobileAnchoredPosition)
            {
                RectTransform = GetComponent<RectTransform>();
                OriginalMobileAnchoredPosition = RectTransform.anchoredPosition;
                CreateMobileTchatLayoutPlaceholder();
                MobileTchatLayoutElement = GetComponent<LayoutElement>() ?? gameObject.AddComponent<LayoutElement>();
                MobileTchatLayoutElement.ignoreLayout = true;
                LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform.parent as RectTransform);
                HasOriginalMobileAnchoredPosition = true;
            }

            RectTransform.anchoredPosition = OriginalMobileAnchoredPosition + Vector2.up * keyboardHeight;

            if (keyboardHeight > 0 && isActiveAndEnabled)
            {
                RequestScrollToBottom();
            }
        }

        /// <summary>
        /// The first call captures the current layout so it can be restored. The list height is the
        /// original height minus the keyboard, but never less than the input field plus vertical
        /// padding and spacing. For example, 800 minus 500 gives 300; with a 750 keyboard, 50 is
        /// raised to a floor of 60 + 20 + 10 = 90. Flexible height and forced expansion are turned
        /// off and children are aligned to the top so the fixed height takes effect.
        /// </summary>
        private void ApplyTabletKeyboardLayout(float keyboardHeight)
        {
            if (!HasTabletKeyboardLayout)
            {
                RectTransform = GetComponent<RectTransform>();
                OriginalInsideTchatMinHeight = insideTchatLayoutElement.minHeight;
                OriginalInsideTchatPreferredHeight = insideTchatLayoutElement.preferredHeight;
                OriginalInsideTchatFlexibleHeight = insideTchatLayoutElement.flexibleHeight;
                OriginalInsideTchatHeight = ((RectTransform)insideTchatLayoutElement.transform).rect.height;
                OriginalChildForceExpandHeight = verticalLayoutGroup.childForceExpandHeight;
                OriginalChildAlignment = verticalLayoutGroup.childAlignment;
                HasTabletKeyboardLayout = true;
            }

            float messageListHeight = Mathf.Max(
                inputField.RectTransform.rect.height + verticalLayoutGroup.padding.vertical + verticalLayoutGroup.spacing,
                OriginalInsideTchatHeight - keyboardHeight
            );

            insideTchatLayoutElement.minHeight = messageListHeight;
            insideTchatLayoutElement.preferredHeight = messageListHeight;
            insideTchatLayoutElement.flexibleHeight = 0f;
            verticalLayoutGroup.childForceExpandHeight = false;
            verticalLayoutGroup.childAlignment = TextAnchor.UpperCenter;
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
            RequestScrollToBottom();
        }

        /// <summary>
        /// Copies the panel's current min, preferred and flexible sizes onto a new sibling at the
        /// panel's index, so the parent layout keeps reserving the same space once the panel is
        /// lifted.
        /// </summary>
        private void CreateMobileTchatLayoutPlaceholder()
        {
            MobileTchatLayoutPlaceholder = new GameObject("MobileTchatLayoutPlaceholder", typeof(RectTransform), typeof(LayoutElement));
            MobileTchatLayoutPlaceholder.transform.SetParent(transform.parent, false);
            MobileTchatLayoutPlaceholder.transform.SetSiblingIndex(transform.GetSiblingIndex());

            LayoutElement placeholderLayoutElement = MobileTchatLayoutPlaceholder.GetComponent<LayoutElement>();
            placeholderLayoutElement.minHeight = LayoutUtility.GetMinHeight(RectTransform);
            placeholderLayoutElement.preferredHeight = LayoutUtility.GetPreferredHeight(RectTransform);
            placeholderLayoutElement.flexibleHeight = LayoutUtility.GetFlexibleHeight(RectTransform);
            placeholderLayoutElement.flexibleWidth = LayoutUtility.GetFlexibleWidth(RectTransform);
        }

        /// <summary>
        /// Restores the tablet layout first, then undoes the phone lift if one was applied.
        /// </summary>
        private void RestoreMobileTchatPosition()
        {
            RestoreTabletKeyboardLayout();

            if (!HasOriginalMobileAnchoredPosition)
            {
                return;
            }

            // Destroy only takes effect at the end of the frame, so the placeholder is deactivated
            // first to drop it from the immediate rebuild below.
            MobileTchatLayoutPlaceholder.SetActive(false);
            Destroy(MobileTchatLayoutPlaceholder);
            MobileTchatLayoutElement.ignoreLayout = false;
            RectTransform.anchoredPosition = OriginalMobileAnchoredPosition;
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform.parent as RectTransform);
            HasOriginalMobileAnchoredPosition = false;
        }

        private void RestoreTabletKeyboardLayout()
        {
            if (!HasTabletKeyboardLayout)
            {
                return;
            }

            insideTchatLayoutElement.minHeight = OriginalInsideTchatMinHeight;
            insideTchatLayoutElement.preferredHeight = OriginalInsideTchatPreferredHeight;
            insideTchatLayoutElement.flexibleHeight = OriginalInsideTchatFlexibleHeight;
            verticalLayoutGroup.childForceExpandHeight = OriginalChildForceExpandHeight;
            verticalLayoutGroup.childAlignment = OriginalChildAlignment;
            LayoutRebuilder.ForceRebuildLayoutImmediate(RectTransform);
            HasTabletKeyboardLayout = false;
        }

        /// <summary>
        /// Emoji fallback is set on every child text, inactive ones included. On mobile the
        /// keyboard stays open after Done, and the send button gets a refocus component (added only
        /// once) and Explicit navigation; the navigation struct is a value type, so it is copied,
        /// changed and assigned back.
        /// </summary>
        private void InitInputField()
        {
            InputFieldHelper.SetFont(inputField, TextTool.DefaultPlainTextFontType);
            inputField.EmojisAllowed = true;

            foreach(TMP_Text text in inputField.GetComponentsInChildren<TMP_Text>(true))
            {
                EmojiTextHelper.EnableEmojiFallback(text);
            }

            if (!PlatformTool.IsMobile)
            {
                return;
            }

            inputField.KeepKeyboardOpenOnDone = true;

            Button sendButton = sendButtonImage.GetComponentInParent<Button>(true);
            if (sendButton.GetComponent<InputFieldRefocusable>() == null)
            {
                sendButton.gameObject.AddComponent<InputFieldRefocusable>();
            }

            Navigation navigation = sendButton.navigation;
            navigation.mode = Navigation.Mode.Explicit;
            sendButton.navigation = navigation;
        }

        /// <summary>
        /// Rebuilds the list from the client's full message history, clearing old rows first so
        /// nothing is duplicated.
        /// </summary>
        private void InitMessages()
        {
            if (!CanUseSession)
            {
                return;
            }

            ClearTchat();

            foreach(TchatMessage message in Client.TchatMessages)
            {
                AddTchatMessage(message);
            }

            RequestScrollToBottom();
        }

        public void ClearTchat()
        {
            MessageLayouts = new List<TchatMessageLayout>();
            LayoutTool.ClearChildren(messagesLayout);
        }

        /// <summary>
        /// A message counts as the player's own when the sender id matches the client's player id;
        /// the name color comes from the client for that sender.
        /// </summary>
        private void AddTchatMessage(TchatMessage message)
        {
            string senderName = message.Sender.TruncatedName;

            TchatMessageLayout messageLayout = InstantiateTool.InstantiatePrefab<TchatMessageLayout>(tchatMessagePrefab, messagesLayout);
            messageLayout.Init(senderName, message, Client.PlayerId.Equals(message.Sender.Id), Client.GetPlayerColor(message.Sender.Id));
            MessageLayouts.Add(messageLayout);
        }

        public void UpdateMessagesSenderColor()
        {
            if (!CanUseSession)
            {
                return;
            }

            foreach(TchatMessageLayout messageLayout in MessageLayouts)
            {
                messageLayout.UpdateSenderColor(Client.GetPlayerColor(messageLayout.SenderId));
            }
        }

        private void UpdateHideShowButtonImage(bool isTchatVisible)
        {
            hideShowButtonImage.sprite = Resources.Load<Sprite>(UiTool.GetIconFilepath(isTchatVisible ? "hide_icon" : "show_icon"));
        }

        public void OpenHideTchat(bool isTchatVisible)
        {
            UpdateUi(isTchatVisible);
        }

        /// <summary>
        /// The old state is read from whether the scroll view is active in the hierarchy, which
        /// also covers the mobile case where the whole object is toggled. The list scrolls to the
        /// bottom only when it goes from hidden to shown.
        /// </summary>
        public void UpdateUi(bool isTchatVisible)
        {
            bool wasTchatVisible = scrollRect.gameObject.activeInHierarchy;
            UpdateTchatVisibility(isTchatVisible);
            UpdateHideShowButtonImage(isTchatVisible);
            UpdateUnreadMessageIndicator();

            if (isTchatVisible && !wasTchatVisible)
            {
                RequestScrollToBottom();
            }
        }

        private void UpdateTchatVisibility(bool isTchatVisible)
        {
            if (PlatformTool.IsMobile)
            {
                if (PlatformTool.IsPhone)
                {
                    // The height is recomputed on each toggle because the hand tile width can
                    // change once a game is displayed.
                    UpdateMobileTchatHeight();
                }

                // Mobile: hide whole container
                gameObject.SetActive(isTchatVisible);
            }
            else
            {
                // Desktop: show/hide scrollRect
                scrollRect.gameObject.SetActive(isTchatVisible);
            }
        }

        public void ShowHideButtonClicked()
        {
            if (!CanUseSession)
            {
                return;
            }

            GameUiManager.TchatButtonClicked();
        }

        public void SendMessageButtonClicked()
        {
            TrySendMessage();
        }

        /// <summary>
        /// Empty text sends nothing and only refocuses. When the client is against a non-licensed
        /// player, a modal is shown, the text is kept, and focus is not restored. On mobile the
        /// entry is refocused only if it lost selection, since the keyboard is kept open after
        /// Done.
        /// </summary>
        public void TrySendMessage()
        {
            if (!CanUseSession)
            {
                return;
            }

            string message = inputField.Text;
            bool shouldFocusEntry = true;

            if(!string.IsNullOrEmpty(message))
            {
                if (Client.IsAgainstNotLicencie)
                {
                    Modal.ModalsManager.StaticDisplayAskModal("Vous ne pouvez pas tchater avec un(e) non-licencié(e).", true, false, false);
                    shouldFocusEntry = false;
                }
                else
                {
                    Client.TryBroadcastTchatMessage(message);
                    ClearTchatMessageToSend();
                }
            }

            if (shouldFocusEntry && (!PlatformTool.IsMobile || !inputField.Selected))
            {
                StartCoroutine(FocusEntryNextFrame());
            }
        }

        /// <summary>
        /// Adds each message, then makes a single scroll request for the whole batch.
        /// </summary>
        public void TchatMessageReceived(params TchatMessage[] messages)
        {
            if (!CanUseSession)
            {
                return;
            }

            foreach(TchatMessage message in messages)
            {
                AddTchatMessage(message);
            }

            RequestScrollToBottom();
        }

        /// <summary>
        /// Coroutines cannot start on an inactive object, so inactive panels skip the request;
        /// scrolling is requested again when the panel becomes visible. Restarting the coroutine
        /// folds several requests in one frame into one scroll.
        /// </summary>
        private void RequestScrollToBottom()
        {
            if (!isActiveAndEnabled || scrollRect == null || !scrollRect.isActiveAndEnabled)
            {
                return;
            }

            if (PendingScrollToBottom != null)
            {
                StopCoroutine(PendingScrollToBottom);
            }

            PendingScrollToBottom = StartCoroutine(ScrollToBottomNextFrame());
        }

        /// <summary>
        /// Waits a frame for new rows to exist, then forces canvas updates and a content rebuild so
        /// the content size is current, and stops inertia before jumping to the bottom.
        /// </summary>
        private IEnumerator ScrollToBottomNextFrame()
        {
            yield return null;

            if (CanUseSession && scrollRect.isActiveAndEnabled)
            {
                Canvas.ForceUpdateCanvases();
                LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
                Canvas.ForceUpdateCanvases();
                scrollRect.StopMovement();
                LayoutTool.ScrollToBottom(scrollRect);
            }

            PendingScrollToBottom = null;
        }

        private void FocusEntry()
        {
            inputField.Select();
        }

        public void ClearTchatMessageToSend()
        {
            inputField.Text = "";
        }

        /// <summary>
        /// Selection is delayed one frame, and skipped if the session has since become unusable.
        /// </summary>
        private IEnumerator FocusEntryNextFrame()
        {
            yield return null;

            if (CanUseSession)
            {
                FocusEntry();
            }
        }

        private void UpdateUnreadMessageIndicator()
        {
            newMessageImageIndicator.SetActive(UnreadTchatMessage);
        }

        public void SetUnreadMessage(bool unreadTchatMessage)
        {
            UnreadTchatMessage = unreadTchatMessage;
            UpdateUnreadMessageIndicator();
        }

        /// <summary>
        /// Only the keyboard's Done action sends; every other end-edit reason is ignored.
        /// </summary>
        public void EndEdit(string arg0, EndEditReason endEditReason)
        {
            if(endEditReason == EndEditReason.KEYBOARD_DONE)
            {
                TrySendMessage();
            }
        }
    }
}
