using System;
using Newtonsoft.Json;

namespace Utils
{
    /// <summary>
    /// A player found by the players search, as the server sends it: identifier, names and ELO.
    /// </summary>
    [Serializable]
    public class SimpleEloPlayer
    {
        public SimpleEloPlayer() { }

        public SimpleEloPlayer(string identifier, string lastName, string firstName, int? elo)
        {
            Identifier = identifier;
            LastName = lastName;
            FirstName = firstName;
            Elo = elo;
        }

        [JsonProperty("identifier")] public string Identifier { get; set; }

        [JsonProperty("last_name")] public string LastName { get; set; }

        [JsonProperty("first_name")] public string FirstName { get; set; }

        [JsonProperty("elo")] public int? Elo { get; set; }
    }
}
