/*
 * Offers to unlock content for coins. FillPopup stores the cost and fills the button and
 * description, and Yes deducts the coins when the player has enough tokens. Otherwise Yes closes
 * this popup and opens OutOfCoinsPopup with the same cost.
 */
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;

public class UnlockContentPopup : BasePopup {

    public UILabel Description;
    public UILabel CostLabelButton;
    int coinsCost;

    public void FillPopup(int LevelRequirement, int coinsCost, string GameModeToUnlock,string GameDifficultyToUnlock) {
        this.coinsCost = coinsCost;
        string coinsCostText = string.Empty;

        // Each digit gets a "~" prefix, so 150 becomes "~1~5~0", which is passed as the fourth
        // pattern argument.
        foreach (char ch in coinsCost.ToString()) {
            coinsCostText += "~" + ch;
        }

        CostLabelButton.text = coinsCost.ToString();

        Description.text = Helpers.LocalizePattern("IDS_TXT_POPUP_UNLOCK_DESC", LevelRequirement, GameModeToUnlock, GameDifficultyToUnlock,coinsCostText );
    }

    public override void Yes() {
        if (TokenManager.Instance.GetTokens >= coinsCost) {
            base.Yes();
            // The coins are deducted by adding a negative amount.
            TokenManager.Instance.AddTokens(-coinsCost, null, () => { });
        }
        else {
            base.No();
            // The popup is filled before it is shown, because ShowPopup<T> finds that same
            // instance.
            PopupManager.Instance.GetPopup<OutOfCoinsPopup>().FillPopup(coinsCost);
            PopupManager.Instance.ShowPopup<OutOfCoinsPopup>();
        }
    }
}
