/*
 * Checks that each override type, given to the "rose" TrackableInstance's ApplyOverrides along
 * with freshly built content, changes the object its target string selects. A class fixture starts
 * one AppHarness for every test here, and its server holds a sound file at "dev/media/roar.wav".
 * The constructor marks all three targets out of view before each test. A test parents Content()
 * under the trackable and applies one override. It then polls with RunUntil until the override
 * reports isApplied and a check holds. Finally it removes the content and resets the trackable,
 * because the harness, PlayerPrefs and global FSM variables carry over between tests.
 */
using System;
using System.Collections.Generic;
using EvviVan;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Seen = System.Func<UnityEngine.GameObject, EvviVan.TrackableInstance, bool>;

namespace App.Tests.Jobs
{
    // Each override type applied through the started app's TrackableInstance on content built like a bundle's.
    [Collection("Engine")]
    public class OverrideJobs : IClassFixture<OverrideJobs.Started>
    {
        /// <summary>
        /// xUnit creates this fixture once for the class and disposes it after the last test, so
        /// every test shares the same running app.
        /// </summary>
        public sealed class Started : IDisposable
        {
            /// <summary>
            /// The served body is only "RIFF". The set_media_sound case loads it as
            /// "media/roar.wav" and expects a clip named "roar".
            /// </summary>
            public readonly AppHarness App = new AppHarness((h, baked) => h.Server.Put("dev/media/roar.wav", "RIFF"));
            public void Dispose() { App.Dispose(); }
        }

        readonly AppHarness _app;
        /// <summary>
        /// xUnit builds a new instance for every test, so this reset of the three targets' in-view
        /// state runs before each one.
        /// </summary>
        public OverrideJobs(Started s) { _app = s.App; foreach (string n in new[] { "dragon", "rose", "star" }) Vuforia.VuforiaHost.SetTargetInView(n, false); }

        /// <summary>
        /// Builds a root "content" with two children, "Box" and "Spot", plus "Screen" under Box.
        /// Box carries a renderer, an Animator, an AudioSource, a PlayMakerFSM, a Text and an
        /// Image, which most table cases act on. Each call builds a new hierarchy, so no case sees
        /// changes left by another.
        /// </summary>
        static GameObject Content()
        {
            var root = new GameObject("content");
            var box = new GameObject("Box", typeof(MeshRenderer), typeof(Animator), typeof(AudioSource), typeof(PlayMakerFSM), typeof(Text), typeof(Image));
            box.transform.SetParent(root.transform, false);
            // Box starts turned 45 degrees about y. The set_orientation case can then show the
            // rotation reset to identity, and the face_camera_2d test shows a turn from a known
            // start.
            box.transform.localEulerAngles = new Vector3(0f, 45f, 0f);
            // Spot serves as the new parent for set_transform_parent, as the destination for
            // move_transform_to, and as the new trackable transform for set_trackable_target.
            new GameObject("Spot").transform.SetParent(root.transform, false);
            var video = new GameObject("Screen");
            video.transform.SetParent(box.transform, false);
            video.AddComponent<SceneVideoPlayer>();
            // Material overrides find the material by its name "Skin", not by an object path. Each
            // property starts at a zero or blank value so that the checks can see a change.
            var mat = new Material(Shader.Find("Standard")) { name = "Skin" };
            foreach (var p in new[] { "_Mode", "_Glow" }) mat.SetFloat(p, 0f);
            mat.SetVector("_Dir", Vector4.zero);
            mat.SetColor("_Color", Color.white);
            mat.SetTexture("_MainTex", null);
            box.GetComponent<Renderer>().sharedMaterial = mat;
            // Both Bool parameters start false. The "lid" case checks that setting lid leaves
            // "open" untouched.
            box.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { parameters = new[] {
                new AnimatorControllerParameter { name = "open", type = AnimatorControllerParameterType.Bool },
                new AnimatorControllerParameter { name = "lid", type = AnimatorControllerParameterType.Bool } } };
            // The clip's name "hum" is the PropertyName used by set_media_sound, which must
            // replace this clip with one named "roar".
            box.GetComponent<AudioSource>().clip = AudioClip.Create("hum", 10, 1, 44100, false);
            var fsm = box.GetComponent<PlayMakerFSM>();
            // Looks up the instance variable "aim" and the global "tint". The PlayMaker variable
            // cases later set and read back these same names.
            fsm.FsmVariables.GetFsmVector3("aim");
            FsmVariables.GlobalVariables.GetFsmColor("tint");
            return root;
        }

