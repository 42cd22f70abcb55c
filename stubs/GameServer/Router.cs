// Stand-in for the game's server: routes each request on (path, logical verb) and writes the answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;

namespace GameServer
{
    public enum AuthMode
    {
        /// <summary>No session needed.</summary>
        None,
        /// <summary>The caller's session is resolved when X-Authentication names a live one.</summary>
        Optional,
        /// <summary>A live session is required.</summary>
        Required
    }

    /// <summary>
    /// The route table. The client sends every call as an HTTP POST whose logical verb is in the
    /// X-HTTP-Method-Override header (absent = POST); web pages and files come as plain GETs.
    /// </summary>
    public sealed class Router
    {
        private sealed class Route
        {
            public string Verb;
            public string Path;
            public bool IsPrefix;
            public Func<string, bool> Pattern;
            public AuthMode Auth;
            public Func<ApiRequest, ApiResult> Handler;
        }

        private readonly List<Route> _routes = new List<Route>();
        private readonly ServerState _state;

        public Router(ServerState state)
        {
            _state = state;
        }

        /// <summary>
        /// An exact path; verb "*" accepts any verb.
        /// </summary>
        public void Add(string verb, string path, AuthMode auth, Func<ApiRequest, ApiResult> handler)
        {
            _routes.Add(new Route { Verb = verb, Path = path, Auth = auth, Handler = handler });
        }

        /// <summary>
        /// Every path under a prefix (used for files, ads and the billing API).
        /// </summary>
        public void AddPrefix(string verb, string prefix, AuthMode auth, Func<ApiRequest, ApiResult> handler)
        {
            _routes.Add(new Route { Verb = verb, Path = prefix, IsPrefix = true, Auth = auth, Handler = handler });
        }

        /// <summary>
        /// Paths matched by a test, tried last.
        /// </summary>
        public void AddPattern(string verb, Func<string, bool> pattern, AuthMode auth, Func<ApiRequest, ApiResult> handler)
        {
            _routes.Add(new Route { Verb = verb, Pattern = pattern, Auth = auth, Handler = handler });
        }

        public async Task HandleAsync(HttpContext context)
        {
            ApiRequest request = new ApiRequest();
            request.Http = context;
            request.State = _state;
            request.Path = NormalisePath(context.Request.Path.Value);
            string method = context.Request.Method.ToUpperInvariant();
            request.IsPlainGet = method == "GET" || method == "HEAD";
            request.Verb = request.IsPlainGet ? "GET" : method;
            if (method == "POST")
            {
                string overrideVerb = context.Request.Headers["X-HTTP-Method-Override"].ToString();
                if (!string.IsNullOrWhiteSpace(overrideVerb))
                {
                    request.Verb = overrideVerb.Trim().ToUpperInvariant();
                }
            }

            ApiResult result = await ReadBodyAsync(context, request);
            if (result == null)
            {
                lock (_state.Sync)
                {
                    result = Dispatch(request);
                }
            }

            if (_state.Options.LogRequests)
            {
                Console.WriteLine("{0} {1} ({2}) {3} -> HTTP {4}, code {5}", _state.Clock.Now.ToString("HH:mm:ss"), method, request.Verb,
                    context.Request.Path.Value + context.Request.QueryString.Value, result.HttpStatus, result.Code);
            }

            context.Response.StatusCode = result.HttpStatus;
            context.Response.ContentType = result.ContentType;
            foreach (KeyValuePair<string, string> header in result.Headers)
            {
                context.Response.Headers[header.Key] = header.Value;
            }
            context.Response.ContentLength = result.Body.Length;
            if (method != "HEAD")
            {
                await context.Response.Body.WriteAsync(result.Body, 0, result.Body.Length);
            }
        }

