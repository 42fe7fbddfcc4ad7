/*
 * Serves canned HTTP responses on loopback for tests: the constructor picks a free port, starts an
 * HttpListener and launches an accept loop that hands each request to its own Serve task. Serve
 * looks up the path in Content first, then under Root, and answers 404 when neither has it.
 * Content is shared with the test thread and is touched only under its own lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace App.Tests
{
    // Tiny static HTTP server on 127.0.0.1: files from Root or bytes put in Content (by path without
    // leading '/'; the query is ignored), 404 otherwise, each answer after DelayMs.
    public sealed class TestServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public readonly Dictionary<string, byte[]> Content = new Dictionary<string, byte[]>();
        public string Root;
        public int DelayMs;
        public readonly string Url;

        public TestServer(string root = null)
        {
            Root = root;
            // Port 0 makes the OS pick a free port; the probe is stopped so HttpListener can bind
            // that same number.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Loop);
        }

        public void Put(string path, string text) { lock (Content) Content[path] = System.Text.Encoding.UTF8.GetBytes(text); }

        async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContextAsync throws once Dispose stops the listener, which ends the loop.
                try { ctx = await _listener.GetContextAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        async Task Serve(HttpListenerContext ctx)
        {
            try
            {
                if (DelayMs > 0) await Task.Delay(DelayMs);
                string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath.TrimStart('/'));
                byte[] body;
                lock (Content) Content.TryGetValue(path, out body);
                // Content takes precedence over Root: for path "a/b.txt", an entry added by Put is
                // served even when Root/a/b.txt exists.
                if (body == null && Root != null && File.Exists(Path.Combine(Root, path))) body = File.ReadAllBytes(Path.Combine(Root, path));
                if (body == null) ctx.Response.StatusCode = 404;
                else
                {
                    ctx.Response.ContentLength64 = body.Length;
                    await ctx.Response.OutputStream.WriteAsync(body, 0, body.Length);
                }
                ctx.Response.Close();
            }
            catch (Exception) { }
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }
    }
}