        /// <summary>
        /// B finds the direct child "Box" of the root it is given; C and Mat read Box's components,
        /// so checks always look at Box as it is after the override.
        /// </summary>
        static Transform B(GameObject g) { return g.transform.Find("Box"); }
        static T C<T>(GameObject g) where T : Component { return B(g).GetComponent<T>(); }
        static Material Mat(GameObject g) { return C<Renderer>(g).sharedMaterial; }

        /// <summary>
        /// Each row holds an override type, a target, a property name, a value, and a Seen check
        /// that receives the content root and the trackable.
        /// </summary>
        public static IEnumerable<object[]> Types()
        {
            object[] R(string type, string target, string name, string value, Seen seen) { return new object[] { type, target, name, value, seen }; }
            // The targets come in several forms: a path from the root ("content/Box"), a bare
            // name, a nested path ("Box/Screen"), a material name, a "Collection: …/Target: …"
            // string, or empty for overrides that act on the trackable or global state. Vectors
            // are written as "1, 2, 3", "(0, 90, 0)", "2 2 2" and "[1, 0, 1, 0]". For
            // set_center_offset, the value "-10, -0.5, 3" is expected to produce x = 0.
            return new[] {
                R("set_transform_position", "content/Box", "", "1, 2, 3", (g, t) => B(g).localPosition == new Vector3(1, 2, 3)),
                R("set_transform_rotation", "Box", "World", "(0, 90, 0)", (g, t) => Mathf.Abs(B(g).eulerAngles.y - 90f) < 0.01f),
                R("set_transform_scale", "Box", "", "2 2 2", (g, t) => B(g).localScale == new Vector3(2, 2, 2)),
                R("set_transform_parent", "Spot", "Box", "false", (g, t) => g.transform.Find("Box/Spot") != null),
                R("set_transform_active", "Box", "", "false", (g, t) => !B(g).gameObject.activeSelf),
                R("move_transform_to", "Box", "Spot", "0", (g, t) => B(g).position == g.transform.Find("Spot").position),
                R("set_material_int", "Skin", "_Mode", "3", (g, t) => Mat(g).GetInt("_Mode") == 3),
                R("set_material_float", "Skin", "_Glow", "0.5", (g, t) => Mat(g).GetFloat("_Glow") == 0.5f),
                R("set_material_vector", "Skin", "_Dir", "[1, 0, 1, 0]", (g, t) => Mat(g).GetVector("_Dir") == new Vector4(1, 0, 1, 0)),
                R("set_material_color", "Skin", "_Color", "#FF0000", (g, t) => Mat(g).GetColor("_Color") == Color.red),
                R("set_material_texture", "Skin", "_MainTex", "targets/tattoos/dragon_scaled.jpg", (g, t) => Mat(g).GetTexture("_MainTex") != null),
                R("set_animator_parameter", "Box", "open", "true", (g, t) => C<Animator>(g).GetBool("open")),
                R("set_animator_parameter", "Box", "lid", "true", (g, t) => C<Animator>(g).GetBool("lid") && !C<Animator>(g).GetBool("open")),
                R("set_ui_text", "Box", "", "Hello", (g, t) => C<Text>(g).text == "Hello"),
                R("set_ui_image", "Box", "", "targets/tattoos/dragon_scaled.jpg", (g, t) => C<Image>(g).sprite?.rect.size == new Vector2(16, 16)), // the whole 16x16 image
                R("set_media_sound", "Box", "hum", "media/roar.wav", (g, t) => C<AudioSource>(g).clip.name == "roar"),
                R("set_media_video", "Box/Screen", "", "clip.mp4", (g, t) => ((IVideoPlayer)g.GetComponentInChildren<SceneVideoPlayer>()).VideoPath == "clip.mp4"),
                R("send_message", "Collection: tattoos/Target: rose", "SetLerpRate", "7", (g, t) => t.lerpRate == 7f),
                R("set_playmaker_global_variable", "", "tint", "0, 0, 1", (g, t) => FsmVariables.GlobalVariables.GetFsmColor("tint").Value == Color.blue),
                R("set_playmaker_instance_variable", "Box", "aim", "0, 1, 0", (g, t) => C<PlayMakerFSM>(g).FsmVariables.GetFsmVector3("aim").Value == Vector3.up),
                R("send_playmaker_event", "Box", "OPEN", "lid", (g, t) => C<PlayMakerFSM>(g).receivedEvents.Exists(e => e.eventName == "OPEN" && e.data == "lid")),
                R("set_player_pref_string", "", "mood", "calm", (g, t) => PlayerPrefs.GetString("mood") == "calm"),
                R("set_player_pref_float", "", "speed", "1.5", (g, t) => PlayerPrefs.GetFloat("speed") == 1.5f),
                R("set_player_pref_int", "", "lives", "3", (g, t) => PlayerPrefs.GetInt("lives") == 3),
                R("delete_player_pref", "", "greeting", "", (g, t) => !PlayerPrefs.HasKey("greeting")),
                R("get_remote_overrides", "overrides/dragon.xml", "", "", (g, t) => PlayerPrefs.GetString("remote_override") == "applied"),
                R("set_trackable_target", "Spot", "", "true", (g, t) => t.trackableTransform == g.transform.Find("Spot")),
                R("set_lerp_rate", "", "", "5", (g, t) => t.lerpRate == 5f),
                R("set_extend_tracking", "", "", "3", (g, t) => t.extendTracking == 3f),
                R("set_grace_period", "", "", "2", (g, t) => t.gracePeriod == 2f),
                R("set_shadow_distance", "", "", "25", (g, t) => QualitySettings.shadowDistance == 25f),
                R("set_center_offset", "", "", "-10, -0.5, 3", (g, t) => DataStore.cameraCenteredTransform.localPosition == new Vector3(0f, -0.5f, 3f)),
                R("set_orientation", "Box", "fixed_position", "false", (g, t) => B(g).localRotation == Quaternion.identity),
                R("center_trackable", "", "", "", (g, t) => t.isCentered && AppManager.Instance.CenteredTrackable == t),
                R("enable_trackable", "", "", "", (g, t) => t.isEnabled),
                R("disable_trackable", "", "", "", (g, t) => !t.isEnabled && t.transform.Find("rose") != null && !t.transform.Find("rose").gameObject.activeSelf),
                R("unload_trackable", "", "", "", (g, t) => t.transform.Find("rose") == null),
                R("reload_trackable", "", "", "", (g, t) => t.isEnabled && t.transform.Find("rose/rose_model") != null && t.transform.Find("rose/old") == null) };
        }

