using System;
using System.Globalization;
using System.Reflection;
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
            ResetAugmentationCache();
            CultureInfo.CurrentCulture = _culture;
        }

        // maxAugmentations is worked out once per run; each case needs a fresh start.
        static void ResetAugmentationCache()
        {
            typeof(DataStore).GetField("_maxAugmentations", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
        }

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
            Assert.Equal(0, DataStore.userAge);
            PlayerPrefs.SetString("birth_date", DateTime.Today.AddYears(-20).ToString());
            Assert.Equal(20, DataStore.userAge);
            PlayerPrefs.SetString("birth_date", DateTime.Today.AddYears(-20).AddDays(1).ToString());
            Assert.Equal(19, DataStore.userAge);
        }

        [Theory]
        [InlineData(256, -1, 3)]
        [InlineData(768, -1, 6)]
        [InlineData(1536, -1, 12)]
        [InlineData(3072, -1, 24)]
        [InlineData(1536, 2, 8)]
        public void MaxAugmentationsScalesWithMemory(int memory, int pref, int expected)
        {
            ResetAugmentationCache();
            Assert.Equal(8, DataStore.maxAugmentations);
            HostSettings.systemMemorySize = memory;
            if (pref >= 0) PlayerPrefs.SetInt("max_augmentations", pref);
            DataStore.appData = new AppData();
            DataStore.appData.Settings.maxAugmentations = 3;
            Assert.Equal(expected, DataStore.maxAugmentations);
        }
    }
}
