//=============================================================================
// TrackableInstance
// Contains all data relevant to a single instance (augmentation) of an overridable object or tracked target that might change at runtime.
// Also holds the instantiated GameObjects based on loaded data for Targets and Collections.
//=============================================================================

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Vuforia;
using EvviVan.Parsing;

namespace EvviVan
{
    /// <summary>
    /// Keeps one target's augmentation content following either its Vuforia trackable or a
    /// camera-centered pose. It loads the content's bundles on demand and runs the target's
    /// overrides at fixed execution times such as "on_enabled", "on_tracking_lost" and
    /// "on_combo_found". Enabling, disabling, unloading and reloading all run as coroutines and
    /// coordinate through the private flags below.
    /// </summary>
    public class TrackableInstance : MonoBehaviour, ITrackableEventHandler
    {
        // Public Members
        public TrackableBehaviour trackableBehaviour;
        /// <summary>
        /// Root augmentation block for this target. Every dictionary below is built by walking down
        /// from it, through templates and groups.
        /// </summary>
        public TargetData target;
        public CollectionInstance collection;
        /// <summary>
        /// Pose that LateUpdate moves this GameObject toward. It is either the trackable
        /// behaviour's transform or the camera-centered transform, and UpdateTrackableTransform
        /// chooses between them.
        /// </summary>
        public Transform trackableTransform;
        /// <summary>
        /// Extended-tracking time in seconds after the target is lost, compared against Time.time
        /// in TemporarilyExtendTracking. Zero or less skips extended tracking and reports the loss
        /// at once.
        /// </summary>
        public float extendTracking;
        /// <summary>
        /// Seconds that a non-forced disable keeps the content hidden but alive, so a quick
        /// re-detection can restore it.
        /// </summary>
        public float gracePeriod;
        /// <summary>
        /// Speed factor for smoothing in LateUpdate. Each frame moves by lerpRate * deltaTime of
        /// the remaining gap. Zero or a negative value snaps straight to the pose instead.
        /// </summary>
        public float lerpRate = 20.0f;

        // Private Members
        private GameObject _rootGO = null;
        /// <summary>
        /// Loading indicator cloned from AppManager's loadingPrefab. It is only created while the
        /// instance is enabled, and it is shown only while bundles load.
        /// </summary>
        private GameObject _loadingGO = null;
        /// <summary>
        /// Lazily found or added through the controller property. It is destroyed on unload, so the
        /// next use gets a fresh component.
        /// </summary>
        AugmentationController _controller = null;
        private Dictionary<Overrideable, GameObject> _gameObjectDict = null; // Maps each unique Overrideable (augmentation block) to the corresponding GameObject.
        private Dictionary<Override, Overrideable> _overrideDict = null; // Maps each unique Override (state change action) to the corresponding augmentation instance.
        private Dictionary<Overrideable, BundleDefinition> _bundleDict = null; // Maps each unique Overrideable (augmentation block) to the corresponding Unity asset bundle filename and path.
        /// <summary>
        /// True from the moment enable starts until a disable begins. Loops below re-check it after
        /// each wait, because a disable can land while they are suspended.
        /// </summary>
        private bool _isEnabled = false;
        private bool _isLoading = false;
        private bool _isLoaded = false;
        private bool _isCentered = false;
        private bool _isTracked = false;
        /// <summary>
        /// Set on the first detection since Initialize. It lasts only as long as this session,
        /// unlike _everTracked, which is stored in PlayerPrefs.
        /// </summary>
        private bool _wasTracked = false;
        private bool _everTracked = false;
        private bool _isTrackingExtended = false;
        /// <summary>
        /// Makes the "on_first_load" overrides run once per load cycle. Unloading sets it back to
        /// true.
        /// </summary>
        private bool _isFirstTime = true;
        /// <summary>
        /// Works as a simple lock, so only one batch in ApplyOverridesCoroutine runs at a time.
        /// Enable and disable also wait on it before they change visibility.
        /// </summary>
        private bool _isApplyingOverrides = false;
        private UnityAction<TrackableInstance> _onTrackableEnabled = null;
        private UnityAction<TrackableInstance> _onTrackableDisabled = null;
        private UnityAction<TrackableInstance> _onTrackableCentered = null;
        private UnityAction<TrackableInstance> _onTrackingFound = null;
        private UnityAction<TrackableInstance> _onTrackingLost = null;
        /// <summary>
        /// Partners whose "is_tracked" combo has fired. OnCheckForComboLost only reacts to
        /// instances in this set.
        /// </summary>
        private HashSet<TrackableInstance> _comboedWith = new HashSet<TrackableInstance>();
        private ProgressBar _progressBar = null;
        /// <summary>
        /// Shared by every instance because it is static. It is created on first access to
        /// s_CameraCenteredTransform.
        /// </summary>
        private static Transform _cameraCenteredTransform = null;

        /// <summary>
        /// Created on first access as an inactive child of this object. It has identity local
        /// scale, rotation and position and is named after the target. It stays hidden until
        /// EnableTrackableCoroutine activates it, and it is destroyed and rebuilt across an unload.
        /// </summary>
        private GameObject rootGO
        {
            get
            {
                if (_rootGO == null)
                {
                    _rootGO = new GameObject(target.Name);
                    _rootGO.transform.SetParent(this.transform, false);
                    _rootGO.transform.localScale = Vector3.one;
                    _rootGO.transform.localRotation = Quaternion.identity;
                    _rootGO.transform.localPosition = Vector3.zero;
                    _rootGO.SetActive(false);
                }
                return _rootGO;
            }
        }

