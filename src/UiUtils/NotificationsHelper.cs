/*
 * Supplies the French titles and bodies of the game's notifications as title/text pairs of static
 * methods per event: invitation, turn to play, cancellation request, automatic reminder, forfeit
 * warning and game end. Texts are built from the opponent's name and, where relevant, the game
 * settings, whose turn it is, or the result.
 */
using ClientServer;
using Game;
using Tools;

namespace UiUtils
{
    public static class NotificationsHelper
    {
        public static string GetInvitationNotificationTitle()
        {
            return "Invitation reçue";
        }

        public static string GetInvitationNotificationText(string opponentName, GlobalGameSettings settings)
        {
            // The game-mode description is appended only when the game is not a normal game or is
            // a joker game; a normal game without jokers ends after the invitation sentence.
            return $"{opponentName} vous invite à jouer en différé" +
                   (!settings.GameSettings.IsNormalGame || settings.IsJokerGame
                       ? $" une partie {Game.GameSettings.GetGameModeCompleteDisplayText(settings.GameSettings, settings.IsJokerGame)}"
                       : "");
        }

        public static string GetYourTurnNotificationTitle()
        {
            return "À votre tour de jouer !";
        }
        
        public static string GetYourTurnNotificationText(string opponentName)
        {
            return $"{opponentName} a joué son tour";
        }

        public static string GetOpponentAskedCancelNotificationTitle()
        {
            return "Annulation de partie";
        }

        public static string GetOpponentAskedCancelNotificationText(string opponentName)
        {
            return $"{opponentName} vous propose d'annuler la partie";
        }

        public static string GetRemindToPlayNotificationTitle()
        {
            return $"Relance automatique";
        }
        
        public static string GetRemindToPlayNotificationText(string opponentName)
        {
            return $"Vous êtes relancé(e) contre {opponentName} (48h d'inactivité)";
        }
        
        public static string GetCanMakeOpponentAbandonNotificationTitle(bool isMyTurn)
        {
            // isMyTurn sets the viewpoint: true warns the player that the opponent can force a
            // forfeit, and false tells the player they can force the opponent to forfeit.
            return isMyTurn ? "Jouez pour ne pas perdre par forfait" : "Gagner par forfait ?";
        }
        
        public static string GetCanMakeOpponentAbandonNotificationText(string opponentName, bool isMyTurn)
        {
            return isMyTurn ? $"{opponentName} peut vous forcer à abandonner (72h d'inactivité)" : $"Vous pouvez forcer {opponentName} à abandonner (72h d'inactivité)";
        }
        
        public static string GetGameEndedNotificationTitle()
        {
            return "Partie terminée !";
        }
        
        public static string GetGameEndedNotificationText(string opponentName, GameResultType? result, bool forfeit)
        {
            // A forfeit inserts "par forfait " with its trailing space before "contre"; a draw
            // ignores the forfeit flag.
            switch (result)
            {
                case GameResultType.WON:
                    return $"Vous avez gagné {(forfeit ? "par forfait " : "")}contre {opponentName}";
                case GameResultType.LOST:
                    return $"Vous avez perdu {(forfeit ? "par forfait " : "")}contre {opponentName}";
                case GameResultType.DRAW:
                    return $"Vous avez fait match nul contre {opponentName}";
            }

            // A null result, or any value other than the three handled ones, reaches this
            // assertion and returns null.
            AssertTool.ShouldNotBeCalled();
            return null;
        }
    }
}
