/*
 * Creates a match record in the backup service for a classic game room, and holds the payload
 * builders that the DG variant shares. Run serializes match settings, game settings and player
 * info to JSON. It sends them with the first player id, and with the second when there is one. On
 * the main thread it then either reports the failure to the room or tells the room the match was
 * created, with Elo only when the game is ranked.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Board;
using ClientServer;
using Game;
using Newtonsoft.Json;
using Tools;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupCreateGame
    {
        /// <summary>
        /// Action name shared with ServerBackupCreateDgGame, also used as the label for backup
        /// problems.
        /// </summary>
        public const string ACTION = "creer_match";

        public static async Task Run(ClassicServer server,
                                     ClassicGameRoom gameRoom,
                                     string roomName,
                                     ClassicSettings settings,
                                     ClassicTimeSettings timeSettings,
                                     bool isJokerGame,
                                     GameSettings gameSettings,
                                     int odsNum,
                                     ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> playersInfos,
                                     List<string> playersOrder,
                                     ConcurrentDictionary<string, HandLetters> playersHandLetters,
                                     IEnumerable<char> baseLettersPull,
                                     IEnumerable<char> lettersPull)
        {
            // settings
            string matchSettings = JsonConvert.SerializeObject(GetMatchSettings(roomName, settings, timeSettings));
            // gameSettings
            string matchGameSettings =
                JsonConvert.SerializeObject(GetGameSettings(isJokerGame, gameSettings, odsNum, baseLettersPull,
                                                            lettersPull));
            // playersInfo
            string matchPlayersInfo = JsonConvert.SerializeObject(GetPlayersInfoList(playersInfos, playersOrder,
                                                                                     playersHandLetters));

            // playersOrder must not be empty, because its first id is always read. A single-player
            // order sends null as the second id.
            CreateMatchResponse createMatchResponse = await ServerBackupTool.CreateGame(
                ACTION, matchSettings, matchGameSettings, matchPlayersInfo, settings.IsRanked,
                playersOrder[0],
                playersOrder.Count > 1 ? playersOrder[1] : null, server.EnableRennetoServerBackup);

            ThreadTool.RunOnMainThreadAsynchronously(delegate
                                                     {
                                                         OnPostExecute(server, gameRoom, settings.IsRanked,
                                                                       createMatchResponse);
                                                     });
        }

        /// <summary>
        /// The additional-minute penalty is sent as 0 whenever the option is off, whatever its
        /// stored value: a penalty of 5 with the option disabled sends 0. Null time settings send a
        /// null player time. The private flag is the negation of IsRoomPublic, and the last flag is
        /// always false here.
        /// </summary>
        public static MatchSettingsBackupJson GetMatchSettings(string roomName, ClassicSettings settings,
                                                               ClassicTimeSettings timeSettings)
        {
            return new MatchSettingsBackupJson(roomName, settings.ContestPenaltyPoints,
                                               settings.IsAdditionalMinuteEnabled
                                                   ? settings.AdditionalMinutePenaltyPoints
                                                   : 0,
                                               settings.CanConsultDictionary, timeSettings?.PlayerTime,
                                               settings.IsContestManual, settings.IsAdditionalMinuteEnabled,
                                               settings.PlayInTeam, !settings.IsRoomPublic, settings.IsRanked,
                                               settings.InstantPlay, false);
        }

        public static GameSettingsInBackupJson GetGameSettings(bool isJokerGame, GameSettings gameSettings, int odsNum,
                                                               IEnumerable<char> baseLettersPull,
                                                               IEnumerable<char> lettersPull)
        {
            // A null base pull gives an empty string, and spaces become '?'. The remaining pool
            // goes through LocalMatchTable.GetLettersPullStr instead.
            var boardLetters = baseLettersPull == null ? "" : string.Join("", baseLettersPull).Replace(" ", "?");
            var lettersPullStr = LocalMatchTable.GetLettersPullStr(lettersPull);

            // Builds the outgoing settings object but returns it through the
            // GameSettingsInBackupJson type. The bonus values are simplified for the maximum
            // number of played letters.
            return new GameSettingsOutBackupJson(isJokerGame, gameSettings.MaxPlayedLettersNumber,
                                                 gameSettings.PulledLettersNumber, odsNum,
                                                 gameSettings.ScrabbleBonusValues
                                                             .GetSimplifiedValues(gameSettings.MaxPlayedLettersNumber),
                                                 boardLetters,
                                                 lettersPullStr);
        }

        /// <summary>
        /// Produces one entry per id in playersOrder, in that order, holding the id, the colour and
        /// the question-mark hand string. Every id must be a key of both dictionaries, or the
        /// indexer throws KeyNotFoundException.
        /// </summary>
        public static List<PlayerInfoBackupJson> GetPlayersInfoList(
            ConcurrentDictionary<string, PersistentPlayerInfo<ClassicOnlinePlayer>> playersInfos,
            IEnumerable<string> playersOrder, ConcurrentDictionary<string, HandLetters> playersHandLetters)
        {
            List<PlayerInfoBackupJson> list = new List<PlayerInfoBackupJson>();
            foreach (string playerId in playersOrder)
            {
                PersistentPlayerInfo<ClassicOnlinePlayer> currentPlayerInfo = playersInfos[playerId];
                PlayerInfoBackupJson infoForPlayer = PlayerInfoBackupJson.NewInstance
                (
                    currentPlayerInfo.Id,
                    currentPlayerInfo.ArgbHexaColor,
                    playersHandLetters[currentPlayerInfo.Id].HandLettersStringQuestionMark
                );

                list.Add(infoForPlayer);
            }

            return list;
        }

        private static void OnPostExecute(ClassicServer server, ClassicGameRoom gameRoom, bool isRanked,
                                          CreateMatchResponse createMatchResponse)
        {
            // Success and failure are distinguished only by whether ErrorMessage is null.
            if (createMatchResponse.ErrorMessage != null)
            {
                Logger.Log($"{nameof(ServerBackupCreateGame)} error : {createMatchResponse.ErrorMessage}");
                gameRoom.HandleBackupProblem(server, ACTION, createMatchResponse.ErrorMessage);
            }
            else
            {
                gameRoom.MatchCreationSuccessful(server,
                                                 createMatchResponse.MatchId,
                                                 isRanked ? createMatchResponse.PlayersElo : null);
            }
        }
    }
}