        /// <summary>
        /// Reuses an AugmentationController already on this GameObject, or adds one, so there is at
        /// most one per instance.
        /// </summary>
        private AugmentationController controller
        {
            get
            {
                if (_controller == null)
                {
                    _controller = this.gameObject.GetComponent<AugmentationController>();

                    if (_controller == null)
                    {
                        _controller = this.gameObject.AddComponent<AugmentationController>();
                    }
                }
                return _controller;
            }
        }

        /// <summary>
        /// Rebuilt whenever it is empty, which includes right after an unload clears it. The target
        /// always maps to rootGO, so a built dictionary is never empty again. Accessing it also
        /// creates rootGO.
        /// </summary>
        private Dictionary<Overrideable, GameObject> gameObjectDict
        {
            get
            {
                if (_gameObjectDict == null)
                {
                    _gameObjectDict = new Dictionary<Overrideable, GameObject>();
                }

                if (_gameObjectDict.Count == 0)
                {
                    // The target's own overrides apply to rootGO. Nested groups get child objects,
                    // and bundles get null placeholders until they load.
                    _gameObjectDict.Add(this.target, rootGO);
                    RecursivelyBuildGameObjectDictionary(this.target, rootGO);
                }

                return _gameObjectDict;
            }
        }

        /// <summary>
        /// Built on demand from every override in the target tree. If the tree has no overrides at
        /// all, it stays empty and the walk runs again on each access.
        /// </summary>
        private Dictionary<Override, Overrideable> overrideDict
        {
            get
            {
                if (_overrideDict == null)
                {
                    _overrideDict = new Dictionary<Override, Overrideable>();
                }

                if (_overrideDict.Count == 0)
                {
                    RecursivelyBuildOverrideDictionary(this.target);
                }

                return _overrideDict;
            }
        }

        /// <summary>
        /// Filled on demand with bundle definitions found in the tree. It follows the same
        /// rebuild-when-empty rule as the other dictionaries.
        /// </summary>
        private Dictionary<Overrideable, BundleDefinition> bundleDict
        {
            get
            {
                if (_bundleDict == null)
                {
                    _bundleDict = new Dictionary<Overrideable, BundleDefinition>();
                }

                if (_bundleDict.Count == 0)
                {
                    RecursivelyBuildBundleDictionary(this.target);
                }
                return _bundleDict;
            }
        }

        public bool isTracked
        {
            get { return _isTracked; }
        }

        public bool isCentered
        {
            get { return _isCentered; }
        }

        public bool isEnabled
        {
            get { return _isEnabled; }
        }

        public bool wasTracked
        {
            get { return _wasTracked; }
        }

        public bool everTracked
        {
            get { return _everTracked; }
        }

        /// <summary>
        /// On first access it makes a child of Camera.main, placed 4 units in front and 0.4 below
        /// the camera and turned -15 degrees about its local X axis. A main camera must exist at
        /// that moment.
        /// </summary>
        private static Transform s_CameraCenteredTransform
        {
            get
            {
                if (_cameraCenteredTransform == null)
                {
                    GameObject centered = new GameObject("Camera Centered Position");
                    _cameraCenteredTransform = centered.transform;
                    _cameraCenteredTransform.SetParent(Camera.main.transform);
                    _cameraCenteredTransform.localPosition = new Vector3(0f, -0.4f, 4f);
                    _cameraCenteredTransform.localEulerAngles = new Vector3(-15f, 0f, 0f);
                }
                return _cameraCenteredTransform;
            }
        }

        /// <summary>
        /// Runs after other updates, so it follows the trackable pose that Vuforia set this frame.
        /// It only moves while the tracker is on and this instance is enabled.
        /// </summary>
        void LateUpdate()
        {
            if (AppManager.Instance.IsTrackerEnabled && _isEnabled)
            {
                if (this.gameObject != null && trackableTransform != null && target != null)
                {
                    // Unity's Lerp clamps t to the range 0 to 1. At lerpRate 20 and 60 fps, t is
                    // about 0.33, so each frame closes a third of the gap. With a frame of 0.05 s
                    // or longer, t reaches 1 and the object snaps.
                    if (lerpRate > 0f)
                    {
                        this.gameObject.transform.position = Vector3.Lerp(this.gameObject.transform.position, trackableTransform.position, lerpRate * Time.deltaTime);
                        this.gameObject.transform.rotation = Quaternion.Lerp(this.gameObject.transform.rotation, trackableTransform.rotation, lerpRate * Time.deltaTime);
                        this.gameObject.transform.localScale = Vector3.Lerp(this.gameObject.transform.localScale, trackableTransform.localScale, lerpRate * Time.deltaTime);
                    }
                    else
                    {
                        this.gameObject.transform.position = trackableTransform.position;
                        this.gameObject.transform.rotation = trackableTransform.rotation;
                        this.gameObject.transform.localScale = trackableTransform.localScale;
                    }
                }
            }
		}

