/*
 * Checks ProgressBar against requests moved by hand. HandRequest stays loading until it is
 * released and reports whatever progress, result or error the test gives it. One test registers a
 * Slider and a show/hide callback and weighs two requests by size. The other registers an Image
 * and checks the text each ProgressBarTextMode writes once one of two requests has finished.
 */
using System.Collections;
using System.Collections.Generic;
using EvviVan;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace App.Tests.Core
{
    // A request the test moves by hand: progress, then success or failure; it runs until released.
    class HandRequest : Request<string>
    {
        public bool release;
        /// <summary>
        /// The size becomes this request's weight in the bar's overall progress.
        /// </summary>
        public HandRequest(int size = 1, bool forced = true, bool blocking = false) : base(0f, blocking, forced) { _size = size; }
        public void Report(float p) { SetProgress(p); }
        /// <summary>
        /// Sets release first, so HandleRequest's loop can end, then reports the outcome.
        /// </summary>
        public void Finish(bool ok) { release = true; if (ok) SetResult("done"); else SetError("failed"); }
        protected override IEnumerator HandleRequest() { while (!release) yield return null; }
    }

    [Collection("Engine")]
    public class ProgressBarTests
    {
        public ProgressBarTests() { Engine.FreshPaths(); }

        [Fact]
        public void WeighsRequestsBySizeAndStopsWhenAllAreDone()
        {
            var go = new GameObject("bar");
            var slider = go.AddComponent<Slider>();
            var text = new GameObject("text").AddComponent<Text>();
            var bar = new ProgressBar();
            bool? shown = null;
            // The second callback records each show (true) or hide (false) the bar signals.
            bar.RegisterCallbacks(p => { }, s => shown = s);
            bar.RegisterUI(go, slider, text);
            // The total weight is 4096 + 524288 = 528384.
            HandRequest small = new HandRequest(4096), big = new HandRequest(524288);
            bar.AddRequests(new List<IRequest> { small, big }, true);
            Assert.True(shown);
            small.Report(0.5f);
            big.Report(0.1f);
            // The normalized value is (0.5 × 4096 + 0.1 × 524288) / 528384 ≈ 0.1031, and the text
            // shows it as 10%.
            Assert.Equal((2048f + 52428.8f) / 528384f, slider.normalizedValue, 4);
            Assert.Equal("10%", text.text);
            small.Finish(true);
            // With one of the two requests finished, the bar keeps running.
            Assert.True(bar.isRunning);
            // A failure also counts as done: with both requests finished, the bar stops, its
            // object is deactivated and the callback gets false.
            big.Finish(false);
            Assert.False(bar.isRunning);
            Assert.False(go.activeSelf);
            Assert.False(shown);
            Object.Destroy(go); Object.Destroy(text.gameObject);
        }

        [Theory]
        [InlineData(ProgressBarTextMode.ShowTextOnly, "Wait", "Wait")]
        [InlineData(ProgressBarTextMode.ShowPercentageProgress, "", "50%")]
        [InlineData(ProgressBarTextMode.ShowPercentageProgress, "Load", "Load 50%")]
        [InlineData(ProgressBarTextMode.ShowItemsProgress, "", "2 of 2")]
        [InlineData(ProgressBarTextMode.ShowItemsProgress, "Item", "Item 2 of 2")]
        public void WritesTextInEachMode(ProgressBarTextMode mode, string label, string expected)
        {
            var go = new GameObject("bar");
            var image = go.AddComponent<Image>();
            var text = go.AddComponent<Text>();
            var bar = new ProgressBar();
            bar.RegisterUI(go, image, text);
            HandRequest done = new HandRequest(), waiting = new HandRequest();
            bar.AddRequest(done);
            bar.AddRequest(waiting);
            // The requests are added one by one, and Start then sets the text mode and label.
            bar.Start(mode, label);
            done.Finish(true);
            // With one of two done, percentage mode gives 50% and items mode gives 2 of 2. A label
            // is joined by one space, and an empty label leaves the bare figure.
            Assert.Equal(expected, text.text);
            Assert.Equal(0.5f, image.fillAmount, 4);
            // Ends the waiting request's loop without setting a result or an error.
            waiting.release = true;
            Object.Destroy(go);
        }
    }
}
