/*
 * Creates, stacks and tears down the game's UI modal dialogs, keeping the open ones in shared
 * static state so that other code can query and drive them without a reference to the manager.
 * Each Display method calls ShowModal, which builds a presentation wrapper under modalStack,
 * places the chosen prefab inside it, records the modal in creation order with its wrapper, and
 * only then runs the modal's own InitAndDisplay. The static accessors and flags read that list to
 * find the newest modal of a given type. PopModal removes a modal from the list and the dictionary
 * and destroys its wrapper. The progress modal lives outside this list: it is a separate layout
 * object that is switched on and off, and while it is displayed it takes key presses ahead of
 * every listed modal. Awake must run before any other member is used, since it is what creates the
 * static collections.
 */
using Board;
using Game;
using Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using ClientServer;
using UnityEngine;
using Logger = Utils.Logger;

namespace Modal
{
    // There will be only one ModalsManager instantiated.
    // Do NOT instantiate any modal other than via this class.
    public class ModalsManager : MonoBehaviour
    {
        /// <summary>
        /// Parent of every presentation wrapper. Each new wrapper is moved to the last sibling, so
        /// it draws above the wrappers created before it.
        /// </summary>
        public Transform modalStack;
        /// <summary>
        /// Instantiated once per modal as its container. The modal prefab goes into its Content, or
        /// into its root for full-screen mobile prefabs.
        /// </summary>
        public ModalPresentation modalPresentationPrefab;
        /// <summary>
        /// Used by every DisplayAskModal overload and by DisplayDontShowAgainAskModal. Its instance
        /// is read as a plain ButtonsModal.
        /// </summary>
        public GameObject askModalPrefab;
        public GameObject activationKeyModalPrefab;
        public GameObject aboutModalPrefab;
        public GameObject playerPasswordModalPrefab;
        /// <summary>
        /// The three account prefabs are checked by TryDisplayAccountModal before use. If one is
        /// unassigned or lacks the expected component, a fallback ask modal is shown instead.
        /// </summary>
        public GameObject accountLoginModalPrefab;
        public GameObject createAccountModalPrefab;
        public GameObject accountPasswordResetModalPrefab;
        /// <summary>
        /// Checked in DisplaySubscribeOffersModal in the same way as the account prefabs, with its
        /// own fallback message.
        /// </summary>
        public GameObject subscribeOffersModalPrefab;
        public GameObject chooseLicenciePlayerModalPrefab;
        public GameObject playersRankingModalPrefab;
        public GameObject connectedPlayersModalPrefab;
        public GameObject dgPlayersModalPrefab;
        public GameObject joinMatchModalPrefab;
        public GameObject reconnectToMatchModalPrefab;
        public GameObject checkWordModalPrefab;
        public GameObject verifyWordModalPrefab;
        public GameObject chooseBotModalPrefab;
        public GameObject delayedGamesModalPrefab;
        public GameObject gameStartModalPrefab;
        public GameObject customGameSettingsModalPrefab;
        public GameObject customTimeSettingsModalPrefab;
        public GameObject additionalMinuteSettingsModalPrefab;
        public GameObject contestSettingsModalPrefab;
        public GameObject chooseStartPlayerModalPrefab;
        public GameObject matchmakingGameTypesListModalPrefab;
        public GameObject reliquateModalPrefab;
        public GameObject chooseJokerLetterModalPrefab;
        public GameObject switchLettersModalPrefab;
        public GameObject roadMapModalPrefab;
        /// <summary>
        /// Layout object that hosts the progress modal. It is active during Awake, switched off in
        /// Start, and toggled afterwards through SetProgressModalDisplayed.
        /// </summary>
        public GameObject progressModalLayout;
        /// <summary>
        /// Inspector reference that Awake copies into the static ProgressModal, so the static
        /// accessors can reach it.
        /// </summary>
        public ProgressModal progressModal;

        /// <summary>
        /// Stays null when no progressModal was assigned. IsProgressModalDisplayed checks for that
        /// before using it.
        /// </summary>
        public static ProgressModal ProgressModal { get; private set; }

        // Contains the instantiated modals in their order of creation.
        private static List<ButtonsModal> InstantiatedModals { get; set; }
        /// <summary>
        /// Maps each tracked modal to the wrapper created for it. InstantiateModal adds the entry
        /// and PopModal removes it, so the keys match the list as long as modals leave through
        /// PopModal.
        /// </summary>
        private static Dictionary<ButtonsModal, ModalPresentation> PresentationsByModal { get; set; }

