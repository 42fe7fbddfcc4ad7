using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Video;

namespace EvviVan
{
  public abstract class UT_VideoPlayer : MonoBehaviour, IVideoPlayer
  {
    // Input variables
    [SerializeField]
    bool _tapToSkip = false;
    [SerializeField]
    bool _autoPlay = false;
    [SerializeField]
    bool _loop = false;
    [SerializeField]
    string _videoFileName = null;
    [SerializeField]
    GameObject _surfaceGO = null;

    #region Player Implementation
    // IVideoPlayer
    public UnityAction<Texture2D> OnPlaybackReady { get; set; }
    public UnityAction OnPlaybackStarted { get; set; }
    public UnityAction OnPlaybackPaused { get; set; }
    public UnityAction OnPlaybackStopped { get; set; }
    public UnityAction<float> OnPlaybackProgress { get; set; }
    #endregion

    #region Custom Events
    [Serializable]
    public class ValueChangedEvent : UnityEvent<float>
    { }

    public ValueChangedEvent onSeekPositionChanged;
    public ValueChangedEvent onVolumeChanged;
    #endregion

    #region State Variables
    private bool _isLoading = false;
    private bool _isPlaying = false;
    private bool _isPaused = false;
    private bool _isReady = false;
    private bool _isMuted = false;
    public bool IsLoading { get { return _isLoading; } }
    /// <summary>
    /// Both the component's flag and the underlying player must agree, so a player that is still
    /// running after StopVideo is not reported as playing.
    /// </summary>
    public bool IsPlaying { get { return MediaPlayer.isPlaying && _isPlaying; } }
    public bool IsPaused { get { return !MediaPlayer.isPlaying && _isPaused; } }
    public bool IsReady { get { return MediaPlayer.isPrepared && _isReady; } }
    /// <summary>
    /// Only true when the local flag and audio track 0 on the player are both muted; track 0 is the
    /// only track this class mutes or sets volume on.
    /// </summary>
    public bool IsMuted { get { return MediaPlayer.GetDirectAudioMute(0) && _isMuted; } }

    public bool TapToSkip { 
      get { return _tapToSkip; } 
      set { if(_tapToSkip != value) { _tapToSkip = value; } }
    }
    public bool AutoPlay
    {
      get { return _autoPlay; }
      // Pushes the value straight to the player so a new player and the current one start with the
      // same setting.
      set { if(_autoPlay != value) { _autoPlay = value; MediaPlayer.playOnAwake = value;  } }
    }
    public bool Loop
    {
      get { return _loop; }
      set { if(_loop != value) { _loop = value; MediaPlayer.isLooping = value; } }
    }
    public string VideoPath
    {
      get { return _videoFileName; }
      // Assigning a different path reloads at once, which destroys the current player and creates
      // a new one.
      set { if(_videoFileName != value) { _videoFileName = value; LoadVideo(_videoFileName); } }
    }
    public GameObject SurfaceGO
    {
      get { return _surfaceGO; }
      set { if(_surfaceGO != value) { SetSurfaceGO(value); } }
    }
    #endregion

    #region Private Variables
    private VideoPlayer _mediaPlayer;
    private VideoPlayer MediaPlayer
    {
      get {
        // The player is created lazily on first access, so reading any state property can find or
        // add a VideoPlayer component.
        if(_mediaPlayer == null) {
          _mediaPlayer = gameObject.GetComponentInChildren<VideoPlayer>();// find a VideoPlayer, when first accessing the media player
          if(_mediaPlayer == null) {
            _mediaPlayer = gameObject.AddComponent<VideoPlayer>();// if we also didn't find a VideoPlayer, create one.
          }
          // make sure our auto values are set properly
          _mediaPlayer.playOnAwake = _autoPlay;
          _mediaPlayer.isLooping = _loop;
        }
        return _mediaPlayer;
      }
      set {
        if(_mediaPlayer != value) {
          // Swapping the player does not unsubscribe events from the old one.
          _mediaPlayer = value;
        }
      }
    }

    private RawImage _rawImage;
    private MeshRenderer _meshRenderer;
    private MeshFilter _meshFilter;

    private float _seek = 0.0f;
    private float _volume = 0.0f;
    private bool _wasPlayingOnScrub = false;
    #endregion
    
    #region Public Functions

