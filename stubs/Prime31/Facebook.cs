// Stand-in for the Prime31 Facebook plug-in's Graph API client (Facebook.instance): the session's
// access token and Graph requests. It answers from the test user set with
// FacebookAndroid.SetTestUser: "me" gives {"id","name"} and "me/friends" gives
// {"data":[{"id","name"},...]}, as Dictionary<string, object> and List<object>. Signed out, or
// another path, the handler gets an error text and a null result. Handlers run synchronously.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace Prime31
{
    /// <summary>
    /// Graph requests are answered here from the test user's data, with no network call, unlike the
    /// plug-in, whose requests go to the Facebook Graph API over HTTP and complete later.
    /// </summary>
    public class Facebook
    {
        private static Facebook _instance;

        public static Facebook instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Facebook();
                }
                return _instance;
            }
        }

        private Facebook()
        {
        }

        /// <summary>
        /// A token made from the signed-in user's id; empty when signed out.
        /// </summary>
        public string accessToken
        {
            get
            {
                string userId = FacebookAndroid.SessionUserId;
                return userId == null ? string.Empty : "fb-test-token-" + userId;
            }
        }

        /// <summary>
        /// completionHandler(error, result): error is null on success.
        /// </summary>
        public void graphRequest(string graphPath, HTTPVerb httpMethod, Action<string, object> completionHandler)
        {
            string error;
            object result = Answer(graphPath, out error);
            if (completionHandler != null)
            {
                completionHandler(error, result);
            }
        }

        private static object Answer(string graphPath, out string error)
        {
            error = null;
            string userId = FacebookAndroid.SessionUserId;
            if (userId == null)
            {
                error = "An active access token must be used to query information about the current user.";
                return null;
            }

            string path = graphPath ?? string.Empty;
            string query = string.Empty;
            int questionMark = path.IndexOf('?');
            if (questionMark >= 0)
            {
                query = path.Substring(questionMark + 1);
                path = path.Substring(0, questionMark);
            }
            path = path.Trim('/');
            Dictionary<string, string> parameters = ParseQuery(query);

            List<string> fields = new List<string>();
            string fieldList;
            if (parameters.TryGetValue("fields", out fieldList) && fieldList.Length > 0)
            {
                fields.AddRange(fieldList.Split(','));
            }
            else
            {
                fields.Add("id");
                fields.Add("name");
            }

            if (path == "me" || path == userId)
            {
                return Person(userId, FacebookAndroid.SessionUserName, fields);
            }

            if (path == "me/friends" || path == userId + "/friends")
            {
                int limit = int.MaxValue;
                string limitText;
                if (parameters.TryGetValue("limit", out limitText))
                {
                    int parsed;
                    if (int.TryParse(limitText, NumberStyles.Integer, CultureInfo.InvariantCulture, out parsed) && parsed >= 0)
                    {
                        limit = parsed;
                    }
                }

                List<object> data = new List<object>();
                foreach (KeyValuePair<string, string> friend in FacebookAndroid.SessionFriends)
                {
                    if (data.Count >= limit)
                    {
                        break;
                    }
                    data.Add(Person(friend.Key, friend.Value, fields));
                }
                Dictionary<string, object> page = new Dictionary<string, object>();
                page["data"] = data;
                return page;
            }

            error = "Unsupported Graph path: " + graphPath;
            return null;
        }

        /// <summary>
        /// Any requested field other than id and name is dropped, where the Graph API would return
        /// it, so "fields=id,name,picture" yields only id and name here.
        /// </summary>
        private static Dictionary<string, object> Person(string id, string name, List<string> fields)
        {
            Dictionary<string, object> person = new Dictionary<string, object>();
            foreach (string field in fields)
            {
                string key = field.Trim();
                if (key == "id")
                {
                    person["id"] = id;
                }
                else if (key == "name")
                {
                    person["name"] = name;
                }
            }
            return person;
        }

        private static Dictionary<string, string> ParseQuery(string query)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            foreach (string pair in query.Split('&'))
            {
                if (pair.Length == 0)
                {
                    continue;
                }
                int equals = pair.IndexOf('=');
                string key = equals >= 0 ? pair.Substring(0, equals) : pair;
                string value = equals >= 0 ? pair.Substring(equals + 1) : string.Empty;
                parameters[WebUtility.UrlDecode(key)] = WebUtility.UrlDecode(value);
            }
            return parameters;
        }
    }
}
