/*
 * Shows a player's final tournament result and pays the matching token reward. FillPopup must run
 * first: it stores rank and score, picks the reward tier from server parameters, logs one-time
 * rank milestones, and fills the labels and description. The stored reward is granted in OnHide.
 * The stored score and rank feed the share post built in Yes, which logs in first when needed and
 * hides the share button after a successful post.
 */
using System.Collections.Generic;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using UnityEngine;
using Assets.Scripts.Network;

public class EndTournamentPopup : BasePopup
{
    #region MonoBehaviour Variables

    public UISprite arrow;
    public UISprite Description_bg;
    public UILabel Data_label;
    public UILabel Points_label;
    public UILabel Rank_label;
    public UILabel Description_label;
    public UILabel TokensGained_label;
	public UILabel th_label;
	/// <summary>
	/// Set by FillPopup and paid out in OnHide; zero means no reward and also hides the tokens row.
	/// </summary>
	private int tokenReward;
	private int rank;
	private int score;
    #endregion

    public void FillPopup(int rank, int score, string endtime)
    {
        this.rank = rank;
        this.score = score;

        ATInternet.Instance.HitTag("jouer::competition::resultats-competition");

        bool hasWin = false;
        bool noPrize = true;

        // Any rank of 50 or better adds one step to this achievement each time FillPopup runs.
        if (rank <= 50)
        {
            AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_30", 1);
        }

		// Tier sizes are counts, not rank limits. With the defaults 1, 9 and 90, rank 1 gets the
		// first tier, ranks 2 to 10 the second, ranks 11 to 100 the third, and rank 101 or worse
		// gets nothing.
		int rank1 = ParametersManager.Instance.getInt("reward_tournament_finished_top1PlayersCount", 1);
		int rank2 = ParametersManager.Instance.getInt("reward_tournament_finished_top2PlayersCount", 9);
		int rank3 = ParametersManager.Instance.getInt("reward_tournament_finished_top3PlayersCount", 90);

		// Outside the tiers there is no reward.
		tokenReward = 0;
		if (rank <= rank1)
		{
			tokenReward = ParametersManager.Instance.getInt("reward_tournament_finished_top1PlayersTokens", 250);
			noPrize = false;
		}
		else if (rank <= (rank1 + rank2))
		{
			tokenReward = ParametersManager.Instance.getInt("reward_tournament_finished_top2PlayersTokens", 200);
			noPrize = false;
		}
		else if (rank <= (rank1 + rank2 + rank3))
		{
			tokenReward = ParametersManager.Instance.getInt("reward_tournament_finished_top3PlayersTokens", 150);
			noPrize = false;
		}

		HandleStats(rank);



		// The whole parent row is toggled, so no empty reward line stays on screen.
		if (tokenReward == 0)
		{
			TokensGained_label.transform.parent.gameObject.SetActive(false);
		}
		else
		{
			TokensGained_label.transform.parent.gameObject.SetActive(true);
			TokensGained_label.text = tokenReward.ToString();
		}

        Rank_label.text = rank.ToString();
		// Picks the localized ordinal suffix shown next to the rank number; every rank above 3
		// shares one pattern.
		if (rank == 1)
		{
			th_label.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_RANKING_MY_RANK_FIRST");
		}
		else if (rank == 2)
		{
			th_label.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_RANKING_MY_RANK_SECOND");
		}
		else if (rank == 3)
		{
			th_label.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_RANKING_MY_RANK_THIRD");
		}
		else
		{
			th_label.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_RANKING_MY_RANK_OTHER");
		}
        Points_label.text = score.ToString();
        // Runs after the score text is set, since the scale depends on the label's measured width.
        UpdateSizeTitle();

        Data_label.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_END_DESC", endtime);

        if (hasWin)
        {
            arrow.spriteName = "green_arrow";
        }
        else
        {
            arrow.spriteName = "red_arrow";
        }

        // The no-prize text gets a background twice as tall as the prize text (200 against 100).
        if (noPrize)
        {
            Description_label.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_END_NOWIN");
            Description_bg.transform.localScale = new Vector3(824f, 200f, 1f);
        }
        else
        {
            Description_label.text = Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_END_WIN");
            Description_bg.transform.localScale = new Vector3(824f, 100f, 1f);
        }
    }
	/// <summary>
	/// Logs each milestone at most once, with a saved flag as the guard. Because of the else-if, a
	/// rank-1 result whose top-1 flag is already saved falls through and can log the top-100 event.
	/// The first rank-1 result does not set the top-100 flag.
	/// </summary>
	private void HandleStats(int rank)
	{
        if (rank == 1 && !ES.Exists("FLURRY_ONETIME_TOP1"))
        {
            ES.Save("FLURRY_ONETIME_TOP1", true);

            string eventName = "Tournament_Rank_1_Achieved";
            var param = new Dictionary<string, string>();
            param.Add("Player_Lvl", ProfileManager.Instance.GetRank.ToString());
            Flurry.LogEvent(eventName, param);
        }
        else if (rank <= 100 && !ES.Exists("FLURRY_ONETIME_TOP100"))
        {
            ES.Save("FLURRY_ONETIME_TOP100", true);

            string eventName = "Tournament_Rank_100_Achieved";
            var param = new Dictionary<string, string>();
            param.Add("Player_Lvl", ProfileManager.Instance.GetRank.ToString());
            Flurry.LogEvent(eventName, param);
		}
	}

