/*
 * Maps each context menu entry to its icon name, visibility and label for the current game state
 * by querying GameUiManager. Each method is a switch over the same eleven entries, so adding an
 * entry means adding a case to all three switches; otherwise that method throws
 * ArgumentOutOfRangeException for it. ContextMenuManager calls all three for every entry on each
 * refresh.
 */
using System;
using Managers.UiManager;

namespace Managers.Menus
{

    public static class ContextMenuItemHelper
    {
        /// <summary>
        /// Returns a bare icon name, which ContextMenuViewItem turns into a Resources path. The
        /// pause/resume and spectate entries swap icons with the current state: for example, a
        /// paused game shows the play icon because the action is to resume. Both abandon entries
        /// share the forfeit icon.
        /// </summary>
        public static string GetLeftIconImageSourceName(GameUiManager gameUiManager, ContextMenuItem contextMenuItem)
        {
            string imageSourceName = contextMenuItem switch
                                     {
                                             ContextMenuItem.PAUSE_RESUME_GAME     => gameUiManager.IsGameInPause ? "play_icon" : "pause_icon",
                                             ContextMenuItem.START_NEW_GAME        => "restart_game_icon",
                                             ContextMenuItem.SWITCH_TO_SPECTATOR   => gameUiManager.IsSpectatingForMenu ? "stop_spectate_icon" : "spectate_icon",
                                             ContextMenuItem.ADJOURN_GAME          => "adjourn_game_icon",
                                             ContextMenuItem.CANCEL_GAME           => "cancel_game_icon",
                                             ContextMenuItem.ABANDON_GAME          => "forfeit_icon",
                                             ContextMenuItem.MAKE_OPPONENT_ABANDON => "forfeit_icon",
                                             ContextMenuItem.CANCEL_PREVIOUS_ROUND => "undo_button_background",
                                             ContextMenuItem.DELAYED_GAMES         => "desktop_dgs_icon",
                                             ContextMenuItem.OPTIONS               => "settings_wheel_icon",
                                             ContextMenuItem.LEAVE_ROOM            => "quit_game_button_background",
                                             _                                     => throw new ArgumentOutOfRangeException(nameof(contextMenuItem), contextMenuItem, null),
                                     };
            return imageSourceName;
        }

        /// <summary>
        /// Decides whether an entry is shown; the caller applies the result by activating or
        /// deactivating the item's layout.
        /// </summary>
        public static bool IsVisible(GameUiManager gameUiManager, ContextMenuItem contextMenuItem)
        {
            // No entry is shown while the session can't be interacted with, whatever the per-entry
            // flags say.
            if (!gameUiManager.CanInteractWithGameSession)
            {
                return false;
            }

            // Each entry reads its own GameUiManager flag; OPTIONS is the one case that reads a
            // static member rather than an instance member.
            bool isVisible = contextMenuItem switch
                             {
                                     ContextMenuItem.PAUSE_RESUME_GAME     => gameUiManager.IsPauseAuthorized,
                                     ContextMenuItem.START_NEW_GAME        => gameUiManager.CanStartNewGameFromMenu,
                                     ContextMenuItem.SWITCH_TO_SPECTATOR   => gameUiManager.ShouldShowSwitchToSpectateButton,
                                     ContextMenuItem.ADJOURN_GAME          => gameUiManager.CanAdjournGame,
                                     ContextMenuItem.CANCEL_GAME           => gameUiManager.CanCancelGame,
                                     ContextMenuItem.ABANDON_GAME          => gameUiManager.CanAbandonGame,
                                     ContextMenuItem.MAKE_OPPONENT_ABANDON => gameUiManager.CanMakeOpponentAbandonGame,
                                     ContextMenuItem.CANCEL_PREVIOUS_ROUND => gameUiManager.CanCancelPreviousRound,
                                     ContextMenuItem.DELAYED_GAMES         => gameUiManager.ShouldAddDelayedGamesMenuItem,
                                     ContextMenuItem.OPTIONS               => GameUiManager.ShouldAddOptionsInMoreMenu,
                                     ContextMenuItem.LEAVE_ROOM            => gameUiManager.CanLeaveGame,
                                     _                                     => throw new ArgumentOutOfRangeException(nameof(contextMenuItem), contextMenuItem, null),
                             };

            return isVisible;
        }

        /// <summary>
        /// Returns the French label shown on the entry. Most labels are fixed, while the new-game
        /// and leave-room labels come from GameUiManager. The pause and spectate labels name the
        /// action a click performs: for example, while spectating, the label offers to switch back
        /// to playing.
        /// </summary>
        public static string GetText(GameUiManager gameUiManager, ContextMenuItem contextMenuItem)
        {
            string text = contextMenuItem switch
                          {
                                  ContextMenuItem.PAUSE_RESUME_GAME     => gameUiManager.IsGameInPause ? "Reprendre le jeu" : "Mettre le jeu en pause",
                                  ContextMenuItem.START_NEW_GAME        => gameUiManager.StartNewGameMenuText,
                                  ContextMenuItem.SWITCH_TO_SPECTATOR   => $"Passer en {(gameUiManager.IsSpectatingForMenu ? "jeu" : "observation")}",
                                  ContextMenuItem.ADJOURN_GAME          => "Ajourner la partie",
                                  ContextMenuItem.CANCEL_GAME           => "Annuler la partie",
                                  ContextMenuItem.ABANDON_GAME          => "Abandonner",
                                  ContextMenuItem.MAKE_OPPONENT_ABANDON => "Gagner par forfait",
                                  ContextMenuItem.CANCEL_PREVIOUS_ROUND => "Annuler le coup précédent",
                                  ContextMenuItem.DELAYED_GAMES         => "Parties en différé",
                                  ContextMenuItem.OPTIONS               => "Options",
                                  ContextMenuItem.LEAVE_ROOM            => gameUiManager.LeaveRoomMoreMenuText,
                                  _                                     => throw new ArgumentOutOfRangeException(nameof(contextMenuItem), contextMenuItem, null),
                          };
            return text;
        }

    }

}
