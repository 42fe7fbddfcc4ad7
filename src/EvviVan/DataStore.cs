/*
 * Central static store for app settings. It holds a scene component that is found or created on
 * demand, plus many static getters that read PlayerPrefs and fall back to the Settings of the
 * current AppData. Most getters read appData.Settings and so need InitializeAppData to have run
 * first. That method sets appData, copies the settings into PlayerPrefs, applies startup overrides
 * and creates a TrackableInstance for top-level augmentations. The rest builds server,
 * streaming-asset and save paths from the server URL, the dev tag and the platform name, and works
 * out the user's age from a saved birth date.
 */
using System;
using System.IO;
using UnityEngine;

namespace EvviVan
{
    public class DataStore : MonoBehaviour
    {
        /// <summary>
        /// A destroyed component compares equal to null under Unity's overloaded operator, so
        /// Instance then looks it up again.
        /// </summary>
        static DataStore             _instance;
        /// <summary>
        /// Set by InitializeAppData and null until then; most getters below read through it.
        /// </summary>
        public static AppData        appData;

        [HeaderAttribute ("AWS Settings"), SpaceAttribute (10, order = 0)]
        public string                IdentityPoolId           = "IDENTITY_POOL_ID";
        public string                S3BucketName             = "BucketName";
        public string                AnalyticsAppId           = "AppId";
        public string                CognitoIdentityRegion    = "us-east-1";
        public string                AnalyticsRegion          = "us-east-1";

        public static DataStore      Instance
        {
            get
            {
                // Looks for an existing DataStore among loaded objects first, and creates a new
                // "[DataStore]" object only if none is found.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<DataStore>();
                    if (_instance == null)
                    {
                        var store = new GameObject();
                        store.name = "[DataStore]";
                        _instance = store.AddComponent<DataStore>();
                    }
                }
                return _instance;
            }
        }

        static Transform _cameraCenteredTransform = null;

        public static Transform cameraCenteredTransform
        {
            get
            {
                // Created once on first read and parented to the main camera, so it moves and
                // turns with it; a main camera must exist at that moment.
                if (_cameraCenteredTransform == null)
                {
                    var centeredGO = new GameObject ("Camera Centered Position");
                    // Place the target 4 meters in front of the camera, slightly below, and tilt it up 15 degrees
                    _cameraCenteredTransform = centeredGO.transform;
                    _cameraCenteredTransform.SetParent (Camera.main.transform);
                    _cameraCenteredTransform.localPosition = new Vector3 (0, -0.4f, 4.0f);
                    _cameraCenteredTransform.localEulerAngles = new Vector3 (-15.0f, 0.0f, 0.0f);
                }
                return _cameraCenteredTransform;
            }
        }

        public static int            userAge
        {
            get
            {
                // Whole years from the saved birth date to today, computed by Years.
                return Years (birthDate, DateTime.Today);
            }
        }

        public static DateTime       birthDate
        {
            // Parses the saved "birth_date" string with the current culture; with nothing saved it
            // falls back to today, so userAge reads 0.
            get { return DateTime.Parse (PlayerPrefs.GetString ("birth_date", DateTime.Today.ToString ())); }
        }

        /// <summary>
        /// Last computed limit; -1 until maxAugmentations has been read while app data is set.
        /// </summary>
        private static int           _maxAugmentations = -1;

        public static int            maxAugmentations
        {
            get
            {
                // Worked out on each read from the current app data and prefs.
                if (appData != null) 
                {
                    var mem = SystemInfo.systemMemorySize;
                    // A saved "max_augmentations" preference takes precedence over the app data
                    // setting.
                    var max = PlayerPrefs.GetInt ("max_augmentations", appData.Settings.maxAugmentations);
                    // Scales the base limit by system memory in megabytes: under 512 keeps it,
                    // under 1024 doubles it, under 2048 quadruples it, and anything larger
                    // multiplies it by eight. For example, a base of 3 on a 1500 MB device gives
                    // 12.
                    if (mem < 512) 
                    {
                        _maxAugmentations = max;
                    }
                    else if (mem < 1024) 
                    {
                        _maxAugmentations = 2 * max;
                    }
                    else if (mem < 2048) 
                    {
                        _maxAugmentations = 4 * max;
                    }
                    else 
                    {
                        _maxAugmentations = 8 * max;
                    }
                }
                // Before app data is set, this returns 8.
                return appData == null ? 8 : _maxAugmentations;
            }
        }

