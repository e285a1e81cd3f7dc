using System;
using Newtonsoft.Json;

namespace ServerBackup
{
    /// <summary>
    /// Saved game state as exchanged with the server. The JSON keys are fixed by the server and
    /// must not change.
    /// </summary>
    [Serializable]
    public class GameContextBackupJson
    {
        /* We want the constructor to not be ordered the same as the JSON because it's more logical this way (more readable) */

        public GameContextBackupJson(int playerIndex, bool hasAdditionalMinuteBeenTriggered, 
            int roundNum,string lettersPull, string baseLettersPull, int roundTimeSpentMs, int playerAskingForCancelIndex)
        {
            PlayerIndex = playerIndex;
            HasAdditionalMinuteBeenTriggered = hasAdditionalMinuteBeenTriggered;
            RoundNum = roundNum;
            LettersPull = lettersPull;
            BaseLettersPull = baseLettersPull;
            RoundTimeSpentMs = roundTimeSpentMs;
            PlayerAskingForCancelIndex = playerAskingForCancelIndex;
        }
        
        /// <summary>
        /// With this marked, Json.NET builds through property setters, so keys missing from the
        /// JSON keep defaults such as -1.
        /// </summary>
        [JsonConstructor] public GameContextBackupJson() {}   // Need to specify it for special deserializations (start protocol)

        [JsonProperty("index_joueur")] public int PlayerIndex { get; set; }
        [JsonProperty("minute_additionnelle")] public bool HasAdditionalMinuteBeenTriggered { get; set; }
        [JsonProperty("numero_coup")] public int RoundNum { get; set; }  // -1 until 1st word is played
        [JsonProperty("sac")] public string LettersPull { get; set; } // Current letters pull for current round -- "*" means letters pull is full
        [JsonProperty("sac_initial")] public string BaseLettersPull { get; set; } // Original letters pull for current round -- "*" means letters pull is emptied
        [JsonProperty("temps")] public int RoundTimeSpentMs { get; set; } // 0 by default (reset after each round)
        /// <summary>
        /// This default applies only through the parameterless constructor. The other constructor
        /// stores whatever it is passed.
        /// </summary>
        [JsonProperty("index_joueur_annulation")] public int PlayerAskingForCancelIndex { get; set; } = -1; // -1 means no one
    }
}
