/*
 * Shows one connected player as a list row with name, rank, club and room, colored by room status.
 * Pressing its button raises Clicked with the bound player. Awake wires the button, the fonts and
 * the mobile styling once, and Bind can then be called repeatedly to show a different player in
 * the same row.
 */
using System;
using ClientServer;
using TMPro;
using Tools;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class ConnectedPlayerRow : ListViewRow
    {
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI eloText;
        public TextMeshProUGUI clubText;
        public TextMeshProUGUI roomText;
        public Button button;
        public CanvasGroup iconCanvasGroup;
        public Image iconImage;

        IRoomPlayerInfo Player { get; set; }

        public event Action<IRoomPlayerInfo> Clicked;

        protected void Awake()
        {
            if (button != null)
            {
                button.onClick.AddListener(() =>
                {
                    // Player is read at click time, so the handler reports whichever player was
                    // bound last, or null before any Bind.
                    Clicked?.Invoke(Player);
                });
            }

            if (PlatformTool.IsMobile)
            {
                UiTool.ApplyMobileWhiteButtonColor(button);
                iconImage.sprite = Resources.Load<Sprite>(UiTool.GetIconFilepath("mobile_bot_icon"));
            }

            // Font
            nameText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            eloText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false);
            clubText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, false);
            roomText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
        }

        public void Bind(IRoomPlayerInfo player)
        {
            Player = player;

            var isBot = OnlineBotHelper.IsBot(player.Player.Id);
            // The icon keeps its place in the layout and is only made invisible through alpha for
            // players who are not bots.
            iconCanvasGroup.alpha = isBot ? 1 : 0;
            nameText.text = GetDisplayName(player);
            eloText.text = player.Player.RankStr;
            clubText.text = player.Player.Club;
            roomText.text = GetMatchLabel(player);

            var color = GetColor(player);
            nameText.color = color;
            eloText.color = color;
            clubText.color = color;
            roomText.color = color;
        }

        public static string GetDisplayName(IRoomPlayerInfo player)
        {
            return !OnlineBotHelper.IsBot(player.Player.Id) ? player.Player.CompleteInvertedName : OnlineBotHelper.GetBotName(player.Player.Id);
        }
        
        public static string GetMatchLabel(IRoomPlayerInfo player)
        {
            // In a room that is not joinable or invitable, the row gets the fixed label. In a
            // joinable room it gets the room name, and outside any room it gets an empty string.
            if (player.IsInRoom && !player.IsJoinableOrInvitable)
            {
                return "Partie en différé";
            }

            return player.IsInRoom ? player.RoomName : "";
        }

        static Color GetColor(IRoomPlayerInfo player)
        {
            // Outside a room the row uses the default text color. In a joinable room it uses the
            // in-progress color if the player is in a game, and the idle color otherwise. In a
            // room that is not joinable it always uses the in-progress color.
            if (!player.IsInRoom || player.IsJoinableOrInvitable)
            {
                return player.IsInRoom ? (player.IsPlayingGame ? Colors.InProgressRoomColor : Colors.PlayerIdleRoomColor) : Colors.DefaultTextColor;
            }

            return Colors.InProgressRoomColor;
        }
    }
}