        [Theory]
        [MemberData(nameof(Types))]
        public void EachOverrideTypeActsOnTheObjectItsTargetNameFinds(string type, string target, string name, string value, Seen seen)
        {
            // Every case acts on "rose", so the teardown at the end of this method must leave it
            // disabled and uncentered for the next row.
            TrackableInstance ti = AppManager.Instance.GetTrackableInstance("rose");
            // Disable, unload and reload need a loaded model first. An extra child "old" lets the
            // reload check tell a rebuilt "rose" hierarchy apart from the previous one.
            if (type == "disable_trackable" || type == "unload_trackable" || type == "reload_trackable")
            {
                _app.Command("target rose found");
                Assert.True(_app.RunUntil(() => ti.isEnabled && ti.transform.Find("rose/rose_model") != null, 600));
                new GameObject("old").transform.SetParent(ti.transform.Find("rose"), false);
            }
            GameObject content = Content();
            content.transform.SetParent(ti.transform, false);
            // OneTime and Delay keep their defaults here, so each override should act once and
            // without waiting.
            var oride = new Override { OverrideType = type, TargetName = target, PropertyName = name, PropertyValue = value };
            ti.ApplyOverrides(new List<Override> { oride }, content);
            // The type is passed as the failure message, so a failing row names its override type.
            Assert.True(_app.RunUntil(() => oride.isApplied && seen(content, ti), 300), type);
            // Zeroing extendTracking and gracePeriod before the lost command lets rose drop out of
            // tracking at once. The final RunUntil waits for rose to be disabled and uncentered,
            // but its result is not asserted.
            ti.extendTracking = ti.gracePeriod = 0f;
            _app.Command("target rose lost");
            ti.DisableTrackable();
            UnityEngine.Object.Destroy(content);
            _app.RunUntil(() => !ti.isEnabled && AppManager.Instance.CenteredTrackable == null, 100);
        }

        // face_camera_2d turns the content about the target's up axis towards the camera (here 45 degrees).
        [Fact]
        public void FaceCamera2dTurnsTowardsTheCamera()
        {
            TrackableInstance ti = AppManager.Instance.GetTrackableInstance("rose");
            // The camera and the trackable's original transform are stored before the test changes
            // them. Only the transform is restored at the end; the camera is moved back to the
            // origin.
            Transform cam = Camera.main.transform, tracked = ti.trackableTransform;
            // The pose stands at (10, 0, 0) and the camera at (0, 0, -10). The pose therefore sees
            // the camera along (-10, 0, -10), the diagonal the expected 45-degree angle comes
            // from.
            var pose = new GameObject("pose");
            pose.transform.position = new Vector3(10f, 0f, 0f);
            cam.position = new Vector3(0f, 0f, -10f);
            ti.trackableTransform = pose.transform;
            GameObject content = Content();
            content.transform.SetParent(ti.transform, false);
            var oride = new Override { OverrideType = "set_orientation", TargetName = "Box", PropertyName = "face_camera_2d", PropertyValue = "false" };
            ti.ApplyOverrides(new List<Override> { oride }, content);
            Assert.True(_app.RunUntil(() => oride.isApplied, 60));
            // The precision argument 2 compares the angle to two decimal places.
            Assert.Equal(45f, B(content).localEulerAngles.y, 2);
            cam.position = Vector3.zero;
            ti.trackableTransform = tracked;
            UnityEngine.Object.Destroy(content);
            UnityEngine.Object.Destroy(pose);
        }

