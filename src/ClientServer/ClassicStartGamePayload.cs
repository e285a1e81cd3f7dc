/*
 * Starts a classic game with players' persistent info, handled by the generic base, and each
 * player's starting hand. Hands are flattened to strings under the same keys as the input
 * dictionary.
 */
using System.Collections.Generic;
using System.Linq;

using Board;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{

	[System.Serializable]
	public class ClassicStartGamePayload : StartGamePayload<ClassicOnlinePlayer>
	{
		private const string PLAYERS_LETTERS_KEY = "players_letters";

		public ClassicStartGamePayload(IEnumerable<PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos,
		Dictionary<string, HandLetters> playersHandLetters) : base(persistentGamePlayersInfos)
		{
			this.PlayersHandLettersStr = new Dictionary<string, string>();
			foreach (KeyValuePair<string, HandLetters> entry in playersHandLetters)
			{
				// Every value must be non-null, since ToString is called on it; keys stay unique
				// because they come from a dictionary.
				this.PlayersHandLettersStr.Add(entry.Key, entry.Value.ToString());
			}
		}

		[JsonConstructor]
		public ClassicStartGamePayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			this.PlayersHandLettersStr = json[PLAYERS_LETTERS_KEY].ToObject<Dictionary<string, string>>();
		}

		[JsonProperty(PLAYERS_LETTERS_KEY)]
		public Dictionary<string, string> PlayersHandLettersStr { get; set; }

		public Dictionary<string, HandLetters> GetPlayersHandLetters(int maxPulledLettersNumber)
		{
			// The pull limit is not stored in the strings, so the caller provides it; each call
			// builds new HandLetters objects.
			return this.PlayersHandLettersStr.ToDictionary(kvp => kvp.Key, kvp => new HandLetters(kvp.Value, maxPulledLettersNumber));
		}
	}
}
