/*
 * Tracks a finals score ladder of child Award objects: each correct answer lights the next award
 * and each wrong answer takes the latest one back, but never below the value saved by
 * LockGuaranteed. Start must run first, since it fills the award list, resets the counters and
 * sets the shared Instance. Both notify methods also update a signed answer streak that shifts the
 * shared difficulty modifier and reloads questions outside tournaments.
 */
using Assets.Scripts.Common;
using Assets.Scripts.GamePlay;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AwardsPointsManager : MonoBehaviour
{
    public static AwardsPointsManager Instance;

    private List<Award> awards = new List<Award>();
    public bool UserWon
    {
        get { return Correct == 10; }
    }

    public int Correct
    {
        get; private set;
    }

    private int guaranteedValue;
    /// <summary>
    /// Signed streak: positive counts consecutive correct answers, negative counts consecutive
    /// wrong ones.
    /// </summary>
    private int repetition;
    private int repetitionTreshold;

    public void LockGuaranteed()
    {
        guaranteedValue = Correct;
    }

    void Start()
    {
        GameGlobals.FinalsDifficultyModifier = 0;

        if (GameGlobals.currentDifficulty == Difficulty.Easy)
        {
            repetitionTreshold = ParametersManager.Instance.getInt("gameStructure_TV_round4_wordsDifficulty_easyMode_threshold", 4);
        }
        else if (GameGlobals.currentDifficulty == Difficulty.Normal)
        {
            repetitionTreshold = ParametersManager.Instance.getInt("gameStructure_TV_round4_wordsDifficulty_normalMode_threshold", 4);
        }
        else
        {
            repetitionTreshold = ParametersManager.Instance.getInt("gameStructure_TV_round4_wordsDifficulty_hardMode_threshold", 4);
        }

        Instance = this;
        awards = GetComponentsInChildren<Award>().ToList();
        Correct = 0;
        guaranteedValue = 0;

        for (int i = 0; i < awards.Count; i++)
        {
            // Indices run in reverse, so with 10 awards the first child gets 9 and the last gets
            // 0.
            awards[i].Init(awards.Count - i - 1);
        }

        if (GameGlobals.currentGameMode == GameplayMode.Tournament)
            SetupForTournament();
    }

    private void SetupForTournament()
    {
        transform.localPosition = transform.localPosition + new Vector3(0, -70, 0);
    }


    public void SetActive(bool active)
    {
        gameObject.SetActive(active);
    }

    public void NotifyCorrectAnswer()
    {
        HandleRepetition(true);

        if (Correct == 10)
            return;

        // The index is taken before the increment: with 10 awards and Correct at 0, award 9 is
        // granted and Correct becomes 1.
        awards[awards.Count - Correct++ - 1].NotifyAward();
        ScoreManager.Instance.FinalsLadderReached = Correct;
    }

    public void NotifyWrongAnswer()
    {
        HandleRepetition(false);

        if (Correct == guaranteedValue)
            return;

        // Decrementing first reaches the award granted last: Correct 3 becomes 2, taking back
        // index 7, the one granted when Correct went from 2 to 3.
        awards[awards.Count - --Correct - 1].TakeBackAward(false);
        ScoreManager.Instance.FinalsLadderReached = Correct;
    }
    
    void HandleRepetition(bool goodAnswer)
    {
        if (GameGlobals.currentGameMode == GameplayMode.Tournament)
        {
            return;
        }

        if (goodAnswer) {
            if (repetition >= 0)
            {
                repetition++;
            }
            else
            {
                // A correct answer after wrong ones restarts the streak at 1 instead of adding to
                // a negative count.
                repetition = 1;
            }
        }
        else
        {
            if (repetition <= 0)
            {
                repetition--;
            }
            else
            {
                repetition = -1;
            }
        }

        // With a threshold of 4, four answers in a row of one kind move the modifier by one and
        // reset the streak.
        if (repetition == repetitionTreshold || repetition == -repetitionTreshold)
        {
            GameGlobals.FinalsDifficultyModifier += repetition > 0 ? 1 : -1;
            GameManager.Instance.ReloadQuestions(false);
            repetition = 0;

            Debug.Log("Swapping difficulty: " + GameGlobals.FinalsDifficultyModifier);
        }
    }
}