        public static int            maxRequests
        {
            // Defaults to 15 when unset; InitializeAppData writes 15 back over any earlier value.
            get { return PlayerPrefs.GetInt ("max_requests", 15); }
            set { PlayerPrefs.SetInt ("max_requests", value); }
        }

        public static string         minAppVersion
        {
            get { return PlayerPrefs.GetString ("min_app_version", appData.Settings.minAppVersion); }
        }

        public static string         serverUrl
        {
            // The dev tag is appended as a path segment, so every URL built from this one lands
            // under "dev/" or "pub/" unless a "dev_tag" preference is saved.
            get { return Path.Combine (PlayerPrefs.GetString ("server_url", appData.Settings.serverUrl), devTag); }
        }

        public static string         localUrl
        {
            // The jar:file form ending in "!/assets/" is how Unity addresses streaming assets
            // packed inside an Android APK; streamingAssetsPath builds the same string.
            get { return "jar:file://" + Application.dataPath + "!/assets/"; }
        }

        public static string         devTag
        {
            // Debug builds default to "dev/" and release builds to "pub/".
            get { return PlayerPrefs.GetString ("dev_tag", Debug.isDebugBuild ? "dev/" : "pub/"); }
        }

        public static string         appText
        {
            // Unlike most text getters, this default is a fixed string rather than an app data
            // setting.
            get { return PlayerPrefs.GetString ("app_text_android", "Go to the Google Play store to get the latest version and leave a good review."); }
        }

        public static string         appUrl
        {
            get { return PlayerPrefs.GetString ("app_url_android", appData.Settings.playStoreUrl); }
        }

        public static string         startupFailureTitle
        {
            // When appData is unset, this getter and the next one fall back to the settings of a
            // new AppData instead of reading through a null appData.
            get { return PlayerPrefs.GetString ("startup_failure_title", (appData ?? new AppData ()).Settings.startupFailureTitle); }
        }

        public static string         startupFailureText
        {
            get { return PlayerPrefs.GetString ("startup_failure_text", (appData ?? new AppData ()).Settings.startupFailureText); }
        }

        public static string         noInternetTitle
        {
            get { return PlayerPrefs.GetString ("no_internet_title", appData.Settings.noInternetTitle); }
        }

        public static string         noInternetText
        {
            get { return PlayerPrefs.GetString ("no_internet_text", appData.Settings.noInternetText); }
        }

        public static string         newVersionTitle
        {
            get { return PlayerPrefs.GetString ("new_version_title", appData.Settings.newVersionTitle); }
        }

        public static string         newVersionText
        {
            get { return PlayerPrefs.GetString ("new_version_text", appData.Settings.newVersionText); }
        }

        public static string         supportTitle
        {
            get { return PlayerPrefs.GetString ("support_title", appData.Settings.supportTitle); }
        }

        public static string         supportText
        {
            // The saved text is a format string whose {0} placeholder is filled with supportUrl.
            get { return string.Format (PlayerPrefs.GetString ("support_text", appData.Settings.supportText), supportUrl); }
        }

        public static string         supportUrl
        {
            get 
            {
                var url = PlayerPrefs.GetString ("support_url", appData.Settings.supportUrl);
                return url.Contains("://") ? url : string.Format ("http://{0}", url);
            }
        }

        public static string         sampleTitle
        {
            get { return PlayerPrefs.GetString ("sample_title", appData.Settings.sampleTitle); }
        }

