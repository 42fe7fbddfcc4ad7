/*
 * Combines a set of IRequests into one fraction, weighted by each request's size. The fraction is
 * shown on an Image fill or a Slider, optionally with text, and passed to a progress callback.
 * Each added request gets this bar's OnComplete, OnFailed and OnProgress handlers, and every event
 * recomputes the total. Once all requests are done, Stop unsubscribes, disposes and clears them,
 * hides the container and reports the stopped state. Callbacks and UI are meant to be registered
 * before Start, which can also run automatically when requests are added.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EvviVan {
    public class ProgressBar 
    {
        /// <summary>
        /// Set by Start and cleared by Stop. It is checked so that automatic starts do not restart
        /// a running bar.
        /// </summary>
        public bool isRunning;
        /// <summary>
        /// The displayed fraction, from 0 to 1. With smoothing on, it lags behind the true
        /// fraction.
        /// </summary>
        public float totalProgress;
        private UnityAction<float> _onBarProgress;
        private UnityAction<bool> _onStateChanged;
        private List<IRequest> _requests = new List<IRequest>();

        private bool _smoothProgress;
        private float _damping = 5.0f;

        private ProgressBarTextMode _textMode;

        

        private GameObject _progressBarGO;
        private Image _imageElement;
        private Slider _sliderElement;
        private Text _textElement;
        private string _text;

        private int _maxRequests;
        
        /// <summary>
        /// Time of the last recompute, used to scale the smoothing step.
        /// </summary>
        private float _lastTimeProgressWasUpdated;

        public int totalRequests {
            get 
            {
                return _requests.Count;
            }
        }

        /// <summary>
        /// Counts every request not yet done, so it includes the active ones.
        /// </summary>
        public int queuedRequests {
            get 
            {
                return _requests.Count(request => !request.isDone);
            }
        }

        public int activeRequests {
            get 
            {
                return _requests.Count(request => request.isLoading);
            }
        }

        public void RegisterCallbacks(UnityAction<float> onBarProgress, UnityAction<bool> onBarStateChanged) 
        {
            _onBarProgress = onBarProgress;
            _onStateChanged = onBarStateChanged;
        }
        public void RegisterUI(GameObject containerGO, Image imageElement, Text textElement = null) 
        {
            _progressBarGO = containerGO;
            _imageElement = imageElement;
            _textElement = textElement;
        }

        /// <summary>
        /// Each overload sets only its own element, so registering a Slider after an Image leaves
        /// both being updated.
        /// </summary>
        public void RegisterUI(GameObject containerGO, Slider sliderElement, Text textElement = null) 
        {
            _progressBarGO = containerGO;
            _sliderElement = sliderElement;
            _textElement = textElement;
        }

        /// <summary>Starts the progress bar, must register progress:OnProgress, state:OnStateChanged</summary>
        public void Start(ProgressBarTextMode textMode = ProgressBarTextMode.ShowPercentageProgress, string text = "", bool smoothProgress = false, float damping = 5.0f) 
        {
            DebugManager.Log("[ProgressBar] Start");
            _textMode = textMode;
            _text = text;
            _smoothProgress = smoothProgress;
            _damping = damping;

            // Resetting to zero makes a smoothed bar rise from empty instead of from the previous
            // run's value.
            totalProgress = 0.0f;
            isRunning = true;

            if (_progressBarGO != null) 
            {
                _progressBarGO.SetActive(true);
            }

            if (_onStateChanged != null) 
            {
                _onStateChanged.Invoke(true);
            }

            UpdateProgress();
        }

        /// <summary>Stops the progress bar, hides containerGO. De-registers all requests</summary>
        public void Stop() 
        {
            // Disposing clears each request's callbacks. Requests that are still running
            // afterwards report to no one.
            Debug.LogWarning("[ProgressBar] Stop");
            isRunning = false;
            totalProgress = 0;

            foreach (var request in _requests) 
            {
                request.UnregisterCallbacks(OnComplete, OnFailed, OnProgress);
                request.Dispose();
            }

            _requests.Clear();

            if (_progressBarGO != null) 
            {
                _progressBarGO.SetActive(false);
            }
            
            if (_onStateChanged != null) 
            {
                _onStateChanged.Invoke(false);
            }
        }

        public void RemoveRequest(IRequest request) 
        {
            _requests.Remove(request);
            request.UnregisterCallbacks(OnComplete, OnFailed, OnProgress);
        }

        public void AddRequest(IRequest request, bool autoStart = false) 
        {
            request.RegisterCallbacks(OnComplete, OnFailed, OnProgress);
            _requests.Add(request);

            // Without autoStart, or when the bar is already running, the request simply joins the
            // current total.
            if (autoStart && ! isRunning) 
            {
                Start(ProgressBarTextMode.ShowPercentageProgress, string.Empty, false, 5.0f);
            }
        }

        public void AddRequests(List<IRequest> requests, bool autoStart = false) 
        {
            foreach (IRequest request in requests) 
            {
                // Each request is added without autoStart, so the bar starts at most once for the
                // whole list.
                AddRequest(request);
            }
            
            if (autoStart && ! isRunning) 
            {
                Start(ProgressBarTextMode.ShowPercentageProgress, string.Empty, false, 5.0f);
            }
        }

        private void OnComplete(IRequest request) 
        {
            UpdateProgress();
            // Failed and completed requests both count as done, so a failure does not keep the bar
            // open.
            if (_requests.All(r => r.isDone)) {
                Stop();
            }
        }

        private void OnFailed(IRequest request) 
        {
            UpdateProgress();
            if (_requests.All(r => r.isDone)) 
            {
                Stop();
            }
        }

        private void OnProgress(float progress) 
        {
            UpdateProgress();
        }

        private void UpdateProgress() 
        {
            // The counter starts at 1. For example, with 3 requests and 1 done, ShowItemsProgress
            // shows "2 of 3".
            int finished = 1;
            float downloadedSize = 0.0f;
            float totalSize = 0.0f;
            foreach (var r in _requests) {
                totalSize += r.size;
                downloadedSize += r.progress * r.size;
                if (r.isDone) {
                    finished++;
                }
            }

            // Example: request A with size 4 at progress 0.5 and request B with size 1 at progress
            // 1 give (2 + 1) / 5 = 0.6. With no requests the result is 0.
            float newTotalProgress = totalSize > 0.0f ? downloadedSize/totalSize : 0.0f;

            if (_smoothProgress) {
                // Mathf.Lerp clamps its step to 1. For example, 0.1 s since the last update with
                // damping 5 moves the bar halfway toward the target.
                totalProgress = Mathf.Lerp(totalProgress, newTotalProgress, (Time.time - _lastTimeProgressWasUpdated) * _damping);
            }
            else {
                totalProgress = newTotalProgress;
            }

            if (_imageElement != null) {
                _imageElement.fillAmount = totalProgress;
            }

            if (_sliderElement != null) {
                _sliderElement.normalizedValue = totalProgress;
            }

            if (_textElement != null) {
                switch (_textMode) {
                    case ProgressBarTextMode.ShowTextOnly:
                        _textElement.text = _text;
                        break;
                    case ProgressBarTextMode.ShowPercentageProgress:
                        if (string.IsNullOrEmpty(_text)) {
                            // "#0" rounds to a whole number, so 0.456 shows as "46%".
                            _textElement.text = string.Format("{0}%", (totalProgress * 100.0f).ToString("#0"));
                        }
                        else {
                            _textElement.text = string.Format("{0} {1}%", _text, (totalProgress * 100.0f).ToString("#0"));
                        }
                        break;
                    case ProgressBarTextMode.ShowItemsProgress:
                        if (string.IsNullOrEmpty(_text)) {
                            _textElement.text = string.Format("{0} of {1}", finished, _requests.Count);
                        }
                        else {
                            _textElement.text = string.Format("{0} {1} of {2}", _text, finished, _requests.Count);
                        }
                        break;
                }
            }

            if (_onBarProgress != null) {
                _onBarProgress.Invoke(totalProgress);
            }

            _lastTimeProgressWasUpdated = Time.time;
        }
    }
}
