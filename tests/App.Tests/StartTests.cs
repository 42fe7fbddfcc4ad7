/*
 * Checks that startup left its settings and data files in place, then sends a target-found command
 * and waits for the named model object to appear before sending target-lost.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace App.Tests
{
    // The start driven through startup to the main screen against the content server, then a tracked target.
    [Collection("Engine")]
    public class StartTests
    {
        [Fact]
        public void StartupReachesMainScreenAndTrackedTargetShowsAugmentation()
        {
            using (var app = new AppHarness())
            {
                Assert.Equal("live", PlayerPrefs.GetString("greeting"));
                Assert.Equal(2, PlayerPrefs.GetInt("tattoos"));
                Assert.True(File.Exists(Path.Combine(app.Persistent, "QCAR", "tattoos.dat")));
                Assert.True(File.Exists(Path.Combine(app.Persistent, "appdata.xml")));

                app.Command("target dragon found");
                // GameObject.Find matches this exact slash-separated hierarchy path, so the object
                // names must line up with it.
                Assert.True(app.RunUntil(() => GameObject.Find("Target: dragon/dragon/dragon_model") != null, 150));
                app.Command("target dragon lost");
            }
        }
    }
}
