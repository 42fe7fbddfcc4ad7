/*
 * Runs HttpRequest and WWWRequest against a local TestServer. The server holds a normal file, an
 * empty one and one whose body is an XML Error element, and lacks a fourth name. Completion is
 * observed by stepping frames with Engine.RunUntil and reading isDone, succeeded, error and the
 * callbacks. Further tests cover the time-out, a versioned bundle served from the cache once the
 * server no longer has it, and how DataStore's request manager fills its slots with forced,
 * blocking and plain requests.
 */
using System;
using System.Linq;
using EvviVan;
using UnityEngine;
using Xunit;

namespace App.Tests.Core
{
    [Collection("Engine")]
    public class RequestTests : IDisposable
    {
        readonly TestServer _server = new TestServer();

        public RequestTests()
        {
            Engine.FreshPaths();
            _server.Put("ok.txt", "hello");
            _server.Put("empty.txt", "");
            _server.Put("err.xml", "<Error>AccessDenied</Error>");
        }
        public void Dispose() { _server.Dispose(); }

        static IRequest Make(bool http, string url, float timeOut)
        {
            return http ? (IRequest)new HttpRequest(url, timeOut) : new WWWRequest(url, false, timeOut);
        }

        /// <summary>
        /// Each body maps to an error prefix: empty gives Request Was Empty, an Error element gives
        /// Request Contained Error, and a missing file gives Request Errored. Only ok.txt succeeds.
        /// </summary>
        [Theory]
        [InlineData(true, "ok.txt", "")]
        [InlineData(true, "empty.txt", "Request Was Empty")]
        [InlineData(true, "err.xml", "Request Contained Error")]
        [InlineData(true, "missing.txt", "Request Errored")]
        [InlineData(false, "ok.txt", "")]
        [InlineData(false, "empty.txt", "Request Was Empty")]
        [InlineData(false, "err.xml", "Request Contained Error")]
        [InlineData(false, "missing.txt", "Request Errored")]
        public void RequestSucceedsOrFailsWithItsError(bool http, string file, string error)
        {
            IRequest request = Make(http, _server.Url + file, 0f);
            bool? completed = null;
            request.RegisterCallbacks(r => completed = true, r => completed = false);
            // Waits for a callback as well as isDone, so the next assertion can see which of the
            // two callbacks ran.
            Assert.True(Engine.RunUntil(() => request.isDone && completed != null));
            // completed is true only when the success callback ran, which only the ok.txt rows
            // expect.
            Assert.Equal(error == "", completed);
            Assert.StartsWith(error, request.error);
            if (error == "")
                Assert.Equal("hello", http ? ((HttpRequest)request).result.response.Text : ((WWWRequest)request).result.text);
        }

        // A success with only a failure callback registered calls no callback.
        [Fact]
        public void SuccessDoesNotCallTheFailureCallback()
        {
            IRequest request = Make(true, _server.Url + "ok.txt", 0f);
            bool failed = false;
            request.RegisterCallbacks(null, r => failed = true);
            Assert.True(Engine.RunUntil(() => request.isDone));
            Assert.True(request.succeeded);
            Assert.False(failed);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void StalledRequestTimesOut(bool http)
        {
            // The server holds its reply for 5 s. The 100-frame cap at 1/30 s a frame is about 3.3
            // s of stepped time, past the 0.5 s limit.
            _server.DelayMs = 5000;
            IRequest request = Make(http, _server.Url + "ok.txt", 0.5f);
            Assert.True(Engine.RunUntil(() => request.isDone, 100));
            Assert.False(request.succeeded);
            Assert.StartsWith("Request Timed-out", request.error);
        }

        [Fact]
        public void VersionedBundleComesFromTheCacheOnceLoaded()
        {
            string url = _server.Url + "bundle";
            _server.Put("bundle", "BUNDLE");
            // Loads version 1 of the bundle from the server, using the bundle-loading form of
            // WWWRequest.
            var first = new WWWRequest(url, 1, true);
            Assert.True(Engine.RunUntil(() => first.isDone));
            // With the file gone from the server, version 1 can only succeed from the cache, and
            // version 2, never loaded, fails.
            _server.Content.Remove("bundle");
            WWWRequest again = new WWWRequest(url, 1, true), newer = new WWWRequest(url, 2, true);
            Assert.True(Engine.RunUntil(() => again.isDone && newer.isDone));
            Assert.Equal((true, "BUNDLE", false), (again.succeeded, again.result.text, newer.succeeded));
        }

        [Fact]
        public void ManagerKeepsToItsSlotsAndLeavesOneForNonBlockingRequests()
        {
            // Sets two slots. DataStore.maxRequests is static, so this value stays set after the
            // test.
            DataStore.maxRequests = 2;
            HandRequest a = new HandRequest(forced: false), b = new HandRequest(forced: false), c = new HandRequest(forced: false), f = new HandRequest();
            Engine.RunUntil(() => false, 3);
            // a and b fill both slots and c waits, while f, being forced, loads beyond the limit.
            Assert.Equal(new[] { true, true, false, true }, new[] { a, b, c, f }.Select(r => r.isLoading));
            a.release = f.release = true;
            // Releasing a frees a slot, so c starts.
            Assert.True(Engine.RunUntil(() => c.isLoading, 10));
            b.release = c.release = true;
            // Drains the first set, so none of it still holds a slot in the second part.
            Engine.RunUntil(() => !b.isLoading && !c.isLoading, 10);

            HandRequest x = new HandRequest(forced: false, blocking: true), y = new HandRequest(forced: false, blocking: true), z = new HandRequest(forced: false);
            Engine.RunUntil(() => false, 3);
            // Blocking requests get one slot fewer than maxRequests: x loads and y waits, while
            // the plain z takes the slot left over.
            Assert.Equal(new[] { true, false, true }, new[] { x, y, z }.Select(r => r.isLoading));
            x.release = true;
            Assert.True(Engine.RunUntil(() => y.isLoading, 10));
            y.release = z.release = true;
            Engine.RunUntil(() => !y.isLoading && !z.isLoading, 10);
        }
    }
}