    /// <summary>
    /// Tokens are granted here, so any way of closing the popup pays the reward; the share button a
    /// post hid is shown again for the next result.
    /// </summary>
    protected override void OnHide()
    {
		if (tokenReward > 0)
		{
			// The callback is empty, so nothing here waits on or checks the result of the grant.
			TokenManager.Instance.AddTokens(tokenReward, null, delegate { });
		}
        transform.FindChild("ButtonFB").gameObject.SetActive(true);
        base.OnHide();
	}

    /// <summary>
    /// Buckets the stored tournament rank for the share event. For example, rank 250 fails the
    /// first test and returns Rank_500, and any rank of 100 or less gives Rank_100.
    /// </summary>
    private string GetRank()
    {
        int rank = this.rank;
        if(rank <= 100)
        {
            return "Rank_100";
        }
        else if(rank <= 500)
        {
            return "Rank_500";
        }
        else if (rank <= 1000)
        {
            return "Rank_1000";
        }
        else 
        {
            return "Rank_over1000";
        }
    }

    /// <summary>
    /// Shrinks the score label proportionally once its relative width reaches 1.6. A width of 3.2
    /// gives half the base scale, (89, 98, 0.5).
    /// </summary>
    private void UpdateSizeTitle()
    {
        float maxWidth = 1.6f;
        Vector3 startValue = new Vector3(178, 196, 1);
        if (Points_label.relativeSize.x < maxWidth)
        {
            Points_label.transform.localScale = startValue;
        }
        else
        {
            Points_label.transform.localScale = startValue * (maxWidth / Points_label.relativeSize.x);
        }
    }

    #region Popup overide

    /// <summary>
    /// Shares the result. If already logged in it posts directly; otherwise it logs in and posts
    /// only when login succeeds. A loading popup covers each post and is hidden whatever the
    /// outcome. Only a successful post logs the share event and hides the share button, which
    /// OnHide shows again.
    /// </summary>
    public override void Yes()
    {
        SocialFramework.Instance.IsLoginToFacebook(isSuccessIsLogin =>
        {
            if (isSuccessIsLogin)
            {
				ATInternet.Instance.HitClick("jouer::competition::partage-fb");
                PopupManager.Instance.ShowPopup<LoadingPopup>();


                SocialFramework.Instance.Post(
                    Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_FACEBOOK_PUBLISH_TOURNAMENT_END_TITLE"),
                    Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_FACEBOOK_PUBLISH_TOURNAMENT_END_DESC", score, rank),
                        isSuccessPost =>
                        {
                            PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
                            if (isSuccessPost)
                            {
                                string eventName = "FB_Share_Tournament_Result";
                                var param = new Dictionary<string, string>();
                                param.Add("Player_Lvl", GetRank());
                                Flurry.LogEvent(eventName, param);
                                transform.FindChild("ButtonFB").gameObject.SetActive(false);
                            }
                        });
            }
            else
            {
                SocialFramework.Instance.Login(isSuccessLogin =>
                {
                    // This click is recorded once the login attempt finishes, whether it succeeded
                    // or not.
                    ATInternet.Instance.HitClick("jouer::competition::partage-fb");
                    if (isSuccessLogin)
                    {
                        PopupManager.Instance.ShowPopup<LoadingPopup>();
                        SocialFramework.Instance.Post(
                            Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_FACEBOOK_PUBLISH_TOURNAMENT_END_TITLE"),
                            Assets.Scripts.GamePlay.Globals.Helpers.LocalizePattern("IDS_TXT_FACEBOOK_PUBLISH_TOURNAMENT_END_DESC", score, rank),
                                isSuccessPost =>
                                {
                                    PopupManager.Instance.GetPopup<LoadingPopup>().Hide();

                                    if (isSuccessPost)
                                    {
                                        string eventName = "FB_Share_Tournament_Result";
                                        var param = new Dictionary<string, string>();
                                        param.Add("Player_Lvl", GetRank());
                                        Flurry.LogEvent(eventName, param);
                                        transform.FindChild("ButtonFB").gameObject.SetActive(false);
                                    }
                                });
                    }
                });  
            }
        });
    }

    #endregion
}
