/*
 * Records one answer for the replay stats. ToString shows the player's time against the question's
 * average time, then CORRECT, WRONG or, when answerCorrect is null, NO ANSWER, and then the score.
 */
using UnityEngine;

namespace Assets.Scripts.GamePlay.Scoring
{
    public class StatsItem
    {
        public float questionAverageTime = 0;
        public float playerTime = 0;
        public bool? answerCorrect;
        public int playerScore;

        public override string ToString()
        {
            return "Time: " + playerTime + "/" + questionAverageTime + ", " + (answerCorrect.HasValue ?  (answerCorrect.Value ? "CORRECT" : "WRONG") : "NO ANSWER") + " Score: " + playerScore;
        }
    }
}
