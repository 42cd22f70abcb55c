using Assets.Scripts.GamePlay;

/// <summary>
/// One leaderboard entry. AccountID, AccountName, Rank and Value come from the server; Level and
/// Picture are filled in afterwards from the players' profiles. Two entries are equal only when
/// they are the same object.
/// </summary>
public class Score
{
    public string AccountID { get; set; }
    public string AccountName { get; set; }

    /// <summary>
    /// 1 is the best.
    /// </summary>
    public int Rank { get; set; }

    /// <summary>
    /// The leaderboard value as posted: for a tournament, total score × 100000 + 99999 − total
    /// time in 10 ms units (see TournamentManager.FinishedRound).
    /// </summary>
    public int Value { get; set; }

    public int Level { get; set; }
    public string Picture { get; set; }

    /// <summary>
    /// The total time in milliseconds that Value carries in its last five digits.
    /// </summary>
    public int Time
    {
        get { return (GameGlobals.ScoreTimeMinus - Value % GameGlobals.ScoreMultiplier) * 10; }
    }

    public override string ToString()
    {
        return string.Format("[Score: AccountID={0}, AccountName={1}, Rank={2}, Value={3}, Level={4}, Picture={5}]", AccountID, AccountName, Rank, Value, Level, Picture);
    }
}
