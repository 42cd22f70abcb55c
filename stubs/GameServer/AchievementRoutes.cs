// Stand-in for the game's server: the achievement list and each account's unlocked achievements.
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// /achievement_list, /achievement, /achievement/unlock, /achievement/lock (AchievementServices.cs).
    /// The list starts from Resources/AchievementsDescription.txt; achievement_id is the code.
    /// </summary>
    public static class AchievementRoutes
    {
        public static void Register(Router router)
        {
            router.Add("GET", "/achievement_list", true, ListAchievements);
            router.Add("POST", "/achievement", true, r => Save(r, -1));
            router.Add("PUT", "/achievement", true, r => Save(r, r.State.Achievements.FindIndex(a => a["achievement_id"].ToString() == r.Param("achievement_id"))));
            router.Add("DELETE", "/achievement", true, DeleteAchievement);
            router.Add("POST", "/achievement/unlock", true, r => SetUnlocked(r, true));
            router.Add("POST", "/achievement/lock", true, r => SetUnlocked(r, false));
        }

        /// <summary>
        /// An achievement as /achievement_list lists it; the texts are lists of {locale, content}.
        /// </summary>
        public static JsonObject Definition(string code, string value, string isHidden, JsonNode titles, JsonNode descriptionsBefore, JsonNode descriptionsAfter)
        {
            return new JsonObject
            {
                ["achievement_id"] = code,
                ["achievement_code"] = code,
                ["value"] = int.Parse(value),
                ["is_hidden"] = isHidden == "true",
                ["title"] = titles,
                ["description_before"] = descriptionsBefore,
                ["description_after"] = descriptionsAfter
            };
        }

        /// <summary>
        /// ?account_id= -> {"data":[...]} with that account's unlocked flags.
        /// </summary>
        private static ApiResult ListAchievements(ApiRequest r)
        {
            Account account = r.State.GetAccount(r.Param("account_id"));
            JsonArray data = new JsonArray();
            foreach (JsonObject definition in r.State.Achievements)
            {
                JsonObject listed = definition.DeepClone().AsObject();
                listed["achievement_has_been_unlocked_by_user"] = account != null && account.UnlockedAchievements.Contains(definition["achievement_code"].ToString());
                data.Add(listed);
            }
            return ApiResult.Ok(new JsonObject { ["data"] = data });
        }

        /// <summary>
        /// POST (index -1) or PUT {achievement_id (PUT), achievement_code, title, description_before,
        /// description_after, value:"n", is_hidden:"true|false"} -> {"achievement_id"}.
        /// </summary>
        private static ApiResult Save(ApiRequest r, int index)
        {
            JsonObject definition = Definition(r.Param("achievement_code"), r.Param("value"), r.Param("is_hidden"),
                r.Body["title"].DeepClone(), r.Body["description_before"].DeepClone(), r.Body["description_after"].DeepClone());
            if (index < 0)
            {
                r.State.Achievements.Add(definition);
            }
            else
            {
                r.State.Achievements[index] = definition;
            }
            return ApiResult.Ok(new JsonObject { ["achievement_id"] = definition["achievement_id"].DeepClone() });
        }

        /// <summary>
        /// ?app_id=&amp;achievement_code= -> {}.
        /// </summary>
        private static ApiResult DeleteAchievement(ApiRequest r)
        {
            r.State.Achievements.RemoveAll(a => a["achievement_code"].ToString() == r.Param("achievement_code"));
            return ApiResult.Empty();
        }

        /// <summary>
        /// ?achievement_code= -> {} (the only answer the client counts as success).
        /// </summary>
        private static ApiResult SetUnlocked(ApiRequest r, bool unlocked)
        {
            string code = r.Param("achievement_code");
            if (unlocked)
            {
                r.Account.UnlockedAchievements.Add(code);
            }
            else
            {
                r.Account.UnlockedAchievements.Remove(code);
            }
            return ApiResult.Empty();
        }
    }
}
