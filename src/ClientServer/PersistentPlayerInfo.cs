/*
 * Holds one player's state within a game: the player object, game state, team, colour and time
 * spent in the current round. The colour is kept only as an ARGB hex string for serialization and
 * turned back into a Color each time it is read. The flag properties are computed from
 * PlayerGameState and are excluded from JSON.
 */
using Newtonsoft.Json;
using UnityEngine;
using Utils;

namespace ClientServer
{
    public class PersistentPlayerInfo<Op> : IPersistentPlayerInfo
        where Op : OnlinePlayer
    {
        private const string PLAYER_KEY = "player";
        private const string STATE_KEY = "state";
        private const string TEAM_ID_KEY = "team_id";
        private const string HEXA_COLOR_KEY = "hexa_color";
        private const string TIME_SPENT_IN_ROUND_KEY = "time_spent_in_round";

        public PersistentPlayerInfo(Op player, PlayerGameState playerGameState, string teamId, Color? color, int? timeMsSpentInCurrentRound = null)
        {
            Player = player;
            PlayerGameState = playerGameState;
            TeamId = teamId;
            ArgbHexaColor = Colors.GetArgbHexFromColor(color);
            TimeMsSpentInCurrentRound = timeMsSpentInCurrentRound;
        }

        [JsonProperty(PLAYER_KEY)]
        public Op Player { get; }
        [JsonIgnore]
        public string Id => Player.Id;
        [JsonIgnore]
        public bool IsVirtualPlayer => Player.IsVirtualPlayer;
        [JsonProperty(STATE_KEY)]
        public PlayerGameState PlayerGameState { get; set; }
        [JsonIgnore]
        public Color? Color
        {
            // Returns null when no hex string is stored; otherwise it returns the result of
            // TryParseArgbColor, parsed anew on each access.
            get => ArgbHexaColor != null ? Colors.TryParseArgbColor(ArgbHexaColor) : (Color?)null;
        }
        [JsonIgnore]
        public bool IsStillInGame => PlayerGameState == default(PlayerGameState) || PlayerGameState == PlayerGameState.ENDED_GAME;
        [JsonIgnore]
        public bool HasLeftRoom => PlayerGameState == PlayerGameState.LEFT_ROOM;
        [JsonIgnore]
        public bool IsPlaying => PlayerGameState != PlayerGameState.FORFEIT;

        [JsonProperty(TEAM_ID_KEY)]
        public string TeamId { get; set; }
        [JsonProperty(HEXA_COLOR_KEY)]
        public string ArgbHexaColor { get; set; }
        [JsonProperty(TIME_SPENT_IN_ROUND_KEY)]
        public int? TimeMsSpentInCurrentRound { get; set; }
    }
}
