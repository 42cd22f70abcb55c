// Stand-in for the Prime31 Google billing plug-in: the events through which the store answers
// GoogleIAB's calls. They are raised synchronously, inside the GoogleIAB call that causes them.
using System;
using System.Collections.Generic;

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;

    /// <summary>
    /// Never raised: billing is always supported here. Declared because the game subscribes.
    /// </summary>
    public static event Action<string> billingNotSupportedEvent;

    /// <summary>
    /// (owned purchases not yet consumed, details of the products asked for).
    /// </summary>
    public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;

    /// <summary>
    /// (error message, store response code).
    /// </summary>
    public static event Action<string, int> purchaseFailedEvent;

    public static event Action<GooglePurchase> purchaseSucceededEvent;

    internal static void RaiseBillingSupported()
    {
        Action handler = billingSupportedEvent;
        if (handler != null)
        {
            handler();
        }
    }

    internal static void RaiseBillingNotSupported(string error)
    {
        Action<string> handler = billingNotSupportedEvent;
        if (handler != null)
        {
            handler(error);
        }
    }

    internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
    {
        Action<List<GooglePurchase>, List<GoogleSkuInfo>> handler = queryInventorySucceededEvent;
        if (handler != null)
        {
            handler(purchases, skus);
        }
    }

    internal static void RaisePurchaseFailed(string error, int response)
    {
        Action<string, int> handler = purchaseFailedEvent;
        if (handler != null)
        {
            handler(error, response);
        }
    }

    internal static void RaisePurchaseSucceeded(GooglePurchase purchase)
    {
        Action<GooglePurchase> handler = purchaseSucceededEvent;
        if (handler != null)
        {
            handler(purchase);
        }
    }
}
