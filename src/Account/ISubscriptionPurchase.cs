/*
 * Declares the purchase contract used by the processor and the status values it reports. It also
 * holds a rule that picks which subscription screen to show from licence, login and server state.
 */
namespace Account
{
    public interface ISubscriptionPurchase
    {
        string SubscriptionId { get; }
        bool BelongsTo(string identifier, string storeAccountId = null);
    }

    public enum SubscriptionOfferDestination
    {
        Login,
        Offer,
        AlreadyUnlocked,
        NotActiveYet,
        VerificationError,
    }

    public enum SubscriptionPurchaseStatus
    {
        Active,
        NotActiveYet,
        ConfirmationPending,
        PendingValidation,
        AccountChanged,
        Cancelled,
        Deferred,
        NoPurchases,
        Failed,
    }

    public static class SubscriptionOfferAccess
    {
        /// <summary>
        /// Licensed users are unlocked before anything else, then unidentified users go to login.
        /// Only then is the server state mapped, and any state not listed below gives
        /// VerificationError.
        /// </summary>
        public static SubscriptionOfferDestination GetDestination(bool isLicensed,
            bool isAccountIdentified, Utils.SubscriptionState state)
        {
            if (isLicensed) return SubscriptionOfferDestination.AlreadyUnlocked;
            if (!isAccountIdentified) return SubscriptionOfferDestination.Login;

            switch (state)
            {
                case Utils.SubscriptionState.NONE:
                case Utils.SubscriptionState.EXPIRED:
                    return SubscriptionOfferDestination.Offer;
                case Utils.SubscriptionState.ACTIVE:
                    return SubscriptionOfferDestination.AlreadyUnlocked;
                case Utils.SubscriptionState.NOT_ACTIVE_YET:
                    return SubscriptionOfferDestination.NotActiveYet;
                default:
                    return SubscriptionOfferDestination.VerificationError;
            }
        }
    }
}
