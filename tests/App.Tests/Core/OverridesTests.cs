/*
 * Tests reading overrides from bare XML fragments or full documents, saving and reloading them,
 * and fetching remote overrides from a local TestServer and applying them. Each test gets fresh
 * paths, and Dispose stops the server and clears app data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EvviVan;
using UnityEngine;
using Xunit;

namespace App.Tests.Core
{
    [Collection("Engine")]
    public class OverridesTests : IDisposable
    {
        readonly TestServer _server = new TestServer();
        public OverridesTests() { Engine.FreshPaths(); }
        public void Dispose() { _server.Dispose(); DataStore.appData = null; }

        /// <summary>
        /// A byte-order mark and whitespace before bare Override elements are accepted, and so is
        /// an overrides root after an XML declaration. Empty or cut-off text gives null. An
        /// override without execution_time reads as on_first_load.
        /// </summary>
        [Theory]
        [InlineData("\uFEFF <Override override_type=\"a\" /><Override override_type=\"b\" execution_time=\"on_enabled\" />", 2)]
        [InlineData("<?xml version=\"1.0\"?><overrides><Override override_type=\"a\" /></overrides>", 1)]
        [InlineData("", -1)]
        [InlineData("<Override override_type=", -1)]
        public void LoadOverridesXmlReadsFragmentsAndDocuments(string xml, int count)
        {
            List<Override> list = AppData.LoadOverridesXML(xml);
            if (count < 0) { Assert.Null(list); return; }
            Assert.Equal(count, list.Count);
            Assert.Equal("a", list[0].OverrideType);
            Assert.Equal("on_first_load", list[0].ExecutionTime);
        }

        [Fact]
        public void SaveOverridesXmlLoadsBack()
        {
            string path = Path.Combine(HostSettings.persistentDataPath, "overrides.xml");
            // Type, value, delay and the one-time flag must all survive the save and reload.
            var saved = new List<Override> { new Override { OverrideType = "set_lerp_rate", PropertyValue = "5", Delay = 1.5f, OneTime = true } };
            new AppData().SaveOverridesXML(path, saved);
            Override o = AppData.LoadOverridesXML(File.ReadAllText(path))[0];
            Assert.Equal(("set_lerp_rate", "5", 1.5f, true), (o.OverrideType, o.PropertyValue, o.Delay, o.OneTime));
        }

        /// <summary>
        /// The argument's path is relative to pub/ on server_url and is followed by a comma and a
        /// number. The fetched set_player_pref_string override must write remote_override as
        /// applied. The TrackableInstance is disabled and given a target named dragon before the
        /// controller is added. The object is destroyed in finally, so a failure does not leave it
        /// in the scene.
        /// </summary>
        [Fact]
        public void RemoteOverridesAreFetchedAndApplied()
        {
            DataStore.appData = new AppData();
            PlayerPrefs.SetString("server_url", _server.Url);
            _server.Put("pub/overrides/dragon.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?><overrides>" +
                "<Override override_type=\"set_player_pref_string\" property_name=\"remote_override\" property_value=\"applied\" /></overrides>");
            var go = new GameObject("dragon");
            var trackable = go.AddComponent<TrackableInstance>();
            trackable.enabled = false;
            trackable.target = new TargetData { Name = "dragon" };
            var controller = go.AddComponent<AugmentationController>();
            try
            {
                controller.GetRemoteOverrides("overrides/dragon.xml, 42");
                Assert.True(Engine.RunUntil(() => PlayerPrefs.GetString("remote_override") == "applied"));
            }
            finally { UnityEngine.Object.Destroy(go); }
        }
    }
}
