using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Board;
using ClientServer;
using Dawg;
using Game;
using Game.Tile;
using Managers.MainMenu;
using Managers.Menus;
using Managers.UiManager;
using Modal;
using Tools;
using UnityEngine;
using Utils;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// Training against the weakest bot, from the menu's "Entraînement" through Connector.InitLocalClientServer,
    /// the local ClassicServer, ClassicClient and BotClassicClient, with the game screen as the player uses it.
    /// </summary>
    [Collection("Player")]
    public class TrainingGameTests
    {
        private readonly PlayerFixture player;

        public TrainingGameTests(PlayerFixture player)
        {
            this.player = player;
        }

        private static ClassicClient Client => ConnectorManager.Connector.LocalClient;

        private T Find<T>() where T : Object => player.OnMain(() => Object.FindFirstObjectByType<T>());

        private ButtonsModal Modal(string title) => player.OnMain(() =>
            Object.FindObjectsByType<ButtonsModal>(FindObjectsSortMode.None).LastOrDefault(m => m.titleText.text == title));

        /// <summary>The menu, the shipped word graph and the free trial the code offers; the activation check stays as it is.</summary>
        private void OpenMenuAsFreePlayer(int freeGameNum)
        {
            if (player.WaitUntil(() => Object.FindFirstObjectByType<GameUiManager>() != null, 1))
            {
                // A game screen left open by an earlier test: back to the menu.
                player.OnMain(() => Object.FindFirstObjectByType<GameUiManager>().GetMoreMenuButtonClickEvent(ContextMenuItem.LEAVE_ROOM)());
                if (player.WaitUntil(() => Modal("Quitter") != null, 2))
                {
                    player.OnMain(() => Modal("Quitter").positiveButton.onClick.Invoke());
                }
            }

            Assert.True(player.WaitUntil(() => Object.FindFirstObjectByType<MainMenuManager>() != null, 20));
            Assert.True(TestEnvironment.WaitUntil(() => ConnectorManager.Connector.LocalServer == null, 5));
            Assert.Null(WordsList.LoadDawgAsync().GetAwaiter().GetResult());
            player.OnMain(() => Object.FindFirstObjectByType<MenuUiManager>().PlayFreelyButtonClicked());
            Assert.True(SecurityTool.IsFreePlayer);
            SecurityTool.FreeGameToPlayNum = freeGameNum;
            ServerBackup.LocalServerBackup.DeleteMatchBackup(1);
        }

        /// <summary>Clicks through the Host's command, by the name `show` gives the object: its name and its rank among the live objects of that name.</summary>
        private void ClickThroughHost(Component component) => player.OnMain(() => global::Host.Program.Execute("click", component.name + "#" +
            (Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Where(t => t.name == component.name).ToList().IndexOf(component.transform) + 1)));

        private void ChooseBot(string name, bool throughHost)
        {
            player.OnMain(() => Object.FindFirstObjectByType<MainMenuManager>().TrainingButtonClicked());
            Assert.True(player.WaitUntil(() => Object.FindObjectsByType<BotButton>(FindObjectsSortMode.None).Any(), 5));
            var button = player.OnMain(() => Object.FindObjectsByType<BotButton>(FindObjectsSortMode.None).First(b => b.botNameText.text.StartsWith(name)).button);
            if (throughHost)
            {
                ClickThroughHost(button);
            }
            else
            {
                player.OnMain(() => button.onClick.Invoke());
            }
        }

        /// <summary>Creates the room (7 min. each, the bot's instant play), then starts the game from the game screen.</summary>
        private GameUiManager StartNewGame(string bot = "Débutant", bool throughHost = false)
        {
            ChooseBot(bot, throughHost);
            Assert.True(player.WaitUntil(() => Object.FindFirstObjectByType<GameStartModal>() != null, 5));
            player.OnMain(() =>
            {
                var modal = Object.FindFirstObjectByType<GameStartModal>();
                modal.timeSettingsPickerLayout.GetButtonFromTimeSettings(ClassicTimeSettings.ConvertFromTimeMode(ClassicTimeMode.FAST)).button.onClick.Invoke();
                if (!modal.instantPlayPickerLayout.IsOverallChecked)
                {
                    modal.instantPlayPickerLayout.PickerButton.button.onClick.Invoke();
                }

                modal.positiveButton.onClick.Invoke();
            });
            Assert.True(player.WaitUntil(() => Object.FindFirstObjectByType<GameUiManager>() != null && ModalsManager.IsGameStartModalDisplayed, 10));
            Assert.True(TestEnvironment.WaitUntil(() => Client.GameRoomPlayers.Count == 2, 10));
            player.OnMain(() => ModalsManager.GameStartModal.positiveButton.onClick.Invoke());
            Assert.True(TestEnvironment.WaitUntil(() => Client.IsGameInProgress, 10));
            return Find<GameUiManager>();
        }

        /// <summary>My turn, with the bot in the room, once the round before it is recorded and the game screen takes a word.</summary>
        private bool WaitForMyTurn(GameUiManager gum, double seconds = 30) => player.WaitUntil(() => Client.IsGameEnded ||
            (Client.IsMyTurnToPlay && Client.GameRoomPlayers.Count == 2 && !Client.RoundsResults.ContainsKey(Client.CurrentPlayedRoundNum) && gum.TrainingManager?.State == State.SEARCHING_FOR_WORD
             && gum.playButton.button.interactable && Client.HasOtherPlayerDrawnLetters), seconds);

        /// <summary>
        /// Lays a word of the rack (as the top words list offers them) on the board tile by tile, as a drag from
        /// the hand does, and clicks "Jouer". Returns the word, or null when the rack makes none.
        /// </summary>
        private NewWord PlayBestWord(GameUiManager gum) => player.OnMain(() =>
        {
            var board = new Board.Board(gum.Board);
            board.CleanTemporaryLetters();
            var solutions = FindWordsHelper.FindWords(board, Client.CurrentPersonalHandLetters, CommonUiManager.StoredGameSettings, Client.OdsNum);
            if (solutions.Count == 0)
            {
                return null;
            }

            // Of the best words, the one that lays the most letters, so the bag empties sooner.
            var word = Enumerable.Range(0, Math.Min(solutions.Count, 20)).Select(solutions.Get).OrderByDescending(w => w.UsedFromHandLettersNumber).First();
            for (var i = 0; i < word.Word.Length; i++)
            {
                if (!word.LettersOnBoardYetIndices.Contains(i))
                {
                    gum.DropLetterOnBoard(word.Word[i], word.JokerIndices.Contains(i), new SquareMove(word.StartingSquare, i));
                }
            }

            Assert.Equal(word.Points, gum.TrainingManager.CurrentWord.Points);
            gum.playButton.button.onClick.Invoke();
            return word;
        });

        /// <summary>Waits for the server to record the round just played and returns it.</summary>
        private ClassicRoundResult RecordedRound(int roundNum)
        {
            Assert.True(TestEnvironment.WaitUntil(() => Client.RoundsResults.ContainsKey(roundNum), 5));
            return Client.RoundsResults[roundNum];
        }

        private void LeaveRoom(GameUiManager gum, bool confirm)
        {
            player.OnMain(() => gum.GetMoreMenuButtonClickEvent(ContextMenuItem.LEAVE_ROOM)());
            if (confirm)
            {
                Assert.True(player.WaitUntil(() => Modal("Quitter") != null, 5));
                player.OnMain(() => Modal("Quitter").positiveButton.onClick.Invoke());
            }

            Assert.True(player.WaitUntil(() => Object.FindFirstObjectByType<MainMenuManager>() != null, 10));
            Assert.True(TestEnvironment.WaitUntil(() => ConnectorManager.Connector.LocalServer == null, 5));
        }

        [Fact]
        public void TenthFreeGameAgainstWeakestBotRunsToItsEnd()
        {
            OpenMenuAsFreePlayer(10);
            var gum = StartNewGame();
            var myTurns = 0;
            var deadline = DateTime.UtcNow.AddSeconds(150);
            while (!Client.IsGameEnded)
            {
                Assert.True(DateTime.UtcNow < deadline, "the game did not end in time");
                Assert.True(WaitForMyTurn(gum), "my turn did not come");
                if (Client.IsGameEnded)
                {
                    break;
                }

                var roundNum = Client.CurrentPlayedRoundNum;
                var bagLetters = Client.InBagLettersNumbers;
                var hand = Client.CurrentPersonalHandLetters.GetEnumerableLetters.ToList();
                var score = Client.GetMyScore;
                myTurns++;
                if (myTurns == 1)
                {
                    // Skip: nothing scored, the rack kept.
                    player.OnMain(() => gum.SkipRound());
                    Assert.True(RecordedRound(roundNum).HasRoundBeenSkipped);
                    Assert.Equal(hand, Client.CurrentPersonalHandLetters.GetEnumerableLetters.ToList());
                }
                else if (myTurns == 2)
                {
                    // Exchange the whole rack: the letters go back to the bag, as many are drawn.
                    Assert.Null(Client.CanSwitchLetters(Client.GameSettings));
                    player.OnMain(() => gum.SkipRound(hand));
                    var round = RecordedRound(roundNum);
                    Assert.True(round.HasLettersBeenSwitched);
                    Assert.True(TestEnvironment.WaitUntil(() => Client.CurrentPersonalHandLetters.LettersNumber == 7, 5));
                    Assert.Equal(bagLetters, Client.InBagLettersNumbers);
                }
                else
                {
                    var word = PlayBestWord(gum);
                    if (word == null)
                    {
                        // No word: a new rack while the bag allows it, else a skip.
                        var canSwitch = Client.CanSwitchLetters(Client.GameSettings) == null;
                        player.OnMain(() => gum.SkipRound(canSwitch ? hand : null));
                        Assert.Equal(canSwitch, RecordedRound(roundNum).HasLettersBeenSwitched);
                    }
                    else
                    {
                        // The move laid on the board is scored by the rules (a lone tile may be told by its
                        // other word) and recorded as scored.
                        Assert.Equal(word.Points, RecordedRound(roundNum).WordPoints);
                        Assert.True(TestEnvironment.WaitUntil(() => Client.IsGameEnded || Client.GetMyScore == score + word.Points, 5));
                    }
                }

                if (roundNum >= 5)
                {
                    // The free-game counter advanced when round 5 began: this tenth game was the last one.
                    Assert.Equal(11, SecurityTool.FreeGameToPlayNum);
                }
            }

            // The end, and its result: the road map with the game's summary.
            Assert.True(Client.RoundsResults.Values.Any(r => r.PlayerId == Client.PlayerId && r.HasWordBeenValidated));
            Assert.False(SecurityTool.StillFreeGamesToPlay);
            player.OnMain(() => gum.GameEndedButtonClicked());
            Assert.True(player.WaitUntil(() => ModalsManager.IsRoadMapModalDisplayed, 5));

            // Its replay: back to the first round's empty board, with the solver's best words for that rack, then forward to the end.
            var endBoard = player.OnMain(() => gum.Board.ToString());
            player.OnMain(() =>
            {
                ModalsManager.RoadMapModal.Dismiss();
                gum.ReplayFastBackwardButtonClicked();
                gum.SpecTopWordsSwitchButtonClicked();
            });
            Assert.DoesNotContain(player.OnMain(() => gum.Board.ToString()), char.IsLetter);
            Assert.True(player.WaitUntil(() => gum.topWordsListManager.topWordItemsLayout.transform.childCount > 0
                                               || gum.topWordsListManager.infoText.text == "Aucun mot possible.", 10));
            player.OnMain(() => gum.ReplayFastForwardButtonClicked());
            Assert.False(gum.IsInReplay);
            Assert.Equal(endBoard, player.OnMain(() => gum.Board.ToString()));

            // Back in the menu, "Entraînement" is refused: no further free game.
            LeaveRoom(gum, false);
            player.OnMain(() => Object.FindFirstObjectByType<MainMenuManager>().TrainingButtonClicked());
            Assert.NotNull(Modal("Vous en voulez plus ?"));
            Assert.Null(ConnectorManager.Connector.LocalServer);
        }

        [Fact]
        public void HandToolsOptionsPauseAndRemainingLettersInMyTurn()
        {
            OpenMenuAsFreePlayer(1);
            var gum = StartNewGame();
            Assert.True(WaitForMyTurn(gum));
            string Hand() => player.OnMain(() => new string(gum.HandLetters.GetEnumerableLetters.ToArray()));
            var sorted = new string(Hand().OrderBy(c => c).ToArray());
            player.OnMain(() => gum.ShuffleLettersButtonClicked());
            Assert.Equal(sorted, new string(Hand().OrderBy(c => c).ToArray()));

            // The in-game option of sorted racks is kept and sorts the rack at once.
            void ClickSortOption() => player.OnMain(() =>
            {
                gum.OptionsButtonClicked();
                Object.FindObjectsByType<OptionsMenuViewItem>(FindObjectsSortMode.None).Single(i => i.itemText.text == "Tri alphabétique des tirages").ItemClicked();
            });
            ClickSortOption();
            Assert.True(OptionsTool.IsOptionEnabled(OptionsMenuItem.SortLettersAlphabetically));
            Assert.Equal(sorted.Trim(), Hand().Replace(" ", "")); // jokers aside
            ClickSortOption();
            Assert.False(OptionsTool.IsOptionEnabled(OptionsMenuItem.SortLettersAlphabetically));

            // A letter laid in a corner, then taken back.
            var board = player.OnMain(() => gum.Board.ToString());
            var letter = sorted.Trim()[0];
            player.OnMain(() => gum.DropLetterOnBoard(letter, false, new SquareMove(0, 0, Direction.HORIZONTAL)));
            Assert.Equal(letter.ToString(), gum.TrainingManager.CurrentWord.Word);
            player.OnMain(() => gum.TakeBackLastLetterButtonClicked());
            Assert.Equal(board, player.OnMain(() => gum.Board.ToString()));

            // In pause the hand tools wait.
            player.OnMain(() => gum.GetMoreMenuButtonClickEvent(ContextMenuItem.PAUSE_RESUME_GAME)());
            Assert.True(gum.IsGameInPause);
            Assert.False(player.OnMain(() => gum.TryClickOnShuffleLettersButton()));
            player.OnMain(() => gum.GetMoreMenuButtonClickEvent(ContextMenuItem.PAUSE_RESUME_GAME)());
            Assert.False(gum.IsGameInPause);

            // The remaining letters: the whole set of 102 but my rack and the board's.
            player.OnMain(() => gum.BagLettersButtonClicked());
            Assert.True(ModalsManager.IsReliquateModalDisplayed);
            player.OnMain(() => gum.HandReliquateButtonClicked());
            var counts = player.OnMain(() => gum.handLine1ReliquateText.text + gum.handLine2ReliquateText.text + gum.handLine3ReliquateText.text);
            Assert.Equal(102 - 7 - board.Count(char.IsLetter), System.Text.RegularExpressions.Regex.Matches(counts, @"\((\d+)\)").Sum(m => int.Parse(m.Groups[1].Value)));
            player.OnMain(() => ModalsManager.ReliquateModal.Dismiss());

            // After the pause the round goes on: my move is recorded and the bot answers.
            var round = Client.CurrentPlayedRoundNum;
            if (PlayBestWord(gum) == null)
            {
                player.OnMain(() => gum.SkipRound());
            }

            RecordedRound(round);
            Assert.True(WaitForMyTurn(gum));
            LeaveRoom(gum, true);
        }

        [Fact]
        public void WordLaidThroughTheHostByABoardClickAndTypedLetters()
        {
            // A bot other than the weakest, picked by its rank in the chooser, as `show` names it.
            OpenMenuAsFreePlayer(1);
            var gum = StartNewGame("Intermédiaire", true);
            Assert.Contains("locbot2", Client.GameRoomPlayers.Keys);
            Assert.True(WaitForMyTurn(gum));

            // A word of the rack across the board, without a joker (else a new rack): a click on its first square, then its letters as keys.
            NewWord HorizontalWord() => player.OnMain(() =>
            {
                var board = new Board.Board(gum.Board);
                board.CleanTemporaryLetters();
                var solutions = FindWordsHelper.FindWords(board, Client.CurrentPersonalHandLetters, CommonUiManager.StoredGameSettings, Client.OdsNum);
                return Enumerable.Range(0, solutions.Count).Select(solutions.Get).FirstOrDefault(w => w.StartingSquare.Direction == Direction.HORIZONTAL && w.JokerIndices.Count == 0);
            });
            NewWord word;
            while ((word = HorizontalWord()) == null)
            {
                var exchanged = Client.CurrentPlayedRoundNum;
                player.OnMain(() => gum.SkipRound(Client.CurrentPersonalHandLetters.GetEnumerableLetters.ToList()));
                RecordedRound(exchanged);
                Assert.True(WaitForMyTurn(gum) && !Client.IsGameEnded);
            }

            var round = Client.CurrentPlayedRoundNum;
            ClickThroughHost(player.OnMain(() => Object.FindObjectsByType<BoardTile>(FindObjectsSortMode.None)
                .Single(t => t.Square.LineIndex == word.StartingSquare.LineIndex && t.Square.ColIndex == word.StartingSquare.ColIndex).boardTileSelectionHandler));
            foreach (var letter in word.Word)
            {
                player.OnMain(() => global::Host.Program.Execute("key", letter.ToString()));
            }

            Assert.True(player.WaitUntil(() => gum.TrainingManager.CurrentWord?.Word == word.Word, 5));
            ClickThroughHost(gum.playButton.button);
            Assert.Equal(word.Points, RecordedRound(round).WordPoints);
            Assert.True(WaitForMyTurn(gum));
            LeaveRoom(gum, true);
        }

        [Fact]
        public void GameLeftInProgressIsOfferedAgainAndResumes()
        {
            OpenMenuAsFreePlayer(1);
            // The dialog after a bot is chosen closes by its cross, and the local server connection ends with it.
            ChooseBot("Débutant", false);
            Assert.True(player.WaitUntil(() => ModalsManager.IsGameStartModalDisplayed && ConnectorManager.Connector.LocalClient != null, 5));
            player.OnMain(() => ModalsManager.GameStartModal.crossToQuitButton.onClick.Invoke());
            Assert.True(TestEnvironment.WaitUntil(() => ConnectorManager.Connector.LocalClient == null && ConnectorManager.Connector.LocalServer == null, 5));
            Assert.False(player.OnMain(() => ModalsManager.IsGameStartModalDisplayed));

            var gum = StartNewGame();
            // One word of mine, then my next turn, when the bot has played.
            Assert.True(WaitForMyTurn(gum));
            var firstRound = Client.CurrentPlayedRoundNum;
            if (PlayBestWord(gum) == null)
            {
                player.OnMain(() => gum.SkipRound());
            }

            RecordedRound(firstRound);
            Assert.True(WaitForMyTurn(gum));
            var round = Client.CurrentPlayedRoundNum;
            var score = Client.GetMyScore;
            var hand = new string(Client.CurrentPersonalHandLetters.GetEnumerableLetters.ToArray());
            var board = player.OnMain(() => gum.Board.ToString());

            // Leaving asks first; the local server goes with the room, the game stays saved.
            LeaveRoom(gum, true);
            Assert.True(File.Exists(ServerBackup.LocalServerBackup.GetBotBackupDbFilePath(1)));

            // The same bot again: its button tells of the game, which resumes where it was left.
            player.OnMain(() => Object.FindFirstObjectByType<MainMenuManager>().TrainingButtonClicked());
            Assert.True(player.WaitUntil(() => Object.FindObjectsByType<BotButton>(FindObjectsSortMode.None).Any(), 5));
            Assert.Equal("Match en cours", player.OnMain(() => Object.FindObjectsByType<BotButton>(FindObjectsSortMode.None)
                .First(b => b.botNameText.text.StartsWith("Débutant")).botInfoText.text));
            player.OnMain(() => Object.FindObjectsByType<BotButton>(FindObjectsSortMode.None)
                .First(b => b.botNameText.text.StartsWith("Débutant")).button.onClick.Invoke());
            Assert.True(player.WaitUntil(() => Object.FindFirstObjectByType<GameUiManager>() != null, 10));
            gum = Find<GameUiManager>();
            Assert.True(WaitForMyTurn(gum));
            Assert.Equal(round, Client.CurrentPlayedRoundNum);
            Assert.Equal(score, Client.GetMyScore);
            Assert.Equal(hand, new string(Client.CurrentPersonalHandLetters.GetEnumerableLetters.ToArray()));
            Assert.Equal(board, player.OnMain(() => gum.Board.ToString()));

            // The resumed game goes on: my move is recorded and the bot answers.
            if (PlayBestWord(gum) == null)
            {
                player.OnMain(() => gum.SkipRound());
            }

            RecordedRound(round);
            Assert.True(WaitForMyTurn(gum));
            LeaveRoom(gum, true);
        }
    }
}

