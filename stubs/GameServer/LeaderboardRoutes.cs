// Stand-in for the game's server: leaderboards (best score per account).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// /leaderboard/* for LeaderboardServices (paths from DESIGN.md). Entries are ranked by value,
    /// best first; equal values keep the order in which they were reached.
    /// </summary>
    public static class LeaderboardRoutes
    {
        public static void Register(Router router)
        {
            router.Add("GET", "/leaderboard/scores", AuthMode.Required, GetScores);
            router.Add("GET", "/leaderboard/scores/friends", AuthMode.Required, GetFriendsScores);
            router.Add("POST", "/leaderboard/score", AuthMode.Required, PostScore);
            router.Add("GET", "/leaderboard/count", AuthMode.Required, GetCount);
        }

        /// <summary>
        /// GET /leaderboard/scores?leaderboard_id=id[&amp;filter=me][&amp;limit=n][&amp;offset=n]: entries from the
        /// 0-based offset, at most limit of them; filter=me gives only the caller's entry (or none).
        /// </summary>
        private static ApiResult GetScores(ApiRequest r)
        {
            string leaderboardId = r.Param("leaderboard_id");
            if (string.IsNullOrEmpty(leaderboardId))
            {
                return ApiResult.Error(400, "leaderboard_id is required.");
            }
            List<LeaderboardEntry> ranked = r.State.RankedEntries(leaderboardId);
            JsonArray list = new JsonArray();
            if (string.Equals(r.Param("filter"), "me", StringComparison.OrdinalIgnoreCase))
            {
                int index = ranked.FindIndex(e => e.AccountId == r.Account.Id);
                if (index >= 0)
                {
                    list.Add(EntryObject(r.State, ranked[index], index + 1));
                }
                return ApiResult.Ok(list);
            }

            int offset = 0;
            int limit = int.MaxValue;
            string offsetText = r.Param("offset");
            string limitText = r.Param("limit");
            if (offsetText != null && (!ApiRequest.TryInt(offsetText, out offset) || offset < 0))
            {
                return ApiResult.Error(400, "offset must be a number of entries to skip.");
            }
            if (limitText != null && (!ApiRequest.TryInt(limitText, out limit) || limit < 0))
            {
                return ApiResult.Error(400, "limit must be a number of entries.");
            }
            for (int i = offset; i < ranked.Count && list.Count < limit; i++)
            {
                list.Add(EntryObject(r.State, ranked[i], i + 1));
            }
            return ApiResult.Ok(list);
        }

        /// <summary>
        /// GET /leaderboard/scores/friends?leaderboard_id=id&amp;provider=p&amp;ids=a,b: the entries of the accounts
        /// attached to those provider users, plus the caller's, ranked among themselves.
        /// </summary>
        private static ApiResult GetFriendsScores(ApiRequest r)
        {
            string leaderboardId = r.Param("leaderboard_id");
            string provider = r.Param("provider");
            if (string.IsNullOrEmpty(leaderboardId) || string.IsNullOrEmpty(provider))
            {
                return ApiResult.Error(400, "leaderboard_id and provider are required.");
            }
            HashSet<string> accountIds = new HashSet<string>(StringComparer.Ordinal) { r.Account.Id };
            foreach (string providerId in ApiRequest.SplitList(r.Param("ids")))
            {
                Account friend = r.State.FindAccountByProvider(provider, providerId);
                if (friend != null)
                {
                    accountIds.Add(friend.Id);
                }
            }
            List<LeaderboardEntry> ranked = r.State.RankedEntries(leaderboardId).Where(e => accountIds.Contains(e.AccountId)).ToList();
            JsonArray list = new JsonArray();
            for (int i = 0; i < ranked.Count; i++)
            {
                list.Add(EntryObject(r.State, ranked[i], i + 1));
            }
            return ApiResult.Ok(list);
        }

        /// <summary>
        /// POST /leaderboard/score {leaderboard_id, value:"n"}: keeps the caller's best value. Answers {}.
        /// </summary>
        private static ApiResult PostScore(ApiRequest r)
        {
            string leaderboardId = r.Param("leaderboard_id");
            int value;
            if (string.IsNullOrEmpty(leaderboardId))
            {
                return ApiResult.Error(400, "leaderboard_id is required.");
            }
            if (!ApiRequest.TryInt(r.Param("value"), out value))
            {
                return ApiResult.Error(400, "value must be an integer.");
            }
            Dictionary<string, LeaderboardEntry> board;
            if (!r.State.Leaderboards.TryGetValue(leaderboardId, out board))
            {
                board = new Dictionary<string, LeaderboardEntry>(StringComparer.Ordinal);
                r.State.Leaderboards[leaderboardId] = board;
            }
            LeaderboardEntry entry;
            if (!board.TryGetValue(r.Account.Id, out entry))
            {
                board[r.Account.Id] = new LeaderboardEntry { AccountId = r.Account.Id, Value = value, PostedAt = r.Now };
            }
            else if (value > entry.Value)
            {
                entry.Value = value;
                entry.PostedAt = r.Now;
            }
            return ApiResult.Empty();
        }

        private static ApiResult GetCount(ApiRequest r)
        {
            string leaderboardId = r.Param("leaderboard_id");
            if (string.IsNullOrEmpty(leaderboardId))
            {
                return ApiResult.Error(400, "leaderboard_id is required.");
            }
            return ApiResult.Ok(new JsonObject { ["count"] = r.State.RankedEntries(leaderboardId).Count });
        }

        private static JsonObject EntryObject(ServerState state, LeaderboardEntry entry, int rank)
        {
            Account account;
            state.Accounts.TryGetValue(entry.AccountId, out account);
            // An account without a name (made by a broadcaster sign-in) is shown by its number.
            string name = account != null && !string.IsNullOrEmpty(account.FullName) ? account.FullName : "Joueur " + entry.AccountId;
            return new JsonObject
            {
                ["account_id"] = entry.AccountId,
                ["account_name"] = name,
                ["rank"] = rank,
                ["value"] = entry.Value
            };
        }
    }
}
