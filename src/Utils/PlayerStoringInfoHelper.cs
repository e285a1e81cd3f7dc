/*
 * Keeps the player's login in player prefs under fixed keys. TryStorePlayerLogin saves the id and
 * password only while storing is enabled, and ResetLoginInfo clears both. Storing is enabled by
 * default when the flag has never been set.
 */
using Tools;

namespace Utils
{
    public static class PlayerStoringInfoHelper
    {
        public static string StoredPassword
        {
            get => PlayerPrefsTool.GetString("stored_player_password_key", null);
            private set => PlayerPrefsTool.SetString("stored_player_password_key", value);
        }

        public static string StoredPlayerId
        {
            get => PlayerPrefsTool.GetString("stored_player_id_key", null);
            private set =>PlayerPrefsTool.SetString("stored_player_id_key", value);
        }

        public static void ResetLoginInfo()
        {
            StoredPlayerId = null;
            StoredPassword = null;
        }

        public static void TryStorePlayerLogin(string playerId, string password)
        {
            // When storing is disabled, null is written, which clears any values saved earlier
            // instead of leaving them.
            StoredPlayerId = IsPasswordStoringEnabled ? playerId : null;
            StoredPassword = IsPasswordStoringEnabled ? password : null;
        }

        public static bool IsPasswordStoringEnabled
        {
            get => PlayerPrefsTool.GetBool("password_storing_enabled_key", true);
            set =>  PlayerPrefsTool.SetBool("password_storing_enabled_key", value);
        }
    }
}
