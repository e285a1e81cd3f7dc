/*
 * Carries a map from player id to Elo rating, built either directly or, through the JSON
 * constructor, from a payload whose "elo" key holds that map.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{
	public class EloUpdatePayload : Payload
	{
		private const string ELO_KEY = "elo";

		public EloUpdatePayload(Dictionary<string, int> playersElo)
		{
			PlayersElo = playersElo;
		}

		[JsonConstructor]
		public EloUpdatePayload(string payloadJson)
		{
			JObject dataWrapper = JObject.Parse(payloadJson);
			PlayersElo = dataWrapper[ELO_KEY].ToObject<Dictionary<string, int>>();
		}

		[JsonProperty(ELO_KEY)]
		public Dictionary<string, int> PlayersElo { get; set; }
	}
}
