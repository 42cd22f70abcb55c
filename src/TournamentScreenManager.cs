/*
 * Builds the tournament round-selection screen from the running tournament's progress.
 * PrepareScreen collects the score and time of up to four played rounds, pads missing rounds with
 * zeros once the tournament has ended, and uses the count to set each round button to blocked,
 * ready or inactive, to choose which unlock-cost panel shows, and to fill the ranking, score and
 * time panels. Start adds one-time tutorial popups and, when showPopup is set, a round-end popup
 * chosen by the current round. Update handles the back key and, once the countdown is negative,
 * shows the end banner. Round buttons run through HandleTutoFlow first.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.Tools;
using Assets.Scripts.GamePlay;

public class TournamentScreenManager : MonoBehaviour
{

	public ButtonTournamentMenu M1;
	public ButtonTournamentMenu M2;
	public ButtonTournamentMenu M3;
	public ButtonTournamentMenu M4;
	public GameObject UnlockPanelWidget_1;
	public GameObject UnlockPanelWidget_2;
	public UISprite Slider;
	public GameObject InfoPanel_Ranking;
	public GameObject InfoPanel_Score;
	public GameObject InfoPanel_Time;

	int costUnlockPanel_1;
	int costUnlockPanel_2;
	/// <summary>
	/// Static, so the values outlive the scene. PrepareScreen recomputes both before they are read.
	/// </summary>
	private static bool IsPanelUnlock_1;
	private static bool IsPanelUnlock_2;

	// Screen countdown
	public UILabel blackBandLabel;
	private bool playedSlideAnim = true;

	/// <summary>
	/// Start consumes this flag and clears it, so the round-end popup appears only on the first
	/// Start after it is set.
	/// </summary>
	public static bool showPopup = false;

	// Use this for initialization
	void Start()
	{
		ATInternet.Instance.HitTag("jouer::competition::selection-round");
		CheckForNotificationToBonusRound();
		costUnlockPanel_1 = ParametersManager.Instance.getInt("cost_game_tournament", 0);
		costUnlockPanel_2 = ParametersManager.Instance.getInt("cost_game_tournamentBonus", 0);
		PrepareScreen();
        
        if (!ES.Load<bool>("displayTournamentTuto", false))
        {
            ES.Save("displayTournamentTuto", true);
			HelpPopup hp = PopupManager.Instance.GetPopup<HelpPopup>();
			hp.FillPopup(new string[] { "IDS_TXT_POPUP_HELP_TUTORIAL_9_TITLE".LocalizePattern(), "IDS_TXT_POPUP_HELP_TUTORIAL_9_DESC".LocalizePattern(), "step_9_03", "IDS_BTN_POPUP_HELP_TUTORIAL_9_OK".LocalizePattern() });

			PopupManager.Instance.ShowPopup<HelpPopup>(null, null, null);
        }

		if (!showPopup)
			return;

		showPopup = false;

		// In round 3, the first visit shows the round-3 tutorial and records it in the profile.
		// Later visits show the round-end popup instead.
		if (RoundsManager.Instance.CurrentRound == 3)
		{
			if (!ServiceManager.Instance.DecodeBool(ProfileManager.Instance.ProfileHashtable, "displayTournamentRound3Tuto"))
			{
				ProfileManager.Instance.UpdateProfileKeyValue(new KeyValue("displayTournamentRound3Tuto", true.ToString()), null);
				HelpPopup hp = PopupManager.Instance.GetPopup<HelpPopup>();
				hp.FillPopup(new string[] { "IDS_TXT_POPUP_HELP_TUTORIAL_10_TITLE".LocalizePattern(), "IDS_TXT_POPUP_HELP_TUTORIAL_10_DESC".LocalizePattern(), "step_10_03", "IDS_BTN_POPUP_HELP_TUTORIAL_10_OK".LocalizePattern() });

				PopupManager.Instance.ShowPopup<HelpPopup>(null, null, null);
            } else {
				EndTournamentRoundPopup etrp = PopupManager.Instance.GetPopup<EndTournamentRoundPopup>();
				etrp.FillPopup(false);
				PopupManager.Instance.ShowPopup<EndTournamentRoundPopup>(null, null, null);
            }
		} else if (RoundsManager.Instance.CurrentRound == 4)
		{
			EndTournamentRoundPopup etrp = PopupManager.Instance.GetPopup<EndTournamentRoundPopup>();
			// true marks the popup for the fourth round, where round 3 passes false.
			etrp.FillPopup(true);
			PopupManager.Instance.ShowPopup<EndTournamentRoundPopup>(null, null, null);
		}
	}

	void CheckForNotificationToBonusRound() {
		if (NetworkManager.Instance.CurrentlyRunningTournamentProgress.CurrentRound == 3)
		{
			// Falls back to 25 tokens here, while Start falls back to 0 for the same key.
			int tokensNeeded = ParametersManager.Instance.getInt("cost_game_tournamentBonus", 25);
			int deltaTokenNeeded = tokensNeeded - TokenManager.Instance.GetTokens;

			System.DateTime expectedTime = System.DateTime.Now + new System.TimeSpan(0, 0, TokenManager.Instance.GetTokensInterval*deltaTokenNeeded);

			// A notification is requested only when the player holds fewer tokens than the bonus
			// round costs. For example, a cost of 25 with 10 tokens gives 15 missing.
			if (deltaTokenNeeded > 0)
				NetworkManager.Instance.SendNotificationIfGameIsPaused = true;
		}
	}

	void Update()
	{
		// Back key
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (PopupManager.Instance.HasActivePopups())
			{
				PopupManager.Instance.HideCurrentPopup();
			}
			else if (!IntroOutroAnimation.AnimationBeingPlayed)
			{
				Back();
			}
		}

		// Tournament countdown over
		if (GameGlobals.TournamentTimeLeft.Ticks < 0)
		{
			blackBandLabel.transform.parent.gameObject.SetActive(true);
            // If PrepareScreen hid the banner because the tournament was still running at load,
            // its animation position is restored the first time it reappears. playedSlideAnim then
            // stops this from repeating.
            if (!playedSlideAnim)
            {
                Debug.Log("REVERTING TO POS");
                blackBandLabel.transform.parent.GetComponent<IntroOutroAnimationEntry>().RevertToStoredPosition();
            }
			playedSlideAnim = true;

			// The time left is negative here, so the sum gives the cooldown still remaining. For
			// example, a 48 h cooldown with -2 h left shows 46 h.
			blackBandLabel.text = "IDS_TXT_TOURNAMENT_OVER".LocalizePattern(NetworkManager.Instance.CurrentlyRunningTournament.EndTime.ToString("dd/MM/yyyy"),
																			GameGlobals.BigTimeToString(GameGlobals.TournamentCooldownDuration + GameGlobals.TournamentTimeLeft));
		}
	}

	private void PrepareScreen()
	{
		List<int> listPoints = new List<int>();
		int timeSum = 0;
		for (int i = 0; i < 4; i++)
		{
			// Reads at most four rounds, which keeps the count within the four button cases below.
			if (NetworkManager.Instance.CurrentlyRunningTournamentProgress.ListOfRounds.Count > i)
			{
				listPoints.Add(NetworkManager.Instance.CurrentlyRunningTournamentProgress.ListOfRounds[i].Score);
				timeSum += NetworkManager.Instance.CurrentlyRunningTournamentProgress.ListOfRounds[i].TimeMS;
			}
		}

		// If the tournament is over, draw missing rounds with zero points
		if (GameGlobals.TournamentTimeLeft.Ticks < 0)
		{
			// Padding to four blocks every button and shows 0 for unplayed rounds.
			while (listPoints.Count < 4)
				listPoints.Add(0);
		} else { // If the tournament is still running, ensure the label and black band are not displayed
			playedSlideAnim = false;
			blackBandLabel.transform.parent.gameObject.SetActive(false);
		}

		// Panel 1 (normal cost) shows only before any round is played. Panel 2 (bonus cost) shows
		// only after exactly three rounds.
		IsPanelUnlock_1 = listPoints.Count == 0; 
		IsPanelUnlock_2 = listPoints.Count == 3;

		string time = Utils.StringToHarryTime(timeSum);

		int positionInRank = NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardRank;
		// Always false here, so the ranking arrow is always red.
		bool isUp = false;

		PreparePanels();
		PrepareButtons(listPoints);

		// With no rounds played, the rank and score show dashes and the time shows "-".
		if (IsPanelUnlock_1)
		{
			PrepareStats(string.Empty, isUp, string.Empty, "-");
		}
		else
		{
			PrepareStats(positionInRank.ToString(), isUp, listPoints.SumAll(x => x).ToString(), time);
		}

	}

	void PrepareStats(string positionInRank, bool isUp, string score, string time) {

		InfoPanel_Ranking.transform.FindChild("Number").GetComponent<UILabel>().text = positionInRank; 

		// An empty rank shows a dash in a larger font. Ranks 1, 2 and 3 get their own ordinal
		// suffix key, and every other rank shares one key.
		if (positionInRank == string.Empty)
		{
			UILabel lb = InfoPanel_Ranking.transform.FindChild("th").GetComponent<UILabel>();
			lb.text = "-";
			lb.transform.localScale = new Vector3(50, 53, 1);
		}
		else if (positionInRank == "1")
		{
			InfoPanel_Ranking.transform.FindChild("th").GetComponent<UILabel>().text = "IDS_TXT_RANKING_MY_RANK_FIRST".LocalizePattern();
		}
		else if (positionInRank == "2")
		{
			InfoPanel_Ranking.transform.FindChild("th").GetComponent<UILabel>().text = "IDS_TXT_RANKING_MY_RANK_SECOND".LocalizePattern();
		}
		else if (positionInRank == "3")
		{
			InfoPanel_Ranking.transform.FindChild("th").GetComponent<UILabel>().text = "IDS_TXT_RANKING_MY_RANK_THIRD".LocalizePattern();
		}
		else
		{
			InfoPanel_Ranking.transform.FindChild("th").GetComponent<UILabel>().text = "IDS_TXT_RANKING_MY_RANK_OTHER".LocalizePattern();
		}

		if (isUp)
		{
			InfoPanel_Ranking.transform.FindChild("Indicator").GetComponent<UISprite>().spriteName = "gree_arrow";
		}
		else
		{
			InfoPanel_Ranking.transform.FindChild("Indicator").GetComponent<UISprite>().spriteName = "red_arrow";
		}

		InfoPanel_Score.transform.FindChild("Number").GetComponent<UILabel>().text = score;

		if (score == string.Empty)
		{
			UILabel lb = InfoPanel_Score.transform.FindChild("pts").GetComponent<UILabel>();
			// Disabling UILocalize stops it from overwriting the dash with the localized unit
			// text.
			lb.GetComponent<UILocalize>().enabled = false;
			lb.text = "-";
			lb.transform.localScale = new Vector3(50, 53, 1);
			lb.transform.localPosition = new Vector3(192, 1, 0);
		}

		InfoPanel_Time.transform.FindChild("Number").GetComponent<UILabel>().text = time;

	}

	private void PreparePanels()
	{
		UnlockPanelWidget_1.GetComponentInChildren<UILabel>().text = costUnlockPanel_1.ToString();

		// This tests the active state before the SetActive calls below, so the cost is written
		// only if the widget was already active.
		if (UnlockPanelWidget_2.activeSelf)
		{
			UnlockPanelWidget_2.GetComponentInChildren<UILabel>().text = costUnlockPanel_2.ToString();
		}

		UnlockPanelWidget_1.SetActive(IsPanelUnlock_1);
		UnlockPanelWidget_2.SetActive(IsPanelUnlock_2);
	}

	private void PrepareButtons(List<int> listPoints)
	{
		// With n rounds played, the first n buttons show their points and are blocked, button n+1
		// becomes ready, and the rest are inactive. The slider width grows with n (380, 574, 776,
		// 990) and is hidden when n is 0.
		if (listPoints.Count == 0)
		{
			M1.Ready();
			M2.Inactive();
			M3.Inactive();
			M4.Inactive();
			Slider.gameObject.SetActive(false);

		}
		else if (listPoints.Count == 1)
		{
			M1.SetPoints(listPoints[0]);
			M1.Block();
			M2.Ready();
			M3.Inactive();
			M4.Inactive();
			Slider.cachedTransform.localScale = new Vector3(380, 44, 1);
		}
		else if (listPoints.Count == 2)
		{
			M1.SetPoints(listPoints[0]);
			M1.Block();
			M2.SetPoints(listPoints[1]);
			M2.Block();
			M3.Ready();
			M4.Inactive();
			Slider.cachedTransform.localScale = new Vector3(574, 44, 1);
		}
		else if (listPoints.Count == 3)
		{
			M1.SetPoints(listPoints[0]);
			M1.Block();
			M2.SetPoints(listPoints[1]);
			M2.Block();
			M3.SetPoints(listPoints[2]);
			M3.Block();
			M4.Ready();

			Slider.cachedTransform.localScale = new Vector3(776, 44, 1);
		}
		else if (listPoints.Count == 4)
		{
			M1.SetPoints(listPoints[0]);
			M1.Block();
			M2.SetPoints(listPoints[1]);
			M2.Block();
			M3.SetPoints(listPoints[2]);
			M3.Block();
			M4.SetPoints(listPoints[3]);
			M4.Block();

			Slider.cachedTransform.localScale = new Vector3(990, 44, 1);
		}
	}


    /// <summary>
    /// Runs callback at once if the token tutorial flag is already set in the profile. Otherwise it
    /// sets the flag first, shows the tutorial, and runs callback from the popup's first callback.
    /// </summary>
    void HandleTutoFlow(System.Action callback)
    {
        if (!ServiceManager.Instance.DecodeBool(ProfileManager.Instance.ProfileHashtable, "displayTokenTuto"))
        {
            ProfileManager.Instance.UpdateProfileKeyValue(new KeyValue("displayTokenTuto", true.ToString()), null);
			HelpPopup hp = PopupManager.Instance.GetPopup<HelpPopup>();
			hp.FillPopup(new string[] { "IDS_TXT_POPUP_HELP_TUTORIAL_8_1_TITLE".LocalizePattern(), "IDS_TXT_POPUP_HELP_TUTORIAL_8_1_DESC".LocalizePattern(), "step_8_03", "IDS_BTN_POPUP_HELP_TUTORIAL_8_1_OK".LocalizePattern() });
            PopupManager.Instance.ShowPopup<HelpPopup>(() =>
            {
                callback();
            }, null, null);
        } else {
            callback ();
        }
    }

	public void ButtonM1()
	{
        HandleTutoFlow(() =>
        {
		    // Starting the game needs at least the normal tournament cost in tokens. Otherwise the
		    // out-of-coins popup shows that cost.
		    if (TokenManager.Instance.GetTokens >= costUnlockPanel_1)
		    {
			    RoundsManager.Instance.InitialiseGame(false);
		    }
		    else
		    {
		        PopupManager.Instance.GetPopup<OutOfCoinsPopup>().FillPopup(costUnlockPanel_1);
		        PopupManager.Instance.ShowPopup<OutOfCoinsPopup>(null, null, null);
		    }
        });
	}

	public void ButtonM2()
	{
        HandleTutoFlow(()=>{
		    // Rounds 2 and 3 start with InitialiseGame(true) and no token check.
		    RoundsManager.Instance.InitialiseGame(true);
        });
	}

	public void ButtonM3()
	{            
        HandleTutoFlow(()=>{
		    RoundsManager.Instance.InitialiseGame(true);
        });
	}

	public void ButtonM4()
	{
        HandleTutoFlow(()=>{
		    // Same as ButtonM1, but checked against the bonus-round cost.
		    if (TokenManager.Instance.GetTokens >= costUnlockPanel_2)
		    {
			    RoundsManager.Instance.InitialiseGame(false);
		    }
		    else
		    {
		        PopupManager.Instance.GetPopup<OutOfCoinsPopup>().FillPopup(costUnlockPanel_2);
		        PopupManager.Instance.ShowPopup<OutOfCoinsPopup>(null, null, null);
		    }
        });
	}

	public void ButtonLeaderboards()
	{
		ScreenFlowManager.LoadLevel("MenuLeaderboardsTournament", false);
	}

	private void Back()
	{
		ScreenFlowManager.LoadLevel("MenuMain", false);
	}
}
