// The app's start (Unity's part): configures the phone, loads the scene, runs frames and reads typed commands for touches, keys and the camera.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EvviVan;
using Picker;
using UnityEngine;
using UnityEngine.EventSystems;
using Vuforia;

namespace Start
{
    public static class App
    {
        public const float Dt = 1f / 30f;
        public static bool Quit;
        public static int SleepMs = (int)(Dt * 1000f);
        public static string Mode;
        static Action s_After;
        static string s_Message;
        static readonly System.Collections.Generic.Dictionary<TrackableInstance, bool> s_Shown = new System.Collections.Generic.Dictionary<TrackableInstance, bool>();

        public static string RepoRoot()
        {
            foreach (var start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                    if (File.Exists(Path.Combine(d.FullName, "EvviVan.slnx"))) return d.FullName;
            throw new DirectoryNotFoundException("no EvviVan.slnx above " + Directory.GetCurrentDirectory());
        }

        // The phone: Android (PLATFORM=ios: an iPhone), a small screen (the GIF recorder keeps frames at half size), memory and folders.
        public static void Configure(string persistent, string streamingAssets = null)
        {
            string root = RepoRoot();
            HostSettings.platform = Environment.GetEnvironmentVariable("PLATFORM") == "ios" ? RuntimePlatform.IPhonePlayer : RuntimePlatform.Android;
            HostSettings.screenWidth = 720;
            HostSettings.screenHeight = 1280;
            HostSettings.dpi = 320f;
            HostSettings.systemMemorySize = 2048;
            HostSettings.isDebugBuild = true;
            HostSettings.persistentDataPath = Path.GetFullPath(persistent);
            HostSettings.temporaryCachePath = Path.Combine(HostSettings.persistentDataPath, "..", "cache");
            HostSettings.streamingAssetsPath = streamingAssets ?? Path.Combine(root, "src", "StreamingAssets");
            HostSettings.dataPath = Path.Combine(root, "src");
            HostSettings.externalStoragePath = Path.GetFullPath(Path.Combine("run", "sdcard"));
            foreach (var d in new[] { HostSettings.persistentDataPath, HostSettings.temporaryCachePath, HostSettings.externalStoragePath })
                Directory.CreateDirectory(d);
            VuforiaHost.hasFlash = true;
            VuforiaHost.hasFrontCamera = true;
            HostSettings.onQuit = () => Quit = true;
            Quit = false;
            Mode = s_Message = null;
            s_Shown.Clear();
            Console.WriteLine("[Start] " + HostSettings.platform + " " + HostSettings.screenWidth + "x" + HostSettings.screenHeight + ", persistent data " + HostSettings.persistentDataPath);
        }

        // One frame at the fixed step, paced to the clock (downloads run in real time).
        public static void Frame()
        {
            EngineHost.Step(Dt);
            Watch();
            Thread.Sleep(SleepMs);
        }

        // Prints screen changes and augmentations shown or hidden.
        static void Watch()
        {
            var app = UnityEngine.Object.FindObjectOfType<AppManager>();
            if (app != null)
            {
                string mode = typeof(AppManager).GetField("_uiMode", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app).ToString();
                if (mode != Mode) Console.WriteLine("[Start] screen: " + (Mode = mode));
                var mc = mode == "Message" ? UnityEngine.Object.FindObjectOfType<MessageController>() : null;
                if (mc == null) s_Message = null;
                if (mc != null && mc.title.text != s_Message) Console.WriteLine("[Start] message: " + (s_Message = mc.title.text) + " | " + mc.description.text + " | " + mc.yesText.text + " | " + mc.noText.text);
            }
            foreach (var ti in UnityEngine.Object.FindObjectsOfType<TrackableInstance>())
            {
                if (ti.target == null || ti.collection == null) continue;
                Transform root = ti.transform.Find(ti.target.Name);
                bool shown = root != null && root.gameObject.activeInHierarchy, was;
                s_Shown.TryGetValue(ti, out was);
                if (shown == was) continue;
                s_Shown[ti] = shown;
                string content = root == null ? "" : string.Join(", ", Enumerable.Range(0, root.childCount).Select(i => root.GetChild(i).name));
                Console.WriteLine("[Start] augmentation " + ti.target.Name + (shown ? " shown: " + content : " hidden"));
            }
        }

        public static GameObject Find(string path)
        {
            string[] parts = path.Split('/');
            GameObject root;
            if (Scene.Roots.TryGetValue(parts[0], out root) && root != null)
            {
                Transform t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null) return t.gameObject;
            }
            return GameObject.Find(path);
        }

