/*
 * Runs the rounds of one game session in Quick, TV and Tournament modes through a singleton that
 * is created on first access. InitialiseGame sets the player and round counts for the current mode
 * and charges tokens unless the game is free. StartRound then logs analytics and either loads the
 * GamePlay level or hands control to TournamentManager. RoundFinished advances the counter and
 * routes to the result screen, and NextRound either removes the weakest player and starts another
 * round or returns to the main menu. RoundStarted must run before NextRound will act again, and it
 * generates the opponents.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay.Avatars;
using Assets.Scripts.GamePlay.Questions;
using Assets.Scripts.GamePlay.Scoring;
using UnityEngine;

namespace Assets.Scripts.GamePlay.IngameManagement
{
    public class RoundsManager
    {
        /// <summary>
        /// Holds achievements reported since the last round started that were still locked.
        /// StartRound and InitialiseGame both empty it.
        /// </summary>
        public static List<Achievement> achievementsFromThisSession = new List<Achievement>();

        public int PlayersCount { get; private set; }
        /// <summary>
        /// InitialiseGame resets this to false, and nothing in this class sets it to true.
        /// </summary>
        public bool ThereWasCheating;
        private int _currentRound;
        private int _roundsCount;
        /// <summary>
        /// StartRound and CheatStartRound set this, and RoundStarted reads it to decide whether
        /// opponents are generated for a new game and whether stats are cleared.
        /// </summary>
        private bool _nextGameIsNew;

        public int CurrentRound
        {
            // The setter always writes the local field, which the getter ignores in Tournament
            // mode, so CurrentRound++ there does not change what the getter returns.
            get { return GameGlobals.currentGameMode == GameplayMode.Tournament ? TournamentManager.Instance.CurrentRound : _currentRound; }
            private set { _currentRound = value; }
        }

        public int RoundsCount { get; private set; }
        
        public bool IsFinalResultScreen
        {
            // This is true once RoundFinished has moved past the last zero-based round. For
            // example, in a 4-round TV game, finishing round 3 makes CurrentRound 4.
            get { return CurrentRound == RoundsCount; }
        }
        public bool IsFinalGameplay
        {
            // In non-tournament modes the final round is the last zero-based index: round 3 of a
            // 4-round TV game, or round 0 of a 1-round Quick game.
            get { return GameGlobals.currentGameMode == GameplayMode.Tournament ? CurrentRound == 3 : CurrentRound == RoundsCount - 1; }
        }
        
        public void ReportAchievement(string achiID)
        {
            // The result is produced in the callback. The achievement is skipped if it is already
            // recorded, and is added only when still locked. First has no fallback, so the ID must
            // be among the loaded achievements.
            AchievementsController.GetLoadedAchievements(x =>
            {
                if (x == null) return;
                foreach (Achievement a in x)
                {
                    Debug.Log(a.AchievementID);
                }
                if (achievementsFromThisSession.Where(y => y.AchievementID == achiID).Count() > 0) return;
                Achievement a2 = x.Where(y => y.AchievementID == achiID).First();
                if (!a2.IsUnlocked)
                {
                    achievementsFromThisSession.Add(a2);
                }
            }, false);
        }
        
        private static RoundsManager _instance;
        public static RoundsManager Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new RoundsManager();
                return _instance;
            }
        }
        
        /// <summary>
        /// If the mode matches none of the three branches, nothing is set up and no round starts.
        /// </summary>
        public void InitialiseGame(bool freeOfCharge = false)
        {
            achievementsFromThisSession.Clear();
            // Loaded before play, so the game's unlocks are told from those made before it.
            AchievementsController.GetLoadedAchievements(x => { });
            this.ThereWasCheating = false;
            if (GameGlobals.currentGameMode == GameplayMode.Quick)
            {
                InitialiseQuickPlay(freeOfCharge);
            }
            else if (GameGlobals.currentGameMode == GameplayMode.TV)
            {
                InitialiseTVShow(freeOfCharge);
            }
            else if (GameGlobals.currentGameMode == GameplayMode.Tournament)
            {
                InitialiseTournament(freeOfCharge);
            }
        }

        private void InitialiseQuickPlay(bool freeOfCharge = false)
        {
            SetupParameters(1, 1);
            PayAndPlay("cost_game_quickPlay", freeOfCharge);
        }

        private void InitialiseTVShow(bool freeOfCharge = false)
        {
            GameGlobals.currentGameType = GameplayType.Classic;
            // The game starts with MaxPlayers players over 4 rounds, and NextRound removes one
            // player before each later round.
            SetupParameters(GameGlobals.MaxPlayers, 4);
            PayAndPlay("cost_game_TVshow", freeOfCharge);
        }

        private void InitialiseTournament(bool freeOfCharge = false)
        {
            SetupParameters(1, 1);
            GameGlobals.currentGameType = GameplayType.Classic;
            GameGlobals.currentDifficulty = Difficulty.Normal;
            // A tournament whose progress is past round 2 is charged under the bonus cost key.
            if (NetworkManager.Instance.CurrentlyRunningTournamentProgress.CurrentRound > 2)
                PayAndPlay("cost_game_tournamentBonus", freeOfCharge);
            else
                PayAndPlay("cost_game_tournament", freeOfCharge);
        }

        private void PayAndPlay(string gameCostKey, bool freeOfCharge = false)
        {
            if (freeOfCharge)
            {
                StartRound(true);
                return;
            }
            // The configured cost, which defaults to 1, is negated so that tokens are deducted.
            // The round starts only from the callback passed as the third argument.
            TokenManager.Instance.AddTokens(-ParametersManager.Instance.getInt(gameCostKey, 1), null, () =>
            {
                StartRound(true);
            });
        }

        private void SetupParameters(int players, int rounds)
        {
            PlayersCount = players;
            // Because of the setter, this writes only the local field, even in Tournament mode.
            CurrentRound = 0;
            RoundsCount = rounds;
        }

        /// <summary>
        /// Forces a TV game at a chosen round with the player count that elimination would leave;
        /// for example, round 2 gives MaxPlayers minus 2. The round parameters are adjusted before
        /// StartRound so the game type matches that round.
        /// </summary>
        public void CheatStartRound(int round)
        {
            GameGlobals.currentGameType = GameplayType.Classic;
            GameGlobals.currentGameMode = GameplayMode.TV;
            _nextGameIsNew = true;
            RoundsCount = 4;
            CurrentRound = round;
            PlayersCount = GameGlobals.MaxPlayers - round;
            AdjustNewRoundParameters();
            StartRound(true);
        }

        public void RoundFinished()
        {
            // Stats are summarized before the counter moves on.
            StatsManager.Instance.Summarize();
            CurrentRound++;
            if (GameGlobals.currentGameMode == GameplayMode.Quick)
            {
                ScreenFlowManager.LoadLevel("MenuResult", false);
            }
            else if (GameGlobals.currentGameMode == GameplayMode.TV)
            {
                ScreenFlowManager.LoadLevel("MenuResult", false);
            }
            else if (GameGlobals.currentGameMode == GameplayMode.Tournament)
            {
                TournamentManager.Instance.FinishedRound(true, false, false);
            }
        }

        public void RestartRound(bool revertRoundCounter)
        {
            // Reverting undoes the increment made by RoundFinished so the same round replays.
            // Passing false to StartRound keeps the current players.
            if (revertRoundCounter) CurrentRound--;
            StartRound(false);
        }
        
        /// <summary>
        /// Blocks repeated NextRound calls until RoundStarted clears this flag.
        /// </summary>
        private bool blockStartingNewGame;
        public void NextRound()
        {
            if (blockStartingNewGame) return;
            blockStartingNewGame = true;
            if (GameGlobals.currentGameMode == GameplayMode.Tournament)
            {
                TournamentManager.Instance.StartRound();
            }
            else
            {
                // When the game ends, the player returns to the menu and the block stays set until
                // a later RoundStarted.
                if (CurrentRound >= RoundsCount)
                {
                    ScreenFlowManager.LoadLevel("MenuMain", false);
                }
                else
                {
                    OpponentManager.Instance.KickWeakestPlayer();
                    PlayersCount--;
                    StartRound(false);
                }
            }
        }

        /// <summary>
        /// Sets the game type from the current round. Round 0 in TV mode keeps the type already
        /// set, Classic from InitialiseTVShow, and Quick mode is never changed.
        /// </summary>
        public void AdjustNewRoundParameters()
        {
            if (GameGlobals.currentGameMode == GameplayMode.TV)
            {
                #region adjust game type
                if (CurrentRound == 1)
                {
                    // Range with int arguments excludes 15, so values 0–4, 5–9 and 10–14 each give
                    // one of the three types, a third of the time each.
                    int rnd = UnityEngine.Random.Range(0, 15);
                    if (rnd < 5) GameGlobals.currentGameType = GameplayType.Picture;
                    else if (rnd < 10) GameGlobals.currentGameType = GameplayType.Intruder;
                    else GameGlobals.currentGameType = GameplayType.Empty;
                }
                else if (CurrentRound == 2)
                {
                    GameGlobals.currentGameType = GameplayType.SemiFinale;
                }
                else if (CurrentRound == 3)
                {
                    GameGlobals.currentGameType = GameplayType.Finale;
                }
                #endregion
            }
            else if (GameGlobals.currentGameMode == GameplayMode.Tournament)
            {
                // Tournament rounds other than 2 and 3 keep their current type.
                if (CurrentRound == 2)
                {
                    GameGlobals.currentGameType = GameplayType.Finale;
                }
                else if (CurrentRound == 3)
                {
                    GameGlobals.currentGameType = GameplayType.Classic;
                }
            }
        }

        private void StartRound(bool completelyNewGame)
        {
            // Analytics are logged before the round flag is overwritten. Achievements are cleared
            // so the list only holds unlocks from the coming round.
            HandleStats();
            achievementsFromThisSession.Clear();
            _nextGameIsNew = completelyNewGame;
            if (GameGlobals.currentGameMode == GameplayMode.Tournament)
            {
                TournamentManager.Instance.StartRound();
            }
            else if (Application.loadedLevelName == "GamePlay")
            {
                // A restart from the losing popup: ScreenFlowManager ignores a load of the level
                // already shown, so the level is reloaded directly.
                Application.LoadLevel("GamePlay");
            }
            else
            {
                ScreenFlowManager.LoadLevel("GamePlay", false);
            }
        }

        private void HandleStats()
        {
            // Tutorial rounds log their own event. The first round after the tutorial logs its
            // mode once and then clears justAfterTutorial.
            if (GameGlobals.isTutorial)
            {
                Flurry.LogEvent("Tutorial_Round_Start", null);
            }
            else
            {
                if (GameGlobals.justAfterTutorial)
                {
                    string gameMode = string.Empty;
                    if (GameGlobals.currentGameMode == GameplayMode.TV)
                    {
                        gameMode = "Classic";
                    }
                    else if (GameGlobals.currentGameMode == GameplayMode.Quick)
                    {
                        gameMode = "Training";
                    }
                    else
                    {
                        gameMode = "Tournament";
                    }
                    GameGlobals.justAfterTutorial = false;
                    Flurry.LogEvent("Tutorial_Over_Play_Game_Mode", new Dictionary<string, string>{{"Game_Mode", gameMode}});
                }
                else
                {
                    // The prefix is built from the one-based round number, and Tournament mode
                    // skips this start event.
                    string currentGameModePrefix = Flurry.GetCurrentGameModePrefix(RoundsManager.Instance.CurrentRound + 1);
                    if (GameGlobals.currentGameMode != GameplayMode.Tournament)
                    {
                        Flurry.LogEvent(currentGameModePrefix + "Start", null);
                    }
                }
            }
        }

        public void RoundStarted()
        {
            blockStartingNewGame = false;
            // Players are generated before stats are cleared, and stats are reset only for a new
            // game so they carry across the rounds of one game.
            List<PlayerInfo> players = OpponentManager.Instance.GeneratePlayers(_nextGameIsNew);
            if (_nextGameIsNew)
            {
                StatsManager.Instance.Clear();
            }
        }
    }
}
