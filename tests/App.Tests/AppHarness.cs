/*
 * Builds a separate copy of the app for each test. A fresh temporary folder holds the persistent
 * data, a copy of src/StreamingAssets and an external-storage folder. A TestServer serves the stub
 * server files, and Patch rewrites the served dev, pub and test appdata.xml and the baked one to
 * point at that server. The constructor captures the HostSettings statics and the tracker's data
 * sets, configures Start.App, runs the caller's edit hook, loads the scene and by default steps
 * frames until Mode is "Main". Tests then drive the app through RunUntil and Command, and Dispose
 * undoes the captured state for the next test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Vuforia;

namespace App.Tests
{
    // Runs the start (example/Start, same scene builder) against TestServer serving stubs/server, with the
    // baked and live app data's server_url pointed at it. Dispose restores the engine's settings.
    public sealed class AppHarness : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this records every public static
        /// HostSettings field and its value before Configure or the externalStoragePath assignment
        /// change them; Dispose writes each pair back.
        /// </summary>
        readonly List<(FieldInfo, object)> _settings = typeof(HostSettings).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (f, f.GetValue(null))).ToList();
        readonly ObjectTracker _tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
        /// <summary>
        /// Filled at the start of the constructor with the data sets already loaded, so Dispose
        /// destroys only the ones added while this harness ran.
        /// </summary>
        readonly List<DataSet> _dataSets;
        public readonly TestServer Server;
        /// <summary>
        /// The "N" format gives 32 hex digits with no hyphens, so each harness gets its own folder
        /// name. Persistent is only a path under it and is not created here.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "apptest-" + Guid.NewGuid().ToString("N"));
        public string Persistent { get { return Path.Combine(Dir, "persistent"); } }

        // edit may change the served files (Server.Put), the baked folder or PlayerPrefs before the app starts;
        // unless firstLaunch, the first-time screens are already dismissed (ToggleFirstTime 0).
        public AppHarness(Action<AppHarness, string> edit = null, bool toMain = true, bool firstLaunch = false)
        {
            _dataSets = _tracker.GetDataSets().ToList();
            string root = Start.App.RepoRoot(), src = Path.Combine(root, "src", "StreamingAssets"), baked = Path.Combine(Dir, "StreamingAssets");
            Server = new TestServer(Path.Combine(root, "stubs", "server"));
            // A tag whose appdata.xml is missing is skipped. The others are put on the server
            // under the same relative path with the base URL rewritten.
            foreach (string tag in new[] { "dev", "pub", "test" })
                if (File.Exists(Path.Combine(root, "stubs", "server", tag, "appdata.xml")))
                    Server.Put(tag + "/appdata.xml", Patch(File.ReadAllText(Path.Combine(root, "stubs", "server", tag, "appdata.xml"))));
            // Keeps each file's path relative to src. The target folder is new, so File.Copy
            // without overwrite finds nothing in the way.
            foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(baked, Path.GetRelativePath(src, f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            // Runs after the copy loop and replaces the copied appdata.xml with the patched text.
            File.WriteAllText(Path.Combine(baked, "appdata.xml"), Patch(File.ReadAllText(Path.Combine(src, "appdata.xml"))));
            // Blocks, polling every 5 ms, until one request to the server has completed, before
            // the app is configured or started.
            var warmUp = new HTTP.Request("GET", Server.Url + "dev/appdata.xml");
            warmUp.Send();
            while (!warmUp.isDone) System.Threading.Thread.Sleep(5);
            // Dispose sets this back to one frame's length in milliseconds, Dt * 1000.
            Start.App.SleepMs = 5;
            Start.App.Configure(Persistent, baked);
            HostSettings.externalStoragePath = Path.Combine(Dir, "sdcard");
            // Set before edit runs, so an edit hook can still change or delete this preference.
            if (!firstLaunch) PlayerPrefs.SetInt("ToggleFirstTime", 0);
            // The hook gets the baked folder path. It runs after patching and before the scene
            // loads, so whatever it changes is what the app reads on start.
            edit?.Invoke(this, baked);
            EngineHost.LoadScene(Start.Scene.Build);
            // Waits up to 900 frames. The exception reports the mode the app had reached instead.
            if (toMain && !RunUntil(() => Start.App.Mode == "Main", 900)) throw new Exception("app did not reach the main screen: " + Start.App.Mode);
        }

        /// <summary>
        /// Server.Url ends in '/' (see the warm-up request), so trimming it keeps
        /// "…/dev/appdata.xml" at a single slash after the replacement. Every occurrence of the
        /// literal base is replaced.
        /// </summary>
        public string Patch(string xml) { return xml.Replace("http://127.0.0.1:8765", Server.Url.TrimEnd('/')); }

        public bool RunUntil(Func<bool> cond, int maxFrames = 300)
        {
            // The condition is tested before each frame, so it returns at once when it already
            // holds. Otherwise it runs at most maxFrames frames and gives the result of one final
            // check.
            for (int i = 0; i < maxFrames; i++) { if (cond()) return true; Start.App.Frame(); }
            return cond();
        }

        // Runs a typed command and the frames it asks for.
        public void Command(string line)
        {
            float t = Start.App.Command(line);
            // Runs frames until their summed Dt reaches the time the command asked for. For
            // example, t = 0.05 with Dt = 0.02 runs three frames (0, 0.02, 0.04 are all below
            // 0.05). A t of zero or less runs none.
            for (float s = 0f; s < t; s += Start.App.Dt) Start.App.Frame();
        }

        public void Dispose()
        {
            // An empty scene replaces the app's scene first, so the app's objects are gone before
            // its data sets and settings are undone.
            EngineHost.LoadScene(() => { });
            // ToList takes the list before destroying anything, so the tracker's collection is not
            // changed while it is being enumerated.
            foreach (DataSet d in _tracker.GetDataSets().Except(_dataSets).ToList()) _tracker.DestroyDataSet(d, true);
            foreach (var (f, v) in _settings) f.SetValue(null, v);
            Start.App.SleepMs = (int)(Start.App.Dt * 1000f);
            Server.Dispose();
        }
    }
}
