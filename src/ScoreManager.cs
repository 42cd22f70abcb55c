/*
 * Simulates the AI opponents of a quiz round and scores every finished answer. StartRound builds
 * the round's state: one planned answer time per opponent, a stack of scores handed out in answer
 * order, and a shuffled queue of opponent IDs. UpdateTime advances the clocks, and UpdateScore
 * makes an opponent answer once its time has passed. AddFinishedPlayer scores each finish and
 * pushes a ScoreUnit for CheckAndPopPendingScore, and it settles all remaining opponents when the
 * user answers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using Assets.Scripts.GamePlay.Scoring;
using Assets.Scripts.GamePlay.IngameManagement;

public class ScoreManager
{
    private static ScoreManager _instance;
    /// <summary>
    /// Created on first access, so all callers share its round state.
    /// </summary>
    public static ScoreManager Instance
    {
        get
        {
            if (_instance == null)
                _instance = new ScoreManager();

            return _instance;
        }
    }

    public float RoundTime { get; private set; }
    public float TotalTime { get; private set; }
    /// <summary>
    /// Set when the user finishes; while it is true, UpdateTime freezes both clocks.
    /// </summary>
    public bool TimerStopped = false;

    public int FinalsLadderReached { get; set; }
    public bool EveryoneAnswered { get { return playersLeft <= 0; } }

    /// <summary>
    /// Set to PlayersCount each round and lowered by every AddFinishedPlayer call. Once it is
    /// negative, calls return before scoring, so at most PlayersCount finishes are scored per
    /// round.
    /// </summary>
    private int playersLeft = 0;
    private bool userLeft = false;
    /// <summary>
    /// Planned times of the opponents who have not answered yet. Entries leave through UpdateScore,
    /// or all at once when the user answers.
    /// </summary>
    List<float> opponentTimes = new List<float>();

    /// <summary>
    /// This is a stack, so the latest finish is popped first.
    /// </summary>
    Stack<ScoreUnit> pendingScores = new Stack<ScoreUnit>();
    /// <summary>
    /// Holds opponent IDs 1 to PlayersCount - 1 in shuffled order; 0 is the user's ID.
    /// </summary>
    List<int> remainingQueue = new List<int>();
    Stack<int> remainingScores = new Stack<int>();

    private float answerTimeWeighting = 0; //The Higher this number is, the faster the AI answers.
    private float noAnswerChance = 0;
    private bool lastRound;

    /// <summary>
    /// GenerateChances must run first, because GenerateTimes uses the weighting and surrender
    /// chance it sets.
    /// </summary>
    public void StartRound(float expectedRoundTime, bool lastRound = false)
    {
        this.lastRound = lastRound;
        RoundTime = 0;
        GenerateChances();
        GenerateTimes(expectedRoundTime);
        GenerateStacks();
        playersLeft = RoundsManager.Instance.PlayersCount;
        userLeft = true;
    }

    /// <summary>
    /// Any difficulty other than Easy and Normal, Scud included, uses the hard values.
    /// </summary>
    void GenerateChances()
    {
        if(GameGlobals.currentDifficulty == Difficulty.Easy)
            answerTimeWeighting = ParametersManager.Instance.getFloat("opponent_thinkTime_easy_weighting ", 1.5f);
        else if(GameGlobals.currentDifficulty == Difficulty.Normal)
            answerTimeWeighting = ParametersManager.Instance.getFloat("opponent_thinkTime_normal_weighting ", 2f);
        else
            answerTimeWeighting = ParametersManager.Instance.getFloat("opponent_thinkTime_hard_weighting ", 2.5f);

        if (GameGlobals.currentDifficulty == Difficulty.Easy)
            noAnswerChance = ParametersManager.Instance.getFloat("opponent_thinkTime_easy_surrenderChance", 0.1f);
        else if (GameGlobals.currentDifficulty == Difficulty.Normal)
            noAnswerChance = ParametersManager.Instance.getFloat("opponent_thinkTime_normal_surrenderChance", 0.06f);
        else
            noAnswerChance = ParametersManager.Instance.getFloat("opponent_thinkTime_hard_surrenderChance", 0.04f);
    }

    /// <summary>
    /// Unlike StartRound, this also zeroes the total clock and the finals ladder, and lastRound
    /// falls back to false through the default argument.
    /// </summary>
    public void Reset(float expectedRoundTime)
    {
        ClearFinalsData();
        TotalTime = 0;
        RoundTime = 0;

        StartRound(expectedRoundTime);
    }

    /// <summary>
    /// A stack pops in reverse push order. Normally the first four correct answers get 5, 3, 2 and
    /// 1, and later ones get 0 through PopNextScore. In round 2 or Quick mode the first correct
    /// answer gets 1 and the rest get 0.
    /// </summary>
    void GenerateStacks()
    {
        remainingScores.Clear();
        // All wrong
        if (RoundsManager.Instance.CurrentRound == 2 || GameGlobals.currentGameMode == GameplayMode.Quick)
        {
            for (int i = 0; i < 3; i++)
            {
                remainingScores.Push(0);
            }

            remainingScores.Push(1);
            return;
        }

        remainingScores.Push(1);
        remainingScores.Push(2);
        remainingScores.Push(3);
        remainingScores.Push(5);
        
    }

    /// <summary>
    /// An opponent who does not surrender gets a uniform time between expectedRoundTime / weighting
    /// and expectedRoundTime * weighting, for example 5 to 20 for 10 seconds and a weighting of 2.
    /// </summary>
    void GenerateTimes(float expectedRoundTime)
    {
        opponentTimes.Clear();
        remainingQueue.Clear();
        for (int i = 0; i < RoundsManager.Instance.PlayersCount - 1; i++)
        {
            //Will the enemy surrender (cry)?
            if (noAnswerChance > Random.value)
            {
                // UpdateScore lets this opponent answer only once RoundTime passes 1000.
                opponentTimes.Add(1000);
            }
            else
            {
                //The less time he takes to think , the closer he is to average time
                float generatedTime = Random.Range(expectedRoundTime / answerTimeWeighting, expectedRoundTime * answerTimeWeighting);

                // Add extra time if it is the SemiFinal round
                if (GameGlobals.currentGameMode == GameplayMode.TV && RoundsManager.Instance.CurrentRound == 2)
                {
                    float addMin = ParametersManager.Instance.getFloat("opponent_thinkTime_semiFinal_add_min", 2f);
                    float addMax = ParametersManager.Instance.getFloat("opponent_thinkTime_semiFinal_add_max", 5f);
                    // In the TV semifinal only, this adds 2 to 5 more seconds by default.
                    generatedTime += Random.Range( addMin, addMax );
                }

                opponentTimes.Add(generatedTime);
            }
            remainingQueue.Add(i + 1);
        }

        remainingQueue.Shuffle();
    }

    public float GetNextOpponentAnswerTime()
    {
        // Returns the last list entry, which is not necessarily the smallest time; an empty list
        // throws.
        return opponentTimes[opponentTimes.Count - 1];
    }
    
    //Finals Stuff
    Color Color(int r, int g, int b)
    {
        return new Color( r / 255f ,  g / 255f , b /255f);
    }

    /// <summary>
    /// Steps 2 and 3 share a color, and any step outside 0 to 8 gets the last color.
    /// </summary>
    public Color GetFinalsLadderColor(int step)
    {
        if (step == 0)
            return Color(153, 204, 51);

        if (step == 1)
            return Color(207, 208, 42);

        if (step == 2)
            return Color(245, 211, 15);

        if (step == 3)
            return Color(245, 211, 15);

        if (step == 4)
            return Color(253, 198, 10);
        
        if (step == 5)
            return Color(246, 167, 12);
        
        if (step == 6)
            return Color(248, 119, 0);
        
        if (step == 7)
            return Color(229, 83, 35);
        
        if (step == 8)
            return Color(227, 29, 36);

        return Color(228, 29, 53);
    }

    float DifficultyMultiplier()
    {
        if (GameGlobals.currentDifficulty == Difficulty.Easy)
            return ParametersManager.Instance.getFloat("reward_TV_token_finaleMultiplier_easy", 1);
        else if (GameGlobals.currentDifficulty == Difficulty.Normal)
            return ParametersManager.Instance.getFloat("reward_TV_token_finaleMultiplier_normal", 1); 
        else
            return ParametersManager.Instance.getFloat("reward_TV_token_finaleMultiplier_hard", 1);
    }
    
    /// <summary>
    /// Reads parameter step + 1 and rounds up after applying the multiplier: 3 tokens at 1.5 shows
    /// 5.
    /// </summary>
    public int GetFinalsLadderTokensDisplay(int step)
    {
        return Mathf.CeilToInt(DifficultyMultiplier() * ParametersManager.Instance.getInt("reward_TV_token_perFinaleLadder" + (step + 1), 0));
    }
    
    /// <summary>
    /// Step s reads ladder s, which is the value shown for step s - 1, and walks down past zero
    /// entries. For example, step 4 with ladder4 = 0, ladder3 = 10 and multiplier 1.5 gives 15. If
    /// every entry is zero, ladder1 is read without the multiplier.
    /// </summary>
    public int GetFinalsLadderTokensValue(int step)
    {
        if (step == 0)
        {
            return 0;
        }

        float diffMultiplier = DifficultyMultiplier();

        // If it is not the checkpoint, or it's 0 in the parameters, go to the closest step that is not 0
        for (int i = step; i >=0; i--)
        {
            int val = ParametersManager.Instance.getInt("reward_TV_token_perFinaleLadder" + (i), 0);

            if (val == 0)
                continue;

            return Mathf.CeilToInt(diffMultiplier * val);
        }
        
        return ParametersManager.Instance.getInt("reward_TV_token_perFinaleLadder1" , 0);;
    }
    
    public int GetFinalsLadderScoreDisplay(int step)
    {
        return ParametersManager.Instance.getInt("reward_tournament_score_forLadder" + (step + 1), 0);
    }
    
    /// <summary>
    /// Uses the same walk as GetFinalsLadderTokensValue, but without a multiplier.
    /// </summary>
    public int GetFinalsLadderScoreValue(int step)
    {
        if (step == 0)
        {
            return 0;
        }

        // If it is not the checkpoint, or it's 0 in the parameters, go to the closest step that is not 0
        for (int i = step; i >= 0; i--)
        {
            int val = ParametersManager.Instance.getInt("reward_tournament_score_forLadder" + (i), 0);
            if (val == 0)
                continue;
            return val;
        }

        return ParametersManager.Instance.getInt("reward_tournament_score_forLadder1", 0);
    }

    void ClearFinalsData()
    {
        FinalsLadderReached = 0;
    }

    /// <summary>
    /// RoundTime is what UpdateScore compares with opponent times, while TotalTime spans all rounds
    /// and feeds GetTimeString.
    /// </summary>
    public void UpdateTime(float delay = 0)
    {
        if (TimerStopped) return;

        TotalTime += Time.deltaTime + delay;
        RoundTime += Time.deltaTime + delay;
    }

    /// <summary>
    /// At most one opponent answers per call: the first in list order whose time has passed. The
    /// break also avoids reading indices shifted by RemoveAt.
    /// </summary>
    public void UpdateScore()
    {
        for (int i = 0; i < opponentTimes.Count; i++)
        {
            if (RoundsManager.Instance.CurrentRound != 2 && opponentTimes[i] < RoundTime)
            {
                MakeOpponentAnswer(opponentTimes[i]);
                opponentTimes.RemoveAt(i);
                break;
            }
        }
    }

    int PopNextScore()
    {
        return remainingScores.Count > 0 ? remainingScores.Pop() : 0;
    }

    /// <summary>
    /// The answer is correct when Random.value exceeds the mistake chance, for example above 0.1 on
    /// Easy by default.
    /// </summary>
    public bool MakeOpponentAnswer(float answerTime)
    {
        float mistakeChance;

        if (GameGlobals.currentDifficulty == Difficulty.Easy)
            mistakeChance = ParametersManager.Instance.getFloat("opponent_mistakeChance_easy", 0.1f);
        else if (GameGlobals.currentDifficulty == Difficulty.Normal)
            mistakeChance = ParametersManager.Instance.getFloat("opponent_mistakeChance_normal", 0.06f);
        else
            mistakeChance = ParametersManager.Instance.getFloat("opponent_mistakeChance_hard", 0.04f);

        bool result = Random.value > mistakeChance;
        AddFinishedPlayer(false, result, answerTime);

        // In round 2, a correct opponent answer records the user as finished without an answer at
        // the same time, and that call in turn settles the other pending opponents.
        if (result && userLeft && RoundsManager.Instance.CurrentRound == 2)
            AddFinishedPlayer(true, null, answerTime);

        return result;
    }

    /// <summary>
    /// opponentTimes is not emptied here, so the user's call walks those opponents again. Those
    /// extra calls return before scoring once playersLeft is below zero.
    /// </summary>
    public void TimeoutRemainingPlayers()
    {
        for (int i = 0; i < opponentTimes.Count; i++)
        {
            AddFinishedPlayer(false, null, GameGlobals.WordDisplayTime);
        }

        if(userLeft)
            AddFinishedPlayer(true, null, GameGlobals.WordDisplayTime);
    }

    public void AddFinishedPlayer(bool isUser, bool? isCorrect)
    {
        AddFinishedPlayer(isUser, isCorrect, RoundTime);
    }

    public void AddFinishedPlayer(bool isUser, bool? isCorrect, float answerTime)
    {
        // Freezing the clocks makes later two-argument calls use the user's finishing time.
        if(isUser)
        {
            TimerStopped = true;
            userLeft = false;
        }

        playersLeft--;
        if (playersLeft < 0)
            return;

        // From here on, no answer counts as wrong, so a score is always pushed and the stats
        // receive false.
        if (!isCorrect.HasValue)
            isCorrect = false;

        ScoreUnit score = new ScoreUnit();
        if (isCorrect.Value)
        {
            // The score is popped even when Quick mode replaces it for the user.
            score.score = PopNextScore();

            if (isUser && GameGlobals.currentGameMode == GameplayMode.Quick)
            {
                score.score = ParametersManager.Instance.getInt("reward_quick_score_perWord", 1);
                int timeBonus = ParametersManager.Instance.getInt("reward_quick_score_timeBonus", 1);
                // The bonus falls linearly to 0 at WordDisplayTime. With perWord 1, timeBonus 10,
                // a display time of 10 and an answer at 3, the score is 1 + 7 = 8.
                score.score += Mathf.RoundToInt(timeBonus * (GameGlobals.WordDisplayTime - answerTime) / GameGlobals.WordDisplayTime);
            }
        }
        else
        {
            score.score = 0;
        }

        // The last round doubles scores, except in round 2.
        if(lastRound && RoundsManager.Instance.CurrentRound != 2)
            score.score *= 2;

        if(!isUser)
        {
            // With the queue empty, playerID stays 0, the same as the user's ID.
            if(remainingQueue.Count > 0)
            {
                score.playerID = remainingQueue[0];
                remainingQueue.RemoveAt(0);
            }
        }
        else
        {
            // The user is ID 0. Each pending opponent then either surrenders or answers now at its
            // planned time.
            score.playerID = 0;

            //Clear all remaining opponent with same rules as the local player
            for (int i = 0; i < opponentTimes.Count; i++)
            {
                //Will the enemy surrender (cry)?
                if (noAnswerChance > Random.value)
                {
                    AddFinishedPlayer(false, null);
                    continue;
                }

                MakeOpponentAnswer(opponentTimes[i]);
            }

            // Emptied so these opponents are not settled again.
            opponentTimes.Clear();
        }

        if (isCorrect.HasValue)
            pendingScores.Push(score);

        // If Tournament mode, add the player's reward points
        if (isUser && GameGlobals.currentGameMode == GameplayMode.Tournament)
             GameGlobals.playerProfile.PlayerInfo.Points += score.score;

        // Also ensure that it will be added to the replay stats
        StatsManager sm = StatsManager.Instance;
        // Only the user's answers reach StatsManager.
        if (isUser)
        {
            sm.PlayerAnswered(
                RoundsManager.Instance.CurrentRound,
                GameManager.Instance.question.averageTime,
                answerTime,
                isCorrect,
                score.score
                );
        }
    }

    /// <summary>
    /// Returns null when no score is waiting.
    /// </summary>
    public ScoreUnit CheckAndPopPendingScore()
    {
        if (pendingScores.Count > 0)
        {
            return pendingScores.Pop();
        }
        return null;
    }

	public string GetTimeString()
	{
        return GameGlobals.TimeToString(TotalTime);
	}
}