        /// <summary>
        /// These accessors return the newest instance of their type that is still in the list, or
        /// null. The paired Is…Displayed flags only test that such an instance exists; they do not
        /// read its IsDisplayed state.
        /// </summary>
        public static PlayerPasswordModal PlayerPasswordModal => GetLatestModal<PlayerPasswordModal>();
        public static bool IsPlayerPasswordModalDisplayed => PlayerPasswordModal != null;

        public static AccountLoginModal AccountLoginModal => GetLatestModal<AccountLoginModal>();
        public static CreateAccountModal CreateAccountModal => GetLatestModal<CreateAccountModal>();
        public static AccountPasswordResetModal AccountPasswordResetModal => GetLatestModal<AccountPasswordResetModal>();
        public static SubscribeOffersModal SubscribeOffersModal => GetLatestModal<SubscribeOffersModal>();

        public static PlayersRankingModal PlayersRankingModal => GetLatestModal<PlayersRankingModal>();
        public static bool IsPlayersRankingModalDisplayed => PlayersRankingModal != null;
        public static ConnectedPlayersModal ConnectedPlayersModal => GetLatestModal<ConnectedPlayersModal>();
        public static bool IsConnectedPlayersModalDisplayed => ConnectedPlayersModal != null;
        public static DgPlayersModal DgPlayersModal => GetLatestModal<DgPlayersModal>();
        public static bool IsDgPlayersModalDisplayed => DgPlayersModal != null;
        public static JoinMatchModal JoinMatchModal => GetLatestModal<JoinMatchModal>();
        public static bool IsJoinMatchModalDisplayed => JoinMatchModal != null;
        public static ReconnectToMatchModal ReconnectToMatchModal => GetLatestModal<ReconnectToMatchModal>();
        public static bool IsReconnectToMatchModalDisplayed => ReconnectToMatchModal != null;

        public static GameStartModal GameStartModal => GetLatestModal<GameStartModal>();
        public static bool IsGameStartModalDisplayed => GameStartModal != null;
        public static ChooseStartPlayerModal ChooseStartPlayerModal => GetLatestModal<ChooseStartPlayerModal>();
        public static bool IsChooseStartPlayerModalDisplayed => ChooseStartPlayerModal != null;

        public static MatchmakingGameTypesListModal MatchmakingGameTypesListModal => GetLatestModal<MatchmakingGameTypesListModal>();
        public static bool IsMatchmakingGameTypesListModalDisplayed => MatchmakingGameTypesListModal != null;

        public static ReliquateModal ReliquateModal => GetLatestModal<ReliquateModal>();
        public static bool IsReliquateModalDisplayed => ReliquateModal != null;
        public static ChooseJokerLetterModal ChooseJokerLetterModal => GetLatestModal<ChooseJokerLetterModal>();
        public static bool IsChooseJokerLetterModalDisplayed => ChooseJokerLetterModal != null;
        public static SwitchLettersModal SwitchLettersModal => GetLatestModal<SwitchLettersModal>();
        public static bool IsSwitchLettersModalDisplayed => SwitchLettersModal != null;

        public static DelayedGamesModal DelayedGamesModal => GetLatestModal<DelayedGamesModal>();
        public static bool IsDelayedGamesModalDisplayed => DelayedGamesModal != null;
        public static RoadMapModal RoadMapModal => GetLatestModal<RoadMapModal>();
        public static bool IsRoadMapModalDisplayed => RoadMapModal != null;

        /// <summary>
        /// Unlike the per-type flags, this one checks each tracked modal's IsDisplayed, and it also
        /// counts a displayed progress modal.
        /// </summary>
        public static bool IsSomeModalDisplayed => IsProgressModalDisplayed() || InstantiatedModals.Any(modal => modal.IsDisplayed);

        /// <summary>
        /// The list only grows at its end, and removals keep the order of the rest, so the last
        /// match of the type is the most recently created one still open.
        /// </summary>
        private static TModal GetLatestModal<TModal>() where TModal : ButtonsModal => InstantiatedModals.OfType<TModal>().LastOrDefault();

