/*
 * Plain data holder for the values shown in one leaderboard row.
 */
using UnityEngine;

public class MiniLeaderboardEntry
{
    public int positionArray;
    public bool isPlayer;
    public string name;
    public int points;
    public int rank;
    public string avatar;
}
