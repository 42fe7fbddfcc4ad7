// Stand-in for UniWeb's HTTP client (namespace HTTP): real requests with HttpClient (file:// read from disk), progress, response and an optional in-memory cache.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace HTTP
{
    public class Response
    {
        public int status;
        public string message;
        public byte[] Bytes;
        public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string _text;
        public string Text { get { return _text ?? (_text = Bytes == null ? "" : Encoding.UTF8.GetString(Bytes)); } }
    }

    public class Request
    {
        private static readonly HttpClient s_Client = new HttpClient();
        private static readonly Dictionary<string, byte[]> s_Cache = new Dictionary<string, byte[]>();

        public string method, uri;
        public bool useCache;
        public Dictionary<string, string> headers = new Dictionary<string, string>();
        public Response response;
        public Exception exception;

        private volatile bool _isDone;
        private long _received, _total = -1;

        public bool isDone { get { return _isDone; } }
        public float Progress
        {
            get
            {
                if (_isDone) return 1f;
                long total = _total;
                return total > 0 ? Math.Min(1f, _received / (float)total) : 0f;
            }
        }

        public Request(string method, string uri) { this.method = method; this.uri = uri; }

        public void Send()
        {
            _isDone = false; response = null; exception = null; _received = 0; _total = -1;
            Task.Run(Run);
        }

        private async Task Run()
        {
            try
            {
                byte[] cached;
                lock (s_Cache) s_Cache.TryGetValue(uri, out cached);
                if (useCache && cached != null) { response = new Response { status = 200, message = "OK (cache)", Bytes = cached }; return; }
                Uri u = new Uri(uri);
                if (u.IsFile)
                {
                    if (!File.Exists(u.LocalPath)) throw new FileNotFoundException("File not found", u.LocalPath);
                    response = new Response { status = 200, message = "OK", Bytes = File.ReadAllBytes(u.LocalPath) };
                    return;
                }
                var msg = new HttpRequestMessage(new HttpMethod(method), u);
                foreach (var h in headers) msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                if (!useCache) msg.Headers.TryAddWithoutValidation("Cache-Control", "no-cache");
                using (var res = await s_Client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead))
                {
                    var r = new Response { status = (int)res.StatusCode, message = res.ReasonPhrase };
                    foreach (var h in res.Headers) r.headers[h.Key] = string.Join(",", h.Value);
                    foreach (var h in res.Content.Headers) r.headers[h.Key] = string.Join(",", h.Value);
                    _total = res.Content.Headers.ContentLength ?? -1;
                    using (var s = await res.Content.ReadAsStreamAsync())
                    using (var ms = new MemoryStream())
                    {
                        var buf = new byte[65536];
                        int n;
                        while ((n = await s.ReadAsync(buf, 0, buf.Length)) > 0) { ms.Write(buf, 0, n); _received += n; }
                        r.Bytes = ms.ToArray();
                    }
                    response = r;
                    if (!res.IsSuccessStatusCode) throw new HttpRequestException("HTTP " + r.status + " " + r.message);
                    if (useCache) lock (s_Cache) s_Cache[uri] = r.Bytes;
                }
            }
            catch (Exception e) { exception = e; }
            finally { _isDone = true; }
        }
    }
}
