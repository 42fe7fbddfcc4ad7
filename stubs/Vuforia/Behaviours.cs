// Stand-in for Vuforia's trackable behaviours (Vuforia SDK): TrackableBehaviour, ITrackableEventHandler and the *AbstractBehaviour bases src/Vuforia derives from.
using System.Collections.Generic;
using UnityEngine;

namespace Vuforia
{
    public interface ITrackableEventHandler
    {
        void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
    }

    public abstract class TrackableBehaviour : MonoBehaviour
    {
        /// <summary>
        /// The SDK's Status also has UNKNOWN and UNDEFINED values. This stub has only these four,
        /// so no handler here ever receives those.
        /// </summary>
        public enum Status { NOT_FOUND, DETECTED, TRACKED, EXTENDED_TRACKED }

        [SerializeField] protected string mTrackableName = "";
        internal Status mStatus = Status.NOT_FOUND;
        internal Trackable mTrackable;
        internal DataSet mDataSet;
        private List<ITrackableEventHandler> mHandlers = new List<ITrackableEventHandler>();

        public string TrackableName { get { return mTrackableName; } }
        public Trackable Trackable { get { return mTrackable; } }

        public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            if (handler != null && !mHandlers.Contains(handler)) mHandlers.Add(handler);
        }

        public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler)
        {
            return mHandlers.Remove(handler);
        }

        internal void Bind(string trackableName, Trackable trackable, DataSet dataSet)
        {
            mTrackableName = trackableName;
            mTrackable = trackable;
            mDataSet = dataSet;
        }

        // Host side of Vuforia's per-frame tracker update: a changed status reaches every handler.
        internal void SetStatus(Status status)
        {
            if (status == mStatus) return;
            Status previous = mStatus;
            mStatus = status;
            VuforiaHost.Print("trackable " + mTrackableName + " " + status);
            foreach (ITrackableEventHandler handler in mHandlers.ToArray())
                if (mHandlers.Contains(handler)) handler.OnTrackableStateChanged(previous, status);
        }
    }

    public abstract class ImageTargetAbstractBehaviour : TrackableBehaviour { }
    public abstract class CylinderTargetAbstractBehaviour : TrackableBehaviour { }
    public abstract class MultiTargetAbstractBehaviour : TrackableBehaviour { }
    public abstract class ObjectTargetAbstractBehaviour : TrackableBehaviour { }
    public abstract class WordAbstractBehaviour : TrackableBehaviour { }
    public abstract class PropAbstractBehaviour : TrackableBehaviour { }
    public abstract class SurfaceAbstractBehaviour : TrackableBehaviour { }

    public abstract class VuMarkAbstractBehaviour : TrackableBehaviour
    {
        public VuMarkTarget VuMarkTarget { get; internal set; }
    }

    public abstract class MaskOutAbstractBehaviour : MonoBehaviour
    {
        public Material maskMaterial;
    }

    public abstract class TurnOffAbstractBehaviour : MonoBehaviour { }
    public abstract class VirtualButtonAbstractBehaviour : MonoBehaviour { }
    public abstract class TextRecoAbstractBehaviour : MonoBehaviour { }
    public abstract class ReconstructionAbstractBehaviour : MonoBehaviour { }
    public abstract class ReconstructionFromTargetAbstractBehaviour : MonoBehaviour { }
    public abstract class UserDefinedTargetBuildingAbstractBehaviour : MonoBehaviour { }
    public abstract class VideoBackgroundAbstractBehaviour : MonoBehaviour { }

    // The wireframe drawer toggled by WireframeTrackableEventHandler; the plain renderer draws nothing.
    public class WireframeBehaviour : MonoBehaviour { }
}
