/*
 * Maps each options-menu item to its French label, its preference key, its default on/off value,
 * its help text and whether its row is shown, and applies the live UI effect of toggling it. Every
 * method is a switch over the same fifteen items, and each throws ArgumentOutOfRangeException for
 * any other value, so an item added to the enum needs a case in every switch. OptionsMenuManager
 * reads the label, visibility and help text when it builds the rows. It calls EnableOption right
 * after OptionsTool.StoreOption has saved the new value.
 */
using Managers.UiManager;
using Tools;

namespace Managers.Menus
{
  public static class OptionsMenuItemHelper
  {
    /// <summary>
    /// Returns the French row label shown in the options menu. The text is only displayed, so
    /// changing it affects nothing else in this code.
    /// </summary>
    public static string GetDisplayName(OptionsMenuItem optionsMenuItem)
    {
      return optionsMenuItem switch
      {
        OptionsMenuItem.KeepScreenOn => "Laisser l'\u00e9cran allum\u00e9",
        OptionsMenuItem.EnableAlertsSound => "Alertes sonores",
        OptionsMenuItem.EnableAlertsVibration => "Alerte (vibreur)",
        OptionsMenuItem.DisplayAlphanumeric => "Rep\u00e8res alphanum\u00e9riques",
        OptionsMenuItem.SortLettersAlphabetically => "Tri alphab\u00e9tique des tirages",
        OptionsMenuItem.DisplayBonusCasesText => "Affichage des cases bonus",
        OptionsMenuItem.DisplayJokerQuestionMark => "Afficher '?' sur les jokers",
        OptionsMenuItem.SimplifiedEntry => "Saisie simplifi\u00e9e",
        OptionsMenuItem.DisplayScoreOnBoard => "Score sur le plateau",
        OptionsMenuItem.RightClickForVerticalEntry => "Clic droit pour mot vertical",
        OptionsMenuItem.LettersAboveBoard => "Tirage au-dessus du plateau",
        OptionsMenuItem.AlwaysDisplayReliquate => "Toujours afficher le reliquat",
        OptionsMenuItem.IncreaseHandLettersSize => "Agrandir les lettres du tirage",
        OptionsMenuItem.SmoothColors => "Couleurs alternatives",
        OptionsMenuItem.FullScreen => "Afficher en plein \u00e9cran",
        _ => throw new System.ArgumentOutOfRangeException(nameof(optionsMenuItem), optionsMenuItem, null)
      };
    }

    /// <summary>
    /// The returned string identifies the option in persisted preferences, so renaming a key leaves
    /// any value saved under the old string unread. Keys must stay distinct per item, or two
    /// options would share one stored value.
    /// </summary>
    public static string GetPreferencesKey(OptionsMenuItem optionsMenuItem)
    {
      return optionsMenuItem switch
      {
        OptionsMenuItem.KeepScreenOn => "keep_screen_on_key",
        OptionsMenuItem.EnableAlertsSound => "enable_alert_sound_key",
        OptionsMenuItem.EnableAlertsVibration => "enable_alert_vibrate_key",
        OptionsMenuItem.DisplayAlphanumeric => "should_display_alphanumeric_key",
        OptionsMenuItem.SortLettersAlphabetically => "enable_letters_alphabetic_sorting_key",
        OptionsMenuItem.DisplayBonusCasesText => "display_cases_bonuses_key",
        OptionsMenuItem.DisplayJokerQuestionMark => "display_joker_question_mark_key",
        OptionsMenuItem.SimplifiedEntry => "enable_simplified_entry_key",
        OptionsMenuItem.DisplayScoreOnBoard => "display_score_on_board_key",
        OptionsMenuItem.RightClickForVerticalEntry => "right_click_for_vertical_entry_key",
        OptionsMenuItem.LettersAboveBoard => "letters_above_board_key",
        OptionsMenuItem.AlwaysDisplayReliquate => "always_display_reliquate_key",
        OptionsMenuItem.IncreaseHandLettersSize => "increase_hand_letters_size_key",
        OptionsMenuItem.SmoothColors => "smooth_colors_key",
        OptionsMenuItem.FullScreen => "display_in_full_screen_key",
        _ => throw new System.ArgumentOutOfRangeException(nameof(optionsMenuItem), optionsMenuItem, null)
      };
    }

