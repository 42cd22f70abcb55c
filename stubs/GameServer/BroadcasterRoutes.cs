// Stand-in for the game's server: the broadcaster ("evmeRia") sign-in, its tokens and account links.
using System;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// The broadcaster OAuth: the code-for-token redirect target (the sign-in stand-in, AndroidExternal,
    /// asks it directly with code=&lt;user id&gt;), token refresh, and the links between broadcaster users
    /// and game accounts.
    /// </summary>
    public static class BroadcasterRoutes
    {
        public static void Register(Router router)
        {
            router.Add("*", "/EvmeRia/token", AuthMode.None, IssueToken);
            router.Add("GET", "/account/oauth/toaccount", AuthMode.Required, ToAccount);
            router.Add("POST", "/account/oauth/refresh_token", AuthMode.Required, RefreshToken);
            router.Add("POST", "/account/merge", AuthMode.Required, Merge);
        }

        /// <summary>
        /// /EvmeRia/token?code=&lt;broadcasterUserId&gt; (GET or POST, other query parameters ignored):
        /// issues a token valid one hour and answers the FLAT {"access_token","user_id"} that the web
        /// view hands to NetworkManager.webViewReloaded.
        /// </summary>
        private static ApiResult IssueToken(ApiRequest r)
        {
            string code = r.Param("code");
            if (string.IsNullOrWhiteSpace(code))
            {
                JsonObject error = new JsonObject { ["error"] = "invalid_request", ["error_description"] = "code is required" };
                ApiResult result = ApiResult.Json(error, 400);
                result.HttpStatus = 400;
                return result;
            }
            BroadcasterToken token = r.State.IssueBroadcasterToken(code.Trim());
            JsonObject flat = new JsonObject
            {
                ["access_token"] = token.Token,
                ["user_id"] = token.UserId
            };
            return ApiResult.Json(flat);
        }

        /// <summary>
        /// GET /account/oauth/toaccount?provider=evmeRia&amp;oauth_account_id_list=a,b -> [{"account_id",...}]
        /// for each provider user that is attached to an account.
        /// </summary>
        private static ApiResult ToAccount(ApiRequest r)
        {
            string provider = r.Param("provider");
            if (string.IsNullOrEmpty(provider))
            {
                return ApiResult.Error(400, "provider is required.");
            }
            JsonArray list = new JsonArray();
            foreach (string userId in ApiRequest.SplitList(r.Param("oauth_account_id_list")))
            {
                Account account = r.State.FindAccountByProvider(provider, userId);
                if (account != null)
                {
                    list.Add(new JsonObject
                    {
                        ["account_id"] = account.Id,
                        ["oauth_account_id"] = userId,
                        ["provider"] = provider
                    });
                }
            }
            return ApiResult.Ok(list);
        }

        /// <summary>
        /// POST /account/oauth/refresh_token {user_id, provider_name, app_id, access_token}: a live token
        /// is replaced by a new one (valid one hour); an expired or unknown one gives 401 access_token_expired.
        /// </summary>
        private static ApiResult RefreshToken(ApiRequest r)
        {
            string provider = r.Param("provider_name");
            if (!string.IsNullOrEmpty(provider) && !AccountRoutes.IsBroadcaster(provider))
            {
                return ApiResult.Error(400, "Tokens of provider " + provider + " are not refreshed here.");
            }
            BroadcasterToken token = r.State.FindValidBroadcasterToken(r.Param("access_token"), r.Param("user_id"));
            if (token == null)
            {
                return ApiResult.Error(401, "access_token_expired");
            }
            token.Revoked = true;
            BroadcasterToken fresh = r.State.IssueBroadcasterToken(token.UserId);
            return ApiResult.Ok(new JsonObject
            {
                ["access_token"] = fresh.Token,
                ["user_id"] = fresh.UserId,
                ["expires_in"] = (int)r.State.Options.BroadcasterTokenLifetime.TotalSeconds
            });
        }

        /// <summary>
        /// POST /account/merge {user_id, playlive_id, provider_name, access_token}: attaches the broadcaster
        /// user to the calling (guest) account, which then logs in through the broadcaster.
        /// </summary>
        private static ApiResult Merge(ApiRequest r)
        {
            string provider = r.Param("provider_name");
            if (string.IsNullOrEmpty(provider))
            {
                provider = AccountRoutes.BroadcasterProvider;
            }
            if (!AccountRoutes.IsBroadcaster(provider))
            {
                return ApiResult.Error(400, "Only " + AccountRoutes.BroadcasterProvider + " accounts are merged.");
            }
            BroadcasterToken token = r.State.FindValidBroadcasterToken(r.Param("access_token"), r.Param("user_id"));
            if (token == null)
            {
                return ApiResult.Error(401, "access_token_expired");
            }
            string playliveId = r.Param("playlive_id");
            if (!string.IsNullOrEmpty(playliveId) && playliveId != r.Account.Id)
            {
                return ApiResult.Error(403, "playlive_id is not the caller's account.");
            }
            Account owner = r.State.FindAccountByProvider(AccountRoutes.BroadcasterProvider, token.UserId);
            if (owner != null && owner != r.Account)
            {
                return ApiResult.Error(409, "This broadcaster user already has an account.");
            }
            string attached;
            if (r.Account.Providers.TryGetValue(AccountRoutes.BroadcasterProvider, out attached) && attached != token.UserId)
            {
                return ApiResult.Error(409, "This account is already attached to another broadcaster user.");
            }
            r.Account.Providers[AccountRoutes.BroadcasterProvider] = token.UserId;
            r.Account.UpdateTime = r.Now;
            return ApiResult.Ok(new JsonObject
            {
                ["account_id"] = r.Account.Id,
                ["provider_name"] = AccountRoutes.BroadcasterProvider,
                ["user_id"] = token.UserId
            });
        }
    }
}
