/*
 * Downloads one url through Unity's WWW as a Request<WWW>. The constructors store the url,
 * optional version and cache flag and hand timeout, blocking and forced to the base class.
 * HandleRequest picks how to open the WWW, reports progress each frame until it finishes or times
 * out, and ends with one SetError or SetResult, both of which log before passing on to the base.
 */
using System.Collections;
using UnityEngine;

namespace EvviVan {
    //wrapper for Unity's WWW that plays nice with the RequestManager.
    public class WWWRequest : Request<WWW>
    {
        protected string _url;
        protected WWW _www;
        /// <summary>
        /// -1 means unversioned; HandleRequest treats only 0 or more as a version.
        /// </summary>
        protected int _version = -1;
        /// <summary>
        /// With a version, true goes through Unity's bundle cache (LoadFromCacheOrDownload).
        /// Without one, false adds a random query to http(s) urls so no cache on the way serves a
        /// stale file.
        /// </summary>
        protected bool _useCache;

        public WWWRequest(string url, bool useCache, float timeOut = 0f, bool blocking = false, bool forced = true) : base(timeOut, blocking, forced) 
        {
            _url = url;
            _useCache = useCache;
        }
        public WWWRequest(string url, int version, bool useCache, float timeOut = 0f, bool blocking = false, bool forced = true) : base(timeOut, blocking, forced) 
        {
            _url = url;
            _version = version;
            _useCache = useCache;
        }
        public override void Dispose() 
        {
            _url = string.Empty;
            _www = null;
            base.Dispose();
        }
        protected override IEnumerator HandleRequest() 
        {
            DebugManager.Log("[WWWRequest] Start WWW: " + _url + " version: " + _version + " useCache: " + _useCache);

            bool versioned = _version >= 0;
            if (versioned && _useCache) 
            {
                _www = WWW.LoadFromCacheOrDownload(_url, _version);
            }
            else if (!_useCache && (_url.StartsWith("http://") || _url.StartsWith("https://"))) 
            {
                // A url already holding '?' gets "&t=" plus Random.value, any other gets "?t=";
                // this holds for versioned urls too when useCache is false.
                _www = new WWW(_url + (_url.Contains("?") ? "&" : "?") + "t=" + Random.value);
            }
            else 
            {
                _www = new WWW(_url);
            }

            // timedOut comes from the base class and is checked every frame, so a stalled download
            // still ends the loop.
            while (!_www.isDone && !timedOut) 
            {
                SetProgress(_www.progress);
                yield return null;
            }

            if (timedOut) 
            {
                _www.Dispose();
                SetError("Request Timed-out. " + _timeOutDeltaTime + " > " + _timeOut + " url: " + _url);
            }
            else if (!string.IsNullOrEmpty(_www.error)) 
            {
                SetError("Request Errored. url: " + _url + " error: " + _www.error);
            }
            // A cached bundle has no bytes to look at; its caller checks the assetBundle itself.
            else if (!versioned && (_www.bytes == null || _www.bytes.Length == 0)) 
            {
                SetError("Request Was Empty. url: " + _url);
            }
            else if (!versioned && _www.text.StartsWith("<Error")) 
            {
                // Versioned requests, cached or not, skip both body checks; for others a body
                // beginning "<Error" counts as a failure even when WWW reports none.
                SetError("Request Contained Error. url: " + _url + " error: " + _www.text);
            }
            else 
            {
                // The WWW itself is the result, so callers read text, bytes or the bundle from it.
                SetResult(_www);
            }
        }
        protected override void SetResult(WWW value) 
        {
            DebugManager.Log("[WWWRequest] SetResult: url: " + _url);

            base.SetResult(value);
        }
        protected override void SetError(string value) 
        {
            // Through DebugManager, errors always log while results log only in full debug mode.
            DebugManager.LogError("[WWWRequest] SetError: error: " + value);

            base.SetError(value);
        }
    }
}