    /// <summary>
    /// Some defaults are computed from the platform each time this is called rather than fixed. For
    /// example, DisplayScoreOnBoard defaults to on only on desktop, while IncreaseHandLettersSize
    /// and FullScreen default to on only on mobile. DisplayAlphanumeric uses the same test as
    /// IsVisible, so on a tiny screen the option starts off and there is no row to change it.
    /// </summary>
    public static bool GetDefaultValue(OptionsMenuItem optionsMenuItem)
    {
      return optionsMenuItem switch
      {
        OptionsMenuItem.KeepScreenOn => true,
        OptionsMenuItem.EnableAlertsSound => true,
        OptionsMenuItem.EnableAlertsVibration => true,
        OptionsMenuItem.DisplayAlphanumeric => !DeviceTool.IsTinyScreen,
        OptionsMenuItem.SortLettersAlphabetically => false,
        OptionsMenuItem.DisplayBonusCasesText => !PlatformTool.IsMobile,
        OptionsMenuItem.DisplayJokerQuestionMark => false,
        OptionsMenuItem.SimplifiedEntry => true,
        OptionsMenuItem.DisplayScoreOnBoard => PlatformTool.IsDesktop,
        OptionsMenuItem.RightClickForVerticalEntry => true,
        OptionsMenuItem.LettersAboveBoard => false,
        OptionsMenuItem.AlwaysDisplayReliquate => true,
        OptionsMenuItem.IncreaseHandLettersSize => PlatformTool.IsMobile,
        OptionsMenuItem.SmoothColors => false,
        OptionsMenuItem.FullScreen => PlatformTool.IsMobile,
        _ => throw new System.ArgumentOutOfRangeException(nameof(optionsMenuItem), optionsMenuItem, null)
      };
    }

    /// <summary>
    /// Applies the visible effect of an option that has just changed. Only KeepScreenOn,
    /// DisplayAlphanumeric and LettersAboveBoard read enable directly; the other cases call refresh
    /// methods on gameUiManager or do nothing. An item without a case reaches the default branch
    /// and throws.
    /// </summary>
    public static void EnableOption(GameUiManager gameUiManager, OptionsMenuItem optionsMenuItem, bool enable)
    {
      switch (optionsMenuItem)
      {
      case OptionsMenuItem.KeepScreenOn:
        DeviceTool.LockScreenOn(enable);
        break;

      case OptionsMenuItem.DisplayAlphanumeric:
        gameUiManager.UpdateDisplayAlphanumericUi(enable);
        break;

      case OptionsMenuItem.DisplayBonusCasesText:
        gameUiManager.UpdateBoardUi();
        break;

      case OptionsMenuItem.DisplayJokerQuestionMark:
      {
        // Finds every loaded, active BaseTile in the scene, unsorted because order does not matter
        // here, and relays out each one so the joker marker changes on tiles already on screen.
        var tiles = UnityEngine.Object.FindObjectsByType<global::Game.Tile.BaseTile>(UnityEngine.FindObjectsSortMode.None);
        foreach (var tile in tiles)
        {
          tile.UpdateTileLayout();
        }
        break;
      }
      // These empty cases exist only so the items do not fall through to the default branch and
      // throw; the caller has already stored the new value.
      case OptionsMenuItem.SimplifiedEntry:
        // No extra action
        break;

      case OptionsMenuItem.EnableAlertsSound:
        // No extra action
        break;

      case OptionsMenuItem.EnableAlertsVibration:
        // No extra action
        break;

      case OptionsMenuItem.DisplayScoreOnBoard:
        gameUiManager.UpdateWordBoardScore();
        break;

      case OptionsMenuItem.RightClickForVerticalEntry:
        // No extra action
        break;

      case OptionsMenuItem.LettersAboveBoard:
        gameUiManager.SetLettersAboveBoard(enable);
        break;

      case OptionsMenuItem.AlwaysDisplayReliquate:
        gameUiManager.UpdateHandReliquate();
        // Changing the hand alters how much room the board has, so the board layout is also rerun
        // on the next frame.
        UpdateLateLayout(gameUiManager);
        break;

      case OptionsMenuItem.IncreaseHandLettersSize:
        gameUiManager.UpdateHandLettersLayout();
        UpdateLateLayout(gameUiManager);
        break;

      // Colors affect board cells, hand tiles and the board background, so all three are
      // refreshed.
      case OptionsMenuItem.SmoothColors:
        gameUiManager.UpdateBoardUi();
        gameUiManager.UpdateHandUi();
        gameUiManager.UpdateBoardBackgroundColor();
        break;

      case OptionsMenuItem.SortLettersAlphabetically:
        // Called for both values of enable, so turning the option off also triggers this call.
        gameUiManager.TryClickOnSortLettersButton();
        break;

      default:
        throw new System.ArgumentOutOfRangeException(nameof(optionsMenuItem), optionsMenuItem, null);
      }
    }

