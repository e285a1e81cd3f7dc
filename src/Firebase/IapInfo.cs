/*
 * Keeps the latest dictionary of store prices and looks up one product's price in it by store
 * product ID.
 */
using System.Collections.Generic;
using Helpers;

namespace Firebase {
    public class IapInfo {
        private Dictionary<string, float> Prices { get; set; }

        public void Update(Dictionary<string, float> prices) {
            Prices = prices;
        }

        /// <summary>
        /// Returns null both before the first Update and when the product's ID has no entry, so
        /// callers cannot tell these two cases apart.
        /// </summary>
        public float? TryGetProductPrice(StoreProduct storeProduct) {
            return Prices != null && Prices.TryGetValue(storeProduct.StoreProductId(), out var price)
                ? price
                : null;
        }
    }
}
