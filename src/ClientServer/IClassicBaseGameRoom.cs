/*
 * Extends the general room contract with the operations of a turn-based match. These cover playing
 * or skipping a round, switching letters, contest results, time handling, abandon and cancelling
 * the previous round. They also cover ask, accept and decline flows for a new game, a cancellation
 * or an adjournment, plus backup hooks, rating updates and the match identifier. Some members take
 * the concrete ClassicServer and others the IServer interface, so callers holding only IServer can
 * reach just the latter.
 */
using Board;
using TalreLia.connection.clientserver;
using Game;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace ClientServer
{
    public interface IClassicBaseGameRoom : IGameRoom
    {
        string BackupFailure { get; }
        void HandleBackupProblem(IServer server, string action, string errorMessage);

        void BackupEndGameSuccess(ClassicServer server, ServerBackup.EndMatchResponse endMatchResponse, bool isRanked);
        void ServerUpdateShutdown(ClassicServer classicServer);

        Task StopTchatBackupOperations();

        Task StopBackupCallbacksExecution();

        void TryUpdatePlayersElo(ClassicServer classicServer, Dictionary<string, int> updatedPlayersElo);

        void TryUpdateStartingPlayer(IServer server, string playerId, string startingPlayerId);

        int MatchId { get; }
        List<string> RoomPlayerIds { get; }

        void WordValidated(IServer server, string playerId, int roundNum, OnlineWord word,
            List<int> lettersOnBoardYetIndices, int roundTimeMs, List<string> invalidWords);

        /// <summary>
        /// Only the player id, round number and round time are required. The optional flags default
        /// to false, except sendDgNextRoundMessage, which defaults to true.
        /// </summary>
        void RoundSkipped(IServer server, string playerId, int roundNum, int roundTimeMs,
            bool stopPlaying = false, bool switchingToSpectate = false, bool forfeited = false,
            bool sendDgNextRoundMessage = true);

        void SwitchLetters(IServer classicServer, string messageSenderId, int roundNum, IEnumerable<char> lettersToSwitch, int timeMs);

        void HandleContestResult(IServer classicServer, string messageSenderId, int roundNum, bool contested);

        void AddAdditionalMinute(IServer classicServer, string messageSenderId, int roundNum);

        void TimeExpired(IServer classicServer, string messageSenderId, int roundNum);

        void TryAbandonGame(ClassicServer classicServer, string playerId, int roundNum, int timeMs,
        bool forceOpponentAbandon);

        void TryCancelPreviousRound(ClassicServer classicServer, string playerId, int roundNum);

        /// <summary>
        /// The new-game, cancel and adjourn flows each pair an ask method with an accept that takes
        /// no request payload and a decline that takes a DeclineCancelAdjournOrNewGamePayload.
        /// </summary>
        void AskStartNewGame(IServer classicServer, string messageSenderId, AskCancelAdjournOrNewGamePayload askNewGamePayload);

        void AcceptStartNewGame(IServer classicServer);

        void DeclineStartNewGame(IServer classicServer, DeclineCancelAdjournOrNewGamePayload declineNewGamePayload);

        void TryAskCancelGame(ClassicServer server, AskCancelAdjournOrNewGamePayload payload);

        /// <summary>
        /// Omitting tryTriggerNewGame passes true.
        /// </summary>
        void AcceptCancelGame(ClassicServer classicServer, bool tryTriggerNewGame = true);

        void DeclineCancelGame(IServer server, DeclineCancelAdjournOrNewGamePayload payload);

        void AskAdjournGame(ClassicServer classicServer, string messageSenderId, AskCancelAdjournOrNewGamePayload askAdjournGamePayload);

        void AcceptAdjournGame(ClassicServer classicServer);

        void DeclineAdjournGame(IServer server, DeclineCancelAdjournOrNewGamePayload payload);

        void PauseGame(IServer classicServer);
        void ResumeGame(IServer classicServer);

        void TryModifyTime(ClassicServer server, string playerId, int seconds);

        void PlayerLettersDrawn(ClassicServer server, string playerId, int roundNum, HandLetters handLetters);
    }
}
