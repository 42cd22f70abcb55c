/*
 * Runs the tournament round lifecycle as a lazily created singleton. StartRound downloads
 * leaderboard pages around the player's rank, turns them into mini leaderboard entries, then asks
 * the server to start the round and loads the GamePlay scene. FinishedRound records the tournament
 * locally as unclaimed and computes round score, round time and a combined leaderboard score. On a
 * network error it stores that result under a key built from the tournament end time. Otherwise it
 * sends the result through a chain of nested server callbacks. SendQueuedFinishedRound later
 * replays a stored result, and all round state is read from NetworkManager's running tournament
 * and progress objects.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.GamePlay.Globals;
using Assets.Scripts.Network.Entities;
using Assets.Scripts.GamePlay.Scoring;

/**
 * 
 * This Singleton will handle anything that has to do with the Tournament data.
 * Handles tournament progress, points earned, dictionary lookup, and anything related to a running tournament
 * 
 **/
namespace Assets.Scripts.GamePlay.IngameManagement
{
	public class TournamentManager
	{
		private static TournamentManager _instance;
		private int countMissPings = 0;

		public TournamentManager()
		{
		}
		
		// Singleton stuff
		public static TournamentManager Instance {
			get {
				// The instance is created on first access; the constructor is public, so other
				// instances can still be made directly.
				if (_instance == null) {
					_instance = new TournamentManager ();
				}
				return _instance;
			}
		}

