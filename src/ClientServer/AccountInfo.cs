/*
 * Holds an account's identifier and subscription state, and keeps the last login identifier,
 * password, first name and last name in PlayerPrefs through PlayerPrefsTool. The constructor
 * writes all four strings in one WriteBatch call under the same keys that the static Stored*
 * getters read. Those getters fall back to null, so HasStoredLoginInfo stays false until both the
 * identifier and password keys have been written.
 */
using Managers.UiManager;
using Modal;
using Tools;
using UnityEngine;
using Utils;

namespace ClientServer
{
    public class AccountInfo
    {
        /// <summary>
        /// Creating an instance overwrites what StoredIdentifier, StoredPassword and the two stored
        /// names return, even though the instance itself keeps only the identifier;
        /// SubscriptionState starts at NONE.
        /// </summary>
        public AccountInfo(string identifier, string password, string firstName, string lastName)
        {
            Identifier = identifier;
            SubscriptionState = SubscriptionState.NONE;
            PlayerPrefsTool.WriteBatch(() =>
            {
                PlayerPrefs.SetString("stored_licencie_or_not_licencie_account_id_key", identifier);
                PlayerPrefs.SetString("stored_licencie_or_not_licencie_password_key", password);
                PlayerPrefs.SetString("stored_not_licencie_first_name_key", firstName);
                PlayerPrefs.SetString("stored_not_licencie_last_name_key", lastName);
            });
        }

        public string Identifier { get; }
        //Here, the member does not know whether he is licencie or not licencie.
        //That's why, SubscriptionState must be filled afterwards. 
        public SubscriptionState SubscriptionState { get; set; }

        public static string StoredNotLicencieFirstName
        {
            get => PlayerPrefsTool.GetString("stored_not_licencie_first_name_key", null);
            private set => PlayerPrefsTool.SetString("stored_not_licencie_first_name_key", value);
        }

        public static string StoredNotLicencieLastName
        {
            get => PlayerPrefsTool.GetString("stored_not_licencie_last_name_key", null);
            private set => PlayerPrefsTool.SetString("stored_not_licencie_last_name_key", value);
        }

        public static string StoredIdentifier
        {
            get => PlayerPrefsTool.GetString("stored_licencie_or_not_licencie_account_id_key", null);
            private set => PlayerPrefsTool.SetString("stored_licencie_or_not_licencie_account_id_key", value);
        }
        public static string StoredPassword
        {
            get => PlayerPrefsTool.GetString("stored_licencie_or_not_licencie_password_key", null);
            private set => PlayerPrefsTool.SetString("stored_licencie_or_not_licencie_password_key", value);
        }
        
        /// <summary>
        /// Defaults to true when the key was never written, so an install with no stored flag is
        /// treated as a not-licencie account.
        /// </summary>
        public static bool StoredIsNotLicencie {
            get => PlayerPrefsTool.GetBool("is_not_licencie_account_key", true);
            set => PlayerPrefsTool.SetBool("is_not_licencie_account_key", value);
        }
        
        /// <summary>
        /// Defaults to false, so nothing counts as remembered until a caller sets it.
        /// </summary>
        public static bool RememberAccountInfo {
            get => PlayerPrefsTool.GetBool("remember_licencie_or_not_licencie_account_key", false);
            set => PlayerPrefsTool.SetBool("remember_licencie_or_not_licencie_account_key", value);
        }
        
        /// <summary>
        /// Checks only the identifier and password keys; the stored first and last names are not
        /// required.
        /// </summary>
        public static bool HasStoredLoginInfo => StoredIdentifier != null && StoredPassword != null;
    }
}