        /// <summary>
        /// Closes every game-start flow that belongs to a non-local client, including the settings
        /// sub-modals opened from a GameStartModal.
        /// </summary>
        public static void DismissOnlineGameStartModals()
        {
            // The filter maps each settings modal to the GameStartModal it was opened from. That
            // lets a whole game-start flow be matched through its parent's client. Reverse puts
            // the newest first, so sub-modals are dismissed before the GameStartModal under them.
            var onlineGameStartModals = InstantiatedModals.Where(modal =>
            {
                var gameStartModal = modal switch
                {
                    GameStartModal startModal => startModal,
                    CustomGameSettingsModal customGameSettingsModal => customGameSettingsModal.GameStartModal,
                    CustomTimeSettingsModal customTimeSettingsModal => customTimeSettingsModal.GameStartModal,
                    AdditionalMinuteSettingsModal additionalMinuteSettingsModal => additionalMinuteSettingsModal.GameStartModal,
                    ContestSettingsModal contestSettingsModal => contestSettingsModal.GameStartModal,
                    ChooseStartPlayerModal chooseStartPlayerModal => chooseStartPlayerModal.GameStartModal,
                    _ => null
                };
                // A null modal or a null Client makes the chain null, and null == false is false.
                // So only an explicit IsLocal of false selects a modal. For example, a local
                // client gives true == false, which is false, so that modal is kept.
                return gameStartModal?.Client?.IsLocal == false;
            }).Reverse();
            foreach (var onlineGameStartModal in onlineGameStartModals.ToArray()) // .ToArray() because the Dimiss() call will change the modals field.
                onlineGameStartModal.Dismiss();
        }

        /// <summary>
        /// Both removals do nothing when the modal is absent, so a second call for the same modal
        /// does not throw. The wrapper is destroyed only when a dictionary entry was actually
        /// removed.
        /// </summary>
        public static void PopModal(ButtonsModal buttonsModal)
        {
            InstantiatedModals.Remove(buttonsModal);
            if (PresentationsByModal.Remove(buttonsModal, out var modalPresentation))
            {
                // Destroy in Unity takes effect at the end of the frame. Deactivating first hides
                // the wrapper and its modal at once.
                modalPresentation.gameObject.SetActive(false);
                Destroy(modalPresentation.gameObject);
            }
        }

        /// <summary>
        /// Public and run by Unity before Start. Until it runs, the static collections are null and
        /// the static members that read them throw.
        /// </summary>
        public void Awake()
        {
            // Reads the ProgressModal component from the assigned object's GameObject and exposes
            // it through the static property.
            if (progressModal != null)
                ProgressModal = progressModal.GetComponent<ProgressModal>();
            if (progressModalLayout != null)
                progressModalLayout.SetActive(true); // Being active, its ProgressModal's Awake() is immediately called, and ProgressModal accessible.
            // The collections are recreated on each Awake, so any modals an earlier instance was
            // tracking are no longer listed.
            InstantiatedModals = new List<ButtonsModal>();
            PresentationsByModal = new Dictionary<ButtonsModal, ModalPresentation>();
        }

        /// <summary>
        /// Unity calls Start after the Awake of the objects already in the scene. Switching the
        /// layout off here leaves the progress modal initialized but hidden.
        /// </summary>
        private void Start()
        {
            if (progressModalLayout != null)
                progressModalLayout.SetActive(false); // ProgressModal instantiated and prepared to display if asked for.
        }

        #region Display Modals
        #region Wait
        /// <summary>
        /// The static overloads forward to the manager instance reached through
        /// Managers.UiManager.CommonUiManager. They can only work once that chain is set up.
        /// </summary>
        public static void StaticDisplayAskModal(string message, bool dismissOnButtonClicked = true, bool displayCrossToQuit = false, bool isWide = false, string modalId = null)
        {
            Managers.UiManager.CommonUiManager.ModalsManager.DisplayAskModal(message, dismissOnButtonClicked, displayCrossToQuit, isWide, modalId);
        }

        public static void StaticDisplayAskModal(string title, string message, Action okAction = null, bool dismissOnButtonClicked = true, bool displayCrossToQuit = false, bool isWide = false, string modalId = null)
        {
            Managers.UiManager.CommonUiManager.ModalsManager.DisplayAskModal(title, message, okAction, dismissOnButtonClicked, displayCrossToQuit, isWide, modalId);
        }

