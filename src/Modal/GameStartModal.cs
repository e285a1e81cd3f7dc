/*
 * Drives the pre-game settings dialog for a classic word game: it is opened either to create or
 * join a room, or to search for or create a matchmaking game, and it reads every option back from
 * its picker layouts. InitAndDisplay or InitAndDisplayForMatchmaking must run first; InitVars
 * captures the client and mode flags that almost every property depends on, then InitUi fills each
 * picker row from the client state and stored preferences. Button callbacks and the public
 * Validate, Cancel and Update methods change a picker. They then store the choice in player prefs
 * and, when the client is in a room, broadcast it. The positive button either asks the client to
 * create or find a game, or starts the game after checks on maintenance, free games, teams and the
 * player count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Board;
using ClientServer;
using TalreLia.utils;
using Game;
using Managers.UiManager;
using TMPro;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Modal
{
    /// <summary>
    /// Most pickers exist twice, once per platform; the private properties below choose the mobile
    /// or desktop instance through PlatformTool.IsMobile, so code should read them through those
    /// properties rather than the serialized fields.
    /// </summary>
    public class GameStartModal : AskModal
    {
        /// <summary>
        /// The help button and its image are restyled on mobile in InitUi; clicks go to
        /// HelpButtonClicked.
        /// </summary>
        public Button helpButton;
        public Image helpButtonImage;
        /// <summary>
        /// Desktop and mobile scroll views; the ScrollRect property picks one, and
        /// ScrollToTopNextFrame uses it.
        /// </summary>
        public ScrollRect scrollRect;
        public ScrollRect mobileScrollRect;

        /// <summary>
        /// Desktop pickers of the first row: the ranked flag, the newest dictionary version, the
        /// joker option and the dictionary-access switch used when that switch sits on the first
        /// row.
        /// </summary>
        public SoloButtonPickerLayout rankedGamePickerLayout;
        public SoloButtonPickerLayout lastOdsVersionPickerLayout;

        /// <summary>
        /// This field has no mobile counterpart; the same instance is read on every platform.
        /// </summary>
        public SoloButtonPickerLayout jokerGamePickerLayout;

        public SoloButtonPickerLayout firstLineCanConsultDicPickerLayout;

        private ScrollRect ScrollRect => PlatformTool.IsMobile ? mobileScrollRect : scrollRect;

        /// <summary>
        /// Second row: the predefined game types and the custom game-settings button. It is shown
        /// only when the matchmaking type picker is not.
        /// </summary>
        public GameObject secondLineLayout;
        public GameSettingsPickerLayout gameSettingsPickerLayout;
        public GameSettingsPickerLayout mobileGameSettingsPickerLayout;

        /// <summary>
        /// Alternative second row that replaces the game-settings row while searching for a
        /// matchmaking game without a fixed type.
        /// </summary>
        public GameObject secondAltLineLayout;
        public MatchmakingGameTypePickerLayout matchmakingGameTypePickerLayout;
        public MatchmakingGameTypePickerLayout mobileMatchmakingGameTypePickerLayout;

        /// <summary>
        /// Third row: time per player, shown only when UseChrono is true.
        /// </summary>
        public GameObject thirdLineLayout;
        public TimeSettingsPickerLayout timeSettingsPickerLayout;
        public TimeSettingsPickerLayout mobileTimeSettingsPickerLayout;

        /// <summary>
        /// Fourth row: starting player, private room, team play and instant bot play. The whole row
        /// is hidden for delayed games.
        /// </summary>
        public GameObject fourthLineLayout;
        public StartingPlayerPickerLayout startingPlayerPickerLayout;
        public StartingPlayerPickerLayout mobileStartingPlayerPickerLayout;
        public SoloButtonPickerLayout privateRoomPickerLayout;
        /// <summary>
        /// Team play has no mobile variant, so it is always read through this field directly.
        /// </summary>
        public SoloButtonPickerLayout playInTeamPickerLayout;
        public SoloButtonPickerLayout instantPlayPickerLayout;

        private GameSettingsPickerLayout GameSettingsPickerLayout => PlatformTool.IsMobile
            ? mobileGameSettingsPickerLayout
            : gameSettingsPickerLayout;

        private MatchmakingGameTypePickerLayout MatchmakingGameTypePickerLayout => PlatformTool.IsMobile
            ? mobileMatchmakingGameTypePickerLayout
            : matchmakingGameTypePickerLayout;

        private TimeSettingsPickerLayout TimeSettingsPickerLayout => PlatformTool.IsMobile
            ? mobileTimeSettingsPickerLayout
            : timeSettingsPickerLayout;

        private StartingPlayerPickerLayout StartingPlayerPickerLayout => PlatformTool.IsMobile
            ? mobileStartingPlayerPickerLayout
            : startingPlayerPickerLayout;

        private SoloButtonPickerLayout RankedGamePickerLayout => PlatformTool.IsMobile
            ? mobileRankedGamePickerLayout
            : rankedGamePickerLayout;

        private SoloButtonPickerLayout OdsVersionPickerLayout => PlatformTool.IsMobile
            ? mobileLastOdsVersionPickerLayout
            : lastOdsVersionPickerLayout;

        private SoloButtonPickerLayout PrivateRoomPickerLayout => PlatformTool.IsMobile
            ? mobilePrivateRoomPickerLayout
            : privateRoomPickerLayout;

        private SoloButtonPickerLayout InstantBotPlayPickerLayout => PlatformTool.IsMobile
            ? mobileInstantBotPlayPickerLayout
            : instantPlayPickerLayout;

        /// <summary>
        /// Fifth row: additional minute, contest mode and the dictionary-access switch used when
        /// that switch is not on the first row. It is hidden for delayed games.
        /// </summary>
        public GameObject fifthLineLayout;
        public AdditionalMinutePickerLayout additionalMinutePickerLayout;
        public ContestPickerLayout contestPickerLayout;
        public SoloButtonPickerLayout fifthLineCanConsultDicPickerLayout;

        private AdditionalMinutePickerLayout AdditionalMinutePickerLayout =>
            PlatformTool.IsMobile ? mobileAdditionalMinutePickerLayout : additionalMinutePickerLayout;

        private ContestPickerLayout ContestPickerLayout => PlatformTool.IsMobile
            ? mobileContestPickerLayout
            : contestPickerLayout;

        /// <summary>
        /// Desktop has two possible dictionary-access switches. This property returns the first-row
        /// one for matchmaking or delayed games and the fifth-row one otherwise; mobile always uses
        /// its single switch.
        /// </summary>
        private SoloButtonPickerLayout CanConsultDictPickerLayout => PlatformTool.IsMobile
            ? mobileCanConsultDictPickerLayout
            : DesktopCanConsultDictPickerLayout;

        private SoloButtonPickerLayout DesktopCanConsultDictPickerLayout => IsCanConsultDictionaryButtonOnFirstLine
            ? firstLineCanConsultDicPickerLayout
            : fifthLineCanConsultDicPickerLayout;

        /// <summary>
        /// Mobile containers. mobileContentLayout is activated only on mobile in InitUi; the other
        /// three mirror the visibility of the desktop second, third and alternative rows.
        /// </summary>
        public GameObject mobileContentLayout;
        public GameObject mobileGameSettingsLayout;
        public GameObject mobileTimeSettingsLayout;
        public GameObject mobileMatchmakingLayout;

        public SoloButtonPickerLayout mobileRankedGamePickerLayout;
        public SoloButtonPickerLayout mobileLastOdsVersionPickerLayout;
        public SoloButtonPickerLayout mobilePrivateRoomPickerLayout;
        public SoloButtonPickerLayout mobileInstantBotPlayPickerLayout;
        public AdditionalMinutePickerLayout mobileAdditionalMinutePickerLayout;
        public ContestPickerLayout mobileContestPickerLayout;
        public SoloButtonPickerLayout mobileCanConsultDictPickerLayout;

        /// <summary>
        /// Set once per display by InitVars; most properties dereference it, so it must not be null
        /// once the UI is initialized.
        /// </summary>
        public ClassicClient Client { get; private set; }
        public bool IsMatchmaking { get; private set; }

        /// <summary>
        /// Null means the player is searching for a matchmaking game. A value means a matchmaking
        /// game of that type is being created. This changes the button text, the help text, which
        /// pickers show and which game types DisabledGameSettings returns.
        /// </summary>
        MatchmakingGameType? MatchmakingGameType { get; set; }

        /// <summary>
        /// True while no room exists yet for this client, which means the dialog is creating a game
        /// rather than configuring a joined room.
        /// </summary>
        bool IsCreatingRoom => Client != null && !Client.IsInRoom;

        /// <summary>
        /// Custom values shown on the custom buttons. CurrentSelectedGameSettings and
        /// CurrentSelectedTimeSettings fall back to them when the picker returns no predefined
        /// selection. They are seeded in InitVars from the room when it already uses custom values,
        /// or otherwise from stored prefs.
        /// </summary>
        public GameSettings TemporaryCustomGameSettings { get; set; }
        ClassicTimeSettings TemporaryCustomTimeSettings { get; set; }
        ChronoOptions TemporaryCustomChronoOptions { get; set; }

        int CurrentSelectedBotLevel { get; set; }
        bool IsDelayedGame { get; set; }

        /// <summary>
        /// ODS version switch: checked maps to 9 and unchecked to 8. The value goes into the game
        /// container, the broadcasts and the room request, and anything below 9 triggers the
        /// version hint dialog.
        /// </summary>
        bool CurrentIsRanked => RankedGamePickerLayout.IsOverallChecked;

        int CurrentSelectedOdsNum => OdsVersionPickerLayout.IsOverallChecked
            ? 9
            : 8;

        bool CurrentSelectedIsJokerGame => jokerGamePickerLayout.IsOverallChecked;

        GameSettings CurrentSelectedGameSettings => GameSettingsPickerLayout.CurrentSelectedGameSettings
                                                    ?? TemporaryCustomGameSettings;

        /// <summary>
        /// Null whenever the chrono is not used. Otherwise this is the predefined selection, or the
        /// temporary custom settings when no predefined button is selected.
        /// </summary>
        ClassicTimeSettings CurrentSelectedTimeSettings => UseChrono
            ? TimeSettingsPickerLayout.CurrentSelectedTimeSettings ?? TemporaryCustomTimeSettings
            : null;

        /// <summary>
        /// Null without a chrono. With the custom time button checked, the stored custom chrono
        /// options are used; otherwise default options are built from the selected predefined time
        /// settings.
        /// </summary>
        ChronoOptions CurrentChronoOptions => UseChrono ? TimeSettingsPickerLayout.IsCustomTimeSettingsButtonChecked
            ? TemporaryCustomChronoOptions
            : ChronoOptions.BuildDefaultFromTimeSettings(CurrentSelectedTimeSettings) : null;

        MatchmakingGameType CurrentSelectedMatchmakingGameType => MatchmakingGameTypePickerLayout.CurrentSelectedType;

        bool CurrentCanConsultDictionary => CanConsultDictPickerLayout.IsOverallChecked;
        bool CurrentInstantPlay => InstantBotPlayPickerLayout.IsOverallChecked;
        string CurrentStartingPlayerId => StartingPlayerPickerLayout.StartingPlayerId;

        bool IsCurrentRoomPrivate => PrivateRoomPickerLayout.IsOverallChecked;
        bool IsPlayInTeamEnabled => playInTeamPickerLayout.IsOverallChecked;

        bool IsCurrentAdditionalMinuteEnabled => AdditionalMinutePickerLayout.IsAdditionalMinuteEnabled;
        int CurrentAdditionalMinutePenaltyPoints => AdditionalMinutePickerLayout.CurrentPenaltyPoints;

        bool IsCurrentContestManual => ContestPickerLayout.IsContestManual;
        int CurrentContestPenaltyPoints => ContestPickerLayout.CurrentPenaltyPoints;

        private IEnumerable<IOnlinePlayer> PlayersToInvite { get; set; }

        /// <summary>
        /// Lazy iterator, so each Contains call re-runs it. A null type yields nothing. NORMAL
        /// matchmaking disables 7-on-8, 7-and-8 and custom, leaving only the normal type. ORIGINAL
        /// disables only the normal type. Any other value yields nothing.
        /// </summary>
        IEnumerable<GameSettingsPickerLayout.GameSettingsButtonType> DisabledGameSettings
        {
            get
            {
                if (this.MatchmakingGameType == null) yield break;
                switch (this.MatchmakingGameType)
                {
                    case ClientServer.MatchmakingGameType.NORMAL:
                        yield return GameSettingsPickerLayout.GameSettingsButtonType._7_ON_8;
                        yield return GameSettingsPickerLayout.GameSettingsButtonType._7_AND_8;
                        yield return GameSettingsPickerLayout.GameSettingsButtonType.CUSTOM;
                        break;
                    case ClientServer.MatchmakingGameType.ORIGINAL:
                        yield return GameSettingsPickerLayout.GameSettingsButtonType.NORMAL;
                        break;
                }
            }
        }

        /// <summary>
        /// Entry for room creation or a joined room. InitVars must run before InitUi because every
        /// picker reads the client and the mode flags. OkButtonText is evaluated only after both
        /// have run, so the label reflects the new client.
        /// </summary>
        public void InitAndDisplay(string title, ClassicClient client, int botLevel = 0,
            bool isDelayedGame = false, params IOnlinePlayer[] playersToInvite)
        {
            InitVars(client, false, isDelayedGame: isDelayedGame, botLevel: botLevel, playersToInvite: playersToInvite);

            InitUi();

            InitAndDisplay(title, null, positiveText: OkButtonText, positiveAction: PositiveButtonAction, displayCrossToQuit: true);
        }

        /// <summary>
        /// Matchmaking is always treated as a delayed game here, so the time, fourth and fifth rows
        /// are hidden and the dictionary switch moves to the first row.
        /// </summary>
        public void InitAndDisplayForMatchmaking(string title, ClassicClient client,
            MatchmakingGameType? matchmakingGameType = null)
        {
            InitVars(client, true, matchmakingGameType: matchmakingGameType, isDelayedGame: true);

            InitUi();

            InitAndDisplay(title, null, positiveText: OkButtonText, positiveAction: PositiveButtonAction, displayCrossToQuit: true);
        }

        /// <summary>
        /// A local client that is still creating its room is disconnected from the local server
        /// before the dialog closes, so that no local session is left open.
        /// </summary>
        protected override void CrossButtonClicked()
        {
            if (IsCreatingRoom && Client.IsLocal)
                ClientServer.ConnectorManager.Connector.DisconnectFromLocalServer();
            base.CrossButtonClicked();
        }

        /// <summary>
        /// Continues only when the maintenance check returns true. Creation goes to
        /// CreateRoomAction, after the version hint when the ODS number is below 9. In a joined
        /// room, a client that has used up its free games gets the no-more-free-games dialog.
        /// Otherwise the start goes through TryDoStartGameAction, after the hint when
        /// ShouldShowOdsHint is true.
        /// </summary>
        void PositiveButtonAction()
        {
            if (TryDisplayMaintenanceMessage(displayDialog: true))
            {
                if (IsCreatingRoom)
                {
                    if (CurrentSelectedOdsNum < 9)
                        ShowPlayWithLastOdsDialogHint(CreateRoomAction);
                    else
                        CreateRoomAction();
                }
                else
                {
                    if (ConnectorManager.Connector.IsPlayingFreeGames && !SecurityTool.StillFreeGamesToPlay)
                        Managers.UiManager.CommonUiManagerLocator.Get().ShowNoMoreFreeGamesDialog();
                    else if (ShouldShowOdsHint())
                        ShowPlayWithLastOdsDialogHint(() => TryDoStartGameAction(TryStartGame));
                    else
                        TryDoStartGameAction(TryStartGame);
                }
            }
        }

        public void HelpButtonClicked()
        {
            var text = IsMatchmaking ? MatchmakingHelpText : HelpText;
            ModalsManager.StaticDisplayAskModal(text, true, true, true);
        }

        /// <summary>
        /// Built on every read, so its sections follow the current state. The time,
        /// starting-player, private-match, instant-play, additional-minute, contest and dictionary
        /// sections are all omitted for delayed games. The starting-player, private-match and
        /// instant-play parts also follow the same conditions that show those pickers.
        /// </summary>
        string HelpText
        {
            get
            {
                return "Sur cet écran, choisissez les " + "//paramètres//" +
                       " de la partie à jouer." +
                       "\n\n" + "//Partie classée//" +
                       " :\n    Si vous jouez une partie classée, elle comptera pour le classement ELO." +
                       "\n\n" + "//Type de partie//" +
                       " :\n    - " + "//Normal//" +
                       " : partie habituelle" +
                       "\n    - " + "//7 sur 8//" +
                       " : à chaque tour, " + "//8 lettres sont tirées//" +
                       ", mais vous ne pouvez " + "//poser que 7 lettres//" +
                       "." +
                       "\n    - " + "//7 et 8//" +
                       " : à chaque tour, " + "//8 lettres sont tirées//" +
                       ", et vous pouvez poser les 8 lettres du tirage. " +
                       "//Une prime de 75 points est attribuée si vous posez les 8 lettres//" +
                       " (la prime de 50 points si vous posez 7 lettres reste active)." +
                       "\n    - " + "//Personnalisé//" +
                       " : choisissez vous-même combien de lettres sont tirées à chaque tour, " +
                       "et combien peuvent être posées (jusqu'à " + 10.ToString() +
                       " lettres)." +
                       (IsDelayedGame
                           ? ""
                           : "\n\n" + "//Temps total par personne//" +
                             " :\n    Vous pouvez choisir un des 3 temps proposés, ou bien définir manuellement " +
                             "le temps par personne en choisissant \"Personnalisé\"." +
                             (ShouldDisplayStartingPlayerLayout
                                 ? "\n\n" + "//Premier tour//" +
                                   " :\n    " +
                                   "Choisissez qui va jouer en premier, ou laissez le hasard faire."
                                 : "") +
                             (!Client.IsLocal
                                 ? "\n\n" + "//Match privé//" +
                                   " :\n    " +
                                   "Si vous choisissez de jouer en match privé, " +
                                   "les personnes en observation ne sont pas autorisées."
                                 : "") +
                             (HideInstantPlay ? "" : "\n\n" +
                                                     "//Jeu immédiat du robot//" +
                                                     " :\n    Si le jeu immédiat est coché, le robot jouera " +
                                                     "//au bout de 2 secondes//" +
                                                     ", mais son temps sera décompté comme s'il n'avait pas joué tout de suite.") +
                             "\n\n" + "//Minute additionnelle//" +
                             " :\n    " +
                             "Si vous activez la minute additionnelle, une minute supplémentaire est accordée " +
                             "lorsque le temps d'une personne est écoulé, moyennant une pénalité ou non selon l'option choisie." +
                             "\n\n" + "//Contestation//" + " :" + "\n    " +
                             ("Vous pouvez choisir entre contestation " + "//automatique//"
                              + " (aucun mot invalide ne peut être joué) ou " +
                              "//manuelle//" + " (l'adversaire peut contester un" +
                              " mot joué).") +
                             "\n\n" + "//Accès dictionnaire//" + " :" +
                             "\n    " +
                             ("Vous pouvez choisir si le dictionnaire peut être consulté ou non pendant la partie (pour vérifier uniquement la validité d'un mot)."));
            }
        }

        /// <summary>
        /// Shorter text for matchmaking: only the ranked, game-type and dictionary sections. The
        /// verb switches between searching and creating depending on whether MatchmakingGameType
        /// has a value.
        /// </summary>
        string MatchmakingHelpText
        {
            get
            {
                return "Sur cet écran, choisissez les " + "//paramètres//" +
                       " de la partie à " + (!this.MatchmakingGameType.HasValue ? "rechercher" : "créer") + "." +
                       "\n\n" + "//Partie classée//" +
                       " :\n    Si vous jouez une partie classée, elle comptera pour le classement ELO." +
                       "\n\n" + "//Type de partie//" +
                       " :\n    - " + "//Normale//" +
                       " : partie habituelle" +
                       "\n    - " + "//Originale//" +
                       " : parties 7 sur 8, 7 et 8, et autres parties originales personnalisées." +
                       "\n    - " + "//Indifférent//" +
                       " : tous les types de partie sont inclus dans la recherche." +
                       "\n\n" + "//Accès dictionnaire//" + " :" +
                       ("\n    Vous pouvez choisir si le dictionnaire peut être consulté ou non pendant la partie (pour vérifier uniquement la validité d'un mot).");
            }
        }

        /// <summary>
        /// The team condition is checked first, so a player who must pick a team is asked to choose
        /// one instead of seeing an error. Any other failure from CanStartGame is shown in a modal,
        /// and the action runs only when every check passes.
        /// </summary>
        void TryDoStartGameAction(Action action)
        {
            if (Client.PlayInTeam && !Client.IsInTeam && !Client.AreTeamsValid && !Client.IsSpectating)
                CommonUiManager.AskChooseTeam();
            else if (!CanStartGame(out string errorMessage))
                ModalsManager.StaticDisplayAskModal(errorMessage);
            else
                action.Invoke();
        }

        /// <summary>
        /// The checks are ordered, and the first failing one sets the message. The client's extra
        /// check writes the message itself through its out parameter, which is why its branch is
        /// empty. The method returns true exactly when errorMessage is still null at the end.
        /// </summary>
        bool CanStartGame(out string errorMessage)
        {
            errorMessage = null;
            if (Client.IsSpectating)
                errorMessage = "Vous êtes en observation et devez attendre que tout le monde soit prêt pour que" +
                               " la partie commence.";
            else if (!Client.CanStartGameAdditionalCheck(out errorMessage))
            {
                /*nothing*/
            }
            else if (!IsThereEnoughPlayers)
                errorMessage = "Vous devez être au moins " + ConnectorManager.Connector.MinPlayersNumber +
                               " personnes en jeu pour pouvoir commencer à jouer.";
            else if (Client.PlayInTeam && !Client.IsInTeam && !Client.AreTeamsValid && !Client.IsSpectating)
                errorMessage = "Vous n'êtes dans aucune équipe.";
            else if (Client.PlayInTeam && !Client.AreTeamsValid)
                errorMessage = "Toutes les personnes doivent être dans une équipe et chaque équipe doit être " +
                               "composée d'au moins une personne.";
            return errorMessage == null;
        }

        /// <summary>
        /// Delayed games skip the count. Otherwise, with a minimum of 2 and a single player in the
        /// room, 1 &lt; 2 makes this false.
        /// </summary>
        bool IsThereEnoughPlayers => IsDelayedGame || !(Client.GameRoomPlayers.Count < ConnectorManager.Connector.MinPlayersNumber);

        /// <summary>
        /// Runs StartGame with no hand letters.
        /// </summary>
        void TryStartGame()
        {
            void OkAction(HandLetters handLetters) => StartGame(handLetters);
            OkAction(null);
        }

        /// <summary>
        /// The dialog is dismissed before the game UI is told to begin.
        /// </summary>
        public void StartGame(HandLetters handLetters = null)
        {
            Dismiss();
            BeginGame(handLetters);
        }

        void BeginGame(HandLetters handLetters = null)
        {
            GameUiManagerLocator.Get().BeginGameFromStartDialog(CurrentTrainingContainer(),
                CurrentChronoOptions, false, UseChrono, handLetters);
        }

        /// <summary>
        /// Bundles the selected game settings, joker flag, time settings (null without a chrono)
        /// and ODS number into the container handed to the game UI.
        /// </summary>
        protected ClassicContainer CurrentTrainingContainer()
        {
            return new ClassicContainer(CurrentSelectedGameSettings, CurrentSelectedIsJokerGame,
                CurrentSelectedTimeSettings,
                CurrentSelectedOdsNum);
        }

        /// <summary>
        /// While creating, PositiveButtonAction shows the hint for any ODS below 9. In a joined
        /// room it is shown only for local games or games not against a bot.
        /// </summary>
        bool ShouldShowOdsHint() => CurrentSelectedOdsNum < 9 && (Client.IsLocal || !Client.IsAgainstBot);

        bool TryDisplayMaintenanceMessage(bool displayDialog)
        {
            return CommonUiManager.TryDisplayMaintenanceMessage(CurrentIsRanked, GlobalMatchAction.CREATE,
                IsDelayedGame, displayDialog);
        }

        /// <summary>
        /// The modal receives okAction together with the play-without label, so the caller's
        /// continuation runs only through this dialog; the cross closes it without continuing.
        /// </summary>
        static void ShowPlayWithLastOdsDialogHint(Action okAction)
        {
            string detailsTitle = "Le //nouveau dictionnaire officiel (ODS " + 9 +
                                  ")//, dont les nouveaux mots ont été intégrés dans ClassiJeu, est disponible. Il est fortement conseillé" +
                                  " de l'utiliser, en cochant la case 'ODS " + 9 +
                                  "'.";
            ModalsManager.StaticDisplayAskModal("Version de l'ODS", detailsTitle, null,
                "Jouer sans l'ODS " + 9, null, okAction, displayCrossToQuit: true);
        }

        /// <summary>
        /// A matchmaking search has no room to create, so it goes straight to the search. In every
        /// other case the settings are saved before the create request is sent, and the dialog
        /// closes without waiting for the server.
        /// </summary>
        void CreateRoomAction()
        {
            if (IsMatchmaking && !MatchmakingGameType.HasValue)
                TryFindMatchmakingGame();
            else
            {
                StoreOnlineModeSettings();
                AskCreateRoom();
                Dismiss();
            }
        }

        /// <summary>
        /// Delayed and classic games use separate keys, so each mode keeps its own ranked and
        /// dictionary preferences. The additional-minute, contest and instant-play values are
        /// stored only for classic games. The public-room and team flags are shared by both modes.
        /// </summary>
        void StoreOnlineModeSettings()
        {
            PlayerPrefsTool.SetBool("stored_is_room_public_key", !IsCurrentRoomPrivate);
            PlayerPrefsTool.SetBool("stored_play_in_team_key", IsPlayInTeamEnabled);

            if (IsDelayedGame)
            {
                PlayerPrefsTool.SetBool("stored_classic_dg_settings_can_consult_dictionary_key", CurrentCanConsultDictionary);
                PlayerPrefsTool.SetBool("stored_classic_dg_settings_is_ranked_key", CurrentIsRanked);
            }
            else
            {
                PlayerPrefsTool.SetBool("stored_classic_settings_additional_minute_enabled_key", IsCurrentAdditionalMinuteEnabled);
                PlayerPrefsTool.SetInt("stored_classic_settings_additional_minute_penalty_points_key", CurrentAdditionalMinutePenaltyPoints);
                PlayerPrefsTool.SetBool("stored_classic_settings_is_contest_manual_key", IsCurrentContestManual);
                PlayerPrefsTool.SetInt("stored_classic_settings_contest_penalty_points_key", CurrentContestPenaltyPoints);
                PlayerPrefsTool.SetBool("stored_classic_settings_can_consult_dictionary_key", CurrentCanConsultDictionary);
                PlayerPrefsTool.SetBool("stored_classic_settings_is_ranked_key", CurrentIsRanked);
                PlayerPrefsTool.SetBool("stored_classic_settings_instant_play_key", CurrentInstantPlay);
            }
        }

        /// <summary>
        /// The progress modal opens before the request. In matchmaking, the client's
        /// MatchmakingGameType is set first so that the request carries it.
        /// </summary>
        void AskCreateRoom()
        {
            ModalsManager.ProgressModal.InitAndDisplay("Création de la partie",
                "Veuillez patienter pendant la création de la partie...");
            if (IsMatchmaking)
                Client.MatchmakingGameType = MatchmakingGameType;
            Client.AskCreateRoom(roomName: null, gameSettings: CurrentSelectedGameSettings,
                isJokerGame: CurrentSelectedIsJokerGame, timeSettings: CurrentSelectedTimeSettings,
                chronoOptions: CurrentChronoOptions,
                odsNum: CurrentSelectedOdsNum, settings: CurrentSelectedSettings,
                playerToInviteIds: PlayersToInvite, botLevel: CurrentSelectedBotLevel, isDelayedGame: IsDelayedGame);
        }

        /// <summary>
        /// Matchmaking and delayed games produce ClassicDgSettings. Matchmaking always sets
        /// isMatchmaking to true, while delayed games copy the client's flag. Live games produce
        /// ClassicSettings, which also carry the additional minute, contest, penalty points and
        /// instant play.
        /// </summary>
        OnlineGameSettings CurrentSelectedSettings
        {
            get
            {
                if (IsMatchmaking)
                    return new ClassicDgSettings(CurrentCanConsultDictionary, CurrentIsRanked,
                        isMatchmaking: true, isRoomPublic: !IsCurrentRoomPrivate, IsPlayInTeamEnabled);
                return IsDelayedGame ? new ClassicDgSettings(CurrentCanConsultDictionary, CurrentIsRanked,
                        isMatchmaking: Client.IsMatchmakingGame, isRoomPublic: !IsCurrentRoomPrivate, IsPlayInTeamEnabled)
                    : new ClassicSettings(!IsCurrentRoomPrivate, IsPlayInTeamEnabled,
                        IsCurrentAdditionalMinuteEnabled, CurrentAdditionalMinutePenaltyPoints, IsCurrentContestManual,
                        CurrentContestPenaltyPoints, CurrentCanConsultDictionary, CurrentIsRanked, CurrentInstantPlay);
            }
        }

        /// <summary>
        /// Reached only from CreateRoomAction when IsMatchmaking is true and MatchmakingGameType is
        /// null. CurrentSelectedSettings is therefore a ClassicDgSettings, the game-settings
        /// argument is null and isCreatingGame is false, so this path always searches with the type
        /// chosen in the matchmaking picker.
        /// </summary>
        void TryFindMatchmakingGame()
        {
            var gameSettings = new MatchmakingGameSettings(CurrentSelectedSettings as ClassicDgSettings,
                MatchmakingGameType.HasValue ? CurrentSelectedGameSettings : null, CurrentSelectedIsJokerGame,
                CurrentSelectedOdsNum);
            TryFindMatchmakingGame(Client, CurrentSelectedMatchmakingGameType, gameSettings,
                MatchmakingGameType.HasValue);
        }

        /// <summary>
        /// The isCreatingGame flag only changes the progress wording between creating and
        /// searching; the client request is the same in both cases.
        /// </summary>
        public static void TryFindMatchmakingGame(ClassicClient client, MatchmakingGameType gameType,
            MatchmakingGameSettings gameSettings, bool isCreatingGame)
        {
            string presentation = isCreatingGame ? "création" : "recherche";
            ModalsManager.ProgressModal.InitAndDisplay((isCreatingGame ? "Création" : "Recherche") + " de partie",
                "Veuillez patienter pendant la " + presentation + " d'une partie...");
            client.TryFindMatchmakingGame(gameType, gameSettings);
        }

        /// <summary>
        /// The assignment order matters: IsDelayedGame and Client must be set before the two
        /// GetInit calls, because UseChrono depends on IsDelayedGame and both calls read the
        /// client. Custom game settings come from the room when it already uses custom settings,
        /// and from stored prefs otherwise.
        /// </summary>
        void InitVars(ClassicClient client, bool isMatchmaking, MatchmakingGameType? matchmakingGameType = null,
            int botLevel = 0, bool isDelayedGame = false,
            params IOnlinePlayer[] playersToInvite)
        {
            Client = client;
            IsMatchmaking = isMatchmaking;
            MatchmakingGameType = matchmakingGameType;
            CurrentSelectedBotLevel = botLevel;
            IsDelayedGame = isDelayedGame;
            PlayersToInvite = playersToInvite;
            TemporaryCustomGameSettings = (Client != null && Client.IsInRoom &&
                                           Client.GameSettings.IsCustom)
                ? Client.GameSettings
                : CommonUiManager.StoredCustomGameSettings;
            TemporaryCustomTimeSettings = GetInitTemporaryCustomTimeSettings();
            TemporaryCustomChronoOptions = GetInitTemporaryCustomChronoOptions();
        }

        /// <summary>
        /// Null without a chrono. A room that already uses custom time supplies its own settings;
        /// in all other cases, including creation, the stored custom time is used.
        /// </summary>
        ClassicTimeSettings GetInitTemporaryCustomTimeSettings()
        {
            if (!UseChrono)
                return null;
            return (Client != null && Client.IsInRoom && Client.TimeSettings.IsCustom)
                ? Client.TimeSettings
                : CommonUiManager.StoredCustomTimeSettings;
        }

        /// <summary>
        /// Follows the same rule as the time settings, so the chrono options stay paired with the
        /// custom time they belong to.
        /// </summary>
        ChronoOptions GetInitTemporaryCustomChronoOptions()
        {
            if (!UseChrono)
                return null;
            return (Client != null && Client.IsInRoom && Client.TimeSettings.IsCustom)
                ? Client.ChronoOptions
                : Managers.UiManager.CommonUiManagerLocator.Get().StoredCustomChronoOptions;
        }

        /// <summary>
        /// Phones get a full-screen modal; other platforms get the mid-wide width.
        /// </summary>
        protected override ModalWidth ModalWidth => PlatformTool.IsPhone ? ModalWidth.FULL_SCREEN : ModalWidth.MID_WIDE;

        #region Init ui

        /// <summary>
        /// Picker layouts must be initialized before scrolling. The scroll is deferred by one frame
        /// so the new rows are laid out first, and it is started only when the component is active,
        /// because Unity cannot start a coroutine on an inactive object.
        /// </summary>
        void InitUi()
        {
            mobileContentLayout.SetActive(PlatformTool.IsMobile);
            scrollClamp.gameObject.SetActive(!PlatformTool.IsMobile);
            if (PlatformTool.IsMobile)
            {
                helpButton.ApplyMobileWhiteButtonColor();
                helpButtonImage.sprite = Resources.Load<Sprite>(UiTool.GetIconFilepath("mobile_about_icon"));
            }

            InitPickerLayouts();
            
            if(isActiveAndEnabled)
                StartCoroutine(ScrollToTopNextFrame());
        }

        private IEnumerator ScrollToTopNextFrame()
        {
            yield return null;
            ScrollRect.ScrollToTop();
        }

        /// <summary>
        /// The rows are initialized top to bottom; each Init call both fills its pickers and
        /// toggles the row's visibility.
        /// </summary>
        void InitPickerLayouts()
        {
            InitFirstLineLayout();
            InitSecondLineLayout();
            InitThirdLineLayout();
            InitFourthLineLayout();
            InitFifthLineLayout();
            InitMatchmakingGameTypeLayout();
        }

        /// <summary>
        /// The joker flag is forced off and locked whenever any non-normal game type is disabled,
        /// which happens for NORMAL matchmaking. The ODS switch starts checked only when the stored
        /// ODS number is 9.
        /// </summary>
        void InitFirstLineLayout()
        {
            bool mustSetJokerToFalse = DisabledGameSettings.Contains(GameSettingsPickerLayout.GameSettingsButtonType._7_ON_8)
                || DisabledGameSettings.Contains(GameSettingsPickerLayout.GameSettingsButtonType._7_AND_8)
                || DisabledGameSettings.Contains(GameSettingsPickerLayout.GameSettingsButtonType.CUSTOM);
            InitRankedGameButton();
            OdsVersionPickerLayout.Init(LastOdsPickerClicked, Constants.LastOdsVersionText, 1, CommonUiManager.StoredOdsNum == 9,
                AreOnlineModeSettingsLocked, CustomPickerButton.Height.Standard);
            jokerGamePickerLayout.gameObject.SetActive(ShouldShowGameSettingsPicker);
            jokerGamePickerLayout.Init(JokerGamePickerClicked, "Joker", 1,
                CommonUiManager.StoredIsJokerGame && !mustSetJokerToFalse, AreOnlineModeSettingsLocked | mustSetJokerToFalse, CustomPickerButton.Height.Standard);
            InitFirstLineCanConsultDictPickerLayout(PlatformTool.IsMobile ? mobileCanConsultDictPickerLayout : firstLineCanConsultDicPickerLayout);
        }

        /// <summary>
        /// Receives the mobile switch on mobile and the desktop first-row switch otherwise. Its
        /// initial state comes from the client's current settings. The desktop first-row switch is
        /// then shown only for matchmaking or delayed games, which matches
        /// CanConsultDictPickerLayout.
        /// </summary>
        void InitFirstLineCanConsultDictPickerLayout(SoloButtonPickerLayout canConsultDictPickerLayout)
        {
            canConsultDictPickerLayout.Init(CanConsultDictionaryButtonClicked,
                PlatformTool.IsMobile ? "Accès au dictionnaire" : "Accès diction.",
                PlatformTool.IsMobile ? 1 : 2,
                Client.Settings.CanConsultDictionary,
                AreOnlineModeSettingsLocked, CustomPickerButton.Height.Standard);
            firstLineCanConsultDicPickerLayout.gameObject.SetActive(IsCanConsultDictionaryButtonOnFirstLine);
        }

        /// <summary>
        /// Disabled game types are passed to the picker so that their buttons cannot be chosen. The
        /// row is hidden while searching for a matchmaking game.
        /// </summary>
        void InitSecondLineLayout()
        {
            GameSettingsPickerLayout.Init(GameSettingsPickerClicked, CommonUiManager.StoredGameSettings,
                TemporaryCustomGameSettings, AreOnlineModeSettingsLocked, DisabledGameSettings);
            if (PlatformTool.IsDesktop)
                secondLineLayout.SetActive(ShouldShowGameSettingsPicker);
            else if (PlatformTool.IsMobile)
                mobileGameSettingsLayout.SetActive(ShouldShowGameSettingsPicker);
        }

        /// <summary>
        /// On desktop, the inline custom-time field has two callbacks: one selects the custom
        /// button, and the other validates the typed value through ValidateEnteredTime. Mobile uses
        /// a separate modal instead. The row is hidden when no chrono is used.
        /// </summary>
        void InitThirdLineLayout()
        {
            if (UseChrono)
            {
                TimeSettingsPickerLayout.Init(TimeSettingsPickerClicked, CommonUiManager.StoredTimeSettings,
                    TemporaryCustomTimeSettings, CommonUiManager.StoredChronoOptions, TemporaryCustomChronoOptions,
                    AreOnlineModeSettingsLocked);
                if (!PlatformTool.IsMobile)
                    TimeSettingsPickerLayout.SetCustomTimeInputFieldCallbacks(
                        () => TimeSettingsPickerLayout.ButtonClicked(TimeSettingsPickerLayout.CustomTimeSettingsButton, false), ValidateEnteredTime);
                UpdateCustomTimeEntryEnablation();
            }

            if (PlatformTool.IsDesktop)
                thirdLineLayout.SetActive(UseChrono);
            else if (PlatformTool.IsMobile)
                mobileTimeSettingsLayout.SetActive(UseChrono);
        }

        void InitFourthLineLayout()
        {
            InitStartingPlayerPickerLayout();
            InitPrivateRoomPickerLayout();
            InitPlayInTeamPickerLayout();
            InitInstantBotPlayPickerLayout();
            // Each picker is initialized even for delayed games; only the row is hidden.
            fourthLineLayout.gameObject.SetActive(!IsDelayedGame);
        }

        /// <summary>
        /// The button starts from the room's team flag and is locked for local games. Clicking it
        /// only shows a message, because team play is not offered.
        /// </summary>
        void InitPlayInTeamPickerLayout()
        {
            playInTeamPickerLayout.Init(PlayInTeamButtonClicked, "Jeu en équipe", 1,
                Client.OnlineGameSettings.PlayInTeam, AreOnlineModeSettingsLocked || Client.IsLocal,
                PrivateRoomAndTeamPlayButtonHeight);
        }

        /// <summary>
        /// Local games can never be private; the button starts unchecked and locked for them. On
        /// mobile it is hidden for local or delayed games.
        /// </summary>
        void InitPrivateRoomPickerLayout()
        {
            PrivateRoomPickerLayout.Init(PrivateRoomButtonClicked, "Match privé", 1,
                !Client.IsLocal && !Client.OnlineGameSettings.IsRoomPublic, AreOnlineModeSettingsLocked || Client.IsLocal,
                PrivateRoomAndTeamPlayButtonHeight);
            PrivateRoomPickerLayout.gameObject.SetActive(!PlatformTool.IsMobile || (!Client.IsLocal && !IsDelayedGame));
        }

        /// <summary>
        /// When the instant-play or starting-player button is present on the fourth row, private
        /// room and team play use the taller High buttons to line up with them. FourthLineHeight
        /// uses the same value.
        /// </summary>
        CustomPickerButton.Height PrivateRoomAndTeamPlayButtonHeight => !HideInstantPlay || ShouldDisplayStartingPlayerLayout
            ? CustomPickerButton.Height.High
            : CustomPickerButton.Height.Standard;

        void InitStartingPlayerPickerLayout()
        {
            StartingPlayerPickerLayout.Init(StartingPlayerButtonClicked, Client, Client.StartingPlayerId,
                AreOnlineModeSettingsLocked);
            if (!ShouldDisplayStartingPlayerLayout)
                StartingPlayerPickerLayout.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Shown only in a joined, non-delayed room, and only for local games or games not against
        /// a bot.
        /// </summary>
        bool ShouldDisplayStartingPlayerLayout => !IsCreatingRoom && (Client.IsLocal || !Client.IsAgainstBot) && !IsDelayedGame;

        /// <summary>
        /// The desktop fifth-row dictionary switch is always initialized but shown only when the
        /// switch is not on the first row, so exactly one desktop switch is visible at a time.
        /// </summary>
        void InitFifthLineLayout()
        {
            InitAdditionalMinutePickerLayout();
            InitContestPickerLayout();
            fifthLineCanConsultDicPickerLayout.Init(CanConsultDictionaryButtonClicked,
                PlatformTool.IsMobile ? "Accès au dictionnaire" : "Accès diction.",
                PlatformTool.IsMobile ? 1 : 2,
                Client.Settings.CanConsultDictionary,
                AreOnlineModeSettingsLocked,
                CustomPickerButton.Height.High);
            fifthLineCanConsultDicPickerLayout.gameObject.SetActive(!IsCanConsultDictionaryButtonOnFirstLine);

            fifthLineLayout.gameObject.SetActive(!IsDelayedGame);
        }
        
        /// <summary>
        /// Delayed games start with the option off and 0 penalty points, whatever the client holds.
        /// On mobile the picker is hidden for delayed games.
        /// </summary>
        void InitAdditionalMinutePickerLayout()
        {
            bool enabled = !IsDelayedGame && Client.ClassicSettings.IsAdditionalMinuteEnabled;
            int points = !IsDelayedGame ? Client.ClassicSettings.AdditionalMinutePenaltyPoints : 0;
            AdditionalMinutePickerLayout.Init(AdditionalMinuteButtonClicked, enabled, points,
                AreOnlineModeSettingsLocked);
            AdditionalMinutePickerLayout.gameObject.SetActive(!PlatformTool.IsMobile || !IsDelayedGame);
        }

        /// <summary>
        /// Same delayed-game defaults as the additional minute; on mobile the picker is also hidden
        /// for local games.
        /// </summary>
        void InitContestPickerLayout()
        {
            bool manual = !IsDelayedGame && Client.ClassicSettings.IsContestManual;
            int points = !IsDelayedGame ? Client.ClassicSettings.ContestPenaltyPoints : 0;
            ContestPickerLayout.Init(ContestButtonClicked, manual, points, AreOnlineModeSettingsLocked);
            ContestPickerLayout.gameObject.SetActive(!PlatformTool.IsMobile || (!Client.IsLocal && !IsDelayedGame));
        }

        /// <summary>
        /// Matchmaking is always delayed when opened through InitAndDisplayForMatchmaking, so in
        /// practice this follows IsDelayedGame.
        /// </summary>
        bool IsCanConsultDictionaryButtonOnFirstLine => IsMatchmaking || IsDelayedGame;

        /// <summary>
        /// The settings modal receives this dialog, the current enabled flag, and a flag that is
        /// true only when the current penalty equals -10. Its result comes back through
        /// ValidateAdditionalMinuteSetting.
        /// </summary>
        void AdditionalMinuteButtonClicked(CustomPickerButton clickedButton)
        {
            ModalsManagerLocator.Get().DisplayAdditionalMinuteSettingsModal(this,
                IsCurrentAdditionalMinuteEnabled, CurrentAdditionalMinutePenaltyPoints == -10);
        }

        /// <summary>
        /// In local games the contest mode cannot be changed, so a message is shown instead.
        /// Otherwise the modal receives a flag that is true only when the contest penalty equals
        /// -5, and the result returns through ValidateContestSetting.
        /// </summary>
        void ContestButtonClicked(CustomPickerButton clickedButton)
        {
            if (Client.IsLocal)
                ModalsManager.StaticDisplayAskModal("Le mode de contestation ne peut pas être modifié en" +
                                                    " entraînement.");
            else
                ModalsManagerLocator.Get().DisplayContestSettingsModal(this,
                    IsCurrentContestManual, CurrentContestPenaltyPoints == -5);
        }

        void CanConsultDictionaryButtonClicked(CustomPickerButton clickedButton)
        {
            CanConsultDictPickerLayout.ButtonClicked(clickedButton, false);
            TryStoreAndBroadcastSettings();
        }

        /// <summary>
        /// Prefs are written for joined rooms and for delayed games; during live-game creation,
        /// CreateRoomAction stores them later. Settings are broadcast only when a room exists to
        /// receive them.
        /// </summary>
        void TryStoreAndBroadcastSettings()
        {
            if (Client.IsInRoom || IsDelayedGame)
            {
                StoreOnlineModeSettings();
                if (Client.IsInRoom)
                    Client.BroadcastSettings(CurrentSelectedSettings);
            }
        }

        /// <summary>
        /// Creating a matchmaking game uses the stored delayed-game ranked flag; all other cases
        /// use the client's current flag. Local games are never ranked. A joined room against a bot
        /// is always ranked and locked. The ranked button is hidden on mobile for local games.
        /// </summary>
        void InitRankedGameButton()
        {
            bool currentRankedValue = IsCreatingRoom && IsMatchmaking ? ClassicDgSettings.StoredDgClassicSettings.IsRanked : Client.Settings.IsRanked;
            bool isGameRanked = (!Client.IsLocal && ((!IsCreatingRoom && Client.IsAgainstBot) || currentRankedValue));
            bool isSettingLocked = (!IsCreatingRoom && Client.IsAgainstBot) || IsRankedGameSettingLocked || (Client.IsLocal);
            RankedGamePickerLayout.Init(RankedGameButtonClicked, "Partie classée", 1, isGameRanked, isSettingLocked, CustomPickerButton.Height.Standard);
            RankedGamePickerLayout.gameObject.SetActive(!PlatformTool.IsMobile || !Client.IsLocal);
        }

        /// <summary>
        /// The chooser modal returns its choice through ValidateStartingPlayerId.
        /// </summary>
        void StartingPlayerButtonClicked(CustomPickerButton clickedButton)
        {
            ModalsManagerLocator.Get().DisplayChooseStartPlayerModal(this, CurrentStartingPlayerId);
        }

        void PrivateRoomButtonClicked(CustomPickerButton clickedButton)
        {
            PrivateRoomPickerLayout.ButtonClicked(clickedButton, false);
            TryStoreAndBroadcastSettings();
        }
        
        void PlayInTeamButtonClicked(CustomPickerButton clickedButton)
        {
            ModalsManager.StaticDisplayAskModal("Il n'est pas encore possible de jouer des parties en équipe dans ClassiJeu.");
        }

        void RankedGameButtonClicked(CustomPickerButton clickedButton)
        {
            RankedGamePickerLayout.ButtonClicked(clickedButton, false);
            TryStoreAndBroadcastSettings();
        }

        /// <summary>
        /// Instant play starts unchecked when hidden. It is locked only for spectators. The label
        /// breaks onto two lines on desktop and uses a space on mobile.
        /// </summary>
        void InitInstantBotPlayPickerLayout()
        {
            bool hide = HideInstantPlay;
            bool isInstantPlayChecked = !hide && Client.IsInstantPlay;
            bool isInstantPlayOptionLocked = Client.IsSpectating;
            InstantBotPlayPickerLayout.Init(InstantPlayButtonClicked,
                "Jeu immédiat" + (PlatformTool.IsMobile ? ' ' : '\n') + "du robot",
                PlatformTool.IsMobile ? 1 : 2, isInstantPlayChecked, isInstantPlayOptionLocked,
                CustomPickerButton.Height.High);
            if (hide)
                InstantBotPlayPickerLayout.gameObject.SetActive(false);
        }

        void InstantPlayButtonClicked(CustomPickerButton clickedButton)
        {
            InstantBotPlayPickerLayout.ButtonClicked(clickedButton, false);
            TryStoreAndBroadcastSettings();
        }

        /// <summary>
        /// The picker always starts on NORMAL. The desktop alternative row or the mobile container
        /// is shown only when searching for a matchmaking game without a fixed type.
        /// </summary>
        void InitMatchmakingGameTypeLayout()
        {
            MatchmakingGameTypePickerLayout.Init(MatchmakingGameTypePickerClicked,
                ClientServer.MatchmakingGameType.NORMAL);
            if (PlatformTool.IsDesktop)
                secondAltLineLayout.gameObject.SetActive(ShouldShowMatchmakingGameTypePicker);
            else
                mobileMatchmakingLayout.SetActive(ShouldShowMatchmakingGameTypePicker);
        }

        void MatchmakingGameTypePickerClicked(CustomPickerButton clickedButton)
        {
            MatchmakingGameTypePickerLayout.ButtonClicked(clickedButton, false);
        }

        /// <summary>
        /// Instant bot play is hidden for online games that are not against a bot, which means
        /// games between people.
        /// </summary>
        protected bool HideInstantPlay => !Client.IsLocal && !Client.IsAgainstBot;

        /// <summary>
        /// Rooms against a bot are excluded here; InitRankedGameButton locks them through its own
        /// bot condition.
        /// </summary>
        protected bool IsRankedGameSettingLocked => (AreOnlineModeSettingsLocked && !Client.IsAgainstBot);

        /// <summary>
        /// An invalid value restores the custom button text to the previous custom time, shows a
        /// toast and falls back to the first predefined time. A valid entry of 15 minutes becomes
        /// 900 seconds. Its chrono options are built from the time minus the alert offset, with
        /// both alarms enabled.
        /// </summary>
        void ValidateEnteredTime()
        {
            int? customTimeMin = TimeSettingsPickerLayout.GetCustomEnteredTimeMin();
            var errorMessage = GetEnteredTimeErrorMessage(customTimeMin);
            if (errorMessage != null)
            {
                TimeSettingsPickerLayout.UpdateCustomButtonText(TemporaryCustomTimeSettings);
                ToastManagerLocator.Get().ShowToast(errorMessage);
                ClickOnPredefinedTimeSettingsButton(TimeSettingsPickerLayout.FirstButton);
            }
            else
            {
                ClassicTimeSettings timeSettings = new ClassicTimeSettings(customTimeMin.Value * 60,
                    isChronoEnabled: true);
                ChronoOptions chronoSettings = new ChronoOptions(timeSettings.Time - timeSettings.AlertTimeFromEnd,
                    isFirstAlarmEnabled: true, isSecondAlarmEnabled: true);
                ValidateCustomTimeSettings(timeSettings, chronoSettings);
            }
        }

        /// <summary>
        /// The order is: keep the values, save them to prefs, relabel the custom button, select it,
        /// then broadcast. The broadcast reads CurrentSelectedTimeSettings, so the selection must
        /// be updated before it.
        /// </summary>
        public void ValidateCustomTimeSettings(ClassicTimeSettings timeSettings, ChronoOptions chronoOptions)
        {
            TemporaryCustomTimeSettings = timeSettings;
            TemporaryCustomChronoOptions = chronoOptions;
            TryStoreCustomTimeSettingsAndChronoOptions();
            TimeSettingsPickerLayout.UpdateCustomButtonText(TemporaryCustomTimeSettings);
            UpdateSelectedTimeSettings(TemporaryCustomTimeSettings);
            TryBroadcastTimeSettingsAndChrono();
        }

        /// <summary>
        /// Time settings that match no predefined button become the custom ones and update the
        /// custom label. Chrono options replace the stored ones only when provided.
        /// </summary>
        public void UpdateSelectedTimeSettings(ClassicTimeSettings timeSettings, ChronoOptions chronoOptions = null)
        {
            CustomPickerButton button = TimeSettingsPickerLayout.GetButtonFromTimeSettings(timeSettings);
            if (button == null)
            {
                TemporaryCustomTimeSettings = timeSettings;
                if (chronoOptions != null)
                    TemporaryCustomChronoOptions = chronoOptions;
                button = TimeSettingsPickerLayout.CustomTimeSettingsButton;
                TimeSettingsPickerLayout.UpdateCustomButtonText(timeSettings);
            }

            TimeSettingsPickerLayout.ButtonClicked(button, true);
        }

        void TryStoreCustomTimeSettingsAndChronoOptions()
        {
            CommonUiManager.StoreCustomTimeSettingsInPrefs(TemporaryCustomTimeSettings);
            CommonUiManager.StoreCustomChronoOptionsInPrefs(TemporaryCustomChronoOptions);
        }

        /// <summary>
        /// The accepted range is 1 to 60 minutes inclusive. A missing value, 0 or 61 each return
        /// their own message, and null means the entry is valid.
        /// </summary>
        public static string GetEnteredTimeErrorMessage(int? customTimeMin)
        {
            string errorMessage = null;
            if (!customTimeMin.HasValue)
                errorMessage = "Aucun temps n'a été entré";
            else if (customTimeMin.Value < 1)
                errorMessage = "Le temps minimal est de 1 minute";
            else if (customTimeMin.Value > 60)
                errorMessage = "Le temps maximal est de 60 minutes";
            return errorMessage;
        }

        /// <summary>
        /// Only the room master or the creator of a new room may type a custom time.
        /// </summary>
        public void UpdateCustomTimeEntryEnablation()
        {
            if (UseChrono)
                TimeSettingsPickerLayout.EnableEntry(Client.IsRoomMaster || IsCreatingRoom);
        }

        /// <summary>
        /// Brings the pickers in line with the client's current settings; the true argument passed
        /// to ButtonClicked presumably marks the toggle as programmatic. The additional-minute and
        /// contest values use the same delayed-game defaults as at init.
        /// </summary>
        public void UpdateSelectedSettings()
        {
            bool enabled = !IsDelayedGame && Client.ClassicSettings.IsAdditionalMinuteEnabled;
            int points = !IsDelayedGame ? Client.ClassicSettings.AdditionalMinutePenaltyPoints : 0;
            AdditionalMinutePickerLayout.UpdateButton(enabled, points, AreOnlineModeSettingsLocked);
            bool manual = !IsDelayedGame && Client.ClassicSettings.IsContestManual;
            int c = !IsDelayedGame ? Client.ClassicSettings.ContestPenaltyPoints : 0;
            ContestPickerLayout.UpdateButton(manual, c, AreOnlineModeSettingsLocked);

            if (Client.IsInstantPlay != CurrentInstantPlay)
                InstantBotPlayPickerLayout.ButtonClicked(InstantBotPlayPickerLayout.PickerButton, true);
            if (Client.Settings.CanConsultDictionary != CurrentCanConsultDictionary)
                CanConsultDictPickerLayout.ButtonClicked(CanConsultDictPickerLayout.PickerButton, true);
            if (Client.Settings.IsRanked != CurrentIsRanked)
                RankedGamePickerLayout.ButtonClicked(RankedGamePickerLayout.PickerButton, true);
            // Private is the inverse of public, so equal values mean the button is out of sync.
            // For example, a public room with the private box checked compares true == true, and
            // the button is toggled.
            if (Client.OnlineGameSettings.IsRoomPublic == IsCurrentRoomPrivate)
                PrivateRoomPickerLayout.ButtonClicked(PrivateRoomPickerLayout.PickerButton, true);
            if(Client.OnlineGameSettings.PlayInTeam != IsPlayInTeamEnabled)
                playInTeamPickerLayout.ButtonClicked(playInTeamPickerLayout.PickerButton, true);

            // The start label can depend on the client state that just changed.
            UpdateStartButton();
        }

        protected bool UseChrono => ClassicClient.StaticUseChrono(IsDelayedGame);
        public bool ShouldShowGameSettingsPicker => !ShouldShowMatchmakingGameTypePicker;

        public bool ShouldShowMatchmakingGameTypePicker => IsMatchmaking && !MatchmakingGameType.HasValue;

        /// <summary>
        /// Settings are locked only for someone in a joined room who is not its master.
        /// </summary>
        protected bool AreOnlineModeSettingsLocked => !IsCreatingRoom && !Client.IsRoomMaster;

        /// <summary>
        /// Shows a message without toggling the switch, so the joker flag stays as initialized.
        /// </summary>
        protected void JokerGamePickerClicked(CustomPickerButton clickedButton) 
        {
            ModalsManager.StaticDisplayAskModal("Il n'est pas encore possible de jouer des parties Joker dans ClassiJeu.");
        }

        /// <summary>
        /// After toggling, the start label is refreshed and the game settings are broadcast with
        /// the new ODS number.
        /// </summary>
        protected void LastOdsPickerClicked(CustomPickerButton clickedButton)
        {
            OdsVersionPickerLayout.ButtonClicked(clickedButton, false);
            UpdateStartButton();
            TryBroadcastGameSettings();
        }

        protected void TryBroadcastGameSettings()
        {
            if (Client.IsInRoom)
                Client.BroadcastGameSettings(CurrentSelectedGameSettings, CurrentSelectedIsJokerGame, CurrentSelectedOdsNum);
        }

        public void UpdateStartButton()
        {
            positiveButtonText.text = OkButtonText;
        }

        /// <summary>
        /// A room being created shows the find or create label. A spectator sees a waiting label,
        /// longer on desktop. A player in a joined room sees the play label for delayed games and
        /// the ready label otherwise.
        /// </summary>
        string OkButtonText
        {
            get
            {
                if (IsCreatingRoom)
                    return FindOrCreateRoomButtonText;
                return Client.IsSpectating ? "En attente" + (PlatformTool.IsDesktop ? " des joueur(se)s" : "") + "..." : GetReadyText;
            }
        }

        string FindOrCreateRoomButtonText => IsMatchmaking && !MatchmakingGameType.HasValue ? "Trouver un match" : "Créer le match";

        string GetReadyText => IsDelayedGame ? "Jouer" : "Je suis prêt(e)";

        /// <summary>
        /// The custom button opens a modal that receives this dialog; ValidateCustomGameSettings
        /// and CancelCustomGameSettings are the public methods that apply or revert a custom
        /// choice. Predefined buttons are selected and broadcast at once.
        /// </summary>
        void GameSettingsPickerClicked(CustomPickerButton clickedButton)
        {
            if (clickedButton.IsCustom)
            {
                ModalsManagerLocator.Get().DisplayCustomGameSettingsModal(this);
            }
            else
            {
                GameSettingsPickerLayout.ButtonClicked(clickedButton, false);
                TryBroadcastGameSettings();
            }
        }

        void TimeSettingsPickerClicked(CustomPickerButton clickedButton)
        {
            if (clickedButton.IsCustom)
                ClickOnCustomTimeSettingsButton(clickedButton);
            else
                ClickOnPredefinedTimeSettingsButton(clickedButton);
        }

        /// <summary>
        /// On mobile a modal opens, prefilled with the current custom time. On desktop the custom
        /// button is selected and its inline field gets focus; the typed value is then validated
        /// through the callbacks set in InitThirdLineLayout.
        /// </summary>
        void ClickOnCustomTimeSettingsButton(CustomPickerButton clickedButton)
        {
            if (PlatformTool.IsMobile)
                ModalsManagerLocator.Get().DisplayCustomTimeSettingsModal(this, TemporaryCustomTimeSettings.Time);
            else
            {
                TimeSettingsPickerLayout.ButtonClicked(clickedButton, false);
                TimeSettingsPickerLayout.FocusCustomTimeButtonEntry();
            }
        }

        /// <summary>
        /// The custom button is unlocked before the predefined button is selected, and the
        /// broadcast then carries the new time and its default chrono options.
        /// </summary>
        void ClickOnPredefinedTimeSettingsButton(CustomPickerButton clickedButton)
        {
            TimeSettingsPickerLayout.UnlockCustomButton();
            TimeSettingsPickerLayout.ButtonClicked(clickedButton, false);
            TryBroadcastTimeSettingsAndChrono();
        }

        void TryBroadcastTimeSettingsAndChrono()
        {
            if (Client.IsInRoom)
                BroadcastTimeSettingsAndChrono();
        }
        
        void BroadcastTimeSettingsAndChrono()
        {
            if (UseChrono)
                Client.BroadcastTimeSettings(CurrentSelectedTimeSettings, CurrentChronoOptions);
        }

        /// <summary>
        /// Selects the current settings again, so the picker returns to the state it had before the
        /// custom modal opened.
        /// </summary>
        public void CancelCustomGameSettings()
        {
            UpdateSelectedGameSettings(CurrentSelectedGameSettings, CurrentSelectedIsJokerGame, CurrentSelectedOdsNum);
        }

        public void CancelCustomTimeSettings()
        {
            if (UseChrono)
                UpdateSelectedTimeSettings(CurrentSelectedTimeSettings);
        }

        /// <summary>
        /// Returns without change when the dialog is hidden, there is no client or settings, the
        /// game-settings picker has fewer buttons than one more than the displayed game modes, or
        /// the joker or ODS switches have no buttons. Settings that match no predefined button
        /// become the custom ones. The joker and ODS switches are toggled only when they differ
        /// from the values passed in.
        /// </summary>
        public void UpdateSelectedGameSettings(GameSettings gameSettings, bool isJokerGame, int odsNum)
        {
            if (!IsDisplayed || Client == null || gameSettings == null || GameSettingsPickerLayout.Buttons.Count <
                GameSettingsPickerLayout.DisplayedGameModeValues.Length + 1
                || jokerGamePickerLayout.Buttons.Count==0 || OdsVersionPickerLayout.Buttons.Count==0)
            {
                return;
            }
            CustomPickerButton button =
                GameSettingsPickerLayout.GetButtonFromGameSettings(gameSettings);
            if (button == null)
            {
                TemporaryCustomGameSettings = gameSettings;
                button = GameSettingsPickerLayout.CustomGameSettingsButton;
                GameSettingsPickerLayout.UpdateCustomButtonText(gameSettings);
            }

            GameSettingsPickerLayout.ButtonClicked(button, true);
            if (isJokerGame != CurrentSelectedIsJokerGame)
                jokerGamePickerLayout.ButtonClicked(jokerGamePickerLayout.PickerButton, true);
            if (odsNum != CurrentSelectedOdsNum)
                OdsVersionPickerLayout.ButtonClicked(OdsVersionPickerLayout.PickerButton, true);
        }

        /// <summary>
        /// The new settings are stored and relabeled before UpdateSelectedGameSettings selects
        /// them, and they are broadcast last so that the room receives the selected values.
        /// </summary>
        public void ValidateCustomGameSettings(int pulledLettersNumber, int maxPlayedLettersNumber,
            ScrabbleBonusValues scrabbleBonusValues)
        {
            TemporaryCustomGameSettings = new GameSettings(pulledLettersNumber,
                maxPlayedLettersNumber, scrabbleBonusValues);
            TryStoreCustomGameSettings();
            GameSettingsPickerLayout.UpdateCustomButtonText(TemporaryCustomGameSettings);
            UpdateSelectedGameSettings(TemporaryCustomGameSettings, CurrentSelectedIsJokerGame, CurrentSelectedOdsNum);
            TryBroadcastGameSettings();
        }

        void TryStoreCustomGameSettings()
        {
            CommonUiManager.StoreCustomGameSettingsInPrefs(TemporaryCustomGameSettings);
        }

        /// <summary>
        /// The button is updated unlocked with the modal's result, then the values are stored or
        /// broadcast under the rules of TryStoreAndBroadcastSettings.
        /// </summary>
        public void ValidateAdditionalMinuteSetting(bool isCurrentAdditionalMinuteEnabled, int penaltyPoints)
        {
            AdditionalMinutePickerLayout.UpdateButton(isCurrentAdditionalMinuteEnabled, penaltyPoints,
                false);
            TryStoreAndBroadcastSettings();
        }

        public void ValidateContestSetting(bool isContestManual, int penaltyPoints)
        {
            ContestPickerLayout.UpdateButton(isContestManual, penaltyPoints, false);
            TryStoreAndBroadcastSettings();
        }

        /// <summary>
        /// Re-reads the starting player from the client, for example after another player changes
        /// it.
        /// </summary>
        public void UpdateStartingPlayer()
        {
            StartingPlayerPickerLayout.UpdateButton(Client, Client.StartingPlayerId);
        }

        /// <summary>
        /// The button is updated before the broadcast, because BroadcastStartingPlayerId reads the
        /// id back from the picker.
        /// </summary>
        public void ValidateStartingPlayerId(string startingPlayerId)
        {
            StartingPlayerPickerLayout.UpdateButton(Client, startingPlayerId);
            TryBroadcastStartingPlayerId();
        }

        void TryBroadcastStartingPlayerId()
        {
            if(Client.IsInRoom)
                BroadcastStartingPlayerId();
        }
        
        void BroadcastStartingPlayerId()
        {
            Client.BroadcastStartingPlayerId(CurrentStartingPlayerId);
        }
        
        /// <summary>
        /// Row heights mirror the visibility rules of the Init methods: a hidden row counts as 0,
        /// so it adds neither height nor a separator.
        /// </summary>
        private int FirstLineHeight => CustomPickerButton.GetTotalButtonHeight(CustomPickerButton.Height.Standard);

        private int SecondLineHeight => ShouldShowGameSettingsPicker
            ? CustomPickerButton.GetTotalButtonHeight(CustomPickerButton.Height.VeryHigh)
            : 0;

        private int ThirdLineHeight => UseChrono ? CustomPickerButton.GetTotalButtonHeight(CustomPickerButton.Height.High) : 0;

        private int FourthLineHeight => IsDelayedGame ? 0 : CustomPickerButton.GetTotalButtonHeight(PrivateRoomAndTeamPlayButtonHeight);

        private int FifthLineHeight => IsDelayedGame ? 0 : CustomPickerButton.GetTotalButtonHeight(CustomPickerButton.Height.High);

        private int SixthLineHeight => ShouldShowMatchmakingGameTypePicker
            ? CustomPickerButton.GetTotalButtonHeight(CustomPickerButton.Height.Standard)
            : 0;
        
        /// <summary>
        /// Each pair of visible rows adds 20 units. For a delayed non-matchmaking game without a
        /// chrono, only the first two rows are positive, so there is one separator of 20. With all
        /// six rows visible there are five separators, adding 100.
        /// </summary>
        protected override float GetScrollableContentHeight()
        {
            var heights = new List<int>
            {
                FirstLineHeight, SecondLineHeight, ThirdLineHeight, FourthLineHeight, FifthLineHeight,
                SixthLineHeight
            };
            var separationTotalVerticalHeight = ((heights.Count(height => height > 0)) - 1) * 20; // one separation between each line
            return heights.Sum() + separationTotalVerticalHeight;
        }

        #endregion
    }
}
