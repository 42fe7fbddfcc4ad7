/*
 * Runs the whole app through AppHarness and its text commands: tap a path, touch, back, pause,
 * resume, wait, and target found or lost. It checks the screen mode, UI objects, prefs, DataStore,
 * analytics hits and opened URLs. Some tests change the served or baked app data before launch
 * through an edit action, and Live builds one from the repository's dev appdata.xml with one text
 * replaced. Pass and BirthDate drive the birth-date and first-time screens. All tests share the
 * Engine collection, so xUnit runs them one at a time over the same static app state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using EvviVan;
using UnityEngine;
using UnityEngine.UI;
using Vuforia;
using Xunit;

namespace App.Tests.Jobs
{
    // Startup and app mode, camera controls, birth date and first-time screens, messages and links,
    // analytics, screens and reset from the start, and the rules they rest on.
    [Collection("Engine")]
    public class AppJobs
    {
        static AppManager App { get { return AppManager.Instance; } }
        /// <summary>
        /// Mode is the name of the screen Start.App reports, such as Main, Menu, Message,
        /// BirthDate, FirstTime, Video or Review.
        /// </summary>
        static string Mode { get { return Start.App.Mode; } }
        static GameObject Go(string path) { return Start.App.Find(path); }
        static MessageController Msg { get { return Go("Canvas/Message").GetComponent<MessageController>(); } }
        /// <summary>
        /// Joins the labels of the recorded hits in one category with commas, in recorded order.
        /// For example, a found dragon gives dragon,Dragon,Tattoos.
        /// </summary>
        static string Hits(string category) { return string.Join(",", GoogleUniversalAnalytics.Instance.hits.Where(h => h.category == category).Select(h => h.label)); }

        // The live dev app data with text replaced (plainest served variant).
        static Action<AppHarness, string> Live(string from, string to)
        {
            // Reads the stub file, replaces the text, passes the result through the harness's
            // Patch and serves it as dev/appdata.xml.
            return (h, baked) => h.Server.Put("dev/appdata.xml", h.Patch(File.ReadAllText(Path.Combine(Start.App.RepoRoot(), "stubs", "server", "dev", "appdata.xml")).Replace(from, to)));
        }

        // Passes the birth date (the pickers' default) and first-time screens, as on a first launch or after prefs are cleared.
        static string Pass(AppHarness app)
        {
            // Taps once per call and then returns the mode, so RunUntil(() => Pass(app) == "Main")
            // keeps tapping through each screen in turn until the main screen shows.
            if (Mode == "BirthDate") app.Command("tap Canvas/BirthDate/OK");
            else if (Mode == "FirstTime") app.Command("tap Canvas/FirstTime/Close");
            return Mode;
        }

        static void BirthDate(AppHarness app, string month, string day, string year)
        {
            // The day is tapped after the month and year, so February 2009 with 31 picked comes
            // out as the 28th (checked in the first-launch test).
            foreach (var (picker, item) in new[] { ("Month", month), ("Year", year), ("Day", day) })
                app.Command("tap Canvas/BirthDate/DatePicker/" + picker + "/Items/" + item);
            app.Command("tap Canvas/BirthDate/OK");
        }

        [Fact]
        public void DebugBuildStartsInDevelopmentAndTestModeClearsPrefsAndShowsItsMessage()
        {
            using (var app = new AppHarness())
            {
                // With the default harness, the debug build is in Development mode and shows the
                // dev panel on the main screen.
                Assert.Equal(AppMode.Development, App.DevMode);
                Assert.Equal("DEVELOPMENT MODE", Go("Canvas/Main/DevMode/Text").GetComponent<Text>().text);
                app.Command("tap Canvas/Main/DevMode/Testing");
                Assert.True(app.RunUntil(() => Mode == "Message", 300));
                Assert.Equal("Testing build", Msg.title.text);
                // Testing mode writes dev_tag test/ and greeting test before showing its message.
                Assert.Equal("test/", PlayerPrefs.GetString("dev_tag"));
                Assert.Equal("test", PlayerPrefs.GetString("greeting"));
                // The message has no buttons: a tap anywhere dismisses it, then the cleared prefs ask the birth date again.
                Assert.False(Go("Canvas/Message/Buttons").activeSelf);
                app.Command("touch");
                Assert.True(app.RunUntil(() => Mode == "BirthDate", 300));
                Assert.True(app.RunUntil(() => Pass(app) == "Main", 300));
                Assert.Equal("TESTING MODE", Go("Canvas/Main/DevMode/Text").GetComponent<Text>().text);
                // The dismissed message answers no later touch: the menu stays open.
                app.Command("tap Canvas/Main/MenuButton");
                app.Command("touch");
                Assert.Equal("Menu", Mode);
                app.Command("back");
                // Public restarts through Startup. After the passes, the dev panel is hidden, the
                // menu button shows and dev_tag is removed.
                app.Command("tap Canvas/Main/DevMode/Public");
                Assert.True(app.RunUntil(() => Mode == "Startup", 30));
                Assert.True(app.RunUntil(() => Pass(app) == "Main", 900));
                Assert.False(Go("Canvas/Main/DevMode").activeSelf);
                Assert.True(Go("Canvas/Main/MenuButton").activeSelf);
                Assert.False(PlayerPrefs.HasKey("dev_tag"));
                // Turns debug mode back on after the switch to Public.
                DebugManager.EnableDebugMode(true, false);
            }
        }

        // Startup messages: no internet (server stopped) and a newer min_version, whose GET IT opens the app's store page.
        [Theory]
        [InlineData("offline", "Could Not Connect To Server!", "")]
        [InlineData("newer", "New Version Available!", "LATER")]
        public void StartupMessages(string variant, string title, string no)
        {
            // The offline variant stops the harness's server before launch. The newer variant
            // raises min_version from 1.0 to 9.0 in the served data.
            var edit = variant == "offline" ? (h, b) => h.Server.Dispose() : Live("min_version=\"1.0\"", "min_version=\"9.0\"");
            using (var app = new AppHarness(edit, false))
            {
                Assert.True(app.RunUntil(() => Mode == "Message", 600));
                Assert.Equal(title, Msg.title.text);
                // The no-button text is empty for the offline message and LATER for the update.
                Assert.Equal(no, Msg.noText.text);
                // Cleared so that only this tap can set it: the update opens DataStore.appUrl, and
                // the offline message opens nothing.
                Application.lastOpenedURL = null;
                app.Command("tap Canvas/Message/Buttons/Yes");
                Assert.True(app.RunUntil(() => Pass(app) == "Main", 600));
                Assert.Equal(variant == "newer" ? DataStore.appUrl : null, Application.lastOpenedURL);
            }
        }

        // A broken baked app data: the startup failure message, whose button quits.
        [Fact]
        public void FailedBakedAppDataShowsStartupFailureAndQuits()
        {
            // Overwrites the baked appdata.xml and clears the static DataStore.appData, so no data
            // loaded earlier in the run stands in for the broken file.
            using (var app = new AppHarness((h, baked) => { File.WriteAllText(Path.Combine(baked, "appdata.xml"), "not xml"); DataStore.appData = null; }, false))
            {
                Assert.True(app.RunUntil(() => Mode == "Message" && Msg.title.text == "Something Went Wrong", 300));
                Assert.Equal("QUIT", Msg.yesText.text);
                app.Command("tap Canvas/Message/Buttons/Yes");
                Assert.True(Start.App.Quit);
            }
        }

        [Fact]
        public void FlashFrontCameraPauseAndTapToFocus()
        {
            using (var app = new AppHarness())
            {
                // Turns the torch on first, so the front-camera switch below can be seen turning
                // it off.
                app.Command("tap Canvas/Main/Flash");
                Assert.True(App.IsFlashTorchEnabled);
                app.Command("tap Canvas/Main/MenuButton");
                // Choosing the dragon in the menu centres its instance, and the camera switch then
                // releases it.
                app.Command("tap Canvas/Menu/Holodex/Collections/tattoos/Mask/Targets/dragon/Button");
                TrackableInstance dragon = App.GetTrackableInstance("dragon");
                Assert.True(app.RunUntil(() => dragon.isCentered && App.CenteredTrackable == dragon, 150));
                app.Command("tap Canvas/Main/FrontCamera");
                Assert.True(App.IsFrontFacingCamera);
                Assert.False(App.IsFlashTorchEnabled);
                Assert.False(Go("Canvas/Main/Flash").activeSelf);
                // The watermark logo is mirrored on the front camera (x scale −1) and back to 1 on
                // the rear camera.
                Assert.Equal(-1f, Go("Canvas/Watermark/Logo").transform.localScale.x);
                Assert.False(dragon.isCentered);
                app.Command("tap Canvas/Main/FrontCamera");
                Assert.False(App.IsFrontFacingCamera);
                Assert.Equal(1f, Go("Canvas/Watermark/Logo").transform.localScale.x);
                app.Command("tap Canvas/Main/Pause");
                Assert.False(App.IsCameraEnabled);
                Assert.False(App.IsTrackerEnabled);
                app.Command("tap Canvas/Main/Pause");
                Assert.True(App.IsCameraEnabled && App.IsTrackerEnabled);
                // CurrentFocusMode is a non-public instance property of CameraDevice, so it is
                // read through reflection.
                PropertyInfo focus = typeof(CameraDevice).GetProperty("CurrentFocusMode", BindingFlags.Instance | BindingFlags.NonPublic);
                app.Command("touch");
                // A touch triggers one autofocus, and 1.5 s later focus is back to continuous.
                Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO, focus.GetValue(CameraDevice.Instance));
                app.Command("wait 1.5");
                Assert.Equal(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO, focus.GetValue(CameraDevice.Instance));
            }
        }

        // A phone without torch or front camera: the flash probe fails (toggle hidden); a failed switch hides the front-camera toggle.
        [Fact]
        public void NoFlashAndNoFrontCameraDowngrade()
        {
            // Both flags are cleared before launch, so the app's camera checks find neither a
            // torch nor a front camera.
            using (var app = new AppHarness((h, b) => VuforiaHost.hasFlash = VuforiaHost.hasFrontCamera = false))
            {
                Assert.False(App.cameraController.HasFlash);
                Assert.False(Go("Canvas/Main/Flash").activeSelf);
                // The front-camera toggle shows until this switch fails; the failure then hides it
                // and keeps the rear camera.
                app.Command("tap Canvas/Main/FrontCamera");
                Assert.False(App.cameraController.HasFrontCamera);
                Assert.False(App.IsFrontFacingCamera);
                Assert.False(Go("Canvas/Main/FrontCamera").activeSelf);
            }
        }

        [Fact]
        public void FirstLaunchAsksBirthDateThenFirstTimeScreenAndMenuReopensIt()
        {
            using (var app = new AppHarness(null, false, true))
            {
                // These arguments lead, after startup, to the birth date screen, which can take up
                // to 900 frames to show.
                Assert.True(app.RunUntil(() => Mode == "BirthDate", 900));
                BirthDate(app, "February", "31", "2009");
                // 2009 is not a leap year, so the 31st of February becomes the 28th.
                Assert.Equal(new DateTime(2009, 2, 28), DataStore.birthDate);
                Assert.Equal("FirstTime", Mode);
                // DontShowAgain is tapped before Close, and its effect shows after the reload
                // below.
                app.Command("tap Canvas/FirstTime/DontShowAgain");
                app.Command("tap Canvas/FirstTime/Close");
                Assert.Equal("Main", Mode);
                app.Command("tap Canvas/Main/MenuButton");
                app.Command("tap Canvas/Menu/BirthDate");
                Assert.Equal("BirthDate", Mode);
                var dp = Go("Canvas/BirthDate/DatePicker").GetComponent<DatePicker>();
                // The reopened pickers show the saved date.
                Assert.Equal("February 28 2009", dp.monthPicker.selectedItem.name + " " + dp.dayPicker.selectedItem.name + " " + dp.yearPicker.selectedItem.name);
                app.Command("tap Canvas/BirthDate/OK");
                // OK returns to the menu that opened the screen, not to Main.
                Assert.Equal("Menu", Mode);
                // "Don't show again": the next launch goes straight to the main screen.
                EngineHost.Reload();
                Assert.True(app.RunUntil(() => Mode == "Startup", 30));
                // Waits for either screen, so a FirstTime screen would fail the check below rather
                // than time out.
                Assert.True(app.RunUntil(() => Mode == "Main" || Mode == "FirstTime", 900));
                Assert.Equal("Main", Mode);
            }
        }

        // Day count: leap February keeps the 29th, a 30-day month turns the 31st into the 30th. Age: whole years to the birthday.
        [Fact]
        public void DaysPerMonthAndAgeFromBirthDate()
        {
            using (var app = new AppHarness(null, false, true))
            {
                Assert.True(app.RunUntil(() => Mode == "BirthDate", 900));
                // 2000 is a leap year, so February 29 is kept.
                BirthDate(app, "February", "29", "2000");
                Assert.Equal(new DateTime(2000, 2, 29), DataStore.birthDate);
                app.Command("tap Canvas/FirstTime/Close");
                app.Command("tap Canvas/Main/MenuButton");
                app.Command("tap Canvas/Menu/BirthDate");
                BirthDate(app, "April", "31", "2001");
                // April has 30 days, so the 31st becomes the 30th.
                Assert.Equal(new DateTime(2001, 4, 30), DataStore.birthDate);
            }
            // June 9 2024 is the day before the 24th birthday, so the age is 23; on June 10 it is
            // 24.
            Assert.Equal(23, DataStore.Years(new DateTime(2000, 6, 10), new DateTime(2024, 6, 9)));
            Assert.Equal(24, DataStore.Years(new DateTime(2000, 6, 10), new DateTime(2024, 6, 10)));
        }

        // The app data's own message: only its non-empty parts show; its yes sends OnOpenHelpLinkPressed to the
        // AppManager object, whose help message opens the support URL; a link's Cancel opens nothing.
        [Fact]
        public void MessagePartsSendMessageAndLinks()
        {
            // Inserts a message element before <settings, giving it only a title, a yes text and a
            // yes message.
            using (var app = new AppHarness(Live("<settings", "<message title=\"Welcome\" yes_text=\"HELP\" yes_message=\"OnOpenHelpLinkPressed\" />\n  <settings"), false))
            {
                Assert.True(app.RunUntil(() => Mode == "Message", 600));
                Assert.Equal("Welcome", Msg.title.text);
                // In order these are the description, horizontal divider, yes button, no button
                // and vertical divider. Only the yes part has content besides the title.
                Assert.Equal("False False True False False", string.Join(" ", new[] { Msg.description.gameObject, Msg.horizontalDivider, Msg.yesButton, Msg.noButton, Msg.verticalDivider }.Select(g => g.activeSelf)));
                app.Command("tap Canvas/Message/Buttons/Yes");
                Assert.Equal("Get Support", Msg.title.text);
                // The support URL comes from the harness's server.
                Assert.Equal("Learn more at " + app.Server.Url + "support.html.", Msg.description.text);
                app.Command("tap Canvas/Message/Buttons/Yes");
                Assert.Equal(app.Server.Url + "support.html", Application.lastOpenedURL);
                Assert.True(app.RunUntil(() => Pass(app) == "Main", 600));
                // Shop is dismissed with No and opens nothing, while Sample and AppLink are
                // confirmed and open their URLs. Each message closes back to Main.
                foreach (var (link, url) in new[] { ("Shop", (string)null), ("Sample", app.Server.Url + "dev/sample.pdf"), ("AppLink", DataStore.appUrl) })
                {
                    Application.lastOpenedURL = null;
                    app.Command("tap Canvas/Main/MenuButton");
                    app.Command("tap Canvas/Menu/" + link);
                    Assert.Equal("Message", Mode);
                    app.Command(url == null ? "tap Canvas/Message/Buttons/No" : "tap Canvas/Message/Buttons/Yes");
                    Assert.Equal(url, Application.lastOpenedURL);
                    Assert.Equal("Main", Mode);
                }
            }
        }

        [Fact]
        public void EventsReachAnalyticsFromAge13()
        {
            using (var app = new AppHarness(null, false, true))
            {
                Assert.True(app.RunUntil(() => Pass(app) == "Main", 900));
                Assert.Contains("26", Hits("app_open"));
                // Clears the startup hits, so the later checks see only the events below.
                GoogleUniversalAnalytics.Instance.hits.Clear();
                app.Command("target dragon found");
                // A found target sends three tracking hits: dragon, Dragon and Tattoos.
                Assert.True(app.RunUntil(() => Hits("tracking") == "dragon,Dragon,Tattoos", 150));
                app.Command("target dragon lost");
                app.Command("tap Canvas/Main/RecordButton");
                Assert.True(app.RunUntil(() => Mode == "Review", 60));
                // A photo's media hit names the camera in use.
                Assert.Contains("Back Camera", Hits("media"));
                app.Command("tap Canvas/Video/Share");
                Assert.True(app.RunUntil(() => Hits("social") == "Generic Share", 150));
                // Reloading sends a new app_open hit, which is recognised by its label.
                EngineHost.Reload();
                Assert.True(app.RunUntil(() => Hits("app_open").Contains("2048"), 900));
            }
        }

        // A child (born 2020): no analytics event, and a target with minimum_age 13 stays hidden while one without shows.
        [Fact]
        public void UnderThirteenGetsNoAnalyticsAndNoAgeGatedContent()
        {
            // Adds minimum_age 13 to the dragon target only.
            using (var app = new AppHarness(Live("<target name=\"dragon\"", "<target minimum_age=\"13\" name=\"dragon\""), false, true))
            {
                Assert.True(app.RunUntil(() => Mode == "BirthDate", 900));
                // Cleared before the birth date is entered, so the empty list at the end covers
                // every hit after it.
                GoogleUniversalAnalytics.Instance.hits.Clear();
                BirthDate(app, "March", "3", "2020");
                app.Command("tap Canvas/FirstTime/Close");
                app.Command("target dragon found");
                app.Command("target star found");
                // star, which has no age limit, loads its model, while the age-gated dragon model
                // never appears.
                Assert.True(app.RunUntil(() => GameObject.Find("Target: star/star/star_model") != null, 150));
                Assert.Null(GameObject.Find("Target: dragon/dragon/dragon_model"));
                Assert.Empty(GoogleUniversalAnalytics.Instance.hits);
                app.Command("target dragon lost");
                app.Command("target star lost");
            }
        }

        [Fact]
        public void BackReturnsToMainAndPauseResumeKeepsTheScreen()
        {
            using (var app = new AppHarness())
            {
                app.Command("tap Canvas/Main/MenuButton");
                // Pausing and resuming leave the menu open.
                app.Command("pause");
                app.Command("resume");
                Assert.Equal("Menu", Mode);
                app.Command("back");
                Assert.Equal("Main", Mode);
                app.Command("tap Canvas/Main/RecordButton");
                Assert.True(app.RunUntil(() => Mode == "Review", 60));
                // Back from Review also returns to Main.
                app.Command("back");
                Assert.Equal("Main", Mode);
            }
        }

        // The screen to restore: a dismissed message goes back to the menu it covered; a video that ends goes back to
        // the menu, not to the video or a message.
        [Fact]
        public void RestoredScreenAfterMessageAndVideo()
        {
            // Writes a 16-byte zero-filled clip.mp4 into the baked folder for PlayFullscreenVideo
            // to load.
            using (var app = new AppHarness((h, baked) => File.WriteAllBytes(Path.Combine(baked, "clip.mp4"), new byte[16])))
            {
                app.Command("tap Canvas/Main/MenuButton");
                // Shows a message with only an OK button over the menu.
                App.ShowMessage(new Message("Note", "", "OK", "", (UnityEngine.Events.UnityAction)null, null));
                app.Command("tap Canvas/Message/Buttons/Yes");
                Assert.Equal("Menu", Mode);
                // PlayFullscreenVideo returns true for this file.
                Assert.True(AppManager.PlayFullscreenVideo("clip.mp4"));
                Assert.True(app.RunUntil(() => Mode == "Video", 60));
                // Waits up to 300 frames for playback to leave Video; the screen restored is the
                // menu underneath.
                Assert.True(app.RunUntil(() => Mode != "Video", 300));
                Assert.Equal("Menu", Mode);
            }
        }

        [Fact]
        public void ResetClearsPrefsAndCacheAndStartsAgain()
        {
            using (var app = new AppHarness())
            {
                // Finding the dragon downloads its model bundle, which is cached as version 2.
                app.Command("target dragon found");
                string bundle = app.Server.Url + "dev/bundles/android/dragon_model";
                Assert.True(app.RunUntil(() => Caching.IsVersionCached(bundle, 2), 150));
                app.Command("target dragon lost");
                // Kept so the test can check that the reset brings up a new AppManager instance.
                AppManager before = App;
                app.Command("tap Canvas/Main/MenuButton");
                // The prefs and the cache are both cleared as soon as the tap is handled; the app
                // then restarts at BirthDate.
                app.Command("tap Canvas/Menu/Reset");
                Assert.False(PlayerPrefs.HasKey("birth_date"));
                Assert.False(Caching.IsVersionCached(bundle, 2));
                Assert.True(app.RunUntil(() => Mode == "BirthDate", 900));
                Assert.NotSame(before, App);
                Assert.True(app.RunUntil(() => Pass(app) == "Main", 300));
            }
        }
    }
}