        public static void StaticDisplayAskModal(string title, string message, string positiveText, Action positiveAction, bool dismissOnButtonClicked = true, bool displayCrossToQuit = false, bool isWide = false, string modalId = null)
        {
            Managers.UiManager.CommonUiManager.ModalsManager.DisplayAskModal(title, message, positiveText, positiveAction, dismissOnButtonClicked, displayCrossToQuit, isWide, modalId);
        }

        public static void StaticDisplayAskModal(string title, string message, string negativeText, string positiveText, Action negativeAction, Action positiveAction, bool dismissOnButtonClicked = true,
            bool displayCrossToQuit = false, bool isWide = false, string modalId = null)
        {
            Managers.UiManager.CommonUiManager.ModalsManager.DisplayAskModal(title, message, negativeText, positiveText, negativeAction, positiveAction, dismissOnButtonClicked, displayCrossToQuit, isWide, modalId);
        }

        /// <summary>
        /// Message-only variant: the title is null and no OK action is set.
        /// </summary>
        public void DisplayAskModal(string message, bool dismissOnButtonClicked = true, bool displayCrossToQuit = false, bool isWide = false, string modalId = null)
        {
            ShowModal<ButtonsModal>(askModalPrefab, modal => modal.InitAndDisplay(null, message, okAction: null, dismissOnButtonClicked: dismissOnButtonClicked, displayCrossToQuit: displayCrossToQuit,
                    isWide: isWide, modalId: modalId));
        }

        /// <summary>
        /// Title and message variant, with an optional action for the single OK button.
        /// </summary>
        public void DisplayAskModal(string title, string message, Action okAction = null, bool dismissOnButtonClicked = true, bool displayCrossToQuit = false, bool isWide = false, string modalId = null)
        {
            ShowModal<ButtonsModal>(askModalPrefab, modal => modal.InitAndDisplay(title, message, okAction: okAction, dismissOnButtonClicked: dismissOnButtonClicked,
                    displayCrossToQuit: displayCrossToQuit, isWide: isWide, modalId: modalId));
        }

        /// <summary>
        /// Single-button variant with its own caption for the positive button.
        /// </summary>
        public void DisplayAskModal(string title, string message, string positiveText, Action positiveAction, bool dismissOnButtonClicked = true, bool displayCrossToQuit = false, bool isWide = false, string modalId = null)
        {
            ShowModal<ButtonsModal>(askModalPrefab, modal => modal.InitAndDisplay(title, message, positiveText, positiveAction: positiveAction, dismissOnButtonClicked: dismissOnButtonClicked,
                displayCrossToQuit: displayCrossToQuit, isWide: isWide, modalId: modalId));
        }

        /// <summary>
        /// Two-button variant: each button gets its own caption and callback.
        /// </summary>
        public void DisplayAskModal(string title, string message, string negativeText, string positiveText, Action negativeAction, Action positiveAction, bool dismissOnButtonClicked = true, bool displayCrossToQuit = false,
            bool isWide = false, string modalId = null)
        {
            ShowModal<ButtonsModal>(askModalPrefab, modal => modal.InitAndDisplay(title, message, negativeText, positiveText, negativeAction: negativeAction, positiveAction: positiveAction, dismissOnButtonClicked: dismissOnButtonClicked,
                displayCrossToQuit: displayCrossToQuit, isWide: isWide, modalId: modalId));
        }

        /// <summary>
        /// The negative button stores true under the preference key for this explanation type, and
        /// the OK button has no action. The dismiss, cross and width options keep their defaults.
        /// </summary>
        public void DisplayDontShowAgainAskModal(string text, ExplanationDialogType type)
        {
            ShowModal<ButtonsModal>(askModalPrefab, modal =>
                modal.InitAndDisplay(null, text, "Ne plus afficher", "OK",
                    () => Tools.PlayerPrefsTool.SetBool(ExplanationDialogHelper.GetKey(type), true), null));
        }

        /// <summary>
        /// canBeDismissed and the callback, which receives the activated key string, are passed
        /// straight to the modal.
        /// </summary>
        public void DisplayActivationKeyModal(string errorMessage, bool canBeDismissed, Action<string> keyActivatedSuccessfullyAction)
        {
            ShowModal<ActivationKeyModal>(activationKeyModalPrefab, modal => modal.InitAndDisplay(errorMessage, canBeDismissed, keyActivatedSuccessfullyAction));
        }

