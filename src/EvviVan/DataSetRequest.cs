/*
 * Loads the Vuforia target DataSet for a collection. The version check matches the bundle request:
 * the PlayerPrefs value stored under the collection name, defaulting to BakedFileVersion, is
 * compared with FileVersion. When it is older, the .xml and .dat files are downloaded in parallel
 * and both are written to the saved dataset path. The new version is recorded only if both writes
 * succeed. A DataSet is then created on the ObjectTracker and loaded from the saved pair if both
 * files exist, otherwise by collection name alone. A failure deletes the stored version key.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using Vuforia;

namespace EvviVan 
{
    public class DataSetRequest : Request<DataSet> {
        private CollectionData _collection;

        public DataSetRequest(CollectionData collection, float timeOut = 12f, bool blocking = true, bool forced = false) : base(timeOut, blocking, forced) 
        {
            _collection = collection;
            _size = 1024 * 512; //garbage estimation, should be absolute min actual
        }

        protected override IEnumerator HandleRequest() 
        {
            int localFileVersion = PlayerPrefs.GetInt(_collection.Name, _collection.BakedFileVersion);

            if (localFileVersion < _collection.FileVersion) 
            {
                DebugManager.Log("[DataSetRequest] Request Download for: " + _collection.Name + " local: " + localFileVersion + " latest: " + _collection.FileVersion);

                // The random query value makes each URL distinct, so cached copies are not reused.
                // Each `HttpRequest` registers itself with RequestManager in its constructor.
                HttpRequest xmlRequest = new HttpRequest(DataStore.serverDatasetUrl + _collection.Name + ".xml?t=" + UnityEngine.Random.value, _timeOut);
                HttpRequest datRequest = new HttpRequest(DataStore.serverDatasetUrl + _collection.Name + ".dat?t=" + UnityEngine.Random.value, _timeOut);
                while (!xmlRequest.isDone || !datRequest.isDone) 
                {
                    // `HttpRequest` never changes its size from the base default of 1, so this is
                    // the plain average. For example, xml at 1.0 and dat at 0.2 gives 0.6.
                    float downloadSize = (xmlRequest.progress * xmlRequest.size) + (datRequest.progress * datRequest.size);
                    float totalSize = xmlRequest.size + datRequest.size;
                    SetProgress(downloadSize / totalSize);
                    yield return null;
                }

                if (xmlRequest.succeeded && datRequest.succeeded) 
                {
                    // The collection name is appended to savedDatasetPath directly, so that path
                    // must end with a separator.
                    if(! Directory.Exists(DataStore.savedDatasetPath))
                    {
                        Directory.CreateDirectory(DataStore.savedDatasetPath);
                    }

                    bool success = true;

                    try 
                    {
                        File.WriteAllText(DataStore.savedDatasetPath + _collection.Name + ".xml", xmlRequest.result.response.Text);
                    }
                    catch (Exception e) 
                    {
                        DebugManager.LogError("[DataSetRequest] Error Writing Dataset XML: " + e);
                        success = false;
                    }

                    try 
                    {
                        File.WriteAllBytes(DataStore.savedDatasetPath + _collection.Name + ".dat", datRequest.result.response.Bytes);
                    }
                    catch (Exception e) 
                    {
                        DebugManager.LogError("[DataSetRequest] Error Writing Dataset DAT: " + e);
                        success = false;
                    }

                    // If either write failed, the old version stays stored and the next request
                    // downloads again.
                    if(success)
                    {
                        PlayerPrefs.SetInt(_collection.Name, _collection.FileVersion);
                    }
                } 
                else 
                {
                    // A failed download does not end the request. Loading still proceeds with
                    // whatever files are on disk or the name-only dataset.
                    DebugManager.LogError("[DataSetRequest] Download new DataSet Failed: " + xmlRequest.error + " : " +datRequest.error );
                }
                
                xmlRequest.Dispose();
                datRequest.Dispose();
            }

            ObjectTracker objectTracker = TrackerManager.Instance.GetTracker<ObjectTracker>();

            try 
            {                 
                DataSet dataSet = objectTracker.CreateDataSet();
                bool xmlExists = DoesLocalFileExist(DataStore.savedDatasetPath + _collection.Name + ".xml");
                bool datExists = DoesLocalFileExist(DataStore.savedDatasetPath + _collection.Name + ".dat");
                
                bool loaded = false;
                // The saved pair is used only when both files exist. A half-written pair falls
                // through to the name-only load.
                if (xmlExists && datExists)
                {
                    loaded = dataSet.Load(DataStore.savedDatasetPath + _collection.Name + ".xml", VuforiaUnity.StorageType.STORAGE_ABSOLUTE);
                }
                if (!loaded)
                {
                    // The name-only load is also the fallback when the saved pair exists but fails
                    // to load.
                    loaded = dataSet.Load(_collection.Name);
                }
                
                if (loaded) 
                {
                    SetResult(dataSet);
                }
                else 
                {
                    // Removes the unloaded DataSet from the tracker before the failure is
                    // reported.
                    objectTracker.DestroyDataSet(dataSet, false);
                    SetError("[DataSetRequest] Failed to load dataset: " + _collection.Name);
                }
            }
            catch (Exception e) 
            {
                SetError("[DataSetRequest] Failed to load dataset: " + _collection.Name + " try/catch exception: " + e.Message);
                
            }
        }
        protected override void SetResult(DataSet value) 
        {
            DebugManager.Log("[DataSetRequest] Success Loading: " + _collection.Name + " version: " + _collection.FileVersion);
            base.SetResult(value);
        }
        protected override void SetError(string value) 
        {
            DebugManager.LogError("[DataSetRequest] Failed : " + _collection.Name + " error: " + value);
            // Deleting the key makes the next request compare BakedFileVersion with FileVersion
            // again.
            PlayerPrefs.DeleteKey(_collection.Name);
            base.SetError(value);
        }
    }
}
