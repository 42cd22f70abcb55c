/*
 * Builds the result screen for the classic game mode. Awake reads the replay cost and sets the win
 * flag. It fills the named labels with the ladder level and token reward and tints the
 * backgrounds. It also credits the tokens and records achievements before it notifies
 * ResultScreenManager. Afterwards the buttons let the player replay if the token balance covers
 * the cost, or share the reached level on Facebook.
 */
using UnityEngine;
using System;
using System.Linq;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.GamePlay.Scoring;
using Assets.Scripts.Menus.Popups;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Entities;
using System.Collections.Generic;
using Assets.Scripts.Common;

public class ResultScreenModeTVFinal : MonoBehaviour
{
    public ResultScreenManager resultScreenManager;
    private int replayGameCost = 100;

    private bool buttonInteracted;

    void Awake()
    {
		// Falls back to 100 when the parameter "cost_game_TVshow" has no value.
		replayGameCost = ParametersManager.Instance.getInt("cost_game_TVshow", 100);

        // Prepare Result for game
        ResultScreenManager.isWin = ScoreManager.Instance.FinalsLadderReached == 10;

        // Content is prepared before AfterAchievements so the achievement increments made inside
        // PrepareContent are counted before the manager is notified.
        PrepareContent();

        AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_23", 1);
        resultScreenManager.AfterAchievements();

        ATInternet.Instance.HitTag("jouer::classique::manche4::resultats-classique", null, null, null, null);
    }

    void PrepareContent()
    {
        // Searches inactive children too. First throws if a named widget is missing.
        var totalLevelReached =
            GetComponentsInChildren<UILabel>(true).First(x => x.name == "LEVELREACHED");
        var totalTokensGained =
            GetComponentsInChildren<UILabel>(true).First(x => x.name == "GAINVALUETOKENS");
        var backgroundColorTop =
            GetComponentsInChildren<UISprite>(true).First(x => x.name == "TokenGainedBG");
        var backgroundColorDown =
            GetComponentsInChildren<UISprite>(true).First(x => x.name == "LevelReachedBG");

        var levelReached = ScoreManager.Instance.FinalsLadderReached;
        // The token reward and both background colours come from the reached ladder level.
        // Reaching level 10 also counts HARRY_ACHI_22, the same level that sets isWin.
        var tokensValues = ScoreManager.Instance.GetFinalsLadderTokensValue(levelReached);

        if(levelReached == 10)
        {
            AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_22", 1);
        }

        // for all modes:
        if (!RoundsManager.Instance.ThereWasCheating && GameGlobals.currentDifficulty == Difficulty.Hard)
        {
            AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_24", 1);
        }

        totalLevelReached.text = levelReached.ToString();
        totalTokensGained.text = tokensValues.ToString();
        backgroundColorTop.color = ScoreManager.Instance.GetFinalsLadderColor(levelReached);
        backgroundColorDown.color = ScoreManager.Instance.GetFinalsLadderColor(levelReached);

        // Credits the earned tokens with a no-op completion callback.
        TokenManager.Instance.AddTokens(tokensValues, null, () => { });
    }

    public void StartAnimation(Action onEndAnimationScreen)
    {
        // Calls the callback at once, with no animation.
        if (onEndAnimationScreen != null)
            onEndAnimationScreen();
    }

    public void ShowButton()
    {
        transform.FindChild("Buttons").gameObject.SetActive(true);
    }

    public void ReplayGameClicked()
    {
        // buttonInteracted blocks a second press. It is cleared again only when the balance is too
        // low, so the button works after the popup.
        if (buttonInteracted)
            return;

        buttonInteracted = true;
        // Only compares the balance with replayGameCost, then restarts through
        // InitialiseGame(false). For example, with a cost of 100 and 80 tokens, the out-of-coins
        // popup shows 100 instead.
        if (TokenManager.Instance.GetTokens >= replayGameCost)
        {
            Flurry.LogEvent("Classic_New_Game", new Dictionary<string, string> { { "Difficulty_Played", GameGlobals.currentDifficulty.ToString() } });
            RoundsManager.Instance.InitialiseGame(false);
        }
        else
        {
            buttonInteracted = false;
            PopupManager.Instance.GetPopup<OutOfCoinsPopup>().FillPopup(replayGameCost);
            PopupManager.Instance.ShowPopup<OutOfCoinsPopup>();
        }
    }

    public void Facebook()
    {
        // When the player is not logged in, it logs in first and shares only if that login
        // succeeds.
        SocialFramework.Instance.IsLoginToFacebook((isSuccessIsLogin) =>
        {
            if (isSuccessIsLogin)
            {
                HandleFacebook();
            }
            else
            {
                SocialFramework.Instance.Login((isSuccessLogin) =>
                {
                    if (isSuccessLogin)
                    {
                        HandleFacebook();
                    }
                });
            }
        });
    }

    void HandleFacebook()
    {
        ATInternet.Instance.HitClick("jouer::classique::partage-fb");

        PopupManager.Instance.ShowPopup<LoadingPopup>();

        SocialFramework.Instance.Post(Helpers.LocalizePattern("IDS_TXT_FACEBOOK_PUBLISH_CLASSIC_END_TITLE"), Helpers.LocalizePattern("IDS_TXT_FACEBOOK_PUBLISH_CLASSIC_END_DESC", ScoreManager.Instance.FinalsLadderReached), (isSuccessPost) =>
        {
            // The loading popup hides whether the post succeeds or not.
            PopupManager.Instance.GetPopup<LoadingPopup>().Hide();

            if (isSuccessPost)
            {
                 Flurry.LogEvent("FB_Share_Classic_Result", new Dictionary<string, string> { { "Difficulty_Played", GameGlobals.currentDifficulty.ToString() } });

                // Hides the share button after a successful post, so the result cannot be posted
                // again from this screen.
                transform.FindChild("Buttons").FindChild("ButtonFacebook").gameObject.SetActive(false);
            }
        });
    }
}
