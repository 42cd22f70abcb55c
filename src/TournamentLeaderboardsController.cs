/*
 * Shows a tournament leaderboard as a scrolling list of rows, loaded in windows of up to 50 scores
 * and capped at the first 100 ranks. Start gets the score count and opens a window centred on the
 * player's rank. Update loads another window when the list nears either edge, first trimming the
 * far side back to 50 rows. Each load fetches scores, fills in missing names, fetches profiles and
 * then builds the rows. The duringReloading flag is set for the whole load and blocks other loads
 * and tab switches until PopulateLeaderboard clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.Network.Entities;
using UnityEngine;

public class TournamentLeaderboardsController : MonoBehaviour
{
	/// <summary>
	/// StartReload clamps each request's end to this, and Start clamps totalScores to it.
	/// </summary>
	private const int MAX_ENTITY_LEADERBOARD = 100;

	public LeaderboardEntry entryPrefab;

	public UIPanel entriesRoot;

	private bool duringReloading;

	private List<LeaderboardEntry> leaderboardEntries = new List<LeaderboardEntry>();

	private int totalScores;

	/// <summary>
	/// Set to minus the offset of a fresh load, so that load's first row sits at y 0 and rows
	/// prepended later get positive y.
	/// </summary>
	private int startingOffsetCompensator;

	private int BATCH_SIZE = 50;

	/// <summary>
	/// Zero-based position of the first loaded score.
	/// </summary>
	private int leaderboardsOffset;

	public UISprite friendsTab;

	public UISprite globalTab;

	private bool currentIsFriend;

	private bool firstConnection = true;

	public UILabel foreverAlone;

	public GameObject FBButton;

	/// <summary>
	/// Null unless ScrollTop or ScrollBottom set it; the next populate then scrolls to the top or
	/// the end and clears it.
	/// </summary>
	private bool? reloadFocusIsTop;

	/// <summary>
	/// Counted down every frame in Update; Scroll moves the spring only once this is at or below
	/// zero.
	/// </summary>
	private int scrollCooldown;

	public static string[] bronzeFixNames = new string[] { "Greg", "Ned", "Tom", "Malcolm", "Walt", "Antonia", "Marcel", "Jonah", "Edmund", "Mervin", "Martin", "Ike", "Raul", "Ricky", "Rueben", "Dorsey", "Oscar", "Elliot", "Jon", "Edwin", "Paul", "Rhett", "Kim", "Sanford", "Stanton" };

	private int alignSkipCounter = 10;

	private int frameCounter;

	/// <summary>
	/// Seconds left before Update may start another edge load; each edge load resets it to 3.
	/// </summary>
	private float scrollRefreshCooldown;

	private void Reload(int center)
	{
		UnloadAll();
		// Example: centre 30 gives offset 5 and StartReload(5, 55), which requests 50 scores
		// starting at 5.
		leaderboardsOffset = Mathf.Max(center - BATCH_SIZE / 2, 0);
		startingOffsetCompensator = -leaderboardsOffset;
		Debug.Log("center:" + center + " " + leaderboardsOffset + " :-: " + (leaderboardsOffset + BATCH_SIZE));
		StartReload(leaderboardsOffset, leaderboardsOffset + BATCH_SIZE);
	}

	private void Reload(bool addingToTop)
	{
		scrollRefreshCooldown = 3f;
		int start;
		int end;
		if (addingToTop)
		{
			start = Mathf.Max(leaderboardsOffset - BATCH_SIZE, 0);
			end = leaderboardsOffset;
		}
		else
		{
			start = leaderboardsOffset + leaderboardEntries.Count;
			end = leaderboardsOffset + leaderboardEntries.Count + BATCH_SIZE;
		}
		// For a top load the offset moves to start here, so PopulateLeaderboard numbers the new
		// rows from start. For a bottom load start is never below the offset, so the offset stays.
		leaderboardsOffset = Mathf.Min(start, leaderboardsOffset);
		// At offset 0 a top load gives start and end both 0, so there is nothing above to fetch.
		if (duringReloading || start == end)
		{
			return;
		}
		if (end < 0 || start >= totalScores)
		{
			return;
		}
		if (addingToTop && leaderboardsOffset < start)
		{
			return;
		}
		if (!addingToTop && leaderboardsOffset + leaderboardEntries.Count > end)
		{
			return;
		}
		// Trims the opposite side down to BATCH_SIZE rows. Removing from the top advances the
		// offset, so offset plus row count still equals the start of a bottom load.
		UnloadPart(!addingToTop);
		StartReload(start, end, addingToTop);
	}

	private void StartReload(int start, int end, bool addToTop = false)
	{
		// End becomes inclusive and at most 99. Example: start 75, end 125 gives end 99 and a
		// request for 25 scores starting at 75.
		end = ((end <= MAX_ENTITY_LEADERBOARD) ? end : MAX_ENTITY_LEADERBOARD);
		end--;
		Debug.Log("STARTING RELOAD: " + start + "-" + end + "  leaderboardsOffset: " + leaderboardsOffset);
		duringReloading = true;
		PopupManager.Instance.ShowPopup<LoadingPopup>();
		NetworkManager.Instance.GetTournamentLeaderboardScores(delegate(List<Score> _listOfScores)
		{
			// Counts only friend results with more than one score.
			if (currentIsFriend && _listOfScores != null && _listOfScores.Count > 1)
			{
				AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_31");
			}
			// A failed request gives no list; IDs are compared without their hyphens, as
			// PopulateLeaderboard does.
			foreverAlone.gameObject.SetActive(currentIsFriend && _listOfScores != null && _listOfScores.Count((Score x) => x.AccountID.Replace("-", string.Empty) != ServiceManager.Instance.CurrentSession.AccountID) == 0);
			if (_listOfScores == null || _listOfScores.Count == 0)
			{
				PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
				duringReloading = false;
				// With nothing loaded on the global board, the view falls back to the top window,
				// unless that was the window asked.
				if (!currentIsFriend && start > 0 && entriesRoot.transform.GetChildCount() == 0)
				{
					ScrollTop();
				}
			}
			else
			{
				// The list is kept on the running tournament; PopulateLeaderboard later strips
				// hyphens from these same Score objects.
				NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardScores = _listOfScores;
				string[] accountIDs = new string[_listOfScores.Count];
				for (int i = 0; i < _listOfScores.Count; i++)
				{
					// Empty names and one fixed placeholder name are replaced: the player's own
					// score gets the profile name, any other score gets a random name.
					if (_listOfScores[i].AccountName == null || _listOfScores[i].AccountName == string.Empty || _listOfScores[i].AccountName == "Invit�_Harry")
					{
						if (_listOfScores[i].AccountID == ProfileManager.Instance.GetAccountID)
						{
							_listOfScores[i].AccountName = GameGlobals.playerProfile.PlayerInfo.Name;
						}
						else
						{
							// Random.Range with int bounds excludes the maximum, so only the first
							// 23 names can be picked.
							_listOfScores[i].AccountName = bronzeFixNames[global::UnityEngine.Random.Range(0, bronzeFixNames.Length - 2)];
						}
					}
					accountIDs[i] = _listOfScores[i].AccountID;
				}
				// Second request: picture and level are copied only for IDs the profile dictionary
				// contains. duringReloading stays set until PopulateLeaderboard runs.
				NetworkManager.Instance.GetLeaderboardsProfiles(accountIDs, delegate(Dictionary<string, LeaderboardProfileEntity> _profiles)
				{
					for (int j = 0; j < _listOfScores.Count; j++)
					{
						if (_profiles.ContainsKey(_listOfScores[j].AccountID))
						{
							_listOfScores[j].Picture = _profiles[_listOfScores[j].AccountID].Picture;
							_listOfScores[j].Level = _profiles[_listOfScores[j].AccountID].Level;
						}
					}
					PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
					PopulateLeaderboard(_listOfScores, addToTop);
				}, null);
			}
		}, end - start + 1, start, currentIsFriend);
	}

	private void Start()
	{
		// int.MaxValue is treated as rank 0. Until the count arrives, totalScores is the rank plus
		// one batch.
		int playerRank = NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardRank;
		if (playerRank == int.MaxValue)
		{
			playerRank = 0;
		}
		totalScores = playerRank + BATCH_SIZE;
		ATInternet.Instance.HitTag("jouer::competition::classement-competition");
		LeaderboardServices.GetLeaderboardsScoresCount(delegate(object s, GetLeaderboardsScoreCountEventArgs e)
		{
			totalScores = ((e.ScoreCount <= MAX_ENTITY_LEADERBOARD) ? e.ScoreCount : MAX_ENTITY_LEADERBOARD);
			// Example: rank 80 gives offset 55; the end of 105 is clamped to 100, so 45 scores are
			// requested. A rank above 100 loads the top instead.
			Reload((playerRank <= MAX_ENTITY_LEADERBOARD) ? playerRank : 0);
		}, null, NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardID);
	}

	public void LoadGlobal()
	{
		if (!duringReloading)
		{
			FBButton.SetActive(false);
			friendsTab.spriteName = "rs_box_sopacity";
			globalTab.spriteName = "rs_box";
			// The selected tab is drawn taller, 350 against 250.
			friendsTab.transform.localScale = new Vector3(1200f, 250f, 1f);
			globalTab.transform.localScale = new Vector3(1200f, 350f, 1f);
			currentIsFriend = false;
			Reload(0);
		}
	}

	public void LoadFriends()
	{
		if (!duringReloading)
		{
			friendsTab.spriteName = "rs_box";
			globalTab.spriteName = "rs_box_sopacity";
			friendsTab.transform.localScale = new Vector3(1200f, 350f, 1f);
			globalTab.transform.localScale = new Vector3(1200f, 250f, 1f);
			currentIsFriend = true;
			// currentIsFriend is already true here; without a Facebook login the rows are cleared
			// and the login button is shown instead of loading.
			SocialFramework.Instance.IsLoginToFacebook(delegate(bool b)
			{
				if (b)
				{
					FBButton.SetActive(false);
					Reload(0);
				}
				else
				{
					UnloadAll();
					FBButton.SetActive(true);
				}
			});
		}
	}

	public void LogIntoFacebook()
	{
		PopupManager.Instance.ShowPopup<LoadingPopup>();
		// The loading popup is hidden whether the login succeeds or fails.
		SocialFramework.Instance.Login(delegate(bool b)
		{
			if (b)
			{
				FBButton.SetActive(false);
				friendsTab.spriteName = "rs_box";
				globalTab.spriteName = "rs_box_sopacity";
				friendsTab.transform.localScale = new Vector3(1200f, 350f, 1f);
				globalTab.transform.localScale = new Vector3(1200f, 250f, 1f);
				currentIsFriend = true;
				Reload(0);
			}
			PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
		});
	}

	private void UnloadPart(bool removingFromTop)
	{
		// Nothing is removed when there are 50 rows or fewer. Example: 80 rows removed from the
		// top destroys 30 rows and adds 30 to the offset.
		int excessCount = leaderboardEntries.Count - BATCH_SIZE;
		for (int i = 0; i < excessCount; i++)
		{
			if (!removingFromTop)
			{
				UnityEngine.Object.Destroy(leaderboardEntries[leaderboardEntries.Count - 1].gameObject);
				leaderboardEntries.RemoveAt(leaderboardEntries.Count - 1);
			}
			else
			{
				UnityEngine.Object.Destroy(leaderboardEntries[0].gameObject);
				leaderboardEntries.RemoveAt(0);
				leaderboardsOffset++;
			}
		}
	}

	private void UnloadAll()
	{
		while (leaderboardEntries.Count > 0)
		{
			UnityEngine.Object.Destroy(leaderboardEntries[0].gameObject);
			leaderboardEntries.RemoveAt(0);
		}
	}

	public void PopulateLeaderboard(List<Score> list, bool addToTop)
	{
		// Rows are built only while this scene is loaded.
		if (!(Application.loadedLevelName != "MenuLeaderboardsTournament"))
		{
			Debug.Log("POPULATING LEADERBOARDS: " + list.Count + " | ADDING TO " + (addToTop ? "TOP" : "BOTTOM"));
			float? playerRowY = null;
			// The absolute index of the first new row: the offset for a top load, which Reload
			// already moved, or the position just past the last row for a bottom load.
			int firstIndex = leaderboardsOffset + ((!addToTop) ? leaderboardEntries.Count : 0);
			for (int i = 0; i < list.Count; i++)
			{
				int index = i + firstIndex;
				Score score = list[i];
				LeaderboardEntry leaderboardEntry = (LeaderboardEntry)global::UnityEngine.Object.Instantiate(entryPrefab, Vector3.zero, Quaternion.identity);
				leaderboardEntry.transform.parent = entriesRoot.transform;
				ShuffleList.Each(leaderboardEntry.GetComponentsInChildren<UISprite>(), delegate(UISprite x)
				{
					x.panel = entriesRoot;
				});
				// Example: fresh load at offset 55 gives compensator -55, so index 60 sits at y
				// -600; a later row at index 5 sits at y 6000.
				leaderboardEntry.transform.localPosition = new Vector3(-490f, (index + startingOffsetCompensator) * -120, 0f);
				leaderboardEntry.SetRank(score.Rank);
				leaderboardEntry.SetName(score.AccountName);
				leaderboardEntry.SetLevel(score.Level);
				leaderboardEntry.SetPoints(score.Value);
				leaderboardEntry.SetTime(score.Time);
				leaderboardEntry.SetAvatar(score.Picture);
				// Hyphens are removed before comparing with the session ID, and the stored Score
				// keeps the stripped ID.
				score.AccountID = score.AccountID.Replace("-", string.Empty);
				bool isMe = score.AccountID == ServiceManager.Instance.CurrentSession.AccountID;
				leaderboardEntry.SetUp(isMe);
				if (isMe)
				{
					playerRowY = leaderboardEntry.transform.localPosition.y;
				}
				if (addToTop)
				{
					leaderboardEntries.Insert(0, leaderboardEntry);
				}
				else
				{
					leaderboardEntries.Add(leaderboardEntry);
				}
			}
			duringReloading = false;
			entriesRoot.gameObject.SetActive(false);
			entriesRoot.gameObject.SetActive(true);
			entriesRoot.Refresh();
			// After ScrollTop or ScrollBottom, the focus goes to the top or to the end. On the
			// first load that holds the player's row, the view goes to that row. Otherwise the
			// panel is only pulled back within bounds once the spring stops.
			if (reloadFocusIsTop.HasValue)
			{
				if (reloadFocusIsTop.Value)
				{
					Scroll(0f);
				}
				else
				{
					Scroll(leaderboardEntries.Count * 120);
				}
				reloadFocusIsTop = null;
			}
			else if (playerRowY.HasValue && firstConnection)
			{
				// Example: a player row at y -600 gives a spring target of 480.
				Scroll(0f - playerRowY.Value - 120f);
			}
			else
			{
				StartCoroutine(DelayedAlign(entriesRoot.GetComponent<SpringPanel>()));
			}
			// Later loads no longer jump back to the player's row.
			firstConnection = false;
		}
	}

	private void Scroll(float target)
	{
		// With fewer than 7 rows nothing scrolls or aligns.
		if (leaderboardEntries.Count < 7)
		{
			return;
		}
		SpringPanel component = entriesRoot.GetComponent<SpringPanel>();
		// Within 8 frames of the last move the target is left unchanged, but the delayed align
		// still starts.
		if ((bool)component && scrollCooldown <= 0)
		{
			scrollCooldown = 8;
			component.target = new Vector3(0f, target, 0f);
			component.enabled = true;
		}
		StartCoroutine(DelayedAlign(component));
	}

	public IEnumerator DelayedAlign(SpringPanel spring)
	{
		// Waits while the spring is moving and gives up if a load starts meanwhile.
		while (spring.enabled)
		{
			if (duringReloading)
			{
				yield break;
			}
			yield return null;
		}
		entriesRoot.GetComponent<UIDraggablePanel>().RestrictWithinBounds(instant: false);
	}

	public void ScrollUp()
	{
		// 840 is seven rows of 120 units.
		Scroll(entriesRoot.transform.localPosition.y - 840f);
	}

	public void ScrollDown()
	{
		Scroll(entriesRoot.transform.localPosition.y + 840f);
	}

	public void ScrollTop()
	{
		if (!duringReloading)
		{
			reloadFocusIsTop = true;
			// A centre of 25 gives offset 0 and requests ranks 1 to 50.
			Reload(BATCH_SIZE / 2);
		}
	}

	public void ScrollBottom()
	{
		if (!duringReloading)
		{
			reloadFocusIsTop = false;
			// Example: 100 scores gives centre 75, offset 50 and a request for scores 50 to 99.
			Reload(totalScores - BATCH_SIZE / 2);
		}
	}

	private void Update()
	{
		if (Input.GetAxis("Mouse ScrollWheel") > 0f)
		{
			ScrollUp();
		}
		if (Input.GetAxis("Mouse ScrollWheel") < 0f)
		{
			ScrollDown();
		}
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (PopupManager.Instance.HasActivePopups())
			{
				PopupManager.Instance.HideCurrentPopup();
			}
			else
			{
				Back();
			}
		}
		// Keeps decreasing below zero; Scroll only checks that it is not positive.
		scrollCooldown--;
		if (duringReloading || leaderboardEntries.Count <= 7)
		{
			return;
		}
		// The edge thresholds widen by 50 while the spring is moving.
		int margin = ((!entriesRoot.GetComponent<SpringPanel>().enabled) ? 0 : 50);
		Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(entriesRoot.transform);
		scrollRefreshCooldown -= Time.deltaTime;
		Vector3 min = bounds.min;
		if (min.y > (-600 - margin) && scrollRefreshCooldown < 0f)
		{
			Reload(addingToTop: false);
		}
		Vector3 max = bounds.max;
		if (max.y < (-70 + margin) && scrollRefreshCooldown < 0f)
		{
			Reload(addingToTop: true);
		}
		// This checks every 25th frame. alignSkipCounter drops only on those frames, so after the
		// first 11 of them the panel is pulled back within bounds every 25 frames.
		if (frameCounter++ % 25 == 0 && alignSkipCounter-- < 0)
		{
			entriesRoot.GetComponent<UIDraggablePanel>().RestrictWithinBounds(instant: false);
		}
	}

	public void BackButton()
	{
		Back();
	}

	private void Back()
	{
		// The flag sends Back to the result screen; otherwise it returns to the tournament menu
		// with the game mode set to Tournament.
		if (ResultScreenManager.BackFromLeaderboards)
		{
			ScreenFlowManager.LoadLevel("MenuResult");
			return;
		}
		GameGlobals.currentGameMode = GameplayMode.Tournament;
		ScreenFlowManager.LoadLevel("MenuTournament");
	}
}
