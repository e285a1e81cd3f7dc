/*
 * Identifiers for store products. Values are implicit, so inserting or reordering members changes
 * the number of every later member.
 */
namespace Helpers
{

    public enum StoreProduct
    {
        UnlimitedSeries,
        UnlimitedVideoGames,
        UnlimitedJingles,
        UnlimitedVoices,
        UnlimitedTvShows,
        UnlimitedAnimationMovies,
        AllUnlimited,
        UpgradeToChillMode,
        UpgradeFromChillToOnlineMode,
        UpgradeFromBaseToOnlineMode,
        PremiumFreePrice1,
        PremiumFreePrice2,
        PremiumFreePrice3,
        PremiumFreePrice4,
        PremiumFreePrice5,
        /// <summary>
        /// The underscore prefix lets these names begin with a digit.
        /// </summary>
        _5Gems,
        _10Gems,
        _20Gems,
        _30Gems,
        InfGems,
        _1Tip,
        _2Tip,
        _3Tip,
        _5Tip,
        _10Tip
    }
}