    /// <summary>
    /// AlwaysDisplayReliquate and IncreaseHandLettersSize both schedule this with the same key
    /// string and with gameUiManager as owner.
    /// </summary>
    private static void UpdateLateLayout(GameUiManager gameUiManager)
    {
      // After the reliquate display change, we need to update the board layout since the available space has changed.
      // But these changes are applied in the next frame so we need to wait for the next frame to get the new available space.
      NextFrameHelper.RunOnce(gameUiManager, "update_board_layout", gameUiManager.UpdateLayout);
    }

    /// <summary>
    /// Returns the French help text that the info button of each row shows in a modal. The text is
    /// display-only.
    /// </summary>
    public static string GetExplanation(OptionsMenuItem optionsMenuItem)
    {
      return optionsMenuItem switch
      {
        OptionsMenuItem.KeepScreenOn => "Par d\u00e9faut, l'\u00e9cran de votre appareil s'\u00e9teint au bout d'un certain temps si vous ne le touchez pas.\n\nCette option permet de laisser l'\u00e9cran allum\u00e9 constamment lorsque ClassiJeu est ouvert.",
        OptionsMenuItem.EnableAlertsSound => "Des alertes retentissent lorsque c'est votre tour de jouer ou de contester.\n\nPensez \u00e0 augmenter le volume de votre appareil si vous n'entendez pas les alertes sonores.",
        OptionsMenuItem.EnableAlertsVibration => "L'appareil vibre lorsque le temps est presque \u00e9coul\u00e9 (20 secondes restantes lorsque le temps d'un tour est d'une minute, 30 secondes restantes pour un temps sup\u00e9rieur).",
        OptionsMenuItem.DisplayAlphanumeric => "Choisissez d'afficher ou non les rep\u00e8res alphanum\u00e9riques autour du plateau.",
        OptionsMenuItem.SortLettersAlphabetically => "Choisissez de trier automatiquement les lettres dans l'ordre alphab\u00e9tique \u00e0 chaque tirage.",
        OptionsMenuItem.DisplayBonusCasesText => "Choisissez d'afficher ou non les bonus sur les cases de couleurs (LD, LT, MD, MT).",
        OptionsMenuItem.DisplayJokerQuestionMark => "Choisissez d'afficher ou non un point d'interrogation sur les tuiles joker.",
        OptionsMenuItem.SimplifiedEntry => "Si la saisie simplifi\u00e9e est activ\u00e9e, lorsque vous ins\u00e9rez un mot, vous n'avez pas besoin d'entrer les lettres qui sont d\u00e9j\u00e0 sur le plateau.\n\n\u00c0 l'inverse, sans saisie simplifi\u00e9e, il est n\u00e9cessaire de taper toutes les lettres du mot.",
        OptionsMenuItem.DisplayScoreOnBoard => "Choisissez d'afficher ou non le score du mot sur le plateau lors de son insertion.",
        OptionsMenuItem.RightClickForVerticalEntry => "Lorsque cette option est activ\u00e9e, un clic droit sur une case vous permettra d'entrer directement un mot vertical.\nSi elle est d\u00e9sactiv\u00e9e, un clic droit sur le plateau d\u00e9s\u00e9lectionnera la case de d\u00e9part actuelle.",
        OptionsMenuItem.LettersAboveBoard => "Lorsque cette option est activ\u00e9e, les lettres de la main sont plac\u00e9es au-dessus du plateau. Sinon, elles sont plac\u00e9es \u00e0 droite du plateau (peut convenir pour les \u00e9crans plus petits).",
        OptionsMenuItem.AlwaysDisplayReliquate => "Lorsque cette option est activ\u00e9e, les lettres du reliquat sont toujours affich\u00e9es en-dessous ou au-dessus du tirage.\nDans le cas contraire, le reliquat n'est pas affich\u00e9 et un ic\u00f4ne permet d'afficher temporairement le reliquat.",
        OptionsMenuItem.IncreaseHandLettersSize => "Lorsque cette option est activ\u00e9e, les lettres de la main sont agrandies. Sinon, elles font la m\u00eame taille que les lettres du plateau.",
        OptionsMenuItem.SmoothColors => "Lorsque cette option est activ\u00e9e, des couleurs plus douces sont utilis\u00e9es pour les lettres et le plateau.",
        OptionsMenuItem.FullScreen => "Lorsque cette option est activ\u00e9e, les barres d'Android (en haut et en bas) sont cach\u00e9es pour que ClassiJeu soit affich\u00e9 en plein \u00e9cran.",
        _ => throw new System.ArgumentOutOfRangeException(nameof(optionsMenuItem), optionsMenuItem, null)
      };
    }

