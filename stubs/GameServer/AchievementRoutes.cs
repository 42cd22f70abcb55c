// Stand-in for the game's server: the achievement list and each account's unlocked achievements.
using System;
using System.Collections.Generic;
using System.Linq;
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
            router.Add("GET", "/achievement_list", AuthMode.Required, ListAchievements);
            router.Add("POST", "/achievement", AuthMode.Required, CreateAchievement);
            router.Add("PUT", "/achievement", AuthMode.Required, UpdateAchievement);
            router.Add("DELETE", "/achievement", AuthMode.Required, DeleteAchievement);
            router.Add("POST", "/achievement/unlock", AuthMode.Required, r => SetUnlocked(r, true));
            router.Add("POST", "/achievement/lock", AuthMode.Required, r => SetUnlocked(r, false));
        }

        /// <summary>
        /// GET /achievement_list?app_id=&amp;account_id= -> {"data":[...]} with account_id's unlocked flags
        /// (the caller's when account_id is absent).
        /// </summary>
        private static ApiResult ListAchievements(ApiRequest r)
        {
            r.State.LoadAchievementsIfPresent();
            Account account = r.Account;
            string accountId = r.Param("account_id");
            if (!string.IsNullOrEmpty(accountId))
            {
                if (!r.State.Accounts.TryGetValue(accountId, out account))
                {
                    return ApiResult.Error(404, "Unknown account " + accountId + ".");
                }
            }
            JsonArray data = new JsonArray();
            foreach (AchievementDefinition definition in r.State.Achievements)
            {
                data.Add(new JsonObject
                {
                    ["achievement_id"] = definition.Id,
                    ["achievement_code"] = definition.Code,
                    ["app_id"] = ServerState.ApplicationId,
                    ["value"] = definition.Value,
                    ["is_hidden"] = definition.IsHidden,
                    ["achievement_has_been_unlocked_by_user"] = account.UnlockedAchievements.Contains(definition.Code),
                    ["title"] = TextList(definition.Titles),
                    ["description_before"] = TextList(definition.DescriptionsBefore),
                    ["description_after"] = TextList(definition.DescriptionsAfter)
                });
            }
            return ApiResult.Ok(new JsonObject { ["data"] = data, ["count"] = data.Count });
        }

        private static JsonArray TextList(List<LocalizedText> texts)
        {
            JsonArray list = new JsonArray();
            foreach (LocalizedText text in texts)
            {
                list.Add(new JsonObject { ["locale"] = text.Locale, ["content"] = text.Content });
            }
            return list;
        }

        /// <summary>
        /// POST /achievement {app_id, achievement_code, title, description_before, description_after,
        /// value:"n", is_hidden:"true|false"} -> {"achievement_id"}.
        /// </summary>
        private static ApiResult CreateAchievement(ApiRequest r)
        {
            r.State.LoadAchievementsIfPresent();
            string code = r.Param("achievement_code");
            if (string.IsNullOrEmpty(code))
            {
                return ApiResult.Error(400, "achievement_code is required.");
            }
            if (FindByCode(r.State, code) != null)
            {
                return ApiResult.Error(409, "Achievement " + code + " already exists.");
            }
            AchievementDefinition definition = new AchievementDefinition { Code = code, Id = code };
            ApiResult error = Fill(r, definition);
            if (error != null)
            {
                return error;
            }
            r.State.Achievements.Add(definition);
            return ApiResult.Ok(new JsonObject { ["achievement_id"] = definition.Id, ["achievement_code"] = definition.Code });
        }

        /// <summary>
        /// PUT /achievement: same body plus achievement_id -> {"achievement_id"}. A new code renames the
        /// achievement (the id follows the code) and keeps who unlocked it.
        /// </summary>
        private static ApiResult UpdateAchievement(ApiRequest r)
        {
            r.State.LoadAchievementsIfPresent();
            string id = r.Param("achievement_id");
            AchievementDefinition definition = r.State.Achievements.FirstOrDefault(a => a.Id == id);
            if (definition == null)
            {
                return ApiResult.Error(404, "Unknown achievement " + id + ".");
            }
            string code = r.Param("achievement_code");
            if (!string.IsNullOrEmpty(code) && code != definition.Code)
            {
                if (FindByCode(r.State, code) != null)
                {
                    return ApiResult.Error(409, "Achievement " + code + " already exists.");
                }
            }
            AchievementDefinition updated = new AchievementDefinition
            {
                Code = string.IsNullOrEmpty(code) ? definition.Code : code,
                Titles = definition.Titles,
                DescriptionsBefore = definition.DescriptionsBefore,
                DescriptionsAfter = definition.DescriptionsAfter,
                Value = definition.Value,
                IsHidden = definition.IsHidden
            };
            updated.Id = updated.Code;
            ApiResult error = Fill(r, updated);
            if (error != null)
            {
                return error;
            }
            if (updated.Code != definition.Code)
            {
                foreach (Account account in r.State.Accounts.Values)
                {
                    if (account.UnlockedAchievements.Remove(definition.Code))
                    {
                        account.UnlockedAchievements.Add(updated.Code);
                    }
                }
            }
            int index = r.State.Achievements.IndexOf(definition);
            r.State.Achievements[index] = updated;
            return ApiResult.Ok(new JsonObject { ["achievement_id"] = updated.Id, ["achievement_code"] = updated.Code });
        }

        /// <summary>
        /// DELETE /achievement?app_id=&amp;achievement_code= -> {}.
        /// </summary>
        private static ApiResult DeleteAchievement(ApiRequest r)
        {
            r.State.LoadAchievementsIfPresent();
            string code = r.Param("achievement_code");
            AchievementDefinition definition = FindByCode(r.State, code);
            if (definition == null)
            {
                return ApiResult.Error(404, "Unknown achievement " + code + ".");
            }
            r.State.Achievements.Remove(definition);
            foreach (Account account in r.State.Accounts.Values)
            {
                account.UnlockedAchievements.Remove(definition.Code);
            }
            return ApiResult.Empty();
        }

        /// <summary>
        /// POST /achievement/unlock|lock?achievement_code= -> {} (the only answer the client counts as success).
        /// </summary>
        private static ApiResult SetUnlocked(ApiRequest r, bool unlocked)
        {
            r.State.LoadAchievementsIfPresent();
            string code = r.Param("achievement_code");
            if (string.IsNullOrEmpty(code))
            {
                return ApiResult.Error(400, "achievement_code is required.");
            }
            if (FindByCode(r.State, code) == null)
            {
                return ApiResult.Error(404, "Unknown achievement " + code + ".");
            }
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

        private static AchievementDefinition FindByCode(ServerState state, string code)
        {
            return state.Achievements.FirstOrDefault(a => a.Code == code);
        }

        /// <summary>
        /// Copies the given fields of a create/update body; absent fields keep their value.
        /// </summary>
        private static ApiResult Fill(ApiRequest r, AchievementDefinition definition)
        {
            string valueText = r.Param("value");
            if (valueText != null)
            {
                int value;
                if (!ApiRequest.TryInt(valueText, out value))
                {
                    return ApiResult.Error(400, "value must be an integer.");
                }
                definition.Value = value;
            }
            string hiddenText = r.Param("is_hidden");
            if (hiddenText != null)
            {
                definition.IsHidden = string.Equals(hiddenText, "true", StringComparison.OrdinalIgnoreCase) || hiddenText == "1";
            }
            List<LocalizedText> texts;
            if (!ReadTexts(r.BodyNode("title"), out texts))
            {
                return ApiResult.Error(400, "title must be a list of {locale, content}.");
            }
            if (texts != null)
            {
                definition.Titles = texts;
            }
            if (!ReadTexts(r.BodyNode("description_before"), out texts))
            {
                return ApiResult.Error(400, "description_before must be a list of {locale, content}.");
            }
            if (texts != null)
            {
                definition.DescriptionsBefore = texts;
            }
            if (!ReadTexts(r.BodyNode("description_after"), out texts))
            {
                return ApiResult.Error(400, "description_after must be a list of {locale, content}.");
            }
            if (texts != null)
            {
                definition.DescriptionsAfter = texts;
            }
            return null;
        }

        private static bool ReadTexts(JsonNode node, out List<LocalizedText> texts)
        {
            texts = null;
            if (node == null)
            {
                return true;
            }
            JsonArray array = node as JsonArray;
            if (array == null)
            {
                return false;
            }
            texts = new List<LocalizedText>();
            foreach (JsonNode item in array)
            {
                JsonObject entry = item as JsonObject;
                if (entry == null)
                {
                    return false;
                }
                texts.Add(new LocalizedText
                {
                    Locale = ApiRequest.NodeText(entry["locale"]) ?? string.Empty,
                    Content = ApiRequest.NodeText(entry["content"]) ?? string.Empty
                });
            }
            return true;
        }
    }
}
