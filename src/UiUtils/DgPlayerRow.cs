/*
 * One row of a player list, showing the name, licence column and ELO, coloured by connection
 * state, with a click that raises Clicked for the bound player. Awake wires the button and fonts
 * once, and Bind is called again whenever the row is reused for another player. The click handler
 * reads Player when it fires, so it always reports the player bound last.
 */
using System;
using ClientServer;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class DgPlayerRow : ListViewRow
    {
        public event Action<ClassicOnlinePlayer> Clicked;

        public TextMeshProUGUI nameText;
        public TextMeshProUGUI licenseNumText;
        public TextMeshProUGUI eloText;

        public Button button;

        private ClassicOnlinePlayer Player { get; set; }

        protected void Awake()
        {
            if (button != null)
            {
                button.onClick.AddListener(() => { Clicked?.Invoke(Player); });
            }

            if (PlatformTool.IsMobile)
            {
                UiTool.ApplyMobileWhiteButtonColor(button);
            }

            nameText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            licenseNumText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);
            eloText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false, false);
        }

        public void Bind(ClassicOnlinePlayer player)
        {
            Player = player;
            nameText.text = player.CompleteInvertedName;
            // Licensed players and bots show their player id; everyone else shows "NL".
            licenseNumText.text = (OnlinePlayer.IsPlayerLicencie(Player.PlayerId) || OnlineBotHelper.IsBot(Player.PlayerId)) ? Player.PlayerId : "NL";
            // A player with no ELO gets an empty cell.
            eloText.text = player.Elo.HasValue ? player.Elo.ToString() : "";

            nameText.color = Color;
            licenseNumText.color = Color;
            eloText.color = Color;
        }

        /// <summary>
        /// Read during Bind, so the connection colour reflects the state at bind time and changes
        /// only on the next Bind.
        /// </summary>
        private Color Color =>
            Managers.UiManager.CommonUiManager.CurrentClient.IsConnected(Player.PlayerId) ?
                Colors.ConnectedDgPlayerColor : Colors.DefaultTextColor;
    }
}
