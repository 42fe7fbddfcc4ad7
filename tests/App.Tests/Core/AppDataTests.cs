/*
 * Loads a fixed app-data XML string and checks how the loader links references by name. It also
 * checks that saving and reloading gives identical text, that a bundle's file version follows the
 * platform, and that unreadable text gives null. AssertLinked holds the linking checks, so the
 * direct load and the round trip must link the same way.
 */
using System.IO;
using EvviVan;
using UnityEngine;
using Xunit;

namespace App.Tests.Core
{
    [Collection("Engine")]
    public class AppDataTests
    {
        /// <summary>
        /// Includes text before the root tag, two bundles with the same name, a template, a nested
        /// augmentation group and a reference to an unknown bundle. The loader has to skip the
        /// leading text and still parse the rest.
        /// </summary>
        const string Xml = "junk before the tag <AppData xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">" +
            "<settings server_url=\"http://h\" max_augmentations=\"2\" />" +
            "<bundles><bundle name=\"dragon\" version_android=\"3\" version_ios=\"5\" /><bundle name=\"dragon\" version_android=\"9\" /><bundle name=\"rose\" /></bundles>" +
            "<templates><template name=\"fx\"><augmentation xsi:type=\"BundleInstance\" bundle_name=\"rose\" /></template></templates>" +
            "<collections><collection name=\"tattoos\" version=\"2\"><target name=\"t1\" minimum_age=\"13\">" +
            "<override override_type=\"set_player_pref_string\" property_name=\"k\" property_value=\"v\" />" +
            "<augmentation xsi:type=\"BundleInstance\" bundle_name=\"dragon\" />" +
            "<augmentation xsi:type=\"TemplateInstance\" template_name=\"fx\" />" +
            "<augmentation xsi:type=\"AugmentationGroup\" name=\"g\"><augmentation xsi:type=\"BundleInstance\" bundle_name=\"rose\" /></augmentation>" +
            "<augmentation xsi:type=\"BundleInstance\" bundle_name=\"nope\" />" +
            "</target></collection></collections></AppData>";

        /// <summary>
        /// Bundle links resolve everywhere they occur: directly on a target, inside a template and
        /// inside a group. Template instances link to their template. An unknown bundle name leaves
        /// bundle null. referenceDict maps a target to its collection, and targetDict maps a name
        /// to its target.
        /// </summary>
        static void AssertLinked(AppData data)
        {
            TargetData t1 = data.Collections[0].Targets[0];
            Assert.Same(data.Bundles[0], ((BundleInstance)t1.Augmentations[0]).bundle); // first of two same-named bundles
            Assert.Same(data.Templates[0], ((TemplateInstance)t1.Augmentations[1]).template);
            Assert.Same(data.Bundles[2], ((BundleInstance)data.Templates[0].Augmentations[0]).bundle);
            Assert.Same(data.Bundles[2], ((BundleInstance)((AugmentationGroup)t1.Augmentations[2]).Augmentations[0]).bundle);
            Assert.Null(((BundleInstance)t1.Augmentations[3]).bundle);
            Assert.Same(data.Collections[0], data.referenceDict[t1]);
            Assert.Same(t1, data.targetDict["t1"]);
        }

        [Fact]
        public void LoadFromXmlLinksBundleAndTemplateReferences()
        {
            AppData data = AppData.LoadFromXML(Xml);
            Assert.Equal("http://h", data.Settings.serverUrl);
            Assert.Equal(13, data.Collections[0].Targets[0].MinimumAge);
            AssertLinked(data);
        }

        /// <summary>
        /// The first save goes into directories that do not yet exist. Reloading keeps the links
        /// and an override's property value. Saving the reloaded data again must give identical
        /// text, so the writer's output is stable.
        /// </summary>
        [Fact]
        public void SaveXmlThenLoadGivesTheSameData()
        {
            string dir = Path.Combine(Path.GetTempPath(), "apptests-" + System.Guid.NewGuid().ToString("N"));
            string first = Path.Combine(dir, "a", "appdata.xml"), second = Path.Combine(dir, "b", "appdata.xml");
            AppData.LoadFromXML(Xml).SaveXML(first);
            AppData loaded = AppData.LoadFromXML(File.ReadAllText(first));
            AssertLinked(loaded);
            Assert.Equal("v", loaded.Collections[0].Targets[0].Overrides[0].PropertyValue);
            loaded.SaveXML(second);
            Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
        }

        // An iPhone reads version_ios, other platforms version_android.
        [Fact]
        public void BundleFileVersionFollowsThePlatform()
        {
            // The first dragon bundle has version_android 3 and version_ios 5. The platform is
            // restored in finally so the other tests in the shared Engine collection keep the
            // platform they started with.
            BundleDefinition dragon = AppData.LoadFromXML(Xml).Bundles[0];
            Assert.Equal(3, dragon.FileVersion);
            RuntimePlatform was = HostSettings.platform;
            HostSettings.platform = RuntimePlatform.IPhonePlayer;
            try { Assert.Equal(5, dragon.FileVersion); }
            finally { HostSettings.platform = was; }
        }

        /// <summary>
        /// Truncated XML and text with no tag both give null rather than an exception.
        /// </summary>
        [Theory]
        [InlineData("<AppData><bundles>")]
        [InlineData("no tag at all")]
        public void LoadFromXmlGivesNullForBadText(string text)
        {
            Assert.Null(AppData.LoadFromXML(text));
        }
    }
}