namespace Game.Tests
{
    /// <summary>The rules a training game rests on: where a word may go and what it scores (the shipped word graph).</summary>
    public class TrainingRulesTests
    {
        private static readonly GameSettings Settings = GameSettings.DefaultValue;

        public TrainingRulesTests()
        {
            Assert.Null(WordsList.LoadDawgAsync().GetAwaiter().GetResult());
        }

        private static NewWord Lay(Board.Board board, string word, int line, int col, Direction direction, int jokerIndex = -1)
        {
            var square = new SquareMove(line, col, direction);
            for (var i = 0; i < word.Length; i++)
            {
                board.AddUserLetter(word[i], i == jokerIndex, new SquareMove(square, i));
            }

            return PointTools.ComputeScore(board, square, new List<string>(), Settings, 9);
        }

        [Fact]
        public void FirstWordCoversTheCentreStarAndTakesItsBonuses()
        {
            // CHATS on H4: C on a double letter, S on the star (double word): (3*2 + 4+1+1+1) * 2.
            var board = new Board.Board();
            Assert.Equal(26, Lay(board, "CHATS", 7, 3, Direction.HORIZONTAL).Points);
            Assert.True(PointTools.IsWordCorrectlyAnchored(board, new SquareMove(7, 3, Direction.HORIZONTAL)));

            // A joker scores 0 but keeps the word bonus: (3*2 + 0 + 1+1+1) * 2.
            var jokerBoard = new Board.Board();
            var withJoker = Lay(jokerBoard, "CHATS", 7, 3, Direction.HORIZONTAL, 1);
            Assert.Equal(18, withJoker.Points);
            Assert.Equal(new List<int> { 1 }, withJoker.JokerIndices);

            // Off the star, a first word is not placed correctly.
            var offCentre = new Board.Board();
            Lay(offCentre, "CHATS", 6, 3, Direction.HORIZONTAL);
            Assert.False(PointTools.IsWordCorrectlyAnchored(offCentre, new SquareMove(6, 3, Direction.HORIZONTAL)));
        }

