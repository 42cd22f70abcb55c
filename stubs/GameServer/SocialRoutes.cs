// Stand-in for the game's server: the daily message, friends, friend requests and push registration.
using System.Collections.Generic;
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
            router.Add("POST", "/message/get", true, GetMessages);
            router.Add("POST", "/message/read", true, ReadMessage);
            router.Add("GET", "/friend", true, GetFriends);
            router.Add("DELETE", "/friend", true, DeleteFriend);
            router.Add("GET", "/friend/request", true, GetFriendRequests);
            router.Add("POST", "/friend/request", true, CreateFriendRequests);
            router.Add("DELETE", "/friend/request", true, r => RemoveRequests(r, true));
            router.Add("POST", "/friend/request/acceptance", true, AcceptFriendRequests);
            router.Add("POST", "/friend/request/declination", true, r => RemoveRequests(r, false));
            router.Add("POST", "/push/registration", true, RegisterPush);
        }

        /// <summary>
        /// The caller's messages, newest first. The first call of each calendar day (server time) adds that day's message.
        /// </summary>
        private static ApiResult GetMessages(ApiRequest r)
        {
            List<InboxMessage> messages = r.Account.Messages;
            if (!messages.Any(m => m.Day == r.Now.Date))
            {
                Tournament tournament = r.State.CurrentTournament();
                messages.Add(new InboxMessage
                {
                    Id = messages.Count + 1,
                    Day = r.Now.Date,
                    Title = "Message du " + r.Now.ToString("dd/MM/yyyy"),
                    Text = "Bonne partie ! Le tournoi " + tournament.Id + " se termine le " + tournament.EndTime.ToString("dd/MM/yyyy 'a' HH:mm") + "."
                });
            }
            JsonArray list = new JsonArray();
            foreach (InboxMessage message in Enumerable.Reverse(messages))
            {
                list.Add(new JsonObject
                {
                    ["ID"] = message.Id,
                    ["is_read"] = message.IsRead,
                    ["message_type"] = 0,
                    ["confirmation_required"] = false,
                    ["message_picture"] = string.Empty,
                    ["message_title"] = message.Title,
                    ["message_text"] = message.Text
                });
            }
            return ApiResult.Ok(list);
        }

        /// <summary>
        /// {account_message_id} -> {}.
        /// </summary>
        private static ApiResult ReadMessage(ApiRequest r)
        {
            r.Account.Messages.First(m => m.Id == int.Parse(r.Param("account_message_id"))).IsRead = true;
            return ApiResult.Empty();
        }

        /// <summary>
        /// The caller's friends: [{account_id, fullname, nickname, privacy_level, list_id, creation_time}].
        /// </summary>
        private static ApiResult GetFriends(ApiRequest r)
        {
            JsonArray list = new JsonArray();
            foreach (FriendLink link in r.State.Friends.Where(l => l.AccountId == r.Account.Id))
            {
                list.Add(new JsonObject
                {
                    ["account_id"] = link.FriendId,
                    ["fullname"] = r.State.Accounts[link.FriendId].FullName,
                    ["nickname"] = link.Nickname,
                    ["privacy_level"] = link.PrivacyLevel,
                    ["list_id"] = link.ListId,
                    ["creation_time"] = ServerState.Time(link.Created)
                });
            }
            return ApiResult.Ok(list);
        }

        /// <summary>
        /// ?ids=a,b -> {}; ends both sides of each friendship.
        /// </summary>
        private static ApiResult DeleteFriend(ApiRequest r)
        {
            string[] ids = r.Param("ids").Split(',');
            r.State.Friends.RemoveAll(l => (l.AccountId == r.Account.Id && ids.Contains(l.FriendId)) || (l.FriendId == r.Account.Id && ids.Contains(l.AccountId)));
            return ApiResult.Empty();
        }

        /// <summary>
        /// {request_origin:"INCOMING"|"OUTGOING"} -> [{requester_id, recipient_id, fullname (the other party's),
        /// nickname, privacy_level, message, list_id, creation_time}].
        /// </summary>
        private static ApiResult GetFriendRequests(ApiRequest r)
        {
            bool outgoing = r.Param("request_origin") == "OUTGOING";
            JsonArray list = new JsonArray();
            foreach (FriendRequestRecord request in r.State.FriendRequests.Where(q => (outgoing ? q.RequesterId : q.RecipientId) == r.Account.Id))
            {
                list.Add(new JsonObject
                {
                    ["requester_id"] = request.RequesterId,
                    ["recipient_id"] = request.RecipientId,
                    ["fullname"] = r.State.Accounts[outgoing ? request.RecipientId : request.RequesterId].FullName,
                    ["nickname"] = request.Nickname,
                    ["privacy_level"] = request.PrivacyLevel,
                    ["message"] = request.Message,
                    ["list_id"] = request.ListId,
                    ["creation_time"] = ServerState.Time(request.Created)
                });
            }
            return ApiResult.Ok(list);
        }

        /// <summary>
        /// The "requests" list of a friend request body: [{account_id, nickname?, message?, privacy_level?, list_id?}].
        /// </summary>
        private static IEnumerable<JsonNode> Requests(ApiRequest r)
        {
            return r.Body["requests"].AsArray();
        }

        private static string Field(JsonNode entry, string name)
        {
            return entry[name]?.ToString();
        }

        /// <summary>
        /// {message?, requests:[...]} -> {}; a request without its own message takes the call's. A new request from
        /// the caller replaces an older one to the same account.
        /// </summary>
        private static ApiResult CreateFriendRequests(ApiRequest r)
        {
            foreach (JsonNode entry in Requests(r))
            {
                string target = Field(entry, "account_id");
                r.State.FriendRequests.RemoveAll(q => q.RequesterId == r.Account.Id && q.RecipientId == target);
                r.State.FriendRequests.Add(new FriendRequestRecord
                {
                    RequesterId = r.Account.Id,
                    RecipientId = target,
                    Message = Field(entry, "message") ?? r.Param("message"),
                    Nickname = Field(entry, "nickname"),
                    PrivacyLevel = Field(entry, "privacy_level"),
                    ListId = Field(entry, "list_id"),
                    Created = r.Now
                });
            }
            return ApiResult.Empty();
        }

        /// <summary>
        /// {requests:[{account_id (the requester), nickname?, privacy_level?, list_id?}]} -> {}. Each side of the
        /// friendship keeps what its own account asked for.
        /// </summary>
        private static ApiResult AcceptFriendRequests(ApiRequest r)
        {
            foreach (JsonNode entry in Requests(r))
            {
                FriendRequestRecord request = r.State.FriendRequests.First(q => q.RequesterId == Field(entry, "account_id") && q.RecipientId == r.Account.Id);
                r.State.FriendRequests.Remove(request);
                r.State.Friends.Add(new FriendLink
                {
                    AccountId = r.Account.Id,
                    FriendId = request.RequesterId,
                    Nickname = Field(entry, "nickname"),
                    PrivacyLevel = Field(entry, "privacy_level"),
                    ListId = Field(entry, "list_id"),
                    Created = r.Now
                });
                r.State.Friends.Add(new FriendLink
                {
                    AccountId = request.RequesterId,
                    FriendId = r.Account.Id,
                    Nickname = request.Nickname,
                    PrivacyLevel = request.PrivacyLevel,
                    ListId = request.ListId,
                    Created = r.Now
                });
            }
            return ApiResult.Empty();
        }

        /// <summary>
        /// {requests:[{account_id}]} -> {}: DELETE /friend/request withdraws the caller's requests to those
        /// accounts (outgoing), /friend/request/declination declines theirs.
        /// </summary>
        private static ApiResult RemoveRequests(ApiRequest r, bool outgoing)
        {
            List<string> others = Requests(r).Select(entry => Field(entry, "account_id")).ToList();
            r.State.FriendRequests.RemoveAll(q => outgoing
                ? q.RequesterId == r.Account.Id && others.Contains(q.RecipientId)
                : q.RecipientId == r.Account.Id && others.Contains(q.RequesterId));
            return ApiResult.Empty();
        }

        /// <summary>
        /// {platform, locale, channels:[{channel}]} -> {"id"}.
        /// </summary>
        private static ApiResult RegisterPush(ApiRequest r)
        {
            PushRegistration registration = new PushRegistration
            {
                Id = "push_" + (r.State.PushRegistrations.Count + 1),
                AccountId = r.Account.Id,
                Channels = r.Body["channels"].AsArray().Select(channel => Field(channel, "channel")).ToList()
            };
            r.State.PushRegistrations[registration.Id] = registration;
            return ApiResult.Ok(new JsonObject { ["id"] = registration.Id });
        }
    }
}
