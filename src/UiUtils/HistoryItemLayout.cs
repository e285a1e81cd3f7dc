/*
 * Fills one history row: the round number, the player's truncated name in bold and in the player's
 * colour, and a French summary. The summary is ActionInfo and RoundInfo joined by a space.
 * ActionInfo describes what the player did, taking the first matching case in a fixed order.
 * RoundInfo adds word details and the (C) and (M) markers.
 */
using System.Linq;
using ClientServer;
using Tools;
using TMPro;
using UnityEngine.UI;

namespace UiUtils
{
    public class HistoryItemLayout : UnityEngine.MonoBehaviour
    {
        public TMP_Text roundNumText;
        public TMP_Text playerNameText;
        public TMP_Text infoText;

        private ClassicRoundResult RoundResult { get; set; }
        private bool               UseChrono   { get; set; }

        /// <summary>
        /// Stores the result and the chrono flag first, because Info reads both.
        /// </summary>
        public void Init(ClassicClient client, int roundNum, ClassicRoundResult roundResult)
        {
            RoundResult = roundResult;
            UseChrono = client.UseChrono;

            roundNumText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            playerNameText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            infoText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            roundNumText.text = roundNum.ToString();
            playerNameText.text = client.GetGenericOnlinePlayerFromId(roundResult.PlayerId).TruncatedName.MakeBold();
            infoText.text = Info;
            playerNameText.color = client.GetPlayerColor(roundResult.PlayerId);
        }

        /// <summary>
        /// When RoundInfo is empty, the summary ends with the space that separates the two parts.
        /// </summary>
        private string Info => $"{ActionInfo} {RoundInfo}";

        private string ActionInfo
        {
            get
            {
                // Cases are checked in order, so a validated word hides any later flags; if none
                // match, an empty bold string is returned.
                string actionInfo = ProjectConstants.EmptyString;
                if (RoundResult.HasWordBeenValidated)
                {
                    actionInfo = $"a joué {TextTool.GetJokerColoredWord(TextTool.DefaultPlainTextFontType, RoundResult.Word, true, 26d)}";
                }
                else if (RoundResult.ForfeitedDuringItsTurn)
                {
                    actionInfo += "a déclaré forfait durant son tour";
                }
                else if (RoundResult.HasLettersBeenSwitched)
                {
                    // Switched letters are concatenated with no separator, and each space becomes
                    // '?'.
                    actionInfo += $"a échangé {string.Join(ProjectConstants.EmptyString, RoundResult.SwitchedLetters).Replace(' ', '?')}";
                }
                else if (RoundResult.HasTimeExpired)
                {
                    actionInfo += " n'a pas joué dans le temps imparti";
                }
                else if (RoundResult.HasRoundBeenSkipped)
                {
                    actionInfo += "a passé son tour";
                }

                return actionInfo.MakeBold();
            }
        }

        private string RoundInfo
        {
            get
            {
                string roundInfo = ProjectConstants.EmptyString;
                if (RoundResult.HasWordBeenValidated)
                {
                    // Shows the word's position and its points, then the play time only when the
                    // game uses the chrono.
                    roundInfo = $"({RoundResult.Word.PositionString}, {TextTool.HandlePlural(RoundResult.Word.Points, "pt")}){(UseChrono ? $" en {TimeTool.FormatMsToSecondsAndDs(RoundResult.TimeMs, false)}" : ProjectConstants.EmptyString)}";
                    // (C) marks a contested word, whether the challenge was right or wrong.
                    if (RoundResult.HasBeenRightlyContested || RoundResult.HasBeenWronglyContested)
                    {
                        roundInfo += " (C)";
                    }
                }

                if (RoundResult.AdditionalMinuteTriggered)
                {
                    // (M) is preceded by a space only when other round info comes before it.
                    roundInfo += $"{(roundInfo.Any() ? $" " : ProjectConstants.EmptyString)}(M)";
                }

                return roundInfo;
            }
        }
    }
}
