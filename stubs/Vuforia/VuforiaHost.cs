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

        // A VuMark instance of template `name` enters or leaves the view (VuMark callbacks, then its status).
        public static void SetVuMarkInView(string name, InstanceIdType type, string value, bool inView)
        {
            VuMarkAbstractBehaviour behaviour = TrackerManager.Instance.GetStateManager().Live()
                .OfType<VuMarkAbstractBehaviour>().FirstOrDefault(b => b.TrackableName == name);
            VuMarkManager manager = TrackerManager.Instance.GetStateManager().GetVuMarkManager();
            if (behaviour != null && inView && CanTrack(behaviour))
            {
                VuMarkTarget target = behaviour.VuMarkTarget;
                if (target == null || target.InstanceId.DataType != type || target.InstanceId.StringValue != value)
                {
                    // One behaviour per template: a new instance replaces the one in view, which is lost first.
                    if (target != null && behaviour.CurrentStatus != TrackableBehaviour.Status.NOT_FOUND)
                    {
                        behaviour.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
                        foreach (Action<VuMarkTarget> callback in manager.mLost.ToArray()) callback(target);
                    }
                    behaviour.VuMarkTarget = target = new VuMarkTarget(name, new InstanceId(type, value));
                    foreach (Action<VuMarkAbstractBehaviour> callback in manager.mBehaviourDetected.ToArray()) callback(behaviour);
                }
                foreach (Action<VuMarkTarget> callback in manager.mDetected.ToArray()) callback(target);
            }
            SetTargetInView(name, inView);
            if (behaviour != null && !inView && behaviour.VuMarkTarget != null)
                foreach (Action<VuMarkTarget> callback in manager.mLost.ToArray()) callback(behaviour.VuMarkTarget);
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
