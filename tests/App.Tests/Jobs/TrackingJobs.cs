/*
 * Runs the whole app through AppHarness, one instance per test, disposed by its using block. Tests
 * cover loading collections, finding and losing targets, extended tracking, combo criteria, the
 * augmentation limit, centering and the holodex menu. Many tests first rewrite the served
 * appdata.xml: Served reads the stub file, and a string Replace inserts an override or an
 * attribute. Text commands drive the app: "target … found/lost", "wait …" and "tap …" with a UI
 * path. Results are read from PlayerPrefs, from the objects under each trackable, and from
 * AppManager and DataStore.
 */
using System;
using System.IO;
using System.Linq;
using EvviVan;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

namespace App.Tests.Jobs
{
    // Collections, tracking, centering and the holodex, through the start and the served data.
    [Collection("Engine")]
    public class TrackingJobs
    {
        // The camera's view outlives an app run: each test starts with no target in view.
        public TrackingJobs() { foreach (string n in new[] { "dragon", "rose", "star" }) Vuforia.VuforiaHost.SetTargetInView(n, false); }

        /// <summary>
        /// These lookups go through AppManager.Instance, so they always reach the app started by
        /// the current test's harness.
        /// </summary>
        static TrackableInstance T(string name) { return AppManager.Instance.GetTrackableInstance(name); }
        static CollectionInstance C(string name) { return AppManager.Instance.targetTracker.AllCollections.First(c => c.collection.Name == name); }
        /// <summary>
        /// Looks for target/target/child under the trackable. The child must exist and be active in
        /// the hierarchy, so a hidden parent makes it count as not shown.
        /// </summary>
        static bool Shown(string target, string child) { Transform t = T(target).transform.Find(target + "/" + child); return t != null && t.gameObject.activeInHierarchy; }
        /// <summary>
        /// Reads the stub appdata.xml from the repository and passes it through the harness's
        /// Patch. Callers edit the result and put it back as "dev/appdata.xml".
        /// </summary>
        static string Served(AppHarness h) { return h.Patch(File.ReadAllText(Path.Combine(Start.App.RepoRoot(), "stubs", "server", "dev", "appdata.xml"))); }

        /// <summary>
        /// Expects tattoos and stickers loaded and posters not. No stickers.xml may be written
        /// under Persistent/QCAR. The stickers load flag must be 1 and the posters flag absent, and
        /// each target's trackable behaviour must carry its own name.
        /// </summary>
        [Fact]
        public void CollectionsLoadNewerFromServerElseBakedAndMinimumAgeStaysUnloaded()
        {
            using (var app = new AppHarness())
            {
                Assert.True(C("tattoos").isLoaded && C("stickers").isLoaded);
                Assert.False(File.Exists(Path.Combine(app.Persistent, "QCAR", "stickers.xml")));
                Assert.Equal(1, PlayerPrefs.GetInt("collection_loaded_stickers"));
                Assert.All(new[] { "dragon", "rose", "star" }, n => Assert.Equal(n, T(n).trackableBehaviour.TrackableName));
                Assert.False(C("posters").isLoaded);
                Assert.False(PlayerPrefs.HasKey("collection_loaded_posters"));
            }
        }

        // A newer version the server cannot give (missing, or a broken XML) or that cannot be written ("") falls back to the baked dataset.
        [Theory]
        [InlineData("stickers", null)]
        [InlineData("tattoos", "<QCARConfig><Tracking>")]
        [InlineData("tattoos", "")]
        public void DatasetTheServerCannotGiveFallsBackToBaked(string collection, string servedXml)
        {
            using (var app = new AppHarness((h, baked) =>
            {
                // Raising the served Stickers version from 1 to 2 makes the app ask the server for
                // a newer dataset.
                h.Server.Put("dev/appdata.xml", Served(h).Replace("Stickers\" version=\"1", "Stickers\" version=\"2"));
                // Cases: null serves no stickers dataset; a truncated XML is served for tattoos;
                // "" puts a directory where tattoos.dat would go, so writing the file fails. In
                // every case the collection must still load with a behaviour on each trackable.
                if (servedXml == "") Directory.CreateDirectory(Path.Combine(h.Persistent, "QCAR", collection + ".dat"));
                else if (servedXml != null) h.Server.Put("dev/datasets/" + collection + ".xml", servedXml);
            }))
            {
                Assert.True(C(collection).isLoaded);
                Assert.All(C(collection).trackables, t => Assert.NotNull(t.trackableBehaviour));
            }
        }

