/*
 * Fills the tournament result screen in Awake. It finds the named labels, reads rank, time, points
 * and correct count from the tournament and stats managers, records achievements and an analytics
 * tag, then writes the texts and sets the rank arrow. ShowButton turns on the button set for the
 * current round. Those buttons either buy the bonus stage with tokens, after a one-time tutorial
 * popup, or open the tournament leaderboard scene.
 */
using UnityEngine;
using System;
using System.Linq;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.Network;
using Assets.Scripts.Menus.Popups;
using Assets.Scripts.GamePlay.Scoring;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.Network.Entities;
using Assets.Scripts.GamePlay;
using Assets.Scripts.Common;

public class ResultScreenModeTournament : MonoBehaviour
{
	int points_val;
	int correct_val;
	int maxCorrect_val;
	int bonusRound_cost;
	int rank_val;
	string time_val;
	
	UILabel Points;
	UILabel Correct;
	UILabel Correct_text;
	UILabel Time;
	UILabel bonusRound_cost_text;
	UILabel Rank;
	UILabel th;
	
	UISprite arrow;
	
	public ResultScreenManager resultScreenManager;

    bool LaunchedBonusStage = false;

	void Awake()
	{
		// Must run first, because every label and the arrow used below are looked up here.
		PrepareContent();

		TournamentEntity tournament = NetworkManager.Instance.CurrentlyRunningTournament;	
		
		rank_val = tournament.LeaderboardRank;
				
		int currentRound = RoundsManager.Instance.CurrentRound;
		
		// The time and points cover the round just played: RoundsManager's round minus one for the
		// time, and TournamentManager's round minus one for the points.
		time_val = GameGlobals.TimeToString(StatsManager.Instance.SumTotalPlayerTimes(RoundsManager.Instance.CurrentRound - 1, true));
		points_val = StatsManager.Instance.CalculatePoints(TournamentManager.Instance.CurrentRound - 1, GameGlobals.currentGameMode);
		maxCorrect_val = GameGlobals.WordsInPrevRound;
		// For round 3 the correct count comes from AwardsPointsManager instead of the stats for
		// the previous round.
		if (currentRound != 3)
			correct_val = StatsManager.Instance.CorrectCount(TournamentManager.Instance.CurrentRound - 1);
		else 
			correct_val = AwardsPointsManager.Instance.Correct;
		
		HandleAchievements();
		HandleStats();
		
		bonusRound_cost = ParametersManager.Instance.getInt("cost_game_tournamentBonus", 25);
		bonusRound_cost_text.text = bonusRound_cost.ToString();
		Rank.text = rank_val.ToString();
		th.text = GameGlobals.OrderNumerator(rank_val);		

		int previousRank = tournament.PreviousLeaderboardRank;
		// A previous rank of 0 becomes Int32.MaxValue, so any rank counts as an improvement. For
		// example, moving from 0 to rank 5 gives a green arrow, and moving from 3 to 5 gives a red
		// one.
		if (previousRank == 0) previousRank = Int32.MaxValue;
		
		// An unchanged rank hides the arrow by setting its alpha to zero.
		if (tournament.LeaderboardRank == tournament.PreviousLeaderboardRank)
			arrow.alpha = 0;
		else if (tournament.LeaderboardRank < previousRank)
			arrow.spriteName = "green_arrow";
		else
			arrow.spriteName = "red_arrow";
		
		if (currentRound != 3)
			Correct_text.text = Helpers.LocalizePattern("IDS_TXT_RESULTS_TOURNAMENT_WORDSFOUND");
		else
			Correct_text.text = Helpers.LocalizePattern("IDS_TXT_RESULTS_TOURNAMENT_STAGEREACHED");
		
		Points.text = points_val.ToString();
		Correct.text = correct_val + "/" + maxCorrect_val;
		Time.text = time_val;
	}

	
	void HandleStats()
	{
        int round = TournamentManager.Instance.CurrentRound;
        ATInternet.Instance.HitTag("jouer::competition::manche" + round + "::resultats-manche" + round, null, null, null, null);
	}

