/*
 * Sells in-app token packs through Google Play billing. A lazily created singleton subscribes to
 * the billing events in its constructor. InitStore fetches the package list from the server and
 * queries the store inventory, whose answer fills in store prices and sets isManagerReady.
 * BuyRequest stores the callback and options, shows a loading popup and starts the purchase. The
 * success or failure handler then hides the popup, sends analytics, may grant tokens, invokes the
 * callback and clears IsWhilePurchase. InitStore does nothing until billingSupportedEvent has set
 * the ready flag, and BuyRequest by index needs IapProducts filled by InitStore.
 */
namespace Assets.Scripts.Common {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Assets.Scripts.GamePlay.Globals;
	using Assets.Scripts.Network.Entities;
	using Assets.Scripts.Tools;
	using UnityEngine;
	using System.Runtime.InteropServices;

public class PurchaseManager {

    /// <summary>
    /// Set only by the billing supported and not supported handlers; InitStore returns early while
    /// it is false.
    /// </summary>
    private bool isIAP_Android_Ready = false;
    /// <summary>
    /// Rebuilt by InitStore and then sorted with IapProductComparer, so the index given to
    /// BuyRequest(int) refers to the sorted order, not the server order.
    /// </summary>
    public List<IapProduct> IapProducts;
    /// <summary>
    /// Set by BuyRequest(int) and reset to false by either the success or the failure handler.
    /// </summary>
    public bool IsWhilePurchase = false;
    /// <summary>
    /// Only one pending callback is kept; each BuyRequest(string) call replaces the previous one.
    /// </summary>
    private Action<bool> _resultCallback;
    private bool _addTokens = true;

    /// <summary>
    /// Set by BuyRequest(int) and read by the success path for analytics, while tokens are looked
    /// up by the purchase's own productId.
    /// </summary>
    private int IdItemToBuy = -1;

    /// <summary>
    /// Subscribed to purchaseSucceededEvent in the constructor.
    /// </summary>
    public void onPurchaseSuccessful(GooglePurchase purchase)
    {
        this.HandleStats(this.IapProducts[this.IdItemToBuy].ItemStoreID);
		if (Application.loadedLevelName == "Store") {
			ATInternet.Instance.HitTag("achat::boutique::validation_achat", "1",
				this.IapProducts[this.IdItemToBuy].ItemStoreID,
				this.IapProducts[this.IdItemToBuy].ItemStoreID,
				this.IapProducts[this.IdItemToBuy].RealPrice);
		} else {
			ATInternet.Instance.HitTag("achat::jeu::validation_achat", "1",
				this.IapProducts[this.IdItemToBuy].ItemStoreID,
				this.IapProducts[this.IdItemToBuy].ItemStoreID,
				this.IapProducts[this.IdItemToBuy].RealPrice);
		}

        // Consuming the purchase allows the same pack to be bought again.
        GoogleIAB.consumeProduct(purchase.productId);
        PopupManager.Instance.GetPopup<LoadingPopup>("LoadingPopup").Hide();
        IapProduct productByID = this.GetIapProductByID(purchase.productId);
        // With addTokens false, no tokens are added here and the caller can react through the
        // callback instead.
        if (_addTokens) {
            TokenManager.Instance.AddTokens(productByID.TokensTotal, null, delegate {
            });
        }
        if (_resultCallback != null)
        {
            _resultCallback.Invoke(true);
        }
        IsWhilePurchase = false;
    }

    private void HandleStats(string id)
    {
		string name = "IAP_Tokens_Pack_" + this.IapProducts[this.IdItemToBuy].ItemStoreID;
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		parameters.Add("Player_Lvl", ProfileManager.Instance.GetRank.ToString());
		Flurry.LogEvent(name, parameters);

        // The saved key makes First_IAP logged only while that key is absent, so normally once.
        if (!ES.Exists("FLURRY_ONETIME_FIRSTPURCHASE"))
        {
            ES.Save("FLURRY_ONETIME_FIRSTPURCHASE", true);
            string eventName = "First_IAP";
            parameters = new Dictionary<string, string>();
            parameters.Add("Pack", id);
            Flurry.LogEvent(eventName, parameters);
        }
    }

	private static PurchaseManager _instance = null;
    public bool isManagerReady { get; private set; }

    public static PurchaseManager Instance
    {
        get
        {
            // Created on first access; the constructor's event subscriptions therefore happen once
            // for the single instance.
            if (_instance == null)
            {
                _instance = new PurchaseManager();
            }

            return _instance;
        }
    }

