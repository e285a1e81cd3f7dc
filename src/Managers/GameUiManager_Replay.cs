/*
 * Drives the replay of a game's rounds and the desktop spectate panel. Going back resets the
 * replay with InitReplay(true) and steps forward round by round to the target. Going forward
 * increments ReplayRoundNumber and applies one round, and nested steps skip the UI refresh so it
 * runs once at the end. QuitReplay steps through the remaining rounds with the leaving flag, which
 * inserts each round's own word, then sets ReplayRoundNumber to 0. The class also follows another
 * player's rack, fills the round history list and runs a cancellable background top-words search
 * whose token lives in SearchCts.
 */
using ClientServer;
using Tools;
using UnityEngine;
using UnityEngine.UI;
using UiUtils;
using Utils;
using Board;
using System.Collections.Generic;
using System.Linq;

namespace Managers
{
    namespace UiManager
    {
        public partial class GameUiManager : CommonUiManager
        {
            /// <summary>
            /// Use currently selected button
            /// </summary>
            public Button FastBackwardReplayButton => !PlatformTool.IsMobile ? fastBackwardReplayButton : mobileFastBackwardReplayButton;
            /// <summary>
            /// Use currently selected button
            /// </summary>
            public Button BackwardReplayButton => !PlatformTool.IsMobile ? backwardReplayButton : mobileBackwardReplayButton;
            /// <summary>
            /// Use currently selected button
            /// </summary>
            public Button ForwardReplayButton => !PlatformTool.IsMobile ? forwardReplayButton : mobileForwardReplayButton;
            /// <summary>
            /// Use currently selected button
            /// </summary>
            public Button FastForwardReplayButton => !PlatformTool.IsMobile ? fastForwardReplayButton : mobileFastForwardReplayButton;

            /// <summary>
            /// Fonction si on veut intercepter l'appui sur la touche flèche vers la gauche du clavier
            /// </summary>
            private void TryGoToFirstReplayRoundLeftArrow()
            {
                // Each keyboard shortcut fires only when the matching on-screen button is
                // interactable, so keys follow the same enablement as the buttons.
                if (FastBackwardReplayButton.interactable)
                {
                    ReplayFastBackwardButtonClicked();
                }
            }

            /// <summary>
            /// Fonction si on veut intercepter l'appui sur la touche flèche vers la gauche du clavier
            /// </summary>
            private void TryGoToPreviousReplayRoundLeftArrow()
            {
                if (BackwardReplayButton.interactable)
                {
                    ReplayBackwardButtonClicked();
                }
            }

            /// <summary>
            /// Fonction si on veut intercepter l'appui sur la touche flèche vers la droite du clavier
            /// </summary>
            private void TryGoToNextReplayRoundRightArrow()
            {
                if (ForwardReplayButton.interactable)
                {
                    ReplayForwardButtonClicked();
                }
            }

            /// <summary>
            /// Fonction si on veut intercepter l'appui sur la touche flèche vers la droite du clavier
            /// </summary>
            private void TryGoToLastReplayRoundRightArrow()
            {
                if (FastForwardReplayButton.interactable)
                {
                    ReplayFastForwardButtonClicked();
                }
            }

            /// <summary>
            /// Jumps to the first round: InitReplay(true) resets the replay, then cross checks,
            /// search and history are refreshed once and the replay UI is redrawn.
            /// </summary>
            public void ReplayFastBackwardButtonClicked()
            {
                if (!this.CanInteractWithGameSession)
                {
                    return;
                }
                this.InitReplay(true);
                this.ReplayRoundUpdated(false);
                this.UpdateReplayUi();
            }

            public void ReplayBackwardButtonClicked()
            {
                if (!this.CanInteractWithGameSession)
                {
                    return;
                }
                // Pressing back from the live view first enters replay with InitReplay(false),
                // then steps one round back from there.
                if (!this.IsInReplay)
                {
                    this.InitReplay(false);
                }
                this.GoToPreviousReplayRound();
            }

            public void ReplayForwardButtonClicked()
            {
                if (!this.CanInteractWithGameSession)
                {
                    return;
                }
                // From the round just before CurrentPlayedRoundNum, forward leaves replay instead
                // of stepping; e.g. with CurrentPlayedRoundNum 8, forward on replay round 7 calls
                // QuitReplay.
                if (this.IsInReplay && this.ReplayRoundNumber == CurrentClient.CurrentPlayedRoundNum - 1)
                {
                    this.QuitReplay();
                    return;
                }
                this.GoToNextReplayRound();
            }

            public void ReplayFastForwardButtonClicked()
            {
                if (!this.CanInteractWithGameSession)
                {
                    return;
                }
                // Fast forward goes straight back to the live game rather than to the last replay
                // round.
                this.QuitReplay();
            }

            private void GoToNextReplayRound()
            {
                // doEndUpdate is true here, so a single step refreshes the board and UI
                // immediately.
                GoToReplayRoundNumber(true, true, false);
            }

            private void GoToPreviousReplayRound()
            {
                GoToReplayRoundNumber(false, true, false);
            }

