using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace EvviVan
{
    public partial class AppManager : MonoBehaviour
    {
        // LIFECYCLE METHODS

        void Awake()
        {
            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            // Enable the device's Gyroscope for AR Camera device orientation movement
            Gyroscope gyro = Input.gyro;
            if (gyro != null)
            {
                gyro.enabled = true;
                DebugManager.Log("[AppManager] Gyroscope Enabled: " + gyro.enabled);
            }
            else
            {
                DebugManager.LogError("[AppManager] No Gyroscope Found");
            }

            // Create and add managers
            progressBar = new ProgressBar();
            progressBar.RegisterUI(_startupProgressBarGO, _startupProgressBarSlider, _startupProgressBarText);
            targetTracker = base.gameObject.GetComponent<TargetTracker>() != null ? base.gameObject.GetComponent<TargetTracker>() : (TargetTracker)base.gameObject.AddComponent(typeof(TargetTracker));
            cameraController = base.gameObject.GetComponent<CameraController>() != null ? base.gameObject.GetComponent<CameraController>() : (CameraController)base.gameObject.AddComponent(typeof(CameraController));
            galleryController = base.gameObject.GetComponent<GalleryController>() != null ? base.gameObject.GetComponent<GalleryController>() : (GalleryController)base.gameObject.AddComponent(typeof(GalleryController));
            imageSharer = base.gameObject.GetComponent<ImageSharer>() != null ? base.gameObject.GetComponent<ImageSharer>() : (ImageSharer)base.gameObject.AddComponent(typeof(ImageSharer));
            imageRecorder = base.gameObject.GetComponent<ImageRecorder>() != null ? base.gameObject.GetComponent<ImageRecorder>() : (ImageRecorder)base.gameObject.AddComponent(typeof(ImageRecorder));
            videoSharer = base.gameObject.GetComponent<VideoSharer>() != null ? base.gameObject.GetComponent<VideoSharer>() : (VideoSharer)base.gameObject.AddComponent(typeof(VideoSharer));
            videoRecorder = base.gameObject.GetComponent<VideoRecorder>() != null ? base.gameObject.GetComponent<VideoRecorder>() : (VideoRecorder)base.gameObject.AddComponent(typeof(VideoRecorder));
            mp4Player = base.gameObject.GetComponent<Mp4Player>() != null ? base.gameObject.GetComponent<Mp4Player>() : (Mp4Player)base.gameObject.AddComponent(typeof(Mp4Player));
            gifPlayer = base.gameObject.GetComponent<GifPlayer>() != null ? base.gameObject.GetComponent<GifPlayer>() : (GifPlayer)base.gameObject.AddComponent(typeof(GifPlayer));
            analyticsStore = base.gameObject.GetComponent<AnalyticsStore>() != null ? base.gameObject.GetComponent<AnalyticsStore>() : (AnalyticsStore)base.gameObject.AddComponent(typeof(AnalyticsStore));
            _audioSource = base.gameObject.GetComponent<AudioSource>() != null ? base.gameObject.GetComponent<AudioSource>() : (AudioSource)base.gameObject.AddComponent(typeof(AudioSource));
            if (_saveToGalleryButtonShadow == null && _saveToGalleryButton != null)
            {
                _saveToGalleryButtonShadow = _saveToGalleryButton.gameObject.GetComponentInChildren<Shadow>();
            }

            // Record the device's orientation
            _deviceOrientation = Input.deviceOrientation;

            // Display app version
            if (_versionText != null)
            {
                _versionText.text = Application.version;
                if (Debug.isDebugBuild)
                {
                    _versionText.text += "_DEV";
                }
            }
        }

        void Start()
        {
            // Set dev mode from player prefs
            SetAppMode(DataStore.devTag);
        }

        void OnEnable()
        {
            // Event Listeners for TargetTracker Events
            targetTracker.OnCollectionEnabled += OnCollectionEnabled;
            targetTracker.OnCollectionDisabled += OnCollectionDisabled;
            targetTracker.OnTrackableEnabled += OnTrackableEnabled;
            targetTracker.OnTrackableDisabled += OnTrackableDisabled;
            targetTracker.OnTrackableCentered += OnTrackableCentered;
            targetTracker.OnTrackerEnabled += OnTrackerEnabled;
            targetTracker.OnTrackerStateChanged += OnTrackerStateChanged;

            // Event Listeners for CameraController Events
            cameraController.OnCameraEnabled += OnCameraEnabled;
            cameraController.OnCameraStateChanged += OnCameraStateChanged;
            cameraController.OnCameraDirectionChanged += OnCameraDirectionChanged;

            // Event Listeners for Gallery Controller Events
            galleryController.OnGallerySaveImageFailed += OnGallerySaveImageFailed;
            galleryController.OnGallerySaveImageStarted += OnGallerySaveImageStarted;
            galleryController.OnGallerySaveImageSucceeded += OnGallerySaveImageSucceeded;
            galleryController.OnGallerySaveVideoFailed += OnGallerySaveVideoFailed;
            galleryController.OnGallerySaveVideoStarted += OnGallerySaveVideoStarted;
            galleryController.OnGallerySaveVideoSucceeded += OnGallerySaveVideoSucceeded;

            // Event listeners for ImageSharer Events
            imageSharer.OnImageSharingFinished += OnImageSharingFinished;
            imageSharer.OnImageSharingStarted += OnImageSharingStarted;

            // Event listeners for ImageRecorder Events
            imageRecorder.OnPhotoTaken += OnPhotoTaken;
            imageRecorder.OnPrepareToTakePhoto += OnPrepareToTakePhoto;

            // Event Listeners for VideoSharer Events
            videoSharer.OnVideoSharingFinished += OnVideoSharingFinished;
            videoSharer.OnVideoSharingStarted += OnVideoSharingStarted;

            // Event Listeners for Mp4Player Events
            mp4Player.OnPlaybackReady += OnPlaybackReady;
            mp4Player.OnPlaybackStarted += OnPlaybackStarted;
            mp4Player.OnPlaybackStopped += OnPlaybackStopped;
            mp4Player.OnPlaybackProgress += OnPlaybackProgress;

            // Event Listeners for GifPlayer Events
            gifPlayer.OnPlaybackReady += OnPlaybackReady;
            gifPlayer.OnPlaybackStarted += OnPlaybackStarted;
            gifPlayer.OnPlaybackStopped += OnPlaybackStopped;
            gifPlayer.OnPlaybackProgress += OnPlaybackProgress;

            // Event Listeners for VideoRecorder Events
            videoRecorder.OnPrepareForStartRecording += OnPrepareForStartRecording;
            videoRecorder.OnPrepareForStopRecording += OnPrepareForStopRecording;
            videoRecorder.OnRecordingChangedAvailability += OnRecordingChangedAvailability;
            videoRecorder.OnRecordingFailed += OnRecordingFailed;
            videoRecorder.OnRecordingProgress += OnRecordingProgress;
            videoRecorder.OnRecordingStarted += OnRecordingStarted;
            videoRecorder.OnRecordingStopped += OnRecordingStopped;
        }

        void OnDisable()
        {
            // Event Listeners for TargetTracker Events
            targetTracker.OnCollectionEnabled -= OnCollectionEnabled;
            targetTracker.OnCollectionDisabled -= OnCollectionDisabled;
            targetTracker.OnTrackableEnabled -= OnTrackableEnabled;
            targetTracker.OnTrackableDisabled -= OnTrackableDisabled;
            targetTracker.OnTrackableCentered -= OnTrackableCentered;
            targetTracker.OnTrackerEnabled -= OnTrackerEnabled;
            targetTracker.OnTrackerStateChanged -= OnTrackerStateChanged;

            // Event Listeners for CameraController Events
            cameraController.OnCameraEnabled -= OnCameraEnabled;
            cameraController.OnCameraStateChanged -= OnCameraStateChanged;
            cameraController.OnCameraDirectionChanged -= OnCameraDirectionChanged;

            // Event Listeners for Gallery Controller Events
            galleryController.OnGallerySaveImageFailed -= OnGallerySaveImageFailed;
            galleryController.OnGallerySaveImageStarted -= OnGallerySaveImageStarted;
            galleryController.OnGallerySaveImageSucceeded -= OnGallerySaveImageSucceeded;
            galleryController.OnGallerySaveVideoFailed -= OnGallerySaveVideoFailed;
            galleryController.OnGallerySaveVideoStarted -= OnGallerySaveVideoStarted;
            galleryController.OnGallerySaveVideoSucceeded -= OnGallerySaveVideoSucceeded;

            // Event listeners for ImageSharer Events
            imageSharer.OnImageSharingFinished -= OnImageSharingFinished;
            imageSharer.OnImageSharingStarted -= OnImageSharingStarted;

            // Event listeners for ImageRecorder Events
            imageRecorder.OnPhotoTaken -= OnPhotoTaken;
            imageRecorder.OnPrepareToTakePhoto -= OnPrepareToTakePhoto;

            // Event Listeners for VideoSharer Events
            videoSharer.OnVideoSharingFinished -= OnVideoSharingFinished;
            videoSharer.OnVideoSharingStarted -= OnVideoSharingStarted;

            // Event Listeners for Mp4Player Events
            mp4Player.OnPlaybackReady -= OnPlaybackReady;
            mp4Player.OnPlaybackStarted -= OnPlaybackStarted;
            mp4Player.OnPlaybackStopped -= OnPlaybackStopped;
            mp4Player.OnPlaybackProgress -= OnPlaybackProgress;

            // Event Listeners for GifPlayer Events
            gifPlayer.OnPlaybackReady -= OnPlaybackReady;
            gifPlayer.OnPlaybackStarted -= OnPlaybackStarted;
            gifPlayer.OnPlaybackStopped -= OnPlaybackStopped;
            gifPlayer.OnPlaybackProgress -= OnPlaybackProgress;

            // Event Listeners for VideoRecorder Events
            videoRecorder.OnPrepareForStartRecording -= OnPrepareForStartRecording;
            videoRecorder.OnPrepareForStopRecording -= OnPrepareForStopRecording;
            videoRecorder.OnRecordingChangedAvailability -= OnRecordingChangedAvailability;
            videoRecorder.OnRecordingFailed -= OnRecordingFailed;
            videoRecorder.OnRecordingProgress -= OnRecordingProgress;
            videoRecorder.OnRecordingStarted -= OnRecordingStarted;
            videoRecorder.OnRecordingStopped -= OnRecordingStopped;
        }

        void Update()
        {
            // Record an updated device orientation
            DeviceOrientation newOri = Input.deviceOrientation;
            if (newOri != _deviceOrientation && newOri != DeviceOrientation.FaceDown && newOri != DeviceOrientation.FaceUp && newOri != DeviceOrientation.Unknown)
            {
                _deviceOrientation = newOri;
            }


            // Use current touch for finger focus 
            if (Input.GetMouseButtonDown(0))
            {
                if (_uiMode == UIMode.Main)
                {
                    if (cameraController.IsCameraEnabled && !targetTracker.IsTrackingTarget)
                    {
                        if (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject())
                        {
                            cameraController.TriggerAutofocusEvent();
                        }
                    }
                }
            }

            // Go back to main ui page or exit the app on Android back press
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                switch (_uiMode)
                {
                    case UIMode.Unknown:
                    case UIMode.FirstTime:
                    case UIMode.BirthDate:
                    case UIMode.Message:
                        break;
                    case UIMode.Main:
                        break;
                    case UIMode.Recording:
                        if (videoRecorder != null)
                        {
                            if (videoRecorder.IsRecordingVideo)
                            {
                                videoRecorder.StopRecording();
                            }
                        }
                        break;
                    case UIMode.Review:
                    case UIMode.Video:
                    case UIMode.Menu:
                        SetUIMode(UIMode.Main);
                        break;
                    default:
                        break;
                }
            }
        }

        void OnApplicationPause(bool pause)
        {
            DebugManager.Log("[AppManager] OnApplicationPause: pause: " + pause);
            if (!pause)
            {
                _prevUiMode = UIMode.Unknown;
                SetUIMode(_uiMode);
            }
        }

        #region Instance

        // Singelton access
        private static AppManager _instance;
        public static AppManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = (AppManager)FindObjectOfType(typeof(AppManager));
                    // Anything not attached as a component on scene, we create and component ourselves.
                    if (_instance == null)
                    {
                        GameObject singleton = new GameObject();
                        singleton.name = "[AppManager]";
                        _instance = singleton.AddComponent(typeof(AppManager)) as AppManager;
                    }
                }
                return _instance;
            }
        }

        #endregion

        // AUXILLIARY FUNCTIONS

        public static void SetAppMode(string mode)
        {
            switch (mode)
            {
                case "dev/":
                case "Development":
                    Instance.SetAppMode(AppMode.Development);
                    break;
                case "test/":
                case "Testing":
                    Instance.SetAppMode(AppMode.Testing);
                    break;
                case "pub/":
                case "Public":
                    Instance.SetAppMode(AppMode.Public);
                    break;
            }
        }

        public void SetAppMode(AppMode mode)
        {
            if (_devMode != mode)
            {
                DebugManager.Log("[AppManager] Setting Development Mode: " + mode.ToString());
                // Delete cached downloads and player prefs when changing mode
                if (_devMode != AppMode.Undefined)
                {
                    PlayerPrefs.DeleteAll();
                    Caching.CleanCache();
                }
                _devMode = mode;
                // Configure the app for the new mode
                switch (_devMode)
                {
                    case AppMode.Development:
                        if (_devModeGO != null)
                        {
                            _devModeGO.SetActive(true);
                        }
                        if (_devModeText != null)
                        {
                            _devModeText.text = "DEVELOPMENT MODE";
                        }
                        if (_menuGO != null)
                        {
                            _menuGO.SetActive(true);
                        }
                        PlayerPrefs.SetString("dev_tag", "dev/");
                        DebugManager.EnableDebugMode(true, false);
                        break;
                    case AppMode.Testing:
                        if (_devModeGO != null)
                        {
                            _devModeGO.SetActive(true);
                        }
                        if (_devModeText != null)
                        {
                            _devModeText.text = "TESTING MODE";
                        }
                        if (_menuGO != null)
                        {
                            _menuGO.SetActive(true);
                        }
                        PlayerPrefs.SetString("dev_tag", "test/");
                        DebugManager.EnableDebugMode(true, false);
                        break;
                    case AppMode.Public:
                        if (_devModeGO != null)
                        {
                            _devModeGO.SetActive(false);
                        }
                        if (_menuGO != null)
                        {
                            _menuGO.SetActive(showHoloDex);
                        }
                        PlayerPrefs.DeleteKey("dev_tag");
                        DebugManager.EnableDebugMode(false, false);
                        break;
                    default:
                        break;
                }

                StartCoroutine(InitializeApp());
            }
        }

        public void ResetApp()
        {
            DebugManager.Log("[AppManager] Resetting App");

            // Clean app data and cached data for debugging or major app changes
            PlayerPrefs.DeleteAll();
            Caching.CleanCache();
            SceneManager.LoadScene(0);
        }

        // Manage state and check for new AppData on startup
        private IEnumerator InitializeApp()
        {
            _isAppStarted = false;

            DebugManager.LogWarning("[AppManager] RELEASE MODE");
            DebugManager.Log("[AppManager] DeviceDetector DPI: " + Screen.dpi + " shortSide: " + DeviceDetector.shortSide + " scaleFactor: " + DeviceDetector.scaleFactor);

            int systemMemory = SystemInfo.systemMemorySize;
            // Set the quality level from the device's system memory
            if (systemMemory < 512)
            {
                QualitySettings.SetQualityLevel(0);
            }
            else if (systemMemory < 1024)
            {
                QualitySettings.SetQualityLevel(1);
            }
            else if (systemMemory < 2048)
            {
                QualitySettings.SetQualityLevel(2);
            }
            else
            {
                QualitySettings.SetQualityLevel(3);
            }

            DebugManager.Log("[AppManager] systemMemory: " + SystemInfo.systemMemorySize);
            DebugManager.Log("[AppManager] QualitySettings.QualityLevel: " + QualitySettings.GetQualityLevel());

            _launchCount = PlayerPrefs.HasKey("LaunchCount") ? PlayerPrefs.GetInt("LaunchCount") : 0;

            // Show the mediaThumbMask and Capture button at the first instance of the main screen
            SetCameraRecordMode(false);

            // Show the launch screen until the startup sequence is finished
            SetUIMode(UIMode.Unknown);

            // Clean app data and cached data for if the app is on a new version
            if (PlayerPrefs.HasKey("lastVersion"))
            {
                Version lastVersion = new Version(PlayerPrefs.GetString("lastVersion", "1.0"));
                Version thisVersion = new Version(Application.version);
                if (lastVersion.Major < thisVersion.Major || lastVersion.Minor < thisVersion.Minor)
                {
                    DebugManager.Log("[AppManager] New version detected. Deleting PlayerPrefs");
                    PlayerPrefs.DeleteAll();

                    if (Caching.CleanCache())
                    {
                        DebugManager.Log("[AppManager] Cache Cleaned");
                    }
                    else
                    {
                        DebugManager.Log("[AppManager] Cache could not be cleared.");
                    }
                }
            }
            PlayerPrefs.SetString("lastVersion", Application.version);
            _showFirstTimeUI = PlayerPrefs.GetInt("ToggleFirstTime", 1) == 1;

            // Account for window sizes other than full screen on the video player surfaces
            if (_mp4SurfaceGO != null && _gifSurfaceGO != null)
            {
                RectTransform sizeRef = _mp4SurfaceGO.transform as RectTransform;

                _windowedVideoOffsetMin = sizeRef.offsetMin;
                _windowedVideoOffsetMax = sizeRef.offsetMax;

                mp4Player.SurfaceGO = _mp4SurfaceGO;
                gifPlayer.SurfaceGO = _gifSurfaceGO;
            }
            else
            {
                DebugManager.LogError("[AppManager] Video and GIF surface missing on AppManager.");
            }

            // Request latest app data
            AppDataRequest appDataRequest = new AppDataRequest(_appDataFileName, 4f, true, false);
            progressBar.AddRequest(appDataRequest, false);

            // Wait for the app data to load before updating UI
            progressBar.Start(ProgressBarTextMode.ShowPercentageProgress, DataStore.whileGettingAppData, true, 5f);
            while (progressBar.isRunning)
            {
                yield return null;
            }

            // If the AppData failed to load display a message.
            if (DataStore.appData == null)
            {
                RecordAnalyticsEvent("error", "app_data", "AppData could not be loaded");
                ShowMessage(new Message(DataStore.startupFailureTitle, DataStore.startupFailureText, "QUIT", String.Empty, new UnityEngine.Events.UnityAction(Application.Quit), null));
            }
            else if (!appDataRequest.succeeded || !string.IsNullOrEmpty(appDataRequest.error))
            {
                RecordAnalyticsEvent("error", "internet", "No Internet Connection");
                ShowMessage(new Message(DataStore.noInternetTitle, DataStore.noInternetText, "OK", String.Empty, String.Empty, String.Empty));
            }
            else if (IsLatestRevisionNewer(Application.version, DataStore.minAppVersion))
            {
                RecordAnalyticsEvent("error", "app_version", "New Version Required");
                ShowMessage(new Message(DataStore.newVersionTitle, DataStore.newVersionText, "GET IT", "LATER", () => { SetUIMode(AppManager.UIMode.Unknown); OpenUrl(DataStore.appUrl); }, null));
            }
            else if (DataStore.appData.Message != null && DataStore.appData.Message.IsValid)
            {
                ShowMessage(DataStore.appData.Message);
            }

            DebugManager.Log("[AppManager] Finised Loading AppData. Now waiting for Vuforia to start.");


            DebugManager.Log("[AppManager] maxAugmentations: " + DataStore.maxAugmentations);

            //Wait for Vuforia to Initialize
            while (!targetTracker.IsTrackerEnabled)
            {
                yield return null;
            }

            DebugManager.Log("[AppManager] Finised Loading Vuforia. Now waiting for Datasets to load.");

            // Load the target datasets
            targetTracker.Initialize(DataStore.appData);

            // Wait for the datasets to finish loading
            progressBar.Start(ProgressBarTextMode.ShowItemsProgress, DataStore.whileLoadingDataSets, true, 5f);
            while (progressBar.isRunning || !targetTracker.Initialized)
            {
                yield return null;
            }

            //wait for our message controller to close if it's displaying something
            while (_messageUI.isOn)
            {
                yield return null;
            }


            //play startup video
            string startupVideoUrl = DataStore.startupVideoUrl;
            if (!string.IsNullOrEmpty(startupVideoUrl))
            {
                PlayFullscreenVideo(startupVideoUrl, true, false, true, false);
            }

            // Complete Startup Sequence
            PlayerPrefs.SetInt("LaunchCount", _launchCount + 1);
            DebugManager.Log("[AppManager] App Startup Complete");

            _isAppStarted = true;

            if (!mp4Player.IsPlaying && !mp4Player.IsLoading
                && !gifPlayer.IsPlaying && !gifPlayer.IsLoading)
            {
                SetUIMode(UIMode.Unknown);
            }

            if (!string.IsNullOrEmpty(startupVideoUrl))
            {
                if (mp4Player.IsPlaying || mp4Player.IsLoading
                    || gifPlayer.IsPlaying || gifPlayer.IsLoading)
                {
                    _startupProgressBarText.text = DataStore.whileWatchingVideo;
                }
            }

            // if our holodex is an active part of the app, load and configure it
            if (showHoloDex || _devMode == AppMode.Development)
            {
                LoadHolodex(DataStore.appData);
            }

            var analyticsParams = new Dictionary<string, string>();
            analyticsParams.Add("device_name", SystemInfo.deviceName);
            analyticsParams.Add("device_model", SystemInfo.deviceModel);
            analyticsParams.Add("system_memory", SystemInfo.systemMemorySize.ToString());
            analyticsParams.Add("user_age", DataStore.userAge.ToString());
            analyticsParams.Add("launch_count", _launchCount.ToString());
            RecordAnalyticsEvent("app_open", analyticsParams);
        }

        public void LoadHolodex(AppData appData)
        {
            foreach (var collectionInstance in targetTracker.AllCollections)
            {
                if (!collectionInstance.collection.ShowInHolodex
                    || collectionInstance.collection.isVuMarkCollection)
                {
                    continue;
                }

                // setup holodex collection folders
                GameObject collectionGO = Instantiate(_collectionTemplate.gameObject, _collectionContainer);
                collectionGO.name = collectionInstance.collection.Name;
                collectionGO.SetActive(true);
                UIElement collection = collectionGO.GetComponent<UIElement>();
                Transform targetsContainer = collectionGO.transform.Find("Mask/Targets");

                foreach (var trackableInstance in collectionInstance.trackables)
                {
                    if (!trackableInstance.target.ShowInHolodex)
                    {
                        continue;
                    }

                    GameObject targetGO = Instantiate(_targetTemplate.gameObject, targetsContainer);
                    targetGO.name = trackableInstance.target.Name;
                    targetGO.SetActive(true);
                    UIElement targetReference = targetGO.GetComponent<UIElement>();
                    targetReference.SetTarget(trackableInstance);
                }
                collection.SetCollection(collectionInstance);
            }

            // Now that the holodex is full, we hide the templates
            _collectionTemplate.gameObject.SetActive(false);
            _targetTemplate.gameObject.SetActive(false);
            _holodexLoaded = true;
        }

        public void UpdateHolodex(TrackableInstance trackableInstance)
        {
            if (!_holodexLoaded)
            {
                return;
            }

            Transform referenceContainer = null;

            if (DataStore.appData.referenceDict.ContainsKey(trackableInstance.target))
            {
                referenceContainer = _collectionContainer.Find(DataStore.appData.referenceDict[trackableInstance.target].Name + "/Mask/Targets/" + trackableInstance.target.Name);
            }

            if (referenceContainer == null)
            {
                return;
            }

            UIElement reference = referenceContainer.gameObject.GetComponent<UIElement>();
            reference.SetTarget(trackableInstance);
        }

        //** VIDEO PLAYBACK METHODS **// 

        // Plays a fullscreen video with media controls
        public static bool PlayFullscreenVideo(string videoPath)
        {
            if (Instance == null)
                return false;

            Instance.PlayFullscreenVideo(videoPath, true, false, false, true);
            return true;
        }

        /// <summary>
        /// Plays fullscreen video from local path
        /// </summary>
        /// <param name="videoPath">Path of the local video file.</param>
        public void PlayFullscreenVideo(string videoPath, bool autoPlay, bool loop, bool tapToSkip, bool showControls, bool fullscreen = true)
        {
            if (!string.IsNullOrEmpty(videoPath))
            {
                DebugManager.Log("[AppManager] PlayFullscreenVideo path: " + videoPath + " autoPlay: " + autoPlay + " loop: " + loop + " tapToSkip: " + tapToSkip + " showControls: " + showControls);

                //set the media controls visible flag
                _showMediaControls = showControls;

                // Determine the Video Player from the file extension
                _isVideoGif = Path.GetExtension(videoPath).ToLower() == ".gif";
                IVideoPlayer videoPlayer = _isVideoGif ? gifPlayer : mp4Player;

                //Configure Video Player Properties
                videoPlayer.AutoPlay = autoPlay;
                videoPlayer.Loop = loop;
                videoPlayer.TapToSkip = tapToSkip;

                // Load the video file and start playback when ready.
                videoPlayer.LoadVideo(videoPath);

                // Store the window Size
                RectTransform sizeRef = _isVideoGif ? _gifSurfaceGO.transform as RectTransform : _mp4SurfaceGO.transform as RectTransform;
                sizeRef.offsetMin = fullscreen ? Vector2.zero : _windowedVideoOffsetMin;
                sizeRef.offsetMax = fullscreen ? Vector2.zero : _windowedVideoOffsetMax;

                // Set the progress spinner to visible until the video is ready
                if (_workingUI != null)
                {
                    _workingUI.EnablePanel(true, false);
                }
            }
        }

        /// <summary>
        /// Displays a message box from the info passed in
        /// </summary>
        /// <param name="message"></param>
        public void ShowMessage(Message message)
        {
            if (message == null)
            {
                return;
            }

            DebugManager.Log("[AppManager] ShowMessage");

            if (_messageController == null)
            {
                _messageController = _messageUI.GetComponent<MessageController>();
            }
            if (_messageController != null)
            {
                _messageController.Set(message);
            }

            SetUIMode(UIMode.Message);
        }

        public void HideMessage()
        {
            SetUIMode(UIMode.Unknown);
        }

        public void OpenUrl(string url)
        {
            Application.OpenURL(url);
        }

        public void RecievedMemoryWarning(string MemMsg)
        {
            Debug.Log("LACK OF MEMORY!!!");
        }

        private void ToggleInstructionsUI(bool show)
        {
            if (_instructionsUI != null)
            {
                _instructionsUI.EnablePanel(show);

                if (show)
                {
                    StartCoroutine(ToggleInstructionsTimeOut());
                }
            }
        }

        private IEnumerator ToggleInstructionsTimeOut()
        {
            _didSeeFirstTimeInstructions = true;

            float time = 6f;
            float startTime = Time.time;
            while ((Time.time - startTime) < time && _instructionsUI.isOn)
            {
                yield return null;
            }

            // Automatically hide the instructions UI after the timeout time
            if (_instructionsUI.isOn)
            {
                ToggleInstructionsUI(false);
            }
        }

        private void ToggleHoldToRecordUI(bool show)
        {
            if (_holdToRecordPopupUI != null)
            {
                _holdToRecordPopupUI.EnablePanel(show);

                if (show)
                {
                    StartCoroutine(ToggleHoldToRecordTimeOut());
                }
            }
        }

        private IEnumerator ToggleHoldToRecordTimeOut()
        {
            _didSeeFirstTimeInstructions = true;

            float time = 3f;
            float startTime = Time.time;
            while ((Time.time - startTime) < time && _holdToRecordPopupUI.isOn)
            {
                yield return null;
            }

            // Automatically hide the instructions UI after the timeout time
            if (_holdToRecordPopupUI.isOn)
            {
                ToggleHoldToRecordUI(false);
            }
        }

        private void SetCameraRecordMode(bool video)
        {
            bool canRecord = videoRecorder != null && videoRecorder.IsRecordingSupported;

            if (_stopRecordingImage != null)
                _stopRecordingImage.enabled = false;

            DebugManager.Log("[AppManager] SetCameraRecordMode  _useHoldToRecordButton: " + _useHoldToRecordButton + " canRecord: " + canRecord + " video: " + video);
            if (_useHoldToRecordButton && canRecord)
            {
                if (_holdButtonGO != null)
                {
                    _holdButtonGO.SetActive(true);
                }
                if (_recordModeInstructionsGO != null)
                {
                    _recordModeInstructionsGO.SetActive(false);
                }
                if (_holdToRecordInstructionsGO != null)
                {
                    _holdToRecordInstructionsGO.SetActive(true);
                }
                if (_videoButtonGO != null)
                {
                    _videoButtonGO.SetActive(false);
                }
                if (_photoButtonGO != null)
                {
                    _photoButtonGO.SetActive(false);
                }
                if (_recordModeToggleGO != null)
                {
                    _recordModeToggleGO.SetActive(false);
                }
            }
            else
            {
                if (_holdButtonGO != null)
                {
                    _holdButtonGO.SetActive(false);
                }
                if (_holdToRecordInstructionsGO != null)
                {
                    _holdToRecordInstructionsGO.SetActive(false);
                }

                if (canRecord)
                {
                    if (_recordModeInstructionsGO != null)
                    {
                        _recordModeInstructionsGO.SetActive(true);
                    }
                    if (_recordModeToggleGO != null)
                    {
                        _recordModeToggleGO.SetActive(true);
                    }

                    if (_recordModeToggle.isOn != video)
                    {
                        _recordModeToggle.isOn = video;
                    }
                }
                else
                {
                    if (_recordModeToggleGO != null)
                    {
                        _recordModeToggleGO.SetActive(false);
                    }
                    video = false;
                }

                if (_videoButtonGO != null)
                {
                    _videoButtonGO.SetActive(video);
                }
                if (_photoButtonGO != null)
                {
                    _photoButtonGO.SetActive(!video);
                }
            }
        }

        private UIMode CalculateUIMode()
        {
            if (!_isAppStarted)
                return UIMode.Startup;

            if (_showFirstTimeUI && !PlayerPrefs.HasKey("birth_date"))
                return UIMode.BirthDate;

            if (_showFirstTimeUI && PlayerPrefs.HasKey("birth_date"))
                return UIMode.FirstTime;

            if (_prevUiMode != UIMode.Startup 
                && _prevUiMode != UIMode.Message
                && _prevUiMode != UIMode.Unknown
                && _prevUiMode != UIMode.Video)
            {
                //restore prev
                return _prevUiMode;
            }

            return UIMode.Main;
        }
        private void SetUIMode(UIMode newMode)
        {
            if (newMode == UIMode.Unknown)
            {
                if (!_isAppStarted)
                {
                    newMode = UIMode.Startup;
                }
                else if (_showFirstTimeUI)
                {
                    if (!PlayerPrefs.HasKey("birth_date"))
                    {
                        newMode = UIMode.BirthDate;

                    }
                    else
                    {
                        //turn off the first time show flag
                        _showFirstTimeUI = false;
                        newMode = UIMode.FirstTime;

                        var analyticsParams = new Dictionary<string, string>();
                        analyticsParams.Add("device_name", SystemInfo.deviceName);
                        analyticsParams.Add("device_model", SystemInfo.deviceModel);
                        analyticsParams.Add("system_memory", SystemInfo.systemMemorySize.ToString());
                        analyticsParams.Add("user_age", DataStore.userAge.ToString());
                        analyticsParams.Add("launch_count", _launchCount.ToString());
                        RecordAnalyticsEvent("app_open", analyticsParams);
                    }
                }
                else if (_prevUiMode != UIMode.Startup 
                    && _prevUiMode != UIMode.Message
                    && _prevUiMode != UIMode.Unknown
                    && _prevUiMode != UIMode.Video)
                {
                    //restore prev
                    newMode = _prevUiMode;
                }
                else
                {
                    newMode = UIMode.Main;
                }
            }

            if (_uiMode != newMode)
            {
                DebugManager.Log("[AppManager] SetUIMode: " + newMode.ToString() + " was: " + _uiMode);
                _prevUiMode = _uiMode;
                _uiMode = newMode;

                if (_workingUI != null)
                {
                    _workingUI.EnablePanel(false);
                }

                if (_startupUI != null)
                {
                    _startupUI.EnablePanel(_uiMode == UIMode.Startup, _uiMode != UIMode.Startup);
                }

                if (_videoUI != null)
                {
                    bool showVideoUI = _uiMode == UIMode.Video || _uiMode == UIMode.Review;
                    _videoUI.EnablePanel(showVideoUI, !showVideoUI);
                }

                if (_birthdateUI != null)
                {
                    _birthdateUI.EnablePanel(_uiMode == UIMode.BirthDate);
                }

                if (_firstTimeUI != null)
                {
                    _firstTimeUI.EnablePanel(_uiMode == UIMode.FirstTime);
                }

                if (_messageUI != null)
                {
                    _messageUI.EnablePanel(_uiMode == UIMode.Message);
                }

                if (_mainUI != null)
                {
                    _mainUI.EnablePanel(_uiMode == UIMode.Main);
                }

                if (_menuUI != null)
                {
                    _menuUI.EnablePanel(_uiMode == UIMode.Menu);
                }

                if (_isAppStarted)
                {
                    if (_prevUiMode == UIMode.Review)
                    {
                        foreach (var trackable in _capturedTrackables)
                        {
                            trackable.ApplyOverrides("on_released");
                        }
                        _capturedTrackables.Clear();
                    }

                    bool enableTracker = _uiMode == UIMode.Main || _uiMode == UIMode.Recording;
                    targetTracker.EnableTracker(enableTracker, !enableTracker);

                    //Display instructions of Tap to lock focus for first time users
                    if (_uiMode == UIMode.Main && !_didSeeFirstTimeInstructions)
                    {
                        ToggleHoldToRecordUI(true);
                    }

                    // Automatically playback the recorded video on the review page
                    if (_uiMode == UIMode.Review && _lastRecordingWasVideo)
                    {
                        PlayFullscreenVideo(_lastVideoUrl, true, true, false, true, false);
                    }

                    // Keep Torch setting when going to video mode, however ignore it going to the review screen
                    bool enableTorch = cameraController.IsFlashTorchEnabled && (_uiMode == UIMode.Main || _uiMode == UIMode.Recording);
                    if (_flashToggle != null && _flashToggle.isOn != enableTorch)
                    {
                        _flashToggle.isOn = enableTorch;
                    }

                    if (_uiMode == UIMode.Video || _uiMode == UIMode.Review)
                    {
                        _isVideoMode = _uiMode == UIMode.Video || _lastRecordingWasVideo;
                        if (_shareMediaGO != null)
                        {
                            _shareMediaGO.SetActive(_showMediaControls && _uiMode == UIMode.Review);
                        }
                        if (_saveMediaGO != null)
                        {
                            _saveMediaGO.SetActive(_showMediaControls && _uiMode == UIMode.Review);
                        }
                        if (_playPauseMediaGO != null)
                        {
                            _playPauseMediaGO.SetActive(_showMediaControls && _isVideoMode);
                        }
                        // disable mute until we get our audio side in order.
                        if (_muteMediaGO != null)
                        {
                            _muteMediaGO.SetActive(false);
                        }
                        if (_closeMediaGO != null)
                        {
                            _closeMediaGO.SetActive(_showMediaControls);
                        }
                        if (_photoSurfaceGO != null)
                        {
                            _photoSurfaceGO.SetActive(!_isVideoMode);
                        }
                        if (_mp4SurfaceGO != null)
                        {
                            _mp4SurfaceGO.SetActive(_isVideoMode && !_isVideoGif);
                        }
                        if (_gifSurfaceGO != null)
                        {
                            _gifSurfaceGO.SetActive(_isVideoMode && _isVideoGif);
                        }
                    }

                    if (_prevUiMode == UIMode.Video || _prevUiMode == UIMode.Review)
                    {
                        // Make sure we stop the video when leaving the video page
                        if (mp4Player.IsPlaying || mp4Player.IsLoading)
                        {
                            mp4Player.StopVideo();
                        }
                        if (gifPlayer.IsPlaying || gifPlayer.IsLoading)
                        {
                            gifPlayer.StopVideo();
                        }
                    }
                }
            }
        }

        private void HideUI(bool hideUI)
        {
            if (_mainUI != null)
            {
                _mainUI.gameObject.SetActive(!hideUI);
            }
            if (_searchingUI != null)
            {
                _searchingUI.gameObject.SetActive(!hideUI);
            }
            if (_trackingUI != null)
            {
                _trackingUI.gameObject.SetActive(!hideUI);
            }
            if (_menuUI != null)
            {
                _menuUI.gameObject.SetActive(!hideUI);
            }
            if (_videoUI != null)
            {
                _videoUI.gameObject.SetActive(!hideUI);
            }
            if (_messageUI != null)
            {
                _messageUI.gameObject.SetActive(!hideUI);
            }
            if (_firstTimeUI != null)
            {
                _firstTimeUI.gameObject.SetActive(!hideUI);
            }
            if (_workingUI != null)
            {
                _workingUI.gameObject.SetActive(!hideUI);
            }
        }

        public void LockScreenOrientation(bool bLock)
        {
            if (bLock)
            {
                switch (_deviceOrientation)
                {
                    case DeviceOrientation.Portrait:
                        Screen.orientation = ScreenOrientation.Portrait;
                        break;
                    case DeviceOrientation.PortraitUpsideDown:
                        Screen.orientation = ScreenOrientation.PortraitUpsideDown;
                        break;
                    case DeviceOrientation.LandscapeLeft:
                        Screen.orientation = ScreenOrientation.LandscapeLeft;
                        break;
                    case DeviceOrientation.LandscapeRight:
                        Screen.orientation = ScreenOrientation.LandscapeRight;
                        break;
                    default:
                        Screen.orientation = ScreenOrientation.Portrait;
                        break;
                }
            }
            else
            {
                Screen.orientation = ScreenOrientation.AutoRotation;
            }
        }


        //**  UI EVENT HANDLERS  **//

        public void OnSaveFirstTimePrefToggled(bool dontShow)
        {
            PlayerPrefs.SetInt("ToggleFirstTime", dontShow ? 0 : 1);
        }

        public void OnSaveRecordingPromptPrefToggled(bool dontShow)
        {
            PlayerPrefs.SetInt("displayRecordingPrompt", dontShow ? 0 : 1);
        }

        public void OnRecordModeToggled(bool video)
        {
            DebugManager.Log("[AppManager] OnRecordModeToggled: set to video mode: " + video);

            // Record Video vs Take Photo Screenshot
            SetCameraRecordMode(video);
        }

        public void OnCameraFlashToggled(bool enable)
        {
            DebugManager.Log("[AppManager] OnCameraFlashToggled: enable: " + enable);

            cameraController.SwitchFlashTorch(enable);
        }

        public void OnCameraFaceCamToggled(bool enable)
        {
            DebugManager.Log("[AppManager] OnCameraFaceCamToggled: enable: " + enable);

            cameraController.SwitchFrontCam(enable);
        }

        public void OnCameraPauseToggled(bool pause)
        {
            DebugManager.Log("[AppManager] OnCameraPauseToggled: " + pause);

            cameraController.EnableCamera(!pause);
            targetTracker.EnableTracker(!pause, !pause);
        }

        public void OnShowInstructionsUIToggled(bool show)
        {
            DebugManager.Log("[AppManager] OnShowInstructionsUIToggled: show: " + show);

            ToggleInstructionsUI(show);
        }

        public void OnShowHoldToRecordUIToggled(bool show)
        {
            DebugManager.Log("[AppManager] OnShowHoldToRecordUIToggled: show: " + show);

            ToggleHoldToRecordUI(show);
        }

        public void OnShowMenuUIToggled(bool show)
        {
            DebugManager.Log("[AppManager] OnShowMenuUIToggled: show: " + show);

            SetUIMode(show ? UIMode.Menu : UIMode.Main);
        }

        public void OnShowReviewUIToggled(bool show)
        {
            DebugManager.Log("[AppManager] OnShowReviewUIToggled: show: " + show);

            SetUIMode(show ? UIMode.Review : UIMode.Main);
        }

        public void OnShowBirthDateUIToggled(bool show)
        {
            DebugManager.Log("[AppManager] OnShowBirthDateUIToggled: show: " + show);

            if (show && PlayerPrefs.HasKey("birth_date"))
            {
                DateTime oldBirthDate = DateTime.Parse(PlayerPrefs.GetString("birth_date"));
                _birthDatePicker.SetDate(oldBirthDate);
            }

            SetUIMode(show ? UIMode.BirthDate : UIMode.Unknown);
        }

        public void OnShowFirstTimeUIToggled(bool show)
        {
            DebugManager.Log("[AppManager] OnShowFirstTimeUIToggled: show: " + show);

            if (!show)
            {
                _showFirstTimeUI = false;
            }

            SetUIMode(show ? UIMode.FirstTime : UIMode.Main);
        }

        public void OnVideoPlaybackToggled(bool play)
        {
            DebugManager.Log("[AppManager] OnVideoPlaybackToggled: play: " + play);

            if (mp4Player == null || gifPlayer == null)
            {
                return;
            }

            if (play)
            {
                if (_isVideoGif)
                {
                    gifPlayer.PlayVideo();
                }
                else
                {
                    mp4Player.PlayVideo();
                }
            }
            else
            {
                if (_isVideoGif)
                {
                    gifPlayer.PauseVideo();
                }
                else
                {
                    mp4Player.PauseVideo();
                }
            }
        }

        public void OnMuteAudioToggled(bool mute)
        {
            DebugManager.Log("[AppManager] OnMuteAudioToggled: start: " + mute);

            AudioListener.volume = mute ? 0f : 1f;
        }

        public void OnRecordButtonClicked(bool recordVideo)
        {
            DebugManager.Log("[AppManager] OnRecordPhotoPressed recordVideo: " + recordVideo);

            if (recordVideo)
            {
                // Press once to start recording, press again to stop recording
                if (videoRecorder != null)
                {
                    if (!videoRecorder.IsRecordingRequested && videoRecorder.IsRecordingSupported && _uiMode == UIMode.Main)
                    {
                        videoRecorder.StartRecording();
                    }
                    else
                    {
                        videoRecorder.StopRecording();
                    }
                }
            }
            else
            {
                if (videoRecorder != null && videoRecorder.IsRecordingRequested)
                {
                    videoRecorder.StopRecording();
                }
                else if (imageRecorder != null && _uiMode == UIMode.Main && !_workingUI.isOn)
                {
                    imageRecorder.TakeScreenShot();
                }
            }
        }

        public void OnRecordButtonHeld()
        {
            DebugManager.Log("[AppManager] OnRecordButtonHeld");

            if (videoRecorder != null)
            {
                if (!videoRecorder.IsRecordingRequested && videoRecorder.IsRecordingSupported && _uiMode == UIMode.Main && !_workingUI.isOn)
                {
                    videoRecorder.StartRecording();
                }
            }
        }

        public void OnRecordButtonReleased()
        {
            DebugManager.Log("[AppManager] OnRecordButtonReleased");

            if (videoRecorder != null)
            {
                if (videoRecorder.IsRecordingRequested)
                {
                    videoRecorder.StopRecording();
                }
            }
        }

        public void OnSaveToGalleryPressed()
        {
            DebugManager.Log("[AppManager] OnSaveToGalleryPressed");

            if (galleryController != null)
            {
                if (_lastRecordingWasVideo)
                {
                    galleryController.SaveVideoToGallery(_lastVideoUrl);
                }
                else
                {
                    galleryController.SaveImageToGallery(_lastPhoto);
                }
            }
        }

        public void OnOpenHelpLinkPressed()
        {
            DebugManager.Log("[AppManager] OnOpenHelpLinkPressed");

            string title = DataStore.supportTitle;
            string text = DataStore.supportText;
            string helpUrl = DataStore.supportUrl;
            ShowMessage(new Message(title, text, "OK", "Cancel", () => { SetUIMode(UIMode.Unknown); OpenUrl(helpUrl); }, () => { SetUIMode(UIMode.Unknown); }));
        }

        public void OnOpenShopLinkPressed()
        {
            DebugManager.Log("[AppManager] OnOpenShopLinkPressed");

            string title = DataStore.supportTitle;
            string text = DataStore.supportText;
            string shopUrl = DataStore.supportUrl;
            ShowMessage(new Message(title, text, "OK", "Cancel", () => { SetUIMode(UIMode.Unknown); OpenUrl(shopUrl); }, () => { SetUIMode(UIMode.Unknown); }));
        }

        public void OnOpenSampleLinkPressed()
        {
            DebugManager.Log("[AppManager] OnOpenSampleLinkPressed");

            string title = DataStore.sampleTitle;
            string text = DataStore.sampleText;
            string sampleUrl = DataStore.sampleUrl;
            ShowMessage(new Message(title, text, "OK", "Cancel", () => { SetUIMode(UIMode.Unknown); OpenUrl(sampleUrl); }, () => { SetUIMode(UIMode.Unknown); }));
        }

        public void OnOpenAppLinkPressed()
        {
            DebugManager.Log("[AppManager] OnOpenAppLinkPressed");

            string title = Application.productName;
            string text = DataStore.appText;
            string appUrl = DataStore.appUrl;
            ShowMessage(new Message(title, text, "OK", "Cancel", () => { SetUIMode(UIMode.Unknown); OpenUrl(appUrl); }, () => { SetUIMode(UIMode.Unknown); }));
        }

        public void OnReviewThumbnailPressed()
        {
            if (_lastRecordingWasVideo && (videoSharer != null) && !String.IsNullOrEmpty(_lastVideoUrl))
            {
                // Review the video recording
                SetUIMode(UIMode.Review);
            }
            else if (!_lastRecordingWasVideo && _lastPhoto != null)
            {
                // Review the photo
                SetUIMode(UIMode.Review);
            }
        }

        public void OnGetImageFromGalleryPressed()
        {
        }

        public void OnShareWithFacebookPressed()
        {
            DebugManager.Log("[AppManager] OnShareWithFacebookPressed");
        }

        public void OnShareWithTwitterPressed()
        {
            DebugManager.Log("[AppManager] OnShareWithTwitterPressed");
        }

        public void OnShareWithInstagramPressed()
        {
            DebugManager.Log("[AppManager] OnShareWithInstagramPressed");
        }

        public void OnShareWithGenericPressed()
        {
            DebugManager.Log("[AppManager] OnShareWithGenericPressed");

            string title = DataStore.shareTitle;
            string text = DataStore.shareText;
            if (_lastRecordingWasVideo)
            {
                // Share the video file (CURRENTLY ANDROID ONLY - NO iOS SHARE INTENT)
                if (videoSharer != null)
                {
                    videoSharer.ShareVideo(_lastVideoUrl, title, text);
                }
            }
            else
            {
                // Share the image file
                if (imageSharer != null)
                {
                    imageSharer.ShareImage(_lastPhoto, title, text);
                }
            }
        }

        //**  GALLERY CONTROLLER EVENT HANDLERS  **//

        internal void OnGallerySaveImageStarted()
        {
            if (_workingUI != null)
            {
                _workingUI.EnablePanel(true);
            }
        }

        internal void OnGallerySaveImageSucceeded()
        {
            // Record Analytics Event
            RecordAnalyticsEvent("media", "image_saved", cameraController.IsFrontFacingCamera ? "Front Camera" : "Back Camera");

            // Disable the save button for this picture if it saved succesfully
            if (_saveToGalleryButton != null)
            {
                _saveToGalleryButton.interactable = false;
            }
            if (_saveToGalleryButtonShadow != null)
            {
                _saveToGalleryButtonShadow.enabled = false;
            }

            // Disable the working UI
            if (_workingUI != null)
            {
                _workingUI.EnablePanel(false);
            }
        }

        internal void OnGallerySaveImageFailed()
        {
            // Disable the working UI
            if (_workingUI != null)
            {
                _workingUI.EnablePanel(false);
            }

            // Display a failure message
            ShowMessage(new Message("Image Save Failed", "Please try again.", "OK", string.Empty, string.Empty, string.Empty));
        }

        internal void OnGallerySaveVideoStarted()
        {
            if (_workingUI != null)
            {
                _workingUI.EnablePanel(true);
            }
        }

        internal void OnGallerySaveVideoSucceeded()
        {
            // Record Analytics Event
            RecordAnalyticsEvent("media", "video_saved", cameraController.IsFrontFacingCamera ? "Front Camera" : "Back Camera");

            // Disable the save button for this video if it saved succesfully
            if (_saveToGalleryButton != null)
            {
                _saveToGalleryButton.interactable = false;
            }
            if (_saveToGalleryButtonShadow != null)
            {
                _saveToGalleryButtonShadow.enabled = false;
            }

            // Disable the working UI
            if (_workingUI != null)
            {
                _workingUI.EnablePanel(false);
            }
        }

        internal void OnGallerySaveVideoFailed()
        {
            // Disable the working UI
            if (_workingUI != null)
            {
                _workingUI.EnablePanel(false);
            }

            // Display a failure message
            ShowMessage(new Message("Video Save Failed", "Please try recording again.", "OK", string.Empty, string.Empty, string.Empty));
        }

        //**  CAMERA RECORDING EVENT HANDLERS  **//

        internal void OnImagePicked(Texture2D texture)
        {
            DebugManager.Log("[AppManager] OnImagePicked");

            _lastPhoto = texture;
            foreach (ScaledRawImage thumbnail in _thumbnailImages)
            {
                if (thumbnail != null)
                {
                    thumbnail.texture = _lastPhoto;
                    thumbnail.SetAllDirty();
                }
            }
            SetUIMode(UIMode.Review);
        }

        internal void OnRecordingChangedAvailability()
        {
            DebugManager.Log("[AppManager] OnRecordingChangedAvailability");
        }

        internal void OnRecordingFailed()
        {
            _lastPhoto = null;
            _lastVideoUrl = null;
            _lastRecordingWasVideo = false;

            DebugManager.Log("[AppManager] OnRecordingFailure");

            if (_waterMarkGO != null)
            {
                _waterMarkGO.SetActive(false);
            }

            if (_workingUI != null)
            {
                _workingUI.EnablePanel(false);
            }

            if (_recordingDurationImages != null && _recordingDurationImages.Length > 0)
            {
                foreach (Image recFillImg in _recordingDurationImages)
                {
                    recFillImg.fillAmount = 0f;
                }
            }

            LockScreenOrientation(false);

            HideUI(false);


            // Display a failure message
            ShowMessage(new Message("Recording Failed", "Please try recording again.", "OK", string.Empty, () => { SetUIMode(UIMode.Unknown); }, null));
        }

        internal void OnPrepareForStartRecording(bool hideUI)
        {
            DebugManager.Log("[AppManager] OnPrepareForStartRecording: hideUI: " + hideUI);

            // Show the Watermark Graphic
            if (_waterMarkGO != null)
            {
                _waterMarkGO.SetActive(true);
            }

            // Record Tracker snapshot
            _capturedTrackables = targetTracker.TrackedTrackables;

            // Toggle trackable GO's to capture modes.
            foreach (var trackable in _capturedTrackables)
            {
                trackable.ApplyOverrides("on_captured");
            }

            if (_recordingDurationImages != null && _recordingDurationImages.Length > 0)
            {
                foreach (Image recFillImg in _recordingDurationImages)
                {
                    recFillImg.fillAmount = 0f;
                }
            }

            // Lock Screen Orientation when recording
            LockScreenOrientation(true);

            // Hide the UI to avoid having empty space windows in the record
            HideUI(hideUI);
        }


        internal void OnPrepareForStopRecording(bool hideUI)
        {
            DebugManager.Log("[AppManager] OnPrepareForStopRecording: hideUI: " + hideUI);

            if (_waterMarkGO != null)
            {
                _waterMarkGO.SetActive(false);
            }

            if (_workingUI != null)
            {
                _workingUI.EnablePanel(true);
            }

            if (_recordingDurationImages != null && _recordingDurationImages.Length > 0)
            {
                foreach (Image recFillImg in _recordingDurationImages)
                {
                    recFillImg.fillAmount = 0f;
                }
            }
        }

        internal void OnRecordingStarted()
        {
            DebugManager.Log("[AppManager] OnRecordingStarted");


            // Play the Recording Started Sound
            if (videoRecorder.IsRecordingRequested)
            {
                if (_recordingStartedSound != null && _audioSource != null)
                {
                    _audioSource.Stop();
                    _audioSource.clip = _recordingStartedSound;
                    _audioSource.Play();
                }
            }

            // Show the Hide Icon
            if (_stopRecordingImage != null)
                _stopRecordingImage.enabled = true;
        }

        internal void OnRecordingStopped(string videoUrl, float length)
        {
            DebugManager.Log("[AppManager] OnRecordingStopped: url: " + videoUrl);

            // Record Analytics Event
            RecordAnalyticsEvent("media", "video_recorded", cameraController.IsFrontFacingCamera ? "Front Camera" : "Back Camera");

            _lastVideoUrl = videoUrl;
            _lastRecordingWasVideo = true;

            // Play the Recording Stopped Sound
            if (videoRecorder.IsRecordingRequested)
            {
                if (_recordingStoppedSound != null && _audioSource != null)
                {
                    _audioSource.Stop();
                    _audioSource.clip = _recordingStoppedSound;
                    _audioSource.Play();
                }
            }

            if (_stopRecordingImage != null)
                _stopRecordingImage.enabled = false;

            if (_workingUI != null)
            {
                _workingUI.EnablePanel(false);
            }

            // Lock Screen Orientation when recording Off
            LockScreenOrientation(false);

            if (length < 1f)
            {
                DebugManager.LogWarning("[AppManager] Recording less than minimum length");
            }
            else
            {
                SetUIMode(UIMode.Review);

                // Enable the save button only for this video since its now able to be saved
                if (_saveToGalleryButton != null)
                {
                    _saveToGalleryButton.interactable = true;
                }
                if (_saveToGalleryButtonShadow != null)
                {
                    _saveToGalleryButtonShadow.enabled = true;
                }
            }
        }

        internal void OnRecordingProgress(float progress)
        {
            if (_recordingDurationImages != null && _recordingDurationImages.Length > 0)
            {
                foreach (Image recFillImg in _recordingDurationImages)
                {
                    recFillImg.fillAmount = progress;
                }
            }
        }

        //**  VIDEO PLAYER EVENT HANDLERS  **//

        internal void OnPlaybackReady(Texture2D screenshot)
        {
            DebugManager.Log("[AppManager] OnPlaybackReady");
        }

        internal void OnPlaybackStarted()
        {
            DebugManager.Log("[AppManager] OnPlaybackStarted");

            if (_workingUI != null)
            {
                _workingUI.EnablePanel(false);
            }

            if (_playbackToggle != null && !_playbackToggle.isOn)
            {
                _playbackToggle.isOn = true;
            }

            if (_uiMode != UIMode.Review)
            {
                SetUIMode(UIMode.Video);
            }
        }

        internal void OnPlaybackStopped()
        {
            DebugManager.Log("[AppManager] OnPlaybackStopped");

            if (_workingUI != null)
            {
                _workingUI.EnablePanel(false);
            }

            if (_playbackToggle != null && _playbackToggle.isOn)
            {
                _playbackToggle.isOn = false;
            }

            if (_prevUiMode != UIMode.Review)
            {
                SetUIMode(UIMode.Unknown);
            }
        }

        internal void OnPlaybackPaused()
        {

        }

        internal void OnPlaybackProgress(float progress)
        {

        }

        //**  VIDEO SHARER EVENT HANDLERS  **//

        internal void OnVideoSharingStarted()
        {
            if (_workingUI != null)
            {
                _workingUI.EnablePanel(true);
            }
        }

        internal void OnVideoSharingFinished()
        {
            // Record Analytics Event
            RecordAnalyticsEvent("social", "video_shared", "Generic Share");

            if (_workingUI != null)
            {
                _workingUI.EnablePanel(false);
            }
        }

        //**  RECORDER EVENT HANDLERS  **//

        internal void OnPrepareToTakePhoto()
        {
            // Show the Watermark Graphic
            if (_waterMarkGO != null)
            {
                _waterMarkGO.SetActive(true);
            }

            // Record Tracker snapshot
            _capturedTrackables = targetTracker.TrackedTrackables;

            // Toggle trackable GO's to capture modes.
            foreach (var trackable in _capturedTrackables)
            {
                trackable.ApplyOverrides("on_captured");
            }

            // Play the Camera Shutter Sound
            if (!videoRecorder.IsRecordingRequested)
            {
                if (_shutterSound != null && _audioSource != null)
                {
                    _audioSource.Stop();
                    _audioSource.clip = _shutterSound;
                    _audioSource.Play();
                }
            }
        }

        internal void OnPhotoTaken(Texture2D texture)
        {
            DebugManager.Log("[AppManager] OnPhotoTaken");

            RecordAnalyticsEvent("media", "image_recorded", cameraController.IsFrontFacingCamera ? "Front Camera" : "Back Camera");

            _lastPhoto = texture;
            foreach (ScaledRawImage thumbnail in _thumbnailImages)
            {
                if (thumbnail != null)
                {
                    thumbnail.texture = _lastPhoto;
                    thumbnail.SetAllDirty();
                }
            }

            //take a screenshot
            if (!videoRecorder.IsRecordingRequested)
            {
                _lastRecordingWasVideo = false;


                if (_recordingDurationImages != null && _recordingDurationImages.Length > 0)
                {
                    foreach (Image recFillImg in _recordingDurationImages)
                    {
                        recFillImg.fillAmount = 0f;
                    }
                }

                if (_waterMarkGO != null)
                {
                    _waterMarkGO.SetActive(false);
                }

                _showMediaControls = true;
                SetUIMode(UIMode.Review);

                // Enable the save button only for this photo when its done
                if (_saveToGalleryButton != null)
                {
                    _saveToGalleryButton.interactable = true;
                }
                if (_saveToGalleryButtonShadow != null)
                {
                    _saveToGalleryButtonShadow.enabled = true;
                }
            }
        }

        //**  IMAGE SHARER EVENT HANDLERS  **//

        internal void OnImageSharingStarted()
        {
            if (_workingUI != null)
            {
                _workingUI.EnablePanel(true);
            }
        }

        internal void OnImageSharingFinished()
        {
            // Record Analytics Event
            RecordAnalyticsEvent("social", "image_shared", "Generic Share");

            if (_workingUI != null)
            {
                _workingUI.EnablePanel(false);
            }
        }

        //**  TARGET TRACKER EVENT HANDLERS  **//

        internal void OnTrackerEnabled(bool enable)
        {
            // Refresh UI
            OnTrackerStateChanged();
        }

        internal void OnTrackerStateChanged()
        {
            DebugManager.Log("[AppManager] OnTrackerStateChanged");
            if (_searchingUI != null)
            {
                _searchingUI.EnablePanel(!targetTracker.IsTrackableEnabled);
            }
            if (_trackingUI != null)
            {
                _trackingUI.EnablePanel(targetTracker.IsTrackingTarget);
            }

            if (_pauseTrackingToggle != null && _pauseTrackingToggle.isOn != !targetTracker.IsTrackerEnabled)
            {
                _pauseTrackingToggle.isOn = !targetTracker.IsTrackerEnabled;
            }
        }

        internal void OnCollectionEnabled(CollectionInstance instance)
        {
        }

        internal void OnCollectionDisabled(CollectionInstance instance)
        {
        }

        internal void OnTrackableEnabled(TrackableInstance instance)
        {
            DebugManager.Log("[AppManager] OnTrackableEnabled: " + instance.target.Name);

            var dataForThisCollection = (DataStore.appData.referenceDict.ContainsKey(instance.target)) ? DataStore.appData.referenceDict[instance.target] : null;

            // Record Analytics Event
            RecordAnalyticsEvent("tracking", new Dictionary<string, string> {
                    { "item_id", instance.target.Name },
                    { "item_name", instance.target.PrettyName },
                    { "item_category",  dataForThisCollection == null ? "Unknown" : dataForThisCollection.PrettyName }
            });


            if (videoRecorder.IsRecordingVideo || imageRecorder.IsRecordingImage)
            {
                _capturedTrackables.Add(instance);
                instance.ApplyOverrides("on_captured");
            }

            if (_closedAugmentationButton != null && CenteredTrackable == null)
            {
                _closedAugmentationButton.gameObject.SetActive(false);
                _closedAugmentationButton.onClick.RemoveAllListeners();
            }

            if (_holodexLoaded)
            {
                UpdateHolodex(instance);
            }
        }

        internal void OnTrackableDisabled(TrackableInstance instance)
        {
            DebugManager.Log("[AppManager] OnTrackableDisabled: " + instance.target.Name);

            if (_closedAugmentationButton != null && CenteredTrackable == null)
            {
                _closedAugmentationButton.gameObject.SetActive(false);
                _closedAugmentationButton.onClick.RemoveAllListeners();
            }

            if (_holodexLoaded)
            {
                UpdateHolodex(instance);
            }
        }

        internal void OnTrackableCentered(TrackableInstance instance)
        {
            DebugManager.Log("[AppManager] OnTrackableCentered: " + instance.target.Name);

            if (_closedAugmentationButton != null)
            {
                _closedAugmentationButton.gameObject.SetActive(true);
                _closedAugmentationButton.onClick.RemoveAllListeners();
                _closedAugmentationButton.onClick.AddListener(() => instance.DisableTrackable());
            }
        }

        //**  CAMERA CONTROLLER EVENT HANDLERS  **//

        internal void OnCameraEnabled(bool enable)
        {
            // Refresh UI
            OnCameraStateChanged();
        }

        internal void OnCameraStateChanged()
        {
            DebugManager.Log("[AppManager] OnCameraStateChanged");
            if (_flashToggleGO != null)
            {
                _flashToggleGO.SetActive(cameraController.HasFlash && !cameraController.IsFrontFacingCamera);
            }
            if (_flashInstructionsGO != null)
            {
                _flashInstructionsGO.SetActive(cameraController.HasFlash && !cameraController.IsFrontFacingCamera);
            }
            if (_faceCamToggleGO != null)
            {
                _faceCamToggleGO.SetActive(cameraController.HasFrontCamera);
            }
            if (_faceCamInstructionsGO != null)
            {
                _faceCamInstructionsGO.SetActive(cameraController.HasFrontCamera);
            }

            if (_flashToggle != null && _flashToggle.isOn != cameraController.IsFlashTorchEnabled)
            {
                _flashToggle.isOn = cameraController.IsFlashTorchEnabled;
            }
            if (_faceCamToggle != null && _faceCamToggle.isOn != cameraController.IsFrontFacingCamera)
            {
                _faceCamToggle.isOn = cameraController.IsFrontFacingCamera;
            }
        }

        internal void OnCameraDirectionChanged(bool frontCamera)
        {
            DebugManager.Log("[AppManager] OnCameraDirectionChanged");

            // Flip the watermark if we changed cameras
            _waterMarkLogo.localScale = new Vector3(frontCamera ? -1 : 1, 1, 1);

            // disable the augmentation and alt buttons when switching cameras
            if (cameraController.IsFrontFacingCamera && _centeredTrackable != null)
                _centeredTrackable.DisableTrackable();
            
        }

        #region AnalyticsMethods
        public void RecordAnalyticsEvent(string eventName, string parameterName, string parameterValue)
        {
#if !UNITY_EDITOR
            if (DataStore.userAge >= 13)
            {
                if (analyticsStore != null)
                {
                    analyticsStore.RecordEvent(eventName, parameterName, parameterValue);
                }
            }
#endif
        }

        public void RecordAnalyticsEvent(string eventName, Dictionary<string, string> parameters)
        {
#if !UNITY_EDITOR
            if (DataStore.userAge >= 13)
            {
                if (analyticsStore != null)
                {
                    analyticsStore.RecordEvent(eventName, parameters);
                }
            }
#endif
        }

        #endregion // AnalyticsMethods

        Boolean IsLatestRevisionNewer(String currentRevision, String latestRevision)
        {
            if (currentRevision.Contains(".") && latestRevision.Contains("."))
            {
                Version current = new Version(currentRevision);
                Version latest = new Version(latestRevision);

                return latest > current;
            }

            return false;
        }

        //** EXPLICIT FUNCTIONS FOR TOGGLING UI PANELS INDIVIDUALLY **//
        private void EnablePanels(PanelController[] panels, bool enable, bool playTransition)
        {
            foreach (var panel in panels)
            {
                if (panel != null)
                {
                    if (playTransition)
                    {
                        panel.EnablePanel(enable);
                    }
                    else
                    {
                        panel.EnablePanel(enable, 0f);
                    }
                }
            }
        }

        //** OPTIONAL HOLODEX FIELDS **//

        [Space(10f, order = 0)]
        [Header("Prefabs")]
        public GameObject loadingPrefab;

        public GameObject arkitPrefab;

        public bool showHoloDex;

        [System.NonSerialized]
        public ITargetTracker targetTracker;
        [System.NonSerialized]
        public ICameraController cameraController;
        [System.NonSerialized]
        public IGalleryController galleryController;
        [System.NonSerialized]
        public IImageSharer imageSharer;
        [System.NonSerialized]
        public IImageRecorder imageRecorder;
        [System.NonSerialized]
        public IVideoSharer videoSharer;
        [System.NonSerialized]
        public IVideoRecorder videoRecorder;
        [System.NonSerialized]
        public IVideoPlayer mp4Player;
        [System.NonSerialized]
        public IVideoPlayer gifPlayer;
        [System.NonSerialized]
        public IAnalyticsStore analyticsStore;

        [System.NonSerialized]
        public ProgressBar progressBar;

        [SerializeField]
        AppMode _devMode = AppMode.Undefined;

        public AppMode DevMode
        {
            get { return _devMode; }
            set { SetAppMode(value); }
        }

        [Space(10f, order = 0)]
        [Header("Holodex")]
        [SerializeField]
        private Transform _collectionContainer;
        [SerializeField]
        private UIElement _collectionTemplate;
        [SerializeField]
        private UIElement _targetTemplate;
        [SerializeField]
        private Button _closedAugmentationButton;

        [Space(10f, order = 3)]
        [Header("UI Panels", order = 4)]
        [SerializeField]
        private PanelController _startupUI;
        [SerializeField]
        private PanelController _workingUI;
        [SerializeField]
        private PanelController _birthdateUI;
        [SerializeField]
        private PanelController _firstTimeUI;
        [SerializeField]
        private PanelController _holdToRecordPopupUI;
        [SerializeField]
        private PanelController _messageUI;
        [SerializeField]
        private PanelController _mainUI;
        [SerializeField]
        private PanelController _instructionsUI;
        [SerializeField]
        private PanelController _searchingUI;
        [SerializeField]
        private PanelController _trackingUI;
        [SerializeField]
        private PanelController _menuUI;
        [SerializeField]
        private PanelController _videoUI;

        [Space(10f, order = 3)]
        [Header("Development Mode", order = 4)]
        [SerializeField]
        private Text _devModeText;
        [SerializeField]
        private GameObject _devModeGO;
        [SerializeField]
        private GameObject _menuGO;

        [Space(10f, order = 5)]
        [Header("Media Controls UI", order = 6)]
        [SerializeField]
        private Toggle _playbackToggle;
        [SerializeField]
        private GameObject _closeMediaGO;
        [SerializeField]
        private GameObject _shareMediaGO;
        [SerializeField]
        private GameObject _saveMediaGO;
        [SerializeField]
        private GameObject _playPauseMediaGO;
        [SerializeField]
        private GameObject _muteMediaGO;

        [Space(10f, order = 5)]
        [Header("Media Surfaces UI", order = 6)]
        [SerializeField]
        private GameObject _mp4SurfaceGO;
        [SerializeField]
        private GameObject _gifSurfaceGO;
        [SerializeField]
        private GameObject _photoSurfaceGO;
        [SerializeField]
        private ScaledRawImage[] _thumbnailImages;

        [Space(10f, order = 5)]
        [Header("Camera Controls UI", order = 6)]
        [SerializeField]
        private Toggle _flashToggle;
        [SerializeField]
        private Toggle _faceCamToggle;
        [SerializeField]
        private Toggle _pauseTrackingToggle;
        [SerializeField]
        private GameObject _flashToggleGO;
        [SerializeField]
        private GameObject _faceCamToggleGO;

        [Space(10f, order = 5)]
        [Header("Instructions UI", order = 6)]
        [SerializeField]
        private GameObject _flashInstructionsGO;
        [SerializeField]
        private GameObject _faceCamInstructionsGO;
        [SerializeField]
        private GameObject _holdToRecordInstructionsGO;
        [SerializeField]
        private GameObject _recordModeInstructionsGO;
        [SerializeField]
        private DatePicker _birthDatePicker;

        [SerializeField]
        private Toggle _recordModeToggle;
        [SerializeField]
        private GameObject _recordModeToggleGO;
        [Space(10f, order = 5)]
        [Header("Record Button UI", order = 6)]
        [SerializeField]
        private bool _useHoldToRecordButton = true;
        [SerializeField]
        private GameObject _holdButtonGO;
        [SerializeField]
        private GameObject _videoButtonGO;
        [SerializeField]
        private GameObject _photoButtonGO;

        [Space(10f, order = 5)]
        [Header("Gallery UI", order = 6)]
        [SerializeField]
        private GameObject _galleryButtonGO;
        [SerializeField]
        private Button _saveToGalleryButton;

        [Space(10f, order = 5)]
        [Header("Recording UI", order = 6)]
        [SerializeField]
        private Image[] _recordingDurationImages;
        [SerializeField]
        private Image _stopRecordingImage;
        [SerializeField]
        private GameObject _waterMarkGO;
        [SerializeField]
        private Transform _waterMarkLogo;

        [Space(10f, order = 5)]
        [Header("Startup UI", order = 6)]
        [SerializeField]
        private Text _versionText;
        [SerializeField]
        private GameObject _startupProgressBarGO;
        [SerializeField]
        private Text _startupProgressBarText;
        [SerializeField]
        private Slider _startupProgressBarSlider;

        [Space(10f, order = 5)]
        [Header("Working UI", order = 6)]
        [SerializeField]
        private GameObject _workingProgressBarGO;
        [SerializeField]
        private Text _workingProgressBarText;
        [SerializeField]
        private Slider _workingProgressBarSlider;

        [Space(10f, order = 5)]
        [Header("Sounds", order = 6)]
        [SerializeField]
        private AudioClip _shutterSound;
        [SerializeField]
        private AudioClip _recordingStartedSound;
        [SerializeField]
        private AudioClip _recordingStoppedSound;

        // Path of the downloaded ConfigurationData file
        string _appDataFileName = "appdata";

        // Reference to our UIMode for checking which screen we're on
        UIMode _uiMode;
        UIMode _prevUiMode;
        MessageController _messageController;

        // Recording and Video Player
        bool _isVideoMode;
        bool _isVideoGif;
        bool _isAppStarted;
        bool _showFirstTimeUI;
        bool _showMediaControls;

        // Device Orientation
        DeviceOrientation _deviceOrientation = DeviceOrientation.Portrait;

        // Sound Recording
        AudioSource _audioSource;

        // Last recorded media
        bool _lastRecordingWasVideo;
        Texture2D _lastPhoto;
        string _lastVideoUrl;

        // Ref to Save to Gallery button's shadow for enabling/disabling with button state
        Shadow _saveToGalleryButtonShadow;

        // Debugging and Analytics
        int _launchCount;
        bool _didSeeFirstTimeInstructions;

        // Holodex collections are initialized
        bool _holodexLoaded;

        // Save trackables
        List<TrackableInstance> _capturedTrackables = new List<TrackableInstance>();
        TrackableInstance _centeredTrackable;
        public TrackableInstance  CenteredTrackable
        {
            get { return _centeredTrackable;}
            set { _centeredTrackable = value; }
        }

        // Camera manager
        public bool IsTrackerEnabled { get { return targetTracker.IsTrackerEnabled; } }
        public bool IsTrackingTarget { get { return targetTracker.IsTrackingTarget; } }
        public bool IsAutofocusEnabled { get { return cameraController.IsAutofocusEnabled; } }
        public bool IsCameraEnabled { get { return cameraController.IsCameraEnabled; } }
        public bool IsFlashTorchEnabled { get { return cameraController.IsFlashTorchEnabled; } }
        public bool IsFrontFacingCamera { get { return cameraController.IsFrontFacingCamera; } }

        //**  TargetTracker Helper Methods  **//

        public TrackableInstance GetTrackableInstance(GameObject trackableGO)
        {
            return targetTracker.GetTrackableInstance(trackableGO);
        }

        public TrackableInstance GetTrackableInstance(string trackableName)
        {
            return targetTracker.GetTrackableInstance(trackableName);
        }

        // Video positioning
        Vector2 _windowedVideoOffsetMin;
        Vector2 _windowedVideoOffsetMax;
    }
}
