/*
 * Serves as the base Unity behaviour for the app's screen-level UI managers. It receives callbacks
 * from the game client, such as server messages, account task results and connection errors, and
 * turns them into toasts, overlay messages, modals, sounds and scene changes. Most game-specific
 * reactions are left as empty virtual hooks for subclasses to override. Each frame, Update runs
 * pending UiDispatcher work and then routes Enter and Escape, giving a displayed modal priority
 * over the right menu panel. Static helpers read and write custom settings in PlayerPrefs and
 * expose the active client: the local client when the local server is connected, otherwise the
 * online client. Opening a match passes a maintenance check, shows a progress modal and then asks
 * the client to join; quitting and disconnection both end in DoBeforeFinish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Classic.utils;
using ClientServer;
using TalreLia.utils;
using Game;
using Managers.Game;
using Modal;
using Platforms;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

namespace Managers.UiManager
{
    /// <summary>
    /// Subclasses must supply the maintenance dialog and override the hooks they need. The
    /// serialized references below are dereferenced directly by the helpers, so each must be
    /// assigned in the scene.
    /// </summary>
    public abstract class CommonUiManager : MonoBehaviour
    {
        /// <summary>
        /// Awake activates this object and mobileLayout according to their platform flags from
        /// PlatformTool.
        /// </summary>
        public GameObject desktopLayout;
        public GameObject mobileLayout;

        /// <summary>
        /// ClosePage uses this to fade out before it activates the preloaded main menu scene.
        /// </summary>
        public SceneTransitionManager sceneTransitionManager;
        /// <summary>
        /// Every ShowToast call in this class forwards its arguments unchanged to this manager.
        /// </summary>
        public ToastManager toastManager;
        /// <summary>
        /// Shows the overlay messages for Dg events; DisplayOverlayMessage builds the optional
        /// click action passed to it.
        /// </summary>
        public OverlayMessage overlayMessage;
        /// <summary>
        /// Plays the overlay message sound, the room joined sound and the room left sound.
        /// </summary>
        public AudioManager audioManager;
        
        /// <summary>
        /// ClientErrorWhileListeningMessages passes this as the modal id of the disconnection
        /// dialog, so that dialog can be identified by id like the quit confirmation modal.
        /// </summary>
        public const string DisconnectedFromServerModalId = "disconnected_from_server";
        
        public RightMenuPanel rightMenuPanel;
        /// <summary>
        /// Its activeInHierarchy state is what IsRightMenuPanelDisplayed reports, and
        /// DisplayRightMenuPanel switches it on or off. Opening and closing the right menu toggles
        /// this object, not rightMenuPanel.
        /// </summary>
        public GameObject rightMenuOverallPanel;

        
        /// <summary>
        /// Runs before the first frame, so only the layout whose platform flag is true is left
        /// active. If both flags were false, neither layout would be shown.
        /// </summary>
        private void Awake()
        {
            desktopLayout.SetActive(PlatformTool.IsDesktop);
            mobileLayout.SetActive(PlatformTool.IsMobile);
        }
        
        /// <summary>
        /// Subclass-specific way of presenting a maintenance notice. The parameterless overload
        /// further down fills in the standard title and text.
        /// </summary>
        protected abstract void DisplayRennetoServerMaintenanceDialog(string title, string text);

        /// <summary>
        /// Resolved from ConnectorManager on every access rather than cached, so the static helpers
        /// always work against the connector that is current at call time.
        /// </summary>
        protected static ClassicConnector Connector => ConnectorManager.Connector;

        /// <summary>
        /// Also resolved on every access, through ModalsManagerLocator.Get, so static methods can
        /// show modals without a manager instance.
        /// </summary>
        public static ModalsManager ModalsManager => ModalsManagerLocator.Get();
        
        
        /// <summary>
        /// Writes the three custom game values in one PlayerPrefsTool batch, using the same keys
        /// that StoredCustomGameSettings reads back. The bonus values are saved as their ToString
        /// text so that ScrabbleBonusValues.Parse can rebuild them later.
        /// </summary>
        public static void StoreCustomGameSettingsInPrefs(GameSettings customGameSettings)
        {
            PlayerPrefsTool.WriteBatch(() =>
            {
                PlayerPrefs.SetInt("classic_custom_game_pulled_letters_numbers_key", customGameSettings.PulledLettersNumber);
                PlayerPrefs.SetInt("classic_custom_game_max_played_letters_numbers_key", customGameSettings.MaxPlayedLettersNumber);
                PlayerPrefs.SetString("classic_custom_game_scrabble_bonus_values_key", customGameSettings.ScrabbleBonusValues.ToString());
            });
        }
        
        /// <summary>
        /// The cast requires a ClassicTimeSettings instance. Any other TimeSettings subtype throws
        /// InvalidCastException in the first statement, before anything is written. The chrono flag
        /// is stored as 1 or 0 because PlayerPrefs has no bool type.
        /// </summary>
        public static void StoreCustomTimeSettingsInPrefs(TimeSettings customTimeSettings)
        {
            PlayerPrefsTool.WriteBatch(() =>
            {
                PlayerPrefs.SetInt("classic_custom_time_player_time_key", ((ClassicTimeSettings)customTimeSettings).PlayerTime);
                PlayerPrefs.SetInt("classic_custom_time_is_chrono_enabled_key", customTimeSettings.IsChronoEnabled ? 1 : 0);
            });
        }
        
        /// <summary>
        /// Booleans are stored as 1 or 0. StoredCustomChronoOptions reads them back by comparing
        /// with 1.
        /// </summary>
        public static void StoreCustomChronoOptionsInPrefs(ChronoOptions customChronoOptions)
        {
            PlayerPrefsTool.WriteBatch(() =>
            {
                PlayerPrefs.SetInt("classic_custom_alarm_time_key", customChronoOptions.FirstAlarmTime);
                PlayerPrefs.SetInt("classic_custom_is_first_alarm_enabled_key", customChronoOptions.IsFirstAlarmEnabled ? 1 : 0);
                PlayerPrefs.SetInt("classic_custom_is_second_alarm_enabled_key", customChronoOptions.IsSecondAlarmEnabled ? 1 : 0);
            });
        }
        
        /// <summary>
        /// Builds a new GameSettings from the current client's values on every read. This property
        /// and the other non-custom Stored properties, except StoredTimeSettings, dereference
        /// CurrentClient directly, so a current client must exist.
        /// </summary>
        public static GameSettings StoredGameSettings => new(CurrentClient.GameSettings.PulledLettersNumber, CurrentClient.GameSettings.MaxPlayedLettersNumber, CurrentClient.GameSettings.ScrabbleBonusValues);
        public static bool StoredIsJokerGame => CurrentClient.IsJokerGame;
        public static int StoredOdsNum => CurrentClient.OdsNum;
        /// <summary>
        /// Yields null both when there is no current client and when that client does not use the
        /// chrono. Otherwise it returns a new ClassicTimeSettings copied from the client's time
        /// settings.
        /// </summary>
        public static ClassicTimeSettings StoredTimeSettings => CurrentClient != null && CurrentClient.UseChrono ? new ClassicTimeSettings(CurrentClient.TimeSettings.PlayerTime, CurrentClient.TimeSettings.IsChronoEnabled) : null;
        public static ChronoOptions StoredChronoOptions => new(CurrentClient.ChronoOptions.FirstAlarmTime, CurrentClient.ChronoOptions.IsFirstAlarmEnabled, CurrentClient.ChronoOptions.IsSecondAlarmEnabled);

        /// <summary>
        /// Reads back what StoreCustomGameSettingsInPrefs wrote. With nothing stored yet, the
        /// result has 9 pulled letters and 7 maximum played letters. Its bonus values are parsed
        /// from ScrabbleBonusValues.DefaultAllBonusTextValue.
        /// </summary>
        public static GameSettings StoredCustomGameSettings => PlayerPrefsTool.ReadBatch(() => new GameSettings(PlayerPrefs.GetInt("classic_custom_game_pulled_letters_numbers_key", 9), PlayerPrefs.GetInt("classic_custom_game_max_played_letters_numbers_key", 7), ScrabbleBonusValues.Parse(PlayerPrefs.GetString("classic_custom_game_scrabble_bonus_values_key", ScrabbleBonusValues.DefaultAllBonusTextValue)))); 
        /// <summary>
        /// A missing player time falls back to
        /// ClassicConstants.DefaultCustomTimeSettingsPlayerTime, and a missing chrono flag defaults
        /// to 1, meaning enabled. Any stored value other than 1, such as 0, reads as disabled.
        /// </summary>
        public static ClassicTimeSettings StoredCustomTimeSettings => PlayerPrefsTool.ReadBatch(() => new ClassicTimeSettings(PlayerPrefs.GetInt("classic_custom_time_player_time_key", ClassicConstants.DefaultCustomTimeSettingsPlayerTime), PlayerPrefs.GetInt("classic_custom_time_is_chrono_enabled_key", 1) == 1));
        /// <summary>
        /// This is an instance property, so callers need a manager instance to read it. Missing
        /// keys give ClassicConstants.DefaultCustomChronoOptionsAlarmTime with both alarms enabled.
        /// </summary>
        public ChronoOptions StoredCustomChronoOptions => PlayerPrefsTool.ReadBatch(() => new ChronoOptions(PlayerPrefs.GetInt("classic_custom_alarm_time_key", ClassicConstants.DefaultCustomChronoOptionsAlarmTime), PlayerPrefs.GetInt("classic_custom_is_first_alarm_enabled_key", 1) == 1, PlayerPrefs.GetInt("classic_custom_is_second_alarm_enabled_key", 1) == 1));

        /// <summary>
        /// These three read the current client's live chrono options, not the custom values kept in
        /// PlayerPrefs.
        /// </summary>
        protected static int StoredAlarmTime => CurrentClient.ChronoOptions.FirstAlarmTime;
        protected static bool StoredIsFirstAlarmEnabled => CurrentClient.ChronoOptions.IsFirstAlarmEnabled;
        protected static bool StoredIsSecondAlarmEnabled => CurrentClient.ChronoOptions.IsSecondAlarmEnabled;

        public static ClassicServer LocalServer => Connector.LocalServer;
        public static ClassicServer OnlineServer => Connector.OnlineServer;
        /// <summary>
        /// Picks the local client whenever the local server is connected, otherwise the online
        /// client. Callers such as TryJoinMatch and StoredTimeSettings guard against a null result
        /// before using it.
        /// </summary>
        public static ClassicClient CurrentClient => Connector.IsLocalServerConnected ? Connector.LocalClient : Connector.OnlineClient;
        public static ClassicClient LocalClient => Connector.LocalClient;
        public static ClassicClient OnlineClient => Connector.OnlineClient;

        /// <summary>
        /// Runs the work pending in UiDispatcher before key handling, so any UI state that work
        /// changes is already in place when Enter or Escape is routed in the same frame.
        /// </summary>
        protected virtual void Update()
        {
            UiDispatcher.ExecutePending();

            HandleKeyPressed();
        }

        /// <summary>
        /// Samples the modifier state once per frame and shares it between both handlers. Either
        /// Shift key counts as Shift, and either Control key counts as Control.
        /// </summary>
        private void HandleKeyPressed()
        {
            bool isShiftKeyPressed = Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift);
            bool isCtrlKeyPressed = Input.GetKey(KeyCode.RightControl) || Input.GetKey(KeyCode.LeftControl);
            HandleKeyPressedWithModifiers(isShiftKeyPressed, isCtrlKeyPressed);
            // Runs every frame, whether or not the modifier handler reported the key as handled.
            HandleLetterKeyPressed(isShiftKeyPressed, isCtrlKeyPressed);
        }
        
        protected virtual void HandleLetterKeyPressed(bool isShiftKeyPressed, bool isCtrlKeyPressed)
        {
            // to be overridden
        }

        /// <summary>
        /// Returns true when Enter or Escape was consumed. Enter, on the main keyboard or the
        /// keypad, is tested first, so if both keys go down in the same frame only the Enter path
        /// runs.
        /// </summary>
        protected virtual bool HandleKeyPressedWithModifiers(bool isShiftKeyPressed, bool isCtrlKeyPressed)
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                return EnterKeyPressed(isCtrlKeyPressed);
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                return BackKeyPressed();
            }

            return false;
        }

        /// <summary>
        /// Gives the modal priority: a displayed modal receives Back even while the right menu is
        /// open. Only when no modal is shown does Back close the menu. Returns false when neither
        /// applies, so overrides can continue with their own handling.
        /// </summary>
        protected virtual bool BackKeyPressed()
        {
            if (ModalsManager.IsSomeModalDisplayed)
            {
                ModalsManager.KeyPressed(KeyPressedType.Back);
                return true;
            }

            if (IsSomeMenuDisplayed)
            {
                GoBackInMenu();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Going back in the menu means closing the whole menu layout, including anything
        /// subclasses add to CloseMenuLayout.
        /// </summary>
        private void GoBackInMenu()
        {
            CloseMenuLayout();
        }

        /// <summary>
        /// The base closes only the right menu panel. An override that does not call the base
        /// leaves that panel open.
        /// </summary>
        public virtual void CloseMenuLayout()
        {
            CloseRightMenuPanel();
        }

        /// <summary>
        /// A click outside a menu closes it the same way the Back key does.
        /// </summary>
        public void OutsideMenuClicked()
        {
            CloseMenuLayout();
        }

        /// <summary>
        /// The positive action of the confirmation runs CloseApp. CloseApp tears down the online
        /// connection before the platform closes the app.
        /// </summary>
        protected virtual void TryToQuit(bool forceCloseApp = false)
        {
            ShowSureToQuitModal("Voulez-vous quitter ?", "Quitter", () =>
            {
                CloseApp();
            });
        }

        /// <summary>
        /// Does nothing while the modal with id quit_confirmation_modal is already displayed, so
        /// repeated quit requests, such as several window close attempts, never stack dialogs. The
        /// same id is passed to DisplayAskModal, so the lookup finds the modal this call creates.
        /// </summary>
        protected static void ShowSureToQuitModal(string message, string positiveButtonText, Action quitAction)
        {
            ButtonsModal quitConfirmationModal = ModalsManager.FindDialogById("quit_confirmation_modal");
            if (quitConfirmationModal != null && quitConfirmationModal.IsDisplayed) return;
            
            ModalsManager.DisplayAskModal("Quitter", message, positiveButtonText, quitAction, false, true, false, "quit_confirmation_modal");
        }

        /// <summary>
        /// The base only forwards Enter to a displayed modal. It returns false otherwise, so
        /// subclasses can give Enter a meaning on their own screen.
        /// </summary>
        protected virtual bool EnterKeyPressed(bool isCtrlKeyPressed)
        {
            if (ModalsManager.IsSomeModalDisplayed)
            {
                ModalsManager.KeyPressed(KeyPressedType.Enter);
                return true;
            }

            return false;
        }
        
        public virtual void RoomErrorMessageReceived(string errorMessage)
        {
            // to be overridden
        }
        
        /// <summary>
        /// The base only calls the UpdateDelayedGamesLayout hook.
        /// </summary>
        public void UpdateDgMessageReceived()
        {
            UpdateDelayedGamesLayout();
        }

        public virtual void DgCanceledMessageReceived(int matchId)
        {
            UpdateDelayedGamesLayout();
        }

        public virtual void DeclineCancelGameMessageReceived(string playerId)
        {
            // to be overridden
        }

        public virtual void DeclineCancelDgMessageReceived(bool isInMatch, string playerId)
        {
            UpdateDelayedGamesLayout();
        }

        public virtual void AskAdjournGameMessageReceived(string playerId)
        {
            // to be overridden
        }

        public virtual void DeclineAdjournGameMessageReceived(string playerId)
        {
            // to be overridden
        }

        public virtual void AdjournGameMessageReceived()
        {
            // to be overridden
        }
        
        /// <summary>
        /// Handles a Dg change received while the player is outside the room. isWaiting is true for
        /// an invitation that still awaits this player's acceptance, and dgResult is only computed
        /// once the match state is ENDED.
        /// </summary>
        public void UpdateOutOfRoomNextRoundMessageReceived(ClassicDgSimpleInfo dgInfo)
        {
            string myId = CurrentClient?.Id;
            bool isWaiting = dgInfo.IsWaitingForMyAcceptation(myId);
            GameResultType? dgResult = dgInfo.State == MatchState.ENDED ? dgInfo.GetGameResult(myId) : null;

            // Notification when the first round of a delayed game starting or new round played by opponent (not first new round of a delayed game starting)
            if (!isWaiting && (dgResult != null || dgInfo.IsMyTurn(myId)))
            {
                // Example: an ended match with no pending acceptance gives GAME_ENDED. A running
                // match where it is now this player's turn gives OPPONENT_PLAYED. A pending
                // invitation, or a match waiting on the opponent, shows nothing, but the layout is
                // still refreshed below.
                DgNotificationType type = dgResult != null ? DgNotificationType.GAME_ENDED : DgNotificationType.OPPONENT_PLAYED;
                TryDisplayOverlayMessageOrNotification(type, dgInfo);
            }
            // Runs in every case, including when no overlay was shown.
            UpdateDelayedGamesLayout();            
        }

        /// <summary>
        /// Builds the overlay text for one notification type and always shows it as clickable.
        /// opponentName defaults to the name dgInfo gives for this player's opponent; invitations
        /// pass the inviter's truncated name instead. An unlisted enum value throws
        /// ArgumentOutOfRangeException, but only once CanDisplayOverlayMessage has allowed display.
        /// </summary>
        private void TryDisplayOverlayMessageOrNotification(DgNotificationType type, ClassicDgSimpleInfo dgInfo, string opponentName = null)
        {
            // When a subclass sets CanDisplayOverlayMessage to false, no text is built and nothing
            // is shown.
            if (!CanDisplayOverlayMessage) return;

            string myId = CurrentClient?.Id;
            opponentName ??= dgInfo.OpponentName(myId);
            string message;
            switch (type)
            {
                case DgNotificationType.INVITATION:
                    message = NotificationsHelper.GetInvitationNotificationText(opponentName, dgInfo.GameSettings);
                    break;
                case DgNotificationType.OPPONENT_PLAYED:
                    message = NotificationsHelper.GetYourTurnNotificationText(opponentName);
                    break;
                case DgNotificationType.OPPONENT_ASKED_CANCEL:
                    message = NotificationsHelper.GetOpponentAskedCancelNotificationText(opponentName);
                    break;
                case DgNotificationType.GAME_ENDED:
                    message = NotificationsHelper.GetGameEndedNotificationText(opponentName, dgInfo.GetGameResult(myId), dgInfo.DidSomePlayerForfeit);
                    break;
                case DgNotificationType.REMIND_TO_PLAY:
                    message = NotificationsHelper.GetRemindToPlayNotificationText(opponentName);
                    break;
                case DgNotificationType.CAN_MAKE_OPP_ABANDON:
                    message = NotificationsHelper.GetCanMakeOpponentAbandonNotificationText(opponentName, dgInfo.IsMyTurn(myId));
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
            DisplayOverlayMessage(message, dgInfo, true);
        }

        /// <summary>
        /// Variant for ready-made text, used by the Dg accept and decline notices. It applies the
        /// same CanDisplayOverlayMessage gate before showing anything.
        /// </summary>
        private void TryDisplayOverlayMessage(string message, ClassicDgSimpleInfo dgInfo, bool canClick = true)
        {
            if (!CanDisplayOverlayMessage) return;
            DisplayOverlayMessage(message, dgInfo, canClick);
        }

        /// <summary>
        /// Chooses what a click on the overlay does. A pending invitation goes to TryOpenDgGame,
        /// which shows the accept or decline dialog. Any other match is reopened by its id.
        /// </summary>
        private void DisplayOverlayMessage(string message, ClassicDgSimpleInfo dgInfo, bool canClick = true)
        {
            Action clickAction = null;
            if (canClick)
            {
                // The player id is read when the overlay is shown and reused unchanged when it is
                // clicked later.
                string myId = CurrentClient?.Id;
                // Only the id is captured for the other-match path. TryOpenOtherDgGame then looks
                // up the client's cached Dg data at click time.
                int matchId = dgInfo.MatchId;
                if (dgInfo.IsWaitingForMyAcceptation(myId))
                {
                    clickAction = () => { TryOpenDgGame(dgInfo, myId); };
                }
                else
                {
                    clickAction = () => { TryOpenOtherDgGame(matchId); };
                }
            }
            ShowOverlayMessage(message, clickAction);
        }

        /// <summary>
        /// Takes the ranked flag from the client's cached DelayedGamesInfo; a match id missing from
        /// that dictionary counts as unranked. A false result from the maintenance check means a
        /// dialog was shown and nothing is opened.
        /// </summary>
        private static void TryOpenOtherDgGame(int matchId)
        {
            // Note: it will always be fully maintenance because if the game is not maintenance, we are in game itself and the overlay message is not shown
            if (TryDisplayMaintenanceMessage((CurrentClient.DelayedGamesInfo.TryGetValue(matchId, out ClassicDgSimpleInfo oldDgInfo) && oldDgInfo.IsRanked), GlobalMatchAction.OPEN, true))
            {
                RetrieveMatch(matchId, true);
            }
        }

        /// <summary>
        /// Entry point for reopening a saved match. The maintenance check may block it with a
        /// dialog; otherwise the progress modal is shown and the client is asked to join.
        /// </summary>
        public static void TryRetrieveMatch(int matchId, bool isRanked, bool isDg)
        {
            if (TryDisplayMaintenanceMessage(isRanked, GlobalMatchAction.OPEN, isDg))
            { 
                RetrieveMatch(matchId, isDg);
            }
        }

        /// <summary>
        /// Puts the progress modal up before the join request is sent.
        /// JoinBackupGameFailedMessageReceived dismisses it if the join fails.
        /// </summary>
        private static void RetrieveMatch(int matchId, bool isDg)
        {
            DisplayJoinBackupGameProgressModal(isDg);
            CurrentClient.JoinBackupGame(matchId, isDg);
        }
        
        /// <summary>
        /// The title and text depend only on isDg: true gives the delayed game wording in both,
        /// false gives the match wording.
        /// </summary>
        public static void DisplayJoinBackupGameProgressModal(bool isDg)
        {
            ModalsManager.ProgressModal.InitAndDisplay(GetJoinMatchProgressModalTitle(isDg), GetJoinMatchProgressModalText(isDg), null, null, null, false, false);
        }

        /// <summary>
        /// Returns silently when there is no current client. Uses the non-Dg wording;
        /// RoomCantBeJoinedMessageReceived dismisses this progress modal if joining fails.
        /// </summary>
        public static void TryJoinMatch(string roomId, bool asSpectator)
        {
            if (CurrentClient == null) return;
            
            DisplayJoinBackupGameProgressModal(false);
            CurrentClient.TryJoinRoom(roomId, asSpectator);
        }

        /// <summary>
        /// Uses the client passed in rather than CurrentClient.
        /// ChooseDgOpponentErrorMessageReceived dismisses this progress modal when the server
        /// reports an error.
        /// </summary>
        public static void RequestDelayedGameOpponent(ClassicClient client, string opponentId)
        {
            ModalsManager.ProgressModal.InitAndDisplay("Création du match", "Veuillez patienter pendant la création du match...", null, null, null, false, false);
            client.ChooseDelayedGameOpponent(opponentId);
        }
        
        private static string GetJoinMatchProgressModalTitle(bool isDg)
        {
            return $"Connexion {(isDg ? "à la partie en différé" : "au match")}";
        }
        
        private static string GetJoinMatchProgressModalText(bool isDg)
        {
            return $"Veuillez patienter pendant la connexion {(isDg ? "à la partie en différé" : "au match")}...";
        }

        /// <summary>
        /// Returns true when the action may proceed and false when it is blocked. When blocked, it
        /// shows a maintenance modal unless displayDialog is false. It reads CurrentClient
        /// directly, so a current client must exist.
        /// </summary>
        public static bool TryDisplayMaintenanceMessage(bool isRanked, GlobalMatchAction globalMatchAction, bool isDelayedGame, bool displayDialog = true)
        {
            string actionString = null;
            // First rule: if matches are disabled, or ranked matches are disabled and the request
            // is ranked, it blocks creating a match, opening a live match or continuing a Dg.
            // Example: ranked disabled, isRanked true, OPEN and isDelayedGame false give the text
            // about opening a ranked match and a false return. The same call with isDelayedGame
            // true skips this rule.
            if ((!CurrentClient.IsMatchEnabled || (!CurrentClient.IsRankedMatchEnabled & isRanked))
                && (globalMatchAction == GlobalMatchAction.CREATE || (globalMatchAction == GlobalMatchAction.OPEN && !isDelayedGame) || (globalMatchAction == GlobalMatchAction.CONTINUE && isDelayedGame)))
            {
                actionString = "Il n'est actuellement pas possible " + globalMatchAction switch
                {
                    GlobalMatchAction.CREATE => "de créer un match",
                    GlobalMatchAction.OPEN => "d'ouvrir le match",
                    _ => "de continuer le match"
                } + (isRanked ? " classé" : "") + " car le serveur est en maintenance.\n\nVeuillez réessayer un peu plus tard.";
            }
            else if (!CurrentClient.IsLocal && CurrentClient.IsRennetoServerInMaintenance && (globalMatchAction == GlobalMatchAction.CREATE | isRanked | isDelayedGame))
            {
                // Second rule, only for a non-local client while the server reports maintenance:
                // it blocks creating, anything ranked and anything delayed. An unranked live match
                // can still be opened or continued.
                actionString = "Le serveur est en maintenance.\n\nVeuillez réessayer un peu plus tard.";
            }

            // With displayDialog false the check shows nothing, and callers act only on the
            // returned value.
            if (actionString != null & displayDialog)
            {
                ModalsManager.DisplayAskModal("Maintenance", actionString, null, true, false, false);
            }

            return actionString == null;
        }

        /// <summary>
        /// Subclasses override this with false on screens that must not show overlays; both overlay
        /// helpers then return early.
        /// </summary>
        protected virtual bool CanDisplayOverlayMessage => true;

        /// <summary>
        /// Each overlay is paired with a sound. Whether the sound actually plays is decided by
        /// AudioManager.TryPlayNewOverlayMessageSound.
        /// </summary>
        private void ShowOverlayMessage(string message, Action clickAction = null)
        {
            overlayMessage.InitAndDisplay(message, clickAction);
            audioManager.TryPlayNewOverlayMessageSound();
        }
        
        /// <summary>
        /// Refreshes the layout first. The reminder overlay appears only when it is actually this
        /// player's turn.
        /// </summary>
        public void RemindToPlayDgMessageReceived(ClassicDgSimpleInfo dgInfo)
        {
            UpdateDelayedGamesLayout();
            if (dgInfo.IsMyTurn(CurrentClient?.Id))
            {
                TryDisplayOverlayMessageOrNotification(DgNotificationType.REMIND_TO_PLAY, dgInfo);
            }
        }
        
        /// <summary>
        /// Shown whichever player's turn it is; the turn state is passed into the text builder
        /// instead.
        /// </summary>
        public void CanMakeOpponentAbandonDgMessageReceived(ClassicDgSimpleInfo dgInfo)
        {
            UpdateDelayedGamesLayout();
            TryDisplayOverlayMessageOrNotification(DgNotificationType.CAN_MAKE_OPP_ABANDON, dgInfo);
        }

        /// <summary>
        /// inviterPlayer must not be null, because its truncated name replaces the opponent name
        /// derived from dgInfo.
        /// </summary>
        public virtual void InvitationDgMessageReceived(ClassicDgSimpleInfo dgInfo, OnlinePlayer inviterPlayer)
        {
            TryDisplayOverlayMessageOrNotification(DgNotificationType.INVITATION, dgInfo, inviterPlayer.TruncatedName);
            UpdateDelayedGamesLayout();
        }

        /// <summary>
        /// The server's error text is appended after a fixed explanatory line and shown in a modal.
        /// </summary>
        public void AcceptDgErrorMessageReceived(string errorMessage)
        {
            string text = "L'invitation n'a pas pu être acceptée.\n" + errorMessage;
            ModalsManager.DisplayAskModal(text, true);
        }

        public void BackupDgErrorMessageReceived(string errorMessage)
        {
            string text = "Un problème est survenu lors de la communication avec le serveur.\n\n" + errorMessage;
            ModalsManager.DisplayAskModal(text, true);
        }
        
        public virtual void AskCancelDgMessageReceived(ClassicDgSimpleInfo dgInfo, bool isInMatch)
        {
            TryDisplayOverlayMessageOrNotification(DgNotificationType.OPPONENT_ASKED_CANCEL, dgInfo);
            UpdateDelayedGamesLayout();
        }
        
        /// <summary>
        /// Static handler for a ranking response. On success it loads the matching licencie players
        /// from the database, and only dismisses the progress modal in the callback, so the modal
        /// covers the whole wait. A null player list is reported as a loading error. An already
        /// open ranking modal is updated in place; otherwise a new one is displayed.
        /// </summary>
        public static void PlayersRankingMessageReceived(List<PlayerRank> playerRanks, bool isTopRanking, string askerPlayerId, string errorMessage)
        {
            if (errorMessage == null)
            {
                // Keeps only the ids that OnlinePlayer.IsPlayerLicencie accepts, deduplicated
                // ignoring case, so ranks listing "ab1" and "AB1" query the database once. A null
                // playerRanks makes this list null.
                var licencieIds = playerRanks?.Select(playerRank => playerRank.PlayerId).Where(OnlinePlayer.IsPlayerLicencie).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                DatabaseTool.GetPlayersFromLicenciesDatabaseAsync(licencieIds, players =>
                {
                    ModalsManager.ProgressModal.Dismiss();
                    if (players == null)
                    {
                        ModalsManager.DisplayAskModal("Une erreur est survenue lors du chargement des joueur(se)s.", true);
                        return;
                    }

                    if (ModalsManager.IsPlayersRankingModalDisplayed)
                    {
                        ModalsManager.PlayersRankingModal.UpdateListView(players, playerRanks, isTopRanking, askerPlayerId);
                    }
                    else
                    {
                        ModalsManager.DisplayPlayersRankingModal(players, playerRanks, isTopRanking, askerPlayerId);
                    }
                }, true);
            }
            else
            {
                // On a server-side error no database call is made. The progress modal is dismissed
                // and the server's message is shown as it is.
                ModalsManager.ProgressModal.Dismiss();
                ModalsManager.DisplayAskModal(errorMessage, true);
            }
        }

        /// <summary>
        /// Dismisses the request's progress modal before the error modal opens, so the two are not
        /// shown together.
        /// </summary>
        public virtual void PlayersRankingErrorMessageReceived(string errorMessage)
        {
            ModalsManager.ProgressModal.Dismiss();
            string text = "Un problème est survenu lors de la récupération du classement.\n" + errorMessage;
            ModalsManager.DisplayAskModal(text, true);
        }
        
        public virtual void ChooseDgOpponentErrorMessageReceived(string errorMessage)
        {
            ModalsManager.ProgressModal.Dismiss();
            ModalsManager.DisplayAskModal(errorMessage, true);
        }

        public virtual void MatchmakingGameTypesFoundMessageReceived(IEnumerable<MatchmakingGameSettings> gamesSettings)
        {
            // to be overridden
        }
        
        public virtual void NoMatchmakingGameTypeFoundMessageReceived(MatchmakingGameType gameType)
        {
            // to be overridden
        }
        
        public virtual void MatchmakingGameFindingErrorMessageReceived(string errorMessage)
        {
            // to be overridden
        }

        /// <summary>
        /// The base only calls the UpdateDelayedGamesLayout hook.
        /// </summary>
        public virtual void MatchmakingGameFoundMessageReceived(int matchId)
        {
            UpdateDelayedGamesLayout();
        }
        
        public virtual void NewGameStartsSoonMessageReceived()
        {
            // to be overridden
        }
        
        /// <summary>
        /// This notice and the three below it share one rule: the requested change is refused while
        /// a game is in progress, and each reports that in a modal.
        /// </summary>
        public virtual void OnlineSettingsCantBeUpdated()
        {
            ModalsManager.DisplayAskModal("Les paramètres de jeu ne peuvent pas être mis à jour car une partie est en cours.", true);
        }
        
        public virtual void TimeSettingsCantBeUpdated()
        {
            ModalsManager.DisplayAskModal("Le temps par tour ne peut pas être mis à jour car une partie est en cours.", true);
        }
        
        public virtual void GameSettingsCantBeUpdated()
        {
            ModalsManager.DisplayAskModal("Le mode de jeu ne peut pas être mis à jour car une partie est en cours.", true);
        }

        public virtual void TeamCantBeJoined()
        {
            ModalsManager.DisplayAskModal("Vous ne pouvez pas rejoindre d'équipe car une partie est en cours.", true);
        }

        public virtual void PlayerCountdownUpdated(string playerId)
        {
            // to be overridden
        }

        /// <summary>
        /// Here the error modal is displayed before the progress modal is dismissed, the reverse of
        /// RoomCantBeJoinedMessageReceived.
        /// </summary>
        public void RoomCreationFailedMessageReceived(string errorMessage)
        {
            ModalsManager.DisplayAskModal(errorMessage, true);
            ModalsManager.ProgressModal.Dismiss();
        }

        public virtual void OnlineSettingsRetrieved()
        {
            // to be overridden
        }
        
        /// <summary>
        /// WindowTitle is virtual and may include settings in subclasses, so the title is
        /// recomputed whenever time or game settings arrive.
        /// </summary>
        public virtual void TimeSettingsRetrieved()
        {
            UpdateWindowTitle();
        }
        
        public virtual void GameSettingsRetrieved()
        {
            UpdateWindowTitle();
        }

        public virtual void InvitationReceived(OnlinePlayer inviterPlayer)
        {
            // to be overridden
        }
        
        /// <summary>
        /// Sends WindowTitle to the platform layer; the base title is a fixed string.
        /// </summary>
        protected void UpdateWindowTitle()
        {
            PlatformDependant.Get().UpdateWindowTitle(WindowTitle);
        }

        protected virtual string WindowTitle => "ClassiJeu";

        public virtual void OnSizeUpdated()
        {
            // to be overridden
        }
        
        /// <summary>
        /// Modals are resized before the UpdateLayout hook runs for the screen.
        /// </summary>
        public void OnSizeLateUpdated()
        {
            ModalsManager.OnSizeUpdated();
            UpdateLayout();
        }

        public virtual void UpdateLayout()
        {
            // to be overriden
        }
        
        public void InvitationSentConfirmation(string invitedPlayerName)
        {
            ShowToast("Invitation envoyée à " + invitedPlayerName);
        }

        /// <summary>
        /// Wraps the player name in // markers, as the other modal texts in this class do around
        /// names and error details.
        /// </summary>
        public void InvitationFailedMessageReceived(string invitedPlayerName, string errorMessage)
        {
            string text = "//" + invitedPlayerName + "// n'a pas pu être invité.\n" + errorMessage;
            ModalsManager.DisplayAskModal(text, true);
        }
        
        public void InvitationCantBeAcceptedMessageReceived(string inviterPlayerName, string errorMessage)
        {
            string text = "L'invitation provenant de //" + inviterPlayerName + "// n'a pas pu être acceptée.\n" + errorMessage;
            ModalsManager.DisplayAskModal(text, true);
        }
        
        public void InvitationDeclinedMessageReceived(string invitedPlayerName)
        {
            string message = invitedPlayerName + " a décliné votre invitation";
            ShowToast(message);
        }
        
        /// <summary>
        /// When toInviter is true, the inviter sees a non-clickable overlay saying the opponent
        /// declined. Otherwise the player who declined gets a modal confirming it, with the
        /// opponent's name made bold by TextTool.MakeBold. The layout is refreshed in both cases.
        /// </summary>
        public virtual void InvitationDgDeclinedMessageReceived(ClassicDgSimpleInfo dgInfo, bool isInMatch, bool toInviter)
        {
            string text;
            string opponentName = dgInfo.OpponentName(CurrentClient?.Id);
            if (toInviter)
            {
                text = opponentName + " a décliné votre invitation pour une partie en différé";
                TryDisplayOverlayMessage(text, dgInfo, false);
            }
            else
            {
                string opponentNameInBold = TextTool.MakeBold(opponentName);
                text = "Vous avez décliné l'invitation pour une partie en différé contre " + opponentNameInBold + ".";
                ModalsManager.DisplayAskModal(text, true);                
            }
            UpdateDelayedGamesLayout();            
        }

        /// <summary>
        /// Only the inviter, for whom didIAccept is false, is told. The overlay is clickable, and
        /// its target is chosen by DisplayOverlayMessage's usual rule.
        /// </summary>
        public virtual void InvitationDgAcceptedMessageReceived(ClassicDgSimpleInfo dgInfo, bool isInMatch, bool didIAccept)
        {
            if (!didIAccept)
            {
                string text = dgInfo.OpponentName(CurrentClient?.Id) + " a accepté votre invitation à jouer une partie en différé";
                TryDisplayOverlayMessage(text, dgInfo);
            }
            UpdateDelayedGamesLayout();
        }

        /// <summary>
        /// Updates that arrive while the join match modal is closed are dropped; nothing is queued
        /// for later.
        /// </summary>
        public void RoomsListMessageReceived(IEnumerable<GameRoomTransfer> rooms)
        {
            if (ModalsManager.IsJoinMatchModalDisplayed)
            {
                ModalsManager.JoinMatchModal.UpdateRooms(rooms);
            }
        }

        /// <summary>
        /// Same rule as the rooms list: player infos only reach the connected players modal while
        /// it is displayed.
        /// </summary>
        public virtual void RoomPlayersInfosMessageReceived(IEnumerable<IRoomPlayerInfo> roomPlayerInfos)
        {
            if (ModalsManager.IsConnectedPlayersModalDisplayed)
            {
                ModalsManager.ConnectedPlayersModal.UpdatePlayers(roomPlayerInfos);
            }
        }

        /// <summary>
        /// Dismisses the progress modal shown by TryJoinMatch before showing the error.
        /// </summary>
        public virtual void RoomCantBeJoinedMessageReceived(string errorMessage)
        {
            ModalsManager.ProgressModal.Dismiss();
            string text = "Le match n'a pas pu être rejoint.\n" + errorMessage;
            ModalsManager.DisplayAskModal(text, true);
        }

        public virtual void StartNextRoundReceived(int fromTimeMs = -1, bool isServerWaitingForUsToBeReady = false, bool canPlaySound = true)
        {
            // to be overridden
        }
        
        public virtual void StartGameReceived()
        {
            // to be overridden
        }

        public virtual void GameEndedReceived(bool endedJustNow)
        {
            // to be overridden
        }

        public virtual void DrawnLettersReceived(string playerId)
        {
            // to be overridden
        }

        /// <summary>
        /// Only spectateUpdateType drives the base behaviour; the other flags are for overrides.
        /// Switching to player while a new game is awaited only announces the next game. Otherwise
        /// the player is told they are now playing and, in a team game without a team, is asked to
        /// pick one. An unlisted enum value reaches AssertTool.ShouldNotBeCalled.
        /// </summary>
        public virtual void PlayersStateUpdated(SpectateUpdateType spectateUpdateType, bool switchedToNotReady, bool somePlayerStoppedPlay, bool somePlayerEndedGame, bool somePlayerSwitchedFromOrToSpec)
        {
            switch (spectateUpdateType) 
            {
                case SpectateUpdateType.SWITCH_TO_SPECTATOR:
                    ShowToast("Vous êtes maintenant en observation");
                    break;
                case SpectateUpdateType.SWITCH_TO_PLAYER:
                    string switchToPlayerMessage;
                    if (CurrentClient.IsWaitingForNewGame)
                    {
                        switchToPlayerMessage = "Vous passerez en jeu pour la prochaine partie";
                    }
                    else
                    {
                        switchToPlayerMessage = "Vous êtes maintenant en jeu";
                        if (CurrentClient.PlayInTeam && !CurrentClient.IsInTeam)
                        {
                            AskChooseTeam();
                        }
                    }
                    ShowToast(switchToPlayerMessage);
                    break;
                case SpectateUpdateType.SWITCH_TO_WAITING_FOR_NEW_GAME:
                    SwitchedToWaitingForNewGame();
                    break;
                case SpectateUpdateType.NONE:
                    break;
                default:
                    Tools.AssertTool.ShouldNotBeCalled();
                    break;
            }
        }

        public virtual void AcceptSpectateUiUpdate()
        {
            // to be overridden
        }
        
        public virtual void TeamsUpdated()
        {
            // to be overridden
        }

        public virtual void LatencyUpdated(int latencyMs)
        {
            // to be overridden
        }
        
        public virtual void MaintenanceStateChangeMessageReceived(bool isRennetoServerInMaintenance)
        {
            // to be overridden
        }

        protected virtual void SwitchedToWaitingForNewGame()
        {
            ShowToast("Vous êtes en observation en attendant la prochaine partie");
        }

        /// <summary>
        /// Static, so any screen can ask. The first button (blue) joins team "1" and the second
        /// (red) joins team "2".
        /// </summary>
        public static void AskChooseTeam()
        {
            ModalsManager.DisplayAskModal("Jeu en équipe", "La partie a été configurée pour jouer en équipe. Quelle équipe voulez-vous rejoindre ?", "Équipe bleue", "Équipe rouge", () =>
            {
                CurrentClient.TryJoinTeam("1"); 
            }, () =>
            {
                CurrentClient.TryJoinTeam("2");
            }, true, false, false, null);
        }

        /// <summary>
        /// Clears the pending notification match first, so a launch from a notification does not go
        /// on to that match. It then calls the RevealNotificationLaunchTransitionIfNeeded hook
        /// before the error is shown.
        /// </summary>
        public void NotWhitelistedPlayerUiUpdate(string errorMessage)
        {
            DiscardPendingNotificationMatch();
            RevealNotificationLaunchTransitionIfNeeded();
            // in addition to the original UI code, dismiss the progress modal because the big problem is not really for player
            ModalsManager.DisplayAskModal(errorMessage, true);
            ModalsManager.ProgressModal.Dismiss();
        }

        public virtual void AlreadyConnectedPlayerUiUpdate(string playerId)
        {
            // to be overridden
        }

        /// <summary>
        /// Uses the same sequence as NotWhitelistedPlayerUiUpdate. The licence number is shown
        /// between // markers in the text.
        /// </summary>
        public virtual void PlayerConnectionKoUiUpdate(string playerId)
        {
            DiscardPendingNotificationMatch();
            RevealNotificationLaunchTransitionIfNeeded();
            string message = "Connexion impossible : la personne correspondant au numéro de licence //" + playerId + "// n'a pas pu être trouvée par le serveur.\nVeuillez réessayer puis contactez la RenneTo si le problème persiste.";
            // in addition to the original UI code, dismiss the progress modal because the big problem is not really for player
            ModalsManager.DisplayAskModal(message, true);
            ModalsManager.ProgressModal.Dismiss();
        }
        
        /// <summary>
        /// Uses the same notification cleanup as the other connection failures. The update hint is
        /// appended only when OnlineVersionInfo.IsOlder(serverVersion, clientVersion) returns true.
        /// </summary>
        public void WrongOnlineVersionUiUpdate(string clientVersion, string serverVersion)
        {
            DiscardPendingNotificationMatch();
            RevealNotificationLaunchTransitionIfNeeded();
            string message = $"Connexion impossible : vous utilisez la version réseau //{clientVersion}// alors que le serveur utilise la version //{serverVersion}//.";
            if (OnlineVersionInfo.IsOlder(serverVersion, clientVersion))
            {
                message += "\n\nEssayez de mettre à jour ClassiJeu.";
            }
            // in addition to the original UI code, dismiss the progress modal because the big problem is not really for player
            ModalsManager.DisplayAskModal(message, true);
            ModalsManager.ProgressModal.Dismiss();
        }

        /// <summary>
        /// The base only shows the server's information message and skips null, empty or whitespace
        /// text. The other arguments are for overrides.
        /// </summary>
        public virtual void ConnectionToServerOkUiUpdate(bool isLocal, string liveMatchInProgressRoomId, bool isRennetoServerInMaintenance, string infoMessage)
        {
            if (!string.IsNullOrWhiteSpace(infoMessage))
            {
                ModalsManager.DisplayAskModal("Information", infoMessage, null, true);
            }
        }

        /// <summary>
        /// No sound or toast while a game is in progress, or for players that OnlineBotHelper.IsBot
        /// recognises.
        /// </summary>
        public virtual void NewRoomPlayerAddedUiUpdate(OnlinePlayer player)
        {
            if (!CurrentClient.IsGameInProgress && !OnlineBotHelper.IsBot(player.Id))
            {
                audioManager.TryPlayRoomJoinedSound();
                ShowToast(player.CompleteName + " a rejoint " + Connector.TheRoomString);
            }
        }
        
        /// <summary>
        /// Same in-game suppression as joins, but bots are not filtered here. The suffix tells this
        /// player when they have become the match admin.
        /// </summary>
        public virtual void PlayerLeftRoomUiUpdate(OnlinePlayer player, bool amINewRoomMaster)
        {
            if (!CurrentClient.IsGameInProgress)
            {
                audioManager.TryPlayRoomLeftSound();
                ShowToast(player.CompleteName + " a quitté " + Connector.TheRoomString + (amINewRoomMaster ? " (vous devenez admin du match)" : ""));
            }
        }
        
        /// <summary>
        /// Closes the join modal on entering a room. The title is only refreshed after a move into
        /// a clone room, where the virtual WindowTitle may give a different result.
        /// </summary>
        public virtual void PlayerEnteredInGameRoom(string gameRoomName, bool startsDirectly, bool movedToCloneRoom)
        {
            if (ModalsManager.IsJoinMatchModalDisplayed)
            {
                ModalsManager.JoinMatchModal.Dismiss();
            }

            if (movedToCloneRoom)
            {
                UpdateWindowTitle();
            }
        }

        public virtual void PreloadGameSceneForNotification()
        {
            // to be overridden
        }
        
        protected virtual void RevealNotificationLaunchTransitionIfNeeded()
        {
            // to be overridden
        }

        /// <summary>
        /// Setting MatchIdNotificationInfo to null on the platform layer drops the match that a
        /// notification asked to open.
        /// </summary>
        protected static void DiscardPendingNotificationMatch()
        {
            PlatformDependant.Get().MatchIdNotificationInfo = null;
        }
        
        public void PlayerLeftGameRoom()
        {
            // to be overridden
        }

        public virtual void SpecCurrentWordMessageReceived(string playerId)
        {
            // to be overridden
        }

        public virtual void TchatMessageReceived(TchatMessage message)
        {
            // to be overriden
        }
        
        public virtual void TchatBackupReceived()
        {
            // to be overriden
        }
        
        public virtual void PersistentGamePlayersInfosMessageReceived(string forfeitedPlayerId, bool resetScores)
        {
            // to be overriden
        }
        
        /// <summary>
        /// Same order as the connection failure handlers: drop the notification match, call the
        /// reveal hook, dismiss the progress modal, then show the error modal.
        /// </summary>
        public virtual void JoinBackupGameFailedMessageReceived(string errorMessage)
        {
            DiscardPendingNotificationMatch();
            RevealNotificationLaunchTransitionIfNeeded();
            ModalsManager.ProgressModal.Dismiss();
            string text = "La partie n'a pas pu être récupérée.\n" + errorMessage;
            ModalsManager.DisplayAskModal(text, true);
        }
        
        public virtual void JoinBackupGameSuccessedMessageReceived()
        {
            // to be overridden
        }
        
        public virtual void BackupGameProblemMessageReceived(string errorMessage)
        {
            // to be overridden
        }

        public void StartGameProblemMessageReceived(string errorMessage)
        {
            ModalsManager.DisplayAskModal(errorMessage, true);            
        }

        /// <summary>
        /// Static, and skipped when the connector is a server checker. TimeTool formats the delay
        /// in minutes and seconds.
        /// </summary>
        public static void ServerUpdateMessageReceived(int timeDelayMs)
        {
            if (!Connector.IsServerChecker)
            {
                string message = "Le serveur va être coupé dans " + TimeTool.FormatMsToMinSec(timeDelayMs, false, false) + " afin d'être mis à jour, //vous serez donc automatiquement déconnecté//.\n\nSi vous êtes en train de jouer une partie contre une personne, celle-ci sera ajournée.\nSi vous jouez une partie contre un robot en ligne, elle sera annulée.";
                ModalsManager.DisplayAskModal("Maintenance du serveur", message, null, true);
            }
        }

        public virtual void NewGameStartingReceived()
        {
            // to be overridden
        }

        /// <summary>
        /// Back uses this to decide whether there is a menu to close; subclasses with more menus
        /// extend it.
        /// </summary>
        protected virtual bool IsSomeMenuDisplayed => IsRightMenuPanelDisplayed;

        private bool IsRightMenuPanelDisplayed => rightMenuOverallPanel.activeInHierarchy;

        /// <summary>
        /// Skipped when the connector is a server checker. A toast is chosen only on mobile, and
        /// only when DisconnectedFromServerMessage is blank. With the base message, which announces
        /// the return to the main menu, a modal is used, and its OK action leaves the page.
        /// </summary>
        public virtual void ClientErrorWhileListeningMessages()
        {
            if (!Connector.IsServerChecker)
            {
                string disconnectedFromServerMessage = DisconnectedFromServerMessage;
                bool displayToast = PlatformTool.IsMobile && string.IsNullOrWhiteSpace(disconnectedFromServerMessage);
                // the toast is really ugly when other errors are simultaneously displayed so, show only one if mobile and self explanatory
                string disconnectMessage = "Vous avez été déconnecté(e) du serveur" + (Connector.DisconnectingForInactivity ? " après 2 heures d'inactivité" : "") + (displayToast ? "" : ("." + disconnectedFromServerMessage));
                // Example with the base message after an inactivity disconnect: the text is the
                // disconnection sentence, the two-hour inactivity suffix, a period, then the base
                // message on a new line.
                if (displayToast)
                {
                    ShowToast(disconnectMessage);
                }
                else
                {
                    ModalsManager.DisplayAskModal("Déconnexion", disconnectMessage, ClientErrorWhileListeningMessagesOkAction, true, false, false, DisconnectedFromServerModalId);
                }

                // On mobile the page is left at once, without waiting for OK; any modal that was
                // shown only informs the player.
                if (PlatformTool.IsMobile)
                {
                    ClientErrorWhileListeningMessagesOkAction();
                }
            }
        }

        public virtual void ServerErrorWhileListeningIncomingConnections()
        {
            // to be overriden
        }

        /// <summary>
        /// Resets the inactivity flag so a later disconnection is not reported as inactivity, then
        /// returns to the main menu through ClosePage.
        /// </summary>
        protected virtual void ClientErrorWhileListeningMessagesOkAction()
        {
            Connector.DisconnectingForInactivity = false;
            ClosePage();
        }

        /// <summary>
        /// Starts loading the main menu scene before the fade, so loading overlaps it.
        /// DoBeforeFinish and the scene activation run only in the fade callback, after the fade
        /// out. StartupPerformanceTracker marks bracket the preload start and the activation
        /// request.
        /// </summary>
        protected virtual void ClosePage()
        {
            AsyncOperation mainMenuSceneLoadOperation = ScenesTool.PreloadScene("MainMenuScene");
            StartupPerformanceTracker.Mark("main_menu_scene_preload_started");
            sceneTransitionManager.FadeOutTransition(() =>
            {
                DoBeforeFinish();
                StartupPerformanceTracker.Mark("main_menu_scene_preload_activation_requested");
                ScenesTool.ActivatePreloadedScene(mainMenuSceneLoadOperation, "MainMenuScene", false);
            }, true);
        }

        /// <summary>
        /// This is async void, so callers cannot await it and its exceptions are not returned to
        /// them. Teardown in DoBeforeFinish starts first, and the app closes only after
        /// Connector.ServerShutdownCompletion has finished.
        /// </summary>
        protected async void CloseApp()
        {
            DoBeforeFinish(true);
            await Connector.ServerShutdownCompletion;
            PlatformDependant.CloseApp();
        }

        /// <summary>
        /// Always logs old text into the debug file. Only when closing the app does it destroy an
        /// existing online server and then disconnect if still in online mode, in that order.
        /// </summary>
        protected virtual void DoBeforeFinish(bool closeApp = false)
        {
            FileTool.LogOldTextIntoDebugFile();
            
            if (closeApp)
            {
                // Note: it is strange but we need to destroy the online server
                if (!Connector.IsOnlineServerNull) Connector.DestroyOnlineServer();
                if (Connector.IsInOnlineMode) Connector.DisconnectFromOnlineServer();
            }
        }

        /// <summary>
        /// Appended after the disconnection sentence. An override returning blank text makes mobile
        /// show a toast instead of the modal.
        /// </summary>
        protected virtual string DisconnectedFromServerMessage => "\nVous allez être renvoyé vers le menu principal.";
        
        public virtual bool CanConsultAdditionalDictionaryInfo => true;

        /// <summary>
        /// Pass-through; every toast raised in this class goes through here with its optional flags
        /// and id.
        /// </summary>
        public void ShowToast(string message, bool notInvasive = false, bool isImportant = false, bool isVeryLong = false, string toastId = null)
        {
            toastManager.ShowToast(message, notInvasive, isImportant, isVeryLong, toastId);
        }
        
        /// <summary>
        /// Matchmaking games ignore botLevel, isDelayedGame and playersToInvite; the other path
        /// passes all of them on.
        /// </summary>
        protected virtual void ShowGameStartModal(ClassicClient client, int botLevel = 0, bool isDelayedGame = false, bool isMatchmakingGame = false, params IOnlinePlayer[] playersToInvite)
        {
            if (isMatchmakingGame)
            {
                ModalsManager.DisplayMatchmakingGameStartModal(client);
            }
            else
            {
                ModalsManager.DisplayLiveOrDelayedGameStartModal(client, botLevel, isDelayedGame, playersToInvite);
            }
        }

        protected virtual void UpdateDelayedGamesLayout()
        {
            // to be overriden
        }
        
        public virtual void EloUpdatedMessageReceived() 
        {
            // to be overridden
        }
        
        public virtual void CanBeDgOpponentMessageReceived(IOnlinePlayer player)
        {
            // to be overridden
        }

        public virtual void RoundEndedMessageReceived(bool wasMyTurnToPlay, int endedRoundNum)
        {
            // to be overridden
        }

        public virtual void CancelPreviousRoundMessageReceived(BaseRoundResult cancelledRoundResult)
        {
            // to be overridden
        }

        public virtual void ContestResultMessageReceived(int previousRoundNum)
        {
            // to be overridden
        }

        public virtual void AdditionalMinuteInfoMessageReceived(string playerId)
        {
            // to be overridden
        }

        public virtual void AskNewGameMessageReceived(string playerId)
        {
            // to be overridden
        }

        public virtual void DeclineNewGameMessageReceived(string playerId)
        {
            // to be overridden
        }
        
        public virtual void AskCancelGameMessageReceived(string opponentName)
        {
            // to be overridden
        }

        public virtual void LoggedAsLicencieOrNotLicenciedUiUpdate(string identifier, bool isNotLicencie)
        {
            // to be overridden
        }

        public virtual void SubscriptionPurchasedUiUpdate(string identifier)
        {
            // to be overridden
        }
        
        /// <summary>
        /// The dialog's closable flag is true only when this manager is a MenuUiManager. Its button
        /// calls the TryUnlockAppAfterFreeGames hook.
        /// </summary>
        public void ShowNoMoreFreeGamesDialog()
        {
            string text = "Vous avez joué vos 10 parties gratuites contre des robots.\nAbonnez-vous pour jouer autant que vous le souhaitez !";
            bool canCloseDialog = this is MenuUiManager;
            ModalsManager.StaticDisplayAskModal("Vous en voulez plus ?", text, "Tout débloquer", TryUnlockAppAfterFreeGames, canCloseDialog, true);
        }

        public virtual void TryUnlockAppAfterFreeGames()
        {
            // to be overridden
        }

        public virtual void PlayersListResponseMessageReceived(IEnumerable<SimpleEloPlayer> players)
        {
            // to be overridden
        }

        /// <summary>
        /// Fills the subclass dialog with the standard maintenance title and a text saying live and
        /// delayed online games are unavailable.
        /// </summary>
        protected void DisplayRennetoServerMaintenanceDialog()
        {
            DisplayRennetoServerMaintenanceDialog("Serveur en maintenance", "Les parties en ligne (en direct ou en différé) sont indisponibles pendant la maintenance.");
        }

        /// <summary>
        /// Returns true until the boolean preference under the key for this dialog type reads true,
        /// so each dialog stays showable until something sets that flag.
        /// </summary>
        public static bool CanExplanationDialogBeShowed(ExplanationDialogType explanationDialogType)
        {
            return !PlayerPrefsTool.GetBool(ExplanationDialogHelper.GetKey(explanationDialogType)); 
        }
        
        /// <summary>
        /// The base asserts. Only subclasses that override this may be asked to create a match.
        /// </summary>
        public virtual void CreateMatch(ClassicClient client, int botLevel = 0, bool isDelayedGame = false, bool isMatchmakingGame = false, params ClassicOnlinePlayer[] playersToInvite)
        {
            Tools.AssertTool.ShouldNotBeCalled();
        }
        
        public virtual void UpdateServerButton()
        {
            // to be overridden
        }

        public virtual void ModifyPlayerTimeReceived(int msOffset)
        {
            // to be overridden
        }

        public virtual void MatchIdMessageReceived()
        {
            // to be overridden
        }
        
        public virtual void StartPlayerCountdown(string playerId)
        {
            // to be overridden
        }
        
        public virtual void ResetPlayerTime()
        {
            // to be overridden
        }

        public virtual void ReconnectionTimeUpdated(int leftSeconds)
        {
            // to be overridden
        }

        public virtual void ReconnectionTimeEnded(OnlinePlayer player)
        {
            // to be overridden
        }

        /// <summary>
        /// Completes the form tied to the task first. For the two free-game tasks, the server count
        /// is raised by one and the local FreeGameToPlayNum can only grow: a server value of 3
        /// gives 4, so a local 2 becomes 4 while a local 5 stays 5.
        /// </summary>
        public virtual void AccountServerTaskSucceeded(AccountTaskType taskType, string email, string identifier, string password, string firstName, string lastName, bool storeInfo, int freeGamesPlayedNumber)
        {
            CompleteAccountFormRequest(taskType);
            if (taskType is AccountTaskType.NEW_FREE_GAME_STARTED or AccountTaskType.GET_FREE_GAMES_PLAYED_NUMBER)
            {
                // stored value + 1 as free game is registered in database now
                int freeGamesPlayedNum = freeGamesPlayedNumber + 1;
                SecurityTool.FreeGameToPlayNum = Math.Max(SecurityTool.FreeGameToPlayNum, freeGamesPlayedNum);
            }
        }

        /// <summary>
        /// Completes the form before reporting, so the form's request ends even when the task
        /// failed. The two free-game tasks are only logged, and task types not listed throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void AccountServerTaskFailed(string errorMessage, string identifier, AccountTaskType taskType, bool forceDisconnection = false)
        {
            CompleteAccountFormRequest(taskType);
            switch (taskType)
            {
                case AccountTaskType.CREATE_ACCOUNT:
                    string createAccountErrorMessage = "Une erreur est survenue lors de la création de votre compte : //" + errorMessage + "//\n\nVeuillez réessayer puis contactez la RenneTo si le problème persiste.";
                    ModalsManager.DisplayAskModal("Échec de création", createAccountErrorMessage, null, true);
                    break;
                case AccountTaskType.LOG_IN_AS_NOT_LICENCIE:
                case AccountTaskType.LOG_IN_AS_LICENCIE:
                    LicencieOrNotLicencieLogInError(errorMessage, identifier, taskType == AccountTaskType.LOG_IN_AS_NOT_LICENCIE);
                    break;
                case AccountTaskType.LOG_OUT:
                    AccountServerLogOutTaskFailed(errorMessage, forceDisconnection);
                    break;
                case AccountTaskType.SEND_VERIFICATION_EMAIL:
                    string sendVerificationErrorMessage = "Une erreur est survenue lors du renvoi de l'email de vérification : //" + errorMessage + "//\n\nVeuillez réessayer puis contactez la RenneTo si le problème persiste.";
                    ModalsManager.DisplayAskModal("Échec d'envoi d'email", sendVerificationErrorMessage, null, true);
                    break;
                case AccountTaskType.SEND_RESET_PASSWORD_EMAIL:
                    string sendResetPasswordErrorMessage = "Une erreur est survenue lors de l'envoi de l'email : //" + errorMessage + "//\n\nVeuillez réessayer puis contactez la RenneTo si le problème persiste.";
                    ModalsManager.DisplayAskModal("Échec d'envoi d'email", sendResetPasswordErrorMessage, null, true);
                    break;
                case AccountTaskType.NEW_FREE_GAME_STARTED:
                    Utils.Logger.Log("Error while new free game is registered on server. " + errorMessage); 
                    break;
                case AccountTaskType.GET_FREE_GAMES_PLAYED_NUMBER:
                    Utils.Logger.Log("Error while retrieving free games played number from server. " + errorMessage);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(taskType), taskType, null);
            }
        }

        /// <summary>
        /// For a non-licencie login, the account login modal, if present, clears its password
        /// field. For a licencie login, the player password modal clears it only while displayed,
        /// and is passed !PlatformTool.IsMobile.
        /// </summary>
        protected virtual void LicencieOrNotLicencieLogInError(string errorMessage, string identifier, bool isNotLicencie)
        {
            string logInErrorMessage = "Une erreur est survenue lors de la connexion" + (isNotLicencie ? " à votre compte" : "") + " : //" + errorMessage + "//\n\nVeuillez réessayer puis contactez la RenneTo si le problème persiste.";
            ModalsManager.DisplayAskModal("Échec de connexion", logInErrorMessage, null, true);
            if (isNotLicencie)
            {
                ModalsManager.AccountLoginModal?.ResetPasswordField();
            }
            else
            {
                if (ModalsManager.IsPlayerPasswordModalDisplayed)
                {
                    ModalsManager.PlayerPasswordModal.ResetPasswordField(!PlatformTool.IsMobile);
                }
            }
        }

        /// <summary>
        /// Only account creation, non-licencie login, verification email and reset email have a
        /// form to complete. The null-conditional calls skip modals that do not exist, and any
        /// other task type does nothing here.
        /// </summary>
        private static void CompleteAccountFormRequest(AccountTaskType taskType)
        {
            switch (taskType)
            {
                case AccountTaskType.CREATE_ACCOUNT:
                    ModalsManager.CreateAccountModal?.CompleteRequest();
                    break;
                case AccountTaskType.LOG_IN_AS_NOT_LICENCIE:
                case AccountTaskType.SEND_VERIFICATION_EMAIL:
                    ModalsManager.AccountLoginModal?.CompleteRequest();
                    break;
                case AccountTaskType.SEND_RESET_PASSWORD_EMAIL:
                    ModalsManager.AccountPasswordResetModal?.CompleteRequest();
                    break;
            }
        }

        /// <summary>
        /// The base only reports the error in a modal; overrides receive forceDisconnection as
        /// well.
        /// </summary>
        protected virtual void AccountServerLogOutTaskFailed(string errorMessage, bool forceDisconnection)
        {
            string logOutFailedErrorMessage = "La déconnexion de votre compte a échoué.\n\nErreur : " + errorMessage;
            ModalsManager.DisplayAskModal("Échec de déconnexion", logOutFailedErrorMessage, null, true);
        }
        
        /// <summary>
        /// Checks in order: connection, then maintenance, then pending acceptance. When offline, a
        /// MenuUiManager may take over through TryExecuteOnlineAction, with a retry of this same
        /// call. Only if that returns false is the not-connected modal shown.
        /// </summary>
        public void TryOpenDgGame(ClassicDgSimpleInfo dgInfo, string myId)
        {
            if (!Connector.IsOnlineClientConnected)
            {
                if (this is MenuUiManager menuUiManager && menuUiManager.TryExecuteOnlineAction(() => TryOpenDgGame(dgInfo, myId))) return;
            
                ModalsManager.DisplayAskModal("Vous n'êtes pas connecté(e) au serveur.", true);
                return;
            }

            if (CurrentClient.IsRennetoServerInMaintenance)
            {
                ModalsManager.DisplayAskModal("Serveur en maintenance", "La partie en différé ne peut pas être ouverte car le serveur est en maintenance.\n\nVeuillez réessayer un peu plus tard.", null, true);
                return;
            }

            if (dgInfo.IsWaitingForMyAcceptation(myId))
            {
                // Takes the first entry of Players and PlayersName as the inviter. Decline is the
                // first button and Accept the second, in the same order as the two actions that
                // follow.
                string inviterPlayerId = dgInfo.Players[0];
                string opponentName = dgInfo.PlayersName[0];
                ModalsManager.DisplayAskModal("Invitation reçue", "Acceptez ou déclinez l'invitation à jouer contre //" + opponentName + "//.", "Décliner", "Accepter", () => { DeclineGameButtonClicked(dgInfo.MatchId, inviterPlayerId); }, () => { AcceptGameButtonClicked(dgInfo.MatchId, inviterPlayerId); }, true, true, false, null);
            }
            else
            {
                // Closes the menu before opening, so it is not left over the game being loaded.
                CloseMenuLayout();
                OpenDgGame(dgInfo);
            }
        }
        
        /// <summary>
        /// The base retrieves the match as a Dg directly; TryOpenDgGame has already refused it
        /// during maintenance.
        /// </summary>
        protected virtual void OpenDgGame(ClassicDgSimpleInfo dgInfo)
        {
            RetrieveMatch(dgInfo.MatchId, true);
        }
        
        /// <summary>
        /// Shows the Dg progress modal and closes the menu before sending the acceptance to the
        /// server.
        /// </summary>
        private void AcceptGameButtonClicked(int matchId, string inviterPlayerId)
        {
            DisplayJoinBackupGameProgressModal(true);
            CloseMenuLayout();
            CurrentClient.AcceptDgInvitation(matchId, inviterPlayerId);
        }

        private static void DeclineGameButtonClicked(int matchId, string inviterPlayerId)
        {
            CurrentClient.DeclineDgInvitation(matchId, inviterPlayerId);
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps one handler per enabled manager,
        /// so a disabled or destroyed manager no longer intercepts quit requests.
        /// </summary>
        private void OnEnable()
        {
            Application.wantsToQuit += OnWantsToQuit;
        }
        
        private void OnDisable()
        {
            Application.wantsToQuit -= OnWantsToQuit;
        }
        
        /// <summary>
        /// Unity callback invoked when the user (or the OS) requests an application quit – window close,
        /// Alt+F4, taskbar "Exit", etc. Returning <c>false</c> cancels the quit so the app stays open;
        /// the user is then asked to confirm, and confirming closes the app.
        /// Returning <c>true</c> lets the quit proceed normally.
        /// </summary>
        private bool OnWantsToQuit()
        {
            // When the platform allows quitting, the quit goes ahead with no confirmation dialog.
            if (PlatformDependant.IsQuitAllowed)
            {
                return true;
            }

            TryToQuit(true);
            return false;
        }

        /// <summary>
        /// Refreshes the panel buttons through the hook before the panel is shown, so it never
        /// appears with stale buttons.
        /// </summary>
        public void OpenRightPanelButtonClicked()
        {
            TryUpdateRightMenuPanelButtonsLayout();
            DisplayRightMenuPanel(true);
        }
        
        public void CloseMenuPanelButtonClicked()
        {
            CloseRightMenuPanel();
        }
        
        public void CloseRightMenuPanel()
        {
            DisplayRightMenuPanel(false);
        }

        /// <summary>
        /// IsRightMenuPanelDisplayed reads back the state this sets, which decides whether Back
        /// closes the menu.
        /// </summary>
        private void DisplayRightMenuPanel(bool display)
        {
            rightMenuOverallPanel.SetActive(display);
        }

        protected virtual void TryUpdateRightMenuPanelButtonsLayout()
        {
            // to be overridden if needed
        }
    }
}