	void HandleAchievements()
	{
		// Uses the round just finished. The block below runs only when TournamentManager's round
		// is 4.
		int currentRound = TournamentManager.Instance.CurrentRound - 1;
		AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_27", 1);
		if (currentRound == 3)
		{
			if (StatsManager.Instance.CorrectCount(currentRound) == 3)
			{
				AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_29", 1);
			}
			AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_28", 1);
			TournamentEntity tournament = NetworkManager.Instance.CurrentlyRunningTournament;
			if (tournament != null)
			{
				// Counts HARRY_ACHI_32 when fewer than five minutes of tournament time remain.
				if (GameGlobals.TournamentTimeLeft.TotalMinutes < 5)
					AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_32", 1);
			}
		}

		// Runs last, so ResultScreenManager is notified after every increment above.
		resultScreenManager.AfterAchievements();
	}

	void PrepareContent()
	{
		UILabel[] labels = GetComponentsInChildren<UILabel>(true);
		arrow = GetComponentsInChildren<UISprite>(true).First(x => x.name == "arrow_rank");
		Rank = labels.First(x => x.name == "Rank");
		th = labels.First(x => x.name == "th");
		Points = labels.First(x => x.name == "Score");
		Correct = labels.First(x => x.name == "Correct");
		Correct_text = labels.First(x => x.name == "Correct_string");
		Time = labels.First(x => x.name == "Time");
		bonusRound_cost_text = labels.First(x => x.name == "CostToken-Replay");
	}
	
	public void StartAnimation(Action onEndAnimationScreen)
	{
		if (onEndAnimationScreen != null)
			onEndAnimationScreen();
	}
	
	public void ShowButton()
	{
		int round = TournamentManager.Instance.CurrentRound;
		Debug.Log("???? MARKING ROUND" + round);
		// Rounds 1 and 2 share one button set. Round 3 and every later round also set
		// TournamentScreenManager.showPopup.
		if (round == 1 || round == 2)
			transform.FindChild("ButtonRound_1_2").gameObject.SetActive(true);
		else if (round == 3)
		{
			transform.FindChild("ButtonRound_3").gameObject.SetActive(true);
			TournamentScreenManager.showPopup = true;
		}
		else
		{
			transform.FindChild("ButtonRound_4").gameObject.SetActive(true);
			TournamentScreenManager.showPopup = true;
		}
	}
    
    void BonusStage()
    {
        // The tutorial shows only while the profile key "displayTournamentRound3Tuto" decodes as
        // false. The key is written as true before the popup opens, so it shows once, and closing
        // the popup launches the stage.
        if (!ServiceManager.Instance.DecodeBool(ProfileManager.Instance.ProfileHashtable, "displayTournamentRound3Tuto"))
        {
            ProfileManager.Instance.UpdateProfileKeyValue(new KeyValue("displayTournamentRound3Tuto", true.ToString()), null);
            PopupManager.Instance.GetPopup<HelpPopup>().FillPopup(new string[4]
            {
                Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TUTORIAL_10_TITLE") ,
                Helpers.LocalizePattern("IDS_TXT_POPUP_HELP_TUTORIAL_10_DESC"),
                "step_10_03",
                Helpers.LocalizePattern("IDS_BTN_POPUP_HELP_TUTORIAL_10_OK")
            });
            PopupManager.Instance.ShowPopup<HelpPopup>(() => LaunchBonusStage());
        }
        else
        {
            LaunchBonusStage();
        }
    }

    void LaunchBonusStage()
    {
        // LaunchedBonusStage blocks a second launch. It is cleared only when the balance is too
        // low, so the player can retry.
        if (LaunchedBonusStage)
            return;
        LaunchedBonusStage = true;

        if (TokenManager.Instance.GetTokens >= bonusRound_cost)
        {
            Debug.Log("GIMMIE DA MONYZ! " + bonusRound_cost);
            // Deducts the cost by adding a negative amount and hands RoundsManager.NextRound to
            // AddTokens as its callback.
            TokenManager.Instance.AddTokens(-bonusRound_cost, null, RoundsManager.Instance.NextRound);
        }
        else
        {
            LaunchedBonusStage = false;
            PopupManager.Instance.GetPopup<OutOfCoinsPopup>().FillPopup(bonusRound_cost);
            PopupManager.Instance.ShowPopup<OutOfCoinsPopup>();
        }
    }

    void OpenLeaderboards()
    {
        MusicResultScreen.Instance.KeepThisSound();
        // Keeps the result music playing and flags the return, so the result screen can tell it is
        // coming back from the leaderboard scene.
        ResultScreenManager.BackFromLeaderboards = true;
        ScreenFlowManager.LoadLevel("MenuLeaderboardsTournament", false);
    }
}