		/// <summary>
		/// Must run before any other call, because almost every method reads target.Name or walks
		/// target. It resets the session state and stores the optional callbacks, which may be
		/// null.
		/// </summary>
		public void Initialize(CollectionInstance collectionInstance, TargetData targetData, UnityAction<TrackableInstance> onTrackableEnabled = null, UnityAction<TrackableInstance> onTrackableDisabled = null, UnityAction<TrackableInstance> onTrackableCentered = null, UnityAction<TrackableInstance> onTrackingFound = null, UnityAction<TrackableInstance> onTrackingLost = null)
        {
            this.target = targetData;
            this.collection = collectionInstance;
            _onTrackableEnabled = onTrackableEnabled;
            _onTrackableDisabled = onTrackableDisabled;
            _onTrackableCentered = onTrackableCentered;
            _onTrackingFound = onTrackingFound;
            _onTrackingLost = onTrackingLost;
            _isEnabled = false;
            _isCentered = false;
            _isTracked = false;
            _wasTracked = false;
            _isFirstTime = true;
            _isTrackingExtended = false;
            // Reads the flag that EnableTrackableCoroutine writes under the same "target_seen_"
            // key. This way "ever tracked" survives app restarts, while _wasTracked does not.
            _everTracked = PlayerPrefs.GetInt(String.Format("target_seen_{0}", target.Name), 0) == 1;
        }

        /// <summary>
        /// Unloading runs as a coroutine, so any part of it that follows a yield runs after these
        /// callbacks are cleared and will not invoke them.
        /// </summary>
        public void Deinitialize()
        {
            UnloadTrackable();
            UnregisterTrackableBehavior();

            _onTrackableEnabled = null;
            _onTrackableDisabled = null;
            _onTrackableCentered = null;
            _onTrackingFound = null;
            _onTrackingLost = null;
        }

        /// <summary>
        /// Only one behaviour is listened to at a time, so the old one is detached first. Passing
        /// null leaves the instance with no behaviour. A real behaviour is registered and the
        /// content snaps to it at once.
        /// </summary>
        public void RegisterTrackableBehaviour(TrackableBehaviour behaviour)
        {
            UnregisterTrackableBehavior();

            if (behaviour == null)
            {
                return;
            }

            trackableBehaviour = behaviour;
            trackableBehaviour.RegisterTrackableEventHandler(this);
            UpdateTrackableTransform();
        }

        public void UnregisterTrackableBehavior()
        {
            if (trackableBehaviour == null)
            {
                return;
            }

            trackableBehaviour.UnregisterTrackableEventHandler(this);
            trackableBehaviour = null;
        }

        public void AnchorTrackable(Vector3 worldPosition)
        {
        }

        public void CenterTrackable()
        {
            StartCoroutine(CenterTrackableCoroutine());
        }

        /// <summary>
        /// A tracked target shows its content on the target itself. Otherwise the content is
        /// centered in front of the camera.
        /// </summary>
        public void EnableTrackable()
        {
            if (_isTracked)
            {
                StartCoroutine(EnableTrackableCoroutine());
            }
            else
            {
                StartCoroutine(CenterTrackableCoroutine());
            }
        }

        public void DisableTrackable()
        {
            // A forced disable skips the grace period and ignores tracking that comes back while
            // it runs.
            StartCoroutine(DisableTrackableCoroutine(true));
        }

        public void UnloadTrackable()
        {
            StartCoroutine(UnloadTrackableCoroutine());
        }

        public void ReloadTrackable()
        {
            StartCoroutine(ReloadTrackableCoroutine());
        }

        /// <summary>
        /// Sets the flag before starting the coroutine, so a second call made before loading ends
        /// does nothing. Once _isLoaded is set, nothing loads again until an unload clears it.
        /// </summary>
        public void LoadAllBundles()
        {
			if (!_isLoading && !_isLoaded)
			{
				_isLoading = true;
				StartCoroutine(LoadAllBundlesCoroutine());
			}
		}

        /// <summary>
        /// With no explicit transform, it picks the camera-centered pose when centered and the
        /// behaviour's pose otherwise. If neither applies, the current trackableTransform is kept.
        /// With immediate set, it snaps there; otherwise LateUpdate eases toward it.
        /// </summary>
        public void UpdateTrackableTransform(Transform transformToTrack = null, bool immediate = true)
        {
            if (transformToTrack == null)
            {
                // Only one trackable may be centered or shown at a time. A different instance
                // holding AppManager's centered slot is disabled before this one takes over.
                if (_isCentered || _isTracked)
                {
                    if (AppManager.Instance.CenteredTrackable != null && AppManager.Instance.CenteredTrackable != this)
                    {
                        AppManager.Instance.CenteredTrackable.DisableTrackable();
                    }
                }
                if (_isCentered)
                {
                    AppManager.Instance.CenteredTrackable = this;
                    trackableTransform = DataStore.cameraCenteredTransform;
                }
                else if (trackableBehaviour != null)
                {
                    AppManager.Instance.CenteredTrackable = null;
                    trackableTransform = trackableBehaviour.transform;
                }
            }
            else
            {
                trackableTransform = transformToTrack;
            }
            if (immediate)
            {
                // Snapping avoids a visible slide from the old position. Callers pass false when
                // the instance is not tracked, leaving the move to LateUpdate.
                this.gameObject.transform.position = trackableTransform.position;
                this.gameObject.transform.rotation = trackableTransform.rotation;
                this.gameObject.transform.localScale = trackableTransform.localScale;
            }
        }

