/*
 * Reports the word a player is building in a round, together with the square move they are
 * currently on. It adds these, plus the player id, to the room, round and word fields that
 * WordPayload handles.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
    [System.Serializable]
    public class CurrentWordUpdatePayload : WordPayload
    {
        private const string CURRENT_SQUARE_KEY = "current_square";
        private const string PLAYER_ID_KEY = "player_id";

        public CurrentWordUpdatePayload(string gameRoomId, int roundNum, OnlineWord word, Board.SquareMove currentSquare, string playerId) : base(gameRoomId, roundNum, word)
        {
            CurrentSquare = currentSquare;
            PlayerId = playerId;
        }

        [JsonConstructor]
        public CurrentWordUpdatePayload(string payloadJson) : base(payloadJson)
        {
            JObject jo = JObject.Parse(payloadJson);
            // Fails if "current_square" is absent, while a missing "player_id" only leaves
            // PlayerId null.
            CurrentSquare = jo[CURRENT_SQUARE_KEY].ToObject<Board.SquareMove>();
            PlayerId = (string)jo[PLAYER_ID_KEY];
        }

        [JsonProperty(CURRENT_SQUARE_KEY)]
        public Board.SquareMove CurrentSquare { get; set; }
        [JsonProperty(PLAYER_ID_KEY)]
        public string PlayerId { get; set; }
    }
}
