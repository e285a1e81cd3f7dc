/*
 * Request and response for a player list: the request sends starting letters under
 * "start_letters", and the response returns SimpleEloPlayer entries under "players". Each class
 * can be built from values or parsed from a JSON payload.
 */
using Newtonsoft.Json.Linq;
using System;
using Newtonsoft.Json;
using Utils;
using System.Collections.Generic;

namespace ClientServer
{
	[Serializable]
	public class PlayersListRequestPayload : Payload
	{
		public const string START_LETTERS_KEY = "start_letters";

		/// <summary>
		/// The unused bool only sets this overload apart from the single-string JSON constructor,
		/// and Build supplies it.
		/// </summary>
		public PlayersListRequestPayload(string startLetters, bool ignored) {
			this.StartLetters = startLetters;
		}

		public static PlayersListRequestPayload Build(string startLetters)
		{
			return new PlayersListRequestPayload(startLetters, false);
		}

		[JsonConstructor]
		public PlayersListRequestPayload(string payloadJson)
		{
			JObject dataWrapper = JObject.Parse(payloadJson);
			this.StartLetters = (string)dataWrapper[START_LETTERS_KEY];
		}

		[JsonProperty(START_LETTERS_KEY)]
		public string StartLetters { get; set; }
	}

	[Serializable]
	public class PlayersListRequestResponsePayload : Payload
	{
		public const string PLAYERS_KEY = "players";

		public PlayersListRequestResponsePayload(IEnumerable<SimpleEloPlayer> players) {
			this.Players = players;
		}

		[JsonConstructor]
		public PlayersListRequestResponsePayload(string payloadJson)
		{
			JObject dataWrapper = JObject.Parse(payloadJson);
			// Throws if the "players" key is absent, since ToObject is then called on a null
			// token.
			this.Players = dataWrapper[PLAYERS_KEY].ToObject<IEnumerable<SimpleEloPlayer>>();
		}

		[JsonProperty(PLAYERS_KEY)]
		public IEnumerable<SimpleEloPlayer> Players { get; set; }
	}
}
