/*
 * Wraps a UniWeb GET request in the Request base so it reports progress and a stall timeout
 * through RequestManager. The result is the `HTTP.Request` object itself, and callers read
 * `response.Text` or `response.Bytes` from it. By default the request is non-blocking and forced,
 * and its zero timeout disables `timedOut`.
 */
using System.Collections;
using UnityEngine;

namespace EvviVan {
    //wrapper for UniWeb HTTP.Request that plays nice with the RequestManager.
    public class HttpRequest : Request<HTTP.Request>
    {
        protected string _url;
        protected HTTP.Request _www;
        /// <summary>
        /// Nothing reads it.
        /// </summary>
        protected int _version = -1;

        public HttpRequest(string url, float timeOut = 0f, bool blocking = false, bool forced = true) : base(timeOut, blocking, forced) 
        {
            _url = url;
        }
        /// <summary>
        /// Drops references only. The underlying transfer is not aborted here.
        /// </summary>
        public override void Dispose() 
        {
            _url = string.Empty;
            _www = null;
            base.Dispose();
        }
        protected override IEnumerator HandleRequest() 
        {
            

            DebugManager.Log("[HttpRequest] Start UniWeb HttpRequest: " + _url);

            _www = new HTTP.Request("GET", _url);
            // Turning off UniWeb's cache makes each GET fetch from the server.
            _www.useCache = false;
            _www.Send();
            // `timedOut` turns true only after progress stops rising for longer than `_timeOut`.
            // `SetProgress` resets the stall counter on every increase.
            while (!_www.isDone && !timedOut) 
            {
                SetProgress(_www.Progress);
                yield return null;
            }
            
            // The checks run in this order, and the first match decides the outcome: timeout,
            // transport exception, empty body, then an error document.
            if (timedOut) 
            {
                SetError("Request Timed-out. " + _timeOutDeltaTime + " > " + _timeOut + " url: " + _url);
            }
            else if (_www.exception != null) 
            {
                SetError("Request Errored. url: " + _url + " error: " + _www.exception.Message);
            }
            else if (_www.response == null || _www.response.Bytes == null || _www.response.Bytes.Length == 0) 
            {
                SetError("Request Was Empty. url: " + _url);
            }
            //errors should be handled in www.error but I have had situations where the file downloaded was actually an error message.
            else if (_www.response != null && _www.response.Text.StartsWith("<Error")) 
            {
                SetError("Request Contained Error. url: " + _url + " error: " + _www.response.Text);
            }
            else 
            {
                SetResult(_www);
            }
        }

        

        protected override void SetResult(HTTP.Request value) 
        {
            DebugManager.Log("[HttpRequest] SetResult: url: " + _url );

            base.SetResult(value);
        }
        protected override void SetError(string value) 
        {
            DebugManager.LogError("[HttpRequest] SetError: error: " + value);

            base.SetError(value);
        }
    }
}
