/*
 * Enumerates every message kind exchanged between client and server. Comments group the members
 * into client requests, server replies and server broadcasts, but nothing in the enum ties a
 * member to a direction.
 */
namespace ClientServer
{
    /// <summary>
    /// No member has an explicit value, so each one's integer is its position:
    /// TRY_CONNECT_AS_LICENCIE is 0 and TRY_CONNECT_AS_NOT_LICENCIE is 1. Inserting, removing or
    /// reordering a member changes the number of every member after it. Any peers that exchange
    /// these numbers must therefore use the same list.
    /// </summary>
    public enum MessageType
    {
        // CLIENT → SERVER

        TRY_CONNECT_AS_LICENCIE,
        TRY_CONNECT_AS_NOT_LICENCIE,

        CHOOSE_COLOR,

        /// <summary>
        /// Readiness requests for game start and for each following round.
        /// </summary>
        PLAYER_READY_TO_START_GAME,
        PLAYER_NOT_READY_TO_START_GAME,
        READY_FOR_NEXT_ROUND,

        SUBSCRIBE_TO_ROOMS_LIST_UPDATE,
        UNSUBSCRIBE_FROM_ROOMS_LIST_UPDATE,
        SUBSCRIBE_TO_ROOM_PLAYER_INFOS_LIST_UPDATE,
        UNSUBSCRIBE_FROM_ROOM_PLAYER_INFOS_LIST_UPDATE,

        ACCEPT_INVITATION,
        DECLINE_INVITATION,

        TRY_JOIN_ROOM,

        LEAVE_GAME_ROOM,

        PLAYER_ENDED_GAME,

        JOIN_TEAM,

        START_SPECTATE,
        STOP_SPECTATE,

        CREATE_ROOM,
        JOIN_BACKUP_GAME,

        TCHAT_MESSAGE,

        REQUEST_START_NEW_GAME,
        PLAYER_REQUEST_GAME,
        GENERATE_NEW_GAME,

        /// <summary>
        /// In-game actions sent during a match: top results, penalties, word validation, skips,
        /// letter switches, contests, extra minute, timeouts and abandon. They also include
        /// accepting a new, cancelled or adjourned game.
        /// </summary>
        TOP_FOUND,
        TOP_NOT_FOUND,
        TRIGGER_PENALTY,
        VALIDATE_WORD,
        SKIP_ROUND,
        SWITCH_LETTERS,
        CONTEST_RESULT,
        ADD_ADDITIONAL_MINUTE,
        TIME_EXPIRED,
        TRY_ABANDON,
        ACCEPT_NEW_GAME,
        ACCEPT_CANCEL_GAME,
        ACCEPT_ADJOURN_GAME,

        RETRIEVE_RANKING,

        CANCEL_PREVIOUS_ROUND,
        MODIFY_PLAYER_TIME,

        DRAWN_LETTERS,

        /// <summary>
        /// DG match requests: choosing an opponent, creating a match, accepting or declining an
        /// invitation, joining a backup and forcing an opponent's abandon.
        /// </summary>
        TRY_CHOOSE_DG_OPPONENT,
        CREATE_DG_MATCH,

        TRY_FIND_MATCHMAKING_GAME,

        ACCEPT_DG_INVITATION,
        DECLINE_DG_INVITATION,

        JOIN_BACKUP_DG_GAME,

        /// <summary>
        /// Carries a notification token from the client.
        /// </summary>
        NOTIFICATION_TOKEN,

        MAKE_OPPONENT_ABANDON_DG,

        // SERVER → CLIENT

        PLAYERS_LIST_REQUEST,

        /// <summary>
        /// Connection outcomes, from refusal reasons through to PLAYER_CONNECTION_OK.
        /// </summary>
        NOT_WHITELISTED_PLAYER,
        ALREADY_CONNECTED_PLAYER, // A player (licencié or not) is already connected (user ID already exists)
        PLAYER_CONNECTION_KO, // Player could not connect: get NewNotLicencieAcknowledgePayload to show the cause in the login form
        WRONG_ONLINE_MODE_VERSION,
        PLAYER_CONNECTION_OK,

        // SERVER BROADCAST → CLIENT
        NEW_CLIENT_CONNECTED,
        CLIENT_DISCONNECTED,

        ROOM_CREATION_FAILED,
        JOIN_ROOM_SUCCESS, // Get JoinRoomSuccessPayload
        SOME_PLAYER_JOINED_ROOM, // Get the player Id and name
        SOME_PLAYER_LEFT_ROOM, // Get the player Id and name

        NEW_GAME_STARTING,

        PLAYERS_STATE,
        START_GAME,
        GO_TO_NEXT_ROUND,
        GAME_ENDED,

