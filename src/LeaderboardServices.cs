using System;
using System.Collections;
using Assets.Scripts.Tools;

/// <summary>
/// Static wrappers for the leaderboard endpoints. Entries come back best first, rank 1 being the
/// best.
/// </summary>
public class LeaderboardServices
{
    #region Static stuff

    /// <summary>
    /// Expects {"response":[{account_id, account_name, rank, value}, ...]} with rank and value as
    /// numbers. Any bad entry fails the whole list and returns the raw data.
    /// </summary>
    private static GetScoresEventArgs ToGetScoresEventArgs(string data)
    {
        try
        {
            Hashtable decoded = MiniJSON.JsonDecode(data) as Hashtable;
            ArrayList response = decoded["response"] as ArrayList;
            Score[] scores = new Score[response.Count];
            for (int i = 0; i < response.Count; i++)
            {
                Hashtable entry = response[i] as Hashtable;
                scores[i] = new Score
                {
                    AccountID = ServiceManager.Instance.DecodeString(entry, "account_id"),
                    AccountName = ServiceManager.Instance.DecodeString(entry, "account_name"),
                    Rank = ServiceManager.Instance.DecodeInteger(entry, "rank"),
                    Value = ServiceManager.Instance.DecodeInteger(entry, "value")
                };
            }
            return new GetScoresEventArgs(scores, true);
        }
        catch (Exception e)
        {
            Utils.Log(e.Message);
            return new GetScoresEventArgs(data, false);
        }
    }

    /// <summary>
    /// Expects {"response":{"count":n}}.
    /// </summary>
    private static GetLeaderboardsScoreCountEventArgs ToGetLeaderboardsScoreCountEventArgs(string data)
    {
        try
        {
            Hashtable decoded = MiniJSON.JsonDecode(data) as Hashtable;
            Hashtable response = decoded["response"] as Hashtable;
            return new GetLeaderboardsScoreCountEventArgs((int)(double)response["count"], true);
        }
        catch (Exception e)
        {
            Utils.Log(e.Message);
            return new GetLeaderboardsScoreCountEventArgs(data, false);
        }
    }

    #endregion

    #region GetLeaderboardScores
    /// <summary>
    /// filter is appended to the query as given (e.g. "filter=me" for the caller's own entry only);
    /// null or empty sends none. limit and offset (0-based index of the first entry) are left out
    /// when negative.
    /// </summary>
    public static void GetLeaderboardScores(GetScoresEventHandler onSuccess, PlayLiveEventHandler onError, string leaderboardId, string filter, int limit, int offset)
    {
        string url = "/leaderboard/scores?leaderboard_id=" + leaderboardId;
        if (!string.IsNullOrEmpty(filter))
        {
            url += "&" + filter;
        }
        if (limit >= 0)
        {
            url += "&limit=" + limit;
        }
        if (offset >= 0)
        {
            url += "&offset=" + offset;
        }
        ServiceManager.Instance.ProcessRequest(
            (s, e) =>
            {
                if (onSuccess != null) onSuccess(s, LeaderboardServices.ToGetScoresEventArgs(e.ToString()));
            },
            onError, url, null, true, "GET"
        );
    }
    #endregion

    #region GetFriendsLeaderboardScores
    /// <summary>
    /// The entries of the accounts attached to the given provider ids (e.g. Facebook ids), plus the
    /// caller's own, ranked among themselves.
    /// </summary>
    public static void GetFriendsLeaderboardScores(GetScoresEventHandler onSuccess, PlayLiveEventHandler onError, string leaderboardId, string provider, string[] providerIds)
    {
        string url = "/leaderboard/scores/friends?leaderboard_id=" + leaderboardId
            + "&provider=" + provider
            + "&ids=" + string.Join(",", providerIds);
        ServiceManager.Instance.ProcessRequest(
            (s, e) =>
            {
                if (onSuccess != null) onSuccess(s, LeaderboardServices.ToGetScoresEventArgs(e.ToString()));
            },
            onError, url, null, true, "GET"
        );
    }
    #endregion

    #region PostScore
    /// <summary>
    /// Sends the caller's value; the server keeps the best value per account. value goes as a
    /// string, e.g. 42 becomes "42".
    /// </summary>
    public static void PostScore(BooleanEventHandler onSuccess, PlayLiveEventHandler onError, string leaderboardId, int value)
    {
        string url = "/leaderboard/score";
        Hashtable parameters = new Hashtable();
        parameters.Add("leaderboard_id", leaderboardId);
        parameters.Add("value", value.ToString());
        ServiceManager.Instance.ProcessRequest(
            (s, e) =>
            {
                if (onSuccess != null) onSuccess(s, ServiceManager.Instance.ToBooleanEventArgs(e.ToString()));
            },
            onError, url, parameters, true, "POST"
        );
    }
    #endregion

    #region GetLeaderboardsScoresCount
    public static void GetLeaderboardsScoresCount(GetLeaderboardsScoreCountEventHandler onSuccess, PlayLiveEventHandler onError, string leaderboardId)
    {
        string url = "/leaderboard/count?leaderboard_id=" + leaderboardId;
        ServiceManager.Instance.ProcessRequest(
            (s, e) =>
            {
                if (onSuccess != null) onSuccess(s, LeaderboardServices.ToGetLeaderboardsScoreCountEventArgs(e.ToString()));
            },
            onError, url, null, true, "GET"
        );
    }
    #endregion
}
