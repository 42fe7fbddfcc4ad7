/*
 * Drives the photo, GIF and video paths through AppHarness, reading private AppManager fields
 * through F. It checks files written under the harness folders and the platform calls logged to
 * the console, which Output captures. Open takes a harness past startup to the main screen, and
 * Photo takes a photo into Review. The later tests build a single player or recorder in an empty
 * scene loaded by EngineHost.LoadScene, then load another at the end, so values are read into
 * locals before that reload.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using EvviVan;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace App.Tests.Jobs
{
    // Photo, GIF recording, save to gallery, share and fullscreen video, from the start.
    [Collection("Engine")]
    public class MediaJobs
    {
        static AppManager App { get { return AppManager.Instance; } }
        static string Mode { get { return Start.App.Mode; } }
        static GameObject Go(string path) { return Start.App.Find(path); }
        static T F<T>(object o, string name)
        {
            // Walks up the base types with DeclaredOnly, since a private field is found only on
            // the type that declares it. A name found on no type throws MissingFieldException.
            for (var t = o.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(name);
        }

        // Through startup (the live data's startup video plays) and the first-time screens to the main screen.
        static AppHarness Open(Action<AppHarness, string> edit = null)
        {
            var app = new AppHarness(edit, false);
            // Runs up to four rounds. Each waits up to 900 frames for Main or one of the two
            // first-run screens, then taps through the latter.
            for (int i = 0; i < 4 && Mode != "Main"; i++)
            {
                app.RunUntil(() => Mode == "Main" || Mode == "BirthDate" || Mode == "FirstTime", 900);
                if (Mode != "Main") Start.App.Command(Mode == "BirthDate" ? "tap Canvas/BirthDate/OK" : "tap Canvas/FirstTime/Close");
            }
            // After four rounds the main screen must be showing.
            Assert.Equal("Main", Mode);
            return app;
        }

        static void Photo(AppHarness app)
        {
            Start.App.Command("tap Canvas/Main/RecordButton");
            Assert.True(app.RunUntil(() => Mode == "Review", 60));
        }

        /// <summary>
        /// Empty subclasses of the player and recorder types, which the tests below add as
        /// components.
        /// </summary>
        class UtPlayer : UT_VideoPlayer { }
        class IvcRecorder : IVC_VideoRecorder { }

        static string Intro { get { return "file://" + Path.Combine(Start.App.RepoRoot(), "src", "StreamingAssets", "intro.mp4"); } }

        /// <summary>
        /// Swaps Console.Out for a StringWriter while the action runs and puts the old writer back
        /// in finally, even when the action throws. Platform calls such as the media scanner and
        /// the share intent appear in the returned text.
        /// </summary>
        static string Output(Action a)
        {
            var was = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try { a(); } finally { Console.SetOut(was); }
            return sw.ToString();
        }

        [Fact]
        public void PhotoTapShowsWatermarkAndOpensReviewWithThumbnails()
        {
            using (var app = Open())
            {
                bool watermark = false;
                Start.App.Command("tap Canvas/Main/RecordButton");
                // The watermark is hidden again by the time Review shows, so |= records whether it
                // was active in any frame before.
                Assert.True(app.RunUntil(() => (watermark |= Go("Canvas/Watermark").activeSelf) && Mode == "Review", 60));
                Assert.Equal("shutter", App.GetComponent<AudioSource>().clip.name);
                var photo = (Texture2D)Go("Canvas/Main/Thumbnail").GetComponent<RawImage>().texture;
                // The photo is 720 × 1280, and the thumbnail and the review surface share one
                // texture.
                Assert.Equal(720, photo.width);
                Assert.Equal(1280, photo.height);
                Assert.Same(photo, Go("Canvas/Video/PhotoSurface").GetComponent<RawImage>().texture);
                Assert.False(Go("Canvas/Watermark").activeSelf);
                Assert.True(Go("Canvas/Video/Share").activeSelf && Go("Canvas/Video/Save").activeSelf && Go("Canvas/Video/PhotoSurface").activeSelf);
            }
        }

        [Fact]
        public void HeldRecordButtonWritesAnimatedGifThatReviewLoops()
        {
            using (var app = Open())
            {
                GameObject button = Go("Canvas/Main/RecordButton");
                // Presses the button without releasing it. After 1.5 s the hold has started a
                // recording and the progress ring is past 0.1.
                EventSystem.HostPointerDown(button);
                app.Command("wait 1.5");
                Assert.True(App.videoRecorder.IsRecordingVideo);
                Assert.True(Go("Canvas/Main/RecordButton/Progress").GetComponent<Image>().fillAmount > 0.1f);
                app.Command("wait 1");
                EventSystem.HostPointerUp(button);
                Assert.True(app.RunUntil(() => Mode == "Review", 600));
                string gif = Path.Combine(app.Persistent, "lastVideo.gif");
                // The button was held for 2.5 s in all, and the GIF written must have between 25
                // and 40 frames.
                using (var image = SixLabors.ImageSharp.Image.Load(gif)) Assert.InRange(image.Frames.Count, 25, 40);
                Assert.True(Go("Canvas/Video/GifSurface").activeSelf && !Go("Canvas/Video/Mp4Surface").activeSelf);
                // The recorded frames are read through a fresh Recorder with no camera.
                var frames = new SA.GIF.Recorder(null).Frames;
                var surface = Go("Canvas/Video/GifSurface").GetComponent<RawImage>();
                // The surface reaches the last frame and then the first again, showing that review
                // loops, and the player is still playing afterwards.
                Assert.True(app.RunUntil(() => surface.texture == frames[frames.Length - 1], 120));
                Assert.True(app.RunUntil(() => surface.texture == frames[0], 10));
                Assert.True(App.gifPlayer.IsPlaying);
            }
        }

        [Fact]
        public void SaveWritesPngIntoPicturesAndDisablesSaveUntilNextCapture()
        {
            using (var app = Open())
            {
                Photo(app);
                // Captures the save's console log for the checks below.
                string log = Output(() => Start.App.Command("tap Canvas/Video/Save"));
                // Exactly one Screenshot-*.png must be in the Pictures folder under the harness
                // directory.
                string png = Directory.GetFiles(Path.Combine(app.Dir, "sdcard", "Pictures", "EvviVan"), "Screenshot-*.png").Single();
                var tex = new Texture2D(2, 2);
                Assert.True(tex.LoadImage(File.ReadAllBytes(png)));
                Assert.Equal(1280, tex.height);
                Assert.Contains("MediaScanner scanFile " + png, log);
                Assert.Contains("saved to gallery", log);
                var save = Go("Canvas/Video/Save").GetComponent<Button>();
                var shadow = Go("Canvas/Video/Save/Shadow").GetComponent<Shadow>();
                // After a save, the button and its shadow are both off. A new photo taken after
                // going back turns both on again.
                Assert.False(save.interactable || shadow.enabled);
                app.Command("back");
                Photo(app);
                Assert.True(save.interactable && shadow.enabled);
            }
        }

        [Fact]
        public void ShareSendsPhotoThroughAndroidIntentWithAppDataTexts()
        {
            using (var app = Open())
            {
                Photo(app);
                string log = Output(() => Start.App.Command("tap Canvas/Video/Share"));
                string path = Path.Combine(app.Persistent, "Screenshot.png");
                Assert.True(File.Exists(path));
                // The intent carries the PNG path as a file URL, together with the subject and
                // text from the app data.
                Assert.Contains("type=image/png data= stream=file://" + path + " subject=My EvviVan moment text=Made with #EvviVan", log);
            }
        }

        [Fact]
        public void StartupVideoShowsSkipTextAndTouchSkipsIt()
        {
            using (var app = new AppHarness(null, false))
            {
                Assert.True(app.RunUntil(() => Mode == "Video", 900));
                // _startupProgressBarText is private on AppManager, so it is read through F.
                Assert.Equal("TAP TO SKIP VIDEO", F<Text>(App, "_startupProgressBarText").text);
                Assert.True(App.mp4Player.IsPlaying && Go("Canvas/Video/Mp4Surface").activeSelf);
                app.Command("touch");
                // A touch leaves Video and stops the player at once.
                Assert.NotEqual("Video", Mode);
                Assert.False(App.mp4Player.IsPlaying);
            }
        }

        // Rules: a press shorter than the hold time is a click (photo); with the mode toggle on video (no hold button) a tap
        // starts and a tap stops a recording; one under a second stays on the main screen with a warning.
        [Fact]
        public void RecordButtonClickTakesPhotoVideoTapRecordsAndShortRecordingStaysOnMain()
        {
            using (var app = Open())
            {
                GameObject button = Go("Canvas/Main/RecordButton");
                EventSystem.HostPointerDown(button);
                app.Command("wait 0.4");
                // Released after 0.4 s, under the hold time, so the press counts as a click and
                // takes a photo.
                EventSystem.HostPointerUp(button);
                Assert.True(app.RunUntil(() => Mode == "Review", 30));
                Assert.False(F<bool>(App, "_lastRecordingWasVideo"));
                app.Command("back");
                // Clears the private _useHoldToRecordButton before the mode toggle is used, so
                // video mode starts and stops on VideoButton taps.
                Start.Scene.Set(App, "_useHoldToRecordButton", false);
                App.OnRecordModeToggled(false);
                app.Command("tap Canvas/Main/RecordMode");
                string log = Output(() =>
                {
                    app.Command("tap Canvas/Main/VideoButton");
                    Assert.True(App.videoRecorder.IsRecordingVideo);
                    // The second tap stops the recording well under a second.
                    app.Command("tap Canvas/Main/VideoButton");
                    // Waits for the recorder to report, then half a second more for the warning
                    // and the return to Main.
                    app.RunUntil(() => F<string>(App, "_lastVideoUrl") != null, 300);
                    app.Command("wait 0.5");
                });
                Assert.Contains("Recording less than minimum length", log);
                Assert.Equal("Main", Mode);
                // The working panel is off again after the short recording.
                Assert.False(F<PanelController>(App, "_workingUI").isOn);
            }
        }

        // Rules: the fullscreen player by extension, play/pause, back, return at the end, a missing file ends stopped.
        [Fact]
        public void FullscreenVideoPausesResumesReturnsAndMissingFileEndsStopped()
        {
            using (var app = Open())
            {
                app.Command("tap Canvas/Main/MenuButton");
                // Started from the menu, so the end of playback returns there.
                AppManager.PlayFullscreenVideo("intro.mp4");
                Assert.True(app.RunUntil(() => Mode == "Video", 30));
                Assert.True(Go("Canvas/Video/Mp4Surface").activeSelf && !Go("Canvas/Video/GifSurface").activeSelf);
                app.Command("tap Canvas/Video/PlayPause");
                Assert.True(App.mp4Player.IsPaused);
                // Four seconds spent paused does not end playback.
                app.Command("wait 4");
                Assert.Equal("Video", Mode);
                app.Command("tap Canvas/Video/PlayPause");
                Assert.True(App.mp4Player.IsPlaying);
                Assert.True(app.RunUntil(() => Mode == "Menu", 120));
                AppManager.PlayFullscreenVideo("intro.mp4");
                Assert.True(app.RunUntil(() => Mode == "Video", 30));
                app.Command("back");
                // Back goes to Main rather than the menu and stops the player.
                Assert.Equal("Main", Mode);
                Assert.False(App.mp4Player.IsPlaying);
                AppManager.PlayFullscreenVideo("missing.mp4");
                // A missing file finishes loading without playing and leaves the screen as it was.
                Assert.True(app.RunUntil(() => !App.mp4Player.IsLoading, 30));
                Assert.False(App.mp4Player.IsPlaying);
                Assert.Equal("Main", Mode);
            }
        }

        // Rule: stopping a paused video stops it (stopped event, no longer paused).
        [Fact]
        public void PausedVideoStops()
        {
            // Loads an empty scene for the lone player. The later LoadScene replaces it, so the
            // paused state is read before that.
            EngineHost.LoadScene(() => { });
            var player = new GameObject("video").AddComponent<SceneVideoPlayer>();
            bool stopped = false;
            player.OnPlaybackStopped += () => stopped = true;
            player.AutoPlay = true;
            player.LoadVideo(Intro);
            Assert.True(Engine.RunUntil(() => player.IsPlaying, 30));
            player.PauseVideo();
            player.StopVideo();
            bool paused = player.IsPaused;
            EngineHost.LoadScene(() => { });
            Assert.True(stopped);
            Assert.False(paused);
        }

        // Rules: the GIF player needs no camera, shows the recording on the surface set last, and plays again from the
        // first frame after a playback without looping reached the last.
        [Fact]
        public void GifPlayerShowsOnLatestSurfaceAndReplaysAfterTheEnd()
        {
            EngineHost.LoadScene(() => { });
            var recorder = new SA.GIF.Recorder(new GameObject("camera", typeof(Camera)).GetComponent<Camera>());
            recorder.Setup(false, 8, 8, 15, 1f, 0, 100);
            recorder.Record();
            // Steps eight frames while the recorder runs.
            Engine.RunUntil(() => false, 8);
            recorder.Stop();
            var frames = recorder.Frames;
            GameObject first = new GameObject("first", typeof(RectTransform)), second = new GameObject("second", typeof(RectTransform));
            var player = new GameObject("gif").AddComponent<GifPlayer>();
            player.SurfaceGO = first;
            // Setting a second surface moves the output there, and the first is left with a
            // RawImage that has no texture.
            player.SurfaceGO = second;
            player.LoadVideo("file:///x/lastVideo.gif");
            player.PlayVideo();
            var surface = second.GetComponent<RawImage>();
            // Plays once to the end and stops on the last frame.
            Assert.True(Engine.RunUntil(() => !player.IsPlaying, 60));
            Assert.Same(frames[frames.Length - 1], surface.texture);
            Assert.Null(first.GetComponent<RawImage>().texture);
            // Playing again starts over from the first frame.
            player.PlayVideo();
            bool playing = player.IsPlaying;
            EngineHost.LoadScene(() => { });
            Assert.True(playing);
            Assert.Same(frames[0], surface.texture);
        }

        // Rules: a Unity video player under a canvas shows its video in the RawImage of the surface set last after a
        // reload, plays, and plays again after a stop.
        [Fact]
        public void UnityVideoPlayerShowsReloadedVideoAndPlaysAgainAfterStop()
        {
            EngineHost.LoadScene(() => { });
            Transform canvas = new GameObject("canvas", typeof(Canvas)).transform;
            GameObject go = new GameObject("video", typeof(RectTransform)), surface = new GameObject("surface", typeof(RectTransform));
            go.transform.SetParent(canvas, false);
            surface.transform.SetParent(canvas, false);
            var player = go.AddComponent<UtPlayer>();
            player.SurfaceGO = surface;
            player.LoadVideo(Intro);
            // After one stepped frame, the surface's RawImage shows the VideoPlayer's target
            // texture.
            EngineHost.Step(1 / 30f);
            var shown = surface.GetComponent<RawImage>().texture;
            Assert.NotNull(shown);
            Assert.Same(go.GetComponent<UnityEngine.Video.VideoPlayer>().targetTexture, shown);
            player.PlayVideo();
            Assert.True(player.IsPlaying);
            // Stopping and then playing starts playback again.
            player.StopVideo();
            player.PlayVideo();
            bool playing = player.IsPlaying;
            EngineHost.LoadScene(() => { });
            Assert.True(playing);
        }

        // Rule: an iVidCapPro recording under the minimum length is discarded and reported without a path.
        [Fact]
        public void DiscardedIvcRecordingIsReportedWithoutAPath()
        {
            EngineHost.LoadScene(() => { });
            // A camera tagged MainCamera with an AudioListener is added, and one frame is stepped,
            // before StartRecording.
            new GameObject("camera", typeof(Camera), typeof(AudioListener)).tag = "MainCamera";
            var recorder = new GameObject("recorder").AddComponent<IvcRecorder>();
            // Starts as "none" so that a reported null path can be told apart from no report yet.
            string path = "none";
            recorder.OnRecordingStopped += (url, length) => path = url;
            EngineHost.Step(1 / 30f);
            recorder.StartRecording();
            // Stopped at once, so the recording is under the minimum length.
            recorder.StopRecording();
            Engine.RunUntil(() => path != "none", 60);
            EngineHost.LoadScene(() => { });
            Assert.Null(path);
        }

        // Rule: a shared recording's type follows its extension (gif in any case, anything else mp4).
        [Fact]
        public void SharedRecordingTypeFollowsExtension()
        {
            var go = new GameObject("sharer");
            var sharer = go.AddComponent<VideoSharer>();
            // The upper-case .GIF is still shared as image/gif, and .mp4 as video/mp4.
            string log = Output(() => { sharer.ShareVideo("file:///x/clip.GIF", "s", "t"); sharer.ShareVideo("file:///x/clip.mp4", "s", "t"); });
            UnityEngine.Object.DestroyImmediate(go);
            Assert.Contains("type=image/gif data= stream=file:///x/clip.GIF", log);
            Assert.Contains("type=video/mp4 data= stream=file:///x/clip.mp4", log);
        }
    }
}
