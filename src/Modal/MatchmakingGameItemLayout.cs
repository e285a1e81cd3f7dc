/*
 * Renders one matchmaking game option as a text description and a button that starts a matchmaking
 * search with that option's settings.
 */
using System;
using ClientServer;
using Tools;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Modal
{
    public class MatchmakingGameItemLayout : MonoBehaviour
    {
        public TextMeshProUGUI gameText;
        public Button gameButton;

        public void Init(MatchmakingGameSettings gameSettings)
        {
            var date = DateTime.Now;
            date = date.Date;
            // The ODS suffix is added when OdsNum differs from 9 or when the date condition on
            // this line holds.
            var displayOdsNum = (date.Year < 2024 && DateTime.Now.Date > Utils.Constants.LastOdsVersionAdditionDate) || gameSettings.OdsNum != 9;
            var description = Game.GameSettings.GetGameModeCompleteDisplayText(gameSettings.GameSettings, gameSettings.IsJokerGame, compact: true) + (displayOdsNum ? $" - ODS {gameSettings.OdsNum}" : "");
            // A Primes line is added only when the bonus values differ from the default for this
            // game's maximum number of played letters.
            if (!gameSettings.GameSettings.ScrabbleBonusValues.Equals(TalreLia.utils.ScrabbleBonusValues.DefaultAllBonusValue, gameSettings.GameSettings.MaxPlayedLettersNumber))
            {
                description += $"\nPrimes : {gameSettings.GameSettings.ScrabbleBonusValues.ToDisplayableString(gameSettings.GameSettings.MaxPlayedLettersNumber)}";
            }
            gameText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            gameText.fontSize = BaseModal.GetMessageFontSize();
            gameText.text = TextTool.MakeBold(description);
            // Removing old listeners keeps a reused item from also firing a click for earlier
            // settings.
            gameButton.onClick.RemoveAllListeners();
            gameButton.onClick.AddListener(() => GameButtonClicked(gameSettings));
            gameButton.GetComponentInChildren<TextMeshProUGUI>().fontSize = BaseModal.GetMessageFontSize();
            gameButton.GetComponentInChildren<TextMeshProUGUI>().font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType);
        }

        private static void GameButtonClicked(MatchmakingGameSettings gameSettings)
            => GameStartModal.TryFindMatchmakingGame(ConnectorManager.Connector.OnlineClient, MatchmakingGameType.ORIGINAL, gameSettings, false);
    }
}
