/*
 * Drives the game-over popup. FillPopup chooses between the final-ladder layout and the cheat
 * layout and sets the level-tier text. It also stores the continue and restart costs for the
 * current round. The button handlers read those stored costs and either spend tokens through
 * TokenManager or open OutOfCoinsPopup when the balance is too low. BuyTime buys product 0 and, on
 * success, logs two analytics events before confirming the popup. FillPopup must run before any
 * handler, because both costs start at zero.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.Tools;
using UnityEngine;

namespace Assets.Scripts.Menus.Popups
{
public class LoosingPopup : BasePopup
{
    public GameObject Button_BuyWeb;
    public GameObject Button_Buy;

    public GameObject VersionBuyTime;

    public GameObject VersionCheat;

    public UILabel someTokenValue;
    public UILabel levelReachedInFinal;

    public UILabel continueCostLabel;
    public UILabel restartCostLabel;

    public UILabel textBuyTime;

    /// <summary>
    /// Alias for Button_Buy. FillPopup reads its cost label from it and shows it only when the
    /// purchase manager is ready.
    /// </summary>
    GameObject buyTimeButton { get { return Button_Buy; } }

    private int continueCostValue;
    private int restartCostValue;

    private int costContinueGame;

    private bool alreadyClicked;

    public void FillPopup(bool isFinal)
    {
        // Searches children, including inactive ones, for the label named Label-Cost. LINQ First
        // throws if no such label exists.
        UILabel buyButtonText = buyTimeButton.GetComponentsInChildren<UILabel>(true).Where(x => x.name == "Label-Cost").First();
        // When the manager is not ready, the button's active state and text are left as they were.
        if (PurchaseManager.Instance.isManagerReady)
        {
            buyTimeButton.SetActive(true);
            buyButtonText.text = PurchaseManager.Instance.IapProducts[0].RealPrice;
        }
        

        if (isFinal)
        {
            UISprite sprLvlTokenGained = GetComponentsInChildren<UISprite>(true).Where(x => x.name == "TokenGainedBG").First();
            UISprite sprLvlLevelReached = GetComponentsInChildren<UISprite>(true).Where(x => x.name == "LevelReachedBG").First();
            
            // The ladder level selects the token value, the colour of both backgrounds and the
            // tier text below.
            int levelReached = ScoreManager.Instance.FinalsLadderReached;
            int ladderTokens = ScoreManager.Instance.GetFinalsLadderTokensValue(levelReached);

            levelReachedInFinal.text = AwardsPointsManager.Instance.Correct.ToString();
            someTokenValue.text = ladderTokens.ToString();

            sprLvlTokenGained.color = ScoreManager.Instance.GetFinalsLadderColor(levelReached);
            sprLvlLevelReached.color = ScoreManager.Instance.GetFinalsLadderColor(levelReached);

            VersionBuyTime.SetActive(true);

            // Tiers are 1–3 low, 4–7 mid and 8–10 high. For example, level 5 gives the mid text. A
            // level above 10 leaves textBuyTime unchanged.
            if (levelReached <= 3)
            {
                textBuyTime.text = Helpers.LocalizePattern("IDS_TXT_POPUP_FINAL_RESULT_LOW");
            }
            else if (levelReached <= 7)
            {
                textBuyTime.text = Helpers.LocalizePattern("IDS_TXT_POPUP_FINAL_RESULT_MID");
            }
            else if (levelReached <= 10)
            {
                textBuyTime.text = Helpers.LocalizePattern("IDS_TXT_POPUP_FINAL_RESULT_HIGH");
            }
        }
        else
        {
            // Outside the final, disabling these components stops Unity from calling their Update
            // while the cheat offer is shown. BuzzManager is null-checked first.
            GameManager.Instance.enabled = false;
            if (BuzzManager.Instance != null) BuzzManager.Instance.enabled = false;
            VersionCheat.SetActive(true);
        }

        // Costs use the one-based round, so CurrentRound 0 passes 1. The values are kept in fields
        // because the handlers compare the balance against them, not against the labels.
        continueCostValue = GameGlobals.ContinueGameCheatCost(RoundsManager.Instance.CurrentRound + 1);
        restartCostValue = GameGlobals.RestartGameCheatCost(RoundsManager.Instance.CurrentRound + 1);
        // Set Cost
        continueCostLabel.text = continueCostValue.ToString();
        restartCostLabel.text = restartCostValue.ToString();
    }

    protected override void OnShow()
    {
        base.OnShow();
        if (SoundsManager.Instance.isSoundOn) AudioSource.PlayClipAtPoint(PopupManager.warningSound, Vector3.zero);
    }

    public void GAMEOVER_RestartGame()
    {
        if (TokenManager.Instance.GetTokens >= restartCostValue)
        {
            TokenManager.Instance.AddTokens(-restartCostValue);
            // Runs only after the restart cost has been deducted. RestartRound is called right
            // away, without waiting for a callback.
            RoundsManager.Instance.RestartRound(false);
        }
        else
        {
            // FillPopup must come before ShowPopup, because OutOfCoinsPopup's OnShow reads the
            // stored cost through CheckShop.
            PopupManager.Instance.GetPopup<OutOfCoinsPopup>().FillPopup(restartCostValue);
            PopupManager.Instance.ShowPopup<OutOfCoinsPopup>();
        }
    }
    
    public void GAMEOVER_Exit()
    {
        // analytics
        if (RoundsManager.Instance.CurrentRound == 0)
        {
            // Sent only when CurrentRound is 0. The checks below cover rounds 1 and 2, and any
            // other round sends no hit.
            ATInternet.Instance.HitClick("jouer::classique::manche1::resessayer");
        }
        if (RoundsManager.Instance.CurrentRound == 1)
        {
            ATInternet.Instance.HitClick("jouer::classique::manche2::resessayer");
        }
        if (RoundsManager.Instance.CurrentRound == 2)
        {
            ATInternet.Instance.HitClick("jouer::classique::manche3::resessayer");
        }

        // The game manager animates out first, then Ok closes this popup.
        GameManager.Instance.AnimateAndExit();

        this.Ok();
    }

    /// <summary>
    /// The flag blocks double taps while the token deduction completes; it is reset in the success
    /// callback and on the out-of-coins path.
    /// </summary>
    public void GAMEOVER_ContinueGame()
    {
        if (alreadyClicked) return;
        alreadyClicked = true;
        
        // analytics
        if (RoundsManager.Instance.CurrentRound == 0)
        {
            // Analytics is sent before the balance check, so it fires even when the player then
            // lands on the out-of-coins popup.
            ATInternet.Instance.HitClick("jouer::classique::manche1::continuer");
        }
        if (RoundsManager.Instance.CurrentRound == 1)
        {
            ATInternet.Instance.HitClick("jouer::classique::manche2::continuer");
        }
        if (RoundsManager.Instance.CurrentRound == 2)
        {
            ATInternet.Instance.HitClick("jouer::classique::manche3::continuer");
        }
        
        if (TokenManager.Instance.GetTokens >= continueCostValue)
        {
            // PlayerIsCheating is set, and the popup closed with Ok, only once TokenManager
            // invokes this completion callback.
            TokenManager.Instance.AddTokens(-continueCostValue, null, () =>
                {
                    alreadyClicked = false;
                    ResultScreenModeTV.PlayerIsCheating = true;
                    this.Ok();
                });
            
            
        }
        else
        {
            alreadyClicked = false;
            PopupManager.Instance.GetPopup<OutOfCoinsPopup>().FillPopup(continueCostValue);
            PopupManager.Instance.ShowPopup<OutOfCoinsPopup>();
        }
    }

    public void GAMEOVER_BuyTime()
    {
        ATInternet.Instance.HitClick("jouer::classique::manche4::temps-sup");
        // Buys product 0, the same product whose price FillPopup shows. If the purchase fails,
        // nothing happens and the popup stays open.
        PurchaseManager.Instance.BuyRequest(0, (bool iAPResult) =>
        {
            if (iAPResult)
            {
                string eventName = "Classic_Cheat_More_Time_Buy";
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("Difficulty_Played", GameGlobals.currentDifficulty.ToString());

                // Two separate events are logged, each with its own fresh parameter dictionary.
                Flurry.LogEvent(eventName, parameters);

                string eventName1 = "IAP_Time_Extension";
                parameters = new Dictionary<string, string>();
                parameters.Add("Player_Lvl", Assets.Scripts.GamePlay.Globals.ProfileManager.Instance.GetRank.ToString());
                Flurry.LogEvent(eventName1, parameters);
                Yes();
            }
        }, false, AllopassType.SMS);
    }
}
}
