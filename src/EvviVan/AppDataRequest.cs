/*
 * Loads the app configuration XML in stages. The baked copy in streaming assets is read first, and
 * if it does not parse the request fails. When the network is reachable a live copy is then
 * downloaded; otherwise, or when that download fails, the copy saved under the persistent data
 * path is read instead, and a fresh download is written back to that path. The live or saved data
 * becomes the result, with each collection's and bundle's BakedFileVersion copied from the baked
 * entry of the same name. `_xmlText` carries state between the two methods: each
 * `DownloadOrReadTextAtUrl` call clears and refills it, and `HandleRequest` reads it after
 * yielding on that call.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace EvviVan 
{
    public class AppDataRequest : Request<AppData> 
    {
        protected string _fileName;
        protected string _xmlText;
        protected bool _firstTry = true;

        /// <summary>AppDataRequest loads the appdata.xml from either a predownloaded file at dataPath, or from the server 
        /// at serverDataPath (and then writes that file to disk).</summary>
        /// <param name="fileName">The xml file name (appData.xml)</param>
        /// <param name="timeOut"></param>
        /// <param name="blocking"></param>
        /// <param name="forced"></param>
        public AppDataRequest(string fileName, float timeOut = 4f, bool blocking = true, bool forced = false) : base(timeOut, blocking, forced)
        {
            _fileName = fileName;
            // `ProgressBar.UpdateProgress` uses `_size` as this request's weight, summing progress
            // times size across requests.
            _size = 4096; //garbage estimating the size, should be right in the magnitude but unsure cause this file is being compressed by gzip from the server (after 6mb download)
        }
        protected override IEnumerator HandleRequest()
        {
            AppData bakedData = null;
            AppData appData = null;

            // Drops any directory and extension and re-adds ".xml", so "config/appData.txt"
            // becomes "appData.xml". The same name is used for the baked, remote and saved paths.
            var fileNameWithExtension = string.Format("{0}.xml", Path.GetFileNameWithoutExtension(_fileName));
            var bakedUrl = Path.Combine(Application.streamingAssetsPath, fileNameWithExtension);

            DebugManager.Log("[AppDataRequest] Loading Baked AppData at: " + bakedUrl);
            // On platforms where the streaming assets path is a URL containing "://", this goes
            // through a WWW request; otherwise an existing file is read directly without yielding.
            yield return DownloadOrReadTextAtUrl(bakedUrl);

            // Parses the `_xmlText` that was filled by the call just awaited.
            bakedData = AppData.LoadFromXML(_xmlText);

            if (bakedData != null) 
            {
                // DataStore is loaded with the baked configuration before the remote step, so it
                // already holds usable data if the later steps fail.
                DataStore.InitializeAppData(bakedData);
            }
            else 
            {
                SetError("[AppDataRequest] Loading Baked AppData Failed.");
                yield break;
            }

            //start live-update download and if not available try saved datapath version

            if (Application.internetReachability != NetworkReachability.NotReachable) 
            {
                string remoteUrl = Path.Combine(DataStore.serverUrl, fileNameWithExtension);

                // Passing true uses `HttpRequest`. If that fails, `DownloadOrReadTextAtUrl` waits
                // one second and tries once more with a WWW request.
                yield return DownloadOrReadTextAtUrl(remoteUrl, true);
                // Empty text means both the HTTP attempt and the WWW retry failed.
                if (!string.IsNullOrEmpty(_xmlText)) 
                {
                    appData = AppData.LoadFromXML(_xmlText);
                }
            } 
            else 
            {
                DebugManager.LogError("[AppDataRequest] Could not Download AppData. Will load local saved version. " + Path.Combine(DataStore.serverUrl, fileNameWithExtension));
            }

            #region LOAD SAVED VERSION IF APP DATA DOWNLOAD FAILED

            // The same path serves as the offline fallback source and as the place where a fresh
            // download is saved.
            string savedUrl = Path.Combine(Application.persistentDataPath, fileNameWithExtension);
            if (appData == null) 
            {
                yield return DownloadOrReadTextAtUrl(savedUrl);
                if (!string.IsNullOrEmpty(_xmlText)) 
                {
                    appData = AppData.LoadFromXML(_xmlText);
                }
                SetError("Failed To Download AppData.");
            }
            else 
            {
                // Stores the downloaded configuration so a later offline start can read it at the
                // fallback step above.
                appData.SaveXML(savedUrl);
            }

            #endregion;

            if (appData == null && bakedData == null) 
            {
                SetError("Failed To Load AppData.");
            }
            else
            {
                //IMPORTANT: Live AppData overrides BAKE! everything but the bundle and collection names are ignored from bake data
                if (appData != null) 
                {
                    // The live or saved configuration replaces the baked one already in DataStore.
                    DataStore.InitializeAppData(appData);
                }

                //IMPORTANT: combine collection bundle FILE versions from bake onto live configuration
                if (bakedData != null) 
                {
                    if (appData == null) 
                    {
                        appData = bakedData;
                    }

                    // Example: a live collection "X" with FileVersion 5 whose baked entry has
                    // FileVersion 3 gets BakedFileVersion 3. Entries with no baked counterpart
                    // keep their BakedFileVersion. When appData is the baked data itself, each
                    // entry gets its own FileVersion.
                    foreach (var collection in appData.Collections) 
                    {
                        CollectionData bakedCollection = null;
                        bakedData.collectionDict.TryGetValue(collection.Name, out bakedCollection);

                        if (bakedCollection == null) continue;
                        collection.BakedFileVersion = bakedCollection.FileVersion;
                    }

                    foreach (var bundle in appData.Bundles) 
                    {
                        BundleDefinition bakedBundle = null;
                        bakedData.bundleDict.TryGetValue(bundle.Name, out bakedBundle);

                        if (bakedBundle == null) continue;
                        bundle.BakedFileVersion = bakedBundle.FileVersion;
                    }
                }

                SetResult(appData);
            }
        }
        /// <summary>
        /// Clears `_xmlText` and refills it from either a local file or a web request. Web progress
        /// is mapped onto half a step above the progress held at entry. For example, with 0.2 at
        /// entry and the request at 0.6, progress reads 0.5. A failed UniWeb attempt is retried
        /// once through WWW after a one-second wait. A failed WWW attempt or a failed file read
        /// leaves `_xmlText` empty.
        /// </summary>
        protected IEnumerator DownloadOrReadTextAtUrl(string url, bool useUniWeb = false)
        {
            // Nothing reads this value.
            _firstTry = true;
            // Captured once so progress from each stage continues from where the previous stage
            // left it.
            float startProgress = _progress;
            _xmlText = string.Empty;

            // A path without "://" is read straight from disk only if it exists. Anything else,
            // including a plain path to a missing file, is handed to the request branch.
            if (!url.Contains("://") && File.Exists(url)) 
            {
                try 
                {
                    _xmlText = File.ReadAllText(url);
                }
                catch (System.Exception e) 
                {
                    DebugManager.LogError("[AppDataRequest] Reading AppData Failed. exception: " + e.Message);
                }
            }
            else 
            {
                // The cast gives the conditional operator a common type for its two request
                // classes.
                IRequest request = useUniWeb ? new HttpRequest(url, _timeOut) : (IRequest) new WWWRequest(url, false, _timeOut);
                while (!request.isDone) 
                {
                    SetProgress(startProgress + request.progress * 0.5f);
                    yield return null;
                }
                
                if (request.succeeded) 
                {
                    _xmlText = useUniWeb ? ((HttpRequest)request).result.response.Text : ((WWWRequest)request).result.text;
                }
                else if (useUniWeb) 
                {
                    yield return new WaitForSeconds(1f);
                    // The nested call clears and sets `_xmlText` itself. Its default false
                    // argument stops further retries.
                    yield return DownloadOrReadTextAtUrl(url);
                }
                request.Dispose();
            }
        }
        protected override void SetResult(AppData value) 
        {
            DebugManager.Log("[AppDataRequest] Success: " + _fileName);
            base.SetResult(value);
        }
        /// <summary>
        /// When a result is already set, every collection and bundle is marked as baked at its
        /// current FileVersion. The bundle and dataset requests treat a local version at or above
        /// FileVersion as current and load locally without downloading.
        /// </summary>
        protected override void SetError(string value) 
        {
            DebugManager.LogError("[AppDataRequest] Failed. error: " + value);

            if(_result != null)
            {
                foreach (var collection in _result.Collections)
                {
                    collection.BakedFileVersion = collection.FileVersion;
                }
                foreach (var bundle in _result.Bundles)
                {
                    bundle.BakedFileVersion = bundle.FileVersion;
                }
            }

            base.SetError(value);
        }
    }
}
