/*
 * Tests the DataStore helpers: whole years between two dates, the user's age from a saved birth
 * date, the augmentation limit from memory, app data and prefs, formatted saved texts, and
 * accepting app data without settings. Each test starts from fresh paths and the invariant
 * culture, so dates saved with ToString parse back the same. Dispose restores the memory size and
 * culture and clears app data.
 */
using System;
using System.Globalization;
using EvviVan;
using UnityEngine;
using Xunit;

namespace App.Tests.Core
{
    [Collection("Engine")]
    public class DataStoreTests : IDisposable
    {
        readonly int _memory = HostSettings.systemMemorySize;
        readonly CultureInfo _culture = CultureInfo.CurrentCulture;

        public DataStoreTests()
        {
            Engine.FreshPaths();
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            HostSettings.systemMemorySize = _memory;
            DataStore.appData = null;
            CultureInfo.CurrentCulture = _culture;
        }

        /// <summary>
        /// Only anniversaries that have fully passed count. The day before the 24th anniversary
        /// gives 23 and the day itself gives 24. Crossing a year end after one day gives 0. A
        /// leap-day start is not a year older on 28 February of a common year, so it gives 20, not
        /// 21.
        /// </summary>
        [Theory]
        [InlineData("2000-06-10", "2024-06-09", 23)]
        [InlineData("2000-06-10", "2024-06-10", 24)]
        [InlineData("2000-12-31", "2001-01-01", 0)]
        [InlineData("2000-02-29", "2021-02-28", 20)]
        public void YearsCountsOnlyPassedAnniversaries(string start, string end, int years)
        {
            Assert.Equal(years, DataStore.Years(DateTime.Parse(start, CultureInfo.InvariantCulture), DateTime.Parse(end, CultureInfo.InvariantCulture)));
        }

        [Fact]
        public void UserAgeComesFromTheSavedBirthDate()
        {
            // With no birth_date saved the age is 0. A birth date one day short of twenty years
            // gives 19.
            Assert.Equal(0, DataStore.userAge);
            PlayerPrefs.SetString("birth_date", DateTime.Today.AddYears(-20).ToString());
            Assert.Equal(20, DataStore.userAge);
            PlayerPrefs.SetString("birth_date", DateTime.Today.AddYears(-20).AddDays(1).ToString());
            Assert.Equal(19, DataStore.userAge);
        }

        /// <summary>
        /// The app data value 3 is scaled by memory: 256 gives 3, 768 gives 6, 1536 gives 12 and
        /// 3072 gives 24, so each doubling of memory doubles the factor. A max_augmentations pref
        /// of 2 at 1536 gives 8, so the pref replaces the app data value (2 x 4).
        /// </summary>
        [Theory]
        [InlineData(256, -1, 3)]
        [InlineData(768, -1, 6)]
        [InlineData(1536, -1, 12)]
        [InlineData(3072, -1, 24)]
        [InlineData(1536, 2, 8)]
        public void MaxAugmentationsScalesWithMemory(int memory, int pref, int expected)
        {
            // With no app data set, the getter gives 8.
            Assert.Equal(8, DataStore.maxAugmentations);
            HostSettings.systemMemorySize = memory;
            if (pref >= 0) PlayerPrefs.SetInt("max_augmentations", pref);
            DataStore.appData = new AppData();
            DataStore.appData.Settings.maxAugmentations = 3;
            Assert.Equal(expected, DataStore.maxAugmentations);
        }

        // Each read follows the current app data and prefs (new mode or reset, an override's pref).
        [Fact]
        public void MaxAugmentationsFollowsNewAppDataAndPrefs()
        {
            HostSettings.systemMemorySize = 1536;
            DataStore.appData = new AppData();
            Assert.Equal(16, DataStore.maxAugmentations);
            DataStore.appData = new AppData();
            DataStore.appData.Settings.maxAugmentations = 1;
            Assert.Equal(4, DataStore.maxAugmentations);
            PlayerPrefs.SetInt("max_augmentations", 2);
            Assert.Equal(8, DataStore.maxAugmentations);
        }

        // The texts are saved as format strings; the getters fill in what they read.
        [Fact]
        public void SavedTextsAreFormatted()
        {
            DataStore.appData = new AppData();
            foreach (string key in new[] { "support_text", "sample_text", "share_title", "share_text" }) PlayerPrefs.SetString(key, key + " {0}");
            Assert.Equal("support_text http://www.XXXXXXXXX.com|sample_text EvviVan|share_title EvviVan|share_text EvviVan",
                string.Join("|", DataStore.supportText, DataStore.sampleText, DataStore.shareTitle, DataStore.shareText));
        }

        // App data without settings is taken, and the saved values stay.
        [Fact]
        public void AppDataWithoutSettingsKeepsTheSavedValues()
        {
            PlayerPrefs.SetString("min_app_version", "2.0");
            AppData data = new AppData { Settings = null };
            // With Settings null, InitializeAppData must still store the data and must leave the
            // saved min_app_version untouched.
            DataStore.InitializeAppData(data);
            Assert.Same(data, DataStore.appData);
            Assert.Equal("2.0", PlayerPrefs.GetString("min_app_version"));
        }
    }
}
