/*
 * Records the screen as a GIF through the SA.GIF Recorder and reports the result through the
 * IVideoRecorder callbacks. OnEnable takes the main camera, creates the recorder, subscribes to
 * its events and sets it up; the recorder is only created once a camera is found. StartRecording
 * sets the recorder up again, starts it and runs a coroutine that counts frames and clamped time,
 * reporting progress each frame. StopRecording, called by the caller or by the coroutine at the
 * time limit, stops the recorder and asks it to save. The saved-file event then passes the path
 * and measured length to OnRecordingStopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;

using SA.GIF; 

namespace EvviVan
{
	public abstract class GIF_VideoRecorder : MonoBehaviour , IVideoRecorder
  {
    private Recorder _recorder = null;
    private Camera _camera = null;
		
    private bool _isRecording = false;
    private int _lastVideoFrames = 0;
    private float _lastVideoLength = 0;
    
    private bool _recordMicrophone = false;
    private bool _didComplete = false;
    
    private float _minVideoLength = 1f;
    private float _maxVideoLength = 5f;
    
    private string _lastVideoName = "lastVideo";

    // interface IVideoRecorder
    public bool IsRecordingSupported { get { return true; } }
    public bool IsRecordingRequested { get { return _isRecording; } }
    public bool IsRecordingVideo { get { return _isRecording; } }
    public bool HideUI { get { return false; } }

    // interface implementation
    public UnityAction OnRecordingChangedAvailability { get; set; }
    public UnityAction OnRecordingFailed { get; set; }
    public UnityAction<bool> OnPrepareForStartRecording { get; set; }
    public UnityAction<bool> OnPrepareForStopRecording { get; set; }
    public UnityAction OnRecordingStarted { get; set; }
    public UnityAction<string, float> OnRecordingStopped { get; set; }
    public UnityAction<float> OnRecordingProgress { get; set; }

    void OnEnable() 
    {
      if(_camera == null) {
        _camera = Camera.main;
        if(_camera == null) {
          Debug.LogWarning("You are trying to create recorder with NO Camera!");
          return;
        }
      }

      _recorder = new Recorder(null); 
      _recorder.OnPreProcessingDone += Recorder_OnPreProcessingDone;
      _recorder.OnFileSaveProgress += Recorder_OnFileSaveProgress;
      _recorder.OnFileSaved += Recorder_OnFileSaved;
      // Initial setup at a quarter of the screen size, truncated by the int cast; for example,
      // 1920x1080 gives 480x270.
      _recorder.Setup(false, (int)(Screen.width * 0.25f), (int)(Screen.height * 0.25f), 15, _maxVideoLength, 0, 100);

      if(OnRecordingChangedAvailability != null) OnRecordingChangedAvailability();// Changed status
    }

    public void StartRecording()
    {
      // Returning here keeps a second coroutine from starting while one is already counting.
      if(_isRecording) return;
      DebugManager.Log("[GIF_Video] Starting Recording");

      if(OnPrepareForStartRecording != null) OnPrepareForStartRecording(HideUI);

      // Each recording is set up again at half the screen size; for example, 1920x1080 gives
      // 960x540.
      _recorder.Setup(false, (int)(Screen.width * 0.5f), (int)(Screen.height * 0.5f), 15, _maxVideoLength, 0, 100);
      _isRecording = true;
      _didComplete = false;

      _recorder.Record();

      if(OnRecordingStarted != null) OnRecordingStarted();

      StartCoroutine(RecordingCoroutine());
    }
    public void StopRecording()
    {
      if(!_isRecording) return;
      DebugManager.Log("[GIF_Video] Stopping Recording");
      // Progress is reset to zero for listeners before stopping.
      if(OnRecordingProgress != null) OnRecordingProgress(0);

      if(OnPrepareForStopRecording != null) OnPrepareForStopRecording(HideUI);

      _recorder.Stop();
      // The path is not returned here; it reaches callers later, through Recorder_OnFileSaved.
      _recorder.Save(_lastVideoName);
      
      _isRecording = false;
      _didComplete = false;
    }

    /// <summary>
    /// Each frame adds deltaTime clamped to 0.1 s, so a 0.5 s hitch counts as 0.1 s. After a stop,
    /// the loop still runs until 12 frames are counted. At 5 s it ends; at 60 fps that is about 300
    /// frames.
    /// </summary>
    IEnumerator RecordingCoroutine()
    {
      // Set Flags
      _lastVideoLength = 0f;
      _lastVideoFrames = 0;

      // Loop Coroutine while recording
      while ((_isRecording || _lastVideoFrames < 12) && _lastVideoLength < _maxVideoLength)
      {
        var progress = _lastVideoLength / _maxVideoLength;
        if(OnRecordingProgress != null) OnRecordingProgress(progress);

        _lastVideoFrames += 1;
        _lastVideoLength += Mathf.Clamp(Time.deltaTime, 0f, 0.1f);

        yield return null;
      }

      // StopRecording is called here only when the time limit ended the loop while recording was
      // still on.
      if (_isRecording) StopRecording();
    }

    #region EventListeners
    // When the GIF video has completed
    private void Recorder_OnFileSaved(int id, string path)
    {
      _didComplete = true;

      if (!path.Contains("://")) path = "file://" + path;

      DebugManager.Log("[GIF_Video] Recorder_OnFileSaved: " + path);

      // The length passed on is the clamped time summed by the coroutine, not a value read from
      // the file.
      if(OnRecordingStopped != null) OnRecordingStopped(path, _lastVideoLength);
    }
    //Called when FrameCachePersister Thread is running
    private void Recorder_OnFileSaveProgress(int id, float progress) 
    {
    }
    //Called when PreProcessor is done with PreProcessing, that means Cache is ready to Save on Disk when you call Save();
    private void Recorder_OnPreProcessingDone()
    {
      DebugManager.Log("[GIF_Video] Recorder_OnPreProcessingDone");
    }
    #endregion
  }
}
