// Stand-in for the Unity engine: WWW (HTTP, and file:// for local files) and Ping. Both reach a
// host only through EngineSettings.HostMap, which points the names and addresses the game uses at
// this machine; any other host is reported unreachable without being contacted. A request
// completes in its constructor, so isDone is true at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private static readonly HttpClient _client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = TimeSpan.FromSeconds(20) };

        private byte[] _bytes = new byte[0];

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
        {
        }

        public WWW(string url, byte[] postData) : this(url, postData, null)
        {
        }

        public WWW(string url, byte[] postData, Hashtable headers)
        {
            this.url = url;
            responseHeaders = new Dictionary<string, string>();
            Send(postData, headers);
        }

        public string url { get; private set; }
        public bool isDone { get; private set; }
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get; private set; }
        public Dictionary<string, string> responseHeaders { get; private set; }

        public byte[] bytes
        {
            get { return _bytes; }
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(_bytes); }
        }

        /// <summary>A blank texture the size the downloaded PNG says; null when the download failed.</summary>
        public Texture2D texture
        {
            get
            {
                if (error != null)
                    return null;
                var t = new Texture2D(8, 8);
                t.LoadImage(_bytes);
                return t;
            }
        }

        public static string EscapeURL(string s)
        {
            return Uri.EscapeDataString(s);
        }

        public void Dispose()
        {
        }

        /// <summary>Rewrites a URL (http or https) onto the mapped local address, over plain HTTP; null when the host is not mapped.</summary>
        internal static string MapUrl(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                return null;
            string target;
            if (EngineSettings.HostMap.TryGetValue(uri.Host, out target))
                return "http://" + target + uri.PathAndQuery;
            if (uri.IsLoopback)
                return url;
            return null;
        }

        private void Send(byte[] postData, Hashtable headers)
        {
            isDone = true;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = new Uri(url).LocalPath;
                if (File.Exists(path))
                    _bytes = File.ReadAllBytes(path);
                else
                    error = "Couldn't open file " + path;
                return;
            }
            string target = MapUrl(url);
            if (target == null)
            {
                error = "Couldn't resolve host name";
                return;
            }
            var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, target);
            if (postData != null)
                request.Content = new ByteArrayContent(postData);
            if (headers != null)
            {
                foreach (DictionaryEntry h in headers)
                {
                    string name = h.Key.ToString(), value = h.Value == null ? string.Empty : h.Value.ToString();
                    if (!request.Headers.TryAddWithoutValidation(name, value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(name);
                        request.Content.Headers.TryAddWithoutValidation(name, value);
                    }
                }
            }
            try
            {
                HttpResponseMessage response = _client.Send(request);
                _bytes = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                // Only response.Headers are copied, so content headers such as Content-Type never
                // appear and no STATUS entry is added; Unity's responseHeaders include both, with
                // keys in upper case as here.
                foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                    responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                if (!response.IsSuccessStatusCode)
                    error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }
    }

    public sealed class WWWForm
    {
        private readonly StringBuilder _body = new StringBuilder();

        public WWWForm()
        {
            headers = new Hashtable { { "Content-Type", "application/x-www-form-urlencoded" } };
        }

        public Hashtable headers { get; private set; }

        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(_body.ToString()); }
        }

        public void AddField(string fieldName, string value)
        {
            if (_body.Length > 0)
                _body.Append('&');
            _body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }
    }

    /// <summary>Pings by opening a TCP connection to the mapped local address; time is -1 when it fails.</summary>
    public sealed class Ping
    {
        public Ping(string address)
        {
            this.ip = address;
            time = -1;
            isDone = true;
            string target;
            if (!EngineSettings.HostMap.TryGetValue(address, out target))
                return;
            string[] hostPort = target.Split(':');
            var watch = Stopwatch.StartNew();
            try
            {
                using (var client = new TcpClient())
                {
                    if (client.ConnectAsync(IPAddress.Parse(hostPort[0]), int.Parse(hostPort[1])).Wait(1000))
                        time = (int)watch.ElapsedMilliseconds;
                }
            }
            catch (Exception)
            {
                time = -1;
            }
        }

        public string ip { get; private set; }
        public bool isDone { get; private set; }
        public int time { get; private set; }
    }
}
