// Stand-in for the game's server: one client request, with its logical verb, parameters and caller.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
    /// <summary>
    /// A request as the handlers see it. Parameters are looked up in the query string first, then in
    /// the JSON body (or the form of a form POST).
    /// </summary>
    public sealed class ApiRequest
    {
        public HttpContext Http;
        /// <summary>GET, POST, PUT or DELETE: the override header of a POST, else the HTTP method.</summary>
        public string Verb;
        public string Path;
        /// <summary>True when the client sent a real GET (file downloads, web pages).</summary>
        public bool IsPlainGet;
        public JsonObject Body = new JsonObject();
        public JsonArray BodyArray;
        public Dictionary<string, string> Form = new Dictionary<string, string>(StringComparer.Ordinal);
        public Account Account;
        public Session Session;
        public ServerState State;

        public DateTime Now
        {
            get { return State.Clock.Now; }
        }

        /// <summary>
        /// The value of a query, body or form parameter as text; null when absent.
        /// </summary>
        public string Param(string name)
        {
            string fromQuery = Query(name);
            if (fromQuery != null)
            {
                return fromQuery;
            }
            string fromBody = BodyString(name);
            if (fromBody != null)
            {
                return fromBody;
            }
            string fromForm;
            if (Form.TryGetValue(name, out fromForm))
            {
                return fromForm;
            }
            return null;
        }

        public string Query(string name)
        {
            if (Http.Request.Query.ContainsKey(name))
            {
                return Http.Request.Query[name].ToString();
            }
            return null;
        }

        public string BodyString(string name)
        {
            return NodeText(Body[name]);
        }

        public JsonNode BodyNode(string name)
        {
            return Body[name];
        }

        /// <summary>
        /// Text of a JSON value: strings as they are, numbers and booleans as written; null for
        /// objects, arrays and JSON null.
        /// </summary>
        public static string NodeText(JsonNode node)
        {
            if (node == null)
            {
                return null;
            }
            JsonValue value = node as JsonValue;
            if (value == null)
            {
                return null;
            }
            JsonElement element = value.GetValue<JsonElement>();
            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetRawText();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Reads an integer sent as a JSON number or as text ("12"); false when absent or not an integer.
        /// </summary>
        public static bool TryInt(string text, out int value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            return int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Splits a comma-separated id list, dropping empty entries.
        /// </summary>
        public static List<string> SplitList(string text)
        {
            List<string> list = new List<string>();
            if (string.IsNullOrEmpty(text))
            {
                return list;
            }
            foreach (string part in text.Split(','))
            {
                string trimmed = part.Trim();
                if (trimmed.Length > 0)
                {
                    list.Add(trimmed);
                }
            }
            return list;
        }
    }
}
