/*
 * Maps the StoreProduct enum to store product id strings and default prices, and groups products
 * by what they unlock. StoreProductFromId reverses the id mapping by scanning every enum value.
 * The switches throw ArgumentOutOfRangeException for any value without a case. A new enum member
 * therefore needs a case in both StoreProductId and StoreProductDefaultPrice, or
 * StoreProductFromId throws once its scan reaches that member.
 */
using System;
using Platforms;

namespace Helpers
{
    public static class StoreProductHelper
    {

        /// <summary>
        /// One shared price for each single-theme pack and for the lowest premium tier.
        /// </summary>
        private const float ThemePrice = 0.99f;

        public static StoreProduct StoreProductFromId(string productId)
        {
            // Linear scan in enum value order. An id that matches no product throws
            // ArgumentOutOfRangeException with no message.
            var values = (StoreProduct[])Enum.GetValues(typeof(StoreProduct));
            foreach (var storeProduct in values)
            {
                if (StoreProductId(storeProduct).Equals(productId))
                {
                    return storeProduct;
                }
            }
            throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Extension method. Each id must be unique, because StoreProductFromId returns the first
        /// match.
        /// </summary>
        public static string StoreProductId(this StoreProduct storeProduct)
        {
            switch (storeProduct)
            {
                case StoreProduct.UnlimitedSeries: return "unlimited_series";
                case StoreProduct.UnlimitedVideoGames: return "unlimited_video_games";
                case StoreProduct.UnlimitedJingles: return "unlimited_jingles";
                case StoreProduct.UnlimitedVoices: return "unlimited_voices";
                case StoreProduct.UnlimitedTvShows: return "unlimited_tv_shows";
                case StoreProduct.UnlimitedAnimationMovies: return "unlimited_animation_movies";
                case StoreProduct.AllUnlimited: return "all_unlimited";
                case StoreProduct.UpgradeToChillMode: return "all_unlimited_reduction_1";
                case StoreProduct.UpgradeFromChillToOnlineMode: return "all_unlimited_reduction_2";
                case StoreProduct.UpgradeFromBaseToOnlineMode: return "all_unlimited_reduction_3";
                case StoreProduct.PremiumFreePrice1: return "free_premium_price_1";
                case StoreProduct.PremiumFreePrice2: return "free_premium_price_2";
                case StoreProduct.PremiumFreePrice3: return "free_premium_price_3";
                case StoreProduct.PremiumFreePrice4: return "free_premium_price_4";
                case StoreProduct.PremiumFreePrice5: return "free_premium_price_5";
                case StoreProduct._5Gems: return "5_gems";
                case StoreProduct._10Gems: return "10_gems";
                case StoreProduct._20Gems: return "20_gems";
                case StoreProduct._30Gems: return "30_gems";
                case StoreProduct.InfGems: return "infinite_gems";
                case StoreProduct._1Tip: return "1_tip";
                case StoreProduct._2Tip: return "2_tip";
                case StoreProduct._3Tip: return "3_tip";
                case StoreProduct._5Tip: return "5_tip";
                case StoreProduct._10Tip: return "10_tip";
                default:
                    throw new ArgumentOutOfRangeException(nameof(StoreProduct), storeProduct, null);
            }

        }

        /// <summary>
        /// Prices rise with quantity. Gems go from 0.49 for 5 to 2.49 for the infinite pack.
        /// Premium tiers go from 0.99 to 4.99 in steps of 1. Tips cost their count.
        /// </summary>
        public static float StoreProductDefaultPrice(StoreProduct storeProduct)
        {
            switch (storeProduct)
            {
                case StoreProduct.UnlimitedSeries: return ThemePrice;
                case StoreProduct.UnlimitedVideoGames: return ThemePrice;
                case StoreProduct.UnlimitedJingles: return ThemePrice;
                case StoreProduct.UnlimitedVoices: return ThemePrice;
                case StoreProduct.UnlimitedTvShows: return ThemePrice;
                case StoreProduct.UnlimitedAnimationMovies: return ThemePrice;
                case StoreProduct.AllUnlimited: return 2.99f;
                case StoreProduct.UpgradeToChillMode: return 1f;
                case StoreProduct.UpgradeFromChillToOnlineMode: return 1f;
                case StoreProduct.UpgradeFromBaseToOnlineMode: return 2f;
                case StoreProduct.PremiumFreePrice1: return ThemePrice;
                case StoreProduct.PremiumFreePrice2: return 1.99f;
                case StoreProduct.PremiumFreePrice3: return 2.99f;
                case StoreProduct.PremiumFreePrice4: return 3.99f;
                case StoreProduct.PremiumFreePrice5: return 4.99f;
                case StoreProduct._5Gems: return 0.49f;
                case StoreProduct._10Gems: return 0.89f;
                case StoreProduct._20Gems: return 1.59f;
                case StoreProduct._30Gems: return 1.99f;
                case StoreProduct.InfGems: return 2.49f;
                case StoreProduct._1Tip: return 1f;
                case StoreProduct._2Tip: return 2f;
                case StoreProduct._3Tip: return 3f;
                case StoreProduct._5Tip: return 5f;
                case StoreProduct._10Tip: return 10f;
                default:
                    throw new ArgumentOutOfRangeException(nameof(StoreProduct), storeProduct, null);
            }
        }

        /// <summary>
        /// True for AllUnlimited and all five premium tiers. The upgrade products are not counted.
        /// </summary>
        public static bool IsAllUnlimited(StoreProduct storeProduct)
        {
            switch (storeProduct)
            {
                case StoreProduct.AllUnlimited:
                case StoreProduct.PremiumFreePrice1:
                case StoreProduct.PremiumFreePrice2:
                case StoreProduct.PremiumFreePrice3:
                case StoreProduct.PremiumFreePrice4:
                case StoreProduct.PremiumFreePrice5:
                    return true;
            }
            return false;
        }

        public static bool IsUnlimitedTheme(StoreProduct storeProduct)
        {
            // True only for the six single-theme products.
            return storeProduct == StoreProduct.UnlimitedSeries ||
                   storeProduct == StoreProduct.UnlimitedVideoGames ||
                   storeProduct == StoreProduct.UnlimitedJingles ||
                   storeProduct == StoreProduct.UnlimitedVoices ||
                   storeProduct == StoreProduct.UnlimitedTvShows ||
                   storeProduct == StoreProduct.UnlimitedAnimationMovies;
        }

        public static bool DoesUnlockChillMode(StoreProduct storeProduct)
        {
            // Premium tiers 2 to 5 qualify, and so does UpgradeFromBaseToOnlineMode. Tier 1 and
            // UpgradeFromChillToOnlineMode do not.
            return storeProduct == StoreProduct.PremiumFreePrice2 ||
                   storeProduct == StoreProduct.PremiumFreePrice3 ||
                   storeProduct == StoreProduct.PremiumFreePrice4 ||
                   storeProduct == StoreProduct.PremiumFreePrice5 ||
                   storeProduct == StoreProduct.UpgradeToChillMode ||
                   storeProduct == StoreProduct.UpgradeFromBaseToOnlineMode;
        }

        public static bool DoesUnlockOnlineMode(StoreProduct storeProduct)
        {
            // Premium tiers 3 to 5 and both upgrades to online mode qualify. UpgradeToChillMode
            // does not.
            return storeProduct == StoreProduct.PremiumFreePrice3 ||
                   storeProduct == StoreProduct.PremiumFreePrice4 ||
                   storeProduct == StoreProduct.PremiumFreePrice5 ||
                   storeProduct == StoreProduct.UpgradeFromBaseToOnlineMode ||
                   storeProduct == StoreProduct.UpgradeFromChillToOnlineMode;
        }
    }
}
