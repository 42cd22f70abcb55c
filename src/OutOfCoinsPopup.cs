/*
 * Offers a token pack when the player can't afford an action. FillPopup stores the missing cost,
 * and showing the popup runs CheckShop. CheckShop either fills the offer from the purchase
 * catalogue or closes and shows a native notice when the shop or network is unavailable.
 * FillPopupReal picks the first pack from index 1 whose tokens cover the shortfall and fills the
 * labels. Yes buys that pack and closes the popup when the purchase callback returns.
 */
using System;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.Tools;
using UnityEngine;

/// <summary>
/// Used by player to choose between Echanging or No
/// to exchange on real game
/// </summary>
public class OutOfCoinsPopup : BasePopup
{
    #region Inspector ReferenceData

    public UILabel Description;
    public UILabel costLabelButton;

    #endregion
    private int coinsCount;
    /// <summary>
    /// Stays -1 until FillPopupReal chooses a pack. Yes buys the product at this index.
    /// </summary>
    private int indexIAP = -1;

    public void CheckShop()
    {
        if (PurchaseManager.Instance.isManagerReady == true && 
            ServiceManager.Instance.IsPingReachable == true)
        {
            FillPopupReal(coinsCount);
        }
        else
        {
            No();
            PopupManager.Instance.ShowNativePopup(Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_DISCONNECTED_TITLE"), Helpers.LocalizePattern("IDS_TXT_POPUP_NOT_ENOUGH_COINS"));
        }
    }

    /// <summary>
    /// Only stores the cost. Call it before ShowPopup, because OnShow reads the cost through
    /// CheckShop.
    /// </summary>
    public void FillPopup(int coinsCount)
    {
        this.coinsCount = coinsCount;
    }

    private void UpdateButton()
    {
        // Keeps the price label within 2.7 units wide. For example, a relativeSize.x of 5.4 gives
        // a factor of 0.5, so the scale becomes 50, 50, 0.5. Narrower labels keep 100, 100, 1.
        const float maxLength = 2.7f;
        Vector3 scale = new Vector3(100, 100, 1);

        if (costLabelButton.relativeSize.x < maxLength) costLabelButton.transform.localScale = scale;
        else costLabelButton.transform.localScale = scale * (maxLength / costLabelButton.relativeSize.x);
    }

    public void FillPopupReal(int coinsCount)
    {
        // The shortfall: a cost of 30 with 12 tokens in the balance gives 18.
        int neededTokens = coinsCount - TokenManager.Instance.GetTokens;

        IapProduct iAPProduct = PurchaseManager.Instance.IapProducts[1];
        indexIAP = 1;
        // Searches from index 1 up to, but not including, the last product for the first one whose
        // TokensTotal reaches the shortfall. If none does, product 1 stays chosen.
        for (int i = 1; i < PurchaseManager.Instance.IapProducts.Count - 1; i++)
        {
            Utils.LogOnScreen("CHECKING PACK " + i + ": " + PurchaseManager.Instance.IapProducts[i].TokensTotal);
            if (PurchaseManager.Instance.IapProducts[i].TokensTotal >= neededTokens)
            {
                Utils.LogOnScreen("ACCEPTED PACK " + i + ": " + PurchaseManager.Instance.IapProducts[i].TokensTotal);
                iAPProduct = PurchaseManager.Instance.IapProducts[i];
                indexIAP = i;
                break;
            }
        }

        string realPriceFixedString = string.Empty;
        if (iAPProduct != null && iAPProduct.RealPrice != null)
        {
            realPriceFixedString = iAPProduct.RealPrice;
        }
        // Decimal points become commas, so 0.99 becomes 0,99.
        realPriceFixedString = realPriceFixedString.Replace(".", ",");
        costLabelButton.text = realPriceFixedString;

        string neededTokensText = string.Empty;
        // Each digit is prefixed with ~, so 18 becomes ~1~8, before it goes into the localized
        // description.
        foreach (char c in neededTokens.ToString())
        {
            neededTokensText = neededTokensText + "~" + c;
        }
        string packTokensText = string.Empty;
        foreach (char c in iAPProduct.TokensTotal.ToString())
        {
            packTokensText = packTokensText + "~" + c;
        }
        
        string priceText = string.Empty;
        foreach (char c in realPriceFixedString)
        {
            if (c >= '0' && c <= '9' || c == ',')
            {
                priceText = priceText + "~" + c;
            }
            else
            {
                priceText = priceText + c;
            }
        }

        Description.text = Helpers.LocalizePattern(
            "IDS_TXT_POPUP_NEED_TOKENS_DESC",
            neededTokensText,
            packTokensText);

        UpdateButton();
    }
    protected override void OnShow()
    {
        base.OnShow();
        if (SoundsManager.Instance.isSoundOn) AudioSource.PlayClipAtPoint(PopupManager.warningSound, Vector3.zero);

        CheckShop();
    }

    public override void Yes()
    {
        Utils.LogOnScreen("BUYING PACK " + indexIAP + ": " + PurchaseManager.Instance.IapProducts[indexIAP].TokensTotal);
        PurchaseManager.Instance.BuyRequest(indexIAP, (bool iAPResult) =>
        {
            if (iAPResult)
            {
                Debug.Log("PurchaseManager.Instance.BuyRequest : result : true");
            }
            else
            {
                Debug.Log("PurchaseManager.Instance.BuyRequest : result : false");
            }
            // Closes the popup once the purchase callback runs, whether the purchase succeeded or
            // not.
            base.Yes();
        }, true, AllopassType.SMS);

    }
}
