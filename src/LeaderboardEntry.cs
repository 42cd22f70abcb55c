using Assets.Scripts.GamePlay;
using Assets.Scripts.Tools;
using UnityEngine;

/// <summary>
/// One row of the tournament leaderboard; TournamentLeaderboardsController instantiates the prefab
/// and fills it with one score.
/// </summary>
public class LeaderboardEntry : MonoBehaviour
{
    public UILabel rank;
    public UILabel rankNumerator;
    public UILabel playerName;
    public UILabel level;
    public UILabel points;
    public UILabel time;
    public UITexture avatar;
    public UISprite body;

    public void SetRank(int rank)
    {
        this.rank.text = rank.ToString();
        if (rankNumerator != null)
        {
            rankNumerator.text = GameGlobals.OrderNumerator(rank);
        }
    }

    public void SetName(string name)
    {
        playerName.text = name;
    }

    public void SetLevel(int level)
    {
        this.level.text = level.ToString();
    }

    /// <summary>
    /// The leaderboard value is the score times ScoreMultiplier plus the time part, so the score is
    /// its quotient.
    /// </summary>
    public void SetPoints(int value)
    {
        points.text = (value / GameGlobals.ScoreMultiplier).ToString();
    }

    public void SetTime(int milliseconds)
    {
        time.text = Utils.StringToHarryTime(milliseconds);
    }

    /// <summary>
    /// The download runs on the request script, as the controller switches the rows' root off and on
    /// right after filling them, which would stop a coroutine of the row itself.
    /// </summary>
    public void SetAvatar(string pictureName)
    {
        GameGlobals.LoadAvatar(ServiceManager.Instance.RequestScript, (tex) =>
        {
            // The row may be unloaded before the picture arrives.
            if (this != null)
            {
                avatar.mainTexture = tex;
            }
        }, pictureName);
    }

    /// <summary>
    /// Highlights the player's own row.
    /// </summary>
    public void SetUp(bool isMe)
    {
        if (isMe && body != null)
        {
            body.spriteName = "white_tran_icon_background";
        }
    }
}
