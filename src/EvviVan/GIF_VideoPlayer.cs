/*
 * Plays the frames of an SA.GIF.Recorder as a flipbook on a RawImage through the IVideoPlayer
 * members. OnEnable creates the recorder, LoadVideo takes its frames, raises ready and may
 * autoplay, and PlayVideo starts a coroutine that advances one frame per interval set by the
 * recorder's FPS. SetIndex and SetSeek both show a frame and publish the normalised position. The
 * given path is only normalised and logged. Mute and volume change only fields and events.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace EvviVan
{
	public abstract class GIF_VideoPlayer : MonoBehaviour, IVideoPlayer
	{
		#region Inspector Properties


		[SerializeField]
		private bool _tapToSkip;
		[SerializeField]
		private bool _autoPlay;
		[SerializeField]
		private bool _loop;

		[SerializeField]
		private string _videoFileName;
		[SerializeField]
		private GameObject _surfaceGO;

		#endregion // Inspector Properties

		#region IVideoPlayerImplementation

		/// <summary>
		/// With no backing player, these flags are the whole playback state.
		/// </summary>
		private bool _isLoading;
		private bool _isPlaying;
		private bool _isPaused;
		private bool _isReady;
		private bool _isMuted;

		public bool IsLoading
		{
			get { return _isLoading; }
		}
		
		public bool IsPlaying
		{
			get
			{
				return _isPlaying;
			}
		}
		
		public bool IsPaused
		{
			get
			{
				return _isPaused;
			}
		}

		public bool IsReady
		{
			get
			{
				return _isReady;
			}
		}

		public bool IsMuted
		{
			get
			{
				return _isMuted;
			}
		}

		public bool TapToSkip
		{
			get { return _tapToSkip; }
			set
			{
				if (_tapToSkip != value)
				{
					_tapToSkip = value;
				}
			}
		}

		public bool AutoPlay
		{
			get { return _autoPlay; }
			set
			{
				if (_autoPlay != value)
				{
					// AutoPlay and Loop are only stored here; LoadVideo and the coroutine read
					// them.
					_autoPlay = value;
				}
			}
		}

		public bool Loop
		{
			get { return _loop; }
			set
			{
				if (_loop != value)
				{
					_loop = value;
				}
			}
		}

		public string VideoPath
		{
			get { return _videoFileName; }
			set
			{
				if (_videoFileName != value)
				{
					_videoFileName = value;
					LoadVideo(_videoFileName);
				}
			}
		}
		
		public GameObject SurfaceGO
		{
			get { return _surfaceGO; }
			set
			{
				if (_surfaceGO != value)
				{
					SetSurfaceGO(value);
				}
			}
		}

		public UnityAction<Texture2D> OnPlaybackReady { get; set; }

		public UnityAction OnPlaybackStarted { get; set; }

		public UnityAction OnPlaybackPaused { get; set; }

		public UnityAction OnPlaybackStopped { get; set; }

		public UnityAction<float> OnPlaybackProgress { get; set; }

		#endregion // IVideoPlayerImplementation

		#region Private Variables

		/// <summary>
		/// Lets LoadVideo set up the surface once when no surface was set before.
		/// </summary>
		private bool _surfaceSet;

		private float _seek;
		private float _volume;

		private bool _wasPlayingOnScrub;

		#endregion // Private Variables

		#region Set Surface

		public void SetSurfaceGO(GameObject value)
		{
			_surfaceGO = value != null ? value : gameObject;

			var other = _surfaceGO.GetComponent<Graphic>();
			// A GameObject can hold only one Graphic, so any non-RawImage Graphic is removed
			// before ScaledRawImage, itself a RawImage, is added.
			if (other != null && !(other is RawImage))
			{
				DestroyImmediate(other);
			}

			_graphic = _surfaceGO.GetComponent<RawImage>();
			
			if (_graphic == null)
			{
				_graphic = _surfaceGO.AddComponent<ScaledRawImage>();
			}
			
			_surfaceSet = true;
		}
		#endregion // Set Surface

		#region Core

		public void LoadVideo(string videoPath)
		{
			if (!videoPath.Contains("://"))
			{
				videoPath = DataStore.streamingAssetsPath + videoPath;
			}

			if (!videoPath.Contains("://"))
			{
				videoPath = "file://" + videoPath;
			}

			DebugManager.Log("[GIF_VideoPlayer] LoadVideo: " + videoPath);
			_videoFileName = videoPath;

			_isLoading = false;
			// Loading is synchronous: the frames come from the recorder whatever the path says.
			_frames = _recorder.Frames;

			if (_frames.Length == 0)
			{
				DebugManager.Log("[GIF_VideoPlayer] Recorder had no frames to load");
				return;
			}

			if (!_surfaceSet)
			{
				SetSurfaceGO(_surfaceGO);
			}

			// Only the delegate is raised, with a null texture; this class has no onPlaybackReady
			// UnityEvent.
			if (_frames.Length > 0 && OnPlaybackReady != null)
			{
				OnPlaybackReady(null);
			}

			if (_autoPlay)
			{
				PlayVideo();
			}
		}

		public void ToggleMute()
		{
			_isMuted = !_isMuted;
		}

		public void PlayVideo()
		{
			// A pause keeps _isPlaying true, so this check lets a paused player resume.
			if ((_isPlaying && !_isPaused) || _isLoading)
			{
				return;
			}

			DebugManager.Log("[GIF_VideoPlayer] Play Video");
			
			_isPlaying = true;
			_isPaused = false;
			// Resetting the timer makes the first frame wait a full interval.
			_startTime = Time.realtimeSinceStartup;
			
			if (OnPlaybackStarted != null)
			{
				OnPlaybackStarted();
			}

			StartCoroutine(PlaybackCoroutine());
		}

		public void StopVideo()
		{
			// Stopping only clears flags; the coroutine sees _isPlaying false on its next step and
			// ends without calling StopVideo again.
			if (!_isPlaying || _isLoading)
			{
				return;
			}
		
			DebugManager.Log("[GIF_VideoPlayer] Stop Video");
			_isPlaying = false;
			_isPaused = false;

			if (OnPlaybackStopped != null)
			{
				OnPlaybackStopped();
			}
		}

		public void PauseVideo()
		{
			if (!_isPlaying || _isPaused || _isLoading)
			{
				return;
			}

			DebugManager.Log("[GIF_VideoPlayer] Pause Video");
			// Paused playback stays marked playing; the coroutine keeps running but stops
			// advancing frames.
			_isPlaying = true;
			_isPaused = true;

			if (OnPlaybackPaused != null)
			{
				OnPlaybackPaused();
			}
		}

		public void RewindVideo()
		{
			DebugManager.Log("[AVP_VideoPlayer] Rewind Video");
			
			SetIndex(0);
		}

		public void SeekSliderValueChanged(float value)
		{
			if (value != _seek)
			{
				SetSeek(value);
			}
		}

		public void SeekSliderHeldDown()
		{
			_wasPlayingOnScrub = IsPlaying;
			if(_wasPlayingOnScrub)
			{
				// Unlike the AVPro player, scrubbing here goes through PauseVideo and PlayVideo,
				// so their callbacks fire.
				PauseVideo();
			}
		}

		public void SeekSliderReleased()
		{
			if(_wasPlayingOnScrub)
			{
				PlayVideo();
			}
		}

		public void VolumeSliderValueChanged(float value)
		{
			if (value != _volume)
			{
				_volume = value;

				if (onVolumeChanged != null)
				{
					onVolumeChanged.Invoke(_volume);
				}
			}
		}

		[System.Serializable]
		public class ValueChangedEvent : UnityEvent<float>
		{
		};

		public ValueChangedEvent onSeekPositionChanged;
		public ValueChangedEvent onVolumeChanged;
		
		#endregion // Core

		#region MonoBehaviour Messages

		void OnEnable()
		{
			if (_camera == null)
			{
				_camera = Camera.main;

				if (_camera == null)
				{
					Debug.LogWarning("You are trying to create recorder with NO Camera!");
				}
			}
			
			// Each enable creates a fresh recorder; its frames are those of the last recording
			// that any recorder finished, which LoadVideo plays.
			_recorder = new SA.GIF.Recorder(null);

			_isPlaying = false;
		}
		
		void Update()
		{
			// With tap-to-skip on, a left click or touch during unpaused playback stops the video.
			if (_tapToSkip && IsPlaying && !IsPaused)
			{
				if (Input.GetMouseButtonDown(0))
				{
					StopVideo();
				}
			}
		}

		#endregion // MonoBehaviour Messages

		#region Animation

		private SA.GIF.Recorder _recorder;
		private Camera _camera;

		private RenderTexture[] _frames;
		private float _startTime;
		
		private int _index;
		private float _secondsPerFrame;
		private int _totalFrames;
		private int _lastIndex;
		
		private RawImage _graphic;

		private System.Collections.IEnumerator PlaybackCoroutine()
		{
			// At 10 FPS each frame lasts 0.1 s; at most one frame advances per Update, so rates
			// above the display rate play slower.
			_secondsPerFrame = 1f / _recorder.FPS;
			_totalFrames = _frames.Length;
			_lastIndex = _totalFrames - 1;

			// A playback that ended on the last frame starts over from the first.
			if (_index >= _lastIndex)
			{
				SetIndex(0);
			}

			// Without looping the loop ends on the last frame; with looping the index wraps to 0.
			while (_isPlaying && (_index < _lastIndex || _loop))
			{
				if (!_isPaused && (Time.realtimeSinceStartup - _startTime) >= _secondsPerFrame)
				{
					SetIndex(_index >= _lastIndex ? 0 : _index + 1);
				}
				 
				yield return null;
			}
			
			// A natural end stops the video; an earlier StopVideo already cleared the flag.
			if (_isPlaying)
			{
				StopVideo();
			}
		}

		private void SetIndex(int index)
		{
			_index = index;
			// Normalised position; frame 5 of 11 frames (last index 10) gives 0.5. A single frame
			// stays at 0.
			_seek = _lastIndex > 0 ? _index / (float)_lastIndex : 0f;
			_startTime = Time.realtimeSinceStartup;
			
			if (_graphic != null && _frames != null && _index < _frames.Length)
			{
				_graphic.texture = _frames[_index];
			}

			if (onSeekPositionChanged != null)
			{
				onSeekPositionChanged.Invoke(_seek);
			}
		}
		
		private void SetSeek(float seek)
		{
			// Seeking 0.5 with a last index of 10 shows frame 5. _lastIndex is set by
			// PlaybackCoroutine, so before the first play every seek maps to frame 0.
			_index = Mathf.FloorToInt(seek * _lastIndex);
			_seek = seek;
			_startTime = Time.realtimeSinceStartup;
			
			if (_graphic != null && _frames != null && _index < _frames.Length)
			{
				_graphic.texture = _frames[_index];
			}

			if (onSeekPositionChanged != null)
			{
				onSeekPositionChanged.Invoke(_seek);
			}
		}
		
		#endregion // Animation
	}
}
