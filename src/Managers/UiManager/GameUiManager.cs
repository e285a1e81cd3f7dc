/*
 * Runs the classic game screen. Start ties the screen to the client that is current at that
 * moment. CanInteractWithGameSession then gates nearly every entry point, and Update calls
 * EndGameSession once that client is replaced or the session ends. EndGameSession cancels
 * gestures, dialogs, timers and pending insertions, and only runs once. Deferred actions such as
 * dialog callbacks are wrapped by GuardGameAction, which runs them at most once and only while the
 * round, room and version seen when they were created still hold. Letters typed on the keyboard or
 * tapped in the hand go through validation helpers into AddLetter, which forwards to
 * TrainingManager.AddLetter and refreshes the changed squares. Mobile and desktop widgets are
 * chosen at runtime through PlatformTool.IsMobile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Board;
using UiUtils;
using Tools;
using Game;
using ClientServer;
using Game.Tile;
using Newtonsoft.Json;
using Shaders;
using UnityEngine.EventSystems;
using Managers.Menus;
using Modal;
using Input = UnityEngine.Input;

namespace Managers.UiManager
{

    public partial class GameUiManager : CommonUiManager
    {
        /// <summary>
        /// Dialog ids for the modals this screen opens. DismissGameActionDialogs looks up a subset
        /// of them with FindDialogById to close them when the session ends.
        /// </summary>
        private const string AskSkipRoundModalId = "ask_skip_round";
        private const string AbandonGameModalId = "abandon_game";
        private const string ForceAbandonGameModalId = "force_abandon_game";
        private const string ContestGameModalId = "contest_game";
        private const string AskCancelGameModalId = "ask_cancel_game";
        private const string AskCancelGameConfirmationModalId = "ask_cancel_game_confirmation";
        private const string AskCancelGameSpecModalId = "ask_cancel_game_spec";
        private const string AdjournedGameWillContinueInfoModalId = "adjourned_game_will_continue_info";
        private const string AskAdjournGameModalId = "ask_adjourn_game";
        private const string AskAdjournGameConfirmationModalId = "ask_adjourn_game_confirmation";
        private const string AskAdjournGameSpecModalId = "ask_adjourn_game_spec";
        private const string AdjournOrEndGameModalId = "adjourn_or_end_game";
        private const string AdjournOrEndGameSpecModalId = "adjourn_or_end_game_spec";
        private const string AskNewGameModalId = "ask_new_game";
        private const string SkipOrValidateModalId = "ask_validate_word";
        private const string AskNewGameConfirmationModalId = "ask_new_game_confirmation";
        private const string WaitForOnlinePlayersModalId = "wait_for_online_players";
        /// <summary>
        /// Static alias that always reads CurrentClient. GameSessionClient is a snapshot, so the
        /// two differ once the current client is replaced.
        /// </summary>
        private static ClassicClient Client => CurrentClient;
        /// <summary>
        /// Set once in Start from CurrentClient. Comparing it by reference with CurrentClient is
        /// how the screen detects that it no longer owns the active client.
        /// </summary>
        internal ClassicClient GameSessionClient { get; private set; }
        /// <summary>
        /// Set by EndGameSession as its re-entry guard. While true, CanInteractWithGameSession is
        /// false, so input handlers and Update return early.
        /// </summary>
        private bool IsGameSessionEnding { get; set; }
        /// <summary>
        /// Stops ClosePage from running its teardown and the base close more than once, for example
        /// when Start and Update both call it.
        /// </summary>
        private bool IsReturningToMenu { get; set; }

        /// <summary>
        /// Most serialized references come in desktop and mobile pairs. Private properties further
        /// down, such as BoardLayers and HandLettersLayout, pick one of each pair with
        /// PlatformTool.IsMobile, so both must be assigned in the scene.
        /// </summary>
        public UnityEngine.GameObject mobileRoundButtonsLayout;
        public UnityEngine.GameObject mobileActionButtonsLayout;
        public HorizontalLayoutGroup mobileRoundButtonsHorizontalLayout;
        public HorizontalLayoutGroup mobileActionButtonsHorizontalLayout;
        public BoardLayers boardLayers;
        public BoardLayers mobileBoardLayers;
        public DragLayout dragLayout;
        public SeparatorManager separatorManager;
        public VerticalLayoutGroup mainLeftLayout;
        public HandLettersLayout handLettersLayout;
        public HandLettersLayout mobileHandLettersLayout;
        public UnityEngine.GameObject mobileHandLettersLayoutParent;
        public HorizontalLayoutGroup mobileHandLettersHorizontalLayoutParent;
        public MobileWordAndDictLayout mobileWordAndDictLayout;
        public HorizontalLayoutGroup mobileWordAndDictHorizontalLayout;
        public BoardLayoutContainer boardLayoutContainer;
        public BoardLayoutContainer mobileBoardLayoutContainer;
        public Button gameEndedButton;
        public Button mobileGameEndedButton;
        public TMP_Text gameEndedButtonText;
        public TMP_Text mobileGameEndedButtonText;
        public UnityEngine.GameObject displayBagLettersButtonLayout;
        public ClassicPlayersLayout classicPlayersLayout;
        public ClassicPlayersLayout mobileClassicPlayersLayout;
        public LastRoundWordLayout lastRoundWordLayout;
        public LastEnteredWordLayout lastEnteredWordLayout;
        public UnityEngine.GameObject roomMasterMenuLayout;
        public HorizontalLayoutGroup roomMasterMenuHorizontalLayout;
        public UnityEngine.GameObject mobileRoomMasterMenuLayout;
        public CanvasGroup mobileRoomMasterMenuCanvasGroup;
        public UnityEngine.GameObject invitePlayersButtonLayout;
        public UnityEngine.GameObject mobileInvitePlayersButtonLayout;
        public Button mobileInvitePlayersButton;
        public Button mobileRoomSettingsButton;
        public TchatLayout tchatLayout;
        public TchatLayout mobileTchatLayout;
        public ActionButton switchLettersButton;
        public ActionButton playButton;
        public ActionButton contestButton;
        public ActionButton skipButton;
        public ActionButton mobileSwitchLettersButton;
        public ActionButton mobilePlaySkipButton;
        public ActionButton mobileContestButton;
        public ActionButton goBackToMenuMobileButton;
        public Button checkWordButton;
        public Button mobileCheckWordButton;
        public CanvasGroup latencyCanvasGroup;
        public TMP_Text latencyText;
        /// <summary>
        /// Confirmation dialog id, also closed by DismissGameActionDialogs.
        /// </summary>
        private const string CancelPreviousRoundModalId = "cancel_previous_round_confirmation";
        public Button sortLettersButton;
        public Button shuffleLettersButton;
        public Button mobileSortLettersButton;
        public Button mobileShuffleLettersButton;
        public Button mobileTakeBackLastLetterButton;
        public LayoutElement mobileSortLettersButtonLayoutLayoutElement;
        public LayoutElement mobileShuffleLettersButtonLayoutLayoutElement;
        public LayoutElement mobileTakeBackLastLetterButtonLayoutLayoutElement;
        public LayoutElement sortLettersButtonLayoutElement;
        public LayoutElement shuffleLettersButtonLayoutElement;
        public UnityEngine.GameObject handReliquateLayout;
        public TMP_Text handLine1ReliquateText;
        public TMP_Text handLine2ReliquateText;
        public TMP_Text handLine3ReliquateText;
        public UnityEngine.GameObject replayLayout;
        public Button fastBackwardReplayButton;
        public Button backwardReplayButton;
        public Button forwardReplayButton;
        public Button fastForwardReplayButton;
        public Button mobileFastBackwardReplayButton;
        public Button mobileBackwardReplayButton;
        public Button mobileForwardReplayButton;
        public Button mobileFastForwardReplayButton;
        public LayoutElement mobileFastBackwardReplayButtonLayoutLayoutElement;
        public LayoutElement mobileBackwardReplayButtonLayoutLayoutElement;
        public LayoutElement mobileForwardReplayButtonLayoutLayoutElement;
        public LayoutElement mobileFastForwardReplayButtonLayoutLayoutElement;
        public LayoutElement mobileMainBoardLayoutElement;
        public LayoutElement mobileBoardContainerLayoutElement;
        public Button mobileTopWordsButton;
        public LayoutElement mobileTopWordsButtonLayoutLayoutElement;
        public LayoutElement mobileTopWordsLayoutElement;
        public HistoryListManager historyListManager;
        public SpecPlayersManager specPlayersManager;
        public UnityEngine.GameObject specSwitchButtonsLayout;
        public Button specPlayersSwitchButton;
        public Button specHistorySwitchButton;
        public Button specTopWordsSwitchButton;
        public UnityEngine.GameObject specLayout;
        public UnityEngine.GameObject specPlayersLayout;
        public UnityEngine.GameObject specHistoryLayout;
        public UnityEngine.GameObject specTopWordsLayout;
        public RoundedOutlineEffect specContentLayoutOutline;
        public TopWordsListManager topWordsListManager;
        public TopWordsListManager mobileTopWordsListManager;
        private const string MalformedWordToastId = "malformed_word_toast";
        private const string MalformedWordToastMessage = "Le mot entré est malformé";
        public MenusManager menusManager;
        public UnityEngine.GameObject mobileRoundInGameButtonsLayout;
        public UnityEngine.GameObject mobileRoundReplayButtonsLayout;
        public UnityEngine.GameObject mobileRoundButtonsFiller;
        public UnityEngine.GameObject mobileRoundButtonsSeparator;
        public MobileTchatButton mobileTchatButton;
        public LayoutElement mobileTchatButtonLayoutElement;
        public UnityEngine.GameObject mobileRoundSpecsButtonLayout;
        public Button mobileSpecsButton;
        public TMP_Text mobileSpecsButtonText;
        public UnityEngine.GameObject mobileRoundBagButtonLayout;
        public TMP_Text mobileReliquateButtonText;
        public UnityEngine.GameObject reliquatePopupLayout;
        public ReliquatePopup reliquatePopup;
        public UnityEngine.GameObject specsPopupLayout;
        public SpecsPopup specsPopup;
        /// <summary>
        /// Tablet layout references, kept apart from the desktop and mobile pairs.
        /// </summary>
        public UnityEngine.GameObject tabletMainLayout;
        public UnityEngine.GameObject tabletMainLeftLayout;
        public LayoutElement tabletMainLeftLayoutElement;
        public UnityEngine.GameObject tabletMainCenterLayout;
        public UnityEngine.GameObject tabletMainRightLayout;
        public LayoutElement tabletMainRightLayoutElement;
        public UnityEngine.GameObject tabletTopWordsLayout;
        public UnityEngine.GameObject tabletRoundButtonsLayout;
        public MobileTchatButton tabletTchatButton;
        public Button tabletSpecsButton;
        public TMP_Text tabletSpecsButtonText;
        public UnityEngine.GameObject tabletRoundBagButtonLayout;
        public TMP_Text tabletReliquateButtonText;
        /// <summary>
        /// True only while the session is not ending, a session client exists, and that same
        /// instance is still CurrentClient. If another client becomes current, this turns false
        /// even though GameSessionClient is non-null.
        /// </summary>
        public bool CanInteractWithGameSession => !IsGameSessionEnding
                                                  && GameSessionClient != null
                                                  && ReferenceEquals(GameSessionClient, CurrentClient);

        /// <summary>
        /// Idempotent teardown of everything that could still act on the board or the session:
        /// searches, dialogs, drag and touch gestures, the joker chooser, timers, the online
        /// countdown and Android gesture exclusion.
        /// </summary>
        private void EndGameSession()
        {
            if (IsGameSessionEnding)
            {
                return;
            }

            IsGameSessionEnding = true;
            // Bumping the version makes any InsertHandLettersFromTouch chain or joker coroutine
            // still in flight stop at its next version check.
            ++HandTouchInsertionVersion;
            // SearchCts may be null when no search was started, hence the null-conditional cancel.
            SearchCts?.Cancel();
            DismissGameActionDialogs();
            ActiveBoardTileSelectionHandler?.CancelCurrentGesture();
            ActiveBoardTileSelectionHandler = null;

            // Enumerates a ToList snapshot, so the handler collection can change while gestures
            // are cancelled. It is cleared afterwards.
            foreach (var handTileSelectionHandler in ActiveHandTileSelectionHandlers.ToList())
            {
                handTileSelectionHandler.CancelCurrentGesture();
            }

            ActiveHandTileSelectionHandlers.Clear();
            // Clearing the touch preview squares and discarding the drag leaves no half-finished
            // tile move visible after teardown.
            HandTouchPreviewSquares.Clear();
            dragLayout.DiscardDrag();
            HideBoardDirectionPreview();

            // The joker chooser is checked separately because it is not found by id in
            // DismissGameActionDialogs.
            if (ModalsManager.IsChooseJokerLetterModalDisplayed)
            {
                ModalsManager.ChooseJokerLetterModal.Dismiss();
            }

            StopContestTimer();
            ResetTimer();
            ResetPlayerTime();
            CancelOnlineGameCountdown();
            // Removes the Android system-gesture exclusion areas that
            // UpdateAndroidSystemGestureExclusion maintains each frame.
            Platforms.AndroidSystemGestureExclusion.Clear();
        }

        /// <summary>
        /// Ends the session before the base close, so timers and gestures are stopped before the
        /// page goes away. The flag makes later calls no-ops.
        /// </summary>
        protected override void ClosePage()
        {
            if (IsReturningToMenu)
            {
                return;
            }

            IsReturningToMenu = true;
            EndGameSession();
            base.ClosePage();
        }

        /// <summary>
        /// Counter bumped each time a guarded action actually runs. Validators captured with
        /// requireSameRound compare against it to detect that another action has already run.
        /// </summary>
        private int GameActionVersion { get; set; }

        /// <summary>
        /// A round action may be submitted only while the screen owns the session, the training
        /// manager is searching for a word, the game is neither paused nor in replay, the game is
        /// in progress and not ended, and it is this player's turn.
        /// </summary>
        private bool CanSubmitRoundAction =>
            CanInteractWithGameSession && TrainingManager != null
                                       && TrainingManager.State == State.SEARCHING_FOR_WORD && !IsGameInPause && !IsInReplay
                                       && GameSessionClient.IsGameInProgressAndNotEnded && GameSessionClient.IsMyTurnToPlay;

        /// <summary>
        /// Snapshots the client, training manager, room id, played round number, training state and
        /// action version. It returns a predicate that re-checks them later. Both GameSessionClient
        /// and TrainingManager are dereferenced immediately, so they must be non-null when this is
        /// called.
        /// </summary>
        private Func<bool> CaptureGameActionValidity(bool requireSameRound = true)
        {
            var client = GameSessionClient;
            var trainingManager = TrainingManager;
            var roomId = client.GameRoomId;
            var roundNum = client.CurrentPlayedRoundNum;
            var state = trainingManager.State;
            var version = GameActionVersion;

            // With requireSameRound false, only the session ownership, the client and manager
            // identity and the room id must still match. The round, state and version are then
            // ignored.
            return () => CanInteractWithGameSession
                         && ReferenceEquals(client, GameSessionClient)
                         && ReferenceEquals(trainingManager, TrainingManager) && client.GameRoomId == roomId
                         && (!requireSameRound || version == GameActionVersion && client.CurrentPlayedRoundNum == roundNum
                                               && TrainingManager.State == state);
        }

        /// <summary>
        /// Wraps a deferred action so it runs at most once, and only if both the captured validity
        /// and canExecute hold at call time. Example: two dialogs are captured while
        /// GameActionVersion is 3. Confirming the first runs it and moves the version to 4, so a
        /// later confirmation of the second sees 3 != 4 and does nothing.
        /// </summary>
        private Action GuardGameAction(Action action, Func<bool> canExecute, bool requireSameRound = true)
        {
            var isCurrentAction = CaptureGameActionValidity(requireSameRound);
            var consumed = false;

            return () =>
            {
                if (consumed)
                {
                    return;
                }

                // Marked consumed before the checks, so a call rejected as stale still uses up the
                // wrapper and cannot fire later.
                consumed = true;
                if (!isCurrentAction() || !canExecute())
                {
                    return;
                }

                // The version is bumped before the action runs, so any other guarded action
                // captured earlier in the same round is already invalid, even if the action
                // re-enters code that invokes one.
                ++GameActionVersion;
                action();
            };
        }

        /// <summary>
        /// Closes, by id, every confirmation dialog that could trigger a game action, plus the
        /// switch-letters modal. Dialogs that are not open make FindDialogById return null and are
        /// skipped.
        /// </summary>
        private void DismissGameActionDialogs()
        {
            ModalsManager.FindDialogById(AskSkipRoundModalId)?.Dismiss();
            ModalsManager.FindDialogById(AskNewGameConfirmationModalId)?.Dismiss();
            ModalsManager.FindDialogById(AskCancelGameConfirmationModalId)?.Dismiss();
            ModalsManager.FindDialogById(AskAdjournGameConfirmationModalId)?.Dismiss();
            ModalsManager.FindDialogById(AskCancelGameModalId)?.Dismiss();
            ModalsManager.FindDialogById(AskAdjournGameModalId)?.Dismiss();
            ModalsManager.FindDialogById(AskCancelGameSpecModalId)?.Dismiss();
            ModalsManager.FindDialogById(AskAdjournGameSpecModalId)?.Dismiss();
            ModalsManager.FindDialogById(AdjournOrEndGameModalId)?.Dismiss();
            ModalsManager.FindDialogById(AdjournOrEndGameSpecModalId)?.Dismiss();
            ModalsManager.FindDialogById(AbandonGameModalId)?.Dismiss();
            ModalsManager.FindDialogById(ForceAbandonGameModalId)?.Dismiss();
            ModalsManager.FindDialogById(ContestGameModalId)?.Dismiss();
            ModalsManager.FindDialogById(CancelPreviousRoundModalId)?.Dismiss();
            ModalsManager.FindDialogById("quit_confirmation_modal")?.Dismiss();
            ModalsManager.FindDialogById("switch_letters_confirmation")?.Dismiss();
            if (ModalsManager.IsSwitchLettersModalDisplayed)
            {
                ModalsManager.SwitchLettersModal.Dismiss();
            }
        }

        /// <summary>
        /// Only reports progress for the owned session client, so a replaced client never makes the
        /// board look in progress.
        /// </summary>
        public bool IsDisplayedGameInProgress => CanInteractWithGameSession && GameSessionClient.IsGameInProgress;
        /// <summary>
        /// On mobile, a game that is not displayed as in progress uses the smaller board
        /// presentation.
        /// </summary>
        public bool IsTinyBoard => PlatformTool.IsMobile && !IsDisplayedGameInProgress;

        /// <summary>
        /// Tile width is derived from the session's pulled-letter count. When the screen does not
        /// own the session, it falls back to the classic default, so layout works before Start and
        /// after teardown.
        /// </summary>
        public float GetHandTileWidth(bool isSpecHandLayout = false)
        {
            return LayoutTool.GetHandTileWidth(
                CanInteractWithGameSession
                    ? GameSessionClient.GameSettings.PulledLettersNumber
                    : GameSettings.DefaultClassicValue.PulledLettersNumber, isSpecHandLayout);
        }

        /// <summary>
        /// The hand foreground is shown only when the session is owned, not paused, and the client
        /// reports that the player may see their letters.
        /// </summary>
        public bool ShouldDisplayHandLettersForeground => CanInteractWithGameSession && !IsGameInPause
                                                          && GameSessionClient.CanISeeMyLetters;

        /// <summary>
        /// Persists the round time and chrono flag under fixed PlayerPrefs keys. The keys must
        /// match whatever reads them back.
        /// </summary>
        private static void StoreTimeSettingsInPrefs(ClassicTimeSettings timeSettings)
        {
            PlayerPrefsTool.SetInt("classic_round_time_key", timeSettings.PlayerTime);
            PlayerPrefsTool.SetBool("classic_is_chrono_enabled_key", timeSettings.IsChronoEnabled);
        }

        /// <summary>
        /// Persists the hand size, max played letters and bonus values. The bonus values are stored
        /// with ToString, so reading them back depends on that text format.
        /// </summary>
        private static void StoreGameSettingsInPrefs(GameSettings gameSettings)
        {
            PlayerPrefsTool.SetInt("classic_pulled_letters_numbers_key", gameSettings.PulledLettersNumber);
            PlayerPrefsTool.SetInt("classic_max_played_letters_numbers_key",
                gameSettings.MaxPlayedLettersNumber);
            PlayerPrefsTool.SetString("classic_scrabble_bonus_values_key",
                gameSettings.ScrabbleBonusValues.ToString());
        }

        /// <summary>
        /// Persists the first alarm time and both alarm toggles under fixed PlayerPrefs keys.
        /// </summary>
        private static void StoreChronoOptionsInPrefs(ChronoOptions chronoOptions)
        {
            PlayerPrefsTool.SetInt("classic_alarm_time_key", chronoOptions.FirstAlarmTime);
            PlayerPrefsTool.SetBool("classic_is_first_alarm_enabled_key", chronoOptions.IsFirstAlarmEnabled);
            PlayerPrefsTool.SetBool("classic_is_second_alarm_enabled_key", chronoOptions.IsSecondAlarmEnabled);
        }

        private BoardLayers BoardLayers => PlatformTool.IsMobile ? mobileBoardLayers : boardLayers;
        public Board.Board Board { get; private set; }
        protected HandLetters BaseHandLetters { get; set; }
        public HandLetters HandLetters { get; private set; }
        public TrainingManager TrainingManager { get; set; }

        protected long RoundStartTimeMs { get; set; }
        protected long RoundStartPauseTimeMs { get; set; }
        public bool IsGameInPause { get; set; }

        /// <summary>
        /// Reads CurrentClient rather than GameSessionClient, so it reflects the active client even
        /// when this screen no longer owns it, and falls back to the classic default when there is
        /// none.
        /// </summary>
        public static int StoredPulledLettersNumber => CurrentClient is null
            ? GameSettings.DefaultClassicValue.PulledLettersNumber
            : CurrentClient.GameSettings.PulledLettersNumber;

        public static int StoredMaxPlayedLettersNumber => CurrentClient is null
            ? GameSettings.DefaultClassicValue.MaxPlayedLettersNumber
            : CurrentClient.GameSettings.MaxPlayedLettersNumber;

        private HandLettersLayout HandLettersLayout =>
            PlatformTool.IsMobile ? mobileHandLettersLayout : handLettersLayout;

        /// <summary>
        /// Board gesture handler currently tracking input. EndGameSession cancels it and sets it to
        /// null.
        /// </summary>
        private BoardTileSelectionHandler ActiveBoardTileSelectionHandler { get; set; }
        /// <summary>
        /// Generation counter for multi-letter touch insertions. Every new insertion or teardown
        /// increments it, and older chains stop when their captured value no longer matches.
        /// </summary>
        private int HandTouchInsertionVersion { get; set; }
        private BoardLayoutContainer BoardLayoutContainer => PlatformTool.IsMobile
            ? mobileBoardLayoutContainer
            : boardLayoutContainer;

        private Button GameEndedButton => PlatformTool.IsMobile ? mobileGameEndedButton : gameEndedButton;

        private TMP_Text GameEndedButtonText => PlatformTool.IsMobile ? mobileGameEndedButtonText : gameEndedButtonText;
        private ClassicPlayersLayout ClassicPlayersLayout => PlatformTool.IsMobile
            ? mobileClassicPlayersLayout
            : classicPlayersLayout;

        public GameObject RoomMasterMenuLayout => PlatformTool.IsMobile
            ? mobileRoomMasterMenuLayout
            : roomMasterMenuLayout;

        public GameObject InvitePlayersButtonLayout => PlatformTool.IsMobile
            ? mobileInvitePlayersButtonLayout
            : invitePlayersButtonLayout;

        private TchatLayout TchatLayout => PlatformTool.IsMobile ? mobileTchatLayout : tchatLayout;
        /// <summary>
        /// Typed keys are ignored for the board while the chat entry has focus, so chat text is not
        /// also placed as tiles.
        /// </summary>
        private bool IsEnteringTchatMessage => TchatLayout.IsEntryFocused;

        /// <summary>
        /// Captures the session client before Init, so Init and everything after it see a set
        /// GameSessionClient. If Init leaves the screen without a usable session, the page closes
        /// at once instead of attaching to the connector.
        /// </summary>
        protected void Start()
        {
            Utils.StartupPerformanceTracker.Mark("game_ui_start_started");
            GameSessionClient = CurrentClient;
            Init(true);

            if (!CanInteractWithGameSession)
            {
                ClosePage();
                return;
            }

            Utils.StartupPerformanceTracker.Mark("game_ui_initialization_completed");
            // Registers this screen with Connector only after initialization succeeded and
            // ownership was confirmed.
            Connector.SetOnlineUiManager(this);
            Utils.StartupPerformanceTracker.Mark("game_ui_connector_attached");
            sceneTransitionManager.FadeInTransition();
            Utils.StartupPerformanceTracker.Mark("game_ui_fade_in_started");
            Utils.StartupPerformanceTracker.Complete();
        }

        /// <summary>
        /// On desktop, losing window focus counts as backgrounding and may pause a local bot game.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus && PlatformTool.IsDesktop)
            {
                PauseLocalBotGameWhenAppIsBackgrounded();
            }
        }

        /// <summary>
        /// On mobile, going to the background may pause a local bot game and post a notification.
        /// Returning to the foreground removes that notification.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (PlatformTool.IsMobile)
            {
                if (pauseStatus)
                {
                    PauseLocalBotGameWhenAppIsBackgrounded();
                }
                else
                {
                    Utils.NotificationsManager.CancelLocalBotGamePausedNotification();
                }
            }
        }

        /// <summary>
        /// Acts only for an owned, local, in-progress game against a bot while a round is running.
        /// Online games and games between rounds are left alone.
        /// </summary>
        private void PauseLocalBotGameWhenAppIsBackgrounded()
        {
            if (!CanInteractWithGameSession || CurrentClient == null || !CurrentClient.IsLocal || !CurrentClient.IsAgainstBot ||
                !CurrentClient.IsGameInProgressAndNotEnded || TrainingManager == null || !TrainingManager.IsRoundRunning)
            {
                return;
            }

            // Pauses only when the game is not already paused, so an already paused game is left
            // as is. The notification is still sent on mobile in both cases.
            if (!IsGameInPause)
            {
                PauseResumeGame();
            }

            if (PlatformTool.IsMobile)
            {
                // The bot name for the notification is taken from the client's BotOpponent.
                var botName = OnlineBotHelper.GetBotName(CurrentClient.BotOpponent);
                Utils.NotificationsManager.SendLocalBotGamePausedNotification(botName);
            }
        }

        /// <summary>
        /// Once the session is no longer owned, each frame calls EndGameSession. Its guard turns
        /// repeat calls into no-ops, and the per-frame countdowns and timers are skipped.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (!CanInteractWithGameSession)
            {
                EndGameSession();
                return;
            }

            UpdateAndroidSystemGestureExclusion();
            UpdateOnlineGameStartCountdown();
            UpdatePlayerTimeCountdown();
            UpdateContestTimer();

            // The round timer advances only while not paused. The other countdowns above are
            // updated even during a pause.
            if (!IsGameInPause)
            {
                UpdateTimer();
            }
        }

        /// <summary>
        /// Routes physical keyboard letters into word entry or into the open joker chooser. The
        /// base handler runs first, and chat typing or a pause suppresses board input.
        /// </summary>
        protected override void HandleLetterKeyPressed(bool isShiftKeyPressed, bool isCtrlKeyPressed)
        {
            base.HandleLetterKeyPressed(isShiftKeyPressed, isCtrlKeyPressed);
            if (!CanInteractWithGameSession)
            {
                return;
            }

            if (!IsEnteringTchatMessage && !IsGameInPause)
            {
                // Input.inputString holds the characters typed this frame. They are uppercased and
                // filtered with char.IsLetter, which also keeps accented and non-Latin letters,
                // and each one is handled in order.
                var pressedCharacters = Input.inputString.Select(char.ToUpper).Where(char.IsLetter).ToList();
                foreach (var enteredLetter in pressedCharacters)
                {
                    // If no word is being entered but a start square was selected earlier,
                    // re-clicking that square restarts entry there, so typing alone can begin a
                    // word.
                    if (!ModalsManager.IsSomeModalDisplayed && TrainingManager.IsRoundRunning &&
                        !TrainingManager.IsEnteringWord && TrainingManager.PreviouslySelectedStartSquare != null)
                    {
                        BoardTileClicked(TrainingManager.PreviouslySelectedStartSquare);
                    }

                    if (TrainingManager.IsEnteringWord && TrainingManager.CurrentSquare != null)
                    {
                        if (!ModalsManager.IsSomeModalDisplayed)
                        {
                            TryAddKeyPressedLetter(enteredLetter, isShiftKeyPressed);
                        }
                        else if (ModalsManager.IsChooseJokerLetterModalDisplayed)
                        {
                            ModalsManager.ChooseJokerLetterModal.LetterTileClicked(enteredLetter);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places one typed letter. Without simplified entry, a current square that already holds a
        /// board letter must be typed over with that exact letter, which advances without using the
        /// hand. Otherwise the letter comes from the hand or from a joker.
        /// </summary>
        private void TryAddKeyPressedLetter(char enteredLetter, bool isShiftKeyPressed)
        {
            var triedExistingBoardLetters = true;
            if (!IsSimplifiedEntryEnabled && TrainingManager.CurrentSquare != null &&
                TrainingManager.CurrentSquare.IsValid)
            {
                var boardLetter = Board.GetBoardLetter(TrainingManager.CurrentSquare);
                if (!boardLetter.IsEmpty)
                {
                    // The flag is cleared here, so a board-letter square never falls through to
                    // the hand path, whether the letter matched or not.
                    triedExistingBoardLetters = false;
                    if (enteredLetter.Equals(boardLetter.Letter))
                    {
                        // Index -1 and actuallyAddLetter false mark a pass over an existing board
                        // letter: no hand tile is removed, and the current square still advances.
                        AddLetter(-1, enteredLetter, false, false, true);
                    }
                    else
                    {
                        ShowToast("Mauvaise lettre entrée", notInvasive: PlatformTool.IsDesktop, true);
                    }
                }
            }

            if (triedExistingBoardLetters)
            {
                // Hand positions holding the typed letter. An empty result still allows placement
                // when a joker is in the hand.
                var handIndices = HandLetters.IndicesOf(enteredLetter);
                if (TrainingManager.CurrentSquare != null && TrainingManager.CurrentSquare.IsValid)
                {
                    if (handIndices.Count > 0 || HandLetters.ContainsJoker())
                    {
                        // && binds tighter than ||, so a joker is used when the hand lacks the
                        // letter, or when it has both the letter and a joker and Shift is held.
                        // Example: hand with A and a joker, typing A uses the real A; Shift+A uses
                        // the joker, found at the first space character.
                        var isJokerInput = handIndices.Count == 0 || HandLetters.ContainsJoker() && isShiftKeyPressed;
                        var handIndex = isJokerInput ? HandLetters.IndicesOf(' ')[0] : handIndices[0];
                        AddLetter(handIndex, enteredLetter, isJokerInput);
                    }
                    else
                    {
                        ShowToast("La main ne contient pas de " + enteredLetter + " ou de joker",
                            notInvasive: PlatformTool.IsDesktop);
                    }
                }
                else
                {
                    ShowToast("Impossible d'ajouter la lettre à la suite",
                        notInvasive: PlatformTool.IsDesktop);
                }
            }
        }

        /// <summary>
        /// Shared placement step. It optionally removes the hand tile, hands the letter to
        /// TrainingManager.AddLetter with the stored settings and dictionary number, then refreshes
        /// every square whose display changed. The index is -1 for board letters, and only real
        /// indices are removed from the hand.
        /// </summary>
        private void AddLetter(int handLettersTileIndex, char letter, bool isJoker, bool actuallyAddLetter = true,
            bool shouldTryContiguousLettersHint = true)
        {
            // In replay, the first round is judged from the replay round number. Otherwise the
            // live client's played round is used, and no client counts as not the first round.
            var isFirstRound = IsInReplay ? ReplayRoundNumber == 1 : CurrentClient is not null && CurrentClient.CurrentPlayedRoundNum == 1;
            HandleAddLettersWordsLayouts(isFirstRound);
            if (actuallyAddLetter && handLettersTileIndex != -1)
            {
                HandLetters.RemoveAt(handLettersTileIndex);
            }

            // Copies of the current square from before and, when needed, after the advance. Both
            // need a redraw, and copies keep the old position even if TrainingManager moves its
            // square.
            var modifiedSquares = new HashSet<Square>();
            modifiedSquares.Add(new Square(TrainingManager.CurrentSquare));
            TrainingManager.AddLetter(Board, handLettersTileIndex, !HandLetters.IsEmpty, letter, isJoker,
                CommonUiManager.StoredGameSettings,
                StoredOdsNum, actuallyAddLetter, TrainingManager.UpdateWordType.SPEC_SEND_UPDATE, false);
            // The second square is added only when TrainingManager reports that the current square
            // needs updating, given whether the hand still has letters.
            if (TrainingManager.DoesCurrentSquareNeedToBeUpdated(Board, HandLetters.LettersNumber > 0))
            {
                modifiedSquares.Add(new Square(TrainingManager.CurrentSquare));
            }

            UiUpdateAfterLetterAdd(modifiedSquares, false);
            // The contiguous-letters hint is offered on mobile for single placements. The
            // multi-letter touch path passes false to suppress it.
            if (PlatformTool.IsMobile && shouldTryContiguousLettersHint)
            {
                TryShowInsertContiguousLettersDialogHint();
            }
        }

        /// <summary>
        /// Checks whether a hand tile can be placed now: session owned, word entry active, index
        /// within the hand, a letter present at that index, and a valid current square. Without
        /// simplified entry, the square must also be empty. The last two failures show a toast, the
        /// first ones fail silently.
        /// </summary>
        public bool CanAddLetterFromHand(int handTileIndex)
        {
            if (!CanInteractWithGameSession ||
                !TrainingManager.IsEnteringWord || handTileIndex < 0 || handTileIndex >= HandLetters.MaxLettersNumber)
            {
                return false;
            }

            if (!HandLetters.GetLetterAt(handTileIndex).HasValue)
            {
                return false;
            }

            if (TrainingManager.CurrentSquare is not { IsValid: true })
            {
                ShowToast("Impossible d'ajouter la lettre à la suite", notInvasive: PlatformTool.IsDesktop);
                return false;
            }

            if (!IsSimplifiedEntryEnabled && !Board.GetBoardLetter(TrainingManager.CurrentSquare).IsEmpty)
            {
                ShowToast("Activez la saisie simplifiée si vous n'utilisez pas le clavier",
                    notInvasive: PlatformTool.IsDesktop);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true for a joker as soon as the chooser opens. The tile is actually placed later
        /// by TryAddJokerLetterFromHand with the chosen letter, so a true result does not mean a
        /// letter is already on the board.
        /// </summary>
        public bool TryAddLetterFromHand(int handTileIndex)
        {
            if (ModalsManager.IsSomeModalDisplayed || !CanAddLetterFromHand(handTileIndex))
            {
                return false;
            }

            // The null-forgiving access is covered by the HasValue check in CanAddLetterFromHand.
            var handLetter = HandLetters.GetLetterAt(handTileIndex)!.Value;
            if (LettersHelper.IsJoker(handLetter))
            {
                CommonUiManager.ModalsManager.DisplayChooseJokerLetterModal(jokerReplacement =>
                {
                    TryAddJokerLetterFromHand(handTileIndex, jokerReplacement);
                });
                return true;
            }

            AddLetter(handTileIndex, handLetter, false);
            return true;
        }

        /// <summary>
        /// Places several tapped hand tiles in order. A single index goes through the one-tile
        /// path. Several indices need simplified entry, and every index must be in range and hold a
        /// letter before anything is placed.
        /// </summary>
        public bool TryAddLettersFromHand(IReadOnlyList<int> handTileIndices)
        {
            if (!CanInteractWithGameSession || handTileIndices is null || handTileIndices.Count == 0 || ModalsManager.IsSomeModalDisplayed)
            {
                return false;
            }

            if (handTileIndices.Count == 1)
            {
                return TryAddLetterFromHand(handTileIndices[0]);
            }

            if (!IsSimplifiedEntryEnabled)
            {
                ShowToast("Activez la saisie simplifiée pour insérer plusieurs lettres d'un coup",
                    notInvasive: PlatformTool.IsDesktop);
                return false;
            }

            foreach (var handTileIndex in handTileIndices)
            {
                if (handTileIndex < 0 || handTileIndex >= HandLetters.MaxLettersNumber || HandLetters.GetLetterAt(handTileIndex) is null)
                {
                    return false;
                }
            }

            // Starts a new insertion generation, so any previous chain or pending joker coroutine
            // stops at its next check.
            var insertionVersion = ++HandTouchInsertionVersion;
            // The caller's list is copied, so later changes to it cannot alter an insertion that
            // may resume after a joker choice.
            InsertHandLettersFromTouch(new List<int>(handTileIndices), 0, insertionVersion);
            return true;
        }

        /// <summary>
        /// Places handTileIndices[index] and recurses to the next index, one call frame per tile.
        /// Jokers break the chain: the chooser opens, and a coroutine resumes from the same index
        /// after the choice. Example: tiles [2, 0, 5] with a joker at 0 place tile 2, open the
        /// chooser, then continue with 0 and 5 once a letter is picked.
        /// </summary>
        private void InsertHandLettersFromTouch(IReadOnlyList<int> handTileIndices, int index, int insertionVersion)
        {
            if (!CanInteractWithGameSession || insertionVersion != HandTouchInsertionVersion)
            {
                return;
            }

            // Past the last index, FinishHandTouchInsertion runs with the number of requested
            // tiles.
            if (index >= handTileIndices.Count)
            {
                FinishHandTouchInsertion(handTileIndices.Count);
                return;
            }

            // If a tile can no longer be placed, for example because the current square became
            // invalid, the chain stops here without calling FinishHandTouchInsertion. Tiles
            // already placed stay on the board.
            if (!CanAddLetterFromHand(handTileIndices[index]))
            {
                return;
            }

            var handTileIndex = handTileIndices[index];
            var handLetter = HandLetters.GetLetterAt(handTileIndex)!.Value;
            if (LettersHelper.IsJoker(handLetter))
            {
                CommonUiManager.ModalsManager.DisplayChooseJokerLetterModal(jokerReplacement =>
                {
                    // The chooser callback may fire after the session was lost. The coroutine is
                    // then never started, and the version check still protects later steps.
                    if (!CanInteractWithGameSession)
                    {
                        return;
                    }

                    StartCoroutine(AddJokerThenContinueTouchInsertion(handTileIndices, index, jokerReplacement, insertionVersion));
                });
                return;
            }

            // Placed with actuallyAddLetter true and the contiguous-letters hint off, so the hint
            // does not pop up between the tiles of one multi-tile insertion.
            AddLetter(handTileIndex, handLetter, false, true, false);
            InsertHandLettersFromTouch(handTileIndices, index + 1, insertionVersion);
        }
    }
}