        private static string NormalisePath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "/";
            }
            if (path.Length > 1 && path.EndsWith("/"))
            {
                path = path.TrimEnd('/');
            }
            return path;
        }

        /// <summary>
        /// Reads the body: JSON when it looks like JSON (whatever the Content-Type says), else a
        /// url-encoded or multipart form. Answers a 400 envelope when the JSON does not parse.
        /// </summary>
        private static async Task<ApiResult> ReadBodyAsync(HttpContext context, ApiRequest request)
        {
            string contentType = context.Request.ContentType ?? string.Empty;
            if (contentType.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
            {
                IFormCollection form = await context.Request.ReadFormAsync();
                foreach (KeyValuePair<string, StringValues> field in form)
                {
                    request.Form[field.Key] = field.Value.ToString();
                }
                return null;
            }

            string text;
            using (StreamReader reader = new StreamReader(context.Request.Body, Encoding.UTF8))
            {
                text = await reader.ReadToEndAsync();
            }
            text = text.Trim().TrimStart('\uFEFF');
            if (text.Length == 0)
            {
                return null;
            }
            if (!text.StartsWith("{") && !text.StartsWith("["))
            {
                foreach (KeyValuePair<string, StringValues> field in QueryHelpers.ParseQuery(text))
                {
                    request.Form[field.Key] = field.Value.ToString();
                }
                return null;
            }
            try
            {
                JsonNode node = JsonNode.Parse(text);
                if (node is JsonObject)
                {
                    request.Body = (JsonObject)node;
                }
                else if (node is JsonArray)
                {
                    request.BodyArray = (JsonArray)node;
                }
                return null;
            }
            catch (JsonException exception)
            {
                return ApiResult.Error(400, "The request body is not valid JSON: " + exception.Message);
            }
        }

        private ApiResult Dispatch(ApiRequest request)
        {
            List<Route> candidates = _routes.Where(r => !r.IsPrefix && r.Pattern == null
                && string.Equals(r.Path, request.Path, StringComparison.OrdinalIgnoreCase)).ToList();
            if (candidates.Count == 0)
            {
                candidates = _routes.Where(r => r.IsPrefix && request.Path.StartsWith(r.Path, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(r => r.Path.Length).ToList();
            }
            if (candidates.Count == 0)
            {
                candidates = _routes.Where(r => r.Pattern != null && r.Pattern(request.Path)).ToList();
            }
            if (candidates.Count == 0)
            {
                if (request.IsPlainGet)
                {
                    return ApiResult.Http(404, "Not found: " + request.Path);
                }
                return ApiResult.Error(404, "Unknown service: " + request.Path);
            }

            Route route = candidates.FirstOrDefault(r => r.Verb == "*" || r.Verb == request.Verb);
            if (route == null)
            {
                string allowed = string.Join(", ", candidates.Select(r => r.Verb).Distinct());
                return ApiResult.Error(405, "Verb " + request.Verb + " is not allowed on " + request.Path + " (allowed: " + allowed + ").");
            }

            if (route.Auth != AuthMode.None)
            {
                ApiResult authError = Authenticate(request, route.Auth == AuthMode.Required);
                if (authError != null)
                {
                    return authError;
                }
            }

            try
            {
                return route.Handler(request);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("GameServer: " + request.Verb + " " + request.Path + " failed: " + exception);
                return ApiResult.Error(500, "Internal server error: " + exception.Message);
            }
        }

        /// <summary>
        /// Resolves X-Authentication. A missing header gives 401; an unknown or expired session gives
        /// the 405 SessionExpiredException that makes the client start again from its initialiser.
        /// </summary>
        private ApiResult Authenticate(ApiRequest request, bool required)
        {
            string sessionId = request.Http.Request.Headers["X-Authentication"].ToString();
            if (string.IsNullOrWhiteSpace(sessionId))
            {
                return required ? ApiResult.Error(401, "authentication_required", "AuthenticationRequired") : null;
            }
            Session session = _state.FindLiveSession(sessionId.Trim());
            if (session == null)
            {
                return required ? ApiResult.Error(405, "Session expired or unknown.", "SessionExpiredException") : null;
            }
            request.Session = session;
            request.Account = _state.Accounts[session.AccountId];
            return null;
        }
    }
}