        [Fact]
        public void FoundTargetDownloadsShowsAndLostHidesAfterGrace()
        {
            using (var app = new AppHarness())
            {
                // dragon_found is read right after the command, with no RunUntil, so it must be
                // set at once; the model needs a download, so it is polled.
                app.Command("target dragon found");
                Assert.Equal(1, PlayerPrefs.GetInt("dragon_found"));
                Assert.True(app.RunUntil(() => Shown("dragon", "dragon_model"), 600));
                Assert.Equal(2, PlayerPrefs.GetInt("dragon_model"));
                Assert.True(app.RunUntil(() => T("dragon").transform.Find("dragon/dragon_model").localScale == new Vector3(2, 2, 2), 60));
                app.Command("target rose found");
                Assert.True(app.RunUntil(() => T("rose").transform.Find("rose/rose_model")?.localScale == new Vector3(1.5f, 1.5f, 1.5f), 600));
                app.Command("target dragon lost");
                // Losing a target sets dragon_state at once, but after 0.5 s the "dragon" object
                // is still active: hiding waits for the grace period.
                Assert.Equal("lost", PlayerPrefs.GetString("dragon_state"));
                app.Command("wait 0.5");
                Assert.True(T("dragon").transform.Find("dragon").gameObject.activeSelf);
                app.Command("target dragon found");
                // Finding it again within grace keeps it enabled, and its localPosition is
                // expected back at zero.
                Assert.True(app.RunUntil(() => T("dragon").isEnabled && T("dragon").transform.Find("dragon").localPosition == Vector3.zero, 30));
                app.Command("target dragon lost");
                Assert.True(app.RunUntil(() => !Shown("dragon", "dragon_model"), 60));
                Assert.Equal("lost", PlayerPrefs.GetString("combo"));
            }
        }

        // With extended tracking (0.5 s), a target found again within it stays shown and is not lost; one that stays away is lost when it ends, then hidden after its grace.
        [Fact]
        public void ExtendedTrackingKeepsRefoundTargetElseLosesItWhenItEnds()
        {
            // Inserts a set_extend_tracking override (on_startup, 0.5) just before the served
            // set_grace_period override.
            using (var app = new AppHarness((h, baked) => h.Server.Put("dev/appdata.xml", Served(h).Replace("<override override_type=\"set_grace_period\"", "<override override_type=\"set_extend_tracking\" execution_time=\"on_startup\" property_value=\"0.5\" /><override override_type=\"set_grace_period\""))))
            {
                Trackable trackable = T("dragon").trackableBehaviour.Trackable;
                // ExtendedTracking is read by reflection from the trackable's runtime type.
                Func<bool> extending = () => (bool)trackable.GetType().GetProperty("ExtendedTracking").GetValue(trackable);
                app.Command("target dragon found");
                Assert.True(app.RunUntil(() => Shown("dragon", "dragon_model"), 600));
                app.Command("target dragon lost");
                // Trace: lost turns extending on; found within it turns extending off, and after 2
                // s the target is still shown and never marked lost. Lost again: after 0.3 s it is
                // still extending, and lost is not yet set.
                Assert.True(extending());
                app.Command("target dragon found");
                Assert.False(extending());
                app.Command("wait 2");
                Assert.True(Shown("dragon", "dragon_model"));
                Assert.False(PlayerPrefs.HasKey("dragon_state"));
                app.Command("target dragon lost");
                app.Command("wait 0.3");
                Assert.True(extending() && !PlayerPrefs.HasKey("dragon_state"));
                // Once the 0.5 s has passed, dragon_state appears and extending ends. The model
                // then hides after the grace period.
                Assert.True(app.RunUntil(() => PlayerPrefs.HasKey("dragon_state"), 30));
                Assert.False(extending());
                Assert.True(app.RunUntil(() => !Shown("dragon", "dragon_model"), 120));
            }
        }

        // on_combo_found fires only when both targets meet the criterion: dragon found, then lost or not, then rose found.
        [Theory]
        [InlineData("is_tracked", false, true)]
        [InlineData("is_tracked", true, false)]
        [InlineData("was_tracked", true, true)]
        [InlineData("ever_tracked", true, true)]
        public void ComboCriteria(string criteria, bool dragonLostFirst, bool fires)
        {
            // Adds a combo_criteria attribute to the served on_combo_found override whose
            // combo_with is dragon.
            using (var app = new AppHarness((h, baked) => h.Server.Put("dev/appdata.xml", Served(h).Replace("on_combo_found\" combo_with=\"dragon\"", "on_combo_found\" combo_with=\"dragon\" combo_criteria=\"" + criteria + "\""))))
            {
                app.Command("target dragon found");
                Assert.True(app.RunUntil(() => T("dragon").isEnabled && Shown("dragon", "dragon_model"), 600));
                if (dragonLostFirst) { app.Command("target dragon lost"); app.RunUntil(() => !T("dragon").isEnabled, 90); }
                app.Command("target rose found");
                Assert.True(app.RunUntil(() => Shown("rose", "rose_model"), 600));
                app.Command("wait 0.5");
                // A fired combo shows up as a 1.5 x scale on rose_model. Rows: is_tracked fires
                // only while dragon is still tracked; was_tracked and ever_tracked fire even after
                // dragon was lost.
                Assert.Equal(fires, T("rose").transform.Find("rose/rose_model").localScale.x == 1.5f);
            }
        }