        public void DisplayAboutModal(bool isDebug, Action checkForNewAppVersionAction)
        {
            ShowModal<AboutModal>(aboutModalPrefab, modal => modal.InitAndDisplay(isDebug, checkForNewAppVersionAction));
        }
        #endregion
        #region Account
        /// <summary>
        /// The password modal is always created. When shouldBypassPassword is set, validation is
        /// attempted immediately on the instance just returned, after its initialization.
        /// </summary>
        public void DisplayPlayerPasswordModal(IChoosePlayerHandler choosePlayerHandler, TournamentPlayer player,
            IdentificationType identificationType, bool shouldBypassPassword)
        {
            var playerPasswordModal = ShowModal<PlayerPasswordModal>(playerPasswordModalPrefab, modal => modal.InitAndDisplay(choosePlayerHandler, player, identificationType));
            if (shouldBypassPassword)
                playerPasswordModal.TryValidate();
        }

        /// <summary>
        /// Returns whether an account modal is available. If a login modal is already open, no
        /// second one is created, and the continuation is set on the existing one.
        /// </summary>
        public bool DisplayAccountLoginModal(string verificationEmail = null, Action loginContinuation = null)
        {
            var displayed = TryDisplayAccountModal<AccountLoginModal>(accountLoginModalPrefab, modal => modal.InitAndDisplay(verificationEmail));
            if (displayed && loginContinuation != null)
                AccountLoginModal.SetLoginContinuation(loginContinuation);
            return displayed;
        }

        /// <summary>
        /// Does nothing while a subscription modal is already open, so repeated calls never stack a
        /// second one.
        /// </summary>
        public void DisplaySubscribeOffersModal(bool isExpired, Action subscribeAction)
        {
            if (SubscribeOffersModal != null)
                return;
            if (subscribeOffersModalPrefab == null || subscribeOffersModalPrefab.GetComponent<SubscribeOffersModal>() == null)
            {
                Logger.LogError("Subscription offer modal unavailable: assign SubscribeOffersModal to ModalsManager.");
                DisplayAskModal("Abonnement ClassiJeu", "Cette fonctionnalité est indisponible pour le moment.");
                return;
            }
            ShowModal<SubscribeOffersModal>(subscribeOffersModalPrefab, modal => modal.InitAndDisplay(isExpired, subscribeAction));
        }

        public bool DisplayCreateAccountModal()
        {
            return TryDisplayAccountModal<CreateAccountModal>(createAccountModalPrefab, modal => modal.InitAndDisplay());
        }

        public bool DisplayAccountPasswordResetModal(string email = null)
        {
            return TryDisplayAccountModal<AccountPasswordResetModal>(accountPasswordResetModalPrefab, modal => modal.InitAndDisplay(email));
        }

        /// <summary>
        /// Returns false only when the prefab is missing or lacks a T component, after logging and
        /// showing a fallback ask modal. It returns true both when a new modal is shown and when
        /// one of type T is already open.
        /// </summary>
        private bool TryDisplayAccountModal<T>(GameObject prefab, Action<T> initialize) where T : AccountFormModal
        {
            if (prefab == null || prefab.GetComponent<T>() == null)
            {
                Logger.LogError($"Account modal unavailable: assign a prefab with {typeof(T).Name} to ModalsManager.");
                DisplayAskModal("Compte non-licencié(e)", "Cette fonctionnalité est indisponible pour le moment.");
                return false;
            }

            // Skipping creation when a T is already listed keeps at most one modal of each account
            // form open through this path.
            if (GetLatestModal<T>() == null)
                ShowModal(prefab, initialize);

            return true;
        }
        #endregion
        #region Game Creation
        /// <summary>
        /// Each settings modal below is passed the GameStartModal it belongs to.
        /// DismissOnlineGameStartModals reads that link to close the sub-modals together with their
        /// parent.
        /// </summary>
        public void DisplayCustomGameSettingsModal(GameStartModal gameStartModal)
        {
            ShowModal<CustomGameSettingsModal>(customGameSettingsModalPrefab, modal => modal.InitAndDisplay(gameStartModal));
        }

        /// <summary>
        /// roundTime is passed unchanged as the initial value of the time settings modal.
        /// </summary>
        public void DisplayCustomTimeSettingsModal(GameStartModal gameStartModal, int roundTime)
        {
            ShowModal<CustomTimeSettingsModal>(customTimeSettingsModalPrefab, modal => modal.InitAndDisplay(gameStartModal, roundTime));
        }

