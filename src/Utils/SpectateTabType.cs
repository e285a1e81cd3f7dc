/*
 * Enum of three spectate tab kinds; PLAYERS is the default, value zero.
 */
namespace Utils {
    public enum SpectateTabType { PLAYERS, HISTORY, WORDS }
}
