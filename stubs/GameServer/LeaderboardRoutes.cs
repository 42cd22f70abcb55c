// Stand-in for the game's server: leaderboards (best score per account).
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// /leaderboard/* (LeaderboardServices.cs). Entries are ranked by value, best first; equal values keep
    /// the order in which they were reached.
    /// </summary>
    public static class LeaderboardRoutes
    {
        public static void Register(Router router)
        {
            router.Add("GET", "/leaderboard/scores", true, GetScores);
            router.Add("GET", "/leaderboard/scores/friends", true, GetFriendsScores);
            router.Add("POST", "/leaderboard/score", true, PostScore);
            router.Add("GET", "/leaderboard/count", true, r => ApiResult.Ok(new JsonObject { ["count"] = r.State.RankedEntries(r.Param("leaderboard_id")).Count }));
        }

        /// <summary>
        /// ?leaderboard_id=id[&amp;filter=me][&amp;limit=n][&amp;offset=n]: entries from the 0-based offset, at most
        /// limit of them; filter=me gives only the caller's entry (or none).
        /// </summary>
        private static ApiResult GetScores(ApiRequest r)
        {
            List<LeaderboardEntry> ranked = r.State.RankedEntries(r.Param("leaderboard_id"));
            IEnumerable<LeaderboardEntry> shown = r.Param("filter") == "me"
                ? ranked.Where(e => e.AccountId == r.Account.Id)
                : ranked.Skip(int.Parse(r.Param("offset") ?? "0")).Take(r.Param("limit") == null ? ranked.Count : int.Parse(r.Param("limit")));
            return Reply(r.State, ranked, shown);
        }

        /// <summary>
        /// ?leaderboard_id=id&amp;provider=p&amp;ids=a,b: the entries of the accounts attached to those provider
        /// users, plus the caller's, ranked among themselves.
        /// </summary>
        private static ApiResult GetFriendsScores(ApiRequest r)
        {
            HashSet<string> accountIds = new HashSet<string> { r.Account.Id };
            foreach (string providerId in r.Param("ids").Split(','))
            {
                Account friend = r.State.FindAccountByProvider(r.Param("provider"), providerId);
                if (friend != null)
                {
                    accountIds.Add(friend.Id);
                }
            }
            List<LeaderboardEntry> ranked = r.State.RankedEntries(r.Param("leaderboard_id")).Where(e => accountIds.Contains(e.AccountId)).ToList();
            return Reply(r.State, ranked, ranked);
        }

        /// <summary>
        /// {leaderboard_id, value:"n"}: keeps the caller's best value. Answers {}.
        /// </summary>
        private static ApiResult PostScore(ApiRequest r)
        {
            string leaderboardId = r.Param("leaderboard_id");
            int value = int.Parse(r.Param("value"));
            if (!r.State.Leaderboards.ContainsKey(leaderboardId))
            {
                r.State.Leaderboards[leaderboardId] = new Dictionary<string, LeaderboardEntry>();
            }
            LeaderboardEntry entry = r.State.Leaderboards[leaderboardId].GetValueOrDefault(r.Account.Id);
            if (entry == null || value > entry.Value)
            {
                r.State.Leaderboards[leaderboardId][r.Account.Id] = new LeaderboardEntry { AccountId = r.Account.Id, Value = value, PostedAt = r.Now };
            }
            return ApiResult.Empty();
        }

        /// <summary>
        /// [{account_id, account_name, rank, value}] of the shown entries, ranked by their place in the ranked list.
        /// </summary>
        private static ApiResult Reply(ServerState state, List<LeaderboardEntry> ranked, IEnumerable<LeaderboardEntry> shown)
        {
            JsonArray list = new JsonArray();
            foreach (LeaderboardEntry entry in shown)
            {
                // An account without a name (made by a broadcaster sign-in) is shown by its number.
                string name = state.Accounts[entry.AccountId].FullName;
                list.Add(new JsonObject
                {
                    ["account_id"] = entry.AccountId,
                    ["account_name"] = name.Length > 0 ? name : "Joueur " + entry.AccountId,
                    ["rank"] = ranked.IndexOf(entry) + 1,
                    ["value"] = entry.Value
                });
            }
            return ApiResult.Ok(list);
        }
    }
}
