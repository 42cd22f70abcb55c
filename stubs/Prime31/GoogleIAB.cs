// Stand-in for the Prime31 Google billing plug-in (Google Play in-app billing on Android).
// Billing is supported; the inventory holds no owned purchases and gives every product asked for
// a price worked out from its place in the request (0.99 EUR, 1.99 EUR, ...). A purchase is never
// paid: purchaseProduct answers purchaseFailedEvent, unless a test has called
// ApproveNextPurchase() first. Answers are raised synchronously, inside the call.
using System;
using System.Collections.Generic;
using System.Globalization;

public static class GoogleIAB
{
    /// <summary>
    /// Response code sent with an unpaid purchase: the buyer left the payment.
    /// </summary>
    public const int ResponseUserCancelled = 1;

    /// <summary>
    /// Response code sent when purchaseProduct is called before init.
    /// </summary>
    public const int ResponseBillingUnavailable = 3;

    private static bool _initialised;
    private static bool _approveNextPurchase;

    public static void init(string publicKey)
    {
        _initialised = true;
        UnityEngine.Debug.Log("GoogleIAB stand-in: billing initialised");
        GoogleIABManager.RaiseBillingSupported();
    }

    /// <summary>
    /// Answers queryInventorySucceededEvent with no owned purchases and one GoogleSkuInfo per
    /// product id, in the order given.
    /// </summary>
    public static void queryInventory(string[] skus)
    {
        if (!_initialised)
        {
            UnityEngine.Debug.Log("GoogleIAB stand-in: queryInventory before init, ignored");
            return;
        }

        List<GoogleSkuInfo> skuInfos = new List<GoogleSkuInfo>();
        if (skus != null)
        {
            for (int i = 0; i < skus.Length; i++)
            {
                skuInfos.Add(new GoogleSkuInfo(skus[i], "Product " + (i + 1), PriceForIndex(i)));
            }
        }
        GoogleIABManager.RaiseQueryInventorySucceeded(new List<GooglePurchase>(), skuInfos);
    }

    /// <summary>
    /// Unpaid: purchaseFailedEvent. After ApproveNextPurchase(): purchaseSucceededEvent for sku.
    /// </summary>
    public static void purchaseProduct(string sku)
    {
        if (!_initialised)
        {
            GoogleIABManager.RaisePurchaseFailed("Billing is not initialised", ResponseBillingUnavailable);
            return;
        }

        if (_approveNextPurchase)
        {
            _approveNextPurchase = false;
            UnityEngine.Debug.Log("GoogleIAB stand-in: purchase of " + sku + " approved by the test");
            GoogleIABManager.RaisePurchaseSucceeded(new GooglePurchase(sku, GooglePurchase.Purchased,
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()));
            return;
        }

        UnityEngine.Debug.Log("GoogleIAB stand-in: purchase of " + sku + " not paid");
        GoogleIABManager.RaisePurchaseFailed("Purchase of " + sku + " was not paid", ResponseUserCancelled);
    }

    /// <summary>
    /// Nothing is owned here, so there is nothing to use up; no event is raised.
    /// </summary>
    public static void consumeProduct(string sku)
    {
    }

    /// <summary>
    /// Test-only: the next purchaseProduct call is paid and answers purchaseSucceededEvent.
    /// Nothing in the game or the start calls it.
    /// </summary>
    public static void ApproveNextPurchase()
    {
        _approveNextPurchase = true;
    }

    private static string PriceForIndex(int index)
    {
        decimal amount = 0.99m + index;
        return amount.ToString("0.00", CultureInfo.InvariantCulture) + " EUR";
    }
}
