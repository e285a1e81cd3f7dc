/*
 * One row in a list of game rooms. It shows the room name, game mode, time setting, players, state
 * and an optional lock or bot icon, and it raises Clicked with the bound room. Awake wires the
 * button and applies the mobile style once; Bind can then be called again for each room the row
 * displays. Desktop rows colour their outline and state badge, while mobile rows colour the button
 * itself. All derived text and colours read the stored Room, so Bind must set it first.
 */
using System;
using System.Linq;
using ClientServer;
using Shaders;
using Tools;
using TMPro;
using Game;
using UnityEngine;
using UnityEngine.UI;

namespace UiUtils
{
    public class MatchRow : ListViewRow
    {
        public TextMeshProUGUI matchNameText;
        public TextMeshProUGUI gameModeText;
        public TextMeshProUGUI timeModeText;
        public TextMeshProUGUI playersText;
        public TextMeshProUGUI matchStateText;
        public GameObject matchStateLayout;
        public GameObject matchIconLayout;
        public Image matchIcon;
        public RoundedOutlineEffect borderLayout;
        public RoundedOutlineEffect matchStateBackgroundImage;
        public Button button;

        private GameRoomTransfer Room { get; set; }

        public event Action<GameRoomTransfer> Clicked;

        protected void Awake()
        {
            // The lambda reads Room when the click happens, not when it is registered, so a
            // rebound row reports its current room.
            button.onClick.AddListener(() => Clicked?.Invoke(Room));
            if (PlatformTool.IsMobile)
            {
                // On mobile the row gets a rounded background and a left-aligned name, and the
                // separate state badge is hidden.
                MobileRoundedBackgroundStyle.ApplyMobileRoundedBackgroundStyle(button, Colors.MobileInProgressRoomColor, true, 3f);
                matchStateLayout.SetActive(false);
                matchNameText.alignment = TextAlignmentOptions.Left;
            }
        }

        public void Bind(GameRoomTransfer room)
        {
            Room = room;
            matchNameText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType, true);
            gameModeText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            timeModeText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            playersText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            matchStateText.font = TextTool.GetFontAsset(TextTool.DefaultPlainTextFontType);
            matchNameText.text = room.Name;
            gameModeText.text = GameSettings.GetCompleteGameModeDisplayName(true, true, room.GameSettings, room.IsJokerGame);
            timeModeText.text = TimeStr;
            playersText.text = IsBotRoom ? BotPlayerText : RealPlayersText;
            // The state label has two values: in progress or waiting.
            matchStateText.text = Room.IsGameInProgress ? "Partie en cours" : "En attente";
            if (!PlatformTool.IsMobile)
            {
                borderLayout.OutlineColor = BorderColor;
                matchStateBackgroundImage.OutlineColor = BorderColor;
                matchStateBackgroundImage.FillColor = BorderColor;
            }
            else
            {
                UiTool.ApplyButtonColors(button, MobileRoomColor);
            }

            // The icon shows for private rooms and for bot rooms. When a room is both, the bot
            // icon wins over the lock, and mobile uses its own bot sprite.
            matchIconLayout.SetActive(IsRoomPrivate || IsBotRoom);
            matchIcon.sprite = IsRoomPrivate || IsBotRoom ? Resources.Load<Sprite>(UiTool.GetIconFilepath(IsBotRoom ? (PlatformTool.IsMobile ? "mobile_bot_icon" : "bot_icon") : "locked_icon")) : null;
        }

        private Color BorderColor => Room.IsGameInProgress ? Colors.InProgressRoomColor : Colors.SpectateIdleRoomColor;
        private Color MobileRoomColor => Room.IsGameInProgress ? Colors.MobileInProgressRoomColor : Colors.MobileWaitingRoomColor;

        private bool IsRoomPrivate => !Room.IsPublic;

        /// <summary>
        /// Splits TimeSec into minutes and seconds. For example, 90 gives "1 min" plus " 30 s", and
        /// 120 gives "2 min" alone. A null TimeSec means the room has no clock.
        /// </summary>
        private string TimeStr
        {
            get
            {
                var timeSec = Room.TimeSec;
                if (timeSec.HasValue)
                {
                    var minutes = (int)timeSec / 60;
                    var seconds = (int)timeSec - minutes * 60;
                    return (minutes > 0 ? $"{minutes} min" : "") + (seconds > 0 ? $" {seconds} s" : "");
                }

                return "Sans chrono";
            }
        }

        /// <summary>
        /// A room counts as a bot room as soon as any one of its player ids is a bot id.
        /// </summary>
        private bool IsBotRoom => Room.PlayerIds.Any(OnlineBotHelper.IsBot);

        /// <summary>
        /// Shows the bot's name followed by a rank derived from the Elo the room stores for that
        /// bot id.
        /// </summary>
        private string BotPlayerText
        {
            get
            {
                var id = Room.GetBotId;
                var name = OnlineBotHelper.GetBotName(id);
                return $"{name} ({OnlinePlayer.GetRankStr(Room.GetPlayerElo(id))})" ;
            }

        }

        /// <summary>
        /// Shows the player count with a team or solo label, for example "2 (solo)".
        /// </summary>
        private string RealPlayersText => $"{Room.PlayerIds.Count} ({(Room.PlayInTeam ? "équipe" : "solo")})";
    }
}
