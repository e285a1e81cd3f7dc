/*
 * Sets up one bot-selection button. It names the local bot and its series, shows a status line
 * read from that bot's local backup, wires the click to the supplied action and applies mobile
 * styling. The status line is hidden when no backup file exists or when loading returns a non-null
 * first element.
 */
using System;
using ClientServer;
using ServerBackup;
using TMPro;
using Tools;
using UiUtils;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Button = UnityEngine.UI.Button;
using MobileRoundedBackgroundStyle = UiUtils.MobileRoundedBackgroundStyle;

namespace Modal
{
    public class BotButton : MonoBehaviour
    {
        public TextMeshProUGUI botNameText;
        public TextMeshProUGUI botInfoText;
        public Button button;

        public void Init(int botLevel, bool isButtonEnabled, Action botChosenAction)
        {
            botNameText.font = TextTool.GetFontAsset(TextTool.DefaultFancyFontType, true, false);
            botInfoText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);

            botNameText.text = $"{OnlineBotHelper.GetBotName(isLocal:true, botLevel)} (série {OnlineBotHelper.GetLocalBotSeries(botLevel)})";
            botNameText.color = PlatformTool.IsMobile ? Color.white : Colors.DefaultTextColor;
            botInfoText.text = GetLocalBotButtonText(botLevel);
            botInfoText.color = PlatformTool.IsMobile ? Color.white : Colors.DefaultTextColor;

            bool isInfoTextValid = !string.IsNullOrWhiteSpace(botInfoText.text);
            // Hides the info line when GetLocalBotButtonText returns null, leaving the name alone
            // on the button.
            botInfoText.gameObject.SetActive(isInfoTextValid);
            button.interactable = isButtonEnabled;
            // Clearing first stops a reused button from also firing earlier actions. A null action
            // makes the click do nothing.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => botChosenAction?.Invoke());

            if (PlatformTool.IsMobile)
            {
                MobileRoundedBackgroundStyle.ApplyMobileRoundedBackgroundStyle(button,
                    Colors.MobilePositiveDialogButtonBackgroundColor, addSoftShadowEffect: false, pixelsPerUnitMultiplier: 3f);
            }
        }

        private static string GetLocalBotButtonText(int botLevel)
        {
            string dbFilePath = LocalServerBackup.GetBotBackupDbFilePath(botLevel);
            string botInfo = null;
            if (FileTool.DoesFileExist(dbFilePath))
            {
                Pair<string, ClientServer.IRetrievedBaseClassicMatchInfo> localMatchInfo = LocalServerBackup.TryLoadMatch(botLevel);
                // When first is null, second is cast to the classic match type. An ENDED state
                // gives "Match terminé" and any other state gives "Match en cours"; a non-null
                // first gives no info. The cast throws if second has another type.
                botInfo = localMatchInfo.first == null ? (((ServerBackup.RetrievedClassicMatchInfo<GameWithRoundSettingsBackupJson>)localMatchInfo.second).State == Game.MatchState.ENDED ? "Match terminé" : "Match en cours") : null;
            }

            return botInfo;
        }
    }
}
