/*
 * Game types a player can request from matchmaking, including indifferent.
 */
namespace ClientServer
{
    public enum MatchmakingGameType
    {
        NORMAL,
        ORIGINAL,
        INDIFFERENT,
    }
}
