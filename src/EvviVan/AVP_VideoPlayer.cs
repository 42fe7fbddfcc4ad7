/*
 * Drives an AVPro MediaPlayer through the IVideoPlayer members. The MediaPlayer getter finds or
 * adds the component on first use, copies the inspector settings into it and routes its events to
 * OnVideoEvent. SetSurfaceGO shows the output either through DisplayUGUI, when the surface is
 * under a Canvas, or through ApplyToMesh on a MeshRenderer. Local flags gate Play, Stop and Pause,
 * and the status properties prefer the live Control once it exists. Update handles tap-to-skip and
 * publishes the normalised seek position every frame.
 */
using UnityEngine;
using UnityEngine.Events;
using RenderHeads.Media.AVProVideo;

namespace EvviVan
{
	public abstract class AVP_VideoPlayer : MonoBehaviour, IVideoPlayer
	{
		#region Inspector Properties

		/// <summary>
		/// These inspector values are pushed into the MediaPlayer when the getter creates or finds
		/// it; later changes go through the property setters below.
		/// </summary>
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
		/// Local state used until MediaPlayer.Control exists; the same flags also decide whether
		/// Play, Stop and Pause calls go ahead.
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
				// Falls back to the local flag while no Control is available, as with the other
				// status properties.
				return MediaPlayer.Control == null ? _isPlaying : MediaPlayer.Control.IsPlaying();
			}
		}
		
		public bool IsPaused
		{
			get
			{
				return MediaPlayer.Control == null ? _isPaused : MediaPlayer.Control.IsPaused();
			}
		}

		public bool IsReady
		{
			get
			{
				return MediaPlayer.Control == null ? _isReady : MediaPlayer.Control.CanPlay();
			}
		}

		public bool IsMuted
		{
			get
			{
				return MediaPlayer.Control == null ? _isMuted : MediaPlayer.Control.IsMuted();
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
					_autoPlay = value;
					// One switch drives both auto-open and auto-start on the player.
					MediaPlayer.m_AutoOpen = MediaPlayer.m_AutoStart = _autoPlay;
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
					MediaPlayer.m_Loop = _loop;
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
					// Changing the path reloads at once, but LoadVideo only opens the file while
					// the GameObject is active in the hierarchy.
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

		/// <summary>
		/// Plain delegates called beside the serialized UnityEvents; OnPlaybackReady is always
		/// passed a null texture here.
		/// </summary>
		public UnityAction<Texture2D> OnPlaybackReady { get; set; }

		public UnityAction OnPlaybackStarted { get; set; }

		public UnityAction OnPlaybackPaused { get; set; }

		public UnityAction OnPlaybackStopped { get; set; }

		public UnityAction<float> OnPlaybackProgress { get; set; }

		#endregion // IVideoPlayerImplementation

		#region Private Variables

		private MediaPlayer _mediaPlayer;
		private DisplayUGUI _graphic;
		private ApplyToMesh _applyToMesh;

		private float _seek;
		private float _volume;

		/// <summary>
		/// Records whether playback was running when a scrub began, so that releasing the slider
		/// resumes only in that case.
		/// </summary>
		private bool _wasPlayingOnScrub;

		#endregion // Private Variables

		#region MediaPlayer Properties

		/// <summary>
		/// Lazily found or created, then configured and subscribed to OnVideoEvent only when the
		/// field was null. The setter closes the old video, removes all its listeners and rebinds
		/// whichever display component exists.
		/// </summary>
		private MediaPlayer MediaPlayer
		{
			get
			{
				if (_mediaPlayer == null)
				{
					_mediaPlayer = gameObject.GetComponentInChildren<MediaPlayer>();

					if (_mediaPlayer == null)
					{
						_mediaPlayer = gameObject.AddComponent<MediaPlayer>();
					}

					_mediaPlayer.m_AutoOpen = _mediaPlayer.m_AutoStart = _autoPlay;
					_mediaPlayer.m_Loop = _loop;
					_mediaPlayer.m_VideoPath = _videoFileName;

					_mediaPlayer.Events.AddListener(OnVideoEvent);
				}

				return _mediaPlayer;
			}
			set
			{
				if (_mediaPlayer != value)
				{
					_mediaPlayer.CloseVideo();
					_mediaPlayer.Events.RemoveAllListeners();
					_mediaPlayer = value;
					
					if (_graphic != null)
					{
						_graphic._mediaPlayer = _mediaPlayer;
					}

					if (_applyToMesh != null)
					{
						_applyToMesh.Player = _mediaPlayer;
					}
				}
			}
		}

		#endregion // MediaPlayer Properties

		#region Set Surface

		public void SetSurfaceGO(GameObject value)
		{
			// A null surface falls back to this component's own GameObject.
			_surfaceGO = value != null ? value : gameObject;

			// The previous display components are detached first so they stop pointing at the
			// player before new ones are chosen.
			if (_graphic != null)
			{
				_graphic._mediaPlayer = null;
			}

			if (_applyToMesh != null)
			{
				_applyToMesh.Player = null;
			}

			_graphic = null;
			_applyToMesh = null;

			// A Canvas anywhere above the surface selects the UGUI path; otherwise the video is
			// applied to a mesh.
			if (_surfaceGO.GetComponentInParent<Canvas>() != null)
			{
				// We always want to be a raw image with AVPro UGUI

				var other = _surfaceGO.GetComponent<UnityEngine.UI.Graphic>();
				if (other != null && !(other is DisplayUGUI))
				{
					// A GameObject can hold only one Graphic, so a different one must go before
					// DisplayUGUI can be added.
					DestroyImmediate(other);
				}

				if (_graphic == null)
				{
					_graphic = _surfaceGO.GetComponent<DisplayUGUI>();
				}

				if (_graphic == null)
				{
					_graphic = _surfaceGO.AddComponent<DisplayUGUI>();
				}

				// Reading MediaPlayer here creates and configures the player if it does not exist
				// yet.
				_graphic._mediaPlayer = MediaPlayer;
			}
			else
			{
				if (_applyToMesh == null)
				{
					// The true argument also finds an ApplyToMesh on inactive children.
					_applyToMesh = _surfaceGO.GetComponentInChildren<ApplyToMesh>(true);
				}

				if (_applyToMesh == null)
				{
					_applyToMesh = _surfaceGO.AddComponent<ApplyToMesh>();
				}

				_applyToMesh.Player = MediaPlayer;

				var meshRenderer = _surfaceGO.GetComponentInChildren<MeshRenderer>();
				
				if (meshRenderer == null)
				{
					meshRenderer = _surfaceGO.AddComponent<MeshRenderer>();
					// A renderer added here has no material, so it gets one built from the AVPro
					// unlit shader looked up by name.
					meshRenderer.material = new Material(Shader.Find("AVProVideo/Unlit/Opaque (texture+color+fog+stereo support)"));
				}

				_applyToMesh.MeshRenderer = meshRenderer;
			}
		}
		#endregion // Set Surface

		#region Core

		/// <summary>
		/// The path is stored even when inactive, so OnEnable can open it later.
		/// </summary>
		public void LoadVideo(string videoPath)
		{
			_videoFileName = videoPath;

			DebugManager.Log("[AVP_VideoPlayer] LoadVideo before active test: " + videoPath);

			if (gameObject.activeInHierarchy)
			{
				DebugManager.Log("[AVP_VideoPlayer] LoadVideo: " + videoPath);

				// Besides binding the surface, this reads MediaPlayer and so fills _mediaPlayer,
				// which the open call below uses directly.
				SetSurfaceGO(_surfaceGO);

				if (IsReady || IsPlaying)
				{
					// A video that is ready or playing is closed before the new one opens.
					MediaPlayer.CloseVideo();
				}

				_isLoading = true;

				// A path containing "://" is opened as an absolute path or URL; "clips/intro.mp4"
				// is read relative to StreamingAssets.
				MediaPlayer.FileLocation location = _videoFileName.Contains("://")
					? MediaPlayer.FileLocation.AbsolutePathOrURL
					: MediaPlayer.FileLocation.RelativeToStreamingAssetsFolder;

				var success = _mediaPlayer.OpenVideoFromFile(location, _videoFileName, _autoPlay);
				if (!success)
				{
					// StopVideo runs while _isLoading is still true, so its guard passes and stop
					// callbacks fire before loading is cleared.
					StopVideo();
					_isLoading = false;
				}
			}
		}

		public void ToggleMute()
		{
			MediaPlayer.Control.MuteAudio(!IsMuted);
		}

		public void PlayVideo()
		{
			DebugManager.Log("[AVP_VideoPlayer] Attempting to Play Video: _isPlaying: " + _isPlaying + " _isLoading: " + _isLoading);

			// Requests made while loading are dropped, not queued; autoplay reaches this method
			// later from the ready event instead.
			if (_isPlaying || _isLoading)
			{
				return;
			}

			DebugManager.Log("[AVP_VideoPlayer] Play Video");
			_isPlaying = true;
			_isPaused = false;

			// If the player cannot play yet, only the flags and callbacks change.
			if (MediaPlayer.Control.CanPlay())
			{
				MediaPlayer.Control.Play();
			}

			if (OnPlaybackStarted != null)
			{
				OnPlaybackStarted();
			}

			if (onPlaybackStarted != null)
			{
				onPlaybackStarted.Invoke();
			}
		}

		public void StopVideo()
		{
			DebugManager.Log("[AVP_VideoPlayer] Attempting to Stop Video: _isPlaying: " + _isPlaying + " _isLoading: " + _isLoading);

			// Nothing to stop when the player is neither playing, paused nor loading.
			if (!_isPlaying && !_isPaused && !_isLoading)
			{
				return;
			}

			DebugManager.Log("[AVP_VideoPlayer] Stop Video");
			_isPlaying = false;
			_isPaused = false;


			if (MediaPlayer.Control.IsPlaying() || MediaPlayer.Control.IsPaused())
			{
				MediaPlayer.Control.Stop();
			}
		
			if (OnPlaybackStopped != null)
			{
				OnPlaybackStopped();
			}

			if (onPlaybackStopped != null)
			{
				onPlaybackStopped.Invoke();
			}
		}

		public void PauseVideo()
		{
			// Only a playing, fully loaded video can be paused.
			if (!_isPlaying || _isLoading)
			{
				return;
			}

			DebugManager.Log("[AVP_VideoPlayer] Pause Video");
			_isPlaying = false;
			_isPaused = true;
			
			if (!MediaPlayer.Control.IsPaused())
			{
				MediaPlayer.Control.Pause();
			}

			if (OnPlaybackPaused != null)
			{
				OnPlaybackPaused();
			}

			if (onPlaybackPaused != null)
			{
				onPlaybackPaused.Invoke();
			}
		}

		public void RewindVideo()
		{
			// A zero position, as tracked by Update or the slider, means the video is already at
			// its start.
			if (_seek == 0f)
			{
				return;
			}

			DebugManager.Log("[AVP_VideoPlayer] Rewind Video");

			MediaPlayer.Control.Rewind();
		}

		public void SeekSliderValueChanged(float value)
		{
			if (value != _seek)
			{
				_seek = value;	

				// The slider value is a fraction of the duration: 0.25 of an 8000 ms clip seeks to
				// 2000 ms.
				MediaPlayer.Control.Seek(value * MediaPlayer.Info.GetDurationMs());

				if (onSeekPositionChanged != null)
				{
					onSeekPositionChanged.Invoke(_seek);
				}
			}
		}

		public void SeekSliderHeldDown()
		{
			// Scrubbing pauses and resumes the Control directly, so local flags and pause
			// callbacks are left alone.
			_wasPlayingOnScrub = IsPlaying;
			if(_wasPlayingOnScrub)
			{
				MediaPlayer.Control.Pause();
			}
		}

		public void SeekSliderReleased()
		{
			if(_wasPlayingOnScrub)
			{
				MediaPlayer.Control.Play();
			}
		}

		/// <summary>
		/// Listeners hear only real changes of volume.
		/// </summary>
		public void VolumeSliderValueChanged(float value)
		{
			if (value != _volume)
			{
				_volume = value;
				MediaPlayer.Control.SetVolume(_volume);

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

		public UnityEvent onPlaybackReady;
		public UnityEvent onPlaybackStarted;
		public UnityEvent onPlaybackPaused;
		public UnityEvent onPlaybackStopped;
		public UnityEvent onLoopPointReached;

		#endregion // Core

		#region MonoBehaviour Messages

		void OnEnable()
		{
			SetSurfaceGO(_surfaceGO != null ? _surfaceGO : gameObject);

			if (!string.IsNullOrEmpty(_videoFileName))
			{
				LoadVideo(_videoFileName);
			}

			// The starting volume is read back from the player so the slider can show it.
			if (MediaPlayer.Control != null)
			{
				_volume = MediaPlayer.Control.GetVolume();

				if (onVolumeChanged != null)
				{
					onVolumeChanged.Invoke(_volume);
				}
			}
		}

		void Update()
		{
			if (_tapToSkip && IsPlaying && !IsPaused)
			{
				// With tap-to-skip on, a left click or touch while playing stops the video.
				if (Input.GetMouseButtonDown(0))
				{
					StopVideo();
				}
			}

			// The duration check avoids dividing by zero; 3000 ms of a 12000 ms clip gives 0.25,
			// published every frame.
			if (MediaPlayer.Info != null && MediaPlayer.Info.GetDurationMs() > 0f)
			{
				var currentTimeMs = MediaPlayer.Control.GetCurrentTimeMs();
				_seek = currentTimeMs / MediaPlayer.Info.GetDurationMs();

				if (onSeekPositionChanged != null)
				{
					onSeekPositionChanged.Invoke(_seek);
				}
			}
		}

		#endregion // MonoBehaviour Messages

		#region AVPro Callback

		/// <summary>
		/// Receives every MediaPlayer event through the listener added in the getter.
		/// </summary>
		public void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode ec)
		{
			DebugManager.Log("[AVP] OnVideoEvent: " + et.ToString());

			switch (et)
			{
			
				case MediaPlayerEvent.EventType.Error:
				
					StopVideo();
					_isLoading = false;
					_isReady = false;
					break;
					
				case MediaPlayerEvent.EventType.FinishedPlaying:

					if (onLoopPointReached != null)
					{
						onLoopPointReached.Invoke();
					}

					// When looping, reaching the end only raises onLoopPointReached.
					if (!_loop)
					{
						StopVideo();
					}
					break;
					
				case MediaPlayerEvent.EventType.ReadyToPlay:
					
				// Both readiness events share this handling; only the first one after LoadVideo
				// still finds _isLoading set, so the second neither re-raises ready nor restarts
				// playback.
				case MediaPlayerEvent.EventType.FirstFrameReady:
					
					if (!_isLoading)
					{
						break;
					}

					_isLoading = false;
					_isReady = true;
					
					// LoadVideo does not clear _isPlaying, so a video loaded while another was
					// marked playing skips the ready callbacks and autoplay here.
					if (!_isPlaying)
					{
						if (OnPlaybackReady != null)
						{
							OnPlaybackReady(null);
						}

						if (onPlaybackReady != null)
						{
							onPlaybackReady.Invoke();
						}

						if (_autoPlay)
						{
							PlayVideo();
						}
					}
					break;
			}
		}

		#endregion // AVPro Callback
	}
}
