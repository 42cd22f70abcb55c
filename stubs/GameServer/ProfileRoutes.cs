// Stand-in for the game's server: player profile data, rewards and named profile sections.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// /tbg/profiledata/get, /tbg/rewardplayer (TurnBasedGameServices.cs) and /profile (ProfileServices,
    /// paths from DESIGN.md).
    /// </summary>
    public static class ProfileRoutes
    {
        public const string GameSection = "local.harry_profile";
        public const string GuestNamePlaceholder = "$InitialHarryGuestName$";

        public static void Register(Router router)
        {
            router.Add("GET", "/tbg/profiledata/get", AuthMode.Required, r => ApiResult.Ok(BuildProfileData(r.State, r.Account)));
            router.Add("POST", "/tbg/rewardplayer", AuthMode.Required, RewardPlayer);
            router.Add("GET", "/profile", AuthMode.Required, GetProfiles);
            router.Add("PUT", "/profile", AuthMode.Required, UpdateProfiles);
        }

        /// <summary>
        /// The profile as ProfileDataEntity reads it. Points and answering time come from the account's
        /// tournament rounds. It never holds the client's unlockRank_* or tutorial keys.
        /// </summary>
        public static JsonObject BuildProfileData(ServerState state, Account account)
        {
            int points = 0;
            long timeMs = 0;
            foreach (Match match in state.Matches.Values.Where(m => m.AccountId == account.Id))
            {
                foreach (RoundStat round in match.Rounds.Values)
                {
                    points += round.Score;
                    timeMs += round.TimeMs;
                }
            }
            return new JsonObject
            {
                ["AccountID"] = account.Id,
                ["PlayerName"] = string.IsNullOrEmpty(account.FullName) ? GuestNamePlaceholder : account.FullName,
                ["Picture"] = account.Picture,
                ["Experience"] = account.Experience,
                ["Money"] = new JsonArray(new JsonObject
                {
                    ["CurrencyID"] = 0,
                    ["quantity"] = account.Tokens
                }),
                ["Points"] = points,
                ["TotalAnswersCorrect"] = 0,
                ["TotalAnswersWrong"] = 0,
                // Whole seconds: the client parses this text with its current culture.
                ["TotalTimeAnsweringQuestionsSeconds"] = (timeMs / 1000).ToString(CultureInfo.InvariantCulture),
                ["LastCoinIncrementDateTime"] = ServerState.FormatTime(account.LastCoinIncrement)
            };
        }

        /// <summary>
        /// POST /tbg/rewardplayer {"xp":"n","money":{"0":"n"}}: adds both amounts (either may be
        /// negative; neither total goes below 0) and answers the whole profile.
        /// </summary>
        private static ApiResult RewardPlayer(ApiRequest r)
        {
            int xp = 0;
            string xpText = r.Param("xp");
            if (xpText != null && !ApiRequest.TryInt(xpText, out xp))
            {
                return ApiResult.Error(400, "xp must be an integer.");
            }
            int tokens = 0;
            JsonObject money = r.BodyNode("money") as JsonObject;
            if (money != null && money["0"] != null)
            {
                if (!ApiRequest.TryInt(ApiRequest.NodeText(money["0"]), out tokens))
                {
                    return ApiResult.Error(400, "money.0 must be an integer.");
                }
            }
            Account account = r.Account;
            account.Experience = (int)Math.Max(0L, (long)account.Experience + xp);
            if (tokens != 0)
            {
                account.Tokens = (int)Math.Max(0L, (long)account.Tokens + tokens);
                account.LastCoinIncrement = r.Now;
            }
            account.UpdateTime = r.Now;
            return ApiResult.Ok(BuildProfileData(r.State, account));
        }

        /// <summary>
        /// GET /profile?section=s[&amp;ids=a,b] -> {"&lt;accountId&gt;":{"s":{k:v}}} for the caller, or one entry per
        /// requested id (unknown ids get an empty section). The game section also carries the account's
        /// Experience (text) and Picture.
        /// </summary>
        private static ApiResult GetProfiles(ApiRequest r)
        {
            string section = r.Param("section");
            if (string.IsNullOrEmpty(section))
            {
                return ApiResult.Error(400, "section is required.");
            }
            List<string> ids = ApiRequest.SplitList(r.Param("ids"));
            if (ids.Count == 0)
            {
                ids.Add(r.Account.Id);
            }
            JsonObject response = new JsonObject();
            foreach (string id in ids)
            {
                if (response.ContainsKey(id))
                {
                    continue;
                }
                Account account;
                r.State.Accounts.TryGetValue(id, out account);
                response[id] = new JsonObject { [section] = SectionObject(account, section) };
            }
            return ApiResult.Ok(response);
        }

        private static JsonObject SectionObject(Account account, string section)
        {
            JsonObject properties = new JsonObject();
            if (account == null)
            {
                return properties;
            }
            Dictionary<string, string> stored;
            if (account.Sections.TryGetValue(section, out stored))
            {
                foreach (KeyValuePair<string, string> pair in stored)
                {
                    properties[pair.Key] = pair.Value;
                }
            }
            if (section == GameSection)
            {
                properties["Experience"] = account.Experience.ToString(CultureInfo.InvariantCulture);
                properties["Picture"] = account.Picture;
            }
            return properties;
        }

        /// <summary>
        /// PUT /profile {"profiles":[{"name":"s","properties":{k:"v"}}]}: merges the keys and answers {}.
        /// PlayerName and Picture in the game section also rename the account and change its picture.
        /// </summary>
        private static ApiResult UpdateProfiles(ApiRequest r)
        {
            JsonArray profiles = r.BodyNode("profiles") as JsonArray;
            if (profiles == null)
            {
                return ApiResult.Error(400, "profiles must be a list.");
            }
            List<KeyValuePair<string, Dictionary<string, string>>> updates = new List<KeyValuePair<string, Dictionary<string, string>>>();
            foreach (JsonNode item in profiles)
            {
                JsonObject profile = item as JsonObject;
                string name = profile == null ? null : ApiRequest.NodeText(profile["name"]);
                JsonObject properties = profile == null ? null : profile["properties"] as JsonObject;
                if (string.IsNullOrEmpty(name) || properties == null)
                {
                    return ApiResult.Error(400, "Each profile needs a name and a properties object.");
                }
                Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (KeyValuePair<string, JsonNode> property in properties)
                {
                    string text = ApiRequest.NodeText(property.Value);
                    values[property.Key] = text ?? (property.Value == null ? string.Empty : property.Value.ToJsonString());
                }
                updates.Add(new KeyValuePair<string, Dictionary<string, string>>(name, values));
            }

            Account account = r.Account;
            foreach (KeyValuePair<string, Dictionary<string, string>> update in updates)
            {
                Dictionary<string, string> stored;
                if (!account.Sections.TryGetValue(update.Key, out stored))
                {
                    stored = new Dictionary<string, string>(StringComparer.Ordinal);
                    account.Sections[update.Key] = stored;
                }
                foreach (KeyValuePair<string, string> pair in update.Value)
                {
                    if (update.Key == GameSection && pair.Key == "Experience")
                    {
                        // Experience is the server's own number; rewards change it.
                        continue;
                    }
                    stored[pair.Key] = pair.Value;
                    if (update.Key == GameSection && pair.Key == "Picture")
                    {
                        account.Picture = pair.Value;
                    }
                    if (update.Key == GameSection && pair.Key == "PlayerName" && pair.Value.Length > 0)
                    {
                        account.FullName = pair.Value;
                    }
                }
            }
            account.UpdateTime = r.Now;
            return ApiResult.Empty();
        }
    }
}
