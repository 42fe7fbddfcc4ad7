// Host side of the Vuforia stand-in (no SDK counterpart): phone camera settings and the camera's view ("target X is in view / lost").
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vuforia
{
    public static class VuforiaHost
    {
        public static bool hasFlash = true;
        public static bool hasFrontCamera = true;

        private static readonly HashSet<string> s_InView = new HashSet<string>();
        private static bool s_Refreshing, s_Dirty;

        // Target `name` enters or leaves the camera's view. It is TRACKED while in view and the camera,
        // the tracker and its dataset are active; handlers run at once, later changes on the next frame.
        public static void SetTargetInView(string name, bool inView)
        {
            if (inView) s_InView.Add(name); else s_InView.Remove(name);
            Print("target " + name + (inView ? " in view" : " out of view"));
            if (!TrackerManager.Instance.GetStateManager().Live().Any(b => b.TrackableName == name))
                Print("no trackable named " + name);
            Refresh();
        }

        internal static void Print(string line) { Console.WriteLine("[Vuforia] " + line); }

        private static bool CanTrack(TrackableBehaviour behaviour)
        {
            ObjectTracker tracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            return CameraDevice.Instance.IsActive() && tracker.IsActive && tracker.IsDataSetActive(behaviour.mDataSet);
        }

        // The tracker update: every live behaviour gets the status the camera's view gives it.
        internal static void Refresh()
        {
            if (s_Refreshing) { s_Dirty = true; return; }
            s_Refreshing = true;
            try
            {
                do
                {
                    s_Dirty = false;
                    foreach (TrackableBehaviour behaviour in TrackerManager.Instance.GetStateManager().Live())
                    {
                        if (behaviour == null) continue;
                        bool tracked = s_InView.Contains(behaviour.TrackableName) && CanTrack(behaviour);
                        behaviour.SetStatus(tracked ? TrackableBehaviour.Status.TRACKED : TrackableBehaviour.Status.NOT_FOUND);
                    }
                } while (s_Dirty);
            }
            finally { s_Refreshing = false; }
        }
    }
}
