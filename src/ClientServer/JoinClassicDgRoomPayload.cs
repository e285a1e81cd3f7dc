/*
 * Describes a Dg classic room to join. The constructor forwards room, players, settings, hands,
 * round results, timing and turn data to JoinClassicBaseRoomPayload and adds only
 * CancellingPlayerIndex. The second string argument and the chrono options are passed as null. The
 * overrides fix this variant's answers: it is always a delayed game, has no time settings or
 * spectator info, and reports no additional minute, adjournment or move to a clone room.
 */
using System.Collections.Generic;

using Board;

using Game;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientServer
{

	[System.Serializable]
	public class JoinClassicDgRoomPayload : JoinClassicBaseRoomPayload<ClassicDgSettings>
	{
		public const string PLAYER_ASK_CANCEL_INDEX_KEY = "cancel_player_index";

		public JoinClassicDgRoomPayload(string gameRoomId, List<GameRoomPlayer> roomPlayers, GameSettings gameSettings, bool isJokerGame, int odsNum,
		ClassicDgSettings classicSettings, int? matchId, string startingPlayerId, int currentGameRoundNum,
		Dictionary<string, int> playersLeftTimeMs, List<PersistentPlayerInfo<ClassicOnlinePlayer>> persistentGamePlayersInfos, Dictionary<string, HandLetters> playersHandLetters,
		List<ClassicRoundResult> roundResults, int? roundSpentTimeMs, int? waitReconnectionSpentTimeMs, Utils.AskingOnlineGameFutureState askingGameFutureState,
		bool isGameEnded, List<string> playersPlayOrder, string playerTurn, IEnumerable<string> waitForPlayerNextRoundReadyIds, int cancellingPlayerIndex) :
		base(gameRoomId, (string)null, roomPlayers, gameSettings, isJokerGame, odsNum, (ChronoOptions)null, classicSettings, matchId, startingPlayerId, currentGameRoundNum, playersLeftTimeMs, persistentGamePlayersInfos,
		playersHandLetters, roundResults, roundSpentTimeMs, waitReconnectionSpentTimeMs,
		askingGameFutureState, isGameEnded, playersPlayOrder, playerTurn, waitForPlayerNextRoundReadyIds)
		{
			this.CancellingPlayerIndex = cancellingPlayerIndex;
		}

		[JsonConstructor]
		public JoinClassicDgRoomPayload(string payloadJson) : base(payloadJson)
		{
			JObject json = JObject.Parse(payloadJson);
			// The int cast needs cancel_player_index to be present and numeric when parsing.
			this.CancellingPlayerIndex = (int)json[PLAYER_ASK_CANCEL_INDEX_KEY];
		}

		[JsonProperty(PLAYER_ASK_CANCEL_INDEX_KEY)]
		public int CancellingPlayerIndex { get; set; }

		[JsonIgnore]
		public override bool IsDelayedGame => true;

		[JsonIgnore]
		public override ClassicTimeSettings ClassicTimeSettings => null;

		public override bool GetAdditionalMinuteCurrentlyTriggered()
		{
			return false;
		}

		public override bool GetIsGameAdjourned()
		{
			return false;
		}

		public override bool GetMovedToCloneRoom()
		{
			return false;
		}

		public override IEnumerable<KeyValuePair<string, ClassicSpecPlayerInfo>> GetSpecPlayersInfo()
		{
			// Callers get null here rather than an empty sequence.
			return null;
		}
	}
}