    // Apply a new rendering surface type
    public void SetSurfaceGO(GameObject value)
    {
      // A null surface falls back to this object, so the checks below always have a target.
      _surfaceGO = (value != null ? value : gameObject);
      _rawImage = null;

      // Attempt to set a RawImage Canvas UI
      if(_surfaceGO.GetComponentInParent<Canvas>()) {
        // attempt to find one if it exists within the canvas
        if(_rawImage == null) {
          // The RawImage is looked up on the current surface each time; an existing renderer is
          // reused, so calling this again with a different mesh surface keeps the earlier one.
          _rawImage = _surfaceGO.GetComponentInChildren<RawImage>(true);
        }
        // no luck, add one to the object
        if(_rawImage == null) {
          _rawImage = _surfaceGO.AddComponent<ScaledRawImage>();
        }
      }
      // Attempt to set Renderable Surface
      else {
        // attempt to find render surface in children objects
        if(_meshRenderer == null) {
          _meshRenderer = _surfaceGO.GetComponentInChildren<MeshRenderer>(true);
        }
        // if mesh renderer is null create a new one
        if(_meshRenderer == null) {
          _meshRenderer = _surfaceGO.AddComponent<MeshRenderer>();
          // The shader is looked up by name at runtime; if it is not included in the build,
          // Shader.Find returns null.
          _meshRenderer.material = new Material(Shader.Find("AVProVideo/Unlit/Opaque (texture+color+fog+stereo support)"));
        }
        // MeshFilter
        if(_meshFilter == null) {
          _meshFilter = _meshRenderer.gameObject.GetComponentInChildren<MeshFilter>(true);
        }
        if(_meshFilter == null) {
          _meshFilter = _meshRenderer.gameObject.AddComponent<MeshFilter>();
        }
      }
    }
    public void LoadVideo(string videoPath)
    {
      // Apply URL path to the video file
      if(!videoPath.Contains("://")) {
        videoPath = DataStore.streamingAssetsPath + videoPath;
      }
      // make sure the final path we load has the file url path appended
      if(!videoPath.Contains("://")) {
        videoPath = "file://" + videoPath;
      }

      DebugManager.Log("[UT_VideoPlayer] LoadVideo: " + videoPath);

      // The stored name becomes the full URL, so a later VideoPath set with the short name counts
      // as a change and reloads.
      _videoFileName = videoPath;

      // The old player is unsubscribed and destroyed at once, so the lookup below cannot find it
      // again and its callbacks cannot reach this component once the new one is attached.
      if (_mediaPlayer != null)
      {
        _mediaPlayer.loopPointReached -= LoopPointReached;
        _mediaPlayer.errorReceived -= ErrorReceived;
        _mediaPlayer.prepareCompleted -= PrepareCompleted;

        DestroyImmediate(_mediaPlayer);
        _mediaPlayer = null;
      }

      if (_rawImage != null)
      {
        // The old frame is cleared; the PrepareCompleted overload that takes a source gives the
        // RawImage the new player's render texture.
        _rawImage.texture = null;
      }

      // After the destroy above this reads a fresh player, so the calls here create it before the
      // handlers are attached.
      if (IsReady || IsPlaying) MediaPlayer.Stop();

      // Blocks Play, Stop and Pause until preparation completes or fails.
      _isLoading = true;

      MediaPlayer.loopPointReached += LoopPointReached;
      MediaPlayer.errorReceived += ErrorReceived;
      // This binds the overload that takes a VideoPlayer; the parameterless PrepareCompleted is
      // not subscribed here.
      MediaPlayer.prepareCompleted += PrepareCompleted;

      // Load the video
      MediaPlayer.source = VideoSource.Url;
      MediaPlayer.url = videoPath;
      MediaPlayer.Prepare();
    }

