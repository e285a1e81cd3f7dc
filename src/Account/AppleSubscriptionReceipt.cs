/*
 * Turns an App Store original transaction ID into a receipt and checks whether a receipt matches
 * an account. TryParse returns null plus a receipt when the ID is valid, or an error message plus
 * a null receipt. BelongsTo derives a Guid from the account identifier and compares it with the
 * stored token and with an optional store account ID.
 */
using System;
using System.Linq;

namespace Account
{
    ///<summary>
    /// Wrapper around the data managed during an Apple Store purchase.
    ///</summary>
    public sealed class AppleSubscriptionReceipt : ISubscriptionPurchase
    {
        public const string StoreId = "apple";

        public string SubscriptionId { get; private set; }
        private Guid? AppAccountToken { get; set; }

        public static string TryParse(string originalTransactionId, Guid? appAccountToken, out AppleSubscriptionReceipt purchase)
        {
            purchase = null;

            // Accepts only 1 to 64 ASCII digits: "12345" passes, while "12a45" or an empty string
            // returns the message.
            if (string.IsNullOrEmpty(originalTransactionId)
                || originalTransactionId.Length > 64
                || !originalTransactionId.All(character => character >= '0' && character <= '9'))
            {
                return "L'App Store n'a pas retourné d'identifiant de transaction d'origine valide.";
            }

            purchase = new AppleSubscriptionReceipt
            {
                SubscriptionId = originalTransactionId,
                AppAccountToken = appAccountToken,
            };

            return null;
        }

        public static Guid GetAccountToken(string identifier)
        {
            // ParseExact with "N" needs these first 32 characters to be hex digits and throws
            // otherwise.
            return Guid.ParseExact(GoogleSubscriptionReceipt.GetAccountHash(identifier)[..32], "N");
        }

        public bool BelongsTo(string identifier, string storeAccountId = null)
        {
            Guid appAccountToken = GetAccountToken(identifier);

            // A missing or Guid.Empty stored token does not count as a mismatch; only a differing
            // token rejects.
            if (AppAccountToken.HasValue
                && AppAccountToken.Value != Guid.Empty
                && AppAccountToken.Value != appAccountToken)
            {
                return false;
            }

            // An empty store account ID accepts, and an unparsable one rejects.
            return string.IsNullOrEmpty(storeAccountId)
                || (Guid.TryParse(storeAccountId, out Guid accountToken)
                    && accountToken == appAccountToken);
        }
    }
}
