/*
 * Serializable snapshot of a game room as exchanged in JSON, covering identity, players, capacity
 * flags, game options, disconnected players and per-player Elo. Besides holding data, it answers
 * lobby queries: a name search over its players through a ClassicClient lookup, reconnect
 * eligibility, bot detection and Elo lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Newtonsoft.Json;
using Tools;
using Utils;

namespace ClientServer
{
    [Serializable]
    public class GameRoomTransfer
    {
        public GameRoomTransfer(string id, string name, List<string> playerIds, bool isPublic, bool isFullOfPlayers,
            bool isFullOfSpecs, bool isGameInProgress, GameSettings gameSettings,
            bool isJokerGame, int odsNum, VocLevel vocLevel,
            int? timeSec, bool playInTeam, IEnumerable<string> disconnectedPlayerIds, Dictionary<string, int?> playersElo)
        {
            Id = id;
            Name = name;
            PlayerIds = playerIds;
            IsPublic = isPublic;
            IsFullOfPlayers = isFullOfPlayers;
            IsFullOfSpecs = isFullOfSpecs;
            IsGameInProgress = isGameInProgress;
            GameSettings = gameSettings;
            IsJokerGame = isJokerGame;
            OdsNum = odsNum;
            VocLevel = vocLevel;
            TimeSec = timeSec;
            PlayInTeam = playInTeam;
            DisconnectedPlayerIds = disconnectedPlayerIds;
            PlayersElo = playersElo;
        }

        [JsonProperty("room_id")]
        public string Id { get; }

        [JsonProperty("room_name")]
        public string Name { get; }

        [JsonProperty("player_ids")]
        public List<string> PlayerIds { get; }

        [JsonProperty("is_public")]
        public bool IsPublic { get; }

        [JsonProperty("is_full_of_players")]
        public bool IsFullOfPlayers { get; }

        [JsonProperty("is_full_of_specs")]
        public bool IsFullOfSpecs { get; }

        /// <summary>
        /// True only when both the player slots and the spectator slots are full.
        /// </summary>
        [JsonIgnore]
        public bool IsFull => IsFullOfPlayers && IsFullOfSpecs;

        /// <summary>
        /// The only settable property, so the in-progress flag can change after the snapshot is
        /// built.
        /// </summary>
        [JsonProperty("is_game_in_progress")]
        public bool IsGameInProgress { get; set; }

        [JsonProperty("game_settings")]
        public GameSettings GameSettings { get; }

        [JsonProperty("is_joker_game")]
        public bool IsJokerGame { get; }

        [JsonProperty("ods_num")]
        public int OdsNum { get; }

        [JsonProperty("voc_level")]
        public VocLevel VocLevel { get; }

        [JsonProperty("time_sec")]
        public int? TimeSec { get; }

        [JsonProperty("play_in_team")]
        public bool PlayInTeam { get; }

        /// <summary>
        /// Case-insensitive substring search on each player's first and last name, with both sides
        /// lowercased and passed through TextTool.RemoveDiacritics. Ids the client cannot resolve
        /// are skipped and a null last name is ignored. An empty search string matches the first
        /// resolved player.
        /// </summary>
        public bool ContainsPlayer(string searchString, ClassicClient client)
        {
            foreach (var playerId in PlayerIds)
            {
                var player = client.GetGenericOnlinePlayerFromId(playerId);
                if (player != null)
                {
                    if (TextTool.RemoveDiacritics(player.FirstName.ToLower())
                            .Contains(TextTool.RemoveDiacritics(searchString.ToLower())) ||
                        player.LastName != null && TextTool.RemoveDiacritics(player.LastName.ToLower())
                            .Contains(TextTool.RemoveDiacritics(searchString.ToLower())))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        [JsonProperty("disconnected_players")]
        public IEnumerable<string> DisconnectedPlayerIds { get; }

        [JsonProperty("elo")]
        public Dictionary<string, int?> PlayersElo { get; }

        /// <summary>
        /// False when the list is null, so a snapshot without disconnect data allows no
        /// reconnection.
        /// </summary>
        public bool CanReconnect(string playerId) => DisconnectedPlayerIds != null && DisconnectedPlayerIds.Contains(playerId);

        /// <summary>
        /// The first player id that OnlineBotHelper.IsBot accepts, or null when none does.
        /// </summary>
        [JsonIgnore]
        public string GetBotId => PlayerIds.FirstOrDefault(OnlineBotHelper.IsBot);

        /// <summary>
        /// Null both for an id missing from the dictionary and for an id stored with a null Elo.
        /// </summary>
        public int? GetPlayerElo(string playerId) => !PlayersElo.ContainsKey(playerId) ? null : PlayersElo[playerId];
    }
}
