// Stand-in for the game's server: accounts, sessions, passwords and attached provider accounts.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// /account, /session, /account/password..., /account/attachProvider (AccountServices.cs, NetworkManager.cs).
    /// </summary>
    public static class AccountRoutes
    {
        public const string BroadcasterProvider = "evmeRia";
        public const string FacebookProvider = "facebook";

        public static void Register(Router router)
        {
            router.Add("POST", "/account", AuthMode.None, RegisterAccount);
            router.Add("GET", "/account", AuthMode.Required, GetAccountInfo);
            router.Add("POST", "/session", AuthMode.None, OpenSession);
            router.Add("DELETE", "/session", AuthMode.Required, CloseSession);
            router.Add("PUT", "/account/password", AuthMode.Required, ChangePassword);
            router.Add("POST", "/account/password/reset/request", AuthMode.Optional, RequestPasswordReset);
            router.Add("POST", "/account/password/reset", AuthMode.Optional, ResetPassword);
            router.Add("POST", "/account/attachProvider", AuthMode.Required, AttachProvider);
        }

        /// <summary>
        /// POST /account: a guest/standard account {fullname, email_address, password, account_type, gender},
        /// or a provider account {provider_name, access_token, user_id}. Answers {}.
        /// </summary>
        private static ApiResult RegisterAccount(ApiRequest r)
        {
            ServerState state = r.State;
            string provider = r.Param("provider_name");
            if (!string.IsNullOrEmpty(provider))
            {
                string userId = r.Param("user_id");
                string accessToken = r.Param("access_token");
                if (string.IsNullOrEmpty(userId) || string.IsNullOrEmpty(accessToken))
                {
                    return ApiResult.Error(400, "provider_name, access_token and user_id are required.");
                }
                if (IsBroadcaster(provider) && state.FindValidBroadcasterToken(accessToken, userId) == null)
                {
                    return ApiResult.Error(401, "access_token_expired");
                }
                if (state.FindAccountByProvider(provider, userId) != null)
                {
                    return ApiResult.Error(409, "An account already exists for this " + provider + " user.");
                }
                Account created = state.CreateAccount(r.Param("fullname"), r.Param("email_address"), null, r.Param("account_type"), r.Param("gender"));
                created.Providers[provider] = userId;
                return ApiResult.Empty();
            }

            string email = r.Param("email_address");
            string password = r.Param("password");
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                return ApiResult.Error(400, "email_address and password are required.");
            }
            if (state.FindAccountByEmail(email) != null)
            {
                return ApiResult.Error(409, "This email address is already used.");
            }
            state.CreateAccount(r.Param("fullname"), email, password, r.Param("account_type"), r.Param("gender"));
            return ApiResult.Empty();
        }

        /// <summary>
        /// GET /account?ids=a,b[&start_time=unix]: the accounts found, as AccountServices.ToAccountEventArgs reads them.
        /// </summary>
        private static ApiResult GetAccountInfo(ApiRequest r)
        {
            List<string> ids = ApiRequest.SplitList(r.Param("ids"));
            if (ids.Count == 0)
            {
                return ApiResult.Error(400, "ids is required.");
            }
            long startTime = 0;
            int parsedStart;
            if (ApiRequest.TryInt(r.Param("start_time"), out parsedStart))
            {
                startTime = parsedStart;
            }
            JsonArray list = new JsonArray();
            foreach (string id in ids)
            {
                Account account;
                if (!r.State.Accounts.TryGetValue(id, out account))
                {
                    continue;
                }
                if (startTime > 0 && new DateTimeOffset(account.UpdateTime).ToUnixTimeSeconds() < startTime)
                {
                    continue;
                }
                list.Add(new JsonObject
                {
                    ["account_id"] = account.Id,
                    ["fullname"] = account.FullName,
                    ["email_address"] = account.Email,
                    ["phone_number"] = string.Empty,
                    ["locale"] = account.Locale,
                    ["picture_id"] = account.Picture,
                    ["picture_url"] = account.Picture,
                    ["creation_time"] = ServerState.FormatTime(account.CreationTime),
                    ["update_time"] = ServerState.FormatTime(account.UpdateTime),
                    ["is_connected"] = r.State.HasLiveSession(account)
                });
            }
            if (list.Count == 0)
            {
                return ApiResult.Error(404, "No account found for ids " + string.Join(",", ids) + ".");
            }
            return ApiResult.Ok(list);
        }

        /// <summary>
        /// POST /session: email/password, or provider_name evmeRia/facebook with access_token and user_id.
        /// </summary>
        private static ApiResult OpenSession(ApiRequest r)
        {
            ServerState state = r.State;
            string provider = r.Param("provider_name");
            if (string.IsNullOrEmpty(provider))
            {
                Account account = state.FindAccountByEmail(r.Param("email_address"));
                if (account == null || account.PasswordHash.Length == 0 || account.PasswordHash != ServerState.HashPassword(r.Param("password")))
                {
                    return ApiResult.Error(401, "Wrong email address or password.");
                }
                // A guest carries no broadcaster token: the client stores this value as its token.
                return SessionReply(r, account, string.Empty);
            }

            string userId = r.Param("user_id");
            string accessToken = r.Param("access_token");
            if (IsBroadcaster(provider))
            {
                BroadcasterToken token = state.FindValidBroadcasterToken(accessToken, userId);
                if (token == null)
                {
                    return ApiResult.Error(401, "access_token_expired");
                }
                Account account = state.FindAccountByProvider(BroadcasterProvider, token.UserId);
                if (account == null)
                {
                    account = state.CreateAccount(null, null, null, "standard", null);
                    account.Providers[BroadcasterProvider] = token.UserId;
                }
                return SessionReply(r, account, token.Token);
            }

            if (string.IsNullOrEmpty(userId))
            {
                return ApiResult.Error(400, "user_id is required for provider " + provider + ".");
            }
            if (string.IsNullOrEmpty(accessToken))
            {
                return ApiResult.Error(401, "invalid_access_token");
            }
            Account attached = state.FindAccountByProvider(provider, userId);
            if (attached == null)
            {
                return ApiResult.Error(404, "account_not_found");
            }
            // Only a broadcaster login hands back a token the client keeps.
            return SessionReply(r, attached, string.Empty);
        }

        private static ApiResult SessionReply(ApiRequest r, Account account, string accessToken)
        {
            Session session = r.State.CreateSession(account);
            JsonObject response = new JsonObject
            {
                ["account_id"] = account.Id,
                ["app_id"] = ServerState.ApplicationId,
                ["session_id"] = session.Id,
                ["expiration_time"] = ServerState.FormatTime(session.Expires),
                ["access_token"] = accessToken
            };
            return ApiResult.Ok(response);
        }

        private static ApiResult CloseSession(ApiRequest r)
        {
            r.State.Sessions.Remove(r.Session.Id);
            return ApiResult.Empty();
        }

        private static ApiResult ChangePassword(ApiRequest r)
        {
            string oldPassword = r.Param("old_password");
            string newPassword = r.Param("new_password");
            if (string.IsNullOrEmpty(newPassword))
            {
                return ApiResult.Error(400, "new_password is required.");
            }
            if (r.Account.PasswordHash.Length > 0 && r.Account.PasswordHash != ServerState.HashPassword(oldPassword))
            {
                return ApiResult.Error(403, "The old password is wrong.");
            }
            r.Account.PasswordHash = ServerState.HashPassword(newPassword);
            r.Account.UpdateTime = r.Now;
            return ApiResult.Empty();
        }

        /// <summary>
        /// POST /account/password/reset/request {email_address} -> {"request_id"} valid for one hour.
        /// </summary>
        private static ApiResult RequestPasswordReset(ApiRequest r)
        {
            Account account = r.State.FindAccountByEmail(r.Param("email_address"));
            if (account == null)
            {
                return ApiResult.Error(404, "No account with this email address.");
            }
            PasswordResetRequest request = new PasswordResetRequest
            {
                Id = ServerState.NewSecret(),
                AccountId = account.Id,
                Expires = r.Now + TimeSpan.FromHours(1)
            };
            r.State.PasswordResets[request.Id] = request;
            return ApiResult.Ok(new JsonObject { ["request_id"] = request.Id });
        }

        /// <summary>
        /// POST /account/password/reset {request_id, new_password} -> {} ; each request works once.
        /// </summary>
        private static ApiResult ResetPassword(ApiRequest r)
        {
            string requestId = r.Param("request_id");
            string newPassword = r.Param("new_password");
            PasswordResetRequest request;
            if (string.IsNullOrEmpty(requestId) || !r.State.PasswordResets.TryGetValue(requestId, out request) || request.Expires <= r.Now)
            {
                return ApiResult.Error(404, "Unknown or expired reset request.");
            }
            if (string.IsNullOrEmpty(newPassword))
            {
                return ApiResult.Error(400, "new_password is required.");
            }
            r.State.PasswordResets.Remove(requestId);
            Account account = r.State.Accounts[request.AccountId];
            account.PasswordHash = ServerState.HashPassword(newPassword);
            account.UpdateTime = r.Now;
            return ApiResult.Empty();
        }

        /// <summary>
        /// POST /account/attachProvider {user_id, playlive_id, provider_name, access_token}: the provider
        /// user is attached to the caller's account. Answers {}.
        /// </summary>
        private static ApiResult AttachProvider(ApiRequest r)
        {
            string provider = r.Param("provider_name");
            string userId = r.Param("user_id");
            string playliveId = r.Param("playlive_id");
            if (string.IsNullOrEmpty(provider) || string.IsNullOrEmpty(userId))
            {
                return ApiResult.Error(400, "provider_name and user_id are required.");
            }
            if (string.IsNullOrEmpty(r.Param("access_token")))
            {
                return ApiResult.Error(401, "invalid_access_token");
            }
            if (!string.IsNullOrEmpty(playliveId) && playliveId != r.Account.Id)
            {
                return ApiResult.Error(403, "playlive_id is not the caller's account.");
            }
            if (IsBroadcaster(provider) && r.State.FindValidBroadcasterToken(r.Param("access_token"), userId) == null)
            {
                return ApiResult.Error(401, "access_token_expired");
            }
            Account owner = r.State.FindAccountByProvider(provider, userId);
            if (owner != null && owner != r.Account)
            {
                return ApiResult.Error(409, "This " + provider + " user is attached to another account.");
            }
            r.Account.Providers[provider] = userId;
            r.Account.UpdateTime = r.Now;
            return ApiResult.Empty();
        }

        public static bool IsBroadcaster(string provider)
        {
            return string.Equals(provider, BroadcasterProvider, StringComparison.OrdinalIgnoreCase);
        }
    }
}