        public static string         sampleText
        {
            // Any {0} in the saved text becomes the product name exactly as shown.
            get { return string.Format (PlayerPrefs.GetString ("sample_text", appData.Settings.sampleText), Application.productName); }
        }

        public static string         sampleUrl
        {
            get 
            {
                var url = PlayerPrefs.GetString ("sample_url", appData.Settings.sampleUrl);
                // An absolute URL is kept as it is; anything else is treated as relative to
                // serverUrl, so it also picks up the dev tag.
                return url.Contains("://") ? url : Path.Combine (serverUrl, url);
            }
        }

        public static string         shareTitle
        {
            // Fills {0} with the product name with its spaces removed, the same as shareText does.
            get { return string.Format (PlayerPrefs.GetString ("share_title", appData.Settings.shareTitle), Application.productName.Replace (" ", string.Empty)); }
        }

        public static string         shareText
        {
            get { return string.Format (PlayerPrefs.GetString ("share_text", appData.Settings.shareText), Application.productName.Replace (" ", string.Empty)); }
        }

        public static string         startupVideoUrl
        {
            get { return PlayerPrefs.GetString ("startup_video_url", appData.Settings.startupVideoUrl); }
         }

        public static string         whileGettingAppData
        {
            // Like the next four getters, returns a fixed default text unless a preference under
            // its key is saved.
            get { return PlayerPrefs.GetString ("while_getting_appdata", "CHECK FOR UPDATES"); }
        }

        public static string         whileLoadingVideo
        {
            get { return PlayerPrefs.GetString ("while_loading_video", "STARTING VIDEO"); }
        }
        
        public static string         whileWatchingVideo
        {
            get { return PlayerPrefs.GetString ("while_watching_video", "TAP TO SKIP VIDEO"); }
        }
        
        public static string         whileLoadingDataSets
        {
            get { return PlayerPrefs.GetString ("while_loading_datasets", "LOADING CONTENT"); }
        }

        public static string         whileLoadingBundles
        {
            get { return PlayerPrefs.GetString ("while_loading_bundles", "UPDATING CONTENT"); }
        }

        /// <summary>
        /// Overwrites all saved values with the new settings; app data without settings keeps the
        /// saved values.
        /// </summary>
        public static void           InitializeAppData (AppData appData)
        {
            // Stored before anything else, so later getters can read through it even when the
            // method returns early below.
            DataStore.appData = appData;
            // App data without settings only replaces appData and leaves every saved preference as
            // it was.
            if (appData.Settings == null) 
            {
                return;
            }
            // Resets the request limit to 15 on each initialization instead of taking a value from
            // the settings.
            PlayerPrefs.SetInt ("max_requests",     15);
            PlayerPrefs.SetString ("min_app_version", appData.Settings.minAppVersion);
            PlayerPrefs.SetString ("server_url",      appData.Settings.serverUrl);
            PlayerPrefs.SetString ("app_text_ios",    appData.Settings.appTextIOS);
            PlayerPrefs.SetString ("app_url_ios",     appData.Settings.appStoreUrl);
            PlayerPrefs.SetString ("app_text_android", appData.Settings.appTextAndroid);
            PlayerPrefs.SetString ("app_url_android",  appData.Settings.playStoreUrl);
            PlayerPrefs.SetString ("startup_failure_title",  appData.Settings.startupFailureTitle);
            PlayerPrefs.SetString ("startup_failure_text",   appData.Settings.startupFailureText);
            PlayerPrefs.SetString ("no_internet_title",  appData.Settings.noInternetTitle);
            PlayerPrefs.SetString ("no_internet_text",   appData.Settings.noInternetText);
            PlayerPrefs.SetString ("new_version_title",  appData.Settings.newVersionTitle);
            PlayerPrefs.SetString ("new_version_text",   appData.Settings.newVersionText);
            PlayerPrefs.SetString ("support_title",  appData.Settings.supportTitle);
            PlayerPrefs.SetString ("support_text",   appData.Settings.supportText);
            PlayerPrefs.SetString ("support_url",    appData.Settings.supportUrl);
            PlayerPrefs.SetString ("sample_title", appData.Settings.sampleTitle);
            PlayerPrefs.SetString ("sample_text", appData.Settings.sampleText);
            PlayerPrefs.SetString ("sample_url",  appData.Settings.sampleUrl);
            PlayerPrefs.SetString ("share_title", appData.Settings.shareTitle);
            PlayerPrefs.SetString ("share_text",  appData.Settings.shareText);
            PlayerPrefs.SetString ("startup_video_url",  appData.Settings.startupVideoUrl);
            if (appData.Settings != null) 
            {
                if (appData.Settings.Overrides != null) 
                {
                    foreach (var over in appData.Settings.Overrides) 
                    {
                        // Overrides already marked as applying are skipped, so one in progress is
                        // not started again.
                        if (!over.isApplying) 
                        {
                            AugmentationController.ApplyOverride (over);
                        }
                    }
                }
                if (appData.Settings.Augmentations != null) 
                {
                    // Top-level augmentations get their own object named after the settings. Its
                    // TrackableInstance is initialized, then has its "on_startup" overrides
                    // applied, then loads its bundles, in that order.
                    var go = new GameObject (appData.Settings.Name);
                    var ti = go.AddComponent <TrackableInstance>();
                    ti.Initialize (null, appData.Settings, null, null, null, null, null);
                    ti.ApplyOverrides ("on_startup");
                    ti.LoadAllBundles ();
                }
            }
        }

