/*
 * Holds one stored move result, made of the current and previous hand letters plus the played
 * word, serialized by Json.NET under the snake_case names given in the attributes.
 */
namespace Utils {
    using Newtonsoft.Json;

    [System.Serializable]
    public class BaseStoredMoveResult {
        public BaseStoredMoveResult(Board.HandLetters handLetters, Board.HandLetters oldHandLetters, Board.NewWord userWord) {
            HandLetters = handLetters;
            OldHandLetters = oldHandLetters;
            UserWord = userWord;
        }

        /// <summary>
        /// Lets Json.NET create an empty instance and then fill it through the property setters.
        /// </summary>
        public BaseStoredMoveResult() {
        }

        [JsonProperty("hand_letters")] public Board.HandLetters HandLetters { get; set; }

        [JsonProperty("old_hand_letters")] public Board.HandLetters OldHandLetters { get; set; }

        [JsonProperty("user_word")] public Board.NewWord UserWord { get; set; }
    }
}
