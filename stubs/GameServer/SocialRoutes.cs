// Stand-in for the game's server: the daily message, friends, friend requests and push registration.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// /message/*, /friend*, /push/registration (NetworkManager.cs, FriendRequest.cs, P31PushNotifications.cs).
    /// </summary>
    public static class SocialRoutes
    {
        public static void Register(Router router)
        {
            router.Add("POST", "/message/get", AuthMode.Required, GetMessages);
            router.Add("POST", "/message/read", AuthMode.Required, ReadMessage);

            router.Add("GET", "/friend", AuthMode.Required, GetFriends);
            router.Add("DELETE", "/friend", AuthMode.Required, DeleteFriends);
            router.Add("GET", "/friend/request", AuthMode.Required, GetFriendRequests);
            router.Add("POST", "/friend/request", AuthMode.Required, CreateFriendRequests);
            router.Add("DELETE", "/friend/request", AuthMode.Required, CancelFriendRequests);
            router.Add("POST", "/friend/request/acceptance", AuthMode.Required, AcceptFriendRequests);
            router.Add("POST", "/friend/request/declination", AuthMode.Required, DeclineFriendRequests);

            router.Add("POST", "/push/registration", AuthMode.Required, RegisterPush);
        }

        /* ---------------------------------------------------------------- messages */

        /// <summary>
        /// POST /message/get -> the caller's messages, newest first. The first call of each calendar day
        /// (server time) adds that day's message.
        /// </summary>
        private static ApiResult GetMessages(ApiRequest r)
        {
            DateTime today = r.Now.Date;
            Account account = r.Account;
            if (!account.Messages.Any(m => m.Day == today))
            {
                Tournament tournament = r.State.CurrentTournament();
                account.Messages.Add(new InboxMessage
                {
                    Id = r.State.NextMessageId(),
                    Day = today,
                    Created = r.Now,
                    IsRead = false,
                    Type = 0,
                    Title = "Message du " + today.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),
                    Text = "Bonne partie ! Le tournoi " + tournament.Id.ToString(CultureInfo.InvariantCulture)
                        + " se termine le " + tournament.EndTime.ToString("dd/MM/yyyy 'a' HH:mm", CultureInfo.InvariantCulture) + "."
                });
            }
            JsonArray list = new JsonArray();
            foreach (InboxMessage message in account.Messages.OrderByDescending(m => m.Created).ThenByDescending(m => m.Id))
            {
                list.Add(new JsonObject
                {
                    ["ID"] = message.Id,
                    ["is_read"] = message.IsRead,
                    ["message_type"] = message.Type,
                    ["confirmation_required"] = false,
                    ["message_picture"] = string.Empty,
                    ["message_title"] = message.Title,
                    ["message_text"] = message.Text,
                    ["creation_time"] = ServerState.FormatTime(message.Created),
                    ["message_data"] = new JsonObject()
                });
            }
            return ApiResult.Ok(list);
        }

        /// <summary>
        /// POST /message/read {account_message_id} -> {}.
        /// </summary>
        private static ApiResult ReadMessage(ApiRequest r)
        {
            int messageId;
            if (!ApiRequest.TryInt(r.Param("account_message_id"), out messageId))
            {
                return ApiResult.Error(400, "account_message_id must be a message id.");
            }
            InboxMessage message = r.Account.Messages.FirstOrDefault(m => m.Id == messageId);
            if (message == null)
            {
                return ApiResult.Error(404, "Unknown message " + messageId + ".");
            }
            message.IsRead = true;
            return ApiResult.Empty();
        }

        /* ---------------------------------------------------------------- friends */

        private static Dictionary<string, FriendLink> FriendsOf(ServerState state, string accountId)
        {
            Dictionary<string, FriendLink> links;
            if (!state.Friends.TryGetValue(accountId, out links))
            {
                links = new Dictionary<string, FriendLink>(StringComparer.Ordinal);
                state.Friends[accountId] = links;
            }
            return links;
        }

        private static int Limit(ApiRequest r, int fallback)
        {
            int value;
            return ApiRequest.TryInt(r.Param("limit"), out value) && value > 0 ? value : fallback;
        }

        private static int Offset(ApiRequest r)
        {
            int value;
            return ApiRequest.TryInt(r.Param("offset"), out value) && value > 0 ? value : 0;
        }

        /// <summary>
        /// GET /friend {account_id?, limit?, offset?, start_time?} -> [{account_id, fullname, nickname,
        /// privacy_level, list_id, creation_time}].
        /// </summary>
        private static ApiResult GetFriends(ApiRequest r)
        {
            string accountId = r.Param("account_id");
            if (string.IsNullOrEmpty(accountId))
            {
                accountId = r.Account.Id;
            }
            if (!r.State.Accounts.ContainsKey(accountId))
            {
                return ApiResult.Error(404, "Unknown account " + accountId + ".");
            }
            DateTime startTime = DateTime.MinValue;
            string startText = r.Param("start_time");
            if (!string.IsNullOrEmpty(startText))
            {
                int seconds;
                DateTime parsed;
                if (ApiRequest.TryInt(startText, out seconds))
                {
                    startTime = DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
                }
                else if (DateTime.TryParse(startText, CultureInfo.InvariantCulture, DateTimeStyles.None, out parsed))
                {
                    startTime = parsed;
                }
            }
            JsonArray list = new JsonArray();
            foreach (FriendLink link in FriendsOf(r.State, accountId).Values.Where(l => l.Created >= startTime)
                .OrderBy(l => l.Created).Skip(Offset(r)).Take(Limit(r, 100)))
            {
                Account friend = r.State.Accounts[link.FriendId];
                list.Add(new JsonObject
                {
                    ["account_id"] = friend.Id,
                    ["fullname"] = friend.FullName,
                    ["nickname"] = link.Nickname ?? string.Empty,
                    ["privacy_level"] = link.PrivacyLevel ?? string.Empty,
                    ["list_id"] = link.ListId ?? string.Empty,
                    ["creation_time"] = ServerState.FormatTime(link.Created)
                });
            }
            return ApiResult.Ok(list);
        }

        /// <summary>
        /// DELETE /friend?ids=a,b -> {} ; ends both sides of each friendship.
        /// </summary>
        private static ApiResult DeleteFriends(ApiRequest r)
        {
            List<string> ids = ApiRequest.SplitList(r.Param("ids"));
            if (ids.Count == 0)
            {
                return ApiResult.Error(400, "ids is required.");
            }
            Dictionary<string, FriendLink> mine = FriendsOf(r.State, r.Account.Id);
            List<string> unknown = ids.Where(id => !mine.ContainsKey(id)).ToList();
            if (unknown.Count > 0)
            {
                return ApiResult.Error(404, "Not a friend: " + string.Join(",", unknown) + ".");
            }
            foreach (string id in ids)
            {
                mine.Remove(id);
                FriendsOf(r.State, id).Remove(r.Account.Id);
            }
            return ApiResult.Empty();
        }

        /// <summary>
        /// GET /friend/request {account_id:"INCOMING"|"OUTGOING", limit?, offset?} -> [{requester_id,
        /// recipient_id, fullname, nickname, privacy_level, message, list_id, creation_time}]; fullname is
        /// the other party's name.
        /// </summary>
        private static ApiResult GetFriendRequests(ApiRequest r)
        {
            bool outgoing = string.Equals(r.Param("account_id"), "OUTGOING", StringComparison.OrdinalIgnoreCase);
            IEnumerable<FriendRequestRecord> requests = outgoing
                ? r.State.FriendRequests.Where(q => q.RequesterId == r.Account.Id)
                : r.State.FriendRequests.Where(q => q.RecipientId == r.Account.Id);
            JsonArray list = new JsonArray();
            foreach (FriendRequestRecord request in requests.OrderBy(q => q.Created).Skip(Offset(r)).Take(Limit(r, 100)))
            {
                Account other = r.State.Accounts[outgoing ? request.RecipientId : request.RequesterId];
                list.Add(new JsonObject
                {
                    ["requester_id"] = request.RequesterId,
                    ["recipient_id"] = request.RecipientId,
                    ["fullname"] = other.FullName,
                    ["nickname"] = request.Nickname ?? string.Empty,
                    ["privacy_level"] = request.PrivacyLevel ?? string.Empty,
                    ["message"] = request.Message ?? string.Empty,
                    ["list_id"] = request.ListId ?? string.Empty,
                    ["creation_time"] = ServerState.FormatTime(request.Created)
                });
            }
            return ApiResult.Ok(list);
        }

        /// <summary>
        /// The "requests" list of a friend-request body: each entry's account_id and optional fields.
        /// </summary>
        private static ApiResult ReadRequestList(ApiRequest r, out List<JsonObject> entries)
        {
            entries = new List<JsonObject>();
            JsonArray requests = r.BodyNode("requests") as JsonArray;
            if (requests == null || requests.Count == 0)
            {
                return ApiResult.Error(400, "requests must be a non-empty list.");
            }
            foreach (JsonNode node in requests)
            {
                JsonObject entry = node as JsonObject;
                string accountId = entry == null ? null : ApiRequest.NodeText(entry["account_id"]);
                if (string.IsNullOrEmpty(accountId))
                {
                    return ApiResult.Error(400, "Each request needs an account_id.");
                }
                if (!r.State.Accounts.ContainsKey(accountId))
                {
                    return ApiResult.Error(404, "Unknown account " + accountId + ".");
                }
                entries.Add(entry);
            }
            return null;
        }

        private static string Field(JsonObject entry, string name, string fallback)
        {
            string value = ApiRequest.NodeText(entry[name]);
            return value ?? fallback;
        }

        private static void MakeFriends(ApiRequest r, string accountA, string accountB, string nickname, string privacyLevel, string listId)
        {
            DateTime now = r.Now;
            FriendsOf(r.State, accountA)[accountB] = new FriendLink { FriendId = accountB, Nickname = nickname, PrivacyLevel = privacyLevel, ListId = listId, Created = now };
            FriendsOf(r.State, accountB)[accountA] = new FriendLink { FriendId = accountA, Created = now };
            r.State.FriendRequests.RemoveAll(q => (q.RequesterId == accountA && q.RecipientId == accountB) || (q.RequesterId == accountB && q.RecipientId == accountA));
        }

        /// <summary>
        /// POST /friend/request {message?, privacyLevel?, listId?, requests:[{account_id, nickname?, message?,
        /// privacy_level?, list_id?}]} -> {}. A request to someone who already asked the caller makes them friends.
        /// </summary>
        private static ApiResult CreateFriendRequests(ApiRequest r)
        {
            List<JsonObject> entries;
            ApiResult error = ReadRequestList(r, out entries);
            if (error != null)
            {
                return error;
            }
            Dictionary<string, FriendLink> mine = FriendsOf(r.State, r.Account.Id);
            foreach (JsonObject entry in entries)
            {
                string target = ApiRequest.NodeText(entry["account_id"]);
                if (target == r.Account.Id)
                {
                    return ApiResult.Error(400, "An account cannot befriend itself.");
                }
                if (mine.ContainsKey(target))
                {
                    return ApiResult.Error(409, "Already friends with " + target + ".");
                }
            }
            foreach (JsonObject entry in entries)
            {
                string target = ApiRequest.NodeText(entry["account_id"]);
                string nickname = Field(entry, "nickname", null);
                string privacyLevel = Field(entry, "privacy_level", r.Param("privacyLevel"));
                string listId = Field(entry, "list_id", r.Param("listId"));
                if (r.State.FriendRequests.Any(q => q.RequesterId == target && q.RecipientId == r.Account.Id))
                {
                    MakeFriends(r, r.Account.Id, target, nickname, privacyLevel, listId);
                    continue;
                }
                r.State.FriendRequests.RemoveAll(q => q.RequesterId == r.Account.Id && q.RecipientId == target);
                r.State.FriendRequests.Add(new FriendRequestRecord
                {
                    RequesterId = r.Account.Id,
                    RecipientId = target,
                    Message = Field(entry, "message", r.Param("message")),
                    Nickname = nickname,
                    PrivacyLevel = privacyLevel,
                    ListId = listId,
                    Created = r.Now
                });
            }
            return ApiResult.Empty();
        }

        /// <summary>
        /// POST /friend/request/acceptance {requests:[{account_id (the requester), nickname?, privacy_level?,
        /// list_id?}]} -> {}.
        /// </summary>
        private static ApiResult AcceptFriendRequests(ApiRequest r)
        {
            List<JsonObject> entries;
            ApiResult error = ReadRequestList(r, out entries);
            if (error != null)
            {
                return error;
            }
            foreach (JsonObject entry in entries)
            {
                string requester = ApiRequest.NodeText(entry["account_id"]);
                if (!r.State.FriendRequests.Any(q => q.RequesterId == requester && q.RecipientId == r.Account.Id))
                {
                    return ApiResult.Error(404, "No friend request from " + requester + ".");
                }
            }
            foreach (JsonObject entry in entries)
            {
                string requester = ApiRequest.NodeText(entry["account_id"]);
                FriendRequestRecord request = r.State.FriendRequests.First(q => q.RequesterId == requester && q.RecipientId == r.Account.Id);
                MakeFriends(r, r.Account.Id, requester, Field(entry, "nickname", null),
                    Field(entry, "privacy_level", r.Param("privacyLevel")), Field(entry, "list_id", r.Param("listId")));
                // The requester's side keeps what the requester asked for.
                FriendLink back = FriendsOf(r.State, requester)[r.Account.Id];
                back.Nickname = request.Nickname;
                back.PrivacyLevel = request.PrivacyLevel;
                back.ListId = request.ListId;
            }
            return ApiResult.Empty();
        }

        /// <summary>
        /// DELETE /friend/request {requests:[{account_id (the recipient)}]} -> {} ; withdraws the caller's requests.
        /// </summary>
        private static ApiResult CancelFriendRequests(ApiRequest r)
        {
            return RemoveRequests(r, true);
        }

        /// <summary>
        /// POST /friend/request/declination {requests:[{account_id (the requester)}]} -> {}.
        /// </summary>
        private static ApiResult DeclineFriendRequests(ApiRequest r)
        {
            return RemoveRequests(r, false);
        }

        private static ApiResult RemoveRequests(ApiRequest r, bool outgoing)
        {
            List<JsonObject> entries;
            ApiResult error = ReadRequestList(r, out entries);
            if (error != null)
            {
                return error;
            }
            List<string> others = entries.Select(e => ApiRequest.NodeText(e["account_id"])).ToList();
            foreach (string other in others)
            {
                bool found = outgoing
                    ? r.State.FriendRequests.Any(q => q.RequesterId == r.Account.Id && q.RecipientId == other)
                    : r.State.FriendRequests.Any(q => q.RequesterId == other && q.RecipientId == r.Account.Id);
                if (!found)
                {
                    return ApiResult.Error(404, "No friend request " + (outgoing ? "to " : "from ") + other + ".");
                }
            }
            foreach (string other in others)
            {
                if (outgoing)
                {
                    r.State.FriendRequests.RemoveAll(q => q.RequesterId == r.Account.Id && q.RecipientId == other);
                }
                else
                {
                    r.State.FriendRequests.RemoveAll(q => q.RequesterId == other && q.RecipientId == r.Account.Id);
                }
            }
            return ApiResult.Empty();
        }

        /* ---------------------------------------------------------------- push */

        /// <summary>
        /// POST /push/registration {platform, locale, channels:[{channel}]} -> {"id"}; one registration per
        /// account and platform, updated by later calls.
        /// </summary>
        private static ApiResult RegisterPush(ApiRequest r)
        {
            string platform = r.Param("platform");
            if (string.IsNullOrEmpty(platform))
            {
                return ApiResult.Error(400, "platform is required.");
            }
            List<string> channels = new List<string>();
            JsonArray channelList = r.BodyNode("channels") as JsonArray;
            if (channelList != null)
            {
                foreach (JsonNode node in channelList)
                {
                    JsonObject channel = node as JsonObject;
                    string name = channel == null ? null : ApiRequest.NodeText(channel["channel"]);
                    if (!string.IsNullOrEmpty(name))
                    {
                        channels.Add(name);
                    }
                }
            }
            PushRegistration registration = r.State.PushRegistrations.Values
                .FirstOrDefault(p => p.AccountId == r.Account.Id && string.Equals(p.Platform, platform, StringComparison.OrdinalIgnoreCase));
            if (registration == null)
            {
                registration = new PushRegistration { Id = r.State.NextPushId(), AccountId = r.Account.Id, Platform = platform };
                r.State.PushRegistrations[registration.Id] = registration;
            }
            registration.Locale = r.Param("locale") ?? string.Empty;
            registration.Channels = channels;
            registration.Updated = r.Now;
            JsonArray channelNames = new JsonArray();
            foreach (string channel in channels)
            {
                channelNames.Add(channel);
            }
            return ApiResult.Ok(new JsonObject
            {
                ["id"] = registration.Id,
                ["platform"] = registration.Platform,
                ["locale"] = registration.Locale,
                ["channels"] = channelNames
            });
        }
    }
}
