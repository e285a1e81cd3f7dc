using System;
using System.Linq;
using Game;
using TMPro;
using Tools;
using UnityEngine.UI;

namespace UiUtils
{
    /// <summary>
    /// One row of the licensed players list: name, then ranking, category and club.
    /// </summary>
    public class TournamentPlayerRow : ListViewRow
    {
        public event Action<TournamentPlayer> Clicked;

        public TextMeshProUGUI nameText;
        public TextMeshProUGUI infoText;
        public Button button;

        private TournamentPlayer Player { get; set; }

        protected void Awake()
        {
            if (button != null)
            {
                // Player is read at click time, so a reused row reports the player bound last.
                button.onClick.AddListener(() => Clicked?.Invoke(Player));
            }

            if (PlatformTool.IsMobile)
            {
                UiTool.ApplyMobileWhiteButtonColor(button);
            }

            nameText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            infoText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false);
        }

        public void Bind(TournamentPlayer player)
        {
            Player = player;
            nameText.text = player.CompleteInvertedName;
            infoText.text = string.Join(" • ", new[] { player.Ranking, player.Category, player.Club }
                .Where(part => !string.IsNullOrWhiteSpace(part)));
        }
    }
}
