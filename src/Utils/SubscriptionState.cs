/*
 * INACTIVE and ENDED alias NOT_ACTIVE_YET and EXPIRED, so each pair compares equal.
 */
namespace Utils {
    public enum SubscriptionState { NONE, ACTIVE, EXPIRED, NOT_ACTIVE_YET, ERROR, INACTIVE = NOT_ACTIVE_YET, ENDED = EXPIRED }
}
