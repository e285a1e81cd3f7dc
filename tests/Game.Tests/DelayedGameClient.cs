using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClientServer;
using Game;
using Newtonsoft.Json.Linq;
using Utils;

namespace Game.Tests
{
    /// <summary>
    /// A TestClient that also notes what the menu's delayed-game and matchmaking dialogs
    /// would show.
    /// </summary>
    public class DgClient : TestClient
    {
        public DgClient(string playerId) : base(playerId)
        {
        }

        public static DgClient Connect(OnlineSession session, string playerId) => session.Connect(new DgClient(playerId));

        /// <summary>The player leaves the server and comes back once another player has seen them leave.</summary>
        public static DgClient Reconnect(OnlineSession session, ClassicClient client, ClassicClient other)
        {
            client.DisconnectFromServer();
            OnlineSession.Wait(() => !other.ConnectedPlayers.ContainsKey(client.PlayerId), "the disconnection of " + client.PlayerId);
            return Connect(session, client.PlayerId);
        }

        /// <summary>
        /// The session's web API restarted on its own record as it stands the given time later: each
        /// match's last activity moved back by that time, until disposed.
        /// </summary>
        public static IDisposable WebApiLater(OnlineSession session, TimeSpan time)
        {
            session.Api.Dispose();
            var file = Path.Combine(session.Api.Folder, "state.json");
            var state = JObject.Parse(File.ReadAllText(file));
            foreach (var match in ((JObject)state["matchs"]).PropertyValues()) match["_activite"] = (DateTime)match["_activite"] - time;
            File.WriteAllText(file, state.ToString());
            return new WebApiStandIn(session.Api.Folder);
        }

        /// <summary>The match's state as the web API recorded it, null while it has no record of the match.</summary>
        public static int? RecordedState(OnlineSession session, int matchId) => (int?)session.RecordedMatch(matchId)?["etat"];

        /// <summary>The player's read of the match's chat as the server's TchatReadsStore keeps it, null when none is kept.</summary>
        public static string ServerRead(string playerId, int matchId)
        {
            var file = Path.Combine(Tools.FileTool.BaseAppDataSystemFolder, "server", "tchat_reads.db");
            using var connection = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={file};Mode=ReadOnly;Pooling=False");
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT timestamp FROM tchat_reads WHERE player_id = $player AND match_id = $match";
            command.Parameters.AddWithValue("$player", playerId);
            command.Parameters.AddWithValue("$match", matchId);
            return command.ExecuteScalar() as string;
        }

        public List<SimpleEloPlayer> FoundPlayers { get; private set; }
        public List<MatchmakingGameSettings> MatchmakingGames { get; private set; }
        public ClassicOnlinePlayer ChosenOpponent { get; private set; }

        /// <summary>The delayed game of the given state in which the client's player faces the other.</summary>
        public static ClassicDgSimpleInfo Dg(ClassicClient client, string opponentId, MatchState state) =>
            client.DelayedGamesInfo.Values.FirstOrDefault(dg => dg.Players.Contains(opponentId) && dg.State == state);

        /// <summary>The state of the delayed game in this player's list, null while it is not there.</summary>
        public MatchState? StateOf(int matchId) => DelayedGamesInfo.TryGetValue(matchId, out var dg) ? dg.State : null;

        /// <summary>The live match in progress the server offered to rejoin at the connection.</summary>
        public string LiveMatchRoomId { get; private set; }

        protected override void ConnectionToServerOkMessageReceivedUiUpdate(string liveMatchInProgressRoomId, bool isRennetoServerInMaintenance, string infoMessage) =>
            LiveMatchRoomId = liveMatchInProgressRoomId;

        protected override void PlayersListResponseMessageReceivedUiUpdate(IEnumerable<SimpleEloPlayer> players) => FoundPlayers = players.ToList();
        protected override void CanBeDgOpponentMessageReceivedUiUpdate(ClassicOnlinePlayer player) => ChosenOpponent = player;
        protected override void ChooseDgOpponentErrorMessageReceivedUiUpdate(string errorMessage) => Tell("opponent refused: " + errorMessage);
        protected override void InvitationDgReceivedMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo, OnlinePlayer inviterPlayer) => Tell("dg invitation from " + inviterPlayer.Id);
        protected override void InvitationDgAcceptedMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo, bool isInMatch, bool didIAccept) => Tell("dg accepted");
        protected override void InvitationDgDeclinedMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo, bool isInMatch, bool toInviter) => Tell("dg declined");
        protected override void MatchmakingGameTypesFoundMessageReceivedUiUpdate(IEnumerable<MatchmakingGameSettings> gamesSettings) => MatchmakingGames = gamesSettings.ToList();
        protected override void NoMatchmakingGameTypeFoundMessageReceivedUiUpdate(MatchmakingGameType gameType) => Tell("no matchmaking game");
        protected override void MatchmakingGameFoundMessageReceivedUiUpdate(int matchId) => Tell("matchmaking game found");
        protected override void RemindToPlayDgMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo) => Tell("reminded of " + dgInfo.MatchId);
        protected override void CanMakeOpponentAbandonDgMessageReceivedUiUpdate(ClassicDgSimpleInfo dgInfo) => Tell("can force forfeit in " + dgInfo.MatchId);
        protected override void DgCanceledMessageReceivedUiUpdate(int matchId) => Tell("dg canceled " + matchId);
    }
}