		/// <summary>
		/// Returns true and tears down the round once the lost-ping time exceeds the threshold. It
		/// blocks input, stops the timer, stores the result locally and shows a popup whose close
		/// returns to MenuMain.
		/// </summary>
		public bool CheckIsConnectionFailToPlayLiveGame()
		{
			Debug.Log("ServiceManager.Instance.PingLostFor : " + ServiceManager.Instance.PingLostFor);

			if (ServiceManager.Instance.PingLostFor > GameGlobals.PingLostTimeToDisconnect)
			{
				GameManager.Instance.IsGameReady = false;
				ScoreManager.Instance.TimerStopped = CircleManager.Instance.IsSelectBlock = CircleManager.Instance.IsCircleRotateBlock = true;
				CircleManager.Instance.CanShowNextCircle = false;
				// With errorNetwork set, the result is saved locally and nothing is sent; itPaused
				// is false, so the analytics event is still logged.
				FinishedRound(false, true, false);
				PopupManager.Instance.GetPopup <InformPopup>().FillUp(Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_DISCONNECTED_TITLE"),Helpers.LocalizePattern("IDS_TXT_POPUP_TOURNAMENT_DISCONNECTED_DESC"),Helpers.LocalizePattern("IDS_BTN_POPUP_TOURNAMENT_DISCONNECTED_CLOSE"),string.Empty,false);
				PopupManager.Instance.ShowPopup <InformPopup>(delegate()
				{
					ScreenFlowManager.LoadLevel("MenuMain", false);
				}, null, null);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Acts only when pausing in the GamePlay scene in tournament mode; the result is stored
		/// locally and the analytics event is skipped.
		/// </summary>
		public void OnApplicationPause (bool pause)
		{
			// Check if player pressed home button
			if (pause == true && Application.loadedLevelName == "GamePlay" && GameGlobals.currentGameMode == GameplayMode.Tournament)
				FinishedRound(false, true, true);
		}

		// Sends current tournament result to the server and ends current round
		// Also loads menuresult screen
		public void FinishedRound(bool showResultScreen = true, bool errorNetwork = false, bool itPaused = false)
		{
			// Tournament started and it could have been interrupted, so save it locally first.
			SaveUnclaimedTournamentData();
			
			// Flurry logging event start
			if(!itPaused)
			{
				// The prefix is requested for CurrentRound + 1.
				var GameModePrefix = Flurry.GetCurrentGameModePrefix(CurrentRound + 1);
				var parameters = new Dictionary<string, string>();
				parameters.Add("Words_Found", StatsManager.Instance.CorrectCount(CurrentRound).ToString());
				
				// Round 2 is the finale, where the event reports the ladder level
				// (AwardsPointsManager's Correct count) instead of the score.
				if(GameGlobals.currentGameMode == GameplayMode.Tournament && CurrentRound == 2/*ROUND_FINALE*/)
				{
					parameters.Add("Ladder_Level_Reached", AwardsPointsManager.Instance.Correct.ToString());
				}
				else
				{
					parameters.Add("Score_Reached", StatsManager.Instance.SumTotalPoints(CurrentRound).ToString());
				}	
				
				Flurry.LogEvent(GameModePrefix + "Complete", parameters);
			}
			
			// Save stats
			Debug.Log("!!!!!!! Finishing a tournament, round " + CurrentRound);
			// The leaderboard score covers the whole tournament: stored scores and times of
			// earlier rounds plus the current round.
			int _scoreForLB = 0;
			int _timeForLB = 0;
			// Roundscore
			int _roundScore = StatsManager.Instance.CalculatePoints(CurrentRound, GameplayMode.Tournament);
			for (int i = 0; i < NetworkManager.Instance.CurrentlyRunningTournamentProgress.ListOfRounds.Count; i++)
			{
				_scoreForLB += NetworkManager.Instance.CurrentlyRunningTournamentProgress.ListOfRounds[i].Score;
				_timeForLB += NetworkManager.Instance.CurrentlyRunningTournamentProgress.ListOfRounds[i].TimeMS;
			}
			_scoreForLB += _roundScore;
			
			// Roundtime in ms; leaderboard time is limited to 5 digits
			int _roundTime = (int)(StatsManager.Instance.SumTotalPlayerTimes(CurrentRound, true)*1000);
			_timeForLB += _roundTime;
			// Total milliseconds become hundredths of a second, capped at ScoreTimeMinus so the
			// time bonus below never goes negative.
			_timeForLB /= 10;
			if (_timeForLB > GameGlobals.ScoreTimeMinus)
				_timeForLB = GameGlobals.ScoreTimeMinus;
			
			// Combined value = totalScore * ScoreMultiplier + (ScoreTimeMinus - time), so lower
			// time ranks higher among equal scores. With a multiplier of 1000 and a cap of 99999,
			// a score of 1200 and 45000 ms give 45000/10 = 4500, so 1200*1000 + 95499 = 1295499.
			_scoreForLB *= GameGlobals.ScoreMultiplier;
			_scoreForLB += GameGlobals.ScoreTimeMinus - _timeForLB;
			
			// The local save happens before any network call, and the return skips the server
			// chain entirely.
			if (errorNetwork)
			{
				SaveFinishedRound(_roundScore, _roundTime, _scoreForLB);
				return;
			}

			// Each request starts only inside the previous one's callback: end the round, submit
			// the leaderboard score, fetch the rank, then store it and optionally show MenuResult.
			NetworkManager.Instance.EndTournamentRound(_roundScore, _roundTime,
			                                           delegate(TournamentProgressEntity result)
			{
				NetworkManager.Instance.SendTournamentLeaderboardScore(_scoreForLB, delegate() {
					NetworkManager.Instance.GetMyTournamentRank(delegate(int _myRank) {
						NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardRank = _myRank;
						if (showResultScreen)
                            ScreenFlowManager.LoadLevel("MenuResult", false);
                    });
                });
			});
		}

		/// <summary>
		/// Keeps a per-account index of unclaimed tournament keys joined with ';'. It adds this
		/// leaderboard's key only if absent and stores the tournament start date under that key.
		/// </summary>
		private void SaveUnclaimedTournamentData()
		{
			string parameter = "TOURNAMENT_UNCLAIMED_" + NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardID;
			List<string> list = new List<string>();
			if (ES.Exists("TOURNAMENT_UNCLAIMED_INDEX_" + ProfileManager.Instance.GetAccountID))
			{
				Debug.LogError("TOURNAMENT_UNCLAIMED: " + ES.Load<string>("TOURNAMENT_UNCLAIMED_INDEX_" + ProfileManager.Instance.GetAccountID, "-x-"));
				list = ES.Load<string>("TOURNAMENT_UNCLAIMED_INDEX_" + ProfileManager.Instance.GetAccountID, string.Empty).Split(new char[] { ';' }).ToList<string>();
			}
			if (!list.Contains(parameter))
			{
				Debug.LogError("ADDING UNCLAIMED TOURNAMENT: " + parameter);
				list.Add(parameter);
			}
			ES.Save<string>("TOURNAMENT_UNCLAIMED_INDEX_" + ProfileManager.Instance.GetAccountID, string.Join(";", list.ToArray()));
			// The date is written as dd/MM/yyyy, overwriting any earlier value for the same
			// leaderboard.
			ES.Save<string>(parameter, NetworkManager.Instance.CurrentlyRunningTournament.StartTime.ToString("dd/MM/yyyy"));
		}

		/// <summary>
		/// Builds the key from the end time's short date and short time with '/' and ':' removed.
		/// Both strings follow the current culture, so the writer and the reader must produce the
		/// same text for a record to be found.
		/// </summary>
		public static string GetActualESTournamentName()
		{
			return "TOURNAMENT_RESULT_" + NetworkManager.Instance.CurrentlyRunningTournament.EndTime.ToShortDateString().Replace("/", string.Empty) + "_" + NetworkManager.Instance.CurrentlyRunningTournament.EndTime.ToShortTimeString().Replace(":", string.Empty);
		}

		private void SaveFinishedRound(int score, int time, int scoreForLB)
		{
			// The record is score|time|scoreForLB|key; the embedded key lets the reader check the
			// record against the running tournament.
			ES.Save(GetActualESTournamentName(), score + "|" + time + "|" + scoreForLB + "|" + GetActualESTournamentName());
		}

		/// <summary>
		/// Replays a result stored by the network-error path, sending it through the same end
		/// round, leaderboard score and rank chain, then loads MenuTournament. Returns quietly when
		/// no record exists.
		/// </summary>
		public void SendQueuedFinishedRound()
		{
			UnityEngine.Debug.Log("Send to playlive stored progress with last interupted tournament round | end time :" + NetworkManager.Instance.CurrentlyRunningTournament.EndTime.ToShortDateString() + " " + NetworkManager.Instance.CurrentlyRunningTournament.EndTime.ToShortTimeString());
			string record = ES.Load<string>(GetActualESTournamentName(), null);
			if (record == null)
			{
				return;
			}
			string[] values = record.Split('|');
			// The record is deleted before parsing and before the server calls, so it is consumed
			// at most once.
			ES.Delete(GetActualESTournamentName());
			// Convert.ToInt32 throws on text that is not a number.
			int score = System.Convert.ToInt32(values[0]);
			int time = System.Convert.ToInt32(values[1]);
			int _scoreForLB = System.Convert.ToInt32(values[2]);
			// If the embedded key differs from the current one, nothing is sent and the player
			// goes back to MenuTournament.
			if (values[3] != GetActualESTournamentName())
			{
				UnityEngine.Debug.Log("Here - put some easter egg for cheating :)");
				ScreenFlowManager.LoadLevel("MenuTournament", false);
				return;
			}
			NetworkManager.Instance.EndTournamentRound(score, time,delegate(TournamentProgressEntity result) {
				NetworkManager.Instance.SendTournamentLeaderboardScore(_scoreForLB, delegate() {
					NetworkManager.Instance.GetMyTournamentRank(delegate(int _myRank) {
						NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardRank = _myRank;
						ScreenFlowManager.LoadLevel("MenuTournament", false);
					});
				});
			});
		}

		/// <summary>
		/// The sum of scores from rounds already in the progress list; it is set by StartRound.
		/// </summary>
		public int PointsSoFar
		{
			get;
			private set;
		}
		public int CurrentWordCount
		{
			get;
			set;
		}

		/// <summary>
		/// Read live from the progress entity on every access; the value 2 is treated as the finale
		/// elsewhere in this class.
		/// </summary>
		public int CurrentRound
		{
			get
			{
				return NetworkManager.Instance.CurrentlyRunningTournamentProgress.CurrentRound;
			}
		}

		public void StartRound() {
			// Flurry logging event start
			var GameModePrefix = Flurry.GetCurrentGameModePrefix(CurrentRound+1);
			if (GameGlobals.currentGameMode == GameplayMode.Tournament)
			{	
				var eName = GameModePrefix + "Start";
				var parameters = new Dictionary<string, string>();
				parameters.Add("FB_FriendsCount", Flurry.DiscreteFriendsCount());
				Flurry.LogEvent(eName, parameters);
			}

			AdjustRoundParameters();
			PopupManager.Instance.ShowPopup<LoadingPopup>(null, null, null);
			// Sums Score over the finished rounds before the new round begins.
			PointsSoFar = ShuffleList.SumAll(NetworkManager.Instance.CurrentlyRunningTournamentProgress.ListOfRounds, x => x.Score);
			LeaderboardServices.GetLeaderboardsScoresCount(delegate(object s, GetLeaderboardsScoreCountEventArgs e) {
                int _myRank = NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardRank;
                // An unknown rank (int.MaxValue or 0) is treated as just below every existing
                // score: count + 1.
                if (_myRank == int.MaxValue||_myRank == 0)
					_myRank = e.ScoreCount+1;
                int _rankEnd = _myRank;
                // The window covers up to 500 ranks above the player and is at least 3 wide. Rank
                // 1203 gives 703..1203; rank 2 gives 0..2, which widens to 0..3.
                int _rankStart = Mathf.Max(_rankEnd - 500, 0);
                if (_rankEnd - _rankStart < 3)
                    _rankEnd = _rankStart + 3;
                Debug.Log ("START: " + _rankStart + " END: " + _rankEnd);
                int _rankOffset = _rankStart;
                // This is the page count at 100 ranks per page: a width of 500 gives 5 pages and a
                // width of 3 gives 1.
                int _numberOfOffsetsMax = (_rankEnd - _rankStart + 99)/100; // Basically always ceil
                int _numberOfOffsetsDownloaded = 0;
                int _numberOfOffsetsLeftToDownload = _numberOfOffsetsMax;
                var entries = new List<MiniLeaderboardEntry>();
                // All page requests are issued here without waiting, so callbacks can arrive in
                // any order and entries are appended in arrival order.
                while (_numberOfOffsetsLeftToDownload > 0)
                {
                    NetworkManager.Instance.GetTournamentLeaderboardScores(delegate (List<Score> leaderboards)
                    {                     
                         // If the player appears on a page, the stored rank is refreshed from it.
                         IEnumerable<Score> me = leaderboards.Where(x => x.AccountID == ServiceManager.Instance.CurrentSession.AccountID);
                         if (me != null)
                         {
                             if (me.Count() > 0)
                             {
                                 NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardRank = me.First().Rank;
                             }
                         }
                         var parsed = ParseAndFilterOpponentsData(leaderboards);
                         var ids = parsed.Select(x => x.AccountID).ToArray();
                         NetworkManager.Instance.GetLeaderboardsProfiles(ids, delegate (Dictionary<string, LeaderboardProfileEntity> profiles)
                         {
                             for (int i = 0; i < parsed.Count; i++)
                             {
                                 entries.Add(new MiniLeaderboardEntry
                                 {
                                     avatar = profiles[parsed[i].AccountID].Picture,
                                     name = parsed[i].AccountName,
                                     points = parsed[i].Value / GameGlobals.ScoreMultiplier,
                                     rank = parsed[i].Rank,
                                     isPlayer = ProfileManager.Instance.GetAccountID == parsed[i].AccountID
                                 });
                             }
                             // Only the callback that brings the downloaded count to the page
                             // total publishes the entries and starts the round.
                             _numberOfOffsetsDownloaded++;
                             if (_numberOfOffsetsDownloaded >= _numberOfOffsetsMax)
                             {
                                 MiniLeaderboardsManager.SetLeaderBoardData(entries);
                                 NetworkManager.Instance.StartTournamentRound(delegate (TournamentProgressEntity tournament)
                                 {
                                     // A null result returns without hiding the loading popup or
                                     // changing scene.
                                     if (tournament == null)
                                     {
                                         return;
                                     }
                                     ES.Save("SendEndTurnEvent" + ServiceManager.Instance.CurrentSession.AccountID, 1);

                                     PopupManager.Instance.GetPopup<LoadingPopup>().Hide();
                                     ScreenFlowManager.LoadLevel("GamePlay", false);
                                 });
                             }
                         }, null);
                    }, Mathf.Min(100, _rankEnd - _rankOffset), _rankOffset, false);
                    _numberOfOffsetsLeftToDownload--;
                    _rankOffset += 100;
                }
            }, null, NetworkManager.Instance.CurrentlyRunningTournament.LeaderboardID);
		}

		private void AdjustRoundParameters()
		{
			// Round 2 plays as the Finale type and every other round as Classic.
			if (CurrentRound == 2/*ROUND_FINALE*/)
				GameGlobals.currentGameType = GameplayType.Finale;
			else
				GameGlobals.currentGameType = GameplayType.Classic;
		}

		/// <summary>
		/// Removes duplicates with Distinct. It then adds randomly chosen input entries not yet
		/// present until the list reaches 100 or the input's length. Unity's int Random.Range
		/// excludes its upper bound, so every index is valid.
		/// </summary>
		private List<Score> ParseAndFilterOpponentsData(List<Score> leaderboards)
		{
			List<Score> distinctScores = leaderboards.Distinct().ToList();
			while (distinctScores.Count < 100 && distinctScores.Count < leaderboards.Count) {
				Score newRandomPlayer = leaderboards[ Random.Range (0, leaderboards.Count) ];
				if (!distinctScores.Contains (newRandomPlayer))
					distinctScores.Add (newRandomPlayer);
			}
			return distinctScores;
		}
	}
}
