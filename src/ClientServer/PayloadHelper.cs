/*
 * Turns a message's type and raw JSON payload into the matching typed payload object. Load
 * delegates to the virtual GetPayload, whose switch picks one payload class per message type.
 * Several message types share a class when they carry the same fields. Each chosen class parses
 * the JSON string in its own constructor.
 */
using Newtonsoft.Json;
using System;

namespace ClientServer
{
    [Serializable]
    public class PayloadHelper
    {
        public Payload Load(MessageType messageType, string payloadJson)
        {
            return GetPayload(messageType, payloadJson);
        }

        /// <summary>
        /// Virtual, so a derived helper can add or replace mappings.
        /// </summary>
        public virtual Payload GetPayload(MessageType messageType, string payloadJson)
        {
            switch (messageType)
            {
                // Online mode
                case MessageType.KEEP_ALIVE:
                    return new LatencyPayload(payloadJson);
                case MessageType.TRY_CONNECT_AS_LICENCIE:
                    return new ConnectAsLicenciePayload(payloadJson);
                case MessageType.TRY_CONNECT_AS_NOT_LICENCIE:
                    return new ConnectAsNotLicenciePayload(payloadJson);
                case MessageType.WRONG_ONLINE_MODE_VERSION:
                    return new WrongVersionPayload(payloadJson);

                // Joins and departures have separate payload classes.
                case MessageType.SOME_PLAYER_JOINED_ROOM:
                    return new RoomPlayerPayload(payloadJson);
                case MessageType.SOME_PLAYER_LEFT_ROOM:
                    return new PlayerLeftRoomPayload(payloadJson);
                // Both message types carry the same room-players shape.
                case MessageType.PLAYERS_STATE:
                case MessageType.TEAMS_UPDATED:
                    return new RoomPlayersPayload(payloadJson);
                case MessageType.CHOOSE_COLOR:
                    return new ColorPayload(payloadJson);
                // Both message types parse to a payload holding a round number.
                case MessageType.READY_FOR_NEXT_ROUND:
                case MessageType.TRIGGER_PENALTY:
                    return new RoundNumPayload(payloadJson);
                case MessageType.GAME_DATA:
                    return new GameDataPayload(payloadJson);
                // Every message type in this group parses to a payload holding a game room id, so
                // one payload class serves them all.
                case MessageType.PLAYER_READY_TO_START_GAME:
                case MessageType.PLAYER_NOT_READY_TO_START_GAME:
                case MessageType.LEAVE_GAME_ROOM:
                case MessageType.PLAYER_ENDED_GAME:
                case MessageType.START_SPECTATE:
                case MessageType.STOP_SPECTATE:
                case MessageType.NEW_GAME_STARTING:
                case MessageType.ROOM_LEFT:
                case MessageType.ONLINE_SETTINGS_CANT_BE_UPDATED:
                case MessageType.TIME_SETTINGS_CANT_BE_UPDATED:
                case MessageType.GAME_SETTINGS_CANT_BE_UPDATED:
                case MessageType.TEAMS_CANT_BE_UPDATED:
                    return new GameRoomIdPayload(payloadJson);
                case MessageType.TRY_JOIN_ROOM:
                    return new TryJoinRoomPayload(payloadJson);
                case MessageType.JOIN_TEAM:
                    return new TeamPayload(payloadJson);
                // These five message types all parse to PlayerIdPayload, split over two case
                // groups.
                case MessageType.DECLINE_INVITATION:
                case MessageType.CLIENT_DISCONNECTED:
                    return new PlayerIdPayload(payloadJson);
                case MessageType.ALREADY_CONNECTED_PLAYER:
                case MessageType.PLAYER_CONNECTION_KO:
                case MessageType.INVITATION_SENT:
                    return new PlayerIdPayload(payloadJson);
                case MessageType.NOT_WHITELISTED_PLAYER:
                    return new NotWhitelistedPlayerPayload(payloadJson);
                case MessageType.ROOMS_LIST:
                    return new RoomsListPayload(payloadJson);
                // Failure replies share one payload holding an error message.
                case MessageType.ROOM_CREATION_FAILED:
                case MessageType.ROOM_CANT_BE_JOINED:
                case MessageType.JOIN_BACKUP_GAME_FAILED:
                case MessageType.BACKUP_GAME_ERROR:
                case MessageType.CANT_START_GAME:
                    return new ErrorMessagePayload(payloadJson);
                case MessageType.MAINTENANCE:
                    return new MaintenanceStateChangePayload(payloadJson);

                // spectator
                case MessageType.SPEC_CURRENT_WORD_UPDATE:
                    return new CurrentWordUpdatePayload(payloadJson);

                // tchat
                case MessageType.TCHAT_MESSAGE:
                    return new TchatMessagePayload(payloadJson);
                case MessageType.BROADCAST_TCHAT_MESSAGE:
                    return new TchatTimestampMessagePayload(payloadJson);

                // Update
                case MessageType.SERVER_UPDATE:
                    return new ServerUpdatePayload(payloadJson);

                default:
                    // Message types without a case must come with no payload. A null JSON string
                    // returns null, while any other string throws, so an unmapped type that
                    // carries data is not silently dropped.
                    if (payloadJson != null)
                    {
                        throw new Exception("Payload should be instantiated");
                    }

                    return null;
            }
        }
    }
}