    private PurchaseManager()
    {
        this.isManagerReady = false;
        string publicId = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
        GoogleIABManager.billingSupportedEvent += delegate ()
        {
            this.isIAP_Android_Ready = true;
            Debug.Log("IAP Billing supported v3");
        };
        GoogleIABManager.billingNotSupportedEvent += delegate (string obj)
        {
            this.isIAP_Android_Ready = false;
            Debug.LogError("IAO Billing error : " + obj);
        };
        // The supported and not supported handlers are subscribed before init so its result is
        // caught.
        GoogleIAB.init(publicId);
        GoogleIABManager.queryInventorySucceededEvent += delegate (List<GooglePurchase> purchases, List<GoogleSkuInfo> allProducts)
        {
            Utils.Log("Received total products: " + allProducts.Count);
            purchases.ForEach(delegate (GooglePurchase x)
            {
                Utils.Log("purchases : " + x.productId + " state : " + x.purchaseState + " time : " + x.purchaseTime);
                // Owned purchases returned by the inventory are consumed so they do not block
                // buying the same product again.
                GoogleIAB.consumeProduct(x.productId);
            });
            // Prices are matched by product ID; with 5 store products and 5 packs this makes 25
            // comparisons, and store products with no matching pack are ignored.
            for (int i = 0; i < allProducts.Count; i++)
            {
                for (int k = 0; k < this.IapProducts.Count; k++)
                {
                    if (this.IapProducts[k].ItemStoreID == allProducts[i].productId)
                    {
                        this.IapProducts[k].RealPrice = allProducts[i].price;
                    }
                }
            }
            // Readiness is set only after the inventory answer, once prices are known.
            this.isManagerReady = true;
        };
        // Mirrors the success cleanup: the callback gets false, the popup is hidden and the
        // purchase flag is cleared.
        GoogleIABManager.purchaseFailedEvent += delegate (string e, int i)
        {
            Debug.Log("PURCHASE ERROR " + e);
            if(_resultCallback != null)
            {
                _resultCallback.Invoke(false);
            }
            PopupManager.Instance.GetPopup<LoadingPopup>("LoadingPopup").Hide();

            IsWhilePurchase = false;
        };
        GoogleIABManager.purchaseSucceededEvent += new Action<GooglePurchase>(this.onPurchaseSuccessful);
    }

    /// <summary>
    /// Linear search by store ID; returns null when no pack matches.
    /// </summary>
    public IapProduct GetIapProductByID(string packageID)
    {
        for (int i = 0; i < this.IapProducts.Count; i++)
        {
            if (this.IapProducts[i].ItemStoreID == packageID)
            {
                return this.IapProducts[i];
            }
        }
        return null;
    }

    public void InitStore()
    {
        if (!isIAP_Android_Ready)
        {
            Debug.LogError("IAP is not ready!");
            return;
        }

        if (!NetworkManager.Instance.IsOnline)
        {
            return;
        }

        // The server callback replaces IapProducts wholesale before querying the store with every
        // received ID.
        NetworkManager.Instance.GetIAPPackages(delegate (List<IapPackageEntity> iapPackages)
        {
            List<string> storeIds = new List<string>();
            this.IapProducts = new List<IapProduct>();
            for (int i = 0; i < iapPackages.Count; i++)
            {
                storeIds.Add(iapPackages[i].ItemStoreID);
                this.IapProducts.Add(new IapProduct(iapPackages[i]));
                Debug.Log("IAP : " + this.IapProducts.Last<IapProduct>().ToString());
            }
            this.IapProducts.Sort(new IapProductComparer());
            GoogleIAB.queryInventory(storeIds.ToArray());
        });
    }

    public void BuyRequest(int id, [DefaultParameterValue( null),Optional]  Action<bool> resultCallback,
        [Optional, DefaultParameterValue(true)] bool addTokens, 
        [Optional, DefaultParameterValue(AllopassType.SMS)] AllopassType allopassType
        )

    {
        // When offline, a native popup is shown and no purchase state is changed.
        if (!NetworkManager.Instance.IsOnline)
        {
            PopupManager.Instance.ShowNativePopup(
                Helpers.LocalizePattern("IDS_TXT_STORE_TRANSACTION_FAIL_TITLE"),
                Helpers.LocalizePattern("IDS_TXT_STORE_TRANSACTION_FAIL")
                );
            return;
        }

        IsWhilePurchase = true;
        IdItemToBuy = id;

		if (Application.loadedLevelName == "Store") {
			ATInternet.Instance.HitTag("achat::boutique::paiement_achat", "1",
				this.IapProducts[id].ItemStoreID, null, null);
		} else {
			ATInternet.Instance.HitTag("achat::jeu::paiement_achat", "1",
				this.IapProducts[id].ItemStoreID, null, null);
		}

        // Hands off to the string overload using the store ID of the chosen sorted entry.
        this.BuyRequest(IapProducts[id].ItemStoreID, resultCallback, addTokens,allopassType);
    }

    public void BuyRequest(string packageID, [DefaultParameterValue(null),Optional]  Action<bool> resultCallback,
        [Optional, DefaultParameterValue(true)] bool  addTokens,
        [Optional, DefaultParameterValue(AllopassType.SMS)] AllopassType allopassType
        )
    {
        _resultCallback = resultCallback;
        _addTokens = addTokens;
        Utils.Log("We are requesting following package ID = " + packageID);

        // The loading popup stays until the success or failure handler hides it.
        PopupManager.Instance.ShowPopup("LoadingPopup");
        GoogleIAB.purchaseProduct(packageID);
    }
}
}
