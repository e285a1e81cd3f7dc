/*
 * Callback contract for a page that picks a tournament player and then receives that player's
 * password.
 */
using Game;
using UiUtils;
using Utils;

namespace Pages
{
    public interface IChoosePlayerHandler
    {
        /// <summary>
        /// trySkipPasswordStep defaults to false, so callers that omit it pass false.
        /// </summary>
        void PlayerChosen(TournamentPlayer player, IdentificationType identificationType, bool trySkipPasswordStep = false);
        void PasswordRetrieved(TournamentPlayer player, string password, IdentificationType identificationType, bool rememberMe);
    }
}
