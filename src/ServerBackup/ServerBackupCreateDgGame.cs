/*
 * Creates a match record in the backup service for a DG game room. It serializes three JSON
 * payloads: DG match settings, game settings and per-player info. The game settings and player
 * info builders, and the action name, are reused from ServerBackupCreateGame. These are sent along
 * with the first two player ids. On the main thread the code either reports the error to the first
 * player or tells the room the match exists, passing Elo only for ranked games. An error text
 * returned by the room itself is sent back to that player as a room error message.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Board;
using ClientServer;
using Game;
using Newtonsoft.Json;
using Tools;
using Utils;

namespace ServerBackup
{
    public static class ServerBackupCreateDgGame
    {
        public static async Task Run(ClassicServer server,
                                     ClassicDgGameRoom gameRoom,
                                     ClassicDgSettings settings,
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
            string matchSettings = JsonConvert.SerializeObject(GetDgMatchSettings(settings));
            // gameSettings
            string matchGameSettings = JsonConvert.SerializeObject(
                ServerBackupCreateGame.GetGameSettings(isJokerGame, gameSettings, odsNum, baseLettersPull,
                                                       lettersPull));
            // playersInfo
            string matchPlayersInfo = JsonConvert.SerializeObject(ServerBackupCreateGame.GetPlayersInfoList(
                                                                      playersInfos, playersOrder, playersHandLetters));
            // Removes every occurrence of "virtual_mm" from the serialized player JSON as plain
            // text, before it is sent.
            matchPlayersInfo = matchPlayersInfo.Replace("virtual_mm", "");

            // playersOrder must hold at least one id. The second id is sent only when it exists
            // and differs from the virtual matchmaking player id; otherwise null is sent.
            CreateMatchResponse createMatchResponse = await ServerBackupTool.CreateGame(
                ServerBackupCreateGame.ACTION, matchSettings, matchGameSettings, matchPlayersInfo, settings.IsRanked,
                playersOrder[0],
                playersOrder.Count > 1 && playersOrder[1] != ClassicOnlinePlayer.VIRTUAL_MATCHMAKING_PLAYER_ID ? playersOrder[1] : null, server.EnableRennetoServerBackup);

            ThreadTool.RunOnMainThreadAsynchronously(delegate
                                                     {
                                                         OnPostExecute(server, gameRoom, settings.IsRanked,
                                                                       playersOrder[0], createMatchResponse);
                                                     });
        }

        /// <summary>
        /// Keeps only the dictionary consultation, ranking and matchmaking flags from the DG
        /// settings.
        /// </summary>
        public static MatchDgSettingsBackupJson GetDgMatchSettings(ClassicDgSettings settings)
        {
            return new MatchDgSettingsBackupJson(settings.CanConsultDictionary, settings.IsRanked,
                                                 settings.IsMatchmaking);
        }

        /// <summary>
        /// playerId is the first player in order, and both kinds of error are addressed to that
        /// player.
        /// </summary>
        private static void OnPostExecute(ClassicServer server, ClassicDgGameRoom gameRoom, bool isRanked,
                                          string playerId, CreateMatchResponse createMatchResponse)
        {
            if (createMatchResponse.ErrorMessage != null)
            {
                Logger.Log($"{nameof(ServerBackupCreateDgGame)} error : {createMatchResponse.ErrorMessage}");
                server.HandleDgBackupProblem(ServerBackupCreateGame.ACTION,
                                             createMatchResponse.ErrorMessage, playerId);
            }
            else
            {
                // A non-null return from MatchCreationSuccessful is an error text to relay to the
                // player. Null means nothing more needs to be sent.
                string dispatchedErrorMessage = gameRoom.MatchCreationSuccessful(
                    server, createMatchResponse.MatchId,
                    isRanked ? createMatchResponse.PlayersElo : null);
                if (dispatchedErrorMessage != null)
                {
                    var dispatchedError = new Message(MessageType.ROOM_ERROR, server.Id,
                                                      ErrorMessagePayload.Build(dispatchedErrorMessage));
                    server.TrySendMessage(playerId, dispatchedError);
                }
            }
        }
    }
}
