/*
 * Wraps Store for the shop's price lookup and purchase; BuyProduct passes the product id and both
 * result callbacks to Store.Purchase unchanged.
 */
using System;
using UnityEngine.Purchasing;

namespace Monetize
{
    public static class Purchaser
    {
        public const string UNKNOWN_PRICE = "-";

        /// <summary>
        /// The store's price text, UNKNOWN_PRICE when the store knows none.
        /// </summary>
        public static string GetPriceString(string productId)
        {
            string price = Store.GetPrice(productId);
            // A null price becomes "-", so callers always get text to show.
            return price == null ? UNKNOWN_PRICE : price;
        }

        public static void BuyProduct(string productId, Action<string> onPurchase, Action<string> onFailed)
        {
            Store.Purchase(productId, onPurchase, onFailed);
        }
    }
}
