/*
 * Carries one player's score, rank text and numeric player ID.
 */
using UnityEngine;

namespace Assets.Scripts.GamePlay.Scoring
{
    public class ScoreUnit
    {
        public int score;
        public string rank;
        public int playerID;
    }
}