            private void ReplayRoundUpdated(bool isLeavingReplay = false)
            {
                // Cross checks are recomputed for the board as it now stands, since replay steps
                // add and rebuild words on it.
                this.Board.UpdateAllCrossChecks(StoredOdsNum);
                // Leaving replay stops any top-words search; staying refreshes the tablet
                // container and restarts the search for the shown round.
                if (isLeavingReplay)
                {
                    CancelSearchTopWords();
                }
                else
                {
                    UpdateTabletTopWordsContainerVisibility();
                    // Lance la recherche des top mots en mode replay
                    UpdateReplayTopWordsList();
                }

                // The history list is cleared and rebuilt last, once the board state is settled.
                ClearAndTryUpdateHistoryList();
            }

            private void TryQuitReplay()
            {
                // Asks first; QuitReplay is passed as the confirm action, so it only runs when the
                // user chooses to leave.
                ModalsManager.DisplayAskModal("Quitter le Replay",
                                              "Voulez-vous sortir du mode Replay ?",
                                              null, "Sortir", null, QuitReplay,
                                              true, true, false, null);
            }

            public void QuitReplay()
            {
                if (!this.CanInteractWithGameSession)
                {
                    return;
                }
                // Stepping back one round makes the forward pass below re-apply the current round
                // too. E.g. with 10 rounds on replay round 4, the number drops to 3 and 7 leaving
                // steps insert the words of rounds 4 through 10.
                ReplayRoundNumber--;

                // The game-ended state is restored before the rounds are replayed and the live UI
                // is redrawn.
                if (IsTheEndOfGame)
                {
                    this.TrainingManager.SetGameEndedState();
                }

                if (PlatformTool.IsMobile)
                {
                    // The leaving flag makes HideMobileReplayTopWords skip the round move it would
                    // otherwise do.
                    HideMobileReplayTopWords(true);
                }

                this.TryGoToLastReplayRound(RoundsNumber - this.ReplayRoundNumber, true);

                // The counter is zeroed only after the forward pass, which reads and increments it
                // while it runs.
                this.ReplayRoundNumber = 0;
                CancelSearchTopWords();
                // On cache le layout en sortant de replay
                UpdateTabletTopWordsContainerVisibility();
                this.UpdateBoardUi();
                this.UpdateHandUi();
                this.UpdateQuitReplayUi();
            }

            /// <summary>
            /// Redraws the live layouts after leaving replay; it runs after QuitReplay has set
            /// ReplayRoundNumber to 0.
            /// </summary>
            private void UpdateQuitReplayUi()
            {
                this.UpdateMoreMenuItemsLayout();
                this.UpdateHandReliquate();
                this.TryUpdateEndGameUi();
                this.UpdateReplayButtons();

                this.UpdateSpectateLayoutVisibility();

                // On an ended game the last-round word layout is always hidden; the ternary inside
                // can only yield INVISIBLE.
                if (CurrentClient.IsGameEnded)
                {
                    this.lastRoundWordLayout.SetLayoutVisibility(CurrentClient.IsGameEnded ? VisibilityType.INVISIBLE : VisibilityType.VISIBLE);
                }
                else
                {
                    // A game still in progress shows its real last round result.
                    UpdateLastRoundResult();
                }

                this.UpdatePlayersLayout(false);
                this.UpdateClassicPlayerAllLayoutsTimeAndHighlight();
                this.TryUpdateSpectatePlayersLayout();

                if (PlatformTool.IsMobile)
                {
                    InitMobileWordInfoLayout();
                }
            }

            /// <summary>
            /// On affiche le layout uniquement lorsque la partie est terminée
            /// </summary>
            private void UpdateReplayLayoutVisibility()
            {
                // The replay controls show only when CanStartReplay holds, that is a usable
                // session on an ended game.
                this.replayLayout.SetActive(this.CanStartReplay());
            }

            private bool CanStartReplay()
            {
                return this.CanInteractWithGameSession && this.GameSessionClient.IsGameEnded;
            }

            /// <summary>
            /// Avance de manière fluide du premier au dernier tour pour rejouer la partie
            /// </summary>
            private void TryGoToLastReplayRound(int iterationsNumber, bool isLeavingReplay = false)
            {
                // With no rounds left to step through, only the current round's word and hand are
                // re-applied, and only if the round is above 0. No cross-check or history refresh
                // follows in that case.
                if (iterationsNumber == 0)
                {
                    ISet<Square> squaresToUpdate = new System.Collections.Generic.HashSet<Square>();
                    if (this.ReplayRoundNumber > 0)
                    {
                        this.UpdateReplayWordAndLetters(this.ReplayRoundNumber, squaresToUpdate, true);
                    }
                    return;
                }

                // Each step passes doEndUpdate false, so ReplayRoundUpdated runs once after the
                // loop instead of once per round.
                for (int i = 0; i < iterationsNumber; ++i)
                {
                    this.GoToReplayRoundNumber(true, false, true);
                }
                this.ReplayRoundUpdated(isLeavingReplay);
            }

