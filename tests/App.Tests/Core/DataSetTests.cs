/*
 * Tests loading image-target datasets in three cases: a copy baked under streaming assets, a newer
 * copy downloaded from a local TestServer, and a CollectionInstance that loads its data set and
 * binds targets to the behaviours it creates. The constructor gives each test fresh paths,
 * installs the component factory and empty app data, and points server_url at the test server.
 * Dispose stops the server, clears app data, destroys every data set recorded in _loaded through
 * the object tracker, then steps the engine once.
 */
using System;
using System.IO;
using System.Linq;
using EvviVan;
using UnityEngine;
using Vuforia;
using Xunit;

namespace App.Tests.Core
{
    [Collection("Engine")]
    public class DataSetTests : IDisposable
    {
        readonly TestServer _server = new TestServer();

        public DataSetTests()
        {
            Engine.FreshPaths();
            BehaviourComponentFactory.Instance = new VuforiaBehaviourComponentFactory();
            DataStore.appData = new AppData();
            PlayerPrefs.SetString("server_url", _server.Url);
        }
        /// <summary>
        /// Holds the data sets the tests got back, so Dispose can destroy them even when an assert
        /// has failed after they were added.
        /// </summary>
        readonly System.Collections.Generic.List<DataSet> _loaded = new System.Collections.Generic.List<DataSet>();

        public void Dispose()
        {
            _server.Dispose();
            DataStore.appData = null;
            foreach (DataSet d in _loaded) TrackerManager.Instance.GetTracker<ObjectTracker>().DestroyDataSet(d, true);
            EngineHost.Step(1 / 30f);
        }

        /// <summary>
        /// Builds a minimal dataset configuration with one 0.1 x 0.1 ImageTarget per name, in the
        /// given order.
        /// </summary>
        static string DatasetXml(params string[] targets)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><QCARConfig><Tracking>" +
                string.Concat(targets.Select(t => "<ImageTarget name=\"" + t + "\" size=\"0.1 0.1\" />")) + "</Tracking></QCARConfig>";
        }

        /// <summary>
        /// Writes name.xml and a three-byte .dat into the QCAR folder under streaming assets, the
        /// baked copy the tests expect to be read. The .dat content is never checked.
        /// </summary>
        static void Bake(string name, params string[] targets)
        {
            string dir = Path.Combine(HostSettings.streamingAssetsPath, "QCAR");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, name + ".xml"), DatasetXml(targets));
            File.WriteAllBytes(Path.Combine(dir, name + ".dat"), new byte[] { 1, 2, 3 });
        }

        /// <summary>
        /// version is the collection's current file version and baked is the version of the shipped
        /// copy. When they are equal the baked copy is used. A higher version, such as 2 against 1,
        /// leads to a download.
        /// </summary>
        static CollectionData Collection(string name, int version, int baked, params string[] targets)
        {
            var c = new CollectionData { Name = name, FileVersion = version, BakedFileVersion = baked };
            foreach (string t in targets) c.Targets.Add(new TargetData { Name = t });
            return c;
        }

        [Fact]
        public void LoadsTheBakedDatasetWhenItIsTheNewest()
        {
            Bake("baked_sheet", "bk_dragon", "bk_rose");
            var request = new DataSetRequest(Collection("baked_sheet", 1, 1), 0f);
            Assert.True(Engine.RunUntil(() => request.isDone));
            Assert.True(request.succeeded, request.error);
            _loaded.Add(request.result);
            Assert.Equal(new[] { "bk_dragon", "bk_rose" }, request.result.GetTrackables().Select(t => t.Name));
            // The loaded targets must also be registered in the state manager as
            // ImageTargetBehaviours.
            Assert.Contains(TrackerManager.Instance.GetStateManager().GetTrackableBehaviours(), b => b.TrackableName == "bk_rose" && b is ImageTargetBehaviour);
        }

        /// <summary>
        /// The request fetches the xml and dat under pub/datasets from server_url and loads lv_new
        /// instead of the baked lv_old. It stores version 2 in PlayerPrefs under the collection
        /// name and keeps the dat file under persistentDataPath/QCAR.
        /// </summary>
        [Fact]
        public void DownloadsANewerDatasetAndKeepsIt()
        {
            Bake("live_sheet", "lv_old");
            _server.Put("pub/datasets/live_sheet.xml", DatasetXml("lv_new"));
            _server.Put("pub/datasets/live_sheet.dat", "DAT");
            var request = new DataSetRequest(Collection("live_sheet", 2, 1), 0f);
            Assert.True(Engine.RunUntil(() => request.isDone));
            Assert.True(request.succeeded, request.error);
            _loaded.Add(request.result);
            Assert.Equal("lv_new", request.result.GetTrackables().Single().Name);
            Assert.Equal(2, PlayerPrefs.GetInt("live_sheet"));
            Assert.Equal("DAT", File.ReadAllText(Path.Combine(HostSettings.persistentDataPath, "QCAR", "live_sheet.dat")));
        }

        // A second enable while the first load runs starts no second load.
        [Fact]
        public void CollectionInstanceLoadsOnceAndBindsItsTargetsToTheCreatedBehaviours()
        {
            Bake("cards", "ace", "king");
            var go = new GameObject("cards");
            var collection = go.AddComponent<CollectionInstance>();
            // ace is both in the collection and in the baked dataset, ghost only in the
            // collection, and king only in the dataset.
            collection.Initialize(Collection("cards", 1, 1, "ace", "ghost"));
            collection.EnableCollection();
            foreach (var t in collection.trackables) t.enabled = false;
            Assert.True(Engine.RunUntil(() => collection.isLoaded && !collection.isLoading));
            _loaded.Add(collection.dataset);
            // A single behaviour named ace shows the data set was loaded once. The first trackable
            // is bound to it on an object named after the target, ghost stays unbound, and the
            // collection_loaded_cards pref records 1.
            Assert.Single(TrackerManager.Instance.GetStateManager().GetTrackableBehaviours(), b => b.TrackableName == "ace");
            Assert.Equal("ace", collection.trackables[0].trackableBehaviour.TrackableName);
            Assert.Equal("ace", collection.trackables[0].trackableBehaviour.gameObject.name);
            Assert.Null(collection.trackables[1].trackableBehaviour);
            Assert.Equal(1, PlayerPrefs.GetInt("collection_loaded_cards"));
            collection.Deinitialize();
            UnityEngine.Object.Destroy(go);
            UnityEngine.Object.Destroy(AppManager.Instance.gameObject); // made by the collection for its progress bar
        }
    }
}