        public void DisplayAdditionalMinuteSettingsModal(GameStartModal gameStartModal, bool isAdditionalMinuteEnabled, bool isAnyPointsPenalty)
        {
            ShowModal<AdditionalMinuteSettingsModal>(additionalMinuteSettingsModalPrefab, modal => modal.InitAndDisplay(gameStartModal, isAdditionalMinuteEnabled, isAnyPointsPenalty));
        }

        public void DisplayContestSettingsModal(GameStartModal gameStartModal, bool isContestManual, bool isAnyPointsPenalty)
        {
            ShowModal<ContestSettingsModal>(contestSettingsModalPrefab, modal => modal.InitAndDisplay(gameStartModal, isContestManual, isAnyPointsPenalty));
        }

        /// <summary>
        /// baseStartingPlayerId is passed to the modal as its initial choice.
        /// </summary>
        public void DisplayChooseStartPlayerModal(GameStartModal gameStartModal, string baseStartingPlayerId)
        {
            ShowModal<ChooseStartPlayerModal>(chooseStartPlayerModalPrefab, modal => modal.InitAndDisplay(gameStartModal, baseStartingPlayerId));
        }

        /// <summary>
        /// The game settings are forwarded unchanged, and the modal lists them.
        /// </summary>
        public void DisplayMatchmakingGameTypesListModal(IEnumerable<MatchmakingGameSettings> gamesSettings)
        {
            ShowModal<MatchmakingGameTypesListModal>(matchmakingGameTypesListModalPrefab, modal => modal.InitAndDisplay(gamesSettings));
        }

        public void DisplayVerifyWordModal()
        {
            ShowModal<VerifyWordModal>(verifyWordModalPrefab, modal => modal.InitAndDisplay());
        }
        #endregion
        #region Game Stop
        /// <summary>
        /// Receives the handler that will be told which listed player was picked and how they
        /// identify.
        /// </summary>
        public void DisplayChooseLicenciePlayerModal(IChoosePlayerHandler choosePlayerHandler, List<TournamentPlayer> players, IdentificationType identificationType)
        {
            ShowModal<ChooseLicenciePlayerModal>(chooseLicenciePlayerModalPrefab, modal => modal.InitAndDisplay(choosePlayerHandler, players, identificationType));
        }
        #endregion
        #region Game Play
        /// <summary>
        /// askerPlayerId and isTopRanking are handed to the ranking modal along with the player map
        /// and ranks.
        /// </summary>
        public void DisplayPlayersRankingModal(IReadOnlyDictionary<string, ClassicOnlinePlayer> players, List<PlayerRank> playerRanks,
            bool isTopRanking, string askerPlayerId)
        {
            ShowModal<PlayersRankingModal>(playersRankingModalPrefab, modal => modal.InitAndDisplay(players, playerRanks, isTopRanking, askerPlayerId));
        }

        /// <summary>
        /// isInvitation is forwarded to the connected players modal unchanged.
        /// </summary>
        public void DisplayConnectedPlayersModal(IEnumerable<IRoomPlayerInfo> roomPlayerInfos, bool isInvitation)
        {
            ShowModal<ConnectedPlayersModal>(connectedPlayersModalPrefab, modal => modal.InitAndDisplay(roomPlayerInfos, isInvitation));
        }

        public void DisplayDgPlayersModal(IEnumerable<ClassicOnlinePlayer> players)
        {
            ShowModal<DgPlayersModal>(dgPlayersModalPrefab, modal => modal.InitAndDisplay(players));
        }

        public void DisplayJoinMatchModal(IEnumerable<GameRoomTransfer> rooms)
        {
            ShowModal<JoinMatchModal>(joinMatchModalPrefab, modal => modal.InitAndDisplay(rooms));
        }

        public void DisplayReconnectToMatchModal(List<IRetrievedBaseClassicMatchInfo> matchesList)
        {
            ShowModal<ReconnectToMatchModal>(reconnectToMatchModalPrefab, modal => modal.InitAndDisplay(matchesList));
        }

        /// <summary>
        /// The callback receives an int from the modal once a bot is chosen.
        /// </summary>
        public void DisplayChooseBotModal(Action<int> botChosenAction)
        {
            ShowModal<ChooseBotModal>(chooseBotModalPrefab, modal => modal.InitAndDisplay(botChosenAction));
        }

        public void DisplayDelayedGamesModal()
        {
            ShowModal<DelayedGamesModal>(delayedGamesModalPrefab, modal => modal.InitAndDisplay());
        }

