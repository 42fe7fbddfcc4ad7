/*
 * Obtains a GameObject from the asset bundle named by a bundle definition. The local version comes
 * from a PlayerPrefs key equal to the bundle name, or from BakedFileVersion when no key exists.
 * When the local version is older than FileVersion, the bundle is fetched from the server URL and
 * the new version is stored in PlayerPrefs. The baked bundle path is used when the local copy is
 * current or the download fails. With `_loadBundleAfterDownload` set, the first GameObject in the
 * loaded bundle becomes the result. When it is false, the request only fills Unity's cache and
 * sets neither result nor error; `Start` still marks it done. A failure resets the stored version
 * so the next attempt downloads again.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace EvviVan 
{
    public class AugmentationGORequest : Request<GameObject> 
    {
        protected BundleInstance _augmentation;
        private AssetBundle _bundle;
        public bool _loadBundleAfterDownload = true;

        /// <summary>Augmentation request loads a url of an augmentation with and downloads it plus updates cache. If there is
        /// a problem with downloading then it checks the saved augmentation for the bundle version.</summary>
        /// <param name="augmentation">Bundle instance whose bundle definition is downloaded or loaded from disk.</param>
        /// <param name="loadBundleWhenDownloaded"></param>
        /// <param name="timeOut"></param>
        /// <param name="blocking"></param>
        /// <param name="forced"></param>
        public AugmentationGORequest(BundleInstance augmentation, bool loadBundleWhenDownloaded = true, float timeOut = 30f, bool blocking = true, bool forced = false) : base(timeOut, blocking, forced) 
        {
            _augmentation = augmentation;
            _size = 1024 * 1024 * 4;//garbage estimation
        }

        protected override IEnumerator HandleRequest() 
        {
            BundleDefinition definition = _augmentation.bundle;
            // Example: with no key, BakedFileVersion 2 and FileVersion 3, localFileVersion is 2,
            // so loadLocal is false and a download starts.
            int localFileVersion = PlayerPrefs.HasKey(definition.Name) 
                ? PlayerPrefs.GetInt(definition.Name)
                : definition.BakedFileVersion;

            bool loadLocal = localFileVersion >= definition.FileVersion;

            if (!loadLocal) 
            {
                var remoteBundleUrl = Path.Combine(DataStore.serverBundleUrl, definition.Name);

                // When the bundle is not needed in memory, the download is skipped if Unity's
                // cache already holds this URL at this version.
                if (_loadBundleAfterDownload || !Caching.IsVersionCached(remoteBundleUrl, definition.FileVersion)) 
                {
                    var remoteRequest = new WWWRequest(remoteBundleUrl, definition.FileVersion, true, _timeOut);
                    while (!remoteRequest.isDone) 
                    {
                        SetProgress(remoteRequest.progress * 0.75f);
                        yield return null;
                    }

                    if (remoteRequest.succeeded) 
                    {
                        if (_loadBundleAfterDownload) 
                        {
                            _bundle = remoteRequest.result.assetBundle;
                        }

                        // The version is recorded only on success, so a failed download is
                        // attempted again on the next request.
                        PlayerPrefs.SetInt(definition.Name, definition.FileVersion);
                    }
                    else 
                    {
                        // A failed download falls back to the baked bundle, which is looked up
                        // with the older localFileVersion.
                        loadLocal = true;
                    }
                    remoteRequest.Dispose();
                }
            }

            if (loadLocal)
            {
                var localBundleUrl = Path.Combine(DataStore.bakedBundlePath, definition.Name);
                if(!localBundleUrl.Contains("://"))
                {
                    localBundleUrl = "file://" + localBundleUrl;
                }

                if (_loadBundleAfterDownload || !Caching.IsVersionCached(localBundleUrl, localFileVersion)) 
                {
                    var savedRequest = new WWWRequest(localBundleUrl, localFileVersion, true, _timeOut);
                    while (!savedRequest.isDone) 
                    {
                        SetProgress(savedRequest.progress * 0.75f);
                        yield return null;
                    }

                    if (savedRequest.succeeded && _loadBundleAfterDownload) 
                    {
                        _bundle = savedRequest.result.assetBundle;
                    }
                    savedRequest.Dispose();
                }
            }

            // Fetching takes the first 75% of progress and loading assets the remaining 25%. For
            // example, a load at 0.4 shows 0.4 × 0.25 + 0.75 = 0.85.
            SetProgress(0.75f);

            if (_loadBundleAfterDownload) 
            {
                if (_bundle == null)
                    SetError("[AugmentationGORequest] Bundle failed to download");

                else 
                {
                    //find gameobject augmentation
                    var loadRequest = _bundle.LoadAllAssetsAsync<GameObject>();
                    while (!loadRequest.isDone) 
                    {
                        SetProgress(loadRequest.progress * 0.25f + 0.75f);
                        yield return null;
                    }
                    SetProgress(1);

                    
                    if (loadRequest.allAssets != null && loadRequest.allAssets.Length > 0)
                    {
                        // Only the first loaded asset is used. It becomes null if that asset is
                        // not a GameObject.
                        SetResult(loadRequest.allAssets[0] as GameObject);
                    }

                    else 
                        SetError("[AugmentationGORequest] Failed to load bundle assets");
                }
            }
        }

        /// <summary>
        /// `Unload(false)` frees the bundle data while keeping already-loaded assets such as the
        /// result GameObject alive.
        /// </summary>
        public override void Dispose() {
            _augmentation = null;
            if (_bundle != null) {
                _bundle.Unload(false);
                Object.Destroy(_bundle);
                _bundle = null;
            }
            base.Dispose();
        }
        protected override void SetResult(GameObject value) 
        {
            DebugManager.Log("[AugmentationGORequest] Success Loading Bundle : " + _augmentation.bundle.Name + " version: " + _augmentation.bundle.FileVersion);
            base.SetResult(value);
        }
        protected override void SetError(string value) 
        {
            DebugManager.LogError("[AugmentationGORequest] Failed : " + _augmentation.bundle.Name + " error: " + value);

            // With BakedFileVersion at -1 and the PlayerPrefs key removed, the next local version
            // is -1. That forces a download whenever FileVersion is 0 or more.
            _augmentation.bundle.BakedFileVersion = -1;
            PlayerPrefs.DeleteKey(_augmentation.bundle.Name);

            base.SetError(value);
        }
    }
}
