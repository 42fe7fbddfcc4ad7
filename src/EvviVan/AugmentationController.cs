/*
 * Lets data-driven commands drive an augmentation's content: particles, sounds, videos,
 * transforms, materials, UI, animators, PlayMaker FSMs, player prefs and tracking settings. Most
 * actions come in two forms: a string overload that splits its argument with ParseJson, and a
 * typed overload that does the work. Awake caches the child audio sources, particle systems and
 * video players in lowercase-keyed dictionaries that the playback methods read later. Targets are
 * resolved by slash-separated paths through FindGameObject, relative to a context GameObject, and
 * materials by name through FindMaterial. ApplyOverrideCoroutine maps override records onto the
 * same typed methods. Tracking calls go to the TrackableInstance found at or above this object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using HutongGames.PlayMaker;

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace EvviVan
{

	/// <summary>
	/// Each instance acts on its own GameObject hierarchy by default: the string overloads pass
	/// this.gameObject as the context for path lookups.
	/// </summary>
	public class AugmentationController : MonoBehaviour {
		/// <summary>
		/// Particle systems under this object, keyed by GameObject name in lowercase; filled in
		/// Awake and read by EnableParticleEmitter, EmitOn and EmitOff.
		/// </summary>
		private Dictionary<string, ParticleSystem> _emitterDictionary = new Dictionary<string, ParticleSystem>();
		/// <summary>
		/// Audio sources under this object, keyed by the lowercased, trimmed name of their assigned
		/// clip; sources without a clip are left out. PlaySoundFile reads it.
		/// </summary>
		private Dictionary<string, AudioSource> _clipDictionary = new Dictionary<string, AudioSource>();
		/// <summary>
		/// Video players under this object, keyed by their lowercased VideoPath; PlayVideoClip
		/// looks players up here.
		/// </summary>
		private Dictionary<string, IVideoPlayer> _videoDictionary = new Dictionary<string, IVideoPlayer>();

		/// <summary>
		/// Invoked from OnEnable each time the component becomes enabled, after the animator flag
		/// is set.
		/// </summary>
		public UnityEvent onEnableEvent;
		/// <summary>
		/// Invoked from Update when a left-button press raycasts onto this GameObject's own
		/// collider.
		/// </summary>
		public UnityEvent onClickEvent;

		private Animator _animator;
		private TrackableInstance _trackableInstance;

		/// <summary>
		/// Lazily created holder used by the static ApplyOverride for overrides that have no target
		/// object.
		/// </summary>
		private static AugmentationController s_GlobalController;
		private static GameObject s_CameraCenteredTransform;

		/// <summary>
		/// Builds the lookup dictionaries once the hierarchy exists. Each dictionary is cleared
		/// first, so the maps only ever reflect the current children.
		/// </summary>
		private void Awake ()
		{
			// GetComponentInChildren also checks this object itself, so an Animator on the root is
			// found before any child's.
			this._animator = this.GetComponentInChildren<Animator> ();

			// Cache Emitters
			if(_emitterDictionary == null) {
				_emitterDictionary = new Dictionary<string, ParticleSystem>();
			} else {
				_emitterDictionary.Clear();
			}
			
			if(_clipDictionary == null) {
				_clipDictionary = new Dictionary<string, AudioSource>();
			} else {
				_clipDictionary.Clear();
			}

			if(_videoDictionary == null) {
				_videoDictionary = new Dictionary<string, IVideoPlayer>();
			} else {
				_videoDictionary.Clear();
			}

			// When two sources carry clips with the same name, the later source in hierarchy order
			// overwrites the earlier one in the map.
			AudioSource[] audioSources = this.GetComponentsInChildren<AudioSource>();
			if (audioSources != null) {
				for(int sourceIndex = 0; sourceIndex < audioSources.Length; sourceIndex++) {
					if(audioSources[sourceIndex].clip != null)
						_clipDictionary[audioSources[sourceIndex].clip.name.ToLower().Trim()] = audioSources[sourceIndex];
				}
			}
			
			ParticleSystem[] particleSystems = this.GetComponentsInChildren<ParticleSystem>();
			if (particleSystems != null) {
				for(int emitterIndex = 0; emitterIndex < particleSystems.Length; emitterIndex++) {
					// Keys are lowercased here but not trimmed, unlike the audio keys; lookups
					// lowercase the requested name to match.
					_emitterDictionary[particleSystems[emitterIndex].name.ToLower()] = particleSystems[emitterIndex];
				}
			}

			IVideoPlayer[] players = GetComponentsInChildren<IVideoPlayer>();
			if (players != null) {
				for (int i = 0; i < players.Length; i++) {
					// Players with the same VideoPath, compared without case, collapse to the last
					// one found.
					_videoDictionary[players[i].VideoPath.ToLower()] = players[i];
				}
			}
		}

		private void OnEnable ()
		{
			// The animator is only touched once it is initialized. The single string goes through
			// the parsing overload of SetAnimatorParameter, with this object as the target.
			if(_animator != null && _animator.isInitialized)
			{
				SetAnimatorParameter("tagfound, true");
			}
				
			if(this.onEnableEvent != null) {
				this.onEnableEvent.Invoke();
			}
		}
		
		private void OnDisable()
		{
			// Mirrors OnEnable with the same initialization guard, so the animator parameter is
			// only changed on an animator that is ready.
			if(_animator != null && _animator.isInitialized)
			{
				SetAnimatorParameter("tagfound, false");
			}
		}

		/// <summary>
		/// Polls for clicks every frame rather than relying on mouse events.
		/// </summary>
		private void Update()
		{
			Vector3 mousePos = Input.mousePosition;
			if (Input.GetMouseButtonDown(0)) {
				RaycastHit hit;
				// A press over a UI element is ignored whenever an EventSystem exists. The raycast
				// uses Camera.main and must hit this exact GameObject: a hit on a child's collider
				// does not count.
				if((EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject()) && 
				   Physics.Raycast(Camera.main.ScreenPointToRay(mousePos), out hit) &&
				    hit.collider.gameObject == this.gameObject) {
					// Trigger onClickEvent if exists
					if(this.onClickEvent != null) {
						this.onClickEvent.Invoke();
					}
				}
			}
		}

		/// <summary>
		/// Enabling both starts playback and turns emission on. Disabling stops the system and
		/// turns emission off. Unknown names, or an empty cache, are ignored.
		/// </summary>
		public void EnableParticleEmitter(string systemName, bool enable)
		{
			if (_emitterDictionary == null || _emitterDictionary.Count == 0) {
				return;
			}

			string key = systemName.ToLower();

			if (_emitterDictionary.ContainsKey(key)) {
				ParticleSystem emitter = _emitterDictionary[key];
				if (enable) {
					emitter.Play();
				} else {
					emitter.Stop();
				}
				
				// The emission module is a struct accessor, but setting enabled on it changes the
				// particle system itself, so the copy does not need to be written back.
				ParticleSystem.EmissionModule emitterModule = emitter.emission;
				
				emitterModule.enabled = enable;
			}
		}
				
		/// <summary>
		/// Starts the system and turns emission on. A name not in the cache does nothing.
		/// </summary>
		public void EmitOn(string systemName)
		{
			string key = systemName.ToLower();
			if (_emitterDictionary.ContainsKey(key) && _emitterDictionary[key] != null)
			{
				ParticleSystem.EmissionModule emitter = _emitterDictionary[key].emission;
				_emitterDictionary[key].Play();
				emitter.enabled = true;
			}
		}
				
		/// <summary>
		/// Only turns emission off without calling Stop, so particles already emitted live out
		/// their lifetime.
		/// </summary>
		public void EmitOff(string systemName)
		{
			string key = systemName.ToLower();
			if (_emitterDictionary.ContainsKey(key) && _emitterDictionary[key] != null)
			{
				ParticleSystem.EmissionModule emitter = _emitterDictionary[key].emission;
				emitter.enabled = false;
			}
		}

		/// <summary>
		/// Lookup lowercases and trims the name to match the keys built in Awake. A source that is
		/// already playing is stopped first, so the clip restarts from the beginning. Unknown names
		/// are logged as errors.
		/// </summary>
		public void PlaySoundFile(string clipName)
		{
			string key = clipName.ToLower().Trim();

			if(_clipDictionary.ContainsKey(key))
			{
				AudioSource source = _clipDictionary[key];
				if(source.isPlaying) {
					source.Stop();
				}
				source.Play();
			}
			else {
				DebugManager.LogError("[AugmentationController] AudioSource with Clip Missing: " + clipName);
			}
		}

		/// <summary>
		/// The URL is matched against the VideoPath keys from Awake after lowercasing and trimming.
		/// A running video is stopped before PlayVideo, and unknown URLs are logged.
		/// </summary>
		public void PlayVideoClip(string videoUrl)
		{
			DebugManager.Log("[AugmentationController] PlayVideoClip: " + videoUrl);

			string key = videoUrl.ToLower().Trim();

			if(_videoDictionary.ContainsKey(key))
			{
				IVideoPlayer source = _videoDictionary[key];
				if(source.IsPlaying) {
					source.StopVideo();
				}
				source.PlayVideo();
			}
			else {
				DebugManager.LogError("[AugmentationController] VideoPlayer with Url Missing: " + videoUrl);
			}
		}

		/// <summary>
		/// Resolved on first use through GetComponentInParent, which also checks this object. While
		/// the result is null the search is repeated on every access, so a TrackableInstance added
		/// later is still found.
		/// </summary>
		private TrackableInstance Trackable {
			get {
				if (_trackableInstance == null)
				{
					_trackableInstance = this.gameObject.GetComponentInParent<TrackableInstance>();
				}

				return _trackableInstance;
			}
		}

		/// <summary>
		/// EnableTrackable, DisableTrackable, CenterTrackable, UnloadTrackable and ReloadTrackable
		/// each forward to the TrackableInstance and do nothing when there is none.
		/// </summary>
		public void EnableTrackable()
		{
			if (this.Trackable == null) {
				return;
			}
			
			Trackable.EnableTrackable();
		}

		public void DisableTrackable()
		{
			if (this.Trackable == null) {
				return;
			}
			
			Trackable.DisableTrackable();
		}

		public void CenterTrackable()
		{
			if (this.Trackable == null) {
				return;
			}

			Trackable.CenterTrackable();
		}

		public void UnloadTrackable()
		{
			if (this.Trackable == null) {
				return;
			}
			
			Trackable.UnloadTrackable();
		}

		public void ReloadTrackable()
		{
			if (this.Trackable == null) {
				return;
			}
			
			Trackable.ReloadTrackable();
		}
						
		/// <summary>
		/// Only the first parsed value is used, as the target path; the immediate flag keeps its
		/// default of false.
		/// </summary>
		public void SetTrackableTarget(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length == 0) {
				return;
			}

			SetTrackableTarget(this.gameObject, targetName: parameters[0]);
		}

		/// <summary>
		/// Sends the resolved target transform to the trackable. If the target cannot be found, an
		/// error is logged and null is passed to UpdateTrackableTransform instead of returning.
		/// </summary>
		public void SetTrackableTarget(GameObject context, string targetName, string immediate = "false")
		{
			if (this.Trackable == null) {
				return;
			}
			GameObject targetGO = null;

			if(!String.IsNullOrEmpty(targetName))
				targetGO = FindGameObject(targetName, context);
			
			if (targetGO == null) {
				Debug.LogError("targetGO null: " + (targetGO == null));
			}

			// An empty flag becomes "false"; any text bool.TryParse rejects also leaves
			// isImmediate false, so only "true" in any letter case makes the update immediate.
			if(String.IsNullOrEmpty(immediate)){
				immediate = "false";
			}
			bool isImmediate = false;
			bool.TryParse(immediate, out isImmediate);

			if (targetGO == null) {
				Trackable.UpdateTrackableTransform(null, isImmediate);
			} else {
				Trackable.UpdateTrackableTransform(targetGO.transform, isImmediate);
			}
		}

		/// <summary>
		/// Parses the text as a float and falls back to the trackable's current rate when parsing
		/// fails. For example, "abc" writes the existing value back unchanged, and "0.25" sets
		/// 0.25.
		/// </summary>
		public void SetLerpRate(string jsonString)
		{
			if(this.Trackable == null) {
				return;
			}

			float lerpRate = Trackable.lerpRate;
			
			if (!float.TryParse(jsonString, out lerpRate)) { lerpRate = Trackable.lerpRate; }

			SetLerpRate(lerpRate);
		}
		
		public void SetLerpRate(float lerpRate)
		{
			if (this.Trackable == null) {
				return;
			}
			
			Trackable.lerpRate = lerpRate;
		}

		/// <summary>
		/// Same parse-or-keep pattern as SetLerpRate, applied to the trackable's extendTracking
		/// value.
		/// </summary>
		public void SetExtendedTracking(string jsonString)
		{
			if(this.Trackable == null) {
				return;
			}

			float extendTracking = Trackable.extendTracking;

			if (!float.TryParse(jsonString, out extendTracking)) { extendTracking = Trackable.extendTracking; }

			SetExtendedTracking(extendTracking);
		}
		
		public void SetExtendedTracking(float extendTracking)
		{
			if (this.Trackable == null) {
				return;
			}
			
			Trackable.extendTracking = extendTracking;
		}

		/// <summary>
		/// Same parse-or-keep pattern, for the trackable's grace period.
		/// </summary>
		public void SetGracePeriod(string jsonString)
		{
			if(this.Trackable == null) {
				return;
			}

			float gracePeriod = Trackable.gracePeriod;

			if (!float.TryParse(jsonString, out gracePeriod)) { gracePeriod = Trackable.gracePeriod; }

			SetGracePeriod(gracePeriod);
		}
		
		public void SetGracePeriod(float gracePeriod)
		{
			if (this.Trackable == null) {
				return;
			}
			
			Trackable.gracePeriod = gracePeriod;
		}

		/// <summary>
		/// Needs no trackable: it writes the global QualitySettings shadow distance, keeping the
		/// current distance when the text is not a float.
		/// </summary>
		public void SetShadowDistance(string jsonString)
		{
			float shadowDistance = QualitySettings.shadowDistance;
			
			if (!float.TryParse(jsonString, out shadowDistance)) { shadowDistance = QualitySettings.shadowDistance; }
			
			SetShadowDistance(shadowDistance);
		}
		
		public void SetShadowDistance(float distance)
		{
			QualitySettings.shadowDistance = distance;
		}

		/// <summary>
		/// The default vector is only the starting value handed by reference to TryParseVector.
		/// With nothing parsed, the typed overload receives x -15, y -0.4, z 4, and w is dropped by
		/// the Vector4 to Vector3 conversion.
		/// </summary>
		public void SetCenterOffset(string jsonString)
		{
			Vector4 offset = new Vector4(-15f, -0.4f, 4f, 0f);

			jsonString.TryParseVector(ref offset);

			SetCenterOffset(offset);
		}

		/// <summary>
		/// The x component is used as a pitch angle and y and z as position. For example, (-15,
		/// -0.4, 4) gives localPosition (0, -0.4, 4) and localEulerAngles (-15, 0, 0) on the shared
		/// camera-centered transform.
		/// </summary>
		public void SetCenterOffset(Vector3 offset)
		{
			// Update Augmentation Object
			DataStore.cameraCenteredTransform.localPosition = new Vector3(0f, offset.y, offset.z); // Vertical has to increase (+Y = down), and the camera centered transform is located at 0,0,0 anyway
			DataStore.cameraCenteredTransform.localEulerAngles = new Vector3(offset.x, 0f, 0f);
		}

		/// <summary>
		/// Needs at least a key and a value; extra parsed values are ignored.
		/// </summary>
		public void SetPlayerPrefString(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			SetPlayerPrefString(parameters[0], parameters[1]);
		}

		public void SetPlayerPrefString(string key, string stringValue)
		{
			PlayerPrefs.SetString(key, stringValue);
		}

		/// <summary>
		/// Same two-value rule as SetPlayerPrefString, with the value parsed later as a float.
		/// </summary>
		public void SetPlayerPrefFloat(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			SetPlayerPrefFloat(parameters[0], parameters[1]);
		}

		/// <summary>
		/// A value that does not parse writes back the stored float, or 0 when the key is absent.
		/// Either way the key exists afterwards.
		/// </summary>
		public void SetPlayerPrefFloat(string key, string floatValue)
		{
			float currentValue = PlayerPrefs.GetFloat(key, 0f);
			if (!float.TryParse(floatValue, out currentValue)) { currentValue = PlayerPrefs.GetFloat(key, 0f); }

			PlayerPrefs.SetFloat(key, currentValue);
		}

		/// <summary>
		/// Same two-value rule, with the value parsed later as an int.
		/// </summary>
		public void SetPlayerPrefInt(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}

			SetPlayerPrefInt(parameters[0], parameters[1]);
		}

		/// <summary>
		/// A value that does not parse rewrites the stored int, or 0 for a new key; "12" stores 12.
		/// </summary>
		public void SetPlayerPrefInt(string key, string intValue)
		{
			int currentValue = PlayerPrefs.GetInt (key, 0);
			if (!int.TryParse (intValue, out currentValue)) { currentValue = PlayerPrefs.GetInt (key, 0); }
			
			PlayerPrefs.SetInt (key, currentValue);
		}

		public void DeletePlayerPref(string key)
		{
			PlayerPrefs.DeleteKey(key);
		}

		public void DeletePlayerPrefInternal(string key)
		{
			PlayerPrefs.DeleteKey(key);
		}
		
		/// <summary>
		/// Expects material name, property name and value in that order, searched within this
		/// object's renderers.
		/// </summary>
		public void SetMaterialIntParameter(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 3) {
				return;
			}
			
			SetMaterialIntParameter(this.gameObject, parameters[0], parameters[1], parameters[2]);
		}
		
		/// <summary>
		/// The first material with that exact name is changed only if it declares the property. A
		/// value that does not parse writes back the current value.
		/// </summary>
		public void SetMaterialIntParameter(GameObject context, string targetName, string propertyName, string intValue)
		{
			Material mat = FindMaterial(targetName, context);

			if (mat != null && mat.HasProperty(propertyName)) {
				int currentValue = mat.GetInt(propertyName);
				if (!int.TryParse(intValue, out currentValue)) { currentValue = mat.GetInt(propertyName); }
				
				mat.SetInt(propertyName, currentValue);
			}
		}

		public void SetMaterialFloatParameter(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 3) {
				return;
			}
			
			SetMaterialFloatParameter(this.gameObject, parameters[0], parameters[1], parameters[2]);
		}
		
		/// <summary>
		/// Same lookup and property check as the int version, using floats.
		/// </summary>
		public void SetMaterialFloatParameter(GameObject context, string targetName, string propertyName, string floatValue)
		{
			Material mat = FindMaterial(targetName, context);

			if (mat != null && mat.HasProperty(propertyName)) {
				float currentValue = mat.GetFloat(propertyName);
				if (!float.TryParse(floatValue, out currentValue)) { currentValue = mat.GetFloat(propertyName); }
				
				mat.SetFloat(propertyName, currentValue);
			}
		}
		
		public void SetMaterialVectorParameter(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 3) {
				return;
			}
			
			SetMaterialVectorParameter(this.gameObject, parameters[0], parameters[1], parameters[2]);
		}
		
		/// <summary>
		/// The material's current vector is handed by reference to TryParseVector, so the parse
		/// starts from the existing value.
		/// </summary>
		public void SetMaterialVectorParameter(GameObject context, string targetName, string propertyName, string vectorValue)
		{
			Material mat = FindMaterial(targetName, context);

			if (mat != null && mat.HasProperty(propertyName)) {
				Vector4 currentVector = mat.GetVector(propertyName);
				vectorValue.TryParseVector(ref currentVector);
				
				mat.SetVector(propertyName, currentVector);
			}
		}

		public void SetMaterialColorParameter(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 3) {
				return;
			}
			
			SetMaterialColorParameter(this.gameObject, parameters[0], parameters[1], parameters[2]);
		}
		
		/// <summary>
		/// The current colour is the starting value for TryParseColor before it is written back.
		/// </summary>
		public void SetMaterialColorParameter(GameObject context, string targetName, string propertyName, string colorValue)
		{
			Material mat = FindMaterial(targetName, context);

			if (mat != null && mat.HasProperty(propertyName)) {
				Color currentColor = mat.GetColor(propertyName);
				colorValue.TryParseColor(ref currentColor);
				
				mat.SetColor(propertyName, currentColor);
			}
		}
		
		/// <summary>
		/// Runs as a coroutine because the texture is downloaded before it is applied.
		/// </summary>
		public void SetMaterialTextureParameter(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 3) {
				return;
			}
			
			StartCoroutine(SetMaterialTextureParameter(this.gameObject, parameters[0], parameters[1], parameters[2]));
		}
		
		/// <summary>
		/// A value containing "://" is used as a full URL; anything else is joined to
		/// DataStore.serverUrl with Path.Combine. If the request fails or returns no texture, the
		/// material keeps its old texture.
		/// </summary>
		public IEnumerator SetMaterialTextureParameter(GameObject context, string targetName, string propertyName, string textureUrl)
		{
			Material targetMat = FindMaterial(targetName, context);
			
			if (targetMat != null && targetMat.HasProperty(propertyName)) {
				string remoteUrl  = textureUrl.Contains("://") ? textureUrl : Path.Combine(DataStore.serverUrl, textureUrl);

				WWWRequest request = new WWWRequest(remoteUrl, false, 0f, false, true);
					
				// Polls the request once per frame until it finishes; the coroutine holds the
				// material reference for the whole time.
				while(!request.isDone) {
					yield return null;
				}

				if (!request.succeeded || request.result.texture == null) {
					yield break;
				}

				targetMat.SetTexture(propertyName, request.result.texture);

				request.result.Dispose();
			}
		}
	
		/// <summary>
		/// Needs the target path and an image URL, and downloads in a coroutine.
		/// </summary>
		public void SetImageSprite(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			StartCoroutine(SetImageSprite(this.gameObject, parameters[0], parameters[1]));
		}

		/// <summary>
		/// The target must exist and carry a UI Image, or nothing is downloaded. The sprite spans
		/// the whole texture with a centred pivot; for a 256x128 download the rect is (0, 0, 256,
		/// 128).
		/// </summary>
		public IEnumerator SetImageSprite(GameObject context, string targetName, string imageUrl)
		{
			GameObject targetGO = FindGameObject(targetName, context);

			if (targetGO == null) {
				yield break;
			}

			Image targetImage = targetGO.GetComponent<Image>();

			if (targetImage == null) {
				yield break;
			}

			string remoteUrl  = imageUrl.Contains("://") ? imageUrl : Path.Combine(DataStore.serverUrl, imageUrl);
			
			WWWRequest request = new WWWRequest(remoteUrl, false, 0f, false, true);
			
			while(!request.isDone) {
				yield return null;
			}

			if (!request.succeeded || request.result.texture == null) {
				yield break;
			}

			Sprite sprite = Sprite.Create(request.result.texture, new Rect(0.0f, 0.0f, request.result.texture.width, request.result.texture.height), new Vector2(0.5f, 0.5f));
			
			targetImage.sprite = sprite;

			request.result.Dispose();
		}
		
		/// <summary>
		/// Needs the target path and the new text.
		/// </summary>
		public void SetTextText(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			SetTextText(this.gameObject, parameters[0], parameters[1]);
		}
		
		/// <summary>
		/// Quietly does nothing if the target or its UI Text component is missing.
		/// </summary>
		public void SetTextText(GameObject context, string targetName, string textValue)
		{
			GameObject targetGO = FindGameObject(targetName, context);
			
			if (targetGO == null) {
				return;
			}
			
			Text targetText = targetGO.GetComponent<Text>();
			
			if (targetText == null) {
				return;
			}

			targetText.text = textValue;
		}

		/// <summary>
		/// Needs target path, clip name and clip URL, in that order.
		/// </summary>
		public void SetAudioClip(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 3) {
				return;
			}

			StartCoroutine(SetAudioClip(this.gameObject, parameters[0], parameters[1], parameters[2]));
		}
		
		/// <summary>
		/// Downloads first, then swaps the clip on every AudioSource under the target whose current
		/// clip name equals clipName exactly, with case counting. A failed request or a null clip
		/// leaves all sources untouched.
		/// </summary>
		public IEnumerator SetAudioClip(GameObject context, string targetName, string clipName, string clipUrl)
		{
			GameObject targetGO = FindGameObject(targetName, context);

			if (targetGO == null) {
				yield break;
			}

			// Only set new clip if the name matches an existing clip
			AudioSource[] audioSources = targetGO.GetComponentsInChildren<AudioSource>();
			
			if (audioSources == null) {
				yield break;
			}

			string remoteUrl  = clipUrl.Contains("://") ? clipUrl : Path.Combine(DataStore.serverUrl, clipUrl);
			
			WWWRequest request = new WWWRequest(remoteUrl, false, 0f, false, true);
			
			while(!request.isDone) {
				yield return null;
			}
			
			if (!request.succeeded || request.result.GetAudioClip() == null) {
				yield break;
			}

			foreach (AudioSource source in audioSources)
			{
				if (source.clip != null && source.clip.name == clipName)
				{
					// Retain playing state
					bool wasPlaying = source.isPlaying;
					if(wasPlaying) {
						source.Stop();
					}

					source.clip = request.result.GetAudioClip();
					
					// A replaced source restarts if it was playing or is set to play on awake, so
					// auto-play sources start at once with the new clip.
					if(source.playOnAwake || wasPlaying) {
						source.Play();
					}
				}
			}
			
			request.result.Dispose();
		}

		/// <summary>
		/// Needs target path and video URL; loading goes to the target's IVideoPlayer.
		/// </summary>
		public void SetVideo(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			SetVideo(this.gameObject, parameters[0], parameters[1]);
		}

		/// <summary>
		/// Only loads the video; playback is left to PlayVideo or to the player itself. A missing
		/// player is logged, not treated as an error.
		/// </summary>
		public void SetVideo(GameObject context, string targetName, string videoUrl)
		{
			GameObject targetGO = FindGameObject(targetName, context);

			if (targetGO == null) {
				return;
			}

			IVideoPlayer videoPlayer = targetGO.GetComponent<IVideoPlayer>();

			if (videoPlayer == null) {
				DebugManager.Log("No IVideoPlayer Found");
				return;
			}

			videoPlayer.LoadVideo(videoUrl);
		}
				
		/// <summary>
		/// Two values mean target and position in local space; three add a space name. More than
		/// three are logged as malformed.
		/// </summary>
		public void SetPosition(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			if (parameters.Length == 3) {
				SetPosition(this.gameObject, parameters[0], parameters[1], parameters[2]);
			} else if (parameters.Length == 2) {
				SetPosition(this.gameObject, parameters[0], parameters[1]);
			} else {
				DebugManager.LogError("[AugmentationController] jsonString malformed: " + jsonString);
			}
		}
		
		/// <summary>
		/// The space name is parsed with Enum.Parse, which throws for a name it does not know and
		/// compares case by case. Local starts from localPosition; World and Camera start from the
		/// world position.
		/// </summary>
		public void SetPosition(GameObject context, string targetName, string positionValue, string spaceName = "Local")
		{
			GameObject targetGO = FindGameObject(targetName, context);
			
			if (targetGO == null) {
				return;
			}

			if (string.IsNullOrEmpty(spaceName)) {
				spaceName = "Local";
			}

			Space space = (Space)(Enum.Parse(typeof(Space), spaceName));
															
			Vector4 vector = space == Space.Local ? targetGO.transform.localPosition : targetGO.transform.position;
			positionValue.TryParseVector(ref vector);
			
			switch (space) {
			case Space.World:
				targetGO.transform.position = vector;
				break;
			case Space.Local:
				targetGO.transform.localPosition = vector;
				break;
			case Space.Camera:
				// In Camera space the parsed vector is an offset in the main camera's local frame.
				// For example, (0, 0, 2) places the target two units in front of the camera.
				targetGO.transform.position = Camera.main.transform.TransformPoint(vector);
				break;
			}
		}
		
		/// <summary>
		/// Same argument layout as SetPosition, with Euler angles instead of a position.
		/// </summary>
		public void SetRotation(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			if (parameters.Length == 3) {
				SetRotation(this.gameObject, parameters[0], parameters[1], parameters[2]);
			} else if (parameters.Length == 2) {
				SetRotation(this.gameObject, parameters[0], parameters[1]);
			} else {
				DebugManager.LogError("[AugmentationController] jsonString malformed: " + jsonString);
			}
		}
		
		/// <summary>
		/// Local edits localEulerAngles. World edits eulerAngles. Camera adds the parsed angles to
		/// the main camera's angles, component by component.
		/// </summary>
		public void SetRotation(GameObject context, string targetName, string eulerAnglesValue, string spaceName = "Local")
		{
			GameObject targetGO = FindGameObject(targetName, context);
			
			if (targetGO == null) {
				return;
			}
			
			if (string.IsNullOrEmpty(spaceName)) {
				spaceName = "Local";
			}
			
			Space space = (Space)(Enum.Parse(typeof(Space), spaceName));

			Vector4 vector = space == Space.Local ? targetGO.transform.localEulerAngles : targetGO.transform.eulerAngles;
			eulerAnglesValue.TryParseVector(ref vector);
						
			switch (space) {
			case Space.World:
				targetGO.transform.eulerAngles = vector;
				break;
			case Space.Local:
				targetGO.transform.localEulerAngles = vector;
				break;
			case Space.Camera:
				targetGO.transform.eulerAngles = Camera.main.transform.eulerAngles + (Vector3)vector;
				break;
			}
		}
		
		/// <summary>
		/// Scale is always local; parsing starts from the current localScale.
		/// </summary>
		public void SetScale(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			SetScale(this.gameObject, parameters[0], parameters[1]);
		}
		
		/// <summary>
		/// Does nothing if the target path cannot be resolved.
		/// </summary>
		public void SetScale(GameObject context, string targetName, string scaleValue)
		{
			GameObject targetGO = FindGameObject(targetName, context);
			
			if (targetGO == null) {
				return;
			}
			
			Vector4 vector = targetGO.transform.localScale;
			scaleValue.TryParseVector(ref vector);
						
			targetGO.transform.localScale = vector;
		}
		
		/// <summary>
		/// A missing third value defaults worldPositionStays to "false".
		/// </summary>
		public void SetParent(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			if (parameters.Length == 3) {
				SetParent(this.gameObject, parameters[0], parameters[1], parameters[2]);
			} else if (parameters.Length == 2) {
				SetParent(this.gameObject, parameters[0], parameters[1], "false");
			} else {
				DebugManager.LogError("[AugmentationController] jsonString malformed: " + jsonString);
			}
		}
		
		/// <summary>
		/// Both paths are resolved against the same context, and each result is logged before the
		/// null check. With the default "false", the child keeps its local position, rotation and
		/// scale under the new parent.
		/// </summary>
		public void SetParent(GameObject context, string targetName, string parentName, string worldPositionStays = "false")
		{
			GameObject targetGO = FindGameObject(targetName, context);
			GameObject parentGO = FindGameObject(parentName, context);

			if (targetGO == null) {
				Debug.Log("SetParent targetGO == null");
			} else {
				Debug.Log("SetParent targetGO: " + targetGO.name);
			}

			if (parentGO == null) {
				Debug.Log("SetParent parentGO == null");
			} else {
				Debug.Log("SetParent parentGO: " + parentGO.name);
			}


			if (targetGO == null || parentGO == null) {
				return;
			}
						
			if(String.IsNullOrEmpty(worldPositionStays)){
				worldPositionStays = "false";
			}
			bool isWorldPositionStays = false;
			bool.TryParse(worldPositionStays, out isWorldPositionStays);
			
			targetGO.transform.SetParent(parentGO.transform, isWorldPositionStays);
		}

		/// <summary>
		/// Only exactly two values, target and flag, are acted on; any other count is ignored
		/// without a log.
		/// </summary>
		public void SetActive(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();

			if (parameters == null || parameters.Length < 2) {
				return;
			}

			if (parameters.Length == 2) {
				SetActive(this.gameObject, parameters[0], parameters[1]);
			} else {
				return;
			}
		}

		/// <summary>
		/// Any text bool.TryParse rejects counts as false, so a malformed flag deactivates the
		/// target.
		/// </summary>
		public void SetActive(GameObject context, string targetName, string enable)
		{
			GameObject targetGO = FindGameObject(targetName, context);
			
			if (targetGO == null) {
				return;
			}

			bool isEnabled = false;
			bool.TryParse(enable, out isEnabled);
			
			targetGO.SetActive(isEnabled);
		}
						
		/// <summary>
		/// With two values the empty target name makes FindGameObject return the context itself, so
		/// the animator on this object is used.
		/// </summary>
		public void SetAnimatorParameter(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			if (parameters.Length == 3) {
				SetAnimatorParameter(this.gameObject, parameters[0], parameters[1], parameters[2]);
			} else if (parameters.Length == 2) {
				SetAnimatorParameter(this.gameObject, string.Empty, parameters[0], parameters[1]);
			} else {
				DebugManager.LogError("[AugmentationController] jsonString malformed: " + jsonString);
			}
		}
		
		/// <summary>
		/// The Animator must be on the target itself, not on a child. Parameter values are parsed
		/// according to the parameter's declared type.
		/// </summary>
		public void SetAnimatorParameter(GameObject context, string targetName, string parameterName, string parameterValue)
		{
			GameObject targetGO = FindGameObject(targetName, context);
			
			if (targetGO == null) {
				return;
			}
			
			Animator targetAmim = targetGO.GetComponent<Animator>();
			
			if (targetAmim == null) {
				return;
			}
			
			// Find the parameter as an index (faster) or by name
			int parameterIndex = -1;
			// A numeric name is also tried as an index. For example, "2" matches the third
			// parameter as well as any parameter literally named "2".
			if (!int.TryParse(parameterName, out parameterIndex)) { parameterIndex = -1; }
			
			for(int i = 0; i < targetAmim.parameters.Length; i++) {
				
				AnimatorControllerParameter param = targetAmim.parameters[i];
				Debug.Log("Checking Parameter: " + param.name);
				// Only the first parameter that matches by index or name is set; the break after
				// the switch ends the search.
				if (i == parameterIndex || param.name == parameterName) {
					switch(param.type) {
					case AnimatorControllerParameterType.Bool:
					{
						bool result = false;
						bool.TryParse(parameterValue, out result);
						Debug.Log("SetAnimatorParameter bool: " + parameterName + " value: " + parameterValue + " boolvalue: " + result);
						targetAmim.SetBool(param.nameHash, result);
					}
						break;
					case AnimatorControllerParameterType.Float:
					{
						float result = 0.0f;
						float.TryParse(parameterValue, out result);
						targetAmim.SetFloat(param.nameHash, result);
					}
						break;
					case AnimatorControllerParameterType.Int:
					{
						int result = 0;
						int.TryParse(parameterValue, out result);
						targetAmim.SetInteger(param.nameHash, result);
					}
						break;
					case AnimatorControllerParameterType.Trigger:
					{
						// Triggers ignore the value text and are always set.
						targetAmim.SetTrigger(param.nameHash);
					}
						break;
					default:
						break;
					}
					
					break;
				}
			}
		}
						
		/// <summary>
		/// The string entry point never sets isGlobalVariable, so it only reaches variables on the
		/// target's FSM.
		/// </summary>
		public void SetPlaymakerVariable(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			if (parameters.Length == 3) {
				SetPlaymakerVariable(this.gameObject, parameters[0], parameters[1], parameters[2]);
			} else if (parameters.Length == 2) {
				SetPlaymakerVariable(this.gameObject, string.Empty, parameters[0], parameters[1]);
			} else {
				DebugManager.LogError("[AugmentationController] jsonString malformed: " + jsonString);
			}
		}
		
		/// <summary>
		/// For global variables targetName is ignored. For instance variables, only the first
		/// PlayMakerFSM on the target is searched. Only the first variable with a matching name is
		/// written.
		/// </summary>
		public void SetPlaymakerVariable(GameObject context, string targetName, string variableName, string variableValue, bool isGlobalVariable = false)
		{				
			NamedVariable[] targetVariables = null;

			if(isGlobalVariable) {
				targetVariables = FsmVariables.GlobalVariables.GetAllNamedVariables();
			} else {
				GameObject targetGO = FindGameObject(targetName, context);
				if (targetGO != null && targetGO.GetComponent<PlayMakerFSM>() != null) {
					targetVariables = targetGO.GetComponent<PlayMakerFSM>().FsmVariables.GetAllNamedVariables();
				} else {
					return;
				}
			}
			
			foreach (NamedVariable tempVariable in targetVariables) 
			{
				if (tempVariable.Name == variableName) 
				{
					switch(tempVariable.VariableType) 
					{
					case VariableType.Array:
					{
						DebugManager.LogWarning("[AugmentationController] setting VariableType \"Array\" not currently supported");
					}
						break;
					case VariableType.Bool:
					{
						FsmBool variable = tempVariable as FsmBool;
						bool result = false;
						bool.TryParse(variableValue, out result);
						variable.Value = result;
					}
						break;
					case VariableType.Color:
					{
						FsmColor variable = tempVariable as FsmColor;
						// Parsing starts from white, so fields the parse does not set come from
						// white rather than the variable's old value.
						Color currentColor = Color.white;
						variableValue.TryParseColor(ref currentColor);
						variable.Value = currentColor;
					}
						break;
					case VariableType.Enum:
					{
						FsmEnum variable = tempVariable as FsmEnum;
						// Enum.Parse uses the variable's own enum type and throws when the text
						// names no member of it.
						variable.RawValue = Enum.Parse(variable.EnumType, variableValue);
					}
						break;
					case VariableType.Float:
					{
						FsmFloat variable = tempVariable as FsmFloat;
						float result = 0.0f;
						float.TryParse(variableValue, out result);
						variable.Value = result;
					}
						break;
					case VariableType.GameObject:
					{
						FsmGameObject variable = tempVariable as FsmGameObject;
						// The value text is treated as a hierarchy path, resolved against the same
						// context as the target.
						variable.Value = FindGameObject(variableValue, context);
					}
						break;
					case VariableType.Int:
					{
						FsmInt variable = tempVariable as FsmInt;
						int result = 0;
						int.TryParse(variableValue, out result);
						variable.Value = result;
					}
						break;
					case VariableType.Material:
					{
						DebugManager.LogWarning("[AugmentationController] setting VariableType \"Material\" not currently supported");
					}
						break;
					case VariableType.Object:
					{
						DebugManager.LogWarning("[AugmentationController] setting VariableType \"Object\" not currently supported");
					}
						break;
					case VariableType.Quaternion:
					{
						DebugManager.LogWarning("[AugmentationController] setting VariableType \"Quaternion\" not currently supported");
					}
						break;
					case VariableType.Rect:
					{
						DebugManager.LogWarning("[AugmentationController] setting VariableType \"Quaternion\" not currently supported");
					}
						break;
					case VariableType.String:
					{
						FsmString variable = tempVariable as FsmString;
						variable.Value = variableValue;
					}
						break;
					case VariableType.Texture:
					{
						DebugManager.LogWarning("[AugmentationController] setting VariableType \"Texture\" not currently supported");
					}
						break;
					case VariableType.Vector2:
					{
						FsmVector2 variable = tempVariable as FsmVector2;
						// Parsing starts from zero. The Vector4 converts to the Vector2 value,
						// dropping z and w.
						Vector4 currentVector = Vector4.zero;
						variableValue.TryParseVector(ref currentVector);
						variable.Value = currentVector;
					}
						break;
					case VariableType.Vector3:
					{
						FsmVector3 variable = tempVariable as FsmVector3;
						Vector4 currentVector = Vector4.zero;
						variableValue.TryParseVector(ref currentVector);
						variable.Value = currentVector;
					}
						break;
					default:
						break;
					}
					
					break;
				}
			}
		}
				
		/// <summary>
		/// Two values target the context object's own FSM, with eventName and data. Three add a
		/// target path first.
		/// </summary>
		public void SendPlaymakerEvent(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			if (parameters.Length == 3) {
				SendPlaymakerEvent(this.gameObject, parameters[0], parameters[1], parameters[2]);
			} else if (parameters.Length == 2) {
				SendPlaymakerEvent(this.gameObject, string.Empty, parameters[0], parameters[1]);
			} else {
				DebugManager.LogError("[AugmentationController] jsonString malformed: " + jsonString);
			}
		}
		
		/// <summary>
		/// Empty data sends a plain remote event; otherwise the data string goes with the event.
		/// </summary>
		public void SendPlaymakerEvent(GameObject context, string targetName, string eventName, string eventData = "")
		{
			GameObject targetGO = FindGameObject(targetName, context);
			
			if (targetGO == null) {
				return;
			}
			
			PlayMakerFSM targetFSM = targetGO.GetComponent<PlayMakerFSM>();
			
			if (targetFSM == null) {
				return;
			}

			if (string.IsNullOrEmpty(eventData)) {
				targetFSM.SendRemoteFsmEvent(eventName);
			} else {
				targetFSM.SendRemoteFsmEventWithData(eventName, eventData);
			}
		}

		/// <summary>
		/// With two values the object to move is the context itself, and the values are the
		/// destination path and duration.
		/// </summary>
		public void MoveTransformTo(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();

			if (parameters == null || parameters.Length < 2) {
				return;
			}

			if (parameters.Length == 3) {
				StartCoroutine(MoveTransformTo(this.gameObject, parameters[0], parameters[1], parameters[2]));
			} else if (parameters.Length == 2){
				StartCoroutine(MoveTransformTo(this.gameObject, string.Empty, parameters[0], parameters[1]));
			} else {
				DebugManager.LogError("[AugmentationController] jsonString malformed: " + jsonString);
			}
		}

		// Moved GameObjects on the SameLevel of hierarchy
		public IEnumerator MoveTransformTo(GameObject context, string targetName, string destinationName, string durationValue ) 
		{
			// Both objects are resolved against the same context.
			GameObject targetGO = FindGameObject(targetName, context);
			GameObject destinationGO = FindGameObject(destinationName, context);

			if (targetGO == null || destinationGO == null) {
				yield break;
			}

			Transform targetTransform = targetGO.transform;
			Transform destinationTransform = destinationGO.transform;

			float duration = 0.0f;
			float.TryParse(durationValue, out duration);

			// A duration of zero, or text that does not parse, snaps the target to the destination
			// at once.
			if (duration == 0.0f) {
				targetTransform.position = destinationTransform.position;
				targetTransform.rotation = destinationTransform.rotation;
			}
			else {
				float startTime = Time.time;
				Vector3 startPosition = targetTransform.position;
				Quaternion startRotation = targetTransform.rotation;

				// Interpolation factor is elapsed time over duration. With a 2 second duration,
				// 0.5 seconds in gives t = 0.25. The destination is read each frame, so a moving
				// destination is followed.
				while ((Time.time - startTime) < duration)
				{
					float t = (Time.time - startTime) / duration;
					targetTransform.position = Vector3.Lerp(startPosition, destinationTransform.position, t);
					targetTransform.rotation = Quaternion.Lerp(startRotation, destinationTransform.rotation, t);

					yield return null;
				}

				// The loop stops before t reaches 1, so the final pose is set exactly after it
				// ends.
				targetTransform.position = destinationTransform.position;
				targetTransform.rotation = destinationTransform.rotation;
			}
		}

		/// <summary>
		/// Two values give target and method name; a third is passed as a string argument.
		/// </summary>
		public void SendMessageToTarget(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			if (parameters.Length == 3) {
				SendMessageToTarget(this.gameObject, parameters[0], parameters[1], parameters[2]);
			} else if (parameters.Length == 2) {
				SendMessageToTarget(this.gameObject, parameters[0], parameters[1]);
			} else {
				DebugManager.LogError("[AugmentationController] jsonString malformed: " + jsonString);
			}
		}
		
		/// <summary>
		/// SendMessage calls the named method on every component of the target GameObject. An empty
		/// argument sends no parameter at all.
		/// </summary>
		public void SendMessageToTarget(GameObject context, string targetName, string methodName, string argumentValue = null)
		{
			GameObject targetGO = FindGameObject(targetName, context);
			
			if (targetGO == null) {
				return;
			}

			if (string.IsNullOrEmpty(argumentValue)) {
				targetGO.SendMessage(methodName);
			} else {
				targetGO.SendMessage(methodName, argumentValue);
			}
		}
				
		/// <summary>
		/// Accepts one to three values: URL plus up to two query attributes. Missing attributes
		/// become empty strings.
		/// </summary>
		public void GetRemoteOverrides(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 1) {
				return;
			}
			
			if (parameters.Length == 3) {
				StartCoroutine(GetRemoteOverrides(this.gameObject, parameters[0], parameters[1], parameters[2]));
			} else if (parameters.Length == 2) {
				StartCoroutine(GetRemoteOverrides(this.gameObject, parameters[0], parameters[1], string.Empty));
			} else if (parameters.Length == 1) {
				StartCoroutine(GetRemoteOverrides(this.gameObject, parameters[0], string.Empty, string.Empty));
			} else {
				DebugManager.LogError("[AugmentationController] jsonString malformed: " + jsonString);
			}
		}

		/// <summary>
		/// Relative URLs are joined to DataStore.serverUrl. The text response is parsed as override
		/// XML and applied through the trackable.
		/// </summary>
		public IEnumerator GetRemoteOverrides(GameObject context, string remoteUrl, string attribute1 = "", string attribute2 = "")
		{
			string path = remoteUrl.Contains("://") ? remoteUrl : Path.Combine(DataStore.serverUrl, remoteUrl);

			// Add Manditory Query Parameters if exist.
			if (!string.IsNullOrEmpty(attribute1)) {
				// Attribute values are URL-escaped. With attributes "red" and "7" the query is
				// ?1=red&2=7; with only the second it is ?2=7.
				path += "?1=" + WWW.EscapeURL(attribute1);
			}

			if (!string.IsNullOrEmpty(attribute2)) {
				path += (string.IsNullOrEmpty(attribute1) ? "?2=" : "&2=") + WWW.EscapeURL(attribute2);
			}

			WWWRequest request = new WWWRequest(path, false, 0f, false, true);
			
			while(!request.isDone) {
				yield return null;
			}
			
			// A failed request or empty body ends the coroutine without applying anything.
			if (!request.succeeded || request.result.text == null) {
				yield break;
			}

			ApplyOverridesFromXml(request.result.text, context);
		}

		/// <summary>
		/// Two values set the orientation on the context object; three add a target path first.
		/// </summary>
		public void SetOrientation(string jsonString)
		{
			string[] parameters = jsonString.ParseJson();
			
			if (parameters == null || parameters.Length < 2) {
				return;
			}
			
			if (parameters.Length == 3) {
				SetOrientation(this.gameObject, parameters[0], parameters[1], parameters[2]);
			} else if (parameters.Length == 2) {
				SetOrientation(this.gameObject, string.Empty, parameters[0], parameters[1]);
			} else {
				DebugManager.LogError("[AugmentationController] jsonString malformed: " + jsonString);
			}
		}

		/// <summary>
		/// Sets the orientation.
		/// </summary>
		/// <param name="context">Context.</param>
		/// <param name="targetName">Target name.</param>
		/// <param name="orientation">Orientation.</param>
		/// <param name="rotateIfVertical">If set to <c>true</c> rotate if vertical tats.</param>
		public void SetOrientation(GameObject context, string targetName, string orientation, string rotateIfVertical = "false") 
		{
			// Needs the trackable because the face_camera modes and the vertical check use its
			// transform.
			if (this.Trackable == null) {
				return;
			}
			GameObject targetGO = FindGameObject(targetName, context);
			
			if (targetGO == null) {
				return;
			}
			
			if(String.IsNullOrEmpty(rotateIfVertical)){
				rotateIfVertical = "false";
			}
			bool rotateIfVerticalTats = false;
			bool.TryParse(rotateIfVertical, out rotateIfVerticalTats);
			
			// Orientation names are matched exactly. fixed_position and any unknown name reset
			// localRotation to identity.
			switch(orientation) {
			case "fixed_position":
			{
				// Face camera while stuck in a fixed location (center) of frame.
				targetGO.transform.localRotation = Quaternion.identity;
			}
				break;
			case "face_camera_2d":
			{
				// Face camera (zeroing out the Y axis), Tied to Local Client 0,0,0
				Vector3 toCam = Camera.main.transform.position - Trackable.trackableTransform.position;
				Vector3 localToCam = Trackable.trackableTransform.worldToLocalMatrix.MultiplyVector(toCam);
				localToCam.y = 0.0f;
				localToCam = localToCam.normalized;
				Quaternion rotation = Quaternion.LookRotation(-localToCam, Vector3.up);
				
				targetGO.transform.localRotation = rotation;
			}
				break;
			case "face_camera_3d":
			{
				// Unlike face_camera_2d, this keeps the height difference and sets world rotation,
				// so the target also tilts toward the camera.
				Vector3 toCam = Camera.main.transform.position - Trackable.trackableTransform.position;
				
				// Step 1: Rotates around Y axis to face camera
				targetGO.transform.rotation = Quaternion.LookRotation(-toCam, Vector3.up);
			}
				break;
			case "screen_centered":
			{
				// Face camera while stuck in a fixed location (center) of frame.
				targetGO.transform.localRotation = Quaternion.identity;

				// After the rotation reset, the trackable is also centered.
				CenterTrackable();
			}
				break;
			default:
			{
				targetGO.transform.localRotation = Quaternion.identity;
			}
				break;
			}
			
			// Runs only when the flag is true and the gyroscope is enabled. Gravity's y is flipped
			// before the dot product with the trackable's up axis.
			if(rotateIfVerticalTats && Input.gyro.enabled) {
				Vector3 gravity = Input.gyro.gravity;
				gravity.y *= -1f;
				float dot = Vector3.Dot(Trackable.trackableTransform.up, gravity);
				
				// A dot below 0.15 means the trackable's up axis is nearly perpendicular to
				// gravity, so the surface is treated as vertical.
				if(dot < 0.15f) {
					DebugManager.Log ("[AugmentationController] SetOrientation: Rotating orientation for Vertical Tats: " + dot);
					// Set rotation
					targetGO.transform.localEulerAngles = new Vector3(90f, 0f, 0f);
					
					// The offset is half the trackable behaviour's y scale, or 0.5 if the cached
					// field is not set yet. A scale of 0.4 gives localPosition (0, 0.2, -0.2).
					float trackableVerticalOffset = (_trackableInstance != null ? _trackableInstance.trackableBehaviour.transform.localScale.y * 0.5f : 0.5f);
					
					targetGO.transform.localPosition = new Vector3(0f, trackableVerticalOffset, -trackableVerticalOffset);		
				} else {
					DebugManager.Log ("[AugmentationController] SetOrientation: Reseting position  for Non-Vertical Tats: " + dot);
					targetGO.transform.localPosition = Vector3.zero;
				}
			}
		}
		
		/// <summary>
		/// Without a trackable the XML is not even parsed. An empty or unparsable override list is
		/// logged as a failure instead of being applied.
		/// </summary>
		public void ApplyOverridesFromXml(string xmlText, GameObject context = null, string executionTime = "")
		{
			if (this.Trackable == null) {
				return;
			}

			List<Override> overrides = AppData.LoadOverridesXML(xmlText);

			if (overrides != null && overrides.Count > 0) {
				this.Trackable.ApplyOverrides(overrides, context, executionTime);
			} else {
				DebugManager.LogError("[AugmentationController] ApplyOverridesFromXml failed.");
			}
		}

		/// <summary>
		/// Delegates to the trackable's own stored overrides, filtered by execution time there.
		/// </summary>
		public void ApplyOverrides(string executionTime = "")
		{
			if (this.Trackable == null) {
				return;
			}

			this.Trackable.ApplyOverrides(executionTime);
		}

		/// <summary>
        /// Applying overrides with no target object
        /// </summary>
        /// <param name="oride">Oride.</param>
		public static void ApplyOverride(Override oride) {
			// The global holder is a new root object with no TrackableInstance above it.
			// Trackable-based overrides therefore return early through it, while player prefs,
			// shadow distance and other global actions still work.
			if(s_GlobalController == null) {
				GameObject go = new GameObject();
				go.name = "GlobalAugmentationController";
				s_GlobalController = go.AddComponent<AugmentationController>();
			}

			s_GlobalController.ApplyOverride(oride, s_GlobalController.gameObject);
		}

		/// <summary>
		/// A null root is ignored; otherwise the override runs as a coroutine on this component.
		/// </summary>
		public void ApplyOverride(Override oride, GameObject rootGO)
		{
			if (rootGO == null) {
				return;
			}

			StartCoroutine(ApplyOverrideCoroutine(oride, rootGO));
		}

		/// <summary>
		/// Applies one override record by its type string. isApplying is set after any delay.
		/// isApplied is set at the end even for unknown types, so a OneTime override is skipped
		/// next time.
		/// </summary>
		private IEnumerator ApplyOverrideCoroutine(Override oride, GameObject rootGO)
		{
			// Skip OneTime Overrides that already applied
			if (oride.OneTime && oride.isApplied) {
				yield break;
			}
					

			DebugManager.Log(
				"[Override] Apply." +
				" root: " + rootGO.name + 
				" overrideType: " + oride.OverrideType.ToString() + 
				" executionTime: " + (oride.ExecutionTime) +
				" target: " + (string.IsNullOrEmpty(oride.TargetName) ? "null" : oride.TargetName) +
				" propertyName: " + (string.IsNullOrEmpty(oride.PropertyName) ? "null" : oride.PropertyName) +
				" propertyValue: " + (string.IsNullOrEmpty(oride.PropertyValue) ? "null" : oride.PropertyValue));
			   
			// Optional Delay before applying
			if (oride.Delay > 0f) {
				// The delay is in seconds of scaled game time.
				yield return new WaitForSeconds(oride.Delay);
			}

			oride.isApplying = true;

			switch(oride.OverrideType) {
			case "set_player_pref_string":
			{
				SetPlayerPrefString(
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "set_player_pref_float":
			{
				SetPlayerPrefFloat(
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "set_player_pref_int":
			{
				SetPlayerPrefInt(
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "delete_player_pref":
			{
				DeletePlayerPrefInternal(
					oride.PropertyName);
			}
				break;
			case "set_material_int":
			{
				SetMaterialIntParameter(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "set_material_float":
			{
				SetMaterialFloatParameter(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "set_material_vector":
			{
				SetMaterialVectorParameter(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "set_material_color":
			{
				SetMaterialColorParameter(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "set_material_texture":
			{
				// Required to execute 1 time before instantiating.
				yield return SetMaterialTextureParameter(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "set_ui_image":
			{
				yield return SetImageSprite(
					rootGO,
					oride.TargetName,
					oride.PropertyValue);
			}
				break;
			case "set_ui_text":
			{
				SetTextText(
					rootGO,
					oride.TargetName,
					oride.PropertyValue);
			}
				break;
			case "set_media_sound":
			{
				yield return SetAudioClip(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "set_media_video":
			{
				SetVideo(
					rootGO,
					oride.TargetName,
					oride.PropertyValue);
			}
				break;
			case "set_trackable_target":
			{
				// PropertyValue is used as the immediate flag.
				SetTrackableTarget(
					rootGO,
					oride.TargetName,
					oride.PropertyValue);
			}
				break;
			case "set_transform_position":
			{
				// PropertyName supplies the space name, so an empty name means Local.
				SetPosition(
					rootGO,
					oride.TargetName,
					oride.PropertyValue,
					oride.PropertyName);
			}
				break;
			case "set_transform_rotation":
			{
				SetRotation(
					rootGO,
					oride.TargetName,
					oride.PropertyValue,
					oride.PropertyName);
			}
				break;
			case "set_transform_scale":
			{
				SetScale(
					rootGO,
					oride.TargetName,
					oride.PropertyValue);
			}
				break;
			case "set_transform_parent":
			{
				// PropertyName is the parent path and PropertyValue the worldPositionStays flag.
				SetParent(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "set_transform_active":
			{
				SetActive(
					rootGO,
					oride.TargetName,
					oride.PropertyValue);
			}
				break;
			case "set_animator_parameter":
			{
				SetAnimatorParameter(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "move_transform_to":
			{
				// Started as a separate coroutine, not yielded, so this override is marked applied
				// while the move is still running.
				StartCoroutine(MoveTransformTo(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue));
			}
				break;
			case "send_message":
			{
				SendMessageToTarget(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "set_playmaker_global_variable":
			{
				SetPlaymakerVariable(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue,
					true);
			}
				break;
			case "set_playmaker_instance_variable":
			{
				SetPlaymakerVariable(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue,
					false);
			}
				break;
			case "send_playmaker_event":
			{
				SendPlaymakerEvent(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "get_remote_overrides":
			{
				// TargetName carries the URL and the two properties become the query attributes.
				// The nested download finishes before this override is marked applied.
				yield return GetRemoteOverrides(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue);
			}
				break;
			case "enable_trackable":
			{
				EnableTrackable();
			}
				break;
			case "disable_trackable":
			{
				DisableTrackable();
			}
				break;
			case "center_trackable":
			{
				CenterTrackable();
			}
				break;
			case "unload_trackable":
			{
				UnloadTrackable();
			}
				break;
			case "reload_trackable":
			{
				ReloadTrackable();
			}
				break;
			case "set_lerp_rate":
			{
				SetLerpRate(oride.PropertyValue);
			}
				break;
			case "set_extend_tracking":
			{
				SetExtendedTracking(oride.PropertyValue);
			}
				break;
			case "set_grace_period":
			{
				SetGracePeriod(oride.PropertyValue);
			}
				break;
			case "set_shadow_distance":
			{
				SetShadowDistance(oride.PropertyValue);
			}
				break;
			case "set_center_offset":
			{
				SetCenterOffset(oride.PropertyValue);
			}
				break;
			case "set_orientation":
			{
				// PropertyName names the orientation mode and PropertyValue the rotate-if-vertical
				// flag.
				SetOrientation(
					rootGO,
					oride.TargetName,
					oride.PropertyName,
					oride.PropertyValue);
			} 
				break;
			default:
				break;
			}
			
			oride.isApplying = false;
			oride.isApplied = true;
		}
		#region Augmentation Helpers

		/// <summary>
		/// Matches by exact material name over sharedMaterials, so the change reaches every
		/// renderer using that material asset. The first match in renderer order wins. With no
		/// root, FindObjectsOfType searches the active renderers in the scene.
		/// </summary>
		private static Material FindMaterial(string materialName, GameObject rootGO)
		{
			// Should only return the 1 matched building material for the current dataset loaded
			Renderer[] renderers = (rootGO != null) ? rootGO.GetComponentsInChildren<Renderer>() : FindObjectsOfType<Renderer>();

			foreach (Renderer r in renderers) {
				Material[] materials = r.sharedMaterials;
				foreach (Material m in materials) {
					if (m != null && m.name == materialName) {
						return m;
					}
				}
			}
			
			return null;
		}

		/// <summary>
		/// An empty path, or the literal "null", means the context itself. Otherwise the path is
		/// tried under the context first; if the context's name equals the root folder, that prefix
		/// is stripped. For context "Set" and path "Set/Group/Item" the lookup is Group/Item under
		/// the context. If that fails, an active object named "Set" is located with GameObject.Find
		/// and Group/Item is searched under it.
		/// </summary>
		private static GameObject FindGameObject(string relativePath, GameObject contextGO) 
		{
			// Retreive the root folder
			GameObject rootGO = null;
			GameObject targetGO = null;
			Transform trans = null;

			if(relativePath == "null")
				relativePath = string.Empty;

			if (string.IsNullOrEmpty(relativePath) && contextGO != null) {
				targetGO = contextGO;
			} else if (!string.IsNullOrEmpty(relativePath)) {
				// Explicit relative path within Trackable DataSet
				// Rewrite Relative Path
				string newPath = relativePath;
				
				string rootFolder = GetRootFolder(relativePath);
				if(contextGO.name == rootFolder) {
					newPath = newPath.Replace(rootFolder + "/", string.Empty);
				}
				
				trans = contextGO.transform.Find(newPath);
				if (trans != null) {
					targetGO = trans.gameObject;
				} else {
					// Target Relative Path in Other library DataSet that already exists
					rootGO = GameObject.Find(rootFolder);
					if (rootGO != null) {
						// Rewrite Relative Path
						string otherPath = relativePath.Replace(rootFolder + "/", string.Empty);
						// Globally unique so do not use names that are not unique
						trans = rootGO.transform.Find(otherPath);
						if (trans != null) {
							targetGO = trans.gameObject;
						}
					}
				}
			}
			
			return targetGO;
		}

		/// <summary>
		/// Walks up with Path.GetDirectoryName until no parent is left. For example,
		/// "Set/Group/Item" goes to "Set/Group", then "Set", where the next call returns empty, so
		/// "Set" is returned.
		/// </summary>
		private static string GetRootFolder(string path) {
			while (true) {
				string tmp = System.IO.Path.GetDirectoryName(path);
				if (string.IsNullOrEmpty(tmp)) {
					break;
				}
				path = tmp;
			}
			return path;
		}

		/// <summary>
		/// Builds the full slash-separated path from the scene root down to the transform. An
		/// object Item under Group under Set yields "Set/Group/Item".
		/// </summary>
		private static string GetPathToTransform(Transform transform)
		{
			string path = transform.name;
			
			while (transform.parent != null) {
				transform = transform.parent;
				path = transform.name + "/" + path;
			}
			
			return path;
		}
		#endregion
		}
}
