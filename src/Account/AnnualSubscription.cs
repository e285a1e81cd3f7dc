/*
 * Holds the product identifier string for the annual subscription.
 */
namespace Account
{
    public static class AnnualSubscription
    {
        public const string ProductId = "annual_subscription";
    }
}