        // With more than maxAugmentations enabled the oldest is unloaded (its on_unloaded runs); the newest stays.
        [Fact]
        public void PoolEvictsOldestBeyondMaxAugmentations()
        {
            using (var app = new AppHarness((h, baked) =>
            {
                // systemMemorySize is set to 256 before the app starts, which the first assertion
                // expects to give a maxAugmentations of 1. The inserted on_unloaded override sets
                // the pref "unloaded" to 1.
                HostSettings.systemMemorySize = 256;
                h.Server.Put("dev/appdata.xml", Served(h).Replace("<override override_type=\"set_grace_period\"", "<override override_type=\"set_player_pref_int\" execution_time=\"on_unloaded\" property_name=\"unloaded\" property_value=\"1\" /><override override_type=\"set_grace_period\""));
            }))
            {
                Assert.Equal(1, DataStore.maxAugmentations);
                app.Command("target dragon found");
                Assert.True(app.RunUntil(() => Shown("dragon", "dragon_model"), 600));
                app.Command("target rose found");
                // With room for only one, finding rose must both show rose and remove the dragon's
                // hierarchy.
                Assert.True(app.RunUntil(() => Shown("rose", "rose_model") && T("dragon").transform.Find("dragon") == null, 600));
                Assert.Equal(1, PlayerPrefs.GetInt("unloaded"));
                Assert.True(T("rose").isEnabled);
            }
        }

        // Centered by the star's override; centering the rose drops the star (one at a time); close disables; the front camera blocks.
        [Fact]
        public void CenteringOneAtATimeCloseAndFrontCamera()
        {
            using (var app = new AppHarness())
            {
                app.Command("target star found");
                Assert.True(app.RunUntil(() => Shown("star", "star_model"), 600));
                app.Command("target star lost");
                // After the star is lost, the star's own served override should leave it centered
                // and shown. Its trackableTransform becomes the shared camera-centered transform.
                Assert.True(app.RunUntil(() => AppManager.Instance.CenteredTrackable == T("star") && Shown("star", "star_model"), 60));
                Assert.Same(DataStore.cameraCenteredTransform, T("star").trackableTransform);
                T("rose").CenterTrackable();
                Assert.True(app.RunUntil(() => Shown("rose", "rose_model") && !Shown("star", "star_model") && AppManager.Instance.CenteredTrackable == T("rose"), 600));
                app.Command("tap Canvas/Main/CloseAugmentation");
                Assert.True(app.RunUntil(() => !Shown("rose", "rose_model") && AppManager.Instance.CenteredTrackable == null, 60));
                // After the FrontCamera tap, a CenterTrackable call on dragon must leave it
                // neither enabled nor centered, even after a 1 s wait.
                app.Command("tap Canvas/Main/FrontCamera");
                T("dragon").CenterTrackable();
                app.Command("wait 1");
                Assert.False(T("dragon").isEnabled || T("dragon").isCentered);
            }
        }

        [Fact]
        public void HolodexListsCollectionsTogglesDatasetsAndCentersSeenTarget()
        {
            using (var app = new AppHarness())
            {
                app.Command("target rose found");
                Assert.True(app.RunUntil(() => Shown("rose", "rose_model"), 600));
                app.Command("target rose lost");
                app.Command("tap Canvas/Main/MenuButton");
                Transform list = GameObject.Find("Canvas").transform.Find("Menu/Holodex/Collections");
                // The expected order of the entries under Collections is tattoos, stickers,
                // posters; the toggles show loaded state.
                Assert.Equal(new[] { "tattoos", "stickers", "posters" }, Enumerable.Range(0, list.childCount).Select(i => list.GetChild(i).name));
                Assert.Equal("Rose", list.Find("tattoos/Mask/Targets/rose/Name").GetComponent<Text>().text);
                Assert.True(list.Find("tattoos/Toggle").GetComponent<Toggle>().isOn);
                Assert.False(list.Find("posters/Toggle").GetComponent<Toggle>().isOn);
                // Tapping the stickers toggle once unloads that collection, and tapping it again
                // reloads it. Both are checked right after the tap.
                app.Command("tap Canvas/Menu/Holodex/Collections/stickers/Toggle");
                Assert.False(C("stickers").isLoaded);
                app.Command("tap Canvas/Menu/Holodex/Collections/stickers/Toggle");
                Assert.True(C("stickers").isLoaded);
                Assert.True(app.RunUntil(() => list.Find("tattoos/Mask/Targets/rose/Image").GetComponent<RawImage>().texture != null, 90));
                app.Command("tap Canvas/Menu/Holodex/Collections/tattoos/Mask/Targets/rose/Button");
                // Tapping the rose button must return the app to "Main" mode, with rose shown and
                // centered.
                Assert.True(app.RunUntil(() => Start.App.Mode == "Main" && Shown("rose", "rose_model") && T("rose").isCentered, 600));
                // A reused element: showing the unloaded posters on the tattoos element leaves tattoos loaded.
                list.Find("tattoos").GetComponent<UIElement>().SetCollection(C("posters"));
                Assert.True(C("tattoos").isLoaded);
                // The reused element's toggle now reflects posters, which is not loaded.
                Assert.False(list.Find("tattoos/Toggle").GetComponent<Toggle>().isOn);
            }
        }
    }
}
