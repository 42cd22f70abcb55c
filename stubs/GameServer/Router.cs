// Stand-in for the game's server: maps each call on (logical verb, path), reads it and writes its answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Primitives;

namespace GameServer
{
    /// <summary>
    /// The client sends its calls as POSTs with the logical verb in X-HTTP-Method-Override (the app's
    /// UseHttpMethodOverride applies it) and the session in X-Authentication; files and pages are plain GETs.
    /// </summary>
    public sealed class Router
    {
        private readonly WebApplication _app;
        private readonly ServerState _state;
        private readonly bool _logRequests;

        public Router(WebApplication app, ServerState state, bool logRequests)
        {
            _app = app;
            _state = state;
            _logRequests = logRequests;
        }

        /// <summary>
        /// auth: the call needs a live session; an unknown or expired one gets the 405
        /// SessionExpiredException that sends the client back to its initialiser.
        /// </summary>
        public void Add(string verb, string pattern, bool auth, Func<ApiRequest, ApiResult> handler)
        {
            _app.MapMethods(pattern, new[] { verb }, context => HandleAsync(context, auth, handler));
        }

        private async Task HandleAsync(HttpContext context, bool auth, Func<ApiRequest, ApiResult> handler)
        {
            ApiRequest request = new ApiRequest { Http = context, State = _state };
            if (context.Request.HasFormContentType)
            {
                foreach (KeyValuePair<string, StringValues> field in await context.Request.ReadFormAsync())
                {
                    request.Body[field.Key] = field.Value.ToString();
                }
            }
            else
            {
                string text = await new StreamReader(context.Request.Body).ReadToEndAsync();
                if (text.Length > 0)
                {
                    request.Body = JsonNode.Parse(text).AsObject();
                }
            }

            ApiResult result;
            lock (_state)
            {
                result = (auth ? Authenticate(request) : null) ?? handler(request);
            }
            if (_logRequests)
            {
                Console.WriteLine("{0:HH:mm:ss} {1} {2}{3} -> HTTP {4}, code {5}", _state.Clock.Now, context.Request.Method,
                    context.Request.Path, context.Request.QueryString, result.HttpStatus, result.Code);
            }
            context.Response.StatusCode = result.HttpStatus;
            context.Response.ContentType = result.ContentType;
            await context.Response.Body.WriteAsync(result.Body);
        }

        private ApiResult Authenticate(ApiRequest request)
        {
            string sessionId = request.Http.Request.Headers["X-Authentication"];
            if (string.IsNullOrEmpty(sessionId))
            {
                return ApiResult.Error(401, "authentication_required");
            }
            request.Session = _state.FindLiveSession(sessionId);
            if (request.Session == null)
            {
                return ApiResult.Error(405, "Session expired or unknown.", "SessionExpiredException");
            }
            request.Account = _state.Accounts[request.Session.AccountId];
            return null;
        }
    }

    /// <summary>
    /// A call as the handlers see it.
    /// </summary>
    public sealed class ApiRequest
    {
        public HttpContext Http;
        public ServerState State;
        /// <summary>The JSON body, or the fields of a form POST.</summary>
        public JsonObject Body = new JsonObject();
        public Session Session;
        public Account Account;

        public DateTime Now
        {
            get { return State.Clock.Now; }
        }

        /// <summary>
        /// A path, query or body parameter as text; null when absent.
        /// </summary>
        public string Param(string name)
        {
            object routeValue = Http.GetRouteValue(name);
            if (routeValue != null)
            {
                return routeValue.ToString();
            }
            return (string)Http.Request.Query[name] ?? Body[name]?.ToString();
        }
    }

    /// <summary>
    /// One answer. Game API answers are HTTP 200 {"code":200,"response":...}; errors are HTTP 200 too,
    /// with their own code; the client's "boolean" calls count only exactly {} as success.
    /// </summary>
    public sealed class ApiResult
    {
        public int HttpStatus = 200;
        /// <summary>The envelope code, for the request log.</summary>
        public int Code = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body;

        public static ApiResult Ok(JsonNode response)
        {
            return Json(new JsonObject { ["code"] = 200, ["response"] = response });
        }

        public static ApiResult Empty()
        {
            return Json(new JsonObject());
        }

        public static ApiResult Error(int code, string message, string error = null)
        {
            JsonObject response = new JsonObject { ["message"] = message };
            if (error != null)
            {
                response["error"] = error;
            }
            ApiResult result = Json(new JsonObject { ["code"] = code, ["response"] = response });
            result.Code = code;
            return result;
        }

        /// <summary>A JSON document as it is, without the envelope.</summary>
        public static ApiResult Json(JsonNode document)
        {
            return new ApiResult { Body = Encoding.UTF8.GetBytes(document.ToJsonString()) };
        }

        public static ApiResult File(byte[] bytes, string contentType, int status = 200)
        {
            return new ApiResult { HttpStatus = status, Code = status, ContentType = contentType, Body = bytes };
        }
    }
}
