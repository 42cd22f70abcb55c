/*
 * Wraps the turn-based game service endpoints. Each method builds a request path and, for POSTs, a
 * Hashtable body. It then hands both, with the caller's callbacks, to
 * ServiceManager.Instance.ProcessRequest. Nothing is parsed here, so callers read replies in
 * onSuccess. Numeric values in bodies are sent as strings.
 */
using System.Collections;

public class TurnBasedGameServices
{
    // get game data
    public static void GetGameData(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError)
    {
        string path = @"/tbg/gamedata/get";
        ServiceManager.Instance.ProcessRequest(onSuccess, onError, path, null, true, "GET");
    }

    //profiledata
    public static void GetProfileData(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError)
    {
        string path = @"/tbg/profiledata/get";
        ServiceManager.Instance.ProcessRequest(onSuccess, onError, path, null, true, "GET");
    }

    public static void AddRewardData(int XP, int tokens, PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError)
    {
        string path = @"/tbg/rewardplayer";
        Hashtable money = new Hashtable();
        // The token amount sits under key "0" inside money, next to xp. For example, XP 50 and
        // tokens 10 send xp "50" and money {"0": "10"}.
        money.Add("0", tokens.ToString());
        Hashtable datahash = new Hashtable();
        datahash.Add("xp", XP.ToString());
        datahash.Add("money", money);
        ServiceManager.Instance.ProcessRequest(onSuccess, onError, path, datahash, true, "POST");
    }

    // get tournament
    //GET /tbg/gamedata/get
    public static void GetTournament(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError)
    {
        // Same path and method as GetGameData, so both methods hit the same endpoint.
        string path = @"/tbg/gamedata/get";
        ServiceManager.Instance.ProcessRequest(onSuccess, onError, path, null, true, "GET");
    }

    // get matchmanagement
    // get match list, match info and create match
    public static void GetMatchList(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError, int tournament)
    {
        // The tournament id goes in the query string. For example, tournament 7 requests
        // /tbg/match/list?TournamentID=7.
        string path = @"/tbg/match/list?TournamentID=" + tournament;
        ServiceManager.Instance.ProcessRequest(onSuccess, onError, path, null, true, "GET");
    }

    public static void GetMatchInfo(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError, int matchID)
    {
        // The match id is likewise a query parameter, so 42 requests /tbg/match/info?match_id=42.
        string path = @"/tbg/match/info?match_id=" + matchID;
        ServiceManager.Instance.ProcessRequest(onSuccess, onError, path, null, true, "GET");
    }

    public static void CreateMatch(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError, int tournament, string deviceUniqueIdentifier)
    {
        string path = @"/tbg/match/create";
        Hashtable datahash = new Hashtable();
        // Asks for a closed match with exactly one player: min and max are both 1 and is_open is
        // 0. The preferred team is always -1 and cannot be set by callers.
        datahash.Add("min_players", "1");
        datahash.Add("max_players", "1");
        datahash.Add("host_preferred_team", "-1");
        datahash.Add("tournament", tournament.ToString());
        datahash.Add("is_open", "0");

        Hashtable appdata = new Hashtable();
        // The device identifier travels inside app_specific_data, not at the top level of the
        // body.
        appdata.Add("device_id", deviceUniqueIdentifier);
        datahash.Add("app_specific_data", appdata);

        ServiceManager.Instance.ProcessRequest(onSuccess, onError, path, datahash, true, "POST");
    }

    // submit turn
    public static void EndTurn(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError, string matchID, string playerID, string score, string timeMS)
    {
        string path = @"/tbg/match/endturn";
        Hashtable datahash = new Hashtable();
        datahash.Add("match_id", matchID);
        datahash.Add("player_id", playerID);

        // Score and time are passed through as the caller's strings inside app_specific_data. No
        // check or conversion happens here.
        Hashtable appdata = new Hashtable();
        appdata.Add("score", score);
        appdata.Add("time_ms", timeMS);
        datahash.Add("app_specific_data", appdata);

        ServiceManager.Instance.ProcessRequest(onSuccess, onError, path, datahash, true, "POST");
    }

    public static void StartTurn(PlayLiveEventHandler onSuccess, PlayLiveEventHandler onError, string matchID, string playerID)
    {
        // Sends only the match and player ids, with no app-specific data.
        string path = @"/tbg/match/startturn";
        Hashtable datahash = new Hashtable();
        datahash.Add("match_id", matchID);
        datahash.Add("player_id", playerID);

        ServiceManager.Instance.ProcessRequest(onSuccess, onError, path, datahash, true, "POST");
    }
}
