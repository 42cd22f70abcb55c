// Stand-in for the game's server: accounts, sessions, passwords, provider accounts and the broadcaster sign-in.
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// AccountServices.cs and NetworkManager.cs. The broadcaster ("evmeRia") sign-in stand-in (AndroidExternal)
    /// asks /EvmeRia/token with code=&lt;user id&gt; for a token valid one hour.
    /// </summary>
    public static class AccountRoutes
    {
        public const string BroadcasterProvider = "evmeRia";

        public static void Register(Router router)
        {
            router.Add("POST", "/account", false, RegisterAccount);
            router.Add("GET", "/account", true, GetAccountInfo);
            router.Add("POST", "/session", false, OpenSession);
            router.Add("DELETE", "/session", true, CloseSession);
            router.Add("PUT", "/account/password", true, ChangePassword);
            router.Add("POST", "/account/password/reset/request", false, RequestPasswordReset);
            router.Add("POST", "/account/password/reset", false, ResetPassword);
            router.Add("POST", "/account/attachProvider", true, AttachProvider);
            router.Add("GET", "/EvmeRia/token", false, IssueBroadcasterToken);
            router.Add("GET", "/account/oauth/toaccount", true, ToAccount);
            router.Add("POST", "/account/oauth/refresh_token", true, RefreshBroadcasterToken);
            router.Add("POST", "/account/merge", true, Merge);
        }

        /// <summary>
        /// {fullname, email_address, password}, or a provider account {provider_name, user_id}. Answers {}.
        /// </summary>
        private static ApiResult RegisterAccount(ApiRequest r)
        {
            string provider = r.Param("provider_name");
            Account account = r.State.CreateAccount(r.Param("fullname"), r.Param("email_address"), r.Param("password"));
            if (provider != null)
            {
                account.Providers[provider] = r.Param("user_id");
            }
            return ApiResult.Empty();
        }

        /// <summary>
        /// GET /account?ids=a,b: the accounts found.
        /// </summary>
        private static ApiResult GetAccountInfo(ApiRequest r)
        {
            JsonArray list = new JsonArray();
            foreach (string id in r.Param("ids").Split(','))
            {
                Account account = r.State.GetAccount(id);
                if (account != null)
                {
                    list.Add(new JsonObject
                    {
                        ["account_id"] = account.Id,
                        ["fullname"] = account.FullName,
                        ["email_address"] = account.Email,
                        ["phone_number"] = string.Empty,
                        ["locale"] = "fr",
                        ["picture_id"] = account.Picture,
                        ["picture_url"] = account.Picture,
                        ["creation_time"] = ServerState.Time(account.CreationTime),
                        ["update_time"] = ServerState.Time(account.UpdateTime),
                        ["is_connected"] = r.State.Sessions.Values.Any(s => s.AccountId == account.Id && s.Expires > r.Now)
                    });
                }
            }
            return ApiResult.Ok(list);
        }

        /// <summary>
        /// POST /session: email/password, or provider_name evmeRia (a live token; the first login makes
        /// the account) or facebook (an attached user) with access_token and user_id.
        /// </summary>
        private static ApiResult OpenSession(ApiRequest r)
        {
            string provider = r.Param("provider_name");
            // Only a broadcaster login hands back a token; the client stores this value as its token.
            string accessToken = string.Empty;
            Account account;
            if (provider == null)
            {
                account = r.State.FindAccountByEmail(r.Param("email_address"));
                if (account != null && account.Password != r.Param("password"))
                {
                    account = null;
                }
            }
            else if (provider == BroadcasterProvider)
            {
                BroadcasterToken token = r.State.FindBroadcasterToken(r.Param("access_token"));
                if (token == null)
                {
                    return ApiResult.Error(401, "access_token_expired");
                }
                account = r.State.FindAccountByProvider(provider, token.UserId);
                if (account == null)
                {
                    account = r.State.CreateAccount(null, null, null);
                    account.Providers[provider] = token.UserId;
                }
                accessToken = token.Token;
            }
            else
            {
                account = r.State.FindAccountByProvider(provider, r.Param("user_id"));
            }
            if (account == null)
            {
                return ApiResult.Error(401, "Wrong email address or password.");
            }
            Session session = r.State.CreateSession(account);
            return ApiResult.Ok(new JsonObject
            {
                ["account_id"] = account.Id,
                ["app_id"] = "1",
                ["session_id"] = session.Id,
                ["expiration_time"] = ServerState.Time(session.Expires),
                ["access_token"] = accessToken
            });
        }

        private static ApiResult CloseSession(ApiRequest r)
        {
            r.State.Sessions.Remove(r.Session.Id);
            return ApiResult.Empty();
        }

        /// <summary>
        /// {old_password, new_password} -> {}; a wrong old password gets the login's refusal and changes nothing.
        /// </summary>
        private static ApiResult ChangePassword(ApiRequest r)
        {
            if (r.Account.Password != r.Param("old_password"))
            {
                return ApiResult.Error(401, "Wrong email address or password.");
            }
            r.Account.Password = r.Param("new_password");
            r.Account.UpdateTime = r.Now;
            return ApiResult.Empty();
        }

        /// <summary>
        /// {email_address} -> {"request_id"}, which /account/password/reset takes once with the new password.
        /// </summary>
        private static ApiResult RequestPasswordReset(ApiRequest r)
        {
            string requestId = ServerState.NewSecret();
            r.State.PasswordResets[requestId] = r.State.FindAccountByEmail(r.Param("email_address")).Id;
            return ApiResult.Ok(new JsonObject { ["request_id"] = requestId });
        }

        private static ApiResult ResetPassword(ApiRequest r)
        {
            string requestId = r.Param("request_id");
            Account account = r.State.Accounts[r.State.PasswordResets[requestId]];
            r.State.PasswordResets.Remove(requestId);
            account.Password = r.Param("new_password");
            account.UpdateTime = r.Now;
            return ApiResult.Empty();
        }

        /// <summary>
        /// {user_id, provider_name, ...}: the provider user is attached to the caller's account.
        /// </summary>
        private static ApiResult AttachProvider(ApiRequest r)
        {
            r.Account.Providers[r.Param("provider_name")] = r.Param("user_id");
            r.Account.UpdateTime = r.Now;
            return ApiResult.Empty();
        }

        /// <summary>
        /// The FLAT {"access_token","user_id"} that the web view hands to NetworkManager.webViewReloaded.
        /// </summary>
        private static ApiResult IssueBroadcasterToken(ApiRequest r)
        {
            BroadcasterToken token = r.State.IssueBroadcasterToken(r.Param("code"));
            return ApiResult.Json(new JsonObject { ["access_token"] = token.Token, ["user_id"] = token.UserId });
        }

        /// <summary>
        /// ?provider=evmeRia&amp;oauth_account_id_list=a,b -> [{"account_id"}] of the provider users attached to an account.
        /// </summary>
        private static ApiResult ToAccount(ApiRequest r)
        {
            JsonArray list = new JsonArray();
            foreach (string userId in r.Param("oauth_account_id_list").Split(','))
            {
                Account account = r.State.FindAccountByProvider(r.Param("provider"), userId);
                if (account != null)
                {
                    list.Add(new JsonObject { ["account_id"] = account.Id });
                }
            }
            return ApiResult.Ok(list);
        }

        /// <summary>
        /// {access_token, ...}: a live token is replaced by a new one; an expired or unknown one gets 401 access_token_expired.
        /// </summary>
        private static ApiResult RefreshBroadcasterToken(ApiRequest r)
        {
            BroadcasterToken token = r.State.FindBroadcasterToken(r.Param("access_token"));
            if (token == null)
            {
                return ApiResult.Error(401, "access_token_expired");
            }
            r.State.BroadcasterTokens.Remove(token.Token);
            BroadcasterToken fresh = r.State.IssueBroadcasterToken(token.UserId);
            return ApiResult.Ok(new JsonObject { ["access_token"] = fresh.Token, ["user_id"] = fresh.UserId });
        }

        /// <summary>
        /// {access_token, ...}: attaches the token's broadcaster user to the calling (guest) account, which
        /// then logs in through the broadcaster.
        /// </summary>
        private static ApiResult Merge(ApiRequest r)
        {
            BroadcasterToken token = r.State.FindBroadcasterToken(r.Param("access_token"));
            if (token == null)
            {
                return ApiResult.Error(401, "access_token_expired");
            }
            r.Account.Providers[BroadcasterProvider] = token.UserId;
            r.Account.UpdateTime = r.Now;
            return ApiResult.Ok(new JsonObject());
        }
    }
}
