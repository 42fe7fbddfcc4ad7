using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Vuforia;
using Xunit;

namespace App.Tests
{
    // The start (example/Start, same scene builder) driven through startup to the main screen; TestServer
    // stands in for the content server (stubs/server), the app data's server_url pointed at it.
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void StartupReachesMainScreenAndTrackedTargetShowsAugmentation()
        {
            var settings = typeof(HostSettings).GetFields(BindingFlags.Public | BindingFlags.Static).Select(f => (f, f.GetValue(null))).ToList();
            var tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            var dataSets = tracker.GetDataSets().ToList();
            string root = Start.App.RepoRoot(), dir = Path.Combine(Path.GetTempPath(), "starttest-" + Guid.NewGuid().ToString("N"));
            string src = Path.Combine(root, "src", "StreamingAssets"), baked = Path.Combine(dir, "StreamingAssets");
            using (var server = new TestServer(Path.Combine(root, "stubs", "server")))
            {
                Func<string, string> patch = file => File.ReadAllText(file).Replace("http://127.0.0.1:8765", server.Url.TrimEnd('/'));
                foreach (string tag in new[] { "dev", "pub" })
                    server.Put(tag + "/appdata.xml", patch(Path.Combine(root, "stubs", "server", tag, "appdata.xml")));
                foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories))
                {
                    string to = Path.Combine(baked, Path.GetRelativePath(src, f));
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    File.Copy(f, to);
                }
                File.WriteAllText(Path.Combine(baked, "appdata.xml"), patch(Path.Combine(src, "appdata.xml")));
                try
                {
                    Start.App.Configure(Path.Combine(dir, "persistent"), baked);
                    EngineHost.LoadScene(Start.Scene.Build);
                    for (int i = 0; i < 900 && Start.App.Mode != "Main"; i++) Start.App.Frame();
                    Assert.Equal("Main", Start.App.Mode);
                    Assert.Equal("live", PlayerPrefs.GetString("greeting"));
                    Assert.Equal(2, PlayerPrefs.GetInt("tattoos"));
                    Assert.True(File.Exists(Path.Combine(dir, "persistent", "QCAR", "tattoos.dat")));
                    Assert.True(File.Exists(Path.Combine(dir, "persistent", "appdata.xml")));

                    Start.App.Command("target dragon found");
                    for (int i = 0; i < 150 && GameObject.Find("Target: dragon/dragon/dragon_model") == null; i++) Start.App.Frame();
                    Assert.NotNull(GameObject.Find("Target: dragon/dragon/dragon_model"));
                }
                finally
                {
                    Start.App.Command("target dragon lost");
                    EngineHost.LoadScene(() => { });
                    foreach (DataSet d in tracker.GetDataSets().Except(dataSets).ToList()) tracker.DestroyDataSet(d, true);
                    foreach (var (f, v) in settings) f.SetValue(null, v);
                }
            }
        }
    }
}
