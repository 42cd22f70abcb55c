// Stand-in for the game's server: what a handler answers, and the reply shapes the client parses.
using System.Collections.Generic;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer
{
    /// <summary>
    /// One HTTP answer. Game API answers are always HTTP 200 with the outcome in the JSON "code".
    /// </summary>
    public sealed class ApiResult
    {
        public int HttpStatus = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body = new byte[0];
        public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
        /// <summary>The envelope code, for the request log.</summary>
        public int Code = 200;

        /// <summary>
        /// {"code":200,"response":...}
        /// </summary>
        public static ApiResult Ok(JsonNode response)
        {
            JsonObject envelope = new JsonObject
            {
                ["code"] = 200,
                ["response"] = response
            };
            return Json(envelope, 200);
        }

        /// <summary>
        /// Exactly {} : the only answer the client's boolean calls count as success.
        /// </summary>
        public static ApiResult Empty()
        {
            return Json(new JsonObject(), 200);
        }

        /// <summary>
        /// {"code":code,"response":{"message":...}} with HTTP 200, so the client can read it.
        /// </summary>
        public static ApiResult Error(int code, string message, string error = null)
        {
            JsonObject response = new JsonObject
            {
                ["message"] = message
            };
            // The client reads response.error on every 405 and fails on a missing one.
            if (error == null && code == 405)
            {
                error = "MethodNotAllowed";
            }
            if (error != null)
            {
                response["error"] = error;
            }
            JsonObject envelope = new JsonObject
            {
                ["code"] = code,
                ["response"] = response
            };
            return Json(envelope, code);
        }

        /// <summary>
        /// A JSON document as it is, without the envelope.
        /// </summary>
        public static ApiResult Json(JsonNode document, int code = 200)
        {
            ApiResult result = new ApiResult();
            result.Body = Encoding.UTF8.GetBytes(document.ToJsonString());
            result.Code = code;
            return result;
        }

        /// <summary>
        /// A plain HTTP answer (file downloads, pages, transport-level failures).
        /// </summary>
        public static ApiResult Http(int status, string text, string contentType = "text/plain; charset=utf-8")
        {
            ApiResult result = new ApiResult();
            result.HttpStatus = status;
            result.Code = status;
            result.ContentType = contentType;
            result.Body = Encoding.UTF8.GetBytes(text ?? string.Empty);
            return result;
        }

        public static ApiResult File(byte[] bytes, string contentType)
        {
            ApiResult result = new ApiResult();
            result.ContentType = contentType;
            result.Body = bytes;
            return result;
        }
    }
}
