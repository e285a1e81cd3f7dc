/*
 * Drives the game screen's main actions: the play, restart or menu button, Enter, Back and Space
 * keys, quit confirmations, starting a new game, validating a placed word, reloading a game in
 * progress, redrawing the board and switching the UI into its ended state. Key handlers and the
 * mobile play/skip button lead into ClickOnMainButton, which branches on TrainingManager.State to
 * the start dialog, word validation or a restart. Most entry points first check
 * CanInteractWithGameSession and return early otherwise, and modal callbacks check their
 * conditions again when they run, because the session can change while a modal is open. Reloading
 * replays finished rounds quietly while holding the client's player lock and state lock, then
 * either finalizes an ended game or restores the current round, and finally refreshes the board,
 * hand, menus and player layouts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClientServer;
using Board;
using Game;
using log = Utils.Logger;
using Modal;
using Platforms;
using ServerBackup;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using TalreLia.utils;

namespace Managers.UiManager
{
    public partial class GameUiManager : CommonUiManager
    {
        #region Actions Buttons

        /// <summary>
        /// Mobile uses its own play/skip state. On desktop the icon and the label are picked by the
        /// same two tests in the same priority: the menu button when ShouldDisplayMenuMainButton
        /// holds, restart when the game has ended, play otherwise. The icon and label choices must
        /// be changed together or they will disagree.
        /// </summary>
        private void UpdateValidateButtonState()
        {
            if (PlatformTool.IsMobile)
            {
                UpdateMobilePlayButtonState();
                return;
            }

            string iconFilepath = UiTool.GetIconFilepath(
                ShouldDisplayMenuMainButton ? "quit_game_button_background" :
                TrainingManager.State == global::Board.State.GAME_ENDED ? "restart_game_icon" : "play_icon");
            // For example, an ended game in a cloned room on desktop shows "Menu" with the quit
            // icon, while an ended game against a local bot shows "Rejouer" with the restart icon.
            string text = ShouldDisplayMenuMainButton ? "Menu" : TrainingManager.State == global::Board.State.GAME_ENDED ? "Rejouer" : "Jouer";
            PlayButton.SetText(text);
            PlayButton.SetIcon(iconFilepath);
        }

        /// <summary>
        /// True only on desktop, at the end of a game the user took part in (not spectating or
        /// waiting), when the room is cloned or the opponent is a non-local bot. Because &amp;&amp;
        /// binds tighter than ||, the bot test forms a single alternative to IsInClonedRoom. When
        /// true, the main button quits to the menu instead of restarting.
        /// </summary>
        private bool ShouldDisplayMenuMainButton
        {
            get
            {
                return PlatformTool.IsDesktop &&
                       IsTheEndOfGame &&
                       !CurrentClient.IsSpectatingOrWaitingForNewGame &&
                       (IsInClonedRoom ||
                        CurrentClient.IsAgainstBot && !CurrentClient.IsLocal);
            }
        }

        /// <summary>
        /// Mobile counterpart of ShouldDisplayMenuMainButton with the same conditions apart from
        /// the platform test, so the two must be kept in step when either one changes.
        /// </summary>
        private bool ShouldHideMobileMainButton
        {
            get
            {
                return PlatformTool.IsMobile &&
                       IsTheEndOfGame &&
                       !CurrentClient.IsSpectatingOrWaitingForNewGame &&
                       (IsInClonedRoom ||
                        CurrentClient.IsAgainstBot && !CurrentClient.IsLocal);
            }
        }

        private void UpdateCheckWordActionButton()
        {
            // The dictionary is available if the setting allows it, or whenever the user is not
            // actively playing: spectating or waiting, no game in progress, or the game has ended.
            var interactable = CanConsultDictionary;
            CheckWordButton.interactable = interactable;
        }

        private bool CanConsultDictionary
        {
            get { return CurrentClient.Settings.CanConsultDictionary || CurrentClient.IsSpectatingOrWaitingForNewGame || !CurrentClient.IsGameInProgress || TrainingManager.State == global::Board.State.GAME_ENDED; }
        }

        /// <summary>
        /// Thin wrapper; isPlayButton is forwarded unchanged to the button's own SetEnabled.
        /// </summary>
        private static void EnableActionButton(UiUtils.ActionButton button, bool enable, bool isPlayButton = false)
        {
            button.SetEnabled(enable, isPlayButton);
        }

        #endregion

        /// <summary>
        /// Without a usable game session, only a forced app close does anything, and only when no
        /// client exists. With a session, it asks for confirmation when required and then closes
        /// either the app or the page.
        /// </summary>
        protected override void TryToQuit(bool forceCloseApp = false)
        {
            // this == null uses Unity's overloaded equality, so it also catches a manager that has
            // already been destroyed. IsReturningToMenu stops a second quit from starting while
            // one is under way.
            if (this == null || IsReturningToMenu)
            {
                return;
            }

            if (!CanInteractWithGameSession)
            {
                if (forceCloseApp && CurrentClient == null)
                {
                    // consumed makes the close run at most once. The callback also re-checks that
                    // the manager still exists, is not already returning to the menu, and that no
                    // client appeared while the modal was open; otherwise it does nothing.
                    var consumed = false;
                    CommonUiManager.ShowSureToQuitModal("Voulez-vous quitter ClassiJeu ?", "Quitter", delegate
                    {
                        if (consumed || this == null || IsReturningToMenu || CurrentClient != null)
                        {
                            return;
                        }

                        consumed = true;
                        CloseApp();
                    });
                    // Brings the window to the front so that the confirmation modal is visible to
                    // the user.
                    PlatformDependant.Get().BringWindowToFront();
                }

                return;
            }

            // A plain return to the menu skips confirmation when ShouldConfirmReturnToMenu reports
            // nothing at stake. A forced close always goes through the modal.
            if (!forceCloseApp && !ShouldConfirmReturnToMenu)
            {
                ClosePage();
                return;
            }

            // The confirm action is passed through GuardGameAction together with a predicate that
            // always returns true. The action then either closes the app or closes the page,
            // depending on forceCloseApp.
            CommonUiManager.ShowSureToQuitModal(GetSureToQuitGameMessage(forceCloseApp), GetSureToQuitPositiveButtonText(forceCloseApp), GuardGameAction(delegate
            {
                if (forceCloseApp)
                {
                    CloseApp();
                    return;
                }

                ClosePage();
            }, () => true));
            if (forceCloseApp)
            {
                PlatformDependant.Get().BringWindowToFront();
            }
        }

        /// <summary>
        /// Confirmation is needed only for a live (non-delayed) game that is running, has not
        /// ended, is not adjourned, and in which the user plays rather than spectates.
        /// </summary>
        private bool ShouldConfirmReturnToMenu
        {
            get
            {
                return CanInteractWithGameSession &&
                       !GameSessionClient.IsDelayedGame &&
                       GameSessionClient.IsGameInProgressAndNotEnded &&
                       !GameSessionClient.IsGameAdjourned &&
                       !GameSessionClient.IsSpectatingOrWaitingForNewGame;
            }
        }

        /// <summary>
        /// For a non-forced quit from a delayed game, the button reads "Retour au menu", which
        /// matches the message chosen by GetSureToQuitGameMessage. Every other case uses "Quitter".
        /// </summary>
        private string GetSureToQuitPositiveButtonText(bool forceCloseApp)
        {
            if (forceCloseApp)
            {
                return "Quitter";
            }

            return GameSessionClient.IsDelayedGame ? "Retour au menu" : "Quitter";
        }

        private string GetSureToQuitGameMessage(bool forceCloseApp)
        {
            // Priority order: first the free-game warning while a free game is running, then the
            // delayed-game return-to-menu question for non-forced quits, then a generic quit
            // question naming either the app (forced) or the room string.
            if (CommonUiManager.Connector.IsPlayingFreeGames && GameSessionClient.IsGameInProgressAndNotEnded)
            {
                return $"Voulez-vous quitter le match ?\n\n{FreeGamesQuitOrCancelText}";
            }

            if (!forceCloseApp && GameSessionClient.IsDelayedGame)
            {
                return "Voulez-vous retourner au menu ?";
            }

            return "Voulez-vous quitter " + (forceCloseApp ? "ClassiJeu" : CommonUiManager.Connector.TheRoomString) + " ?";
        }

        private static string FreeGamesQuitOrCancelText
        {
            get
            {
                // At zero or fewer remaining free games, the text says this is the last one.
                // Otherwise TextTool.HandlePlural inserts the remaining count with "partie
                // gratuite" in the matching number.
                return "//Attention :// " + (SecurityTool.StillFreeGamesToPlayNumber <= 0 ? "cette partie est votre dernière partie gratuite." : $"il vous restera //{TextTool.HandlePlural(SecurityTool.StillFreeGamesToPlayNumber, "partie", "gratuite")}//.");
            }
        }

        protected override bool EnterKeyPressed(bool isCtrlKeyPressed)
        {
            var consumed = base.EnterKeyPressed(isCtrlKeyPressed);

            // The base handler gets the key first. Only if it did not consume the key and no menu
            // is open does Enter send a chat message being typed, or, outside pause, press the
            // validate button. Chat takes priority, so Enter while typing never plays a word.
            if (!consumed && CanInteractWithGameSession && !IsSomeMenuDisplayed)
            {
                if (IsEnteringTchatMessage)
                {
                    TchatLayout.TrySendMessage();
                    consumed = true;
                }
                else if (!IsGameInPause)
                {
                    // The Ctrl state is passed on because ClickOnMainButton restarts an ended game
                    // from the keyboard only when Ctrl is held.
                    TryClickOnValidateButton(isCtrlKeyPressed);
                    consumed = true;
                }
            }

            return consumed;
        }

        protected override bool BackKeyPressed()
        {
            // The branches run in order and each one returns true, so later branches never run:
            // Android phone suppression, then leaving a standalone replay, then swallowing Back
            // while typing chat, then cancelling the word being placed, and finally quitting.
            var consumed = base.BackKeyPressed();

            if (!consumed && CanInteractWithGameSession)
            {
                // During a running game on an Android phone with no modal open, Back is consumed
                // and has no effect.
                if (ShouldSuppressAndroidBackDuringGame)
                {
                    return true;
                }

                if (IsInReplay && !IsInInGameReplay)
                {
                    TryQuitReplay();
                    return true;
                }

                // Back is swallowed while a chat message is being typed; nothing else happens.
                if (IsEnteringTchatMessage)
                {
                    return true;
                }

                if (!IsGameInPause && TrainingManager.IsEnteringWord)
                {
                    TryCancelCurrentWordInsertionFromEscapeKey();
                    return true;
                }

                if (CanQuitGame)
                {
                    TryToQuit();
                    return true;
                }
            }

            return consumed;
        }

        /// <summary>
        /// Shared by BackKeyPressed and UpdateAndroidSystemGestureExclusion, so Back suppression
        /// and the edge gesture exclusion switch on and off under the same conditions.
        /// </summary>
        private bool ShouldSuppressAndroidBackDuringGame
        {
            get
            {
                return PlatformTool.IsAndroid &&
                       PlatformTool.IsPhone &&
                       CurrentClient != null &&
                       CurrentClient.IsGameInProgressAndNotEnded &&
                       !ModalsManager.IsSomeModalDisplayed;
            }
        }

        /// <summary>
        /// While suppression applies, the left screen edge over the board rect is excluded from
        /// system gestures. Otherwise the exclusion is cleared.
        /// </summary>
        private void UpdateAndroidSystemGestureExclusion()
        {
            if (ShouldSuppressAndroidBackDuringGame)
            {
                AndroidSystemGestureExclusion.SetLeftEdgeExclusion(BoardLayoutContainer.boardLayout.boardRectTransform, BoardLayoutContainer.boardLayout.canvas);
                return;
            }

            AndroidSystemGestureExclusion.Clear();
        }

        /// <summary>
        /// Marks the session as ending and increments HandTouchInsertionVersion, so any pending
        /// work that compares against the version sees a newer value. It then cancels the search
        /// token, if one exists, and clears the Android gesture exclusion set by
        /// UpdateAndroidSystemGestureExclusion.
        /// </summary>
        private void OnDestroy()
        {
            IsGameSessionEnding = true;
            HandTouchInsertionVersion++;
            SearchCts?.Cancel();
            AndroidSystemGestureExclusion.Clear();
        }

        private void TryCancelCurrentWordInsertionFromEscapeKey()
        {
            // Spectators and waiting users have no word of their own to cancel, so Escape does
            // nothing for them.
            if (!CurrentClient.IsSpectatingOrWaitingForNewGame)
            {
                TryCancelCurrentWordInsertion();
            }
        }

        private bool SpaceKeyPressed()
        {
            var consumed = false;

            // Open modals get Space first. Otherwise, outside pause, menus and chat typing, Space
            // toggles the direction of the word being entered. Returns false when nothing handled
            // the key.
            if (ModalsManager.IsSomeModalDisplayed)
            {
                ModalsManager.KeyPressed(KeyPressedType.Space);
                consumed = true;
            }
            else if (!IsGameInPause && !IsSomeMenuDisplayed && !IsEnteringTchatMessage)
            {
                TrySwitchWordDirection();
                consumed = true;
            }

            return consumed;
        }

        #region Leave game management

        protected bool CanQuitGame
        {
            get { return CanLeaveGame; }
        }

        public bool CanLeaveGame
        {
            // Leaving freely is allowed only with a session and when nothing is at stake: a
            // delayed game, no game in progress, an ended game, spectating or waiting, or a local
            // game.
            get { return CanInteractWithGameSession && (GameSessionClient.IsDelayedGame || !GameSessionClient.IsGameInProgress || TrainingManager.State == global::Board.State.GAME_ENDED || GameSessionClient.IsSpectatingOrWaitingForNewGame || GameSessionClient.IsLocal); }
        }

        #endregion

        #region Play Button Management

        private void PlaySkipMobileButtonClicked()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            // Play and Restart both go through ClickOnMainButton with fromEnterKey false, so the
            // restart branch runs without needing Ctrl. Skip goes to SkipButtonClicked, and any
            // other value throws.
            switch (GetMobilePlaySkipButtonState())
            {
                case MobilePlaySkipButtonState.Play:
                case MobilePlaySkipButtonState.Restart:
                    ClickOnMainButton(false);
                    return;
                case MobilePlaySkipButtonState.Skip:
                    SkipButtonClicked();
                    return;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void TryClickOnValidateButton(bool isCtrlKeyPressed)
        {
            // Enter acts only when the play button is enabled and no menu is open, matching what a
            // click would allow.
            if (!IsSomeMenuDisplayed && PlayButton.IsButtonEnabled)
            {
                ClickOnMainButton(true, isCtrlKeyPressed);
            }
        }

        protected override bool IsSomeMenuDisplayed
        {
            get
            {
                // Also counts the menus owned by menusManager, so the Enter and Space handlers
                // ignore input while any of those menus is open.
                return base.IsSomeMenuDisplayed ||
                       menusManager.IsSomeMenuDisplayed;
            }
        }

        /// <summary>
        /// After the state switch, the checks run in this order: the empty-board message or the
        /// not-your-turn dialog, then the unset-joker toast, then the ended-game restart or menu
        /// action, and otherwise word validation. Only the first matching case acts.
        /// </summary>
        private void ClickOnMainButton(bool fromEnterKey, bool isCtrlKeyPressed = false)
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            var client = GameSessionClient;
            var dialogDisplayed = false;
            // Only these states may reach the main button; IDLE means no game has started
            // yet, so the start dialog is shown instead.
            switch (TrainingManager.State)
            {
                case global::Board.State.SEARCHING_FOR_WORD:
                case global::Board.State.WORD_VALIDATED:
                case global::Board.State.GAME_ENDED:
                    break;
                case global::Board.State.IDLE:
                    // IDLE must mean the client has no game in progress; the assert checks that
                    // the state manager and the client agree.
                    AssertTool.AssertIsTrue(!client.IsGameInProgress);

                    ShowInitialStartGameDialog();
                    dialogDisplayed = true;
                    break;
                default:
                    AssertTool.ShouldNotBeCalled();
                    break;
            }

            if (!dialogDisplayed)
            {
                // No word is formed and letters are not being dropped: the player is told that
                // nothing is on the board if it is their turn, or that it is not their turn.
                if (TrainingManager.State == global::Board.State.SEARCHING_FOR_WORD && TrainingManager.CurrentWord == null && !TrainingManager.IsDroppingLetters)
                {
                    if (client.IsMyTurnToPlay)
                    {
                        CommonUiManager.ModalsManager.DisplayAskModal("Vous n'avez aucun mot entré sur le plateau.", true, false, false);
                    }
                    else
                    {
                        ShowNotYourTurnToPlayDialog();
                    }

                    return;
                }

                // A formed word with a joker whose letter is not chosen gets a toast instead of
                // validation.
                if (TrainingManager.State == global::Board.State.SEARCHING_FOR_WORD && TrainingManager.IsSomeJokerTileNotSet(Board))
                {
                    DisplaySpecifyJokerToast();
                    return;
                }

                if (TrainingManager.State == global::Board.State.GAME_ENDED)
                {
                    // From Enter, an ended game restarts only when Ctrl is held; a click or the
                    // mobile button (fromEnterKey false) always proceeds. For example, plain Enter
                    // after the game ends does nothing.
                    if (!fromEnterKey || isCtrlKeyPressed)
                    {
                        // Where the button shows "Menu", pressing it quits instead of restarting.
                        if (ShouldDisplayMenuMainButton)
                        {
                            TryToQuit();
                            return;
                        }

                        // Replay mode is left first when restarting from inside a replay.
                        if (IsInReplay)
                        {
                            QuitReplay();
                        }

                        ClickOnRestartGameButton();
                    }
                }
                else
                {
                    TryValidateWord();
                }
            }
        }

        private void ClickOnRestartGameButton()
        {
            TryStartNewGame();
        }

        private void TryStartNewGame()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            var client = GameSessionClient;
            // Validity is captured before the modal opens. The confirm callback runs only while
            // isCurrentAction() still returns true, and it then increments GameActionVersion
            // before acting.
            var isCurrentAction = CaptureGameActionValidity(true);
            // Everything below runs only when TryDisplayMaintenanceMessage returns true for
            // creating a match; on false nothing more happens here.
            if (CommonUiManager.TryDisplayMaintenanceMessage(client.Settings.IsRanked, GlobalMatchAction.CREATE, client.IsDelayedGame))
            {
                string confirmMessage;
                if (CommonUiManager.Connector.IsPlayingFreeGames)
                {
                    // Free-game players are offered a game against the same robot with the
                    // remaining count. When none remain, they get the no-more-free-games dialog
                    // and no confirmation modal.
                    if (SecurityTool.StillFreeGamesToPlay)
                    {
                        confirmMessage = "Voulez-vous commencer une partie contre le même robot ?\nIl vous reste /" + "/" + TextTool.HandlePlural(SecurityTool.StillFreeGamesToPlayNumber, "partie", "gratuite") + "/" + "/" + ".";
                    }
                    else
                    {
                        ShowNoMoreFreeGamesDialog();
                        return;
                    }
                }
                else
                {
                    confirmMessage = $"Voulez-vous {(client.IsDelayedGame ? "commencer une nouvelle partie contre le même adversaire" : "proposer une nouvelle partie")} ?";
                }

                // The button reads "Commencer" for delayed or free games, which start directly,
                // and "Proposer" for live games, which the opponent must accept.
                var positive = client.IsDelayedGame || CommonUiManager.Connector.IsPlayingFreeGames ? "Commencer" : "Proposer";

                ModalsManager.DisplayAskModal("Nouvelle partie", confirmMessage, null, positive, null, delegate
                {
                    if (!isCurrentAction())
                    {
                        return;
                    }

                    GameActionVersion++;
                    // Delayed games restart at once through RestartNewDg. Live games send a
                    // proposal through AskNewGame.
                    if (client.IsDelayedGame)
                    {
                        client.RestartNewDg();
                    }
                    else
                    {
                        AskNewGame();
                    }
                }, true, true, false, AskNewGameConfirmationModalId);
            }
        }

        private void AskNewGame()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            // The persistent progress modal is shown before the request is sent, so it is already
            // up whatever reply arrives.
            ModalsManager.ProgressModal.InitAndDisplayTenacious("Demande de nouvelle partie", "La proposition de nouvelle partie a été envoyée, en attente de la réponse de l'adversaire...");

            CloseMenuLayout();
            GameSessionClient.RequestStartNewGame();
        }

        /// <summary>
        /// A play out of turn gets a dialog. Validation proceeds only when CanSubmitRoundAction
        /// holds and the maintenance check lets the match continue.
        /// </summary>
        private void TryValidateWord()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            var client = GameSessionClient;
            if (!client.IsMyTurnToPlay)
            {
                // Not your turn...
                ShowNotYourTurnToPlayDialog();
                return;
            }

            if (CanSubmitRoundAction)
            {
                AssertTool.AssertIsTrue(TrainingManager.State == global::Board.State.SEARCHING_FOR_WORD);

                if (CommonUiManager.TryDisplayMaintenanceMessage(client.Settings.IsRanked, GlobalMatchAction.CONTINUE, client.IsDelayedGame))
                {
                    TryValidateWordAndAskConfirmation();
                }
            }
        }

        /// <summary>
        /// Checks run in order and only the first failure is reported: opponent has not yet drawn
        /// letters, bad anchoring, malformed letters, unset joker, then too many letters. Only when
        /// all of them pass is the word validated, and no modal is shown in that case.
        /// </summary>
        private void TryValidateWordAndAskConfirmation()
        {
            if (!CanSubmitRoundAction)
            {
                return;
            }

            var client = GameSessionClient;
            var settings = client.GameSettings;

            var word = TrainingManager.CurrentWord;
            var isWordCorrectlyAnchored = TrainingManager.IsCorrectlyAnchored(false);
            // Copied into a new list, so the words that are checked and sent cannot change if
            // TrainingManager's collection changes afterwards.
            var notExistingWords = new List<string>(TrainingManager.NotExistingWords);

            string displayModalMessage = null;
            if (!client.HasOtherPlayerDrawnLetters)
            {
                displayModalMessage = "Veuillez attendre que l'adversaire ait choisi ses lettres pour jouer.";
            }
            else if (!isWordCorrectlyAnchored)
            {
                displayModalMessage = "Votre mot n'est pas placé correctement.";
            }
            else if (word == null && TrainingManager.IsDroppingLetters)
            {
                displayModalMessage = "Votre mot est malformé.";
            }
            else if (word != null && word.ContainsNotSetJoker())
            {
                displayModalMessage = "La lettre d'au moins un joker n'est pas spécifiée.";
            }
            else if (TrainingManager.IsLettersNumberInvalid(settings.MaxPlayedLettersNumber, word))
            {
                // For example, with MaxPlayedLettersNumber set to 7, a longer word is refused with
                // a message naming 7 and the mode's display name.
                displayModalMessage = "Vous ne pouvez pas proposer des mots de plus de " + settings.MaxPlayedLettersNumber + " lettres en partie " + settings.GetDisplayName(false, false) + ".";
            }
            else
            {
                AssertTool.AssertNotNull(word);

                ValidateClassicWord(word, notExistingWords);
            }

            if (displayModalMessage != null)
            {
                // Display error modal.
                CommonUiManager.ModalsManager.DisplayAskModal(displayModalMessage, true, false, false);
            }
        }


        private void ValidateClassicWord(NewWord word, List<string> notExistingWords)
        {
            // Returns silently if submission is no longer possible or the word is not
            // TrainingManager.CurrentWord any more.
            if (!CanSubmitRoundAction || word == null || word != TrainingManager.CurrentWord)
            {
                return;
            }

            var client = GameSessionClient;
            var performValidation = true;
            // Without manual contest, unknown words block validation and are listed in a modal.
            // With manual contest, the word is sent anyway, with the unknown words attached, or
            // null when there are none.
            if (!client.IsContestManual && notExistingWords.Any())
            {
                // Word(s) does not exist...
                performValidation = false;
                CommonUiManager.ModalsManager.DisplayAskModal(GetInvalidWordsText(notExistingWords, true), true, false, false);
            }

            if (performValidation)
            {
                var myClientIsPlaying = !client.IsSpectatingOrWaitingForNewGame;
                // EndMyRound runs for spectators too, and the id it returns is passed with the
                // validation. Only a playing client disables its buttons and sends the word.
                var nextId = EndMyRound(myClientIsPlaying);

                if (myClientIsPlaying)
                {
                    // The buttons are disabled before the send, so no second submission can be
                    // started from them while the validation is pending.
                    EnableMainActionButton(false);
                    EnableSwitchLettersButton(false);

                    client.ValidateWord(word, nextId, client.IsContestManual && notExistingWords.Any() ? notExistingWords : null);
                }
            }
        }

        private void DisplaySpecifyJokerToast()
        {
            ShowToast("Cliquez sur le(s) joker(s) pour spécifier leur lettre", PlatformTool.IsDesktop);
        }


        private void ShowInitialStartGameDialog()
        {
            // On mobile, a non-master in a delayed game first sees the settings summary, and the
            // start dialog is then stacked above it. Every other case shows the start modal
            // directly.
            if (Tools.PlatformTool.IsMobile && CurrentClient.IsDelayedGame && !CurrentClient.IsRoomMaster)
            {
                ShowDgSettingsInfoDialog();

                // The start game dialog must be display on top of the last dialog (stacked)
                TryDisplayStartGameDialogOverDialogs();
            }
            else
            {
                ShowGameStartModal(CurrentClient, 0, CurrentClient.IsDelayedGame, false);
            }
        }

        private void ShowDgSettingsInfoDialog()
        {
            var settings = CurrentClient.GameSettings;

            // Combines the delayed marker, the full mode text, and the ranked or non-ranked status
            // into one sentence. The bonus and ODS lines below are appended to it.
            var confirmMessage = "Vous allez jouer une partie " + (CurrentClient.IsDelayedGame ? "en différé " : "") + "//" + GameSettings.GetGameModeCompleteDisplayText(settings, CurrentClient.IsJokerGame, false, true) + "// " + (!CurrentClient.Settings.IsRanked ? "non-" : "") + "classée.";

            // Bonuses are listed only when they differ from the default for the current maximum
            // letter count.
            if (!settings.ScrabbleBonusValues.Equals(ScrabbleBonusValues.DefaultAllBonusValue, settings.MaxPlayedLettersNumber))
            {
                // Scrabble bonus.
                confirmMessage += "\n    - Primes : " + settings.ScrabbleBonusValues.ToDisplayableString(settings.MaxPlayedLettersNumber);
            }

            // The ODS line is added when the current date is both before a fixed year and after
            // Constants.LastOdsVersionAdditionDate, or when the client's ODS number differs from
            // the compared value; && binds tighter than ||.
            if (DateTime.Now.Date.Year < 2024 && DateTime.Now.Date > Constants.LastOdsVersionAdditionDate || CurrentClient.OdsNum != 9)
            {
                confirmMessage += "\n    - ODS " + CurrentClient.OdsNum;
            }

            // The button starts the game through BeginGameFromStartDialog with the client's
            // current container and chrono options, passing !IsDelayedGame as the last flag.
            CommonUiManager.ModalsManager.DisplayAskModal("Mode de jeu", confirmMessage, CurrentClient.IsDelayedGame ? "Jouer" : "Je suis prêt(e)", () => { BeginGameFromStartDialog(CurrentClient.CurrentContainer, CurrentClient.ChronoOptions, false, !CurrentClient.IsDelayedGame); });
        }

        /// <summary>
        /// Info-only variant for a joined game: the same summary is built, but the modal has no
        /// start action.
        /// </summary>
        private static void ShowDgGameSettingsInfoDialog()
        {
            var settings = CurrentClient.GameSettings;

            var confirmMessage = "Vous avez rejoint une partie //" + GameSettings.GetGameModeCompleteDisplayText(settings, CurrentClient.IsJokerGame, false, true) + "// " + (!CurrentClient.Settings.IsRanked ? "non-" : "") + "classée.";

            if (!settings.ScrabbleBonusValues.Equals(ScrabbleBonusValues.DefaultAllBonusValue, settings.MaxPlayedLettersNumber))
            {
                // Scrabble bonus.
                confirmMessage += "\n    - Primes : " + settings.ScrabbleBonusValues.ToDisplayableString(settings.MaxPlayedLettersNumber);
            }

            if (DateTime.Now.Date.Year < 2024 && DateTime.Now.Date > Constants.LastOdsVersionAdditionDate || CurrentClient.OdsNum != 9)
            {
                confirmMessage += "\n    - ODS " + CurrentClient.OdsNum;
            }

            CommonUiManager.ModalsManager.DisplayAskModal("Mode de jeu", confirmMessage);
        }

        public bool IsFirstRound
        {
            get { return Board.FirstRound; }
        }

        #endregion

        #region Reload Game Management

        private void LoadInProgressClassicGame()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            var client = GameSessionClient;
            try
            {
                // Begins the game UI from the stored container, with the reload flag set to true.
                // Interaction is then checked again, and rounds are loaded only if the session is
                // still usable.
                BeginGameFromStartDialog(client.CurrentContainer, client.ChronoOptions, true, !client.IsDelayedGame);
                if (!CanInteractWithGameSession)
                {
                    return;
                }

                LoadClassicRoundsQuietly();
            }
            catch (Exception e)
            {
                // On any failure the error is logged, the session is ended, and ClosePage is
                // deferred to the next frame through a named one-shot instead of being called
                // inside the catch.
                log.Log("LoadInProgressClassicGame ERROR: " + e);

                // Tries to remove stored boards to avoid to reload a wrong match at second time.
                if (client.IsLocal && client.IsAgainstBot)
                {
                    LocalServerBackup.DeleteMatchBackup(client.BotOpponent);
                }

                EndGameSession();
                NextFrameHelper.RunOnce(this, "close_page_after_game_load_failure", ClosePage);
            }
        }

        private void LoadClassicRoundsQuietly()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            var client = GameSessionClient;
            // Both locks are held for the whole rebuild, players first and then game state, so
            // other code taking both locks should use the same order.
            lock (client.GameRoomPlayers)
            {
                lock (client.GameStateChangeLock)
                {
                    // Finished rounds are replayed starting at 1. While the server waits for this
                    // client to be ready, the current round number counts as finished too. For
                    // example, CurrentPlayedRoundNum 5 replays rounds 1 to 4 normally, or 1 to 5
                    // while the server waits.
                    for (int roundIndex = client.CurrentPlayedRoundNum - (client.IsServerWaitingForUsToBeReady ? 0 : 1), loopIndex = 1; loopIndex <= roundIndex; loopIndex++)
                    {
                        HandleClassicEndedRoundQuietly(loopIndex);
                    }

                    // For an ended game, the final hand is restored quietly and the ended state is
                    // applied. CheckEndGame gets endedJustNow true, so GameEndedJustNow also runs
                    // on reload. Otherwise the running round's timer and pause state are restored.
                    if (client.IsGameEnded)
                    {
                        FillHand(true);
                        CheckEndGame(true, false);
                        GameEndedReceived(false);
                    }
                    else
                    {
                        HandleClassicCurrentRoundQuietly();
                    }

                    // All visible parts are refreshed once after the quiet replay, still inside
                    // the locks.
                    UpdateBoardUi();
                    UpdateHandUi();
                    UpdateMoreMenuItemsLayout();
                    UpdateHandReliquate();
                    ResetPlayersLayout();
                }
            }
        }

        private void ResetPlayersLayout()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            var client = GameSessionClient;
            // Before the game starts, the pre-match players are shown; during it, the players in
            // turn order. For a delayed game that has not started, only the entry whose Id equals
            // client.PlayerId is kept.
            IEnumerable<OnlinePlayer> players = !client.IsGameInProgress ? client.PreMatchPlayers : client.GamePlayersSortedByTurnToPlay;
            if (client.IsDelayedGame && !client.IsGameInProgress)
            {
                players = players.Where(player => player?.Id == client.PlayerId);
            }

            ClassicPlayersLayout.ResetLayout(client, players, playerId => TryShowRoadMapDialog(playerId));
            UpdateClassicPlayerAllLayoutsTimeAndHighlight();
        }

        private void UpdateClassicPlayerAllLayoutsTimeAndHighlight()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            var client = GameSessionClient;
            string highlightedPlayerId = null;
            // Each player's time is updated. The ??= keeps the first player accepted by
            // ShouldHighlightPlayer, in the order of PersistentGamePlayersInfos.Values, while
            // later iterations still update times.
            foreach (var persistentGamePlayerInfo in client.PersistentGamePlayersInfos.Values)
            {
                UpdateClassicPlayerLayoutTime(persistentGamePlayerInfo.Id);

                highlightedPlayerId ??= ShouldHighlightPlayer(persistentGamePlayerInfo.Id) ? persistentGamePlayerInfo.Id : null;
            }

            // Mobile falls back to highlighting the local client when nobody matches; desktop
            // passes null.
            if (highlightedPlayerId == null && PlatformTool.IsMobile)
            {
                highlightedPlayerId = client.Id;
            }

            ClassicPlayersLayout.HighlightPlayer(highlightedPlayerId);
        }

        private bool ShouldHighlightPlayer(string playerId, int replayRoundNumber = 0)
        {
            return CanInteractWithGameSession && GameSessionClient.ShouldHighlightPlayer(playerId, replayRoundNumber);
        }

        private void UpdateMoreMenuItemsLayout()
        {
            if (!CanInteractWithGameSession)
            {
                return;
            }

            TryUpdateRightMenuPanelButtonsLayout();
            // The context menu is refreshed only off mobile, and only when it is open.
            if (!PlatformTool.IsMobile && menusManager.IsContextMenuDisplayed)
            {
                // Update more context menu depending on availability.
                menusManager.UpdateContextMenu(this);
            }
        }

        #endregion

        #region Board Management

        public void UpdateBoardUi()
        {
            // A null set means every tile is redrawn.
            UpdateBoardUi(squaresToUpdate: null);
        }

        public void UpdateBoardUi(Square currentSquare)
        {
            // Builds a one-element set from a Square made from currentSquare, so only that tile is
            // redrawn.
            ISet<Square> squaresToUpdate = new HashSet<Square>();
            squaresToUpdate.Add(new Square(currentSquare));

            UpdateBoardUi(squaresToUpdate);
        }

        private void UpdateBoardUi(IEnumerable squaresToUpdate)
        {
            // Null redraws the whole 15×15 grid. Otherwise only valid squares are redrawn. Items
            // are cast to Square, so an entry of another type throws InvalidCastException.
            if (squaresToUpdate == null)
            {
                for (var lineIndex = 0; lineIndex < 15; lineIndex++)
                {
                    for (var colIndex = 0; colIndex < 15; colIndex++)
                    {
                        BoardLayoutContainer.boardLayout.UpdateTile(Board, lineIndex, colIndex, GetDisplayedUserWordCurrentSquare(), GetForcedSquareTileColor(lineIndex, colIndex));
                    }
                }
            }
            else
            {
                foreach (var obj in squaresToUpdate)
                {
                    var square = (Square)obj;
                    if (square.IsValid)
                    {
                        BoardLayoutContainer.boardLayout.UpdateTile(Board, square.LineIndex, square.ColIndex, GetDisplayedUserWordCurrentSquare(), GetForcedSquareTileColor(square.LineIndex, square.ColIndex));
                    }
                }
            }
        }

        #endregion

        #region End Game Management

        private void CheckEndGame(bool endedJustNow,bool forceEndGame)
        {
            // Acts when the game is over or forceEndGame is set. It enters the ended state, runs
            // the one-time end steps only when endedJustNow is true, and then refreshes the end
            // UI.
            if (IsTheEndOfGame | forceEndGame)
            {
                TrainingManager.SetGameEndedState();

                if (endedJustNow)
                {
                    GameEndedJustNow();
                }

                UpdateEndGameUi();
            }
        }

        public void GameEndedButtonClicked()
        {
            TryShowRoadMapDialog();
        }

        private void GameEndedJustNow()
        {
            DisableDesktopSortAndShuffleButtons();

            // Disable a neutral but not authorized buttons.
            UpdateActionsButtons(false, !CurrentClient.IsSpectatingOrWaitingForNewGame);

            lastEnteredWordLayout.SetLayoutVisibility(VisibilityType.GONE);
            UpdatePlayersLayout(false);

            // IsScoreConsequentEnough returns true, so each call increments the stored counter,
            // for example from 3 to 4, including the call made on reload of an ended game.
            if (IsScoreConsequentEnough)
            {
                var gameWithConsequentScoreNumber = PlayerPrefsTool.GetInt("GAME_WITH_CONSEQUENT_SCORE_NUMBER_KEY");
                PlayerPrefsTool.SetInt("GAME_WITH_CONSEQUENT_SCORE_NUMBER_KEY", gameWithConsequentScoreNumber + 1);
            }
        }

        private void TryUpdateEndGameUi()
        {
            if (IsTheEndOfGame)
            {
                UpdateEndGameUi();
            }
        }

        private void UpdateEndGameUi()
        {
            // Shared by the first end and later refreshes. The "game ended" button is hidden while
            // a replay is shown.
            SetGameEndedTextViewVisible(!IsInReplay);

            // The replay mode.
            UpdateReplayButtons();
            UpdateValidateButtonState();

            UpdateSpectateLayoutVisibility();

            DisableDesktopSortAndShuffleButtons();

            // Enabled neutral but not authorized buttons.
            UpdateActionsButtons(false, !CurrentClient.IsSpectatingOrWaitingForNewGame && !IsInClonedRoom || ShouldDisplayMenuMainButton);

            ResetScoresLayoutHighlight();

            UpdateReplayLayoutVisibility();
        }

        private void UpdateGameEndedTextView()
        {
            SetGameEndedTextViewVisible(IsTheEndOfGame && !IsInReplay);
        }

        private void SetGameEndedTextViewVisible(bool visible)
        {
            GameEndedButton.gameObject.SetActive(visible);
        }

        private static bool IsScoreConsequentEnough
        {
            get { return true; }
        }

        #endregion

        /// <summary>
        /// Only the server-provided hand is applied, and only when it is known and differs from the
        /// current one, so repeated calls with the same letters change nothing.
        /// </summary>
        private void FillHand(bool quietly = false)
        {
            // Update hand with new hand (client game can be restored with no chance to get last hand)
            if (CurrentClient.CurrentPersonalHandLetters != null && !HandLetters.ContainsSameLetters(CurrentClient.CurrentPersonalHandLetters))
            {
                HandLettersChanged(CurrentClient.CurrentPersonalHandLetters,quietly);
            }
        }

        private void HandleClassicCurrentRoundQuietly()
        {
            // Runs only if the round start time is known or no chrono is used, so
            // StartRoundTimeMs.Value is read only when UseChrono is true and a value exists.
            if (CurrentClient.StartRoundTimeMs.HasValue || !CurrentClient.UseChrono)
            {
                // Remaining time is the player's left time minus the time elapsed since the round
                // started, or 0 without a chrono; round 1 adds the pre-game countdown. For
                // example, 60000 ms left, 10000 ms elapsed and GameStartAfterSec 5 give 55000 ms.
                int durationTimeMs = !CurrentClient.UseChrono ? 0 : CurrentClient.LeftTimeMsForCurrentPlayer - ((int)(StopwatchUtils.CurrentTickTimeMillis() - CurrentClient.StartRoundTimeMs.Value));
                if (CurrentClient.CurrentPlayedRoundNum == 1)
                {
                    durationTimeMs += GameStartAfterSec * 1000;
                }

                // Without a chrono, the player time is int.MaxValue, so the countdown branch below
                // can never be taken.
                var playerTimeMs = !CurrentClient.UseChrono ? int.MaxValue : CommonUiManager.StoredTimeSettings.PlayerTime * 1000;
                // On round 1, without the additional minute, a remaining time above the full
                // player time means the start countdown is still running, and only the excess is
                // counted down. For example, 65000 ms against a 60000 ms player time gives a 5000
                // ms countdown.
                if (CurrentClient.CurrentPlayedRoundNum == 1 && !CurrentClient.AdditionalMinuteCurrentlyTriggered && durationTimeMs > playerTimeMs)
                {
                    // Game not start yet (additional minute) / end of the stage.
                    StartOnlineGameCountDown(durationTimeMs - playerTimeMs);
                }
                else
                {
                    StartNextRoundReceived(durationTimeMs, CurrentClient.IsServerWaitingForUsToBeReady);
                }

                // Live games handle adjournment, disconnected players, or a spectator's pending
                // request, each pausing the game with its own modal. Delayed games only restore a
                // pending cancel.
                if (!CurrentClient.IsDelayedGame)
                {
                    if (CurrentClient.IsGameAdjourned)
                    {
                        PauseGame(false);

                        if (CurrentClient.IsLocal && CurrentClient.IsAgainstBot)
                        {
                            // The play against local bot is restored...
                            ModalsManager.ProgressModal.InitAndDisplay("En attente", "Veuillez patienter pendant la préparation du robot...");
                        }
                        else
                        {
                            // me against a friend... We just need to wait for him to come.
                            // Just display a message box, the game will continue pretty quickly and without my action...
                            CommonUiManager.ModalsManager.DisplayAskModal("Partie ajournée", "La partie est ajournée, elle reprendra dès que toutes les personnes en jeu y seront connectées.", "Retourner au menu", new Action(ClosePage), false, false, false, AdjournedGameWillContinueInfoModalId);
                        }
                    }
                    else if (CurrentClient.AreThereDisconnectedPlayers)
                    {
                        // The game is paused before the reconnection modal is shown and the
                        // spectator reconnection countdown is started.
                        PauseGame(false);
                        
                        DisplayWaitForOtherPlayerReconnectionModal();
                        CurrentClient.TryStartSpecWaitReconnectionTimeCountdown();
                    }
                    else if (CurrentClient.IsSpectating)
                    {
                        // NONE leaves the game running; CANCEL and ADJOURN pause it and show the
                        // matching dialog; any other value throws.
                        switch (CurrentClient.AskingGameFutureState)
                        {
                            case AskingOnlineGameFutureState.NONE:
                                break;
                            case AskingOnlineGameFutureState.CANCEL:
                                PauseGame(false);
                                ShowAskCancelGameDialog();
                                break;
                            case AskingOnlineGameFutureState.ADJOURN:
                                PauseGame(false);
                                ShowAdjournGameDialog();
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
                else
                {
                    if (CurrentClient.AskingGameFutureState == AskingOnlineGameFutureState.CANCEL)
                    {
                        // The player who asked for the cancel sees a progress modal while waiting;
                        // the other player gets the cancel dialog.
                        if (CurrentClient.DidIAskForDgCancel)
                        {
                            ShowAskCancelGameProgressModal(CurrentClient.IsDelayedGame);
                        }
                        else
                        {
                            ShowAskCancelGameDialog();
                        }
                    }
                }
            }
        }


        #region Waiting for game in foreground countdown management

        private void DisplayWaitForOtherPlayerReconnectionModal()
        {
            // Spectators get a return-to-menu button that closes the page. Players get no button
            // and must wait in the modal.
            var spectating = CurrentClient.IsSpectating;
            ModalsManager.ProgressModal.InitAndDisplay("Déconnexion", GetWaitForReconnectModalTimeText(ClientServer.Connector.TimeToReconnectSeconds), spectating ? "Retourner au menu" : null, spectating ? new Action(ClosePage) : null);
        }

        #endregion
    }
}