    /// <summary>
    /// Decides whether a row is shown, based on the platform and, for alert sounds, on
    /// GameUiManager.CanPlayAlerts. A hidden row is still created and kept up to date; only its
    /// layout is deactivated. FullScreen is never shown.
    /// </summary>
    public static bool IsVisible(OptionsMenuItem optionsMenuItem)
    {
      return optionsMenuItem switch
      {
        OptionsMenuItem.SimplifiedEntry => PlatformTool.IsDesktop,
        OptionsMenuItem.RightClickForVerticalEntry => PlatformTool.IsDesktop,
        OptionsMenuItem.LettersAboveBoard => PlatformTool.IsDesktop,
        OptionsMenuItem.AlwaysDisplayReliquate => PlatformTool.IsDesktop,
        OptionsMenuItem.IncreaseHandLettersSize => PlatformTool.IsDesktop,
        OptionsMenuItem.KeepScreenOn => PlatformTool.IsMobile,
        OptionsMenuItem.DisplayScoreOnBoard => true,
        OptionsMenuItem.SmoothColors => PlatformTool.IsDesktop,
        OptionsMenuItem.EnableAlertsSound => GameUiManager.CanPlayAlerts,
        OptionsMenuItem.EnableAlertsVibration => PlatformTool.IsMobile,
        OptionsMenuItem.DisplayAlphanumeric => !DeviceTool.IsTinyScreen,
        OptionsMenuItem.SortLettersAlphabetically => true,
        OptionsMenuItem.DisplayBonusCasesText => true,
        OptionsMenuItem.DisplayJokerQuestionMark => true,
        OptionsMenuItem.FullScreen => false,
        _ => throw new System.ArgumentOutOfRangeException(nameof(optionsMenuItem), optionsMenuItem, null)
      };
    }
  }
}