        /// <summary>
        /// The title depends only on whether a game type was given. Without one, the modal is set
        /// up for a matchmaking search; with one, for a new delayed game.
        /// </summary>
        public void DisplayMatchmakingGameStartModal(ClassicClient client, MatchmakingGameType? gameType = null)
        {
            string title = !gameType.HasValue ? "Recherche de partie" : "Nouvelle partie en différé";
            ShowModal<GameStartModal>(gameStartModalPrefab, modal => modal.InitAndDisplayForMatchmaking(title, client, gameType));
        }

        /// <summary>
        /// The title gains the delayed suffix only when isDelayedGame is true. The other arguments
        /// go to the regular InitAndDisplay, not the matchmaking one.
        /// </summary>
        public void DisplayLiveOrDelayedGameStartModal(ClassicClient client, int botLevel, bool isDelayedGame, IOnlinePlayer[] playersToInvite)
        {
            string title = "Nouvelle partie" + (isDelayedGame ? " en différé" : "");
            ShowModal<GameStartModal>(gameStartModalPrefab, modal => modal.InitAndDisplay(title, client, botLevel, isDelayedGame, playersToInvite));
        }

        /// <summary>
        /// Both strings are optional, so the modal can open empty or prefilled. The side argument
        /// defaults to UiUtils.LeftOrRight.Default.
        /// </summary>
        public void DisplayCheckWordModal(string baseTirage = null, string baseWord = null, UiUtils.LeftOrRight displayToTheLeftOrRight = UiUtils.LeftOrRight.Default)
        {
            ShowModal<CheckWordModal>(checkWordModalPrefab, modal => modal.InitAndDisplay(baseTirage, baseWord, displayToTheLeftOrRight));
        }

        public void DisplayReliquateModal()
        {
            ShowModal<ReliquateModal>(reliquateModalPrefab, modal => modal.InitAndDisplay());
        }

        /// <summary>
        /// Overload for a joker already on the board: the modal receives the board square.
        /// </summary>
        public void DisplayChooseJokerLetterModal(Square boardJokerSquare, string wordBeingInserted)
        {
            ShowModal<ChooseJokerLetterModal>(chooseJokerLetterModalPrefab, modal => modal.InitAndDisplay(boardJokerSquare, wordBeingInserted));
        }

        /// <summary>
        /// Overload for a joker in the hand: the chosen letter is passed back through the callback.
        /// </summary>
        public void DisplayChooseJokerLetterModal(Action<char> handJokerLetterSelected, string wordBeingInserted = null)
        {
            ShowModal<ChooseJokerLetterModal>(chooseJokerLetterModalPrefab, modal => modal.InitAndDisplay(handJokerLetterSelected, wordBeingInserted));
        }

        /// <summary>
        /// canExchange and exchangeLetters are passed to the modal, which can check and perform the
        /// exchange through them.
        /// </summary>
        public void DisplaySwitchLettersModal(HandLetters handLetters, Func<bool> canExchange, Action<IEnumerable<char>> exchangeLetters)
        {
            ShowModal<SwitchLettersModal>(switchLettersModalPrefab, modal => modal.InitAndDisplay(handLetters, canExchange, exchangeLetters));
        }

        /// <summary>
        /// The round results are keyed by an int and forwarded along with both players and the game
        /// state flags.
        /// </summary>
        public void DisplayRoadMapModal(OnlinePlayer leftPlayer, OnlinePlayer rightPlayer, string playerIdToDisplay,
            Dictionary<int, ClassicRoundResult> roundResults, bool isRanked, bool isGameEnded, bool isDelayedGame)
        {
            ShowModal<RoadMapModal>(roadMapModalPrefab, modal =>
                modal.InitAndDisplay(leftPlayer, rightPlayer, playerIdToDisplay, roundResults, isRanked, isGameEnded, isDelayedGame));
        }
        #endregion
        #endregion

        // Display the modal prefab, and initialize it with its InitAndDisplay() method using the initialize action.
        private T ShowModal<T>(GameObject prefab, Action<T> initialize) where T : ButtonsModal
        {
            // The modal is added to the list before initialize runs. During its own
            // InitAndDisplay, the accessors and FindDialogById can already find it.
            var modal = InstantiateModal<T>(prefab);
            InstantiatedModals.Add(modal);
            initialize(modal);
            return modal;
        }