        INVITATION_SENT,
        INVITATION_FAILED, // Invited player doesn't exist (not connected). InvitationSent is given when the invited player exists on the server
        INVITATION_CANT_BE_ACCEPTED,
        INVITATION_DECLINED,

        ROOMS_LIST,
        ROOM_PLAYER_INFOS_LIST,

        ROOM_CANT_BE_JOINED, // If the player is not in the room (or if room was deleted). Unsubscribe from rooms list updates
        ROOM_LEFT,

        /// <summary>
        /// Refusals sent when a general, time or game settings update is rejected.
        /// </summary>
        ONLINE_SETTINGS_CANT_BE_UPDATED,
        TIME_SETTINGS_CANT_BE_UPDATED,
        GAME_SETTINGS_CANT_BE_UPDATED,

        TEAMS_UPDATED,
        TEAMS_CANT_BE_UPDATED,

        ACCEPT_SPECTATE,

        UPDATE_PERSISTENT_PLAYERS_INFOS,

        JOIN_BACKUP_GAME_SUCCESS,
        JOIN_BACKUP_GAME_FAILED,

        BACKUP_GAME_ERROR,
        BACKUP_DG_ERROR,

        DISCONNECT_FOR_INACTIVITY,

        SERVER_UPDATE,

        CANT_START_GAME,

        BROADCAST_TCHAT_MESSAGE,

        MAINTENANCE,

        GAME_DATA,

        TOP_FOUND_INFO,
        TOP_NOT_FOUND_INFO,
        SPEC_PENALTY_TRIGGERED,

        MATCH_ID_UPDATE,

        CLASSIC_ROUND_ENDED_INFO,
        CONTEST_TIME_ENDED_INFO,
        ADDITIONAL_MINUTE_INFO,
        ADJOURN_GAME,

        STARTING_PLAYER_CANT_BE_UPDATED,

        PLAYERS_RANKING,
        PLAYERS_RANKING_ERROR,

        ELO_UPDATE,
        ELO_EVOL_UPDATE,

        NEW_GAME_STARTS_SOON,

        CAN_BE_DG_OPPONENT,
        CHOOSE_DG_OPPONENT_ERROR,

        JOIN_DG_ROOM_SUCCESS,

        MATCHMAKING_GAME_FOUND,
        MATCHMAKING_GAME_TYPES_FOUND,
        NO_MATCHMAKING_GAME_TYPE_FOUND,
        MATCHMAKING_GAME_FINDING_ERROR,

        INVITATION_DG_DECLINED,
        INVITATION_DG_ACCEPTED,

        UPDATE_OUT_OF_ROOM_NEXT_ROUND_DG_INFO,
        UPDATE_MATCHMAKING_PAIRING_DG_INFO,
        ACCEPT_DG_ERROR,

        INVITE_TO_PLAY_DG,

        DG_CREATED_UPDATE,

        TCHAT_BACKUP,

        ASK_CANCEL_DG,
        DG_CANCELED,

        REMIND_TO_PLAY_DG,

        CAN_MAKE_OPP_ABANDON_DG,

        DECLINE_CANCEL_DG,
        GO_TO_NEXT_DG_ROUND,
        GAME_DG_ENDED,

        PLAYERS_LIST_REQUEST_RESPONSE,

        ROOM_ERROR,

        KEEP_ALIVE,

        INVITE_TO_PLAY,

        /// <summary>
        /// Settings updates in three parts: general, time and game settings.
        /// </summary>
        SETTINGS,
        TIME_SETTINGS,
        GAME_SETTINGS,

        SPEC_CURRENT_WORD_UPDATE,
        SPEC_BEST_WORD_UPDATE,

        STARTING_PLAYER_ID,
        /// <summary>
        /// Request and refusal messages for a new game, a cancellation and an adjournment. The
        /// matching acceptances are ACCEPT_NEW_GAME, ACCEPT_CANCEL_GAME and ACCEPT_ADJOURN_GAME
        /// above.
        /// </summary>
        ASK_START_NEW_GAME,
        DECLINE_NEW_GAME,
        ASK_CANCEL_GAME,
        DECLINE_CANCEL_GAME,
        ASK_ADJOURN_GAME,
        DECLINE_ADJOURN_GAME,
        PAUSE_GAME,
        RESUME_GAME,

        DG_SETTINGS,

        DG_LIST_UPDATE,

        /// <summary>
        /// DG chat content and read-state synchronisation.
        /// </summary>
        DG_TCHAT_UPDATE,
        DG_TCHAT_READ_SYNC,
        DG_TCHAT_READ_STATE
    }
}
