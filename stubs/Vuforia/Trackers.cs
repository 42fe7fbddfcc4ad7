// Stand-in for Vuforia's TrackerManager, ObjectTracker, StateManager and VuMarkManager (Vuforia SDK): dataset bookkeeping and trackable lists.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Vuforia
{
    public class TrackerManager
    {
        static readonly TrackerManager s_Instance = new TrackerManager();
        public static TrackerManager Instance { get { return s_Instance; } }

        private readonly ObjectTracker mObjectTracker = new ObjectTracker();
        private readonly StateManager mStateManager = new StateManager();

        public T GetTracker<T>() where T : Tracker
        {
            // The object tracker exists from the start here. In the SDK, GetTracker gives null
            // until InitTracker has created the tracker. Any other tracker type gives null in this
            // stub.
            return mObjectTracker as T;
        }

        public StateManager GetStateManager() { return mStateManager; }
    }

    public abstract class Tracker
    {
        public bool IsActive { get; private set; }

        public virtual bool Start()
        {
            if (!IsActive) VuforiaHost.Print(GetType().Name + " started");
            IsActive = true;
            return true;
        }

        public virtual void Stop()
        {
            if (IsActive) VuforiaHost.Print(GetType().Name + " stopped");
            IsActive = false;
        }
    }

    public class ObjectTracker : Tracker
    {
        private readonly List<DataSet> mDataSets = new List<DataSet>();
        private readonly List<DataSet> mActive = new List<DataSet>();

        internal ObjectTracker() { }

        public DataSet CreateDataSet()
        {
            DataSet dataSet = new DataSet();
            mDataSets.Add(dataSet);
            return dataSet;
        }

        public bool DestroyDataSet(DataSet dataSet, bool destroyTrackables)
        {
            if (dataSet == null || !mDataSets.Contains(dataSet)) return false;
            // An active dataset is deactivated first and then destroyed. The SDK's DestroyDataSet
            // instead returns false for a dataset that is still active.
            DeactivateDataSet(dataSet);
            mDataSets.Remove(dataSet);
            if (destroyTrackables) dataSet.DestroyBehaviours();
            return true;
        }

        public bool ActivateDataSet(DataSet dataSet)
        {
            if (dataSet == null || !dataSet.IsLoaded || !mDataSets.Contains(dataSet)) return false;
            if (!mActive.Contains(dataSet))
            {
                mActive.Add(dataSet);
                VuforiaHost.Print("dataset activated " + dataSet.Name);
            }
            return true;
        }

        public bool DeactivateDataSet(DataSet dataSet)
        {
            if (dataSet == null || !mActive.Remove(dataSet)) return false;
            VuforiaHost.Print("dataset deactivated " + dataSet.Name);
            return true;
        }

        public IEnumerable<DataSet> GetDataSets() { return mDataSets.ToList(); }
        internal bool IsDataSetActive(DataSet dataSet) { return dataSet != null && mActive.Contains(dataSet); }
    }

    public class StateManager
    {
        private readonly List<TrackableBehaviour> mBehaviours = new List<TrackableBehaviour>();
        private readonly VuMarkManager mVuMarkManager = new VuMarkManager();

        internal StateManager() { }

        internal void Add(TrackableBehaviour behaviour) { mBehaviours.Add(behaviour); }

        // Live behaviours only: those destroyed with their scene are dropped.
        internal List<TrackableBehaviour> Live()
        {
            mBehaviours.RemoveAll(b => b == null);
            return mBehaviours.ToList();
        }

        public IEnumerable<TrackableBehaviour> GetTrackableBehaviours() { return Live(); }

        public VuMarkManager GetVuMarkManager() { return mVuMarkManager; }
    }

    public class VuMarkManager
    {
        internal readonly List<Action<VuMarkTarget>> mDetected = new List<Action<VuMarkTarget>>();
        internal readonly List<Action<VuMarkTarget>> mLost = new List<Action<VuMarkTarget>>();
        internal readonly List<Action<VuMarkAbstractBehaviour>> mBehaviourDetected = new List<Action<VuMarkAbstractBehaviour>>();

        internal VuMarkManager() { }

        public void RegisterVuMarkDetectedCallback(Action<VuMarkTarget> callback) { mDetected.Add(callback); }
        public void RegisterVuMarkLostCallback(Action<VuMarkTarget> callback) { mLost.Add(callback); }
        public void RegisterVuMarkBehaviourDetectedCallback(Action<VuMarkAbstractBehaviour> callback) { mBehaviourDetected.Add(callback); }
    }
}
