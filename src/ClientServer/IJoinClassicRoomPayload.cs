/*
 * Describes the state a client needs to join a classic room, including a game already under way.
 * This covers settings, turn order, remaining times, hands, round results, spectators and
 * adjournment flags.
 */
using System.Collections.Generic;


namespace ClientServer
{
    public interface IJoinClassicRoomPayload : IJoinRoomPayload, IRoomPlayersPayload
    {
        /// <summary>
        /// MatchId, RoundSpentTimeMs and WaitReconnectionSpentTimeMs are nullable, so a payload can
        /// carry no value for them.
        /// </summary>
        int? MatchId { get; }

        Game.ClassicBaseSettings GetClassicSettings<Cs>() where Cs : Game.ClassicBaseSettings;
        string StartingPlayerId { get; }

        List<string> PlayersPlayOrder { get; }

        Dictionary<string, int> PlayersLeftTimeMs { get; }

        int? RoundSpentTimeMs { get; }

        int? WaitReconnectionSpentTimeMs { get; }

        bool IsGameEnded { get; }

        string PlayerTurn { get; }

        IEnumerable<string> WaitForPlayersNextRoundReadyIds { get; }

        Dictionary<string, Board.HandLetters> GetPlayersHandLetters(int gameSettingsPulledLettersNumber);

        IEnumerable<PersistentPlayerInfo<ClassicOnlinePlayer>> GetPersistentGamePlayersInfos();
        List<ClassicRoundResult> GetRoundResults();

        bool IsDelayedGame { get; }

        Game.ClassicTimeSettings ClassicTimeSettings { get; }

        IEnumerable<KeyValuePair<string, ClassicSpecPlayerInfo>> GetSpecPlayersInfo();

        bool GetAdditionalMinuteCurrentlyTriggered();

        bool GetIsGameAdjourned();

        bool GetMovedToCloneRoom();
    }
}