            private void GoToReplayRoundNumber(bool goToNextRound, bool doEndUpdate, bool isLeavingReplay)
            {
                if (!this.CanInteractWithGameSession)
                {
                    return;
                }

                // A followed player or letters entered on the rack are cleared before the board
                // changes under them.
                TryResetFollowedPlayerAndCleanEnteredWord();

                // Stays null when going back, so UpdateReplayUi gets null; a forward step collects
                // only the squares its round changed.
                ISet<Square> squaresToUpdate = null;
                if (!goToNextRound)
                {
                    // Going back rebuilds from the reset state. E.g. from round 5, roundNumberTmp
                    // is 4, and three forward steps run after InitReplay(true), each adding one to
                    // ReplayRoundNumber.
                    int roundNumberTmp = this.ReplayRoundNumber - 1;
                    this.InitReplay(true);
                    int iterations = roundNumberTmp - 1;
                    for (int i = 0; i < iterations; ++i)
                    {
                        this.GoToReplayRoundNumber(true, false, isLeavingReplay);
                    }
                }
                else
                {
                    this.ReplayRoundNumber++;
                    squaresToUpdate = new System.Collections.Generic.HashSet<Square>();
                    this.UpdateReplayWordAndLetters(this.ReplayRoundNumber, squaresToUpdate, isLeavingReplay);
                }
                
                // Only the outer call refreshes; nested steps from loops pass false.
                if (doEndUpdate)
                {
                    this.ReplayRoundUpdated(isLeavingReplay);
                    this.UpdateReplayUi(squaresToUpdate);
                }
            }

            /// <summary>
            /// The mobile panel counts as shown when the list manager's own GameObject is active,
            /// whatever its parents.
            /// </summary>
            private bool IsMobileTopWordsLayoutDisplayed => this.TopWordsListManager.gameObject.activeSelf;

            public void ShowHideMobileTopWordsButtonClicked()
            {
                if (!CanInteractWithGameSession)
                {
                    return;
                }

                // On tablet during replay the top words show whenever the chat is shut, so a press
                // switches between the chat and the top words.
                if (PlatformTool.IsTablet && IsInReplay)
                {
                    // With the chat open, this shows the top words, which also closes the chat;
                    // otherwise the press opens the chat.
                    if (IsTchatExpanded)
                    {
                        ShowMobileReplayTopWords();
                    }
                    else
                    {
                        TchatButtonClicked();
                    }
                }
                else
                {
                    // On other platforms, or outside replay, the button simply toggles the
                    // top-words panel.
                    if (IsMobileTopWordsLayoutDisplayed)
                    {
                        HideMobileReplayTopWords(false);
                    }
                    else
                    {
                        ShowMobileReplayTopWords();
                    }
                }
            }

            /// <summary>
            /// Affiche le layout des TopWords et réinitialise les précédents mots trouvés si nécessaire
            /// </summary>
            private void ShowMobileReplayTopWords()
            {
                this.TopWordsListManager.gameObject.SetActive(true);
                // The chat and the top words share the space, so an open chat is toggled shut.
                if (IsTchatExpanded)
                {
                    TchatButtonClicked();
                }

                if (PlatformTool.IsPhone)
                {
                    // On phones the board keeps a fixed height equal to its current side, the
                    // top-words element takes all the flexible space and the action buttons are
                    // hidden. The forced rebuild applies these sizes at once.
                    float newSide = mobileBoardLayoutContainer.boardLayout.CurrentBoardSide;
                    SetLayoutHeight(mobileMainBoardLayoutElement, newSide, 0);
                    SetLayoutHeight(mobileBoardContainerLayoutElement, newSide, 0);
                    SetLayoutHeight(mobileTopWordsLayoutElement, 0, 1);
                    mobileActionButtonsLayout.SetActive(false);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(mobileMainBoardLayoutElement.transform.parent as RectTransform);
                }

                // A search starts only when the list manager allows it.
                if (this.TopWordsListManager.CanStartSearch)
                {
                    this.StartSearchTopWords();
                }

                // The reliquate popup is repositioned when visible, because the layout around it
                // has just changed.
                if (reliquatePopupLayout.activeInHierarchy)
                {
                    AdjustReliquatePopupLocation();
                }

                UpdateTopWordsButtonColor();
                UpdateTabletTopWordsContainerVisibility();
            }

            /// <summary>
            /// Cache le layout des TopWords et revient à l'étape précédente, en réinitialisant les derniers mots trouvés
            /// </summary>
            private void HideMobileReplayTopWords(bool isLeavingReplay)
            {
                // Reset des derniers mots trouvés
                if (!isLeavingReplay)
                {
                    // Going to another round and back clears words the user previewed; above round 1
                    // it goes back first then forward, from round 1 forward then back.
                    bool goPrevious = this.ReplayRoundNumber > 1;
                    // The first move skips the refresh and only the second redraws the board and
                    // UI, so the view ends on the same round with previewed words cleared.
                    this.GoToReplayRoundNumber(goPrevious, false, false);
                    this.GoToReplayRoundNumber(!goPrevious, true, false);
                }

                if (PlatformTool.IsMobile)
                {
                    // In a Unity LayoutElement, -1 leaves min and preferred height unset, so the
                    // size comes back from the flexible value of 1.
                    ResetLayoutHeight(mobileMainBoardLayoutElement, 1);
                    ResetLayoutHeight(mobileBoardContainerLayoutElement, 1);
                    mobileActionButtonsLayout.SetActive(true);
                    LayoutRebuilder.ForceRebuildLayoutImmediate(mobileMainBoardLayoutElement.transform.parent as RectTransform);
                }

                this.TopWordsListManager.gameObject.SetActive(false);

                if (reliquatePopupLayout.activeInHierarchy)
                {
                    AdjustReliquatePopupLocation();
                }

                UpdateTopWordsButtonColor();
                // When leaving replay, QuitReplay updates the tablet container itself.
                if (!isLeavingReplay)
                {
                    UpdateTabletTopWordsContainerVisibility();
                }
            }

