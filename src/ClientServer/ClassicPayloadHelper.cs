/*
 * Turns a raw JSON payload into the concrete Payload subtype that matches its message type. Most
 * cases call the type's string constructor, which parses the JSON itself. The three DG tchat
 * payloads instead go through JsonConvert.DeserializeObject, which fills their properties through
 * a parameterless constructor and their JsonProperty names. Message types that carry the same
 * fields share one payload class, and any type not listed falls back to the base helper. A new
 * message type therefore needs a case here, or in the base helper, to be decoded with the right
 * class.
 */
using Game;
using Newtonsoft.Json;

namespace ClientServer
{
    public class ClassicPayloadHelper : PayloadHelper
    {
        public override Payload GetPayload(MessageType messageType, string payloadJson)
        {
            // C# rejects duplicate case labels, so each message type maps to exactly one payload
            // class here, though one class may serve several types.
            switch (messageType)
            {
                // Room and DG match creation requests use classic-specific payloads, as do the
                // join successes for regular and DG rooms just below.
                case MessageType.CREATE_ROOM:
                    return new CreateClassicRoomPayload(payloadJson);
                case MessageType.CREATE_DG_MATCH:
                    return new CreateClassicDgMatchPayload(payloadJson);
                case MessageType.JOIN_ROOM_SUCCESS:
                    return new JoinClassicRoomPayload(payloadJson);
                case MessageType.JOIN_DG_ROOM_SUCCESS:
                    return new JoinClassicDgRoomPayload(payloadJson);
                case MessageType.INVITATION_DG_DECLINED:
                    return new InvitationDgDeclinedPayload(payloadJson);
                case MessageType.INVITE_TO_PLAY_DG:
                    return new ClassicPlayerAndDgInfoPayload(payloadJson);
                // A matchmaking match found and a DG creation update both carry only DG info.
                case MessageType.MATCHMAKING_GAME_FOUND:
                case MessageType.DG_CREATED_UPDATE:
                    return new DgInfoPayload(payloadJson);
                case MessageType.PLAYER_READY_TO_START_GAME:
                    return new ReadyToStartGamePayload(payloadJson);
                case MessageType.READY_FOR_NEXT_ROUND:
                    return new ClassicReadyForNextRoundPayload(payloadJson);
                case MessageType.MODIFY_PLAYER_TIME:
                    return new ModifyPlayerTimePayload(payloadJson);
                case MessageType.TCHAT_BACKUP:
                    return new TchatBackupPayload(payloadJson);
                // Accepting or declining an invitation, and asking for or declining a cancel, all
                // identify just a match and a player.
                case MessageType.ACCEPT_DG_INVITATION:
                case MessageType.DECLINE_DG_INVITATION:
                case MessageType.ASK_CANCEL_DG:
                case MessageType.DECLINE_CANCEL_DG:
                    return new MatchIdAndPlayerIdPayload(payloadJson);
                // The out-of-room next-round update is read with the turn index, scores, state and
                // forfeit fields of ClassicDgUpdatePayload.
                case MessageType.UPDATE_OUT_OF_ROOM_NEXT_ROUND_DG_INFO:
                    return new ClassicDgUpdatePayload(payloadJson);
                case MessageType.UPDATE_MATCHMAKING_PAIRING_DG_INFO:
                    return new ClassicMatchmakingDgUpdatePayload(payloadJson);
                case MessageType.SETTINGS:
                    return new ClassicSettingsPayload(payloadJson);
                case MessageType.DG_SETTINGS:
                    return new ClassicDgSettingsPayload(payloadJson);
                // These three have no string constructor. JsonConvert fills them directly,
                // matching JSON keys to their JsonProperty names.
                case MessageType.DG_TCHAT_READ_SYNC:
                    return JsonConvert.DeserializeObject<DgTchatReadSyncPayload>(payloadJson);
                case MessageType.DG_TCHAT_READ_STATE:
                    return JsonConvert.DeserializeObject<DgTchatReadStatePayload>(payloadJson);
                case MessageType.DG_TCHAT_UPDATE:
                    return JsonConvert.DeserializeObject<DgTchatUpdatePayload>(payloadJson);
                case MessageType.DG_LIST_UPDATE:
                    return new DgListUpdatePayload(payloadJson);
                case MessageType.TIME_SETTINGS:
                    return new ClassicTimeSettingsPayload(payloadJson);
                case MessageType.STARTING_PLAYER_ID:
                    return new ClassicChooseStartingPlayerPayload(payloadJson);
                case MessageType.START_GAME:
                    return new ClassicStartGamePayload(payloadJson);
                case MessageType.GAME_SETTINGS:
                    return new GameSettingsPayload(payloadJson);
                case MessageType.VALIDATE_WORD:
                    return new ValidateClassicWordPayload(payloadJson);
                // Skipping a round, switching letters and the round-end info each have their own
                // classic payload class.
                case MessageType.SKIP_ROUND:
                    return new ClassicRoundSkippedPayload(payloadJson);
                case MessageType.SWITCH_LETTERS:
                    return new ClassicSwitchLettersPayload(payloadJson);
                case MessageType.CLASSIC_ROUND_ENDED_INFO:
                    return new ClassicRoundEndedPayload(payloadJson);
                // Notifications that need only the match id share MatchIdPayload; JOIN_BACKUP_GAME
                // and JOIN_BACKUP_DG_GAME further down also use it.
                case MessageType.MATCH_ID_UPDATE:
                case MessageType.INVITATION_DG_ACCEPTED:
                case MessageType.DG_CANCELED:
                case MessageType.REMIND_TO_PLAY_DG:
                case MessageType.CAN_MAKE_OPP_ABANDON_DG:
                    return new MatchIdPayload(payloadJson);
                // A contest result and the contest-time-ended info share
                // ClassicContestResultPayload.
                case MessageType.CONTEST_RESULT:
                    return new ClassicContestResultPayload(payloadJson);
                // These three carry only a round number.
                case MessageType.ADD_ADDITIONAL_MINUTE:
                case MessageType.TIME_EXPIRED:
                case MessageType.CANCEL_PREVIOUS_ROUND:
                    return new RoundNumPayload(payloadJson);
                case MessageType.TRY_ABANDON:
                    return new TryAbandonGamePayload(payloadJson);
                case MessageType.ROOM_PLAYER_INFOS_LIST:
                    return new RoomPlayerInfosPayload(payloadJson);
                // Room-level acceptances, pauses and resumes need only the game room id.
                case MessageType.ACCEPT_NEW_GAME:
                case MessageType.ACCEPT_CANCEL_GAME:
                case MessageType.ACCEPT_ADJOURN_GAME:
                case MessageType.STARTING_PLAYER_CANT_BE_UPDATED:
                case MessageType.PAUSE_GAME:
                case MessageType.RESUME_GAME:
                    return new GameRoomIdPayload(payloadJson);
                case MessageType.RETRIEVE_RANKING:
                    return new RetrieveRankingPayload(payloadJson);
                case MessageType.DRAWN_LETTERS:
                    return new ClassicDrawnLettersPayload(payloadJson);
                case MessageType.NOTIFICATION_TOKEN:
                    return new NotificationTokenPayload(payloadJson);
                // Choosing a DG opponent needs only the opponent's player id, while a matchmaking
                // search request has its own payload.
                case MessageType.TRY_CHOOSE_DG_OPPONENT:
                    return new PlayerIdPayload(payloadJson);
                case MessageType.TRY_FIND_MATCHMAKING_GAME:
                    return new FindMatchmakingGamePayload(payloadJson);
                case MessageType.MATCHMAKING_GAME_TYPES_FOUND:
                    return new MatchmakingGameSettingsListPayload(payloadJson);
                case MessageType.NO_MATCHMAKING_GAME_TYPE_FOUND:
                    return new MatchmakingGameTypePayload(payloadJson);
                // Declines and asks for new, cancelled or adjourned games each use one shared
                // payload class per direction.
                case MessageType.DECLINE_NEW_GAME:
                case MessageType.DECLINE_CANCEL_GAME:
                case MessageType.DECLINE_ADJOURN_GAME:
                    return new DeclineCancelAdjournOrNewGamePayload(payloadJson);
                case MessageType.ASK_START_NEW_GAME:
                case MessageType.ASK_CANCEL_GAME:
                case MessageType.ASK_ADJOURN_GAME:
                    return new AskCancelAdjournOrNewGamePayload(payloadJson);
                // Moving to the next round and ending the game share a payload, with a separate
                // pair for DG rounds.
                case MessageType.GO_TO_NEXT_ROUND:
                case MessageType.GAME_ENDED:
                    return new GoToNextClassicRoundPayload(payloadJson);
                case MessageType.GO_TO_NEXT_DG_ROUND:
                case MessageType.GAME_DG_ENDED:
                    return new GoToNextDgClassicRoundPayload(payloadJson);
                case MessageType.CONTEST_TIME_ENDED_INFO:
                    return new ClassicContestResultPayload(payloadJson);
                case MessageType.ADDITIONAL_MINUTE_INFO:
                    return new AdditionalMinuteInfoPayload(payloadJson);
                case MessageType.ACCEPT_SPECTATE:
                    return new ClassicSpecPlayersInfoPayload(payloadJson);
                case MessageType.JOIN_BACKUP_GAME:
                case MessageType.JOIN_BACKUP_DG_GAME:
                    return new MatchIdPayload(payloadJson);
                case MessageType.PLAYERS_RANKING:
                    return new PlayersRankingPayload(payloadJson);
                // Error replies from several flows share ErrorMessagePayload, as does ROOM_ERROR
                // further down.
                case MessageType.BACKUP_DG_ERROR:
                case MessageType.PLAYERS_RANKING_ERROR:
                case MessageType.CHOOSE_DG_OPPONENT_ERROR:
                case MessageType.MATCHMAKING_GAME_FINDING_ERROR:
                case MessageType.ACCEPT_DG_ERROR:
                    return new ErrorMessagePayload(payloadJson);
                case MessageType.ELO_UPDATE:
                case MessageType.ELO_EVOL_UPDATE:
                    return new EloUpdatePayload(payloadJson);
                // Invitations and connection notices carry a ClassicOnlinePlayer, so the generic
                // payload is closed over that type; invitation failures and persistent player
                // infos below do the same.
                case MessageType.ACCEPT_INVITATION:
                case MessageType.NEW_CLIENT_CONNECTED:
                case MessageType.INVITATION_DECLINED:
                case MessageType.CAN_BE_DG_OPPONENT:
                case MessageType.INVITE_TO_PLAY:
                    return new OnlinePlayerPayload<ClassicOnlinePlayer>(payloadJson);
                case MessageType.PLAYER_CONNECTION_OK:
                    return new ClassicPlayerConnectionOkPayload(payloadJson);
                case MessageType.INVITATION_FAILED:
                case MessageType.INVITATION_CANT_BE_ACCEPTED:
                    return new PlayerErrorMessagePayload<ClassicOnlinePlayer>(payloadJson);
                case MessageType.UPDATE_PERSISTENT_PLAYERS_INFOS:
                    return new PersistentGamePlayersInfosPayload<ClassicOnlinePlayer>(payloadJson);
                case MessageType.MAKE_OPPONENT_ABANDON_DG:
                    return new MatchIdPlayerIdAndIndexPayload(payloadJson);
                case MessageType.PLAYERS_LIST_REQUEST:
                    return new PlayersListRequestPayload(payloadJson);
                case MessageType.PLAYERS_LIST_REQUEST_RESPONSE:
                    return new PlayersListRequestResponsePayload(payloadJson);
                case MessageType.ROOM_ERROR:
                    return new ErrorMessagePayload(payloadJson);
                // Any message type not matched here is handed to the base helper's mapping.
                default:
                    return base.GetPayload(messageType, payloadJson);
            }
        }
    }
}
