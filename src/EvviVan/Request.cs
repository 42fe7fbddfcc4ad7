/*
 * Base for asynchronous loads run as coroutines. Each instance registers itself with
 * RequestManager when constructed. Start resets the state flags, runs the subclass's HandleRequest
 * to completion and then marks the request done. Subclasses report through SetProgress, SetResult
 * and SetError, which update the flags and call the registered progress, complete and failed
 * callbacks. SetProgress also counts stall time, which `timedOut` compares with the timeout.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Events;

namespace EvviVan 
{
    public abstract class Request<T> : IRequest, IDisposable 
    {
        protected T _result;
        protected bool _blocking;
        protected bool _forced;
        protected float _timeOut;
        protected bool _isLoading;
        protected bool _isDone;
        protected bool _succeeded;
        protected float _progress;
        protected float _timeOutDeltaTime;
        protected UnityAction<IRequest> _onComplete;
        protected UnityAction<IRequest> _onFailed;
        protected UnityAction<float> _onProgress;

        //default must be one byte, represents one "item"
        protected int _size = 1;
        /// <summary>
        /// SetResult reports success only while this stays empty, so an earlier SetError keeps the
        /// request marked as failed.
        /// </summary>
        protected string _error = string.Empty;
        
        public Request(float timeOut = 0.0f, bool blocking = false, bool forced = false) 
        {
            _timeOut = timeOut;
            _blocking = blocking;
            _forced = forced;

            // Every instance registers, including helper requests created inside another request's
            // HandleRequest.
            RequestManager.Instance.AddRequest(this);
        }

        public T result {
            get { return _result; }
        }

        public virtual bool isDone {
            get { return _isDone; }
        }

        public virtual bool isLoading {
            get { return _isLoading; }
        }

        public virtual bool succeeded {
            get { return _succeeded; }
        }

        public virtual bool isBlocking {
            get { return _blocking; }
        }

        public virtual bool isForced {
            get { return _forced; }
        }

        public virtual bool timedOut {
            // A timeout of 0 or less disables the check. Otherwise the timeout fires only when
            // accumulated stall time exceeds it.
            get { return (_timeOut > 0f && _timeOutDeltaTime > 0f && _timeOutDeltaTime > _timeOut); }
        }

        public virtual float progress {
            get { return _progress; }
        }

        public virtual int size {
            get { return _size; }
        }

        public virtual string error {
            get { return _error; }
        }

        /// <summary>
        /// Handlers are combined into multicast delegates, so registering the same handler twice
        /// makes it run twice. Null arguments are skipped.
        /// </summary>
        public void RegisterCallbacks(UnityAction<IRequest> onComplete = null, UnityAction<IRequest> onFailed = null, UnityAction<float> onProgress = null) {
            if (onComplete != null) {
                _onComplete += onComplete;
            }

            if (onFailed != null) {
                _onFailed += onFailed;
            }

            if (onProgress != null) {
                _onProgress += onProgress;
            }
        }

        public void UnregisterCallbacks(UnityAction<IRequest> onComplete = null, UnityAction<IRequest> onFailed = null, UnityAction<float> onProgress = null) {
            if (onComplete != null) {
                _onComplete -= onComplete;
            }

            if (onFailed != null) {
                _onFailed -= onFailed;
            }

            if (onProgress != null) {
                _onProgress -= onProgress;
            }
        }

        public IEnumerator Start() 
        {
            _timeOutDeltaTime = 0f;
            _isDone = false;
            _isLoading = true;
            _error = string.Empty;
            // In a Unity coroutine this waits until the nested enumerator has finished.
            yield return HandleRequest();
            _isDone = true; //in case anyone uses IEnumerator instead of request.isDone
            _isLoading = false;
        }

        public virtual void Dispose() 
        {

            _onComplete = null;
            _onFailed = null;
            _onProgress = null;
        }

        /// <summary>
        /// The default completes one frame later with whatever `_result` already holds, so it fails
        /// when that is null.
        /// </summary>
        protected virtual IEnumerator HandleRequest() 
        {
            yield return null;
            SetResult(_result);
        }
        protected virtual void SetResult(T value) 
        {
            _result = value;
            // Success requires both an empty error and a non-null result. Exactly one of the
            // complete or failed callbacks is then invoked.
            _succeeded = string.IsNullOrEmpty(_error) && _result != null;
            _isDone = true;
            _isLoading = false;
            _progress = 1f;
            if (_onProgress != null) 
            {
                _onProgress(_progress);
            }
            if (_succeeded && _onComplete != null) 
            {
                _onComplete(this);
            }
            else if (!_succeeded && _onFailed != null) 
            {
                _onFailed(this);
            }
        }
        protected virtual void SetProgress(float value) 
        {
            // Any rise in progress resets the stall time. Otherwise the frame's deltaTime is
            // added, capped at 0.1 s. For example, with a 4 s timeout and progress stuck, at least
            // 40 frames must pass before `timedOut` becomes true.
            if (value > _progress) {
                _timeOutDeltaTime = 0.0f;
            }
            else {
                _timeOutDeltaTime += Mathf.Clamp(Time.deltaTime, 0f, 0.1f);
            }
            _progress = value;
            if (_onProgress != null) 
            {
                _onProgress(_progress);
            }
        }
        protected virtual void SetSize(int value) 
        {
            _size = value;
        }
        protected virtual void SetError(string value) 
        {
            _error = value;
            _succeeded = false;
            _isDone = true;
            _isLoading = false;
            // Progress is set to 1 on failure, so ProgressBar counts a failed request's full size
            // as finished.
            _progress = 1f;
            if (_onProgress != null) 
            {
                _onProgress(_progress);
            }
            if (_onFailed != null) 
            {
                _onFailed(this);
            }
        }

        /// <summary>
        /// Used by the dataset request to confirm that both saved files are present before loading
        /// them by absolute path.
        /// </summary>
        protected static bool DoesLocalFileExist(string fileName) {
            FileInfo fileInfo = new FileInfo (fileName);

            if (fileInfo == null || !fileInfo.Exists) {
                return false;
            }
            return true;
        }
    }
}
