/*
 * Manages one collection of image targets by creating a child TrackableInstance for each target
 * and by loading, activating and deactivating the matching Vuforia DataSet through the
 * ObjectTracker. Initialize must run first, because it stores the collection and callbacks that
 * EnableCollection and DisableCollection read. The first enable, when no dataset is held yet,
 * starts a coroutine that requests the DataSet, activates it and binds matching
 * TrackableBehaviours to the trackables. Later enables reuse the stored dataset directly. Both
 * paths stop an active tracker around the dataset change and then restart it. The loaded state is
 * recorded in PlayerPrefs under a per-collection key, so everLoaded persists across sessions.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using Vuforia;

using Ext.Framework.Extensions;

namespace EvviVan {

    public class CollectionInstance : MonoBehaviour {

        #region Properties
        public bool isLoading { get { return _isLoading; } }
        public bool isLoaded { get { return _isLoaded; } }

        /// <summary>
        /// Set true on each successful activation and never reset by DisableCollection, unlike
        /// isLoaded and everLoaded.
        /// </summary>
        public bool wasLoaded { get { return _wasLoaded; } }
        /// <summary>
        /// Read from PlayerPrefs in Initialize, set true on activation and cleared on a successful
        /// deactivation.
        /// </summary>
        public bool everLoaded { get { return _everLoaded; } }

        public List<TrackableInstance> trackables { get { return _trackables; } }
        #endregion

        #region [Public] Properties
        /// <summary>
        /// Stays null until the load request succeeds; null sends EnableCollection down the
        /// coroutine path, and Deinitialize nulls it so the next enable loads it again.
        /// </summary>
        public DataSet dataset = null;
        public CollectionData collection = null;
        #endregion

        #region [Private] Properties
        private bool _isLoading = false;
        private bool _isLoaded = false;
        private bool _wasLoaded = false;
        private bool _everLoaded = false;

        private UnityAction<CollectionInstance> _onCollectionEnabled = null;
        private UnityAction<CollectionInstance> _onCollectionDisabled = null;

        /// <summary>
        /// Fetched lazily from TrackerManager by whichever enable or disable path runs first, then
        /// cached until Initialize or Deinitialize resets it.
        /// </summary>
        private ObjectTracker _objectTracker = null;

        private List<TrackableInstance> _trackables = new List<TrackableInstance>();
        /// <summary>
        /// Keyed by target name; with duplicate names the first instance is kept here, while
        /// _trackables still holds every instance.
        /// </summary>
        private Dictionary<string, TrackableInstance> _trackableDict = new Dictionary<string, TrackableInstance>();
        #endregion

        // Define Methods
        #region Public Methods
        public void Initialize(CollectionData collectionData,
        UnityAction<CollectionInstance> onCollectionEnabled = null, UnityAction<CollectionInstance> onCollectionDisabled = null,
        UnityAction<TrackableInstance> onTrackableEnabled = null, UnityAction<TrackableInstance> onTrackableDisabled = null,
        UnityAction<TrackableInstance> onTrackableCentered = null, UnityAction<TrackableInstance> onTrackingFound = null, UnityAction<TrackableInstance> onTrackingLost = null) {

            collection = collectionData;

            _onCollectionEnabled = onCollectionEnabled;
            _onCollectionDisabled = onCollectionDisabled;

            _isLoading = false;
            _isLoaded = false;
            // For a collection named "Birds" the key is "collection_loaded_Birds"; a missing key
            // yields the default 0, which reads as false.
            _everLoaded = PlayerPrefs.GetInt(string.Format("collection_loaded_{0}", collection.Name), 0) == 1;

            _trackables.Clear();
            _trackableDict.Clear();

            _objectTracker = null;

            foreach (TargetData target in collection.Targets) {

                GameObject go = new GameObject("Target: " + target.Name);
                // Passing false keeps the new object's local transform instead of preserving its
                // world position.
                go.transform.SetParent(transform, false);

                TrackableInstance trackableInstance = go.AddComponent<TrackableInstance>();
                trackableInstance.Initialize(this, target,
                onTrackableEnabled, onTrackableDisabled, onTrackableCentered, onTrackingFound, onTrackingLost);

                _trackables.Add(trackableInstance);

                if(!_trackableDict.ContainsKey(target.Name)) {
                    _trackableDict.Add(target.Name, trackableInstance);
                }
            }

            // Runs after every trackable exists, so the coroutine started by EnableCollection
            // finds them all when binding behaviours.
            if(collection.LoadOnStartup) {
                EnableCollection();
            }
        }

        public void Deinitialize() {
            // Called before dataset is nulled, because DisableCollection needs the dataset to
            // deactivate it; it returns early if nothing is loaded.
            DisableCollection();

            collection = null;
            dataset = null;

            _trackables.Clear();
            _trackableDict.Clear();

            _objectTracker = null;

            // OnComplete List
            _onCollectionEnabled = null;
            _onCollectionDisabled = null;
        }

        public void EnableCollection(bool enable) {
            if(enable) {
                EnableCollection();
            } else {
                DisableCollection();
            }
        }

        public void EnableCollection() {
            // This call is a no-op when the collection is already loaded or loading, or its
            // MinimumAge is above the user's age.
            if(_isLoaded || _isLoading || collection.MinimumAge > DataStore.userAge)
                return;

            DebugManager.Log("[CollectionInstance] EnableCollection: " + collection.Name);

            // A null dataset means it has never been fetched or fetching failed, so it is
            // requested asynchronously.
            if(dataset == null) {
                StartCoroutine(EnableCollectionCoroutine());
            } else {
                _isLoading = true;

                // WORKAROUND: Vuforia Tracker needs to be Disabled and Re-Enabled, else it won't pickup the newly enabled tracking image.
                if(_objectTracker == null) {
                    _objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
                }

                // Records whether the tracker was running, so only a tracker stopped here is
                // restarted; an inactive tracker stays stopped.
                bool wasActive = _objectTracker.IsActive;
                if(wasActive) {
                    DebugManager.Log("[CollectionInstance] Stopping ObjectTracker");
                    _objectTracker.Stop();
                }

                // The flags and PlayerPrefs change only when activation succeeds; on failure
                // isLoaded stays false.
                if(_objectTracker.ActivateDataSet(dataset)) {
                    _everLoaded = _wasLoaded = _isLoaded = true;
                    PlayerPrefs.SetInt(string.Format("collection_loaded_{0}", collection.Name), 1);
                }

                // Restart ObjectTracker
                if(wasActive && !_objectTracker.Start()) {
                    DebugManager.LogError("[CollectionInstance] Tracker Failed to Start");
                }

                _isLoading = false;

                // Fires whether or not activation succeeded, so listeners should check isLoaded.
                if(_onCollectionEnabled != null)
                    _onCollectionEnabled(this);
            }
        }

        public void DisableCollection() {
            // The dataset is kept after disabling, so a later EnableCollection takes the
            // synchronous path and skips the reload.
            if(!_isLoaded || dataset == null) {
                return;
            }

            DebugManager.Log("[CollectionInstance] DisableCollection: " + collection.Name);

            // WORKAROUND: Vuforia Tracker needs to be Disabled and Re-Enabled, else it won't pickup the newly enabled tracking image.
            if(_objectTracker == null) {
                _objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            }

            bool wasActive = _objectTracker.IsActive;
            if(wasActive) {
                DebugManager.Log("[CollectionInstance] Stopping ObjectTracker");
                _objectTracker.Stop();
            }

            if(_objectTracker.DeactivateDataSet(dataset)) {
                // wasLoaded is left true, so it still shows that the collection has been loaded
                // before.
                _everLoaded = _isLoaded = false;
                PlayerPrefs.DeleteKey(string.Format("collection_loaded_{0}", collection.Name));
            }

            // Restart ObjectTracker
            if(wasActive && !_objectTracker.Start()) {
                DebugManager.LogError("[CollectionInstance] Tracker Failed to Start");
            }

            // Fires even when DeactivateDataSet fails and isLoaded stays true.
            if(_onCollectionDisabled != null)
                _onCollectionDisabled(this);
        }
        #endregion

        #region Private Methods
        private IEnumerator EnableCollectionCoroutine() {
            // EnableCollectionCoroutine has to complete before a tracker destroy can happen.
            // NOTE: However, should this instance be toggled (Enable then Disable again quickly) there'll be a race condition where the GameObject will get destroyed...
            _isLoading = true;

            // WORKAROUND: Vuforia Tracker needs to be Disabled and Re-Enabled, else it won't pickup the newly enabled tracking image.
            if(_objectTracker == null) {
                _objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();
            }

            bool wasActive = _objectTracker.IsActive;
            if(wasActive) {
                DebugManager.Log("[CollectionInstance] Stopping ObjectTracker");
                _objectTracker.Stop();
            }

            // The request is handed to the app's progress bar, and this coroutine only polls its
            // state.
            DataSetRequest request = new DataSetRequest(collection, 12f, true, false);
            AppManager.Instance.progressBar.AddRequest(request, false);

            // This might freeze up, and thus break the game, rarely, so we'll workaround that with a timeout.
            while(!request.isDone) {
                yield return null;
            }

            // On failure dataset stays null, so the next EnableCollection call runs this coroutine
            // again.
            if(request.succeeded) {
                dataset = request.result;

                if(_objectTracker.ActivateDataSet(dataset)) {
                    _everLoaded = _wasLoaded = _isLoaded = true;
                    PlayerPrefs.SetInt(string.Format("collection_loaded_{0}", collection.Name), 1);
                }

                // Each trackable is bound to the first behaviour whose TrackableName equals its
                // target name, and only while it has no behaviour yet.
                IEnumerable<TrackableBehaviour> tbs = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();
                // Overrides and startup bundle loading run for every trackable, including one that
                // found no matching behaviour.
                foreach(TrackableInstance trackable in _trackables) {
                    foreach(TrackableBehaviour tb in tbs) {
                        if(tb.TrackableName == trackable.target.Name && trackable.trackableBehaviour == null) {
                            tb.gameObject.name = tb.TrackableName;
                            trackable.RegisterTrackableBehaviour(tb);
                            break;
                        }
                    }

                    // Setup Visuals
                    trackable.ApplyOverrides("on_startup");

                    // Load AssetBundles
                    if(trackable.target.LoadOnStartup) {
                        trackable.LoadAllBundles();
                    }
                }

            }

            // Restart ObjectTracker
            if(wasActive && !_objectTracker.Start()) {
                DebugManager.LogError("[CollectionInstance] Tracker Failed to Start");
            }

            // Cleared before the callback runs, and the callback also fires after a failed
            // request.
            _isLoading = false;
            if(_onCollectionEnabled != null)
                _onCollectionEnabled(this);
        }
        #endregion
    }

}