        /// <summary>
        /// Vuforia callback. Detected, tracked and extended-tracked states count as found. A loss
        /// either starts a timed extended-tracking window or is reported as lost at once.
        /// </summary>
        public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
        {
            // Unity's overloaded equality reports a destroyed component as null. This stops a late
            // callback from touching a destroyed instance.
            if (this == null) { return; }

            if (newStatus == TrackableBehaviour.Status.DETECTED || newStatus == TrackableBehaviour.Status.TRACKED || newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
            {
                // Handle case where same identical targets are replicated in App Data when constructing VuMarks for this Unity VuMark Target (One-to-Many Relationship).
                // Making sure the correct TrackableInstance is registered to the correct TrackableBehaviour using Instance Id fetched from the VuMarkBehaviour.
                if (trackableBehaviour is VuMarkBehaviour)
                {
                    TrackableInstance instance = AppManager.Instance.GetTrackableInstance(trackableBehaviour.gameObject);
                    if (instance != this)
                    {
                        DebugManager.Log("[TrackableInstance] InstanceIds are Different. Changing instances: " + target.Name + " vs: " + instance.target.Name);

                        // Both behaviours are read before either re-registration, because
                        // RegisterTrackableBehaviour unregisters and overwrites each instance's
                        // field. The swap returns without handling the found state here; the
                        // behaviour's next status change reaches the right instance.
                        TrackableBehaviour newTrackableBehaviour = instance.trackableBehaviour;
                        TrackableBehaviour curTrackableBehaviour = trackableBehaviour;

                        RegisterTrackableBehaviour(newTrackableBehaviour);
                        instance.RegisterTrackableBehaviour(curTrackableBehaviour);
                        return;
                    }
                }
                // A real detection cancels any running extended-tracking window. Its loop then
                // exits without reporting a loss.
                _isTrackingExtended = false;
                StartCoroutine(OnTrackingFound());
            }
            else if (extendTracking > 0f && trackableBehaviour.Trackable != null && trackableBehaviour.Trackable is ExtendedTrackable)
            {
				StartCoroutine(TemporarilyExtendTracking(extendTracking));
			}
			else
			{
                StartCoroutine(OnTrackingLost());
            }
        }
        
        /// <summary>
        /// Acts only on the change from untracked to tracked, so repeated found events do nothing.
        /// Being tracked replaces centered mode.
        /// </summary>
        IEnumerator OnTrackingFound()
        {
            if (!_isTracked)
            {
                _isTracked = _wasTracked = _everTracked = true;
                _isCentered = false;
                if (_onTrackingFound != null) { _onTrackingFound(this); }
                yield return ApplyOverridesCoroutine("on_tracking_found");
                // The overrides may take several frames, so tracking state is checked again before
                // the content is shown.
                if (_isTracked || _isCentered)
                {
                    if (AppManager.Instance.IsTrackerEnabled)
                    {
                        yield return EnableTrackableCoroutine();
                    }
                }
            }
        }

        /// <summary>
        /// Acts only on the change from tracked to lost. The content is hidden only if the target
        /// was not re-found or centered while the "on_tracking_lost" overrides ran.
        /// </summary>
        IEnumerator OnTrackingLost()
        {
            if (_isTracked)
            {
                _isTracked = false;
                if (_onTrackingLost != null) { _onTrackingLost(this); }
                yield return ApplyOverridesCoroutine("on_tracking_lost");
                if (!_isTracked && !_isCentered)
                {
                    yield return DisableTrackableCoroutine();
                }
            }
        }

        /// <summary>
        /// Does nothing when already centered, when the tracker is off or when the front camera is
        /// in use. The content snaps to the camera pose only if it was tracked; otherwise it eases
        /// there.
        /// </summary>
        IEnumerator CenterTrackableCoroutine()
        {
            if (_isCentered) { yield break; }
            if (!AppManager.Instance.IsTrackerEnabled || AppManager.Instance.IsFrontFacingCamera) { yield break; }

            DebugManager.Log("[TrackableInstance] CenterTrackable: Name: " + target.Name);

            _isCentered = true;
            UpdateTrackableTransform(null, _isTracked);
            yield return EnableTrackableCoroutine();
            // "on_centered" overrides run after enabling, so the content and its GameObjects exist
            // when they apply.
            List<Override> orides = overrideDict.Keys.Where(oride => oride.ExecutionTime == "on_centered").ToList<Override>();
            if (orides.Count > 0) { yield return ApplyOverridesCoroutine(orides); }
            if (_onTrackableCentered != null) { _onTrackableCentered(this); }
        }

        /// <summary>
        /// Runs only when the target is tracked or centered, the tracker is on, and the user meets
        /// MinimumAge. For example, MinimumAge 13 with userAge 10 clears both flags and shows
        /// nothing.
        /// </summary>
        IEnumerator EnableTrackableCoroutine()
        {
            if ((!_isTracked && !_isCentered) || !AppManager.Instance.IsTrackerEnabled || target.MinimumAge > DataStore.userAge)
            {
                _isCentered = false;
                _isEnabled = false;
                yield break;
            }

            DebugManager.Log("[TrackableInstance] EnableTrackable for: " + target.Name);

            _isEnabled = true;
            // Marks the target as seen for good. Initialize reads this back into _everTracked.
            PlayerPrefs.SetInt(String.Format("target_seen_{0}", target.Name), 1);
            LoadAllBundles(); // Need to start loading bundles before we enable the RootGO to avoid app freeze

            // The loading indicator is only shown while a load is really in progress, and the loop
            // waits for LoadAllBundlesCoroutine to clear _isLoading.
            if (_isLoading && _loadingGO != null) { _loadingGO.SetActive(true); }
            while (_isLoading) { yield return null; } // Wait until all bundles are loaded

            DebugManager.Log("[TrackableInstance] Finished Loading for: " + target.Name + " stillEnabled : " + _isEnabled);

            if (_isEnabled) // may have had all targets disabled if user was waiting for augmentations to arrive
            {
                UpdateTrackableTransform(null, _isTracked);

                if (_onTrackableEnabled != null) { _onTrackableEnabled(this); }
                // The enabled callback may start overrides. The root stays hidden until they
                // finish, so content does not appear in a half-applied state.
                while (_isApplyingOverrides) { yield return null; }

                if (_isEnabled) // may have had all targets disabled if user was waiting for augmentations to arrive
                {
                    DebugManager.Log("[TrackableInstance] Turning on Root GO");
                    rootGO.SetActive(true);
                    yield return ApplyOverridesCoroutine("on_enabled");
                }
            }
        }

        /// <summary>
        /// The centered and enabled flags are cleared first, so enable and hide loops that are
        /// waiting see the change. With no root created, only those flags change.
        /// </summary>
        IEnumerator DisableTrackableCoroutine(bool force = false)
        {
            if (_isEnabled)
            {
                _isCentered = false;
                _isEnabled = false;

                if (_rootGO == null) { yield break; }
                if (AppManager.Instance.CenteredTrackable == this) { AppManager.Instance.CenteredTrackable = null; }
                DebugManager.Log("[TrackableInstance] DisableTrackable: " + target.Name);

                // During the grace period the content is hidden but kept alive. If the target is
                // re-found, the code returns early and the root is never deactivated.
                if (!force && gracePeriod > 0f)
                {
                    yield return TemporarilyHideAugmentations(gracePeriod);
                }
                if (!force && (_isTracked || _isCentered)) { yield break; }

                if (_onTrackableDisabled != null) { _onTrackableDisabled(this); }
                while (_isApplyingOverrides) { yield return null; }
                // Checked again because tracking may come back while the disabled callback's
                // overrides run.
                if (!force && (_isTracked || _isCentered)) { yield break; }
                if (_rootGO != null) { _rootGO.SetActive(false); }
                if (_loadingGO != null) { _loadingGO.SetActive(false); }

                yield return ApplyOverridesCoroutine("on_disabled");
            }
        }

        /// <summary>
        /// Does nothing if no content was ever built. It waits for any load to finish, because a
        /// running LoadBundle would otherwise add objects to a root that is about to be destroyed.
        /// </summary>
        IEnumerator UnloadTrackableCoroutine()
        {
            if (_rootGO == null) { yield break; }
            while (_isLoading) { yield return null; }

            yield return DisableTrackableCoroutine(true);

            DebugManager.LogWarning("[TrackableInstance] UnloadTrackable for: " + target.Name);

            yield return ApplyOverridesCoroutine("on_unloaded");

            // Might happen if TrackableInstance is disabled due to gracePeriod after user loses track of the image target
            if (_isEnabled) { yield break; }
            
            if (_overrideDict != null) // Reset Overrideable states
            {
                // All() is used only for its side effect; each reset yields true, so every
                // Override is reset.
                _overrideDict.Keys.All(oride => !(oride.isApplied = oride.isApplying = false));
                _overrideDict.Clear();
            }

            if (_gameObjectDict != null)
            {
                foreach (KeyValuePair<Overrideable, GameObject> pair in _gameObjectDict)
                {
                    // Each bundle's bundleGO points at its copy under rootGO, which is destroyed
                    // below. Clearing isLoaded makes LoadBundles request it again instead of
                    // cloning a destroyed object.
                    if (pair.Key is BundleInstance) // flag all the Bundle that were instantiated for reload
                    {
                        BundleInstance bundleInstance = pair.Key as BundleInstance;
                        bundleInstance.isLoaded = false;
                        bundleInstance.isLoading = false;
                    }
                }
                _gameObjectDict.Clear();
            }

            // Cleared so the next access rebuilds it from the target tree, as the getter does for
            // the other dictionaries.
            if (_bundleDict != null)
            {
                _bundleDict.Clear();
            }

            if (_rootGO != null)
            {
                Destroy(_rootGO);
                _rootGO = null;
            }

            if (_controller != null)
            {
                Destroy(_controller);
                _controller = null;
            }
            // Resetting these lets the next enable load everything again and run "on_first_load"
            // once more.
            _isFirstTime = true;
            _isLoaded = false;
            _isLoading = false;
        }

        /// <summary>
        /// Each step waits for the one before. Enabling only goes ahead if the target is still
        /// tracked or centered, and "on_reload" runs last either way.
        /// </summary>
        IEnumerator ReloadTrackableCoroutine()
        {
            yield return UnloadTrackableCoroutine();
            yield return EnableTrackableCoroutine();
            yield return ApplyOverridesCoroutine("on_reload");
        }

        IEnumerator LoadAllBundlesCoroutine()
        {
            DebugManager.Log("[TrackableInstance] LoadAllBundlesCoroutine: " + target.Name);
            
            _isLoading = true;

            if (_progressBar == null)
            {
                _progressBar = new ProgressBar();
            }

            // The indicator is only built for an enabled instance and only once. Its progress
            // image and text are optional children found at fixed paths.
            if (_isEnabled && _loadingGO == null && AppManager.Instance.loadingPrefab != null)
            {
                Image progressBarImage = null;
                Text progressBarText = null;
                _loadingGO = Instantiate<GameObject>(AppManager.Instance.loadingPrefab);
                _loadingGO.transform.SetParent(this.transform, false);
                Transform progressBarTransform = _loadingGO.transform.Find("LoadingCanvas/Progress");
                if (progressBarTransform != null) { progressBarImage = progressBarTransform.GetComponent<Image>(); }
                Transform progressBarTextTransform = _loadingGO.transform.Find("LoadingCanvas/Text");
                if (progressBarTextTransform != null) { progressBarText = progressBarTextTransform.GetComponent<Text>(); }
                _loadingGO.transform.localPosition = Vector3.zero;
                _loadingGO.transform.localScale = Vector3.one;
                _loadingGO.transform.localRotation = Quaternion.identity;
                _loadingGO.SetActive(false);

                _progressBar.RegisterUI(_loadingGO, progressBarImage, progressBarText);
                
                if (trackableTransform != null)
                {
                    // Places the new indicator on the target right away, instead of easing it in
                    // from an old position.
                    this.gameObject.transform.position = trackableTransform.position;
                    this.gameObject.transform.rotation = trackableTransform.rotation;
                    this.gameObject.transform.localScale = trackableTransform.localScale;
                }
            }

            // Reading rootGO here creates the root if needed. LoadBundles clones cached bundles at
            // once and starts one LoadBundle coroutine for each bundle that still needs a request.
            LoadBundles(target, rootGO);

            // Only bundles that issued requests count toward the progress bar. If every bundle was
            // cached, or the tree has none, there is no wait.
            if (_progressBar.queuedRequests > 0)
            {
                _progressBar.Start(ProgressBarTextMode.ShowTextOnly, "Loading", true, 5f);
                while (_progressBar.isRunning)
                {
                    yield return null;
                }
            }

            if (_isFirstTime)
            {
                _isFirstTime = false;
                yield return ApplyOverridesCoroutine("on_first_load");
            }

            if (_loadingGO != null) { _loadingGO.SetActive(false); }
            _isLoaded = true;
            _isLoading = false;
        }

        /// <summary>
        /// Hides the content for up to the given number of seconds, or until a re-enable sets
        /// _isEnabled. For example, with a gracePeriod of 2, the content is restored after 2 s if
        /// tracking does not come back.
        /// </summary>
        IEnumerator TemporarilyHideAugmentations(float duration)
        {
            if (duration > 0f)
            {
                DebugManager.Log("[TrackableInstance] TemporarilyHideAugmentations: " + trackableBehaviour.TrackableName + " duration: " + duration);
                float startTime = Time.time;
                // Moves the content far off-screen instead of deactivating it, so its scripts and
                // state survive the grace period. It is put back when the hide ends.
                Vector3 localPosition = rootGO.transform.localPosition;
                rootGO.transform.position = new Vector3(-99999999f, -99999999f, -99999999f);
                // Child audio keeps playing after the move, so it is muted for the hidden stretch
                // and unmuted when the wait ends.
                AudioSource[] sources = rootGO.GetComponentsInChildren<AudioSource>();
                foreach (AudioSource source in sources) { source.mute = true; }
                while (Time.time - startTime < duration && !_isEnabled)
                {
                    yield return null;
                }
                foreach (AudioSource source in sources) { source.mute = false; }
                // Puts back the saved local position, which the far-away world placement had
                // overwritten.
                rootGO.transform.localPosition = localPosition;
            }
        }

        /// <summary>
        /// Only called when the behaviour's trackable is an ExtendedTrackable. Extended tracking
        /// runs for up to the given seconds. If the target is re-found first, the flag is cleared
        /// and no loss is reported.
        /// </summary>
        IEnumerator TemporarilyExtendTracking(float duration)
        {
			if (duration > 0f)
			{
	            ExtendedTrackable extendedTrackable = trackableBehaviour.Trackable as ExtendedTrackable;
	            DebugManager.Log("[TrackableInstance] TemporarilyExtendTracking: " + trackableBehaviour.TrackableName + " duration: " + duration);
	            _isTrackingExtended = true;
                extendedTrackable.StartExtendedTracking();
                float startTime = Time.time;
                while (Time.time - startTime < duration && _isTrackingExtended)
                {
                    yield return null;
                }
                extendedTrackable.StopExtendedTracking();

                // The window ran out without a real detection, so the target is now handled as
                // lost.
                if (_isTrackingExtended)
                {
                    _isTrackingExtended = false;
                    yield return OnTrackingLost();
                }
			}
		}

        /// <summary>
        /// Mirrors the augmentation tree as GameObjects. Templates share their parent's context,
        /// and groups get their own child object that their members are built under. Bundles get a
        /// null slot until they load.
        /// </summary>
        private void RecursivelyBuildGameObjectDictionary(Overrideable augmentation, GameObject context)
        {
            // Add Bundle to Dictionary (bundles already have their own GameObjects)
            if (augmentation is BundleInstance && (augmentation as BundleInstance).bundle != null)
            {
                // A bundle reached a second time keeps its first entry, so its slot is not reset
                // to null.
                if (!_gameObjectDict.ContainsKey(augmentation))
                {
                    _gameObjectDict.Add(augmentation, null);
                }
            }

            // Iterate and Add Bundles from AugmentationTemplate blocks (templates already have their own GameObjects)
            else if (augmentation is TemplateInstance && (augmentation as TemplateInstance).template != null)
            {
                RecursivelyBuildGameObjectDictionary((augmentation as TemplateInstance).template, context);
            }

            // Recursively iterate and add Bundles within possible Groups
            if (augmentation is AugmentationGroup && (augmentation as AugmentationGroup).Augmentations.Count > 0)
            {
                AugmentationGroup augmentationGroup = augmentation as AugmentationGroup;
                GameObject contextGo;

                // Create GameObject for this Group if it doesn't already exist.
                if (!_gameObjectDict.ContainsKey(augmentationGroup) || _gameObjectDict[augmentationGroup] == null)
                {
                    contextGo = new GameObject(augmentationGroup.Name);
                    contextGo.transform.SetParent(context.transform, false);
                    contextGo.transform.localScale = Vector3.one;
                    contextGo.transform.localRotation = Quaternion.identity;
                    contextGo.transform.localPosition = Vector3.zero;

                    _gameObjectDict.Add(augmentationGroup, contextGo);
                }
                else
                {
                    contextGo = _gameObjectDict[augmentationGroup];
                }

                foreach (Overrideable groupSubAugmentation in augmentationGroup.Augmentations)
                {
                    RecursivelyBuildGameObjectDictionary(groupSubAugmentation, contextGo);
                }
            }
        }

        /// <summary>
        /// Points each override at the block that declares it. An override reached more than once
        /// stays mapped to the first block found.
        /// </summary>
        private void RecursivelyBuildOverrideDictionary(Overrideable augmentation)
        {
            // Add each Override to Dictionary to Map each Override back to Augmentation Block
            foreach (Override oride in augmentation.Overrides)
            {
                if (!_overrideDict.ContainsKey(oride))
                {
                    _overrideDict.Add(oride, augmentation);
                }
            }
            
            if (augmentation is TemplateInstance && (augmentation as TemplateInstance).template != null) // iterate Template blocks
            {
                RecursivelyBuildOverrideDictionary((augmentation as TemplateInstance).template);
            }

            if (augmentation is AugmentationGroup && (augmentation as AugmentationGroup).Augmentations.Count > 0) // recursively iterate groups
            {
                AugmentationGroup augmentationGroup = augmentation as AugmentationGroup;
                foreach (Overrideable groupSubAugmentation in augmentationGroup.Augmentations)
                {
                    RecursivelyBuildOverrideDictionary(groupSubAugmentation);
                }
            }
        }

        /// <summary>
        /// Pairs each bundle instance that has a definition with that BundleDefinition, walking
        /// templates and groups like the other builders.
        /// </summary>
        private void RecursivelyBuildBundleDictionary(Overrideable augmentation)
        {
            // Find each Bundle and add to Dictionary that Maps each Bundle back to Augmentation Block
            if (augmentation is BundleInstance && (augmentation as BundleInstance).bundle != null)
            {
                BundleInstance bundle = augmentation as BundleInstance;
                _bundleDict.Add(bundle, bundle.bundle);
            }

            // Iterate Template blocks for Bundles
            if (augmentation is TemplateInstance && (augmentation as TemplateInstance).template != null)
            {
                RecursivelyBuildBundleDictionary((augmentation as TemplateInstance).template);
            }

            // Recursively iterate Groups
            if (augmentation is AugmentationGroup && (augmentation as AugmentationGroup).Augmentations.Count > 0)
            {
                AugmentationGroup augmentationGroup = augmentation as AugmentationGroup;
                foreach (Overrideable groupSubAugmentation in augmentationGroup.Augmentations)
                {
                    RecursivelyBuildBundleDictionary(groupSubAugmentation);
                }
            }
        }

        /// <summary>
        /// Fills each bundle's empty slot under the given context. A bundle that is already loading
        /// or already has a GameObject is skipped.
        /// </summary>
        void LoadBundles(Overrideable augmentation, GameObject context)
        {
            if (augmentation is BundleInstance && (augmentation as BundleInstance).bundle != null)
            {
                BundleInstance bundleInstance = augmentation as BundleInstance;
                if (_gameObjectDict[bundleInstance] == null && !bundleInstance.isLoading)
                {
                    // A bundle loaded before and cached in bundleGO is cloned at once, without a
                    // new request or progress entry.
                    if (bundleInstance.isLoaded && bundleInstance.bundleGO != null)
                    {
                        GameObject bundleInstantiated = Instantiate(bundleInstance.bundleGO, context.transform);
                        bundleInstantiated.name = bundleInstantiated.name.Replace("(Clone)", string.Empty);
                        bundleInstantiated.transform.localScale = Vector3.one;
                        bundleInstantiated.transform.localRotation = Quaternion.identity;
                        bundleInstantiated.transform.localPosition = Vector3.zero;

                        gameObjectDict[bundleInstance] = bundleInstantiated;
                    }
                    else
                    {
                        StartCoroutine(LoadBundle(bundleInstance, context));
                    }
                }
            }
            else if (augmentation is TemplateInstance && (augmentation as TemplateInstance).template != null)
            {
                LoadBundles((augmentation as TemplateInstance).template, context);
            }

            // Groups without a GameObject in the dictionary are skipped, along with everything
            // inside them.
            if (augmentation is AugmentationGroup && (augmentation as AugmentationGroup).Augmentations.Count > 0 && gameObjectDict.ContainsKey(augmentation as AugmentationGroup))
            {
                AugmentationGroup augmentationGroup = augmentation as AugmentationGroup;
                GameObject groupGameObject = gameObjectDict[augmentationGroup];
                foreach (Overrideable groupSubAugmentation in augmentationGroup.Augmentations)
                {
                    LoadBundles(groupSubAugmentation, groupGameObject);
                }
            }
        }

        /// <summary>
        /// Sets isLoading first, so LoadBundles does not start a second request for the same bundle
        /// while this one waits.
        /// </summary>
        IEnumerator LoadBundle(BundleInstance bundleInstance, GameObject context)
        {
            bundleInstance.isLoading = true;
            AugmentationGORequest request = new AugmentationGORequest(bundleInstance, _wasTracked, 30f, true, false);
            _progressBar.AddRequest(request, false);
            while (!request.isDone)
            {
                yield return null;
            }
            // On failure, the slot stays null and isLoaded stays false, so a later LoadBundles
            // call tries again.
            bundleInstance.isLoaded = request.succeeded;
            if (bundleInstance.isLoaded)
            {
                GameObject bundleInstantiated = Instantiate(request.result, context.transform);
                bundleInstantiated.name = bundleInstantiated.name.Replace("(Clone)", string.Empty);
                bundleInstantiated.transform.localScale = Vector3.one;
                bundleInstantiated.transform.localRotation = Quaternion.identity;
                bundleInstantiated.transform.localPosition = Vector3.zero;

                gameObjectDict[bundleInstance] = bundleInstantiated;
                // Caches the copy so a later LoadBundles can clone it without another request.
                bundleInstance.bundleGO = bundleInstantiated;
            }
            request.Dispose();
            bundleInstance.isLoading = false;
        }

        /// <summary>
        /// Picks this target's "on_combo_found" overrides that name the other target and whose
        /// criteria both instances meet. For example, "was_tracked" fires if both have been seen
        /// since Initialize, even if neither is visible now.
        /// </summary>
        public void OnCheckForComboFound(TrackableInstance otherInstance)
        {
            if (otherInstance == null)
            {
                return;
            }

            List<Override> orides = overrideDict.Keys.ToList<Override>().Where(
                oride => oride.ExecutionTime == "on_combo_found" && oride.ComboWith == otherInstance.target.Name && (
                (oride.ComboCriteria == "is_tracked" && _isTracked && otherInstance.isTracked) ||
                (oride.ComboCriteria == "was_tracked" && _wasTracked && otherInstance.wasTracked) ||
                (oride.ComboCriteria == "ever_tracked" && _everTracked && otherInstance.everTracked)
                )).ToList<Override>();

            if (orides.Count > 0)
            {
                // Only "is_tracked" combos are recorded, so only they can later fire
                // "on_combo_lost".
                if (orides.Any(oride => oride.ComboCriteria == "is_tracked") && !_comboedWith.Contains(otherInstance))
                {
                    _comboedWith.Add(otherInstance);
                }
                StartCoroutine(ApplyOverridesCoroutine(orides));
            }
        }

        /// <summary>
        /// Fires only once the partner is no longer tracked and an "is_tracked" combo was recorded
        /// with it. Removing the partner makes it fire once per pairing.
        /// </summary>
        public void OnCheckForComboLost(TrackableInstance otherInstance)
        {
            if (otherInstance == null || otherInstance.isTracked || !_comboedWith.Contains(otherInstance))
            {
                return;
            }

            _comboedWith.Remove(otherInstance);
            List<Override> orides = overrideDict.Keys.ToList<Override>().Where(
                oride => oride.ExecutionTime == "on_combo_lost" && oride.ComboWith == otherInstance.target.Name).ToList<Override>();
            if (orides.Count > 0)
            {
                StartCoroutine(ApplyOverridesCoroutine(orides));
            }
        }

        /// <summary>
        /// Selects every override whose ExecutionTime equals the given string, through the overload
        /// below.
        /// </summary>
        public void ApplyOverrides(string executionTime)
        {
            ApplyOverrides(overrideDict.Keys.ToList<Override>(), null, executionTime);
        }

        /// <summary>
        /// With a non-empty executionTime, the given list is not used. Every override in the
        /// dictionary with that time is chosen instead. The context is used for overrides that have
        /// no mapped GameObject.
        /// </summary>
        public void ApplyOverrides(List<Override> overrides, GameObject context = null, string executionTime = "")
        {
            List<Override> applicableOverrides = string.IsNullOrEmpty(executionTime) ? overrides : overrideDict.Keys.ToList<Override>().Where(
                oride => oride.ExecutionTime == executionTime).ToList<Override>();

            if (applicableOverrides.Count > 0)
            {
                StartCoroutine(ApplyOverridesCoroutine(applicableOverrides, context));
            }
        }

        /// <summary>
        /// An empty or null execution time selects every override of the target.
        /// </summary>
        IEnumerator ApplyOverridesCoroutine(string executionTime)
        {
            List<Override> orides = string.IsNullOrEmpty(executionTime) ? overrideDict.Keys.ToList<Override>() : overrideDict.Keys.ToList<Override>().Where(
                oride => oride.ExecutionTime == executionTime).ToList<Override>();

            if (orides.Count > 0)
            {
                yield return ApplyOverridesCoroutine(orides);
            }
        }

        /// <summary>
        /// Waits for the batch already running, then applies each override that is not already
        /// applying. Each one runs on the GameObject of the block that declares it, or on
        /// defaultContext as a fallback.
        /// </summary>
        IEnumerator ApplyOverridesCoroutine(List<Override> overrides, GameObject defaultContext = null)
        {
            while (_isApplyingOverrides)
            {
                yield return null;
            }
            
            _isApplyingOverrides = true;
            foreach (Override oride in overrides)
            {
                if (!oride.isApplying)
                {
                    if (overrideDict.ContainsKey(oride) && gameObjectDict.ContainsKey(overrideDict[oride]))
                    {
                        controller.ApplyOverride(oride, gameObjectDict[overrideDict[oride]]);
                    }
                    else if (defaultContext != null)
                    {
                        controller.ApplyOverride(oride, defaultContext);
                    }
                    else
                    {
                        DebugManager.LogError("[TrackableInstance] Could not find Context GO to Apply Override.");
                    }
                }
            }

            // Keeps the lock until every override in this batch reports it has finished, so
            // callers that yield on this coroutine resume after the effects complete.
            while (overrides.Any(oride => oride.isApplying)) { yield return null; }
            _isApplyingOverrides = false;
        }
    }
}
