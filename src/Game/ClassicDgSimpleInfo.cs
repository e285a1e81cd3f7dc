/*
 * Summarizes one two-player classic match as shown to a player: ids, names, scores, whose turn it
 * is, the state, and the forfeit and cancel-request markers. It can be built from a retrieved
 * match, from explicit values, or by JSON. Most queries take the caller's id and decide "me"
 * versus "opponent" by whether that id sits at index 0 of Players. Players, PlayersName and Scores
 * must therefore stay aligned in that order. Update and the state setters change the summary in
 * place as the match goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClientServer;
using Managers.Game;
using Newtonsoft.Json;
using Platforms;
using ServerBackup;
using Tools;

namespace Game
{
    [Serializable]
    public class ClassicDgSimpleInfo
    {
        public ClassicDgSimpleInfo(IRetrievedBaseClassicMatchInfo matchInfo)
        {
            MatchId = matchInfo.MatchId;
            Scores = matchInfo.Scores;
            // A match without a game context gets turn index 0, the first player.
            TurnIndex = matchInfo.GameContext?.PlayerIndex ?? 0;
            State = matchInfo.State;
            StartTime = matchInfo.StartDate;
            IsRanked = matchInfo.IsRanked;
            GameSettings = matchInfo.GlobalGameSettings;
            ForfeitPlayerId = matchInfo.ForfeitPlayerId;
            PlayerIdAskingForCancel = matchInfo.PlayerIdAskingForCancel;
            Players = new List<string>();
            PlayersName = new List<string>();
            foreach (var p in matchInfo.Players)
            {
                string id;
                string name;
                // While the match still waits for an opponent, a player with no id gets a fixed
                // placeholder id and name. This keeps Players and PlayersName the same length.
                if (string.IsNullOrEmpty(p.Id)
                    && State == MatchState.WAIT_FOR_OPPONENT)
                {
                    id = "virtual_mm";
                    name = "TBD";
                }
                else
                {
                    id = p.Id;
                    name = p.TruncatedName;
                }
                Players.Add(id);
                PlayersName.Add(name);
            }
        }

        /// <summary>
        /// Stores the given lists by reference, so later Update calls write into the caller's
        /// lists.
        /// </summary>
        public ClassicDgSimpleInfo(int matchId, List<string> players, List<string> playersName, List<int> scores, int turnIndex, MatchState state, DateTime startTime, bool isRanked, GlobalGameSettings gameSettings, string forfeitPlayerId, string playerIdAskingForCancel)
        {
            MatchId = matchId;
            Players = players;
            PlayersName = playersName;
            Scores = scores;
            TurnIndex = turnIndex;
            State = state;
            StartTime = startTime;
            IsRanked = isRanked;
            GameSettings = gameSettings;
            ForfeitPlayerId = forfeitPlayerId;
            PlayerIdAskingForCancel = playerIdAskingForCancel;
        }

        [JsonProperty("tchat_last_messages")]
        public Dictionary<string, DateTime> TchatLastMessages { get; set; } 

        public bool DidIStart(string myId)
        {
            // Throws if Players is empty. Index 0 is treated as the player who started.
            return Players[0].Equals(myId);
        }

        public bool IsMyTurn(string myId)
        {
            // Throws if TurnIndex is outside Players.
            return Players[TurnIndex].Equals(myId);
        }

        public string GetOpponentId(string myId)
        {
            // Returns null when every id equals myId.
            return Players.FirstOrDefault(id => !id.Equals(myId));
        }

        /// <summary>
        /// Used by JSON deserialization. The lists stay null until the deserializer fills them.
        /// </summary>
        [JsonConstructor]
        public ClassicDgSimpleInfo()
        {
        }

        [JsonProperty("match_id")]
        public int MatchId
        {
            get;
            set;
        }

        [JsonProperty("players")]
        public List<string> Players
        {
            get;
            set;
        }

        [JsonProperty("players_name")]
        public List<string> PlayersName
        {
            get;
            set;
        }

        [JsonProperty("scores")]
        public List<int> Scores
        {
            get;
            set;
        }

        [JsonProperty("turn_index")]
        public int TurnIndex
        {
            get;
            set;
        }

        [JsonProperty("state")]
        public MatchState State
        {
            get;
            set;
        }

        [JsonProperty("start_time")]
        public DateTime StartTime
        {
            get;
            set;
        }

        [JsonProperty("is_ranked")]
        public bool IsRanked
        {
            get;
            set;
        }

        [JsonProperty("settings")]
        public GlobalGameSettings GameSettings
        {
            get;
            set;
        }

        [JsonProperty("forfeit_player")]
        public string ForfeitPlayerId
        {
            get;
            set;
        }

        [JsonProperty("player_asking_cancel")]
        public string PlayerIdAskingForCancel
        {
            get;
            set;
        }

        [JsonIgnore]
        public bool DidSomePlayerForfeit => ForfeitPlayerId != null;

        public GameResultType GetGameResult(string myId)
        {
            if (State == MatchState.ENDED)
            {
                var myScore = DidForfeit(myId, true) ? -1 : GetScore(myId, true);
                var opponentScore = DidForfeit(myId, false) ? -1 : GetScore(myId, false);
                if (myScore > opponentScore)
                {
                    return GameResultType.WON;
                }
                if (myScore < opponentScore)
                {
                    return GameResultType.LOST;
                }
                return GameResultType.DRAW;
            }
            else
            {
                AssertTool.ShouldNotBeCalled();
                return GameResultType.DRAW;
            }
        }

        /// <summary>
        /// Turn and scores are always replaced. The other fields change only when a non-null value
        /// is passed. The opponent id and name are written to slot 1, the non-starting slot, which
        /// must already exist.
        /// </summary>
        public void Update(int turnIndex, List<int> scores, MatchState? state = null,
            string forfeitPlayerId = null, string opponentId = null, string opponentName = null)
        {
            TurnIndex = turnIndex;
            Scores = scores;
            if (state != null)
                State = state.Value;
            if (forfeitPlayerId != null)
            {
                ForfeitPlayerId = forfeitPlayerId;
            }

            if (opponentId != null)
            {
                Players[1] = opponentId;
            }

            if (opponentName != null)
            {
                PlayersName[1] = opponentName;
            }
        }

        public void Cancel()
        {
            State = MatchState.CANCELED;
        }
        public bool IsWaitingForMyAcceptation(string myId)
        {
            return !DidIStart(myId) && State == MatchState.WAIT_FOR_OPPONENT_ACCEPT;
        }

        public int GetScore(string myId, bool getMyScore)
        {
            var index = DidIStart(myId)
                ? getMyScore ? 0 : 1
                : getMyScore ? 1 : 0;
            // A Scores list shorter than expected yields 0 instead of throwing.
            if (index >= Scores.Count)
            {
                return 0;
            }

            return Scores[index];
        }

        /// <summary>
        /// With me false, this is true when someone forfeited and it was not myId. An empty id
        /// always gives false.
        /// </summary>
        public bool DidForfeit(string myId, bool me)
        {
            if (string.IsNullOrEmpty(myId))
            {
                return false;
            }
            if (me)
            {
                return myId.Equals(ForfeitPlayerId);
            }
            return ForfeitPlayerId != null && !myId.Equals(ForfeitPlayerId);
        }

        /// <summary>
        /// Same rules as DidForfeit, applied to the cancel request.
        /// </summary>
        public bool DidAskedForCancel(string myId, bool me)
        {
            if (string.IsNullOrEmpty(myId))
            {
                return false;
            }
            if (me)
            {
                return myId.Equals(PlayerIdAskingForCancel);
            }
            return PlayerIdAskingForCancel != null && !myId.Equals(PlayerIdAskingForCancel);
        }

        public string OpponentName(string myId)
        {
            // Like the score lookup, this picks the name slot from who started.
            return PlayersName[DidIStart(myId) ? 1 : 0];
        }

        public string MyName(string myId)
        {
            return PlayersName[DidIStart(myId) ? 0 : 1];
        }

        public void SetRemindToPlay()
        {
            State = MatchState.REMIND_TO_PLAY;
        }

        public void SetCanForceOpponentAbandon()
        {
            State = MatchState.CAN_FORCE_OPP_ABANDON;
        }

        public int GetPlayerTurnIndex(string opponentId)
        {
            // Returns -1 when the id is not in Players.
            return Players.IndexOf(opponentId);
        }

        /// <summary>
        /// Allowed only in the CAN_FORCE_OPP_ABANDON state and only when it is not the given
        /// player's turn.
        /// </summary>
        public bool CanMakeOpponentAbandon(string forfeiterPlayerId)
        {
            return State == MatchState.CAN_FORCE_OPP_ABANDON &&
                   !IsMyTurn(forfeiterPlayerId);
        }
    }
}