        // Runs one typed command; returns the seconds of frames to run before the next one.
        public static float Command(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return 0f;
            Console.WriteLine("> " + line);
            string[] p = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(p[0].Length).Trim();
            Vector2 center = new Vector2(HostSettings.screenWidth / 2f, HostSettings.screenHeight / 2f);
            switch (p[0])
            {
                case "tap":
                    Tap(rest);
                    return 0.2f;
                case "hold":
                {
                    string path = rest.Substring(0, rest.LastIndexOf(' ')).Trim();
                    GameObject go = Find(path);
                    if (go == null || !EventSystem.HostPointerDown(go)) { Console.WriteLine("[Start] cannot press " + path); return 0f; }
                    s_After = () => EventSystem.HostPointerUp(go);
                    return float.Parse(p[p.Length - 1], CultureInfo.InvariantCulture);
                }
                case "touch":
                    Input.HostTap(center);
                    EventSystem.HostTap(center);
                    return 0.2f;
                case "target":
                    VuforiaHost.SetTargetInView(p[1], p.Length > 2 && p[2] == "found");
                    return 0.2f;
                case "back":
                    Input.HostPressKey(KeyCode.Escape);
                    return 0.2f;
                case "pause":
                case "resume":
                    EngineHost.Pause(p[0] == "pause");
                    return 0.2f;
                case "wait":
                    return float.Parse(p[1], CultureInfo.InvariantCulture);
                case "quit":
                    Quit = true;
                    return 0f;
            }
            Console.WriteLine("[Start] commands: tap <path>, hold <path> <s>, touch, target <name> found|lost, back, pause, resume, wait <s>, quit");
            return 0f;
        }

        static void Tap(string path)
        {
            GameObject go = Find(path);
            if (go == null) { Console.WriteLine("[Start] no object " + path); return; }
            // A picker item is chosen by scrolling its picker to it.
            PickerItem item = go.GetComponent<PickerItem>();
            PickerScrollRect picker = item == null ? null : go.GetComponentInParent<PickerScrollRect>();
            if (picker != null) picker.ScrollTo(item, false);
            else if (!EventSystem.HostTap(go)) Console.WriteLine("[Start] tap not taken by " + path);
        }

        // Frames and commands until quit; end of input quits after a short run.
        public static void Run(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            new Thread(() => { string l; while ((l = input.ReadLine()) != null) lines.Add(l); lines.CompleteAdding(); }) { IsBackground = true }.Start();
            float busy = 0f;
            bool ending = false;
            while (!Quit)
            {
                if (busy <= 0f)
                {
                    if (s_After != null) { var a = s_After; s_After = null; a(); }
                    string line;
                    if (lines.TryTake(out line)) busy = Command(line);
                    else if (ending) break;
                    else if (lines.IsCompleted) { ending = true; busy = 2f; }
                    if (Quit) break;
                }
                Frame();
                busy -= Dt;
            }
            EngineHost.Quit();
            Console.WriteLine("[Start] quit");
        }

        static void Main(string[] args)
        {
            Configure(args.Length > 0 ? args[0] : Path.Combine("run", "persistent"));
            EngineHost.LoadScene(Scene.Build);
            Run(Console.In);
        }
    }
}
