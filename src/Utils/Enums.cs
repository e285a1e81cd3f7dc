/*
 * Shared enums for accounts, the app type, players, contests, countries, devices, dialogs and
 * match actions, along with the IGameContainer interface. Each enum numbers its members implicitly
 * from zero, so an unset field holds the first member, and reordering changes the number of every
 * later member. The Game using directive brings in GameSettings for IGameContainer.
 */
using Game;

namespace Utils
{
    public enum AccountTaskType
    {
        CREATE_ACCOUNT,
        LOG_IN_AS_NOT_LICENCIE,
        LOG_IN_AS_LICENCIE,
        LOG_OUT,
        SEND_VERIFICATION_EMAIL,
        SEND_RESET_PASSWORD_EMAIL,
        NEW_FREE_GAME_STARTED,
        GET_FREE_GAMES_PLAYED_NUMBER
    }

    public enum AppType
    {
        CLASSIJEU,
        TALRELIA
    }

    public enum AskingOnlineGameFutureState
    {
        NONE,
        CANCEL,
        ADJOURN
    }

    /// <summary>
    /// EMPTY comes first, so an unset Civility is EMPTY.
    /// </summary>
    public enum Civility
    {
        EMPTY,
        M,
        MME,
        OTHER,
    }

    public enum ClassicEntityType
    {
        SERVER,
        CLIENT,
        DEBUG,
        LOCAL_SERVER,
        LOCAL_CLIENT
    }

    public enum ClueType
    {
        POINTS,
        POSITION,
        DIRECTION,
        LENGTH
    }

    public enum ContestState
    {
        CAN_BE_CONTESTED,
        CANT_BE_CONTESTED,
        CONTESTED,
        NOT_CONTESTED
    }

    /// <summary>
    /// EMPTY is zero and OTHER is last. The accented letters in member names are valid in C#
    /// identifiers.
    /// </summary>
    public enum Country
    {
        EMPTY,
        Algérie,
        Belgique,
        Bénin,
        Burkina_Faso,
        Cameroun,
        Canada,
        Centrafrique,
        Côte_d_Ivoire,
        Espagne,
        France,
        Gabon,
        Grèce,
        Guinée,
        Haïti,
        Hongrie,
        Île_Maurice,
        Italie,
        Liban,
        Luxembourg,
        Madagascar,
        Mali,
        Maroc,
        Mauritanie,
        Niger,
        Nouvelle_Zélande,
        Pays_Bas,
        Portugal,
        République_démocratique_du_Congo,
        République_du_Congo,
        Roumanie,
        Royaume_Uni,
        Sénégal,
        Singapour,
        Suisse,
        Tchad,
        Togo,
        Tunisie,
        OTHER
    }

    public enum DeviceType
    {
        Android,
        Ios,
        Windows,
        MacOs
    }

    public enum ExplanationDialogType
    {
        SET_TRAINING_HAND_DIALOG,
        CANCEL_CURRENT_ROUND_DIALOG,
        CHOOSE_TOP_WORD_DIALOG,
        INSERT_TEMPORARY_WORD_DIALOG,
        CHOOSE_OTHER_TOP_WORD_DIALOG,
        CHOOSE_OTHER_WORD_NOT_TOP_DIALOG,
        MANUAL_TIRAGES_DIALOG,
        INSERT_CONTIGUOUS_LETTERS_DIALOG,
        INSERT_TIRAGE_IN_CHECK_WORD_DIALOG
    }

    /// <summary>
    /// DEFAULT has value zero, so a new result state stays DEFAULT until it is set.
    /// </summary>
    public enum GameResultPlayerState
    {
        DEFAULT,
        WIN,
        FORFEIT,
        DRAW
    }

    public enum GlobalMatchAction
    {
        CREATE,
        CONTINUE,
        OPEN
    }

    /// <summary>
    /// IsJokerGame is nullable, so an implementer can return null as a third state besides true and
    /// false.
    /// </summary>
    public interface IGameContainer
    {
        bool? IsJokerGame { get; }
        GameSettings GameSettings { get; }
        int OdsNum { get; }
    }

    public enum IdentificationType
    {
        ClassicGameServer,
        ClassicLicencie
    }

    /// <summary>
    /// FIRST_PLAYER, not DEFAULT, has value zero, so default(JoiningRoomPlayerState) gives
    /// FIRST_PLAYER.
    /// </summary>
    public enum JoiningRoomPlayerState
    {
        FIRST_PLAYER,
        SPECTATOR,
        DEFAULT,
        PLAYER_IS_ALREADY_IN_GAME
    }
}
