// Stand-in for Prime31's billing plugin: answers unpaid; a product already owned answers "7:Item Already Owned".
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class GooglePurchase
    {
        public enum GooglePurchaseState { Purchased, Canceled, Refunded }

        public string productId;
        public GooglePurchaseState purchaseState;
    }

    [Serializable]
    public class IAPProduct
    {
        public string productId;
        public string price;
    }

    public static class IAP
    {
        public static List<GooglePurchase> androidPurchasedItems = new List<GooglePurchase>();

        /// <summary>
        /// Never opens Google Play billing: completion runs at once with false, where the plugin
        /// reports the store's result.
        /// </summary>
        public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completion)
        {
            bool owned = androidPurchasedItems.Exists(p => p.productId == productId && p.purchaseState == GooglePurchase.GooglePurchaseState.Purchased);
            string error = owned ? "7:Item Already Owned" : "3:Billing Unavailable";
            Debug.Log("IAP: purchase " + productId + " failed: " + error);
            completion(false, error);
        }
    }
}
