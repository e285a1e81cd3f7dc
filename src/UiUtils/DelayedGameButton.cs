/*
 * Draws one game card from a ClassicDgSimpleInfo, seen from the player whose id is passed to Init.
 * Init chooses the background colour, icon, title, player line and mode label from the match state
 * and whose turn it is, then shows or hides the invite and force-abandon buttons and wires the
 * main click. The accept, decline and force-abandon handlers first go through
 * HandleOnlineActionWhileReconnecting and only call CurrentClient when the online client is
 * connected. GetHeight measures the texts Init filled and adds room for any visible action rows,
 * so call it after Init.
 */
using System;
using ClientServer;
using TalreLia.utils;
using Game;
using Managers;
using Managers.UiManager;
using Shaders;
using Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class DelayedGameButton : MonoBehaviour
    {
        #region Members

        /// <summary>
        /// This is read again on every access, so it always reflects the manager's current client.
        /// </summary>
        private static ClassicClient CurrentClient => Managers.UiManager.CommonUiManager.CurrentClient;

        /// <summary>
        /// Created on the first Init and reused afterwards, so calling Init again on the same card
        /// does not add a second indicator.
        /// </summary>
        private UnityEngine.UI.Image unreadTchatIndicator;
        public Image iconImage;
        public TMP_Text titleText;
        public TMP_Text infoText;
        public TMP_Text gameModeText;
        public UnityEngine.UI.Button button;
        public RoundedOutlineEffect roundedOutlineEffect;
        public GameObject inviteButtonsLayout;
        public Button acceptInviteButton;
        public Button declineInviteButton;
        public GameObject forceAbandonButtonLayout;
        public Button forceAbandonButton;
        public SoftShadowEffect shadow;

        private Action OpenGameAction { get; set; }

        #endregion

        #region Life cycle

        /// <summary>
        /// Init can run more than once on the same card. Each button's listeners are cleared before
        /// new ones are added, so handlers do not pile up.
        /// </summary>
        public void Init(string myId, ClassicDgSimpleInfo dgInfo, Action openGameAction, bool canBeClicked, bool enableShadow)
        {
            OpenGameAction = openGameAction;
            
            if (unreadTchatIndicator == null)
            {
                unreadTchatIndicator = UnreadTchatIndicator.Create(button.transform);
            }
            // If there is no current client, the indicator stays hidden.
            unreadTchatIndicator.gameObject.SetActive(CurrentClient?.HasUnreadTchat(dgInfo, myId) ?? false);

            Tools.UiTool.ApplyButtonColors(button, GetBackgroundColor(myId, dgInfo));
            // On mobile the outline keeps its existing thickness.
            if (!PlatformTool.IsMobile)
            {
                roundedOutlineEffect.Thickness = 2;
            }
            shadow.enabled = enableShadow;

            titleText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true, false);
            infoText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);
            gameModeText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);

            titleText.text = GetTitleText(myId, dgInfo);
            infoText.text = GetPlayersText(myId, dgInfo);
            gameModeText.text = GetGameTypeLabel(dgInfo);
            iconImage.sprite = Resources.Load<Sprite>(UiTool.GetIconFilepath(GetTitleIconName(myId, dgInfo)));
            
            if (!PlatformTool.IsMobile && dgInfo.IsWaitingForMyAcceptation(myId)) //sur mobile, le seul joueur est forcément l'inviteur et les boutons sont affichés ailleurs
            {
                // Players[0] is passed as the inviter.
                InitInviteButtons(dgInfo.MatchId, dgInfo.Players[0]);
            }
            else
            {
                DisplayInviteButtons(false);
            }
            if (dgInfo.CanMakeOpponentAbandon(myId))
            {
                // The player named as forfeiting is the one at TurnIndex, the player whose turn it
                // is.
                InitForceAbandonButton(dgInfo.MatchId, dgInfo.Players[dgInfo.TurnIndex], dgInfo.TurnIndex);
            }
            else
            {
                DisplayForceAbandonButton(false);
            }

            button.onClick.RemoveAllListeners();
            // The lambda reads OpenGameAction when the click happens, so the action from the
            // latest Init is the one that runs.
            button.onClick.AddListener(() => OpenGameAction?.Invoke());

            button.interactable = canBeClicked;
        }

        private static string GetTitleIconName(string myId, ClassicDgSimpleInfo dgInfo)
        {
            bool hasToPlay = dgInfo.State == MatchState.IN_PROGRESS && dgInfo.IsMyTurn(myId);
            if (dgInfo.IsWaitingForMyAcceptation(myId) || hasToPlay ||
                (dgInfo.State == MatchState.WAIT_FOR_CANCEL && !dgInfo.DidAskedForCancel(myId, true)) ||
                (dgInfo.State == MatchState.CAN_FORCE_OPP_ABANDON && !dgInfo.IsMyTurn(myId)) ||
                (dgInfo.State == MatchState.REMIND_TO_PLAY && dgInfo.IsMyTurn(myId)))
            {
                return "dg_your_turn_icon";
            }
            
            if (dgInfo.State == MatchState.CAN_FORCE_OPP_ABANDON && dgInfo.IsMyTurn(myId))
            {
                return "dg_can_be_forfeited_icon";
            }

            if (dgInfo.State == MatchState.ENDED)
            {
                switch (dgInfo.GetGameResult(myId))
                {
                    case GameResultType.WON:
                        return "dg_won_icon";
                    case GameResultType.LOST:
                        if (!myId.Equals(dgInfo.ForfeitPlayerId))
                        {
                            return "dg_lost_icon";
                        }
                        else
                        {
                            return "mobile_forfeit_icon";
                        }
                    case GameResultType.DRAW:
                        return "dg_draw_icon";
                    default:
                        // Any game result other than won, lost or draw throws.
                        throw new ArgumentOutOfRangeException();
                }
            }
            return "dg_opponent_turn_icon"; //en attente de l'adversaire
        }

        /// <summary>
        /// An invitation waiting for my answer takes priority over every state check. A state that
        /// matches no branch goes to ShouldNotBeCalled, and the method then returns null.
        /// </summary>
        private static string GetTitleText(string myId, ClassicDgSimpleInfo dgInfo)
        {
            string titleText = null;
            if (dgInfo.IsWaitingForMyAcceptation(myId))
            {
                titleText = "Invitation reçue";
            }
            else if (dgInfo.State == MatchState.WAIT_FOR_OPPONENT_ACCEPT)
            {
                titleText = "Invitation envoyée";
            }
            else if (dgInfo.State == MatchState.WAIT_FOR_OPPONENT)
            {
                titleText = "En attente d'adversaire";
            }
            else if (dgInfo.State == MatchState.ENDED)
            {
                // GetGameResult is evaluated twice. Any result other than WON or LOST is shown as
                // a draw. The forfeit suffix depends on DidForfeit, called with false for a win
                // and true for a loss.
                titleText = dgInfo.GetGameResult(myId) == GameResultType.WON ? 
                    "Victoire" + (dgInfo.DidForfeit(myId, false) ? " par forfait" : "") : 
                    dgInfo.GetGameResult(myId) == GameResultType.LOST ? "Défaite" + ((dgInfo.DidForfeit(myId, true)) ? " par forfait" : "") : "Égalité";
            }
            else if (dgInfo.State == MatchState.CANCELED)
            {
                titleText = "Partie annulée";
            }
            else if (dgInfo.State == MatchState.IN_PROGRESS)
            {
                titleText = dgInfo.IsMyTurn(myId) ? "À votre tour" : "Au tour de l'adversaire";
            }
            else if (dgInfo.State == MatchState.WAIT_FOR_CANCEL)
            {
                titleText = dgInfo.DidAskedForCancel(myId, true) ? "Vous proposez l'annulation" : "Votre adv. propose l'annulation";
            }
            else if (dgInfo.State == MatchState.REMIND_TO_PLAY)
            {
                titleText = dgInfo.IsMyTurn(myId) ? "À votre tour (relance)" : "Votre adversaire a été relancé";
            }     
            else if (dgInfo.State == MatchState.CAN_FORCE_OPP_ABANDON)
            {
                titleText = dgInfo.IsMyTurn(myId) ? "Votre adv. peut gagner par forfait" : "Vous pouvez gagner par forfait";
            }          
            else
            {
                AssertTool.ShouldNotBeCalled();
            }
            return titleText;
        }
        
        private static string GetPlayersText(string myId, ClassicDgSimpleInfo dgInfo)
        {
            string infoText = "";
            string opponentName = dgInfo.OpponentName(myId);
            if (dgInfo.IsWaitingForMyAcceptation(myId))
            {
                infoText = opponentName + " vs Vous";
            }
            else if (dgInfo.State == MatchState.WAIT_FOR_OPPONENT_ACCEPT)
            {
                infoText = "Vous vs " + opponentName;
            }
            else if (dgInfo.State == MatchState.WAIT_FOR_OPPONENT)
            {
                infoText = null;
            }
            else if (dgInfo.State == MatchState.ENDED || dgInfo.State == MatchState.IN_PROGRESS ||
                     dgInfo.State == MatchState.WAIT_FOR_CANCEL || dgInfo.State == MatchState.REMIND_TO_PLAY ||  
                     dgInfo.State == MatchState.CAN_FORCE_OPP_ABANDON)
            {
                string myName = "Vous (" + dgInfo.GetScore(myId, true) + ")";
                string OpName = opponentName + " (" + dgInfo.GetScore(myId, false) + ")";
                if (dgInfo.DidIStart(myId))
                {
                    infoText = myName + " vs " + OpName;
                }
                else
                {
                    infoText = OpName + " vs " + myName;
                }
            }
            else if (dgInfo.State == MatchState.CANCELED)
            {
                if (dgInfo.DidIStart(myId))
                {
                    infoText = "Vous vs " + opponentName;
                }
                else
                {
                    infoText = opponentName + " vs Vous";
                }
            }
            else
            {
                AssertTool.ShouldNotBeCalled();
            }
            return infoText;
        }

        private static string GetGameTypeLabel(ClassicDgSimpleInfo dgInfo)
        {
            GameSettings settings = dgInfo.GameSettings.GameSettings;
            string gameModeText = GameSettings.GetGameModeCompleteDisplayText(settings, dgInfo.GameSettings.IsJokerGame);
            // The bonus values are compared with the default for the game's maximum letter count.
            // They are appended only when they differ from it.
            if (!settings.ScrabbleBonusValues.Equals(ScrabbleBonusValues.DefaultAllBonusValue, settings.MaxPlayedLettersNumber))
            {
                gameModeText += " (" + settings.ScrabbleBonusValues.ToDisplayableString(settings.MaxPlayedLettersNumber) + ")";
            }
            // Ranked games get the ranked suffix after any bonus text.
            return gameModeText + (dgInfo.IsRanked ? " • Classée" : "");
        }

        /// <summary>
        /// These conditions follow GetTitleIconName, with one difference: REMIND_TO_PLAY on my turn
        /// gets its own colour here, while there it shares the your-turn icon. States that match
        /// nothing use the last colour.
        /// </summary>
        private static Color GetBackgroundColor(string myId, ClassicDgSimpleInfo dgInfo)
        {
            if (dgInfo.IsWaitingForMyAcceptation(myId) || 
                ((dgInfo.State == MatchState.IN_PROGRESS && dgInfo.IsMyTurn(myId)) ||
                (dgInfo.State == MatchState.WAIT_FOR_CANCEL && !dgInfo.DidAskedForCancel(myId, true)) ||
                (dgInfo.State == MatchState.CAN_FORCE_OPP_ABANDON && !dgInfo.IsMyTurn(myId))))
            {
                return Colors.MainMenuNewButtonBackgroundColor;
            }
            if (dgInfo.State == MatchState.REMIND_TO_PLAY && dgInfo.IsMyTurn(myId))
            {
                return Colors.TryParseRgbaColor("#FFC19A");
            }
            if (dgInfo.State == MatchState.CAN_FORCE_OPP_ABANDON && dgInfo.IsMyTurn(myId))
            {
                return Colors.TryParseRgbaColor("#FD9571");
            }            
            if (dgInfo.State == MatchState.ENDED)
            {
                return dgInfo.GetGameResult(myId) switch
                {
                    GameResultType.WON => Colors.TryParseRgbaColor("#CAFAFF"),
                    GameResultType.LOST => Colors.TryParseRgbaColor("#72A1BE"),
                    GameResultType.DRAW => Colors.TryParseRgbaColor("#9ECDEB"),
                    _ => throw new ArgumentOutOfRangeException()
                };
            }
            return Colors.TryParseRgbaColor("#99D4AD"); // en attente de l'adversaire
        }

        #endregion

        #region Invite buttons

        /// <summary>
        /// matchId and inviterPlayerId are captured by the closures, so each click acts on the
        /// match from the last Init.
        /// </summary>
        private void InitInviteButtons(int matchId, string inviterPlayerId)
        {
            acceptInviteButton.onClick.RemoveAllListeners();
            acceptInviteButton.onClick.AddListener(() => AcceptInviteButtonClicked(matchId, inviterPlayerId));
            declineInviteButton.onClick.RemoveAllListeners();
            declineInviteButton.onClick.AddListener(() => DeclineInviteButtonClicked(matchId, inviterPlayerId));
            DisplayInviteButtons(true);
        }

        private void DisplayInviteButtons(bool display)
        {
            inviteButtonsLayout.SetActive(display);
        }

        private static void AcceptInviteButtonClicked(int matchId, string inviterPlayerId)
        {
            // When offline, the handler hands itself over as the deferred action. When that runs,
            // it checks the connection again before doing anything.
            if (HandleOnlineActionWhileReconnecting(() => AcceptInviteButtonClicked(matchId, inviterPlayerId)))
            {
                return;
            }
            // The progress modal is shown and the menu closed before the accept request is sent.
            Managers.UiManager.CommonUiManager.DisplayJoinBackupGameProgressModal(true);
            Managers.UiManager.CommonUiManagerLocator.Get().CloseMenuLayout();
            CurrentClient.AcceptDgInvitation(matchId, inviterPlayerId);
        }

        private static void DeclineInviteButtonClicked(int matchId, string inviterPlayerId)
        {
            if (HandleOnlineActionWhileReconnecting(() => DeclineInviteButtonClicked(matchId, inviterPlayerId)))
            {
                return;
            }
            CurrentClient.DeclineDgInvitation(matchId, inviterPlayerId);
        }

        #endregion

        #region Forfeit

        private void InitForceAbandonButton(int matchId, string forfeitingPlayerId, int forfeitingPlayerIndex)
        {
            forceAbandonButton.onClick.RemoveAllListeners();
            forceAbandonButton.onClick.AddListener(() => MakeAbandonButtonClicked(matchId, forfeitingPlayerId, forfeitingPlayerIndex));
            DisplayForceAbandonButton(true);
        }
        
        private static void MakeAbandonButtonClicked(int matchId, string forfeitingPlayerId, int forfeitingPlayerIndex)
        {
            if (HandleOnlineActionWhileReconnecting(() => MakeAbandonButtonClicked(matchId, forfeitingPlayerId, forfeitingPlayerIndex)))
            {
                return;
            }
            CurrentClient.MakeOpponentAbandonGame(matchId, forfeitingPlayerId, forfeitingPlayerIndex);
        }

        #endregion

        #region Reconnecting

        /// <summary>
        /// Returns false only when the online client is connected, which lets the caller go on.
        /// Otherwise it returns true in both remaining cases: the menu manager took the action
        /// through TryExecuteOnlineAction, or a not-connected modal was shown. So the caller never
        /// sends a request while disconnected.
        /// </summary>
        private static bool HandleOnlineActionWhileReconnecting(Action action)
        {
            if (ConnectorManager.Connector.IsOnlineClientConnected)
            {
                return false;
            }
            
            if (CommonUiManagerLocator.Get() is MenuUiManager uiManager && uiManager.TryExecuteOnlineAction(action))
            {
                return true;
            }
            Managers.UiManager.CommonUiManager.ModalsManager.DisplayAskModal("Vous n'êtes pas connecté(e) au serveur.", true, false, false);
            return true;
        }

        #endregion

        #region Utils

        private void DisplayForceAbandonButton(bool display)
        {
            forceAbandonButtonLayout.SetActive(display);
        }
        
        /// <summary>
        /// Adds 10 top padding, the three text heights measured at buttonWidth minus 20, two 5-unit
        /// gaps, 55 for each visible action button and 10 bottom padding. Example: width 300 gives
        /// text width 280; with text heights 20, 18 and 18 the total is 10+20+5+18+5+18+10=86, or
        /// 141 with the invite buttons shown. Button visibility uses activeInHierarchy, so a card
        /// that is inactive in the hierarchy counts both buttons as hidden.
        /// </summary>
        public float GetHeight(float buttonWidth)
        {
            float textWidth = buttonWidth - 20;
            float height = 10;
            float titleHeight = TextTool.GetTextHeight(titleText, textWidth);
            float infoHeight = TextTool.GetTextHeight(infoText, textWidth);
            float gameModelHeight = TextTool.GetTextHeight(gameModeText, textWidth);

            height += titleHeight + 5 + infoHeight + 5 + gameModelHeight;
            if (acceptInviteButton.gameObject.activeInHierarchy)
            {
                height += 55;
            }
            if (forceAbandonButton.gameObject.activeInHierarchy)
            {
                height += 55;
            }
            height += 10;
            return height;
        }

        #endregion
    }
}
