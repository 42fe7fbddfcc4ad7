/*
 * Records video through the iVidCapPro components and reports the outcome through the
 * IVideoRecorder callbacks. Start finds or adds the capture, audio, video and edit components and
 * registers the session delegates. StartRecording only sets the flag and starts a coroutine. The
 * coroutine begins the session, retrying once at a fixed resolution if the first size is too
 * large, and counts clamped time up to 30 s. After StopRecording clears the flag, the coroutine
 * ends the session, discarding or saving the clip by its length. The result arrives through
 * HandleSessionComplete or a failure callback; discarded clips and editor runs get a null path at
 * once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

namespace EvviVan
{
	public abstract class IVC_VideoRecorder : MonoBehaviour , IVideoRecorder
  {
    private iVidCapPro _videoCapturer = null;
    private iVidCapProEdit _videoEditor = null;
    private iVidCapProAudio _audioRecorder = null;
    private iVidCapProVideo _videoRecorder = null;
		
    private bool _bRecording = false;
    private int _lastVideoFrames = 0;
    private float _lastVideoLength = 0;
    
    private bool _recordMicrophone = false;
    private bool _didComplete = false;
    
    private float _minVideoLength = 1f;
    private float _maxVideoLength = 30f;
    
    private string _lastVideoName = "lastVideo";

    // interface IVideoRecorder
    public bool IsRecordingSupported { get { return false; }}
    public bool IsRecordingRequested { get { return _bRecording; } }
    public bool IsRecordingVideo { get { return _bRecording; } }
    public bool HideUI { get { return false; } }

    // interface implementation
    public UnityAction OnRecordingChangedAvailability { get; set; }
    public UnityAction OnRecordingFailed { get; set; }
    public UnityAction<bool> OnPrepareForStartRecording { get; set; }
    public UnityAction<bool> OnPrepareForStopRecording { get; set; }
    public UnityAction OnRecordingStarted { get; set; }
    public UnityAction<string, float> OnRecordingStopped { get; set; }
    public UnityAction<float> OnRecordingProgress { get; set; }

    void Start() 
    {
      // When a capturer already exists, its own setup is used and the audio and video lookup below
      // is skipped, so those fields stay null.
      _videoCapturer = FindObjectOfType<iVidCapPro>();
      if (_videoCapturer == null)
      {
        _videoCapturer = Camera.main.gameObject.AddComponent<iVidCapPro>();
        _audioRecorder = FindObjectOfType<iVidCapProAudio>();
        if (_audioRecorder == null)
        {
          // The audio component is added to the object that holds the AudioListener.
          _audioRecorder = FindObjectOfType<AudioListener>().gameObject.AddComponent<iVidCapProAudio>();
        }
        _audioRecorder.muteSceneAudio = _recordMicrophone;

        _videoRecorder = FindObjectOfType<iVidCapProVideo>();
        if (_videoRecorder == null)
        {
          _videoRecorder = Camera.main.gameObject.AddComponent<iVidCapProVideo>();
        }

        // Capture uses this single video component and takes its sound from the audio component
        // found above.
        _videoCapturer.videoCameras = new iVidCapProVideo[] { _videoRecorder };
        _videoCapturer.saveAudio = _audioRecorder;
      }

      // The delegates are registered whether the capturer was found or created.
      _videoCapturer.RegisterSessionCompleteDelegate( HandleSessionComplete );
      _videoCapturer.RegisterSessionErrorDelegate( HandleSessionError );
      _videoCapturer.SetDebug( Debug.isDebugBuild );

      _videoEditor = FindObjectOfType<iVidCapProEdit>();
      if (_videoEditor == null)
      {
        _videoEditor = _videoCapturer.gameObject.AddComponent<iVidCapProEdit>();
      }

      if(OnRecordingChangedAvailability != null) OnRecordingChangedAvailability();// Changed status
    }

    public void StartRecording()
    {
      if(_bRecording) return;
      DebugManager.Log("[IVC_VideoRecorder] Starting iVidCap");

      if(OnPrepareForStartRecording != null) OnPrepareForStartRecording(HideUI);

      // OnRecordingStarted is not raised here; the coroutine raises it only after the session
      // begins with Ok.
      _bRecording = true;
      _didComplete = false;

	    StartCoroutine( RecordingCoroutine() );
    }
    public void StopRecording()
    {
      if(!_bRecording) return;
      DebugManager.Log("[IVC_VideoRecorder] Stopping iVidCap");

      if(OnPrepareForStopRecording != null) OnPrepareForStopRecording(HideUI);

      // Clearing the flag lets the coroutine's loop end, and the coroutine then ends the session;
      // this method never calls iVidCapPro itself.
      _bRecording = false;
      _didComplete = false;
    }

    public void HandleSessionComplete()
    {
      _didComplete = true;

      string path = Application.persistentDataPath +  "/" + _lastVideoName + ".mov";
      if (!path.Contains("://")) path = "file://" + path;

      DebugManager.Log("[IVC_VideoRecorder] HandleSessionComplete: " + path);

      if(OnRecordingStopped != null) OnRecordingStopped(path, _lastVideoLength);
    }
    public void HandleSessionError(iVidCapPro.SessionStatusCode errorCode)
    {
      // Setting this ends the coroutine's wait loop, and the check after that loop then reports no
      // second failure.
      _didComplete = true;
      DebugManager.Log("[IVC_VideoRecorder] HandleSessionError");

      if(OnRecordingFailed != null) OnRecordingFailed();
    }

    IEnumerator RecordingCoroutine()
    {
      var width = Screen.width;
      var height = Screen.height;

      var audioSettings = _recordMicrophone ? iVidCapPro.CaptureAudio.Microphone : iVidCapPro.CaptureAudio.OfF;
      iVidCapPro.SessionStatusCode response = _videoCapturer.BeginRecordingSession( _lastVideoName, width, height, 30f, audioSettings, iVidCapPro.CaptureFramerateLock.NativeGroup ); 
      // On this code a fixed size is picked by orientation and aspect. For example, landscape
      // 2436x1125 has aspect 2.17, above 1.4, so it gives 1280x720; 2048x1536 has aspect 1.33 and
      // gives 1024x768. Portrait sizes are the mirror image.
      if (response == iVidCapPro.SessionStatusCode.GreaterThanMaxResolution)
      {
        if (width > height)
        {
            float aspect = (float)width / height;
            DebugManager.Log("IVC Record - Landscape aspect:" + aspect);
            if (aspect > 1.4f)
            {
                width = 1280;
                height = 720;
            }
            else
            {
                width = 1024;
                height = 768;
            }
        }
        else
        {
            float aspect = (float)height / width;
            DebugManager.Log("IVC Record - Portrait aspect:" + aspect);
            if (aspect > 1.4f)
            {
                width = 720;
                height = 1280;
            }
            else
            {
                width = 768;
                height = 1024;
            }
        }

        // The second result is not retried; anything but Ok falls into the failure branch below.
        response = _videoCapturer.BeginRecordingSession( _lastVideoName, width, height, 30f, audioSettings, iVidCapPro.CaptureFramerateLock.NativeGroup ); 
      }

      // A session that fails to begin is reported as failed and never ended.
      if (response != iVidCapPro.SessionStatusCode.Ok)
      {
        _bRecording = false;
        if(OnRecordingFailed != null) OnRecordingFailed();
        yield break;
      }

      if(OnRecordingStarted != null) OnRecordingStarted();

      // Set Flags
      _lastVideoLength = 0f;
      _lastVideoFrames = 0;

      // Loop Coroutine while recording
      while ((_bRecording || _lastVideoFrames < 12) && _lastVideoLength < _maxVideoLength)
      {
        // Progress is length over 30 s; for example, 15 s gives 0.5. The loop keeps running after
        // a stop until 12 frames are counted.
        var progress = _lastVideoLength / _maxVideoLength;
        if(OnRecordingProgress != null) OnRecordingProgress(progress);

        _lastVideoFrames += 1;
        _lastVideoLength += Mathf.Clamp(Time.deltaTime, 0f, 0.1f);

        yield return null;
      }

      // Raised when the 30 s limit ended the loop while recording was still on.
      if (_bRecording) StopRecording();

      if(OnRecordingProgress != null) OnRecordingProgress(0);

      int framesRecorded = 0;
      try
      {
        // Clips under 1 s are discarded, for example a 0.8 s clip; longer ones are saved
        // asynchronously.
        var disposition = _lastVideoLength < _minVideoLength ? iVidCapPro.VideoDisposition.Discard : iVidCapPro.VideoDisposition.SaveAsync;
        var status = _videoCapturer.EndRecordingSession(disposition, ref framesRecorded);
        DebugManager.Log("[IVC_VideoRecorder] EndRecordingSession: " + status);
      }
      catch (System.Exception ex)
      {
        // After logging, execution still goes on to the wait below.
        DebugManager.LogError("[IVC_VideoRecorder] EndRecordingSession Failed: " + ex.Message);
        if(OnRecordingFailed != null) OnRecordingFailed();
      }

      // Wait for the saved video to complete
      if (_lastVideoLength >= _minVideoLength && !Application.isEditor)
      {
        // Waits up to 4 s of frame time for either session delegate to set _didComplete; if none
        // does, failure is reported.
        var waitTime = 4f;
        while (!_didComplete && waitTime > 0f)
        {
          waitTime -= Time.deltaTime;
          yield return null;
        }

        if (!_didComplete && OnRecordingFailed != null) OnRecordingFailed();
      } else {
        // Discarded clips and editor runs save no file, so they report completion at once without
        // a path.
        if(OnRecordingStopped != null) OnRecordingStopped(null, _lastVideoLength);
      }
    }
  }
}