            private void UpdateTopWordsButtonColor()
            {
                // The button uses the chat background colour while the panel is shown and the blue
                // button colour otherwise.
                UiTool.ApplyButtonColors(mobileTopWordsButton, this.IsMobileTopWordsLayoutDisplayed ? Colors.MobileTchatBackgroundColor : Colors.MobileBlueButtonsBackgroundColor);
            }

            private static void SetLayoutHeight(LayoutElement layoutElement, float preferredHeight, float flexibleHeight)
            {
                // A minHeight of 0 lets the element shrink to the given preferred height.
                layoutElement.minHeight = 0;
                layoutElement.preferredHeight = preferredHeight;
                layoutElement.flexibleHeight = flexibleHeight;
            }

            private static void ResetLayoutHeight(LayoutElement layoutElement, float flexibleHeight)
            {
                layoutElement.minHeight = -1;
                layoutElement.preferredHeight = -1;
                layoutElement.flexibleHeight = flexibleHeight;
            }

            private void TryResetFollowedPlayerAndCleanEnteredWord()
            {
                if (CurrentClient.SpecFollowedPlayerId != null)
                {
                    // On revient tout de suite à ses propres lettres
                    ChangeFollowedPlayer(null);
                }
                else
                {
                    // On nettoie les lettres entrées précédemment
                    ClickOnTakeBackAllLettersButton(null);
                }
            }

            /// <summary>
            /// Changer le joueur observé.
            /// Réinitialiser le chevalet en mode normal lorsque joueurId vaut 'null'.
            /// </summary>
            public void ChangeFollowedPlayer(string playerId)
            {
                if (!CanInteractWithGameSession)
                {
                    return;
                }
                ClassicClient client = this.GameSessionClient;
                // Reset les lettres entrées
                ClickOnTakeBackAllLettersButton(null);
                // Choosing the player already followed stops following (null); any other id
                // switches to that player.
                this.UpdateSpecFollowedPlayerId(!client.IsSpecFollowedPlayer(playerId) ? playerId : null);
                this.TryUpdateSpectatePlayersLayout();
                this.UpdateSpectateBoard();
                this.BoardLayers.flashLayer.Hide();
            }

            private void UpdateSpectateBoard()
            {
                if (!this.CanInteractWithGameSession)
                {
                    return;
                }

                ClassicClient client = this.GameSessionClient;
                // Both values are null when no player is followed, so only the take-back below
                // applies.
                Board.SquareMove startingSquare = client.SpecFollowedPlayerInfo?.CurrentSquare;
                OnlineWord word = client.SpecFollowedPlayerInfo?.CurrentWord;

                // Les squares à update
                IEnumerable<Square> squaresToUpdate = this.TakeBackAllLetters(startingSquare, TrainingManager.UpdateWordType.SPEC_UPDATE_RECEIVED);

                if (word != null)
                {
                    // Init des squares et du word à insérer dans la partie
                    Board.SquareMove curSquare = new Board.SquareMove(word.StartingSquare);
                    // Walks the word's squares from its start and records the indices already
                    // filled on the board. E.g. a 5-letter word crossing 2 board letters gives
                    // pulledLettersNum 3. The do-while checks the starting square before testing
                    // the length.
                    int i = 0;
                    List<int> addedIndices = new List<int>();
                    do
                    {
                        bool isLetterOnBoard = !this.Board.GetBoardLetter(curSquare).IsEmpty;
                        if (isLetterOnBoard)
                        {
                            addedIndices.Add(i);
                        }
                        curSquare.GoNext();
                        i++;
                    } while (i < word.Word.Length);
                    int pulledLettersNum = word.Word.Length - addedIndices.Count;
                    NewWord trainingManagerWord = word.BuildNewWord(pulledLettersNum, addedIndices);

                    // Synchronise le jeu de l'autre joueur
                    IEnumerable<char> updatedLetters = this.TrainingManager.InitFromWord(this.Board, this.HandLetters.LettersNumber, -1, trainingManagerWord,
                                                                                            this.HandLetters, client.GameSettings,
                                                                                            client.OdsNum, TrainingManager.UpdateWordType.SPEC_UPDATE_RECEIVED, false);
                    // InitFromWord returns the letters it used, and these are then removed from
                    // the displayed rack.
                    this.TrainingManager.UpdateCurrentSquare(startingSquare);
                    // Met à jour les lettres du chevalet observé
                    this.HandLetters.RemoveLetters(updatedLetters);
                    // Squares changed by placing the word join those freed by the take-back, so
                    // one board update covers both.
                    squaresToUpdate = squaresToUpdate.Concat(this.TrainingManager.UpdatedSquares);
                }

                // Score, board and hand refresh run whether or not a word was rebuilt.
                this.UpdateSpecWordBoardScore(word);
                this.UpdateBoardUi(squaresToUpdate);
                this.UpdateHandUi();
                this.UpdateHandLettersControlButtons();
            }

