/*
 * Reads and writes boolean options, keeping a per-option cache in front of PlayerPrefs. The first
 * read of an option loads its stored value, or the option's default when none is stored, and
 * caches it. StoreOption saves to PlayerPrefs and updates the cache together, so later reads don't
 * go back to PlayerPrefs.
 */
using System.Collections.Generic;
using Managers;
using Managers.Menus;

namespace Tools {
    public static class OptionsTool {
        public static bool IsOptionEnabled(OptionsMenuItem optionsMenuItem) {
            bool isEnabled;
            if(EnabledOptions != null && EnabledOptions.TryGetValue(optionsMenuItem, out bool anIsEnabled)) {
                isEnabled = anIsEnabled;
            } else {
                isEnabled = Tools.PlayerPrefsTool.GetBool(OptionsMenuItemHelper.GetPreferencesKey(optionsMenuItem), OptionsMenuItemHelper.GetDefaultValue(optionsMenuItem));
                EnabledOptions?.Add(optionsMenuItem, isEnabled);
            }
            return isEnabled;
        }

        public static void StoreOption(OptionsMenuItem optionsMenuItem, bool enable) {
            PlayerPrefsTool.SetBool(OptionsMenuItemHelper.GetPreferencesKey(optionsMenuItem), enable);
            EnabledOptions[optionsMenuItem] = enable;
        }

        static Dictionary<OptionsMenuItem, bool> EnabledOptions { get; set; } = new Dictionary<OptionsMenuItem, bool>();
    }
}