        /// <summary>
        /// Builds one wrapper and one prefab instance, stretches both to fill their parents, and
        /// records the pair in PresentationsByModal.
        /// </summary>
        private T InstantiateModal<T>(GameObject prefab) where T : ButtonsModal
        {
            var modalPresentation = Instantiate(modalPresentationPrefab, modalStack, false);
            // The hover disabler is applied separately to the wrapper and to the prefab instance,
            // because each is instantiated on its own.
            Tools.MobileButtonHoverDisabler.ApplyToButtonsIn(modalPresentation.gameObject);

            var presentationRectTransform = (RectTransform)modalPresentation.transform;
            StretchToParent(presentationRectTransform);
            // Being the last child of modalStack, the new wrapper renders above every modal opened
            // before it.
            presentationRectTransform.SetAsLastSibling();
            // Prefabs carrying MobileFullScreenModal skip the wrapper's Content and sit directly
            // under its root, so they fill the whole wrapper area.
            var modalContent = prefab.GetComponent<MobileFullScreenModal>() != null ? modalPresentation.transform : modalPresentation.Content;
            var modalGameObject = Instantiate(prefab, modalContent, false);
            Tools.MobileButtonHoverDisabler.ApplyToButtonsIn(modalGameObject);
            StretchToParent((RectTransform)modalGameObject.transform);
            // The component is fetched as T. Only the account and subscription paths check
            // beforehand that the prefab carries it.
            var modal = modalGameObject.GetComponent<T>();
            // Dictionary.Add throws on a duplicate key. Each call creates a new component, so keys
            // stay distinct.
            PresentationsByModal.Add(modal, modalPresentation);

            return modal;
        }

        /// <summary>
        /// Anchors at 0 and 1 with zero offsets make the rect cover its parent exactly. For
        /// example, a 1080×1920 parent yields a 1080×1920 child centered on it.
        /// </summary>
        private static void StretchToParent(RectTransform rectTransform)
        {
            rectTransform.anchorMin = Vector2.zero;
            rectTransform.anchorMax = Vector2.one;
            rectTransform.anchoredPosition = Vector2.zero;
            rectTransform.sizeDelta = Vector2.zero;
            rectTransform.offsetMin = Vector2.zero;
            rectTransform.offsetMax = Vector2.zero;
        }

        public static ButtonsModal FindDialogById(string modalId)
        {
            // A null id matches nothing, because modals with a null ModalId are skipped. When
            // several modals share an id, the newest one is returned.
            return InstantiatedModals.LastOrDefault(buttonsModal => buttonsModal.ModalId != null && buttonsModal.ModalId == modalId);
        }

        public static bool IsProgressModalDisplayed(string modalId = null)
        {
            // A null modalId means any displayed progress modal counts. Otherwise its ModalId must
            // also equal the given one.
            return ProgressModal != null && ProgressModal.IsDisplayed && (modalId == null || ProgressModal.ModalId == modalId);
        }

        public static void KeyPressed(KeyPressedType keyType)
        {
            // While the progress modal is shown and active, it swallows the key, so nothing in the
            // list receives it.
            if (IsProgressModalDisplayed() && ProgressModal.isActiveAndEnabled)
                return;

            // The scan runs from newest to oldest, and only the first modal that is both displayed
            // and active gets the key. Modals underneath it never see it.
            for (int i = InstantiatedModals.Count - 1; i >= 0; i--)
            {
                var modal = InstantiatedModals[i];
                if (modal.IsDisplayed && modal.isActiveAndEnabled)
                {
                    modal.KeyPressed(keyType);
                    return;
                }
            }
        }

        /// <summary>
        /// Unlike key presses, a size change goes to every displayed and active modal and to the
        /// progress modal, not just the topmost one.
        /// </summary>
        public static void OnSizeUpdated()
        {
            if (IsProgressModalDisplayed() && ProgressModal.isActiveAndEnabled)
                ProgressModal.OnSizeUpdated();
            foreach (var modal in InstantiatedModals.Where(modal => modal.IsDisplayed && modal.isActiveAndEnabled))
                modal.OnSizeUpdated();
        }

        public void SetProgressModalDisplayed(bool display)
        {
            // Unlike Awake and Start, this does not check progressModalLayout for null, so it must
            // be assigned before this is called.
            progressModalLayout.SetActive(display);
        }
    }
}
