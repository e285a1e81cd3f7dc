/*
 * Serializable JSON model of one player in a game room, holding the id, master flag, team, colour
 * and lobby state. The colour is kept only as an ARGB hex string and converted to and from a Unity
 * Color on demand. The state changes only through the constructors and the Set methods, and the Is
 * properties read it back.
 */
using System;
using Game;
using Newtonsoft.Json;
using UnityEngine;

namespace ClientServer
{
    [Serializable]
    public class GameRoomPlayer
    {
        /// <summary>
        /// Builds a player from a Color and converts it to hex; TeamId stays null with this
        /// constructor.
        /// </summary>
        public GameRoomPlayer(string playerId, bool isRoomMaster, Color? color, PlayerState state)
        {
            PlayerId = playerId;
            IsRoomMaster = isRoomMaster;
            ArgbHexaColor = Colors.GetArgbHexFromColor(color);
            State = state;
        }

        /// <summary>
        /// Json.NET uses this on deserialization, and the hex string is stored exactly as received.
        /// </summary>
        [JsonConstructor]
        public GameRoomPlayer(string playerId, bool isRoomMaster, string teamId, string argbHexaColor, PlayerState state)
        {
            PlayerId = playerId;
            IsRoomMaster = isRoomMaster;
            TeamId = teamId;
            ArgbHexaColor = argbHexaColor;
            State = state;
        }

        [JsonProperty("player_id")]
        public string PlayerId { get; }

        [JsonProperty("is_room_master")]
        public bool IsRoomMaster { get; set; }

        [JsonProperty("team_id")]
        public string TeamId { get; set; }

        /// <summary>
        /// Private, yet still written to JSON under "hexa_color" because of its JsonProperty
        /// attribute, so the hex form is what travels.
        /// </summary>
        [JsonProperty("hexa_color")]
        private string ArgbHexaColor { get; set; }

        [JsonProperty("state")]
        public PlayerState State { get; private set; }

        /// <summary>
        /// Null when no hex string is stored; otherwise whatever Colors.TryParseArgbColor yields
        /// for it.
        /// </summary>
        [JsonIgnore]
        public Color? Color => ArgbHexaColor == null ? null : Colors.TryParseArgbColor(ArgbHexaColor);

        [JsonIgnore]
        public bool IsPlaying => IsPlayerPlaying(State);

        public void SetReadyToPlay() => State = PlayerState.READY_TO_PLAY;
        public void SetNotReadyToPlay() => State = PlayerState.NOT_READY;
        public void SetWaitingForNextGame() => State = PlayerState.WAITING_FOR_NEW_GAME;
        public void SetEndedGame() => State = PlayerState.ENDED_GAME;
        public void SetSpectating() => State = PlayerState.SPECTATING;

        /// <summary>
        /// Counts both READY_TO_PLAY and ENDED_GAME as playing, so a player who has finished still
        /// counts until moved to another state.
        /// </summary>
        public static bool IsPlayerPlaying(PlayerState state) => state is PlayerState.READY_TO_PLAY or PlayerState.ENDED_GAME;

        [JsonIgnore]
        public bool IsNotReady => State == PlayerState.NOT_READY;
        [JsonIgnore]
        public bool IsReadyToPlay => State == PlayerState.READY_TO_PLAY;
        [JsonIgnore]
        public bool IsWaitingForNewGame => State == PlayerState.WAITING_FOR_NEW_GAME;
        [JsonIgnore]
        public bool IsSpectating => State == PlayerState.SPECTATING;
        [JsonIgnore]
        public bool IsSpectatingOrWaitingForNewGame => IsSpectating || IsWaitingForNewGame;
        [JsonIgnore]
        public bool HasEndedGame => State == PlayerState.ENDED_GAME;

        public void SetColor(Color? color) => ArgbHexaColor = Colors.GetArgbHexFromColor(color);
    }
}