            private void UpdateSpecFollowedPlayerId(string playerId)
            {
                if (!this.CanInteractWithGameSession)
                {
                    return;
                }
                ClassicClient client = this.GameSessionClient;
                client.SpecFollowedPlayerId = playerId;
                // The rack is cleared before loading, so it stays empty when no hand is found.
                this.HandLetters.Clear();
                // Without an explicit id, the rack shown is that of the replayed round's player,
                // or of the player whose turn it is.
                string followedPlayerId = playerId ?? (this.IsInReplay ? client.GetPlayerAtRound(this.ReplayRoundNumber) : client.PlayerTurn);
                Board.HandLetters handLetters = this.IsInReplay ? client.TryGetHandLettersAtRoundNum(followedPlayerId, this.ReplayRoundNumber, null)
                                                                : client.TryGetCurrentHandLetters(followedPlayerId);
                if (handLetters != null)
                {
                    this.HandLettersChanged(handLetters, false);
                }
                this.UpdateHandReliquate();
            }

            /// <param name="squaresToUpdate">Les squares à updater (facultatif)</param>
            private void UpdateReplayUi(IEnumerable<Square> squaresToUpdate = null)
            {
                // Hides the game-ended text while replaying, then redraws the board, hand, menu,
                // reliquate, buttons, players and times.
                this.SetGameEndedTextViewVisible(false);
                this.UpdateBoardUi(squaresToUpdate);
                this.UpdateHandUi();
                this.UpdateMoreMenuItemsLayout();
                this.UpdateHandReliquate();
                this.UpdateReplayButtons();
                this.UpdatePlayersLayout(false);
                this.UpdateReplayPlayersTimeUi();

                this.UpdateSpectateLayoutVisibility();
                if (this.IsInReplay)
                {
                    // On garde l'état de spectate uniquement dans le cas d'un replay
                    this.TryUpdateSpectatePlayersLayout();
                }
            }

            private void UpdateReplayPlayersTimeUi()
            {
                if (!CanInteractWithGameSession)
                {
                    return;
                }
                ClassicClient client = this.GameSessionClient;
                // Times are rebuilt from the rounds before the replayed one, e.g. replay round 5
                // uses results 1 to 4.
                int roundResultNum = this.ReplayRoundNumber - 1;
                // On mobile the client's own id is highlighted; elsewhere the loop picks the first
                // player that ShouldHighlightPlayer accepts.
                string highlightedPlayerId = PlatformTool.IsMobile ? client.Id : null;
                int playerSettingsTimeMs = client.TimeSettings.PlayerTime * 1000;
                foreach (PersistentPlayerInfo<ClassicOnlinePlayer> playerInfo in client.PersistentGamePlayersInfos.Values)
                {
                    if (client.UseChrono)
                    {
                        // Pour remettre précisément à l'état du temps des joueurs au tour replayé,
                        // il faut soustraire la durée de chaque tour qu'il a joué auparavant
                        int roundPlayerTimeMs = playerSettingsTimeMs;
                        // Each earlier round of this player takes its duration off the time and
                        // gives 60000 ms back when the extra minute fired, never going below 0.
                        for (int i = 1; i <= roundResultNum; ++i)
                        {
                            ClassicRoundResult playerRoundResult = client.RoundsResults[i];
                            if (playerRoundResult.PlayerId.Equals(playerInfo.Id))
                            {
                                // Temps du joueur remis à l'endroit du round replayé
                                roundPlayerTimeMs = System.Math.Max(0, roundPlayerTimeMs - playerRoundResult.TimeMs + (playerRoundResult.AdditionalMinuteTriggered ? 60000 : 0));
                            }
                        }
                        // On check si la minute supplémentaire du joueur a été déclenchée
                        bool hasAdditionalMinuteBeenTriggered = client.HasAdditionalMinuteBeenTriggered(playerInfo.Id, roundResultNum);
                        // On borne le temps du joueur à une minute si la minute supplémentaire a été déclenchée
                        long roundPlayerTime = Mathf.Clamp(roundPlayerTimeMs + 1000, 0, hasAdditionalMinuteBeenTriggered ? 60000 : playerSettingsTimeMs);
                        // The shown time is the rebuilt value plus 1000 ms, clamped to
                        // 0..PlayerTime ms, or to 0..60000 once the extra minute fired. E.g. a 300
                        // s setting with rounds of 40000 and 25000 ms gives 235000, then 236000.
                        this.ClassicPlayersLayout.UpdateTime(client.IsDelayedGame, !client.IsGameInProgress, playerInfo.Id, roundPlayerTime, hasAdditionalMinuteBeenTriggered, client.IsMyTurnToPlay, client.CurrentPlayedRoundNum);
                    }
                    // After a match the remaining players are not checked; a null result lets the
                    // next player be tried.
                    if (highlightedPlayerId == null)
                    {
                        highlightedPlayerId = this.ShouldHighlightPlayer(playerInfo.Id, this.ReplayRoundNumber) ? playerInfo.Id : null;
                    }
                }
                this.ClassicPlayersLayout.HighlightPlayer(highlightedPlayerId);
            }
            