    public void ToggleMute()
    {
      _isMuted = !_isMuted;
      MediaPlayer.SetDirectAudioMute(0, _isMuted);
    }
    public void PlayVideo()
    {
      // Checks the local flags only; a player that was stopped is no longer prepared, and Play
      // prepares it again.
      if (!_isReady || _isPlaying || _isLoading) 
        return;

      DebugManager.Log("[UT_VideoPlayer] Play Video");

      _isPlaying = true;
      _isPaused = false;

      MediaPlayer.Play();

      if (OnPlaybackStarted != null) OnPlaybackStarted();
    }
    public void StopVideo()
    {
      if (!_isPlaying || _isLoading) 
        return;

      DebugManager.Log("[UT_VideoPlayer] Stop Video");

      // Update Flags
      _isPlaying = false;
      _isPaused = false;

      // Update MediaPlayer
      MediaPlayer.Stop();

      if (OnPlaybackStopped != null) OnPlaybackStopped();
    }
    public void PauseVideo()
    {
      if (!_isPlaying || _isLoading) 
        return;

      DebugManager.Log("[UT_VideoPlayer] Pause Video");

      // Update Flags
      _isPlaying = false;
      _isPaused = true;

      // Update MediaPlayer
      MediaPlayer.Pause();

      if (OnPlaybackPaused != null) OnPlaybackPaused();
    }
    public void RewindVideo()
    {
      // Does nothing while the recorded seek position is still exactly zero.
      if (_seek == 0) return;

      DebugManager.Log("[UT_VideoPlayer] Rewind Video");

      // Seek to beginning
      MediaPlayer.frame = 0;
    }
    public void SeekSliderValueChanged(float value)
    {
      if(value != _seek) {
        _seek = value;

        // Seek to value
        MediaPlayer.frame = Mathf.FloorToInt(_seek * MediaPlayer.frameCount);

        if(onSeekPositionChanged != null) {
          onSeekPositionChanged.Invoke(_seek);
        }
      }
    }
    public void SeekSliderHeldDown()
    {
      // Remembers whether playback should resume on release; only the player is paused, so the
      // component flags stay unchanged.
      _wasPlayingOnScrub = IsPlaying;
      if(_wasPlayingOnScrub) {
        MediaPlayer.Pause();
      }
    }
    public void SeekSliderReleased()
    {
      if(_wasPlayingOnScrub) {
        MediaPlayer.Play();
      }
    }
    public void VolumeSliderValueChanged(float value)
    {
      if(value != _volume) {
        _volume = value;
        
        // Update MediaPlayer
        MediaPlayer.SetDirectAudioVolume(0, _volume);

        if(onVolumeChanged != null) {
          onVolumeChanged.Invoke(_volume);
        }
      }
    }
    #endregion

    #region UnityLifeCycle Functions
    void OnEnable()
    {
      // Initialize our surface to update elements
      SetSurfaceGO(_surfaceGO != null ? _surfaceGO : gameObject);

      // Apply Video Source
      if(!string.IsNullOrEmpty(_videoFileName)) {
        LoadVideo(_videoFileName);
      }

      // Initialize Volume Value
      _volume = MediaPlayer.GetDirectAudioVolume(0);
      if(onVolumeChanged != null) {
        onVolumeChanged.Invoke(_volume);
      }
    }

    void Update()
    {
      // Check for skip touch events
      if (_tapToSkip && IsPlaying && !IsPaused && Input.GetMouseButtonDown(0)) {
        StopVideo();
      }

      // Check for video progression
      if (IsReady && MediaPlayer.frame > 0) {
        // The cast keeps the division in floating point, e.g. frame 75 of 300 gives 0.25.
        _seek = MediaPlayer.frame / (float)MediaPlayer.frameCount;

        if(onSeekPositionChanged != null) {
          onSeekPositionChanged.Invoke(_seek);
        }
        // we don't have a progress event
      }
    }
    #endregion
    
    #region EventListeners
    void PrepareCompleted()
    {
      _isLoading = false;
      _isReady = true;

      // No texture is passed to listeners; the frame is shown through the RawImage or renderer
      // instead.
      if(OnPlaybackReady != null) OnPlaybackReady(null);

      if (_autoPlay) PlayVideo();
    }
    void FrameReady(VideoPlayer source, long frameIndex)
    {
      if (source != _mediaPlayer || _rawImage == null) return;
      
      _rawImage.texture = _mediaPlayer.texture;
    }
    void PrepareCompleted(VideoPlayer source)
    {
      if (source != _mediaPlayer)
        return;

      DebugManager.Log("[UT_VideoPlayer] prepareCompleted");

      if(_rawImage != null) {
        _mediaPlayer.renderMode = VideoRenderMode.RenderTexture;
        // Apply Render Texture to Rw Image
        RenderTexture newRenderTexture = new RenderTexture(_mediaPlayer.texture.width, _mediaPlayer.texture.height,0);
        _rawImage.texture = newRenderTexture;
        _mediaPlayer.targetTexture = newRenderTexture;
      }

      _isLoading = false;
      _isReady = true;

      if(OnPlaybackReady != null) OnPlaybackReady(null);

      if (_autoPlay) PlayVideo();
    }

    void LoopPointReached(VideoPlayer source)
    {
      if (source != _mediaPlayer)
        return;

      DebugManager.Log("[UT_VideoPlayer] loopPointReached");

      // With looping on, the player restarts by itself and the flags stay as they are.
      if (!_loop)
      {
        StopVideo();
      }
    }

    void ErrorReceived(VideoPlayer source, string error)
    {
      if (source != _mediaPlayer)
        return;

      DebugManager.LogError("[UT_VideoPlayer] OnVideoError: error: " + error);

      _isLoading = false;
      _isReady = false;

      // Stops only when playing; a failed load leaves the component not ready and not loading.
      if (_isPlaying) StopVideo();
    }
    #endregion
  }
}
