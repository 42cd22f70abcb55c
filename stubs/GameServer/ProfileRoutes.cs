// Stand-in for the game's server: player profile data, rewards and named profile sections.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// /tbg/profiledata/get, /tbg/rewardplayer (TurnBasedGameServices.cs) and /profile (ProfileServices.cs).
    /// </summary>
    public static class ProfileRoutes
    {
        public const string GameSection = "local.harry_profile";

        public static void Register(Router router)
        {
            router.Add("GET", "/tbg/profiledata/get", true, r => ApiResult.Ok(ProfileData(r.State, r.Account)));
            router.Add("POST", "/tbg/rewardplayer", true, RewardPlayer);
            router.Add("GET", "/profile", true, GetProfiles);
            router.Add("PUT", "/profile", true, UpdateProfiles);
        }

        /// <summary>
        /// The profile as ProfileDataEntity reads it; points and answering time come from the account's
        /// tournament rounds.
        /// </summary>
        private static JsonObject ProfileData(ServerState state, Account account)
        {
            List<RoundStat> rounds = state.Matches.Values.Where(m => m.AccountId == account.Id).SelectMany(m => m.Rounds.Values).ToList();
            return new JsonObject
            {
                ["AccountID"] = account.Id,
                ["PlayerName"] = account.FullName.Length == 0 ? "$InitialHarryGuestName$" : account.FullName,
                ["Picture"] = account.Picture,
                ["Experience"] = account.Experience,
                ["Money"] = new JsonArray(new JsonObject { ["CurrencyID"] = 0, ["quantity"] = account.Tokens }),
                ["Points"] = rounds.Sum(round => round.Score),
                ["TotalAnswersCorrect"] = 0,
                ["TotalAnswersWrong"] = 0,
                ["TotalTimeAnsweringQuestionsSeconds"] = (rounds.Sum(round => (long)round.TimeMs) / 1000.0).ToString(CultureInfo.InvariantCulture),
                ["LastCoinIncrementDateTime"] = ServerState.Time(account.LastCoinIncrement)
            };
        }

        /// <summary>
        /// {"xp":"n","money":{"0":"n"}}: adds both amounts (neither total goes below 0) and answers the whole profile.
        /// </summary>
        private static ApiResult RewardPlayer(ApiRequest r)
        {
            int tokens = int.Parse(r.Body["money"]["0"].ToString());
            r.Account.Experience = Math.Max(0, r.Account.Experience + int.Parse(r.Param("xp")));
            if (tokens != 0)
            {
                r.Account.Tokens = Math.Max(0, r.Account.Tokens + tokens);
                r.Account.LastCoinIncrement = r.Now;
            }
            r.Account.UpdateTime = r.Now;
            return ApiResult.Ok(ProfileData(r.State, r.Account));
        }

        /// <summary>
        /// ?section=s[&amp;ids=a,b] -> {"&lt;accountId&gt;":{"s":{k:v}}} for the caller, or one entry per requested id
        /// (an unknown id gets an empty section). The game section also carries the account's Experience (text) and Picture.
        /// </summary>
        private static ApiResult GetProfiles(ApiRequest r)
        {
            string section = r.Param("section");
            JsonObject response = new JsonObject();
            foreach (string id in (r.Param("ids") ?? r.Account.Id).Split(','))
            {
                JsonObject properties = new JsonObject();
                Account account = r.State.GetAccount(id);
                if (account != null)
                {
                    foreach (KeyValuePair<string, string> pair in account.Sections.GetValueOrDefault(section, new Dictionary<string, string>()))
                    {
                        properties[pair.Key] = pair.Value;
                    }
                    if (section == GameSection)
                    {
                        properties["Experience"] = account.Experience.ToString(CultureInfo.InvariantCulture);
                        properties["Picture"] = account.Picture;
                    }
                }
                response[id] = new JsonObject { [section] = properties };
            }
            return ApiResult.Ok(response);
        }

        /// <summary>
        /// {"profiles":[{"name":"s","properties":{k:"v"}}]}: merges the keys and answers {}. PlayerName and
        /// Picture in the game section also rename the account and change its picture.
        /// </summary>
        private static ApiResult UpdateProfiles(ApiRequest r)
        {
            Account account = r.Account;
            foreach (JsonNode profile in r.Body["profiles"].AsArray())
            {
                string name = profile["name"].ToString();
                if (!account.Sections.ContainsKey(name))
                {
                    account.Sections[name] = new Dictionary<string, string>();
                }
                foreach (KeyValuePair<string, JsonNode> property in profile["properties"].AsObject())
                {
                    string value = property.Value?.ToString() ?? string.Empty;
                    account.Sections[name][property.Key] = value;
                    if (name == GameSection && property.Key == "Picture")
                    {
                        account.Picture = value;
                    }
                    if (name == GameSection && property.Key == "PlayerName" && value.Length > 0)
                    {
                        account.FullName = value;
                    }
                }
            }
            account.UpdateTime = r.Now;
            return ApiResult.Empty();
        }
    }
}