            /// <param name="squaresToUpdate">Les squares à mettre à jour</param>
            private void UpdateReplayWordAndLetters(int roundNum, ISet<Square> squaresToUpdate, bool isLeavingReplay = false)
            {
                // The result is cast to ClassicRoundResult, whose word and contest fields are read
                // below.
                ClassicRoundResult roundResult = (ClassicRoundResult)CurrentClient.GetRoundResults(roundNum);
                if (isLeavingReplay)
                {
                    // When leaving, the round's own word goes on the board, and the hand returns
                    // to the client's current personal hand.
                    this.ReplayInsertWordOnBoard(roundResult, squaresToUpdate);
                    UpdateLastRoundResult(roundResult);
                    this.HandLetters = new Board.HandLetters(CurrentClient.CurrentPersonalHandLetters);
                    return;
                }
                // Replay round n adds round n-1's word, so after stepping to round 4 the board
                // holds the words of rounds 1 to 3 while round 4's hand is shown.
                if (roundNum > 1)
                {
                    // On prend le mot du round précédent pour l'afficher sur le Board
                    ClassicRoundResult nextRoundResult = (ClassicRoundResult)CurrentClient.GetRoundResults(roundNum - 1);
                    // Only words that were validated and not rightly contested are placed.
                    if (nextRoundResult.HasWordBeenValidated && !nextRoundResult.HasBeenRightlyContested)
                    {
                        // A null hand gives AddWord an empty letter table.
                        this.Board.AddWord(nextRoundResult.BuildNewWord, this.HandLetters != null ? this.HandLetters.NewHandTable : new System.Collections.Generic.Dictionary<char, int>(), false, squaresToUpdate, false, StoredOdsNum);
                    }
                    // Affichage du dernier mot du round précédent
                    UpdateLastRoundResult(nextRoundResult);
                }
                else if (PlatformTool.IsMobile)
                {
                    // Round 1 has no previous result: mobile clears it, and other platforms hide
                    // the layout.
                    UpdateLastRoundResult(null);
                }
                else
                {
                    this.lastRoundWordLayout.SetLayoutVisibility(VisibilityType.INVISIBLE);
                }
                this.HandLetters = new Board.HandLetters(roundResult.HandLetters);
            }

            /// <summary>
            /// Insère le dernier mot pour le dernier round (pour le sortir du replay entrain de parcourir son historique de partie)
            /// </summary>
            private void ReplayInsertWordOnBoard(ClassicRoundResult roundResult, ISet<Square> squaresToUpdate)
            {
                // The hand is set first, so NewHandTable comes from this round's hand.
                this.HandLetters = new Board.HandLetters(roundResult.HandLetters);
                if (roundResult.HasWordBeenValidated && !roundResult.HasBeenRightlyContested)
                {
                    this.Board.AddWord(roundResult.BuildNewWord, this.HandLetters != null ? this.HandLetters.NewHandTable : new System.Collections.Generic.Dictionary<char, int>(), false, squaresToUpdate, false, StoredOdsNum);
                }
            }

            private SpectateTabType SpectateTab { get; set; }

            private void ClearHistoryList()
            {
                this.UpdateHistoryList(new System.Collections.Generic.List<ClassicRoundResult>());
            }

            private void ClearAndTryUpdateHistoryList()
            {
                if (!this.CanInteractWithGameSession)
                {
                    return;
                }
                ClassicClient client = this.GameSessionClient;
                // Applies on desktop only, and only when spectating, waiting or after the game has
                // ended.
                if (PlatformTool.IsDesktop && (client.IsSpectatingOrWaitingForNewGame || client.IsGameEnded))
                {
                    // Outside replay the list is emptied; it is rebuilt only when the history tab
                    // is shown.
                    if (!this.IsInReplay)
                    {
                        this.ClearHistoryList();
                    }
                    if (this.SpectateTab == SpectateTabType.HISTORY)
                    {
                        this.TryUpdateHistoryLayout();
                    }
                }
            }

            private void TryUpdateHistoryLayout()
            {
                if (!this.CanInteractWithGameSession)
                {
                    return;
                }
                ClassicClient client = this.GameSessionClient;
                // Replay lists the rounds before the current one (replay round 4 gives rounds 1 to
                // 3); otherwise it lists up to MaxHistoryRoundNumToDisplay. A value of 0 or less
                // gives an empty list.
                int historyMaxRoundNumber = this.IsInReplay ? this.ReplayRoundNumber - 1 : client.MaxHistoryRoundNumToDisplay;
                List<ClassicRoundResult> roundResults = new List<ClassicRoundResult>();
                for (int roundNum = 0; roundNum < historyMaxRoundNumber; ++roundNum)
                {
                    int tmpRoundNum = roundNum + 1;
                    ClassicRoundResult result = client.GetRoundResult(tmpRoundNum);
                    roundResults.Add(result);
                }
                this.UpdateHistoryList(roundResults);
            }