        public static int            Years (DateTime start, DateTime end)
        {
            int yearDifference = end.Year - start.Year;
            // If we haven't had the anniversary of the start in this year yet, 
            // we need to subtract 1 from the year difference
            int correction = (end.Month > start.Month || (end.Month == start.Month && end.Day >= start.Day)) ? 1 : 0;
            // Worked example: a start on day 15 of month 6 and an end on day 14 of month 6,
            // twenty-four calendar years later, gives 24 - 1 + 0 = 23.
            return yearDifference - 1 + correction;
        }

        public static string         platformName
        {
            get { return GetPlatformName (Application.platform); }
        }

        public static string         GetPlatformName (RuntimePlatform platform)
        {
            // Any platform not listed, such as the editor, maps to an empty string, which leaves
            // the platform segment of the bundle paths empty.
            switch (platform)
            {
                case RuntimePlatform.Android:       return "android";
                case RuntimePlatform.IPhonePlayer:  return "ios";
                case RuntimePlatform.WebGLPlayer:   return "webgl";
                case RuntimePlatform.WindowsPlayer: return "windows";
                case RuntimePlatform.OSXPlayer:     return "osx";
                default:                            return string.Empty;
            }
        }

        /// <summary>
        /// The path to the project root
        /// </summary>
        public static string pathToProjectRoot = "Assets";

        public static string         serverBundleUrl
        {
            // Built from serverUrl, then "bundles/", the platform name and a trailing slash.
            get { return Path.Combine (serverUrl, "bundles/" + platformName + "/"); }
        }

        public static string         serverDatasetUrl
        {
            get { return Path.Combine (serverUrl, "datasets/"); }
        }

        public static string         streamingAssetsPath
        {
            get { return "jar:file://" + Application.dataPath + "!/assets/"; }
        }
        
        public static string         bakedBundlePath
        {
            get { return Path.Combine (streamingAssetsPath, platformName + "/"); }
        }

        public static string         bakedDatasetPath
        {
            // Datasets shipped with the build sit in a "QCAR/" folder under streaming assets;
            // savedDatasetPath uses the same folder name under persistent data.
            get { return Path.Combine (streamingAssetsPath, "QCAR/"); }
        }

        public static string         savedDatasetPath
        {
            get { return Path.Combine(Application.persistentDataPath, "QCAR/"); }
        }
    }
}
