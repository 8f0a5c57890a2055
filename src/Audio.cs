/*
 * Plays background music and interface sound effects named in a JSON catalog that maps each
 * category name to a list of clip names. The catalog comes from GetExternalCatalog when that
 * returns text, and otherwise from the bundled "Sounds/sounds" text asset. All static entry points
 * go through the single _instance set in Awake, so Awake must run before any static call. Each
 * frame, Update polls IsMusicOn: while music is on and the background source is idle, it starts a
 * random "Background" track after about 0.2 s, and when music is off it fades out through
 * volumeFade before stopping. Effects are picked per category without repeating the last pick and
 * are played as one-shots on a second AudioSource.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using MiniJSON;
using Evrerel;
using Evrerel.MathLib;

public class Audio : MonoBehaviour
{
	private const float VOLUME_SCALE = 0.15f;

	/// <summary>
	/// Reads and writes only the background source's volume, so fades and pause muting never change
	/// the interface source that effects use.
	/// </summary>
	public static float Volume {
		get { return _instance._backgroundSource.volume;}
		set { _instance._backgroundSource.volume = value;}
	}
	
	void Awake()
	{
		if (gameObject.GetComponent<AudioSource>() == null)
		{
			gameObject.AddComponent<AudioSource>();
		}
		// Both sources are created here only when no background source was assigned in the
		// inspector; otherwise the serialized fields are kept as they are.
		if (_backgroundSource == null)
		{
			_backgroundSource = gameObject.GetComponent<AudioSource>();
			_interfaceSource = gameObject.AddComponent<AudioSource>();
		}
		
		if (gameObject.GetComponent<AudioListener>() == null)
		{
			gameObject.AddComponent<AudioListener>();
		}

		volumeFade = new AnimatedFloat ();
		_instance = this;
	}

	private void LoadAudioCatalog (string jsonCatalog) {
		var catalogDictionary = (Dictionary<string, object>)Json.Deserialize (jsonCatalog);
		// Every catalog value must be a JSON array, or the cast throws; non-string entries are
		// dropped by OfType, so {"Buttons":["a",1,"b"]} yields Buttons -> [a, b].
		soundsByCategory = catalogDictionary.ToDictionary(x => x.Key, x => ((List<object>)x.Value).OfType<string>().ToList());
	}

	private string GetCatalogJSON () {
		string catalogJSON = null;
		if (GetExternalCatalog != null) {
			catalogJSON = GetExternalCatalog ();
		}
		// A null from the external provider falls back to the bundled asset; a non-null catalog
		// switches clip lookups to the external asset bundle through _useExternalAudio.
		if (catalogJSON == null) {
			catalogJSON = Resources.Load<TextAsset> ("Sounds/sounds").text;
		} else {
			_useExternalAudio = true;
		}
		return catalogJSON;
	}

	private void Reload () {
		LoadAudioCatalog (GetCatalogJSON ());
		// Pick history is reset because the new lists may hold different names at the same
		// indices.
		lastIndices = new Dictionary<string, int>();
	}

	public static void SetExternalAudio()
	{
		_instance.Reload();
	}

	public static System.Func<bool> IsSoundsOn;
	public static System.Func<bool> IsMusicOn;

	private static Audio _instance;
	private float playerStoppedTime = 0.0f;
	// Set while LoadMusic waits for its clip, so no second load starts meanwhile.
	private bool musicLoading = false;

	public static System.Func<string> GetExternalCatalog;
	public static System.Func<AssetBundle> GetExternalAssetBundle;

	private bool _useExternalAudio = false;

	void Start ()
	{
		_hasAudio = true;
		Reload ();
		if (IsSoundsOn != null && IsSoundsOn ())
		{
			Volume = 1.0f;
		}
	}

	void Update ()
	{
		if (IsMusicOn == null) {
			return;
		}

		if (IsMusicOn () && !_backgroundSource.isPlaying && !musicLoading)
		{
			// Fires on the frame that crosses 0.2 s, or on any later frame; e.g. 0.15 plus a 0.1
			// delta gives 0.25, which crosses the threshold and starts a track.
			if ((playerStoppedTime < 0.2f && playerStoppedTime + Time.deltaTime >= 0.2f) || playerStoppedTime > 0.2f)
			{
				if (soundsByCategory.ContainsKey("Background") && soundsByCategory["Background"].Count > 0)
				{
					playerStoppedTime = 0;

					StartPlaying ();
				}
			}
			playerStoppedTime += Time.deltaTime;
		}
		else if (!IsMusicOn () && _backgroundSource.isPlaying && !volumeFade.Processing)
		{
			StopPlaying ();
		}

		// While a fade runs it owns Volume; this covers both the fade-out from StopPlaying and
		// FadeIn after resuming.
		if (volumeFade.Processing) {
			volumeFade.Update (Time.deltaTime);
			Volume = volumeFade.Current;
		}
		
		if(!IsMusicOn ())
		{
			playerStoppedTime = 0;
		}
	}

	void OnApplicationPause (bool isPaused)
	{
		if (isPaused)
		{
			// Pausing mutes the music; resuming at zero volume schedules FadeIn by method name
			// after 2 seconds, so renaming FadeIn breaks the fade-in.
			Volume = 0;
		}
		else
		{
			if (Volume == 0)
			{
				Invoke ("FadeIn", 2);
			}
		}
	}

	private void StartPlaying ()
	{
		// Drops any pending TurnSoundOff callback before the fade is stopped, so a fade-out
		// already in progress cannot stop the new track.
		volumeFade.OnFinish = null;
		volumeFade.StopAnimation ();
		Volume = 1f;
		PlayNextMusic ();
	}

	private void StopPlaying ()
	{
		volumeFade.OnFinish = TurnSoundOff;
		// When this fade finishes, TurnSoundOff stops the source and resets Volume to 1, so the
		// next track starts audible.
		volumeFade.StartAnimation (0.01f, Volume, Curve.NonLinear);
	}

	private void TurnSoundOff ()
	{
		volumeFade.OnFinish = null;
		Volume = 1f;
		_backgroundSource.Stop();
	}

	private void FadeIn ()
	{
		volumeFade.OnFinish = null;
		volumeFade.StartAnimation (1, 0, Curve.NonLinear);
	}

  public static void PlayOneOfCategory (string category) {
    // _hasAudio is only set in Start, so effect requests made before any Audio has started are
    // ignored.
    if (_hasAudio) {
      PlayOneOfCategory (category, true);
    }
  }

	private static void PlayOneOfCategory(string category, bool oneShot)
	{
		// An unknown category or an empty list plays nothing; otherwise the chosen index is stored
		// so the next pick in that category avoids it.
		var names = soundsByCategory.GetOrElse(category);
		if (names != null && names.Any())
		{
			var lastIndex = lastIndices.GetOrElse(category, -1);
			var index = RandomIndexWithoutRepeat(names.Count, lastIndex);

			lastIndices[category] = index;

			PlaySound(category + "/" + names[index], oneShot);
		}
	}


	/// <summary>
	/// Draws from count-1 slots and skips over lastIndex; e.g. with count 4 and last 2, Range(0,3)
	/// gives 0, 1 or 2, and 2 is shifted to 3, so the result is 0, 1 or 3 with equal odds. With no
	/// history or a single item it draws from the whole range.
	/// </summary>
	private static int RandomIndexWithoutRepeat(int count, int lastIndex)
	{
		if (lastIndex < 0 || count == 1)
		{
			return UnityEngine.Random.Range(0, count);
		}

		var index = UnityEngine.Random.Range(0, count - 1);

		if (index >= lastIndex)
		{
			++index;
		}

		return index;
	}

  public static void PlayClick()
	{
		Audio.PlayOneOfCategory ("Buttons");
  }

	private void PlayNextMusic()
	{
		PlayOneOfCategory("Background", false);
	}

	private IEnumerator LoadMusic(string musicPath)
	{
		// This flag holds Update off from starting a second load until this coroutine has assigned
		// a clip.
		musicLoading = true;
		// Asset bundle lookups use the file name alone, while Resources lookups use "Sounds/" plus
		// the category/name path.
		if (_useExternalAudio) {
			musicPath = Path.GetFileName (musicPath);
		} else {
			musicPath = "Sounds/" + musicPath;
		}
		AudioClip currentAudioClip = null;
		if (_useExternalAudio) {
			NativeLog.Log ("LoadMusic: " + musicPath + ", time: " + Time.realtimeSinceStartup);
			AssetBundle audioAssetBundle = GetExternalAssetBundle ();
			AssetBundleRequest request = audioAssetBundle.LoadAssetAsync (musicPath, typeof(AudioClip));
			while (!request.isDone) {
				yield return null;
			}
			currentAudioClip = request.asset as AudioClip;
			NativeLog.Log ("LoadedMusic: " + musicPath + ", time: " + Time.realtimeSinceStartup + ", isNull = " + (currentAudioClip == null));
		} else {
			ResourceRequest resourceRequest = Resources.LoadAsync<AudioClip> (musicPath);
			while (!resourceRequest.isDone) {
				yield return 0;
			}
			currentAudioClip = resourceRequest.asset as AudioClip;
		}
		musicLoading = false;
		_backgroundSource.clip = currentAudioClip;
		_backgroundSource.Play ();
		// Clearing the timer makes the 0.2 s gap count only from after this track stops.
		playerStoppedTime = 0;
	}

	private void LoadSound(string soundPath)
	{
		if (_useExternalAudio) {
			soundPath = Path.GetFileName (soundPath);
		} else {
			soundPath = "Sounds/"+soundPath;
		}
		AudioClip audioClip = null;
		if (_useExternalAudio) {
			AssetBundle audioAssetBundle = GetExternalAssetBundle ();
			audioClip = audioAssetBundle.LoadAsset (soundPath) as AudioClip;
		} else {
			audioClip = Resources.Load<AudioClip> (soundPath);
		}
		// PlayOneShot's loudness is the source volume times the scale, so dividing by the volume
		// keeps effects at VOLUME_SCALE; e.g. volume 0.5 gives a scale of 0.3, which plays at
		// 0.15. The caller's nonzero volume check avoids dividing by zero.
		_interfaceSource.PlayOneShot (audioClip, VOLUME_SCALE / _interfaceSource.volume);
	}

	private void PlaySoundInstance (string name, bool oneShot)
	{
		// A one-shot effect is gated by IsSoundsOn and music by IsMusicOn; an unset delegate
		// counts as off.
		bool play = !oneShot ? IsMusicOn != null && IsMusicOn () : IsSoundsOn != null && IsSoundsOn ();
		if (play)
		{
			if (oneShot)
			{
				if (_interfaceSource.volume != 0)
				{
					LoadSound (name);
				}
			}
			else
			{
				StartCoroutine(LoadMusic(name));
			}
		}
	}
	
	private static void PlaySound (string name, bool oneShot)
	{
		_instance.PlaySoundInstance (name, oneShot);
	}

  private static void PlayMusic (AudioClip currentClip) {
    bool play = IsMusicOn != null && IsMusicOn ();
    if (play) {
      _instance._backgroundSource.clip = currentClip;
      _instance._backgroundSource.Play ();
    }
  }

	[SerializeField] private AudioSource _backgroundSource;
	[SerializeField] private AudioSource _interfaceSource;

	private AnimatedFloat volumeFade;

	private static Dictionary<string, List<string>> soundsByCategory;
	private static Dictionary<string, int> lastIndices;
	
	private static bool _hasAudio = false;
	
	public AudioClip[] clip;
}
