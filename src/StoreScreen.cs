/*
 * Drives the store scene. Start shows either the pack buttons or an unavailable label, depending
 * on GameGlobals.blockShop. It then fills each button with its price, bonus percentage and token
 * total, read from PurchaseManager products indexed by the button's 1-based position. InvokeStore
 * records the scene to go back to before loading "Store". Escape first closes the top popup, and
 * only when none is open does it return to that scene. Each BuyPack handler sends an analytics tag
 * and requests product N through SMS.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay;

/// <summary>
/// Sorts pairs by ascending float price, and because Compare is implemented explicitly it is
/// reachable only through an IComparer reference.
/// </summary>
public class AllopassItemsPriceComparer : IComparer<KeyValuePair<AllopassType, float>>
{
    int IComparer<KeyValuePair<AllopassType, float>>.Compare(KeyValuePair<AllopassType, float> x, KeyValuePair<AllopassType, float> y)
    {
        return x.Value.CompareTo(y.Value);
    }
}

public class StoreScreen : MonoBehaviour
{
    public GameObject[] ShopButtons;
    public GameObject UnavailableLabel;
    public GameObject ButtonsPanel;


    /// <summary>
    /// Kept static so the value survives the scene load between InvokeStore and Back, and it falls
    /// back to "MenuMain" when the store was entered another way.
    /// </summary>
    private static string returnDirection = "MenuMain";
    void Start()
    {
        ButtonsPanel.SetActive(!GameGlobals.blockShop);
        UnavailableLabel.SetActive(GameGlobals.blockShop);
        /// Store home
        ATInternet.Instance.HitTag("achat::accueil-choix-pack");


		if(ShopButtons != null)
		{
			// i runs from 1, so it doubles as the product id while the button sits at index i - 1.
			for(int i = 1; i <= ShopButtons.Length; i++)
			{
                if (GameGlobals.limitedShop) {
                    // In limited mode the first button is hidden, but the other buttons keep their
                    // own ids, so product 1 is never displayed.
                    if (i == 1) ShopButtons[i - 1].SetActive(false);
                    else InitCoinPack(ShopButtons[i - 1], i);
                }else
                    InitCoinPack(ShopButtons[i - 1], i);
			}
		}
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (PopupManager.Instance.HasActivePopups())
            {
                // A back press closes an open popup instead of leaving the store, and leaving is
                // also refused while IntroOutroAnimation is playing.
                PopupManager.Instance.HideCurrentPopup();
            }
            else if(!IntroOutroAnimation.AnimationBeingPlayed)
            {
                Back();
            }
        }
    }

    void InitCoinPack(GameObject shopButton,int id)
    {
        if (!GameGlobals.blockShop)
        {
         
            // IapProducts must hold entries for ids 1 through ShopButtons.Length.
            IapProduct product = PurchaseManager.Instance.IapProducts[id];
            // An empty price leaves the Cost label with whatever text it already had.
            if (!String.IsNullOrEmpty(product.RealPrice))
            {
                UILabel priceUiText = (UILabel)(shopButton.transform.FindChild("Cost").GetComponent(typeof(UILabel)));
                priceUiText.text = product.RealPrice;
            }
            // A zero bonus leaves BonusValue untouched, while 20 is written as "20%".
            if (product.TokensBonusPercent != 0)
            {
                UILabel bonusUiText = (UILabel)(shopButton.transform.FindChild("BonusValue").GetComponent(typeof(UILabel)));
                bonusUiText.text = product.TokensBonusPercent.ToString() + "%";
            }
            UILabel tokensGainUiText = (UILabel)(shopButton.transform.FindChild("TokenGain").GetComponent(typeof(UILabel)));
            tokensGainUiText.text = "+" + product.TokensTotal.ToString();
        }

    }
    public static void InvokeStore(string returnScene)
    {
        // Re-entering from the store itself returns before overwriting returnDirection, so Back
        // still leads to the first caller's scene.
        if (Application.loadedLevelName == "Store")
        {
            return;
        }
        returnDirection = returnScene;
        ScreenFlowManager.LoadLevel("Store", false);
    }

    void Back()
    {
        ScreenFlowManager.LoadLevel(returnDirection, false);
    }

    public void BuyPack1()
    {
        ///Store click a pack
        ATInternet.Instance.HitTag("achat::selection-pack");
        // Conv returns id in both branches, so pack N always requests product N in either shop
        // mode.
        PurchaseManager.Instance.BuyRequest(Conv(1), null, true, AllopassType.SMS);
    }



    public void BuyPack2()
    {
        ///Store click a pack
        ATInternet.Instance.HitTag("achat::selection-pack");
        PurchaseManager.Instance.BuyRequest(Conv(2), null, true, AllopassType.SMS);
    }

    public void BuyPack3()
    {
        ///Store click a pack
        ATInternet.Instance.HitTag("achat::selection-pack");
        PurchaseManager.Instance.BuyRequest(Conv(3), null, true, AllopassType.SMS);
    }

    public void BuyPack4()
    {
        ///Store click a pack
        ATInternet.Instance.HitTag("achat::selection-pack");
        PurchaseManager.Instance.BuyRequest(Conv(4), null, true, AllopassType.SMS);
    }

    public void BuyPack5()
    {
        ///Store click a pack
        ATInternet.Instance.HitTag("achat::selection-pack");
        PurchaseManager.Instance.BuyRequest(Conv(5), null, true, AllopassType.SMS);
    }

    public void BuyPack6()
    {
        ///Store click a pack
        ATInternet.Instance.HitTag("achat::selection-pack");
        PurchaseManager.Instance.BuyRequest(Conv(6), null, true, AllopassType.SMS);
    }
    private int Conv(int id) {
        if (GameGlobals.limitedShop) return id;
        else return id;
    }
}
