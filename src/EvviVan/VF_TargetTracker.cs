/*
 * Builds the collection and trackable instances from app data, keeps name lookups for them, and
 * relays their enable, disable and centre events to listeners. Initialize starts a coroutine that
 * stops a running Vuforia object tracker and deactivates its datasets, then destroys the old
 * instances. It creates one CollectionInstance per collection, wired to the Handle* callbacks,
 * fills the name dictionaries, waits for loading to finish and restarts the tracker. The Handle*
 * methods run combo checks between trackables, cap the number of loaded augmentations with a
 * first-in-first-out queue, and recompute the tracking flags behind OnTrackerStateChanged.
 * EnableTracker does nothing until Vuforia's started callback, registered in Start, has fired.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Vuforia;
using UnityEngine.Events;

namespace EvviVan
{
    public abstract class VF_TargetTracker : MonoBehaviour, ITargetTracker
    {
        // vuforia
        private bool _isTrackerEnabled;
        /// <summary>
        /// Recomputed only in UpdateTrackingState, from fresh scans of all trackables.
        /// </summary>
        private bool _isTrackingTarget;
        private bool _isTrackableEnabled;
        private bool _initialized;
        /// <summary>
        /// Filled lazily by the objectTracker property; use that property rather than this field.
        /// </summary>
        private ObjectTracker _objectTracker;
        /// <summary>
        /// Set only in OnVuforiaStarted; EnableTracker returns early while it is false.
        /// </summary>
        private bool _vuforiaStarted;
        /// <summary>
        /// Previous values of the two tracking flags, so OnTrackerStateChanged fires on transitions
        /// only.
        /// </summary>
        private bool _wasTrackingTarget;
        private bool _wasTrackableEnabled;
        
        // collections
        private List<CollectionInstance> _collections = new List<CollectionInstance>();

        // dict and queue
        // !! collection and trackable names should be unique !!
        private Dictionary<string, CollectionInstance> _collectionDict = new Dictionary<string, CollectionInstance>();
        /// <summary>
        /// Keyed by target name; for VuMarks, lookups through GetTrackableInstance(GameObject) use
        /// the name plus "_" plus the instance id.
        /// </summary>
        private Dictionary<string, TrackableInstance> _trackableDict = new Dictionary<string, TrackableInstance>();
        /// <summary>
        /// First-in-first-out list of trackables whose augmentations are loaded; each is held at
        /// most once and the oldest are unloaded first when the count passes
        /// DataStore.maxAugmentations.
        /// </summary>
        private Queue<TrackableInstance> _augmentationPool = new Queue<TrackableInstance>();

        /// <summary>
        /// Needs both the local flag and the Vuforia tracker to be active, so it can read false
        /// after EnableTracker(true) while the object tracker itself is stopped.
        /// </summary>
        public bool IsTrackerEnabled { get { return _isTrackerEnabled && objectTracker.IsActive; } }
        public bool IsTrackingTarget { get { return _isTrackingTarget; } }
        public bool IsTrackableEnabled { get { return _isTrackableEnabled; } }
        public bool Initialized { get { return _initialized; } }

        public UnityAction<bool> OnTrackerEnabled { get; set; }
        public UnityAction<CollectionInstance> OnCollectionEnabled { get; set; }
        public UnityAction<CollectionInstance> OnCollectionDisabled { get; set; }
        public UnityAction<TrackableInstance> OnTrackableEnabled { get; set; }
        public UnityAction<TrackableInstance> OnTrackableDisabled { get; set; }
        public UnityAction<TrackableInstance> OnTrackableCentered { get; set; }

        public UnityAction OnTrackerStateChanged { get; set; }

        // Collections
        public List<CollectionInstance> AllCollections { get { return _collections; } }
        /// <summary>
        /// These list properties build a new list on every read by walking all collections, so
        /// callers get a snapshot and repeated reads repeat the scan.
        /// </summary>
        public List<CollectionInstance> EnabledCollections { get { return _collections.Where(collectionInstance => collectionInstance.isLoaded).ToList(); } }

        // Trackables
        public List<TrackableInstance> AllTrackables
        {
            get
            {
                // Order is collection order, then trackable order within each collection.
                return _collections.SelectMany(collectionInstance => collectionInstance.trackables).ToList();
            }
        }

        public List<TrackableInstance> EnabledTrackables
        {
            get
            {
                return _collections.SelectMany(collectionInstance => collectionInstance.trackables.Where(trackable => trackable.isEnabled)).ToList();
            }
        }

        public List<TrackableInstance> TrackedTrackables
        {
            get
            {
                return _collections.SelectMany(collectionInstance => collectionInstance.trackables.Where(trackable => trackable.isTracked)).ToList();
            }
        }

        public List<TrackableInstance> CenteredTrackables
        {
            get
            {
                return _collections.SelectMany(collectionInstance => collectionInstance.trackables.Where(trackable => trackable.isCentered)).ToList();
            }
        }

        /*
         * Caches the ObjectTracker on first use;
         * this needs to be called after Vuforia.VuforiaBehaviour.OnEnable()
         */
        private ObjectTracker objectTracker
        {
            get
            {
                // Queried again on each access while GetTracker returns null, so early callers get
                // null until Vuforia has created the tracker.
                if (_objectTracker == null)
                    _objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

                return _objectTracker;
            }
        }

        public void Initialize(AppData appData)
        {
            // Returns at once; Initialized stays false until the coroutine's last step, so callers
            // should poll it.
            StartCoroutine(InitializeCoroutine(appData));
        }

        /// <summary>
        /// Creates the collections and trackables from the app data
        /// </summary>
        /// <param name="appData">Data holding the collections to create</param>
        private IEnumerator InitializeCoroutine(AppData appData)
        {
            // Reset first so Initialized reads false through the whole rebuild, including the
            // frames spent waiting below.
            _initialized = false;

            // Deactive active datasets
            bool wasActive = objectTracker.IsActive;
            // Only a running tracker is stopped and has its datasets deactivated; wasActive also
            // decides whether it is restarted at the end.
            if (wasActive)
            {
                objectTracker.Stop();

                // Snapshot taken with ToList so the loop does not walk the tracker's own
                // collection while deactivating entries from it.
                List<DataSet> activeDataSet = objectTracker.GetDataSets().ToList();
                foreach (DataSet dataSet in activeDataSet)
                    objectTracker.DeactivateDataSet(dataSet);
            }

            // Clear existing data

            // Deletes the trackables components
            List<TrackableInstance> trackables = AllTrackables;
            // Trackables are deinitialized and destroyed before their collections; the list was
            // read once, so it is a snapshot.
            for (int i = 0; i < trackables.Count; i++)
            {
                trackables[i].Deinitialize();
                Destroy(trackables[i].gameObject);
            }

            for (int i = 0; i < _collections.Count; i++)
            {
                // Skips entries that Unity already treats as destroyed.
                if (_collections[i] != null)
                    Destroy(_collections[i].gameObject);
            }

            // Clearing all four containers drops every reference to the destroyed instances, so
            // the name lookups and pool cannot return them.
            _collections.Clear();
            _collectionDict.Clear();
            _trackableDict.Clear();
            _augmentationPool.Clear();

            // Unload memory
            Resources.UnloadUnusedAssets();
            // Asks Unity and the runtime to free assets and memory left by the destroyed instances
            // before the new collections load theirs.
            GC.Collect(); // <<-- unload garbage collecting          

            // Iterates trough folders and creates the collection childs table with data from the folder
            for (int i = 0; i < appData.Collections.Count; i++)
            {
                CollectionData collectionData = appData.Collections[i];
                GameObject newCollectionGO = new GameObject("Collection: " + collectionData.Name);
                CollectionInstance colInstance = newCollectionGO.AddComponent<CollectionInstance>();
                // The handlers passed here are how each CollectionInstance reports enable,
                // disable, centre and tracking changes back to this tracker.
                colInstance.Initialize(collectionData, HandleCollectionEnabled,
                                                       HandleCollectionDisabled,
                                                       HandleTrackableEnabled,
                                                       HandleTrackableDisabled,
                                                       HandleTrackableCentered,
                                                       HandleTrackingFound,
                                                       HandleTrackingLost);

                _collections.Add(colInstance);
                // Duplicate collection names: all instances are kept in _collections, but only the
                // first one is reachable by name.
                if (!_collectionDict.ContainsKey(collectionData.Name))
                    _collectionDict.Add(collectionData.Name, colInstance);
            }

            // Collect trackable references
            List<TrackableInstance> allTrackables = AllTrackables;
            foreach (TrackableInstance ti in allTrackables)
            {
                // Duplicate target names keep the first trackable; later ones are listed but not
                // reachable by name.
                if (!_trackableDict.ContainsKey(ti.target.Name))
                    _trackableDict.Add(ti.target.Name, ti);
            }

            // Wait for all collections to be Initialized
            while (_collections.Any(collectionInstance => collectionInstance.isLoading))
            {
                // Polls once per frame until no collection reports isLoading.
                yield return null;
            }

            // Restart Target Tracker if it was Started
            if (wasActive && !objectTracker.Start())
                DebugManager.LogError("[VF_TargetTracker] Tracker Failed to Start");

            // Set only after loading and the restart attempt; a failed restart is only logged and
            // does not stop this.
            _initialized = true;
        }

        public void EnableTracker(bool ON, bool clearAugmentationGOs)
        {
            // Compares against the local flag, not IsTrackerEnabled, so repeating the current
            // request is ignored even if the object tracker is inactive.
            if (!_vuforiaStarted || ON == _isTrackerEnabled)
                return;
                   
            DebugManager.Log("[VF_TargetTracker] EnableTracker: " + ON + " clearAugmentationGOs: " + clearAugmentationGOs);

            // Only this flag changes here; the Vuforia object tracker is neither started nor
            // stopped.
            _isTrackerEnabled = ON;

            // Disabling with clearing applies the "on_tracker_disabled" overrides and then
            // disables each enabled trackable; disabling without clearing leaves augmentations
            // untouched.
            if (!ON && clearAugmentationGOs)
            {
                // Disable enabled trackables
                List<TrackableInstance> enabledTrackables = EnabledTrackables;
                if (enabledTrackables.Count > 0)
                {
                    for (int i = 0; i < enabledTrackables.Count; i++)
                    {
                        enabledTrackables[i].ApplyOverrides("on_tracker_disabled");
                        enabledTrackables[i].DisableTrackable();
                    }
                }
            }

            if (ON)
            {
                // Enabling brings back only trackables that are currently tracked, after applying
                // their "on_tracker_enabled" overrides.
                List<TrackableInstance> trackedTrackables = TrackedTrackables;
                if (trackedTrackables.Count > 0)
                {
                    for (int i = 0; i < trackedTrackables.Count; i++)
                    {
                        trackedTrackables[i].ApplyOverrides("on_tracker_enabled");
                        trackedTrackables[i].EnableTrackable();
                    }
                }
            }

            // Notifying all listeners that traget tracker was enabled/disabled
            if (OnTrackerEnabled != null)
                OnTrackerEnabled(ON);
        }

        private void OnVuforiaStarted()
        {
            DebugManager.Log("[VF_TargetTracker] OnVuforiaStarted");

            _vuforiaStarted = true;
            // The tracker is assumed on at start; listeners get IsTrackerEnabled, which also
            // checks that the object tracker is active.
            _isTrackerEnabled = true;

            // Assuming that the app starts with target tracker enabled
            if (OnTrackerEnabled != null)
                OnTrackerEnabled(IsTrackerEnabled);
        }

        private void OnVuforiaPaused(bool paused)
        {
            // nothing yet
        }

        /// <summary>
        /// Called before the first frame update.
        /// </summary>
        private void Start()
        {
            // Register to Vuforia Start and Pause events
            VuforiaARController vuforiaInstance = VuforiaARController.Instance;
            // Registered in Start, so _vuforiaStarted cannot turn true before the first frame of
            // this component.
            vuforiaInstance.RegisterVuforiaStartedCallback(OnVuforiaStarted);
            vuforiaInstance.RegisterOnPauseCallback(OnVuforiaPaused);

            // Register to events
            VuMarkManager vuMarkMgr = TrackerManager.Instance.GetStateManager().GetVuMarkManager();
            // The detected and lost callbacks only log; setup happens in the behaviour-detected
            // callback.
            vuMarkMgr.RegisterVuMarkDetectedCallback(OnVuMarkDetected);
            vuMarkMgr.RegisterVuMarkLostCallback(OnVuMarkLost);
            vuMarkMgr.RegisterVuMarkBehaviourDetectedCallback(OnVuMarkBehaviourDetected);
        }

        private void LateUpdate()
        {
            
        }

        private void OnVuMarkBehaviourDetected(VuMarkAbstractBehaviour trackableBehaviour)
        {
            // A name that differs from TrackableName marks a behaviour not yet set up;
            // SetupTrackableEventHandler renames it, so later detections of the same GameObject
            // are skipped.
            if (trackableBehaviour.gameObject.name != trackableBehaviour.TrackableName)
            {
                // If no instance matches, setup does nothing and the name stays unchanged, so the
                // check runs again on the next detection.
                TrackableInstance instance = GetTrackableInstance(trackableBehaviour.gameObject);
                SetupTrackableEventHandler(trackableBehaviour, instance);
            }
        }

        private void OnVuMarkDetected(VuMarkTarget target)
        {
            // For a target named Mark with numeric id 7 this logs Mark_7, the same form used as a
            // dictionary key.
            DebugManager.Log(string.Format("[VF_TargetTracker] OnVuMarkDetected: {0}_{1}", target.Name, GetVuMarkString(target)));
        }
        private void OnVuMarkLost(VuMarkTarget target)
        {
            DebugManager.Log(string.Format("[VF_TargetTracker] OnVuMarkLost: {0}_{1}", target.Name, GetVuMarkString(target)));
        }

        /// <summary>
        /// Called by CollectionInstance
        /// </summary>
        public void HandleCollectionEnabled(CollectionInstance instance)
        {
            if (instance == null)
                return;

            if (OnCollectionEnabled != null)
                OnCollectionEnabled(instance);
        }

        public void HandleCollectionDisabled(CollectionInstance instance)
        {
            if (instance == null)
                return;

            if (OnCollectionDisabled != null)
                OnCollectionDisabled(instance);
        }

        public void HandleTrackableEnabled(TrackableInstance instance)
        {
            if (instance == null)
                return;

            // Combo checks run both ways between the newly enabled trackable and every other
            // trackable that is tracked, was tracked or was ever tracked.
            List<TrackableInstance> allTrackables = AllTrackables;
            foreach (TrackableInstance ti in allTrackables)
            {
                if (ti != instance)
                {
                    if (ti.isTracked || ti.wasTracked || ti.everTracked)
                    {
                        ti.OnCheckForComboFound(instance);
                        instance.OnCheckForComboFound(ti);
                    }
                }
            }

            if (instance.isEnabled)
            {
                // Comparing counts tells whether this call actually enqueued; re-enabling a
                // trackable already in the pool never triggers trimming.
                int initialCount = _augmentationPool.Count;
                if (!_augmentationPool.Contains(instance))
                    _augmentationPool.Enqueue(instance);

                // Example with a maximum of 3 and pool A, B, C: enabling D makes 4, so A is
                // dequeued and unloaded, leaving B, C, D.
                if (initialCount != _augmentationPool.Count && _augmentationPool.Count > DataStore.maxAugmentations)
                {
                    while (_augmentationPool.Count > DataStore.maxAugmentations)
                    {
                        TrackableInstance ti = _augmentationPool.Dequeue();
                        ti.UnloadTrackable();
                    }

                    Resources.UnloadUnusedAssets();
                    GC.Collect();
                }
            }

            // Flags are recomputed before OnTrackableEnabled fires, so its listeners see the new
            // state.
            UpdateTrackingState(instance);

            if (OnTrackableEnabled != null)
                OnTrackableEnabled(instance);
        }

        public void HandleTrackableDisabled(TrackableInstance instance)
        {
            if (instance == null)
                return;

            List<TrackableInstance> allTrackables = AllTrackables;
            foreach (TrackableInstance ti in allTrackables)
            {
                // Combo-lost checks only pair with trackables tracked right now, narrower than the
                // set used when enabling.
                if (ti != instance && ti.isTracked)
                {
                    ti.OnCheckForComboLost(instance);
                    instance.OnCheckForComboLost(ti);
                }
            }

            UpdateTrackingState(instance);

            if (OnTrackableDisabled != null)
                OnTrackableDisabled(instance);
        }

        public void HandleTrackableCentered(TrackableInstance instance)
        {
            if (instance == null)
                return;

            // Every other enabled trackable has DisableTrackable called on it.
            List<TrackableInstance> enabledTrackables = EnabledTrackables;
            foreach (TrackableInstance augment in enabledTrackables)
            {
                if (augment != instance)
                    augment.DisableTrackable();
            }

            if (OnTrackableCentered != null)
                OnTrackableCentered(instance);
        }

        public void HandleTrackingFound(TrackableInstance instance)
        {
            if (instance == null)
                return;
        }

        public void HandleTrackingLost(TrackableInstance instance)
        {
            if (instance == null)
                return;
        }
        
        /// <summary>
        /// Handle tracking status update based on visible augmentations
        /// </summary>
        /// <param name="changedAugmentation"></param>
        private void UpdateTrackingState(TrackableInstance changedAugmentation)
        {
            _isTrackingTarget = TrackedTrackables.Count > 0;

            _isTrackableEnabled = EnabledTrackables.Count > 0;

            // Fires only when either flag changes; for example, the first tracked trackable flips
            // IsTrackingTarget from false to true and fires, while a second one does not.
            if (_wasTrackingTarget != _isTrackingTarget || _wasTrackableEnabled != _isTrackableEnabled)
            {
                if (OnTrackerStateChanged != null)
                    OnTrackerStateChanged();
            }

            _wasTrackingTarget = _isTrackingTarget;
            _wasTrackableEnabled = _isTrackableEnabled;
        }

        private void SetupTrackableEventHandler(TrackableBehaviour trackableBehaviour, TrackableInstance instance)
        {
            // Skips null instances and instances that already have a behaviour, so a behaviour is
            // registered once.
            if (instance == null || instance.trackableBehaviour != null)
                return;

            // Renaming to TrackableName is the marker that OnVuMarkBehaviourDetected checks.
            trackableBehaviour.gameObject.name = trackableBehaviour.TrackableName;

            instance.RegisterTrackableBehaviour(trackableBehaviour);
        }

        public TrackableInstance GetTrackableInstance(GameObject trackableGO)
        {
            TrackableBehaviour trackableBehaviour = trackableGO.GetComponent<TrackableBehaviour>();

            if (trackableBehaviour == null)
                return null;

            string trackableName = trackableBehaviour.TrackableName;
            // VuMarks share a TrackableName, so the instance id is appended; with no VuMarkTarget
            // yet, the bare name is looked up.
            if (trackableBehaviour is VuMarkBehaviour)
            {
                VuMarkBehaviour vmb = trackableBehaviour as VuMarkBehaviour;
                if (vmb.VuMarkTarget != null)
                    trackableName = trackableName + "_" + GetVuMarkString(vmb.VuMarkTarget);
            }

            return GetTrackableInstance(trackableName);
        }

        public TrackableInstance GetTrackableInstance(string trackableName)
        {
            // Unknown names give null rather than an exception.
            if (!_trackableDict.ContainsKey(trackableName))
                return null;

            return _trackableDict[trackableName];
        }

        private string GetVuMarkString(VuMarkTarget vumark)
        {
            // BYTES ids use their hex string and NUMERIC ids their decimal text; any other type
            // gives an empty string, making keys such as "Name_".
            switch (vumark.InstanceId.DataType)
            {
                case InstanceIdType.BYTES:
                    return vumark.InstanceId.HexStringValue;
                case InstanceIdType.STRING:
                    return vumark.InstanceId.StringValue;
                case InstanceIdType.NUMERIC:
                    return vumark.InstanceId.NumericValue.ToString();
                default:
                    return string.Empty;
            }
        }
    }
}
