/*
 * Buys and restores a non-consumable purchase through the Prime31 IAP wrapper. A successful
 * purchase, an "already owned" error or any non-canceled Android purchase record all lead to the
 * same pair of calls that turn ads off.
 */
using Prime31;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CustomIAP : MonoBehaviour
{
    public List<IAPProduct> products;

    private void Start()
    {
        Debug.Log("IAP: START");
    }

    public void QueryInventory()
    {
    }

    public void Purchase(string id)
    {
        IAP.purchaseNonconsumableProduct(id, delegate (bool didSucceed, string error)
        {
            if (didSucceed)
            {
                GameController.Instance.AdsRemoved();
                CustomUtils.RemoveAds();
                if (products != null && products.Count > 0)
                {
                    double res = 0.0;
                    double.TryParse(products[0].price, out res);
                }
            }
            else if (error != null && error.Contains("7:Item Already Owned"))
            {
                // An item that is already owned is handled like a success, so buying again still
                // removes ads.
                GameController.Instance.AdsRemoved();
                CustomUtils.RemoveAds();
            }
        });
    }

    public void Restore()
    {
        Action<string> action = delegate (string productId)
        {
            GameController.Instance.AdsRemoved();
            CustomUtils.RemoveAds();
        };
        // Each non-canceled record runs the action once, so ads are removed as often as such
        // records exist; an empty list changes nothing.
        foreach (GooglePurchase purchase in IAP.androidPurchasedItems)
        {
            if (purchase.purchaseState != GooglePurchase.GooglePurchaseState.Canceled)
            {
                action(string.Empty);
            }
        }
    }
}
