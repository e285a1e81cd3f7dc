/*
 * Wraps a game for transport as its id plus its text export. The text is UTF-8 encoded and then
 * Base64 encoded so it fits in one JSON string, and GameTxtContent reverses both steps to get the
 * text back.
 */
namespace ClientServer
{
    using System;
    using static Utils.GameGenerator;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System.Text;
    using Utils;

    [Serializable]
    public class GameDataPayload : Payload
    {
        public const string GAME_ID_KEY = "game_id";
        public const string GAME_DATA_KEY = "base_64_game";
            
        [JsonProperty(GAME_ID_KEY)]
        public string GameId { get; set; }
        
        [JsonProperty(GAME_DATA_KEY)]
        public string GameData { get; set; }
        
        [JsonIgnore]
        public string GameTxtContent => Encoding.UTF8.GetString(Convert.FromBase64String(GameData));
        
        public GameDataPayload(Game game)
        {
            GameId = game.Id;
            var gameJson = GameFileExport.GetGameTxtContent(game);
            var bytes    = Encoding.UTF8.GetBytes(gameJson);
            // Example: text "ab" becomes bytes 61 62 and then "YWI=".
            GameData  = Convert.ToBase64String(bytes);
        }
        
        [JsonConstructor]
        public GameDataPayload(string payloadJson)
        {
            var jsonObject     = JObject.Parse(payloadJson);
            GameId             = (string)jsonObject[GAME_ID_KEY];
            GameData           = (string)jsonObject[GAME_DATA_KEY];
        }
    }
}
