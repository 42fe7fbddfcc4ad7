// Stand-in for Unity's WWW and Caching (UnityEngine): real GET over http(s) with HttpClient, file:// and Android jar: asset URLs, a version cache on disk.
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public partial class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_Http = new HttpClient();
        readonly string m_Url;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_Done;
        volatile float m_Progress;
        byte[] m_Bytes;
        string m_Error;
        Texture2D m_Texture;
        AssetBundle m_Bundle;
        AudioClip m_Clip;

        public WWW(string url) : this(url, -1) { }

        WWW(string url, int cacheVersion)
        {
            m_Url = url;
            Task.Run(async () =>
            {
                try
                {
                    string cached = cacheVersion >= 0 ? Caching.PathFor(url, cacheVersion) : null;
                    if (cached != null && File.Exists(cached)) m_Bytes = File.ReadAllBytes(cached);
                    else
                    {
                        await Fetch(url);
                        if (cached != null && m_Error == null && m_Bytes != null)
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(cached));
                            File.WriteAllBytes(cached, m_Bytes);
                        }
                    }
                }
                catch (OperationCanceledException) { m_Error = "Request aborted"; }
                catch (Exception e) { m_Error = e.Message; }
                m_Progress = 1f;
                m_Done = true;
            });
        }

        async Task Fetch(string url)
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                using (var resp = await s_Http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token))
                {
                    long total = resp.Content.Headers.ContentLength ?? -1;
                    var ms = new MemoryStream();
                    using (var s = await resp.Content.ReadAsStreamAsync(m_Cancel.Token))
                    {
                        var buf = new byte[81920];
                        int n;
                        while ((n = await s.ReadAsync(buf, 0, buf.Length, m_Cancel.Token)) > 0)
                        {
                            ms.Write(buf, 0, n);
                            if (total > 0) m_Progress = Math.Min(0.99f, (float)ms.Length / total);
                        }
                    }
                    m_Bytes = ms.ToArray();
                    if (!resp.IsSuccessStatusCode) m_Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                }
                return;
            }
            string path = LocalPath(url);
            if (path == null) { m_Error = "<url> malformed"; return; }
            if (!File.Exists(path))
            {
                string unescaped = Uri.UnescapeDataString(path);
                if (!File.Exists(unescaped)) { m_Error = "Couldn't open file " + path; return; }
                path = unescaped;
            }
            m_Bytes = await File.ReadAllBytesAsync(path, m_Cancel.Token);
        }

        static string LocalPath(string url)
        {
            if (url.StartsWith("jar:", StringComparison.OrdinalIgnoreCase))
            {
                int i = url.IndexOf("!/assets/", StringComparison.Ordinal);
                if (i < 0) return null;
                // A jar: URL is read from the host folder HostSettings.streamingAssetsPath, using
                // the part after "!/assets/", instead of from inside the Android package as in
                // Unity.
                return Path.Combine(HostSettings.streamingAssetsPath, url.Substring(i + "!/assets/".Length));
            }
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string p = url.Substring(7);
                if (p.StartsWith("localhost/", StringComparison.OrdinalIgnoreCase)) p = p.Substring(9);
                return p;
            }
            return null;
        }

        public bool isDone { get { return m_Done; } }
        public float progress { get { return m_Done ? 1f : m_Progress; } }
        public string error { get { return m_Done ? m_Error : null; } }
        public byte[] bytes { get { return m_Done && m_Bytes != null ? m_Bytes : new byte[0]; } }
        public string text
        {
            get
            {
                if (!m_Done || m_Bytes == null) return "";
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }
        public override bool keepWaiting { get { return !m_Done; } }

        public Texture2D texture
        {
            get
            {
                if (!m_Done || m_Bytes == null) return null;
                if (m_Texture == null)
                {
                    var t = new Texture2D(2, 2);
                    if (t.LoadImage(m_Bytes)) { t.name = BaseName(); m_Texture = t; }
                }
                return m_Texture;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && m_Done && m_Error == null && m_Bytes != null && m_Bytes.Length > 0)
                    m_Bundle = AssetBundle.Create(BaseName());
                return m_Bundle;
            }
        }

        public AudioClip GetAudioClip()
        {
            if (m_Clip == null && m_Done && m_Error == null && m_Bytes != null && m_Bytes.Length > 0)
            {
                // Only a WAV header is read here, for the channel count, sample rate and the
                // sample count of the data chunk, and no sample data is handed to the clip. Any
                // other format gives one channel at 44100 Hz with zero samples, where Unity
                // decodes the audio.
                int ch = 1, rate = 44100, samples = 0;
                var b = m_Bytes;
                if (b.Length >= 44 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF" && Encoding.ASCII.GetString(b, 8, 4) == "WAVE")
                {
                    ch = Math.Max(1, (int)BitConverter.ToInt16(b, 22)); rate = BitConverter.ToInt32(b, 24);
                    int bits = Math.Max(8, (int)BitConverter.ToInt16(b, 34));
                    for (int i = 12, n; i + 8 <= b.Length && (n = BitConverter.ToInt32(b, i + 4)) >= 0; i += 8 + n)
                        if (Encoding.ASCII.GetString(b, i, 4) == "data") { samples = n / (ch * bits / 8); break; }
                }
                m_Clip = AudioClip.Create(BaseName(), samples, ch, rate, false);
            }
            return m_Clip;
        }

        string BaseName()
        {
            string p = m_Url;
            int q = p.IndexOfAny(new[] { '?', '#' });
            if (q >= 0) p = p.Substring(0, q);
            return Path.GetFileNameWithoutExtension(p.TrimEnd('/'));
        }

        public void Dispose() { if (!m_Done) m_Cancel.Cancel(); }

        public static string EscapeURL(string s) { return System.Web.HttpUtility.UrlEncode(s, Encoding.UTF8); }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, Math.Max(0, version)); }
    }

    public static partial class Caching
    {
        static string Root { get { return Path.Combine(HostSettings.persistentDataPath, "UnityCache"); } }

        internal static string PathFor(string url, int version)
        {
            var hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))).ToLowerInvariant();
            return Path.Combine(Root, hash, version.ToString());
        }

        public static bool IsVersionCached(string url, int version) { return File.Exists(PathFor(url, version)); }

        public static bool CleanCache()
        {
            try { if (Directory.Exists(Root)) Directory.Delete(Root, true); return true; }
            catch (Exception) { return false; }
        }
    }
}