        // Content whose two sound sources share a clip is still cached whole: its particle system answers.
        [Fact]
        public void ControllerCachesContentWhoseSourcesShareAClip()
        {
            GameObject content = Content();
            // Spot gets a second AudioSource holding the same clip object as Box's, so two sources
            // in the content share one clip.
            content.transform.Find("Spot").gameObject.AddComponent<AudioSource>().clip = C<AudioSource>(content).clip;
            var sparks = new GameObject("Sparks", typeof(ParticleSystem));
            sparks.transform.SetParent(content.transform, false);
            // EmitOff is given "sparks" while the object is named "Sparks". The assertion expects
            // that object's emission to be off.
            content.AddComponent<AugmentationController>().EmitOff("sparks");
            Assert.False(sparks.GetComponent<ParticleSystem>().emission.enabled);
            UnityEngine.Object.Destroy(content);
        }

        // delay waits its seconds before the change; a one_time override applied twice acts once.
        [Theory]
        [InlineData(false, 0f, 2)]
        [InlineData(true, 0f, 1)]
        [InlineData(false, 1f, 2)]
        public void DelayAndOneTime(bool oneTime, float delay, int events)
        {
            TrackableInstance ti = AppManager.Instance.GetTrackableInstance("rose");
            GameObject content = Content();
            content.transform.SetParent(ti.transform, false);
            var fsm = content.GetComponentInChildren<PlayMakerFSM>();
            // PropertyValue is left unset, so the event goes out without the data string that the
            // table case sends.
            var oride = new Override { OverrideType = "send_playmaker_event", TargetName = "Box", PropertyName = "OPEN", OneTime = oneTime, Delay = delay };
            ti.ApplyOverrides(new List<Override> { oride }, content);
            // After 0.5 s, an override with no delay has already sent one event; the 1 s delay has
            // not yet elapsed, so it has sent none.
            _app.Command("wait 0.5");
            Assert.Equal(delay > 0f ? 0 : 1, fsm.receivedEvents.Count);
            Assert.True(_app.RunUntil(() => oride.isApplied, 60));
            // The same Override object is applied a second time. With OneTime set, this second
            // application must add no event.
            ti.ApplyOverrides(new List<Override> { oride }, content);
            // A condition that is never true makes RunUntil run for its whole bound:
            // (int)(0*30)+15 = 15 with no delay, and (int)(1*30)+15 = 45 with a 1 s delay.
            // Expected totals: 2 with no one_time, 1 with one_time.
            _app.RunUntil(() => false, (int)(delay * 30) + 15);
            Assert.Equal(events, fsm.receivedEvents.Count);
            UnityEngine.Object.Destroy(content);
        }

        // The dragon's one_time on_enabled override (DevMode text) runs once per load: not on re-finding, again after an unload.
        [Fact]
        public void OneTimeOverrideRunsAgainAfterUnload()
        {
            TrackableInstance ti = AppManager.Instance.GetTrackableInstance("dragon");
            // The text is looked up under the app's own canvas, not in test content, since the
            // dragon's served override writes there.
            Text text = GameObject.Find("Canvas").transform.Find("Main/DevMode/Text").GetComponent<Text>();
            // The text is set to "x" before each pass. Passes: the first find shows "Dragon"; a
            // re-find without unloading leaves "x" because the one-time override does not run
            // again; after an unload, "Dragon" returns.
            foreach (var (unload, shown) in new[] { (false, "Dragon"), (false, "x"), (true, "Dragon") })
            {
                text.text = "x";
                // The unload is complete only once the "dragon" child is gone from the trackable.
                if (unload) { ti.UnloadTrackable(); Assert.True(_app.RunUntil(() => ti.transform.Find("dragon") == null, 60)); }
                _app.Command("target dragon found");
                Assert.True(_app.RunUntil(() => ti.isEnabled && ti.transform.Find("dragon/dragon_model") != null, 600));
                _app.Command("wait 0.5");
                Assert.Equal(shown, text.text);
                _app.Command("target dragon lost");
                Assert.True(_app.RunUntil(() => !ti.isEnabled, 90));
            }
        }
    }
}