        [Fact]
        public void LaterWordsScoreTheirCrossWordsAndTheSevenLetterBonus()
        {
            // CHAT is on the board (H5); AS laid down from G9 also makes CHATS: A on a double letter
            // (1*2 + 1) plus the cross word 3+4+1+1+1.
            var board = new Board.Board();
            board.AddClassicWord(new NewWord("CHAT", new SquareMove(7, 4, Direction.HORIZONTAL), 0, new List<int>(), 4, new List<int>()),
                new HandLetters("CHAT", 7), 9);
            var notExistingWords = new List<string>();
            Lay(board, "AS", 6, 8, Direction.VERTICAL);
            var word = PointTools.ComputeScore(board, new SquareMove(6, 8, Direction.VERTICAL), notExistingWords, Settings, 9);
            Assert.Equal(13, word.Points);
            Assert.Empty(notExistingWords);
            Assert.True(PointTools.IsWordCorrectlyAnchored(board, new SquareMove(6, 8, Direction.VERTICAL)));

            // A word that touches nothing on the board is not placed correctly.
            var apart = new Board.Board(board);
            apart.CleanTemporaryLetters();
            Lay(apart, "AS", 1, 1, Direction.HORIZONTAL);
            Assert.False(PointTools.IsWordCorrectlyAnchored(apart, new SquareMove(1, 1, Direction.HORIZONTAL)));

            // All seven letters of the rack: the solver's best move takes the 50-point bonus, and the
            // board scores that move the same: M on a double letter, (4+1+1+1+1+1+1) * 2 + 50.
            var best = FindWordsHelper.FindWords(new Board.Board(), new HandLetters("MAISONS", 7), Settings, 9).Get(0);
            Assert.Equal("MAISONS", best.Word);
            Assert.Equal(70, best.Points);
            Assert.Equal(70, PointTools.ComputePotentialWordScore(new Board.Board(), best.Word, best.JokerIndices, best.StartingSquare, Settings, 9));
        }
    }
}