            private void UpdateHistoryList(List<ClassicRoundResult> roundResults)
            {
                if (!CanInteractWithGameSession)
                {
                    return;
                }
                ClassicClient client = this.GameSessionClient;

                // Replay and live results go to separate list-manager methods.
                if (IsInReplay)
                {
                    this.historyListManager.UpdateReplayRoundResults(client, roundResults);
                }
                else
                {
                    this.historyListManager.UpdateRoundResults(client, roundResults);
                }
            }

            public void SpecPlayersSwitchButtonClicked()
            {
                // Clicking the tab that is already selected does nothing.
                if (this.SpectateTab != SpectateTabType.PLAYERS)
                {
                    SwitchSpectateView(SpectateTabType.PLAYERS);
                }
            }

            public void SpecHistorySwitchButtonClicked()
            {
                if (this.SpectateTab != SpectateTabType.HISTORY)
                {
                    // The history list is rebuilt before its tab is shown.
                    this.ClearHistoryList();
                    this.TryUpdateHistoryLayout();
                    SwitchSpectateView(SpectateTabType.HISTORY);
                }
            }

            public void SpecTopWordsSwitchButtonClicked()
            {
                if (this.SpectateTab != SpectateTabType.WORDS)
                {
                    // Opening the words tab starts a search when the list manager allows it.
                    if (this.TopWordsListManager.CanStartSearch)
                    {
                        this.StartSearchTopWords();
                    }
                    SwitchSpectateView(SpectateTabType.WORDS);
                }
            }

            private void SwitchSpectateView(SpectateTabType tab)
            {
                // Leaving the words tab unselects any selected top word.
                if (this.SpectateTab == SpectateTabType.WORDS && tab != SpectateTabType.WORDS)
                {
                    TryUnselectSpecTopWord();
                }
                this.SpectateTab = tab;
                this.UpdateSpectateLayoutVisibility();
            }

            private void UpdateSpectateLayoutVisibility()
            {
                if (!CanInteractWithGameSession)
                {
                    return;
                }

                ClassicClient client = this.GameSessionClient;
                if (PlatformTool.IsDesktop)
                {
                    // An ended game outside replay forces the history tab, hides the switch
                    // buttons and stops squaring the outline's top corners.
                    bool isGameEnded = client.IsGameEnded && !this.IsInReplay;
                    if (isGameEnded)
                    {
                        this.SpectateTab = SpectateTabType.HISTORY;
                        this.ClearHistoryList();
                        this.TryUpdateHistoryLayout();
                    }
                    specSwitchButtonsLayout.SetActive(!isGameEnded);
                    specContentLayoutOutline.squareTopCorners = !isGameEnded;
                    bool canDisplayLayout = this.ShouldDisplaySpecLayout;
                    // The players button appears only while spectating or waiting in a game that
                    // has not ended.
                    this.specPlayersSwitchButton.gameObject.SetActive(client.IsSpectatingOrWaitingForNewGame && !client.IsGameEnded);
                    // Each sub-layout shows only when the whole layout may show and its tab is
                    // selected; the selected tab's button gets the base colour.
                    bool canDisplayPlayersView = canDisplayLayout && this.SpectateTab == SpectateTabType.PLAYERS;
                    bool canDisplayHistoryView = canDisplayLayout && this.SpectateTab == SpectateTabType.HISTORY;
                    bool canDisplayTopWordsView = canDisplayLayout && this.SpectateTab == SpectateTabType.WORDS;
                    this.specLayout.SetActive(canDisplayLayout);
                    this.specPlayersLayout.SetActive(canDisplayPlayersView);
                    this.specHistoryLayout.SetActive(canDisplayHistoryView);
                    this.specTopWordsLayout.SetActive(canDisplayTopWordsView);
                    UiTool.ApplyButtonColors(this.specPlayersSwitchButton, canDisplayPlayersView ? Colors.BaseButtonColor : Colors.SpecSwitchButtonNotSelectedColor);
                    UiTool.ApplyButtonColors(this.specHistorySwitchButton, canDisplayHistoryView ? Colors.BaseButtonColor : Colors.SpecSwitchButtonNotSelectedColor);
                    UiTool.ApplyButtonColors(this.specTopWordsSwitchButton, canDisplayTopWordsView ? Colors.BaseButtonColor : Colors.SpecSwitchButtonNotSelectedColor);
                }
            }

            /// <summary>
            /// The spec layout shows on an ended game, or while spectating or waiting during a game
            /// in progress.
            /// </summary>
            private bool ShouldDisplaySpecLayout => this.CanInteractWithGameSession && (this.GameSessionClient.IsGameEnded || (this.GameSessionClient.IsSpectatingOrWaitingForNewGame && this.GameSessionClient.IsGameInProgress));

