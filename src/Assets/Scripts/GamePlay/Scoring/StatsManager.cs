/*
 * Records one entry per answer in four per-round lists and turns them into tournament points, XP
 * gain and a standing against the community. PlayerAnswered appends to the list picked by the
 * round index, with times passed through Normalise; the Calculate, Sum and Count methods then read
 * those lists, so they expect answers already recorded and a round index from 0 to 3. Instance
 * creates and clears the store on first use, and Clear replaces every list, dropping all recorded
 * answers. Tournament values come from ParametersManager keys with fallback defaults, and some
 * depend on the current game type in GameGlobals.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay.IngameManagement;
using Assets.Scripts.Tools;
using UnityEngine;

namespace Assets.Scripts.GamePlay.Scoring
{
    public class StatsManager
    {
        private static StatsManager _instance;

        public static StatsManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new StatsManager();
                    // Clear must run here because _gameStats starts null and every other method
                    // indexes it.
                    _instance.Clear();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Outer index is the round number, inner lists hold answers in the order they were
        /// recorded.
        /// </summary>
        private List<List<StatsItem>> _gameStats = null;

        public void Clear()
        {
            _gameStats = new List<List<StatsItem>>();
            // Exactly four rounds exist, so a round index of 4 or more throws when used.
            for (int i = 0; i < 4; i++)
            {
                _gameStats.Add(new List<StatsItem>());
            }
        }

        /// <summary>
        /// A null correct value counts as not correct in every check below; a nonzero score marks
        /// the entries that earn the tournament time bonus.
        /// </summary>
        public void PlayerAnswered(int currentRound, float questionAverageTime, float playerTime, bool? correct, int score)
        {
            StatsItem statsItem = new StatsItem();

            _gameStats[currentRound].Add(statsItem);

            statsItem.questionAverageTime = Normalise(questionAverageTime);

            statsItem.playerTime = Normalise(playerTime);
            statsItem.answerCorrect = correct;
            statsItem.playerScore = score;
            bool CorrectStrike = true;

            // Streak check over the last five answers of the round: all must be correct and their
            // normalised times must add up to under 15. Example: times 2, 3, 2, 4 and 3 sum to 14,
            // so the achievement gains 1; since the window slides, each later answer that keeps
            // both conditions adds another 1.
            int total = _gameStats[currentRound].Count;
            if (total >= 5)
            {
                float SpeedSum = 0;
                for (int i = total - 1; i >= total - 5; i--)
                {
                    if (!_gameStats[currentRound][i].answerCorrect.HasValue || _gameStats[currentRound][i].answerCorrect.Value == false)
                    {
                        CorrectStrike = false;
                    }
                    SpeedSum += _gameStats[currentRound][i].playerTime;
                }
                if (CorrectStrike && (SpeedSum < 15))
                    AchievementsProgressManager.Instance.IncrementProgress("HARRY_ACHI_26", 1);
            }
        }

        /// <summary>
        /// Clamps tiny or NaN times to 0.1 so the time bonus formulas that divide by playerTime
        /// stay finite. Example: 0.03 becomes 0.1, while 2.5 is kept.
        /// </summary>
        private float Normalise(float time)
        {
            if (time < 0.1f || float.IsNaN(time))
            {
                return 0.1f;
            }

            return time;
        }

        /// <summary>
        /// Builds one text with a separator line before each round and each entry's ToString, then
        /// logs it in a single call.
        /// </summary>
        public void Summarize()
        {
            string result = string.Empty;
            result += "Stats Summary:\n";

            foreach (var values in _gameStats)
            {
                result += "=================\n";

                for (int i = 0; i < values.Count; i++)
                {
                    result += values[i].ToString() + "\n";
                }
            }

            Tools.Utils.Log(result);
        }

        /// <summary>
        /// Points per correct word in a tournament round; round index 1 reads a key chosen by game
        /// type, and any other round or type falls through to 1.
        /// </summary>
        int TournamentPerWord(int r)
        {
            if (r == 0)
            {
                return ParametersManager.Instance.getInt("reward_tournament_score_perWord_round1", 1); // 1
            }
            else if (r == 1 && GameGlobals.currentGameType == GameplayType.Intruder)
            {
                return ParametersManager.Instance.getInt("reward_tournament_score_perWord_round2_intruder", 2); // 2
            }
            else if (r == 1 && GameGlobals.currentGameType == GameplayType.Picture)
            {
                return ParametersManager.Instance.getInt("reward_tournament_score_perWord_round2_picture", 2); // 2
            }
            else if (r == 1 && GameGlobals.currentGameType == GameplayType.Empty)
            {
                return ParametersManager.Instance.getInt("reward_tournament_score_perWord_round2_empty", 2); // 2
            }
            else if (r == 2)
            {
                return ParametersManager.Instance.getInt("reward_tournament_score_perWord_round3", 1); // 1
            }
            else if (r == 3)
            {
                return ParametersManager.Instance.getInt("reward_tournament_score_perWord_round4", 3); // 3
            }

            return 1;
        }

        /// <summary>
        /// Multiplier for the per-answer time bonus, chosen by the same round and game type rules
        /// as TournamentPerWord.
        /// </summary>
        int TournamentPerTime(int r)
        {
            if (r == 0)
            {
                return ParametersManager.Instance.getInt("reward_tournament_score_timeBonus_round1", 1); ; // 1
            }
            else if (r == 1 && GameGlobals.currentGameType == GameplayType.Intruder)
            {
                return ParametersManager.Instance.getInt("reward_tournament_score_timeBonus_round2_intruder", 2); ; // 2
            }
            else if (r == 1  && GameGlobals.currentGameType == GameplayType.Picture)
            {
                return ParametersManager.Instance.getInt("reward_tournament_score_timeBonus_round2_picture", 2); ; // 2
            }
            else if (r == 1 && GameGlobals.currentGameType == GameplayType.Empty)
            {
                return ParametersManager.Instance.getInt("reward_tournament_score_timeBonus_round2_empty", 2); ; // 2
            }
            else if (r == 2)
            {
                return ParametersManager.Instance.getInt("reward_tournament_score_timeBonus_round3", 1); ; // 1
            }
            else if (r == 3)
            {
                return ParametersManager.Instance.getInt("reward_tournament_score_timeBonus_round4", 3); ; // 3
            }

            return 1;
        }
        /// <summary>
        /// Round index 2 uses one fixed round time (80 by default); other rounds assume each
        /// counted word had the full display time.
        /// </summary>
        float TournamentTotalTime(int r, int count)
        {
            if (r == 2)
            {
                return ParametersManager.Instance.getFloat("gameStructure_tournament_round3_round_time ", 80f);

            }
            else
            {
                return GameGlobals.WordDisplayTime * count;
            }
        }

        /// <summary>
        /// Running tournament total: time bonus per scored answer, plus per-word points for correct
        /// answers, plus the PointsSoFar held by TournamentManager. Example: multiplier 2, average
        /// time 4 and player time 2 give round(2 * 4 / 2) = 4 bonus points, so answering faster
        /// than average raises the bonus.
        /// </summary>
        public int CalculateTournamentPointsSoFar()
        {
            int round = TournamentManager.Instance.CurrentRound;

            if (round > 3)
            {
                round = 3; // max of 4 rounds, PL rounds
            }

            // REWARD PER TIME:
            int timePoints = 0;
            if (round != 2) // ECO doesn't include time bonus
            foreach (var item in _gameStats[round])
            {
                if (item.playerScore != 0) // pass one
                {
                    timePoints += Mathf.RoundToInt((TournamentPerTime(round) * item.questionAverageTime) / (item.playerTime));
                }
            }
            
            // REWARD PER CORRECT:
            int correctPass1 = _gameStats[round].Count(x => x.answerCorrect.HasValue && x.answerCorrect.Value == true);

            return timePoints + TournamentPerWord(round) * correctPass1 + TournamentManager.Instance.PointsSoFar;
        }

        public int CalculateTournamentLastRoundBase()
        {
            int round = TournamentManager.Instance.CurrentRound;

            if (round > 3)
            {
                round = 3; // max of 4 rounds, PL rounds
            }

            // Uses the latest answer of the round, so at least one answer must be recorded or the
            // index -1 throws.
            var item = _gameStats[round][_gameStats[round].Count - 1];

            if (!item.answerCorrect.HasValue || item.answerCorrect.Value == false)
            {
                return 0;
            }

            return TournamentPerWord(round);
        }

        public int CalculateTournamentLastRoundBonus()
        {
            int round = TournamentManager.Instance.CurrentRound;

            if (round > 3)
            {
                round = 3; // max of 4 rounds, PL rounds
            }

            var item = _gameStats[round][_gameStats[round].Count - 1];
            // Same time bonus formula as the per-answer bonus, applied to the latest answer
            // without checking its correctness or score.
            return Mathf.RoundToInt((TournamentPerTime(round) * item.questionAverageTime) / (item.playerTime));
        }

        /// <summary>
        /// A round of -1 means the current tournament round; false for round index 2 and for a
        /// round with no answers.
        /// </summary>
        public bool ShouldApplyBonusTime(int round = -1)
        {
            if (round == -1)
                round = TournamentManager.Instance.CurrentRound;

            return round != 2 && _gameStats[round].Count != 0;
        }

        /// <summary>
        /// Only tournament mode earns points here; other modes return 0. Correct answers give
        /// per-word points and, outside round index 2, the per-answer time bonus; round index 2
        /// instead adds the ladder score for AwardsPointsManager's correct count, even with no
        /// correct answers.
        /// </summary>
        public int CalculatePoints(int round, GameplayMode mode)
        {
            int points = 0;

            int countCorrect = _gameStats[round].Count(x => x.answerCorrect.HasValue && x.answerCorrect.Value == true);

            if (mode == GameplayMode.Tournament)
            {
                // These two totals are used only in the log line below.
                float totalTime = TournamentTotalTime(round, countCorrect); // words * time per word
                float playerTotalTime = SumTotalPlayerTimes(round); // times by player all
                if (countCorrect > 0)
                {
                    Debug.Log("CALCULATING TOURNAMENT SCORE: " + TournamentPerWord(round) + " * " + countCorrect + " +" + TournamentPerTime(round) + " * " + (totalTime - playerTotalTime) + " / " + totalTime);
                    points += TournamentPerWord(round) * countCorrect; // correct words 1 to 3 points
                    if (ShouldApplyBonusTime(round)) // EXCEPT ECO
                    {
                        foreach (var item in _gameStats[round])
                        {
                            if (item.playerScore != 0) // pass one
                            {
                                points += Mathf.RoundToInt((TournamentPerTime(round) * item.questionAverageTime) / (item.playerTime));
                            }
                        }
                    }
                }

                if (round == 2)
                {
                    Debug.Log("+ LADDER BONUS: " + ScoreManager.Instance.GetFinalsLadderScoreValue(AwardsPointsManager.Instance.Correct));
                    points += ScoreManager.Instance.GetFinalsLadderScoreValue(AwardsPointsManager.Instance.Correct); // points added for ECO
                }
            }

            return points;
        }

        /// <summary>
        /// The speed factor divides the average times by the player's times over correct answers,
        /// so above 1 means faster than average. Example: averages summing to 6 against player
        /// times summing to 3 give 2. Quick mode rounds the time part up, TV and Tournament
        /// truncate it, and any other mode gains nothing.
        /// </summary>
        public int CalculateXPGain(int round, GameplayMode mode)
        {
            int xpGain = 0;

            int countCorrect = CorrectCount(round);
            // With no correct answers both sums cover no entries, so the factor is set to 0
            // instead of dividing 0 by 0.
            float timeDiff = countCorrect > 0 ? (SumTotalAverages(round) / SumTotalPlayerTimes(round)) : 0;
            Debug.Log(string.Format("COUNTING XP: SpeedFactor = {0}  ( {1}  /  {2} )   for {3} correct guessess", timeDiff, SumTotalAverages(round), SumTotalPlayerTimes(round), countCorrect));

            if (mode == GameplayMode.Quick)
            {
                xpGain += countCorrect * ParametersManager.Instance.getInt("reward_quick_xp_perWord", 0);
                xpGain += (int)Math.Ceiling(timeDiff * ParametersManager.Instance.getFloat("reward_quick_xp_timeBonus", 0));
            }
            else if (mode == GameplayMode.TV)
            {
                // A TV round with no correct answer still grants a consolation share of the words
                // from the previous round. Example: factor 0.05, 10 per word and 8 words give
                // ceil(4.0) = 4.
                if (countCorrect == 0)
                {
                    xpGain += (int)Math.Ceiling(ParametersManager.Instance.getFloat("reward_TV_xp_failureFactor", 0.05f) * ParametersManager.Instance.getInt("reward_TV_xp_perWord", 0) * GameGlobals.WordsInPrevRound);
                    Debug.Log(string.Format("COUNTING XP 2: gain = {0}  ( {1}  *  {2} * {3} )", xpGain, ParametersManager.Instance.getFloat("reward_TV_xp_failureFactor", 0.05f), ParametersManager.Instance.getInt("reward_TV_xp_perWord", 0), GameGlobals.WordsInPrevRound));
                }
                else
                {
                    xpGain += countCorrect * ParametersManager.Instance.getInt("reward_TV_xp_perWord", 0);
                    xpGain += (int)(timeDiff * ParametersManager.Instance.getFloat("reward_TV_xp_timeBonus", 0));
                }
            }
            else if (mode == GameplayMode.Tournament)
            {
                xpGain += countCorrect * ParametersManager.Instance.getInt("reward_tournament_xp_perWord", 0);
                xpGain += (int)(timeDiff * ParametersManager.Instance.getFloat("reward_tournament_xp_timeBonus", 0));
            }

            return xpGain;
        }

        /// <summary>
        /// Adds the recorded scores of correct answers only; SumAll is the project's own summing
        /// helper.
        /// </summary>
        public int SumTotalPoints(int round)
        {
            return _gameStats[round].Where(x => x.answerCorrect.HasValue && x.answerCorrect.Value == true).SumAll(x => x.playerScore);
        }

        /// <summary>
        /// With forceAll every entry counts, whether correct, wrong or unanswered.
        /// </summary>
        public float SumTotalAverages(int round, bool forceAll = false)
        {
            return _gameStats[round].Where(x => forceAll || x.answerCorrect.HasValue && x.answerCorrect.Value == true).SumAll(x => x.questionAverageTime);
        }

        public float SumUserTimes(int round)
        {
            return _gameStats[round].Where(x => x.answerCorrect.HasValue && x.answerCorrect.Value == true).SumAll(x => x.playerTime);
        }

        /// <summary>
        /// Same filter as SumTotalAverages, summing the player's normalised times instead.
        /// </summary>
        public float SumTotalPlayerTimes(int round, bool forceAll = false)
        {
            return _gameStats[round].Where(x => forceAll || x.answerCorrect.HasValue && x.answerCorrect.Value == true).SumAll(x => x.playerTime);
        }

        public int CorrectCount(int round)
        {
            return _gameStats[round].Count(x => x.answerCorrect.HasValue && x.answerCorrect.Value == true);
        }

        /// <summary>
        /// True when no entry is wrong or unanswered, which includes a round with no entries.
        /// </summary>
        public bool AllCorrect(int round)
        {
            return _gameStats[round].Any(x => !x.answerCorrect.HasValue || (x.answerCorrect.HasValue && x.answerCorrect.Value == false)) == false;
        }

        /// <summary>
        /// Estimates a community score from average answer times: each entry earns points per
        /// answer scaled by the share of display time left, rounded, and the last entry counts
        /// twice. Example: 2 points per answer, display time 10 and average 4 give round(2 * 6 /
        /// 10) = 1, or round(2.4) = 2 as the last entry.
        /// </summary>
        public float CommunityAverageScore(int round)
        {
            int pointsPerSingleAnswer = ParametersManager.Instance.getInt("reward_quick_score_perWord", 1)
                + ParametersManager.Instance.getInt("reward_quick_score_timeBonus", 1); // word and time bonus

            float wordTimeSum = 0;
            for (int j = 0; j < _gameStats[round].Count; j++)
            {

                float countVal = (j == _gameStats[round].Count - 1) ? 2 : 1; // average last word result counts double

                wordTimeSum += Mathf.RoundToInt(countVal * pointsPerSingleAnswer * (GameGlobals.WordDisplayTime - _gameStats[round][j].questionAverageTime) / GameGlobals.WordDisplayTime);
            }

            return wordTimeSum;
        }

        /// <summary>
        /// Places the player's total on a triangular spread from 0 to twice the average and returns
        /// the share of it below the total. Example: average 10 and total 5 give 25 / 20 = 1.25,
        /// divided by 10 is 0.125, mapped to 14; total 15 gives 8.75 / 10 = 0.875, mapped to 86. A
        /// total of 0 with a positive average matches no branch and stays 0, giving 2.
        /// </summary>
        public int BetterThanOpponentsPercentage(int round)
        {
            float avg = CommunityAverageScore(round);
            float total = SumTotalPoints(round);

            // Deviation equals the average, so rangeMin is always 0; with avg 0 there is no spread
            // to divide by, and a total above it beats all while one at it is in the middle.
            float deviation = avg;

            float rangeMin = avg - deviation;
            float rangeMax = avg + deviation;
            float distToPeakMin = deviation;

            float resultScore = 0;
            if (total < rangeMin)
            {
                resultScore = 0;
            }

            if (total > rangeMin && total <= avg)
            {
                float m = 1.0f / deviation * (total - rangeMin); // slope
                resultScore = m * (total - rangeMin) * 0.5f; // area of triangle
            }

            if (total > avg && total <= rangeMax)
            {
                float m = -1.0f / deviation * (total - avg) + 1;
                resultScore = distToPeakMin - m * (rangeMax - total) * 0.5f;
            }

            if (total > rangeMax)
            {
                resultScore = distToPeakMin;
            }

            float finalPercentResult = distToPeakMin != 0 ? resultScore / distToPeakMin : (total > avg ? 1f : 0.5f);

            // Maps 0 to 1 onto 2 to 98, so the result never reads 0 or 100.
            var percentage = Lerp(finalPercentResult, 2, 98);

            return percentage;
        }

        /// <summary>
        /// Linear map cast to int, which truncates toward zero. Example: 0.5 gives 0.5 * 96 + 2 =
        /// 50.
        /// </summary>
        int Lerp(float m, int min, int max)
        {
            return (int)(m * (max - min) + min);
        }
    }
}
