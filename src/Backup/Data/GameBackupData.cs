/*
 * Keeps per-media results (found flag, score, play count) in a dictionary keyed by media ID,
 * serialized as game_data. AddDoneMedia creates or updates entries. The getters read them back
 * with differing rules for unknown IDs, and Clone produces an independent copy. TryInit restores
 * an empty dictionary when deserialization leaves it null.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Backup.Data
{
    [System.Serializable]
    public class GameBackupData
    {
        /// <summary>
        /// The given dictionary is stored as-is, not copied, so later changes made by the caller
        /// show up here.
        /// </summary>
        public GameBackupData(in Dictionary<int, MediaResultData> gameData = null)
        {
            GameData = gameData ?? new();
        }

        ///<summary>
        /// Stores GIF results with media map as follow: [MediaId => Media GIF result].
        ///
        /// This data wraps up the result of the game, the associated score
        /// and the number of times the media was played.
        ///</summary>
        [JsonProperty("game_data")]
        public Dictionary<int, MediaResultData> GameData { get; set; }

        public void TryInit()
        {
            GameData ??= new();
        }

        [JsonIgnore]
        public IEnumerable<int> MediaIds => GameData.Keys.ToList();

        public MediaResultData AddDoneMedia(int mediaId, in MediaResultData mediaResultData)
        {
            // The count is passed as a non-null value here, so it is set directly instead of
            // incremented.
            return AddDoneMedia(mediaId,
                                in mediaResultData.found,
                                in mediaResultData.score,
                                mediaResultData.playsNumber);
        }

        public MediaResultData AddDoneMedia(int mediaId, in bool found, in int score, in int? playsNumber = null)
        {
            // Existing entries are changed in place, and the returned object is the stored
            // instance. A null playsNumber increments the count: 2 becomes 3, and a new entry
            // starts at 1.
            if (GameData.TryGetValue(mediaId, out MediaResultData mediaResultData))
            {
                mediaResultData.found = found;
                mediaResultData.score = score;
                mediaResultData.playsNumber = playsNumber ?? mediaResultData.playsNumber + 1;
            }
            else
            {
                mediaResultData = new MediaResultData(found, score, playsNumber ?? 1);
                GameData.Add(mediaId, mediaResultData);
            }
            return mediaResultData;
        }

        public int GetScore(int mediaId)
        {
            if (GameData.TryGetValue(mediaId, out MediaResultData mediaResultData))
            {
                return mediaResultData.score;
            }
            // An unknown ID throws here, whereas GetPlaysNumber returns 0 and GetMediaBackupData
            // returns null.
            throw new System.Exception("ID " + mediaId + " should be in the dictionary");
        }

        public bool IsFound(int mediaId)
        {
            if (GameData.TryGetValue(mediaId, out MediaResultData mediaResultData))
            {
                return mediaResultData.found;
            }
            throw new System.Exception("ID " + mediaId + " should be in the dictionary");
        }

        public int GetPlaysNumber(int mediaId)
        {
            if (!GameData.TryGetValue(mediaId, out MediaResultData mediaResultData))
            {
                return 0;
            }
            return mediaResultData.playsNumber;
        }

        public bool IsPlayedYet(int mediaId)
        {
            // True for any stored entry, even one whose found flag is false.
            return GameData.ContainsKey(mediaId);
        }

        public MediaResultData GetMediaBackupData(int mediaId)
        {
            return GameData.GetValueOrDefault(mediaId);
        }

        public bool Any()
        {
            return GameData.Any();
        }

        public GameBackupData Clone()
        {
            // Copies each MediaResultData, so editing the clone never touches this instance.
            Dictionary<int, MediaResultData> newGameData
                    = GameData.ToDictionary(item => item.Key,
                                            item => new MediaResultData(item.Value.found,
                                                                        item.Value.score,
                                                                        item.Value.playsNumber));

            return new GameBackupData(in newGameData);
        }
    }

    [System.Serializable]
    public class MediaResultData
    {
        [JsonProperty("found")]
        public bool found;

        [JsonProperty("score")]
        public int score;

        [JsonProperty("plays_number")]
        public int playsNumber;

        public MediaResultData(bool found, int score, int playsNumber)
        {
            this.found = found;

            this.score = score;
            this.playsNumber = playsNumber;
        }
    }
}