            private void TryResetSpectatePlayersLayout()
            {
                if (!CanInteractWithGameSession)
                {
                    return;
                }
                ClassicClient client = this.GameSessionClient;
                if (PlatformTool.IsDesktop && client.IsSpectatingOrWaitingForNewGame)
                {
                    // ChangeFollowedPlayer is passed to the players manager as its callback for
                    // picking a player.
                    specPlayersManager.Init(client, client.SpectatablePlayers, IsInReplay, ReplayRoundNumber, this.ChangeFollowedPlayer);
                    // A followed player who is no longer playing is dropped, and the board is
                    // redrawn from the client's own view.
                    if (client.SpecFollowedPlayerId != null && !client.IsPlayerPlaying(client.SpecFollowedPlayerId))
                    {
                        client.SpecFollowedPlayerId = null;
                        UpdateSpectateBoard();
                    }
                }
            }

            /// <summary>
            /// Desktop and mobile each have their own list manager; every search start and list
            /// reset goes through this property.
            /// </summary>
            public TopWordsListManager TopWordsListManager => !PlatformTool.IsMobile ? this.topWordsListManager : this.mobileTopWordsListManager;

            /// <summary>
            /// Cancellation Token used to cancel 'FindWords' search per Ui.
            /// </summary>
            private System.Threading.CancellationTokenSource SearchCts { get; set; }

            /// <summary>
            /// Clear word then update words if possible
            /// </summary>
            private void ClearAndTryUpdateTopWordsList()
            {
                // Only acts when spectating, waiting or after the game; otherwise nothing changes.
                if (CurrentClient.IsSpectatingOrWaitingForNewGame || CurrentClient.IsGameEnded)
                {
                    if (this.IsDisplayingReplayTopWordsList)
                    {
                        this.StartSearchTopWords();
                    }
                    else
                    {
                        this.CancelSearchTopWords();
                    }
                }
            }

            private void ResetSearchToken()
            {
                // Cancelling the old source before replacing it makes every earlier search see
                // cancellation. SearchCts is null before the first search, hence the null checks.
                this.SearchCts?.Cancel();
                this.SearchCts?.Dispose();
                this.SearchCts = new System.Threading.CancellationTokenSource();
            }

            private async void StartUpdateTopWordsList()
            {
                this.ResetSearchToken();
                var ct = this.SearchCts.Token;

                try
                {
                    // The search runs on the thread pool with the token, and the await resumes in
                    // the context that started it.
                    Board.SolutionsList result = await System.Threading.Tasks.Task.Run(() => this.FindTopWords(ct), ct);
                    // A search cancelled while running returns without touching the list, so a
                    // newer search or reset is not overwritten.
                    if (ct.IsCancellationRequested)
                    {
                        return;
                    }
                    this.TopWordsListManager.EndSearch(result);
                }
                catch (System.OperationCanceledException)
                {
                }
                catch (System.Exception)
                {
                    // Cancellation exceptions are ignored; any other failure resets the list with
                    // true, unless the search was already cancelled.
                    if (!ct.IsCancellationRequested)
                    {
                        this.TopWordsListManager.ResetList(true);
                    }
                }
            }

            private Board.SolutionsList FindTopWords(System.Threading.CancellationToken ct)
            {
                ct.ThrowIfCancellationRequested();
                // Works on a copy of the board with temporary letters removed, so entered but
                // unplayed letters are ignored and the live board is not changed by the search.
                Board.Board newBoard = new Board.Board(this.Board);
                newBoard.CleanTemporaryLetters();
                // Same player choice as UpdateSpecFollowedPlayerId: the followed player, else the
                // replayed round's player, else the player on turn.
                string player = CurrentClient.SpecFollowedPlayerId ?? (this.IsInReplay ? CurrentClient.GetPlayerAtRound(this.ReplayRoundNumber) : CurrentClient.PlayerTurn);
                // In replay, a missing hand falls back to a new HandLetters built from
                // PulledLettersNumber.
                Board.HandLetters baseHandLetters = (this.ReplayRoundNumber > 0) ? CurrentClient.TryGetHandLettersAtRoundNum(player, this.ReplayRoundNumber,
                                                                                       new Board.HandLetters(CommonUiManager.StoredGameSettings.PulledLettersNumber))
                                                                                    : CurrentClient.GetCurrentHandLetters(player);
                return FindWordsHelper.FindWords(newBoard, baseHandLetters, CommonUiManager.StoredGameSettings, StoredOdsNum);
            }

            /// <summary>
            /// Renvoi true si les TopWords sont actuellement affiché (mode spec ou replay)
            /// </summary>
            private bool IsDisplayingReplayTopWordsList => PlatformTool.IsMobile ? this.IsMobileTopWordsLayoutDisplayed : this.SpectateTab == SpectateTabType.WORDS;

            private void CancelSearchTopWords()
            {
                // Resetting the token cancels a running search, then the list is reset with false.
                this.ResetSearchToken();
                this.TopWordsListManager.ResetList(false);
            }

            private void StartSearchTopWords()
            {
                // The list manager enters its search state before the background task starts.
                this.TopWordsListManager.StartSearch();
                this.StartUpdateTopWordsList();
            }
        }
    }
}
