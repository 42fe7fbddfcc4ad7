using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace App.Tests
{
    // Shared engine helpers: fresh host folders and a frame loop with a cap.
    public static class Engine
    {
        public static string FreshPaths()
        {
            string root = Path.Combine(Path.GetTempPath(), "apptests-" + Guid.NewGuid().ToString("N"));
            HostSettings.persistentDataPath = Path.Combine(root, "persistent");
            HostSettings.streamingAssetsPath = Path.Combine(root, "StreamingAssets");
            Directory.CreateDirectory(HostSettings.persistentDataPath);
            Directory.CreateDirectory(HostSettings.streamingAssetsPath);
            return root;
        }

        // Steps frames of 1/30 s until cond holds; sleeps 1 ms a frame so real I/O can progress.
        public static bool RunUntil(Func<bool> cond, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond()) return true;
                EngineHost.Step(1 / 30f);
                Thread.Sleep(1);
            }
            return cond();
        }
    }
}
