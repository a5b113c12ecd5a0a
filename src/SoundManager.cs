/*
 * Plays music and sound effects through one lazily created object that survives scene loads and
 * owns three audio sources: looping music, one-shot effects, and a single looping effect. Clips
 * are loaded asynchronously by name under BGM/ or SoundFX/ through ResourceManager and played in
 * the load callback. Music volume is the player's setting times bgmVolumeFactor, which fade
 * coroutines ease toward 0 or 1. Switching music waits for the fade-out to finish before the next
 * clip loads. Volume settings come from PlayerPrefs at Start and later from the SettingsVolume
 * event.
 */
using System.Collections;
using System.Collections.Generic;
using MovementEffects;
using UnityEngine;

public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// Set only after a clip has loaded and started. It becomes null when StopBgm completes and
	/// empty after a failed switch.
	/// </summary>
	public string CurrentPlayingBGM { get; private set; }
	public AudioSource bgmAudioSource;
	public AudioSource soundAudioSource;
	public AudioSource soundAudioSourceLoop;

	AnimationCurve animationCurve;

	/// <summary>
	/// Stays true from the start of a fade-out until a fade-in begins, even after the fade-out has
	/// finished. A fade-out starts only while it is false and a fade-in only while it is true, and
	/// each fade loop stops as soon as the other direction flips it.
	/// </summary>
	bool isChangingVolume;
	/// <summary>
	/// Fade multiplier from 0 to 1, applied on top of the player's music setting; a setting of 0.8
	/// and a factor of 0.5 give a source volume of 0.4.
	/// </summary>
	float bgmVolumeFactor = 1;
	float currentBgmVolume = 1;
	float currentSoundVolume = 1;

	/// <summary>
	/// All looping effects share soundAudioSourceLoop, so starting one loop replaces the clip of
	/// the previous one while that name stays in this map.
	/// </summary>
	Dictionary<string, AudioClip> loopSoundDict = new Dictionary<string, AudioClip>();

	static SoundManager m_instance = null;
	public static SoundManager instance
	{
		get
		{
			// Awake runs during AddComponent and already records the instance; the child sources
			// are attached afterwards.
			if (m_instance == null)
			{
				m_instance = new GameObject("SoundManager").AddComponent<SoundManager>();

				m_instance.bgmAudioSource = new GameObject("bgm").AddComponent<AudioSource>();
				m_instance.bgmAudioSource.loop = true;
				m_instance.bgmAudioSource.transform.SetParent(m_instance.transform, false);

				m_instance.soundAudioSource = new GameObject("sound").AddComponent<AudioSource>();
				m_instance.soundAudioSource.transform.SetParent(m_instance.transform, false);

				m_instance.soundAudioSourceLoop = new GameObject("soundLoop").AddComponent<AudioSource>();
				m_instance.soundAudioSourceLoop.transform.SetParent(m_instance.transform, false);
			}
			return m_instance;
		}
	}

	void Awake()
	{
		if (m_instance != null && m_instance != this)
		{
			Debug.LogError("SoundManager has been instantiated.");

			Destroy(gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);
		m_instance = this;
		gameObject.name = "SoundManager";

		EventManager.instance.RegisterEvent(EventManager.EventID.SettingsVolume, OnSetCurrentVolume);
	}

	void OnDestroy()
	{
		EventManager.instance.UnRegisterEvent(EventManager.EventID.SettingsVolume, OnSetCurrentVolume);
	}

	void Start()
	{
		currentBgmVolume = PlayerPrefs.GetFloat("zalvano_settings_volume_bgm", 1);
		currentSoundVolume = PlayerPrefs.GetFloat("zalvano_settings_volume_sound", 0.5f);
		OnSetCurrentVolume(currentBgmVolume, currentSoundVolume);
	}

	/// <summary>
	/// Expects args[0] as the music volume and args[1] as the effect volume, both boxed floats; a
	/// value at or below 0 also mutes the matching sources.
	/// </summary>
	void OnSetCurrentVolume(params object[] args)
	{
		currentBgmVolume = (float)args[0];
		currentSoundVolume = (float)args[1];

		bgmAudioSource.volume = currentBgmVolume;
		soundAudioSource.volume = currentSoundVolume;
		soundAudioSourceLoop.volume = currentSoundVolume;

		bgmAudioSource.mute = currentBgmVolume <= 0;
		soundAudioSource.mute = currentSoundVolume <= 0;
		soundAudioSourceLoop.mute = currentSoundVolume <= 0;
	}

	public void PlaySound(string audioClipName)
	{
		ResourceManager.instance.Load("SoundFX/" + audioClipName,
			delegate(Object asset)
			{
				if (asset as AudioClip != null)
					soundAudioSource.PlayOneShot(asset as AudioClip);
			}
		);
	}

	public void PlaySoundLoop(string audioClipName)
	{
		// Replaying a listed name stops it first, so the newly loaded clip starts from the
		// beginning.
		if (loopSoundDict.ContainsKey(audioClipName))
		{
			StopSoundLoop(audioClipName);
		}

		ResourceManager.instance.Load("SoundFX/" + audioClipName,
			delegate(Object asset)
			{
				AudioClip clip = asset as AudioClip;
				if (clip != null)
				{
					// Set on every play because StopSoundLoop clears it.
					soundAudioSourceLoop.loop = true;
					loopSoundDict[audioClipName] = clip;
					soundAudioSourceLoop.clip = clip;
					soundAudioSourceLoop.Play();
				}
		});
	}

	public void StopSoundLoop(string audioClipName)
	{
		if (loopSoundDict.ContainsKey(audioClipName))
		{
			// The loop source is stopped only while it plays this loop, not one started after it.
			if (soundAudioSourceLoop.clip == loopSoundDict[audioClipName])
			{
				soundAudioSourceLoop.Stop();
				soundAudioSource.clip = null;
				soundAudioSourceLoop.loop = false;
			}
			// The name is removed even when a later loop has taken over the source; that later
			// loop keeps playing.
			loopSoundDict.Remove(audioClipName);
		}
	}

	public void PlayBgm(string audioClipName, float fadeTime = 1, bool fade = true)
	{
		// This runs before the early return below, so music started by PlayJungle loops again once
		// PlayBgm is called with the same name.
		if (!bgmAudioSource.loop)
		{
			bgmAudioSource.loop = true;
		}

		if (bgmAudioSource == null || string.IsNullOrEmpty(audioClipName))
		{
			Debug.LogError("PlayBgm: 參數錯誤");
			return;
		}

		// Asking for the clip that is already playing leaves playback and volume unchanged, unless
		// it is fading out (a stop or a switch); then it is played again.
		if (audioClipName == CurrentPlayingBGM && !isChangingVolume)
		{
			return;
		}

		//如果正在播放，先做漸變再切換
		if (bgmAudioSource.isPlaying && fade)
		{
			// CurrentPlayingBGM keeps the old name until the new clip has actually started.
			Timing.RunCoroutine(StartExchangeBgm(audioClipName, fadeTime));
		}
		else
		{
			// The factor drops to 0 at once, so the new clip starts silent and then fades in over
			// fadeTime seconds.
			SetBgmVolume(0, 0);

			ResourceManager.instance.Load("BGM/" + audioClipName,
				delegate(Object asset)
				{
					if (asset as AudioClip != null)
					{
						bgmAudioSource.clip = asset as AudioClip;
						bgmAudioSource.Play();
						SetBgmVolume(1, fadeTime);

						CurrentPlayingBGM = audioClipName;
					}
				}
			);
		}
	}

	public void StopBgm(float fadeTime = 1)
	{
		if (bgmAudioSource.isPlaying)
		{
			// A null name makes the exchange stop the source after the fade-out instead of loading
			// a clip.
			Timing.RunCoroutine(StartExchangeBgm(null, fadeTime));
		}
	}

	IEnumerator<float> StartExchangeBgm(string audioClipName, float fadeTime)
	{
		SetBgmVolume(0, fadeTime);

		// The next clip waits until the fade-out reaches 0. If a fade-in (another PlayBgm) cancels
		// the fade-out first, this switch is dropped.
		while (bgmVolumeFactor > 0)
		{
			if (!isChangingVolume)
			{
				yield break;
			}
			yield return Timing.WaitForOneFrame;
		}
		//如果傳入的bgm名稱是空的，停掉bgm
		if (string.IsNullOrEmpty(audioClipName))
		{
			bgmAudioSource.Stop();
			CurrentPlayingBGM = null;
		}
		else
		{
			ResourceManager.instance.Load("BGM/" + audioClipName,
				delegate(Object asset)
				{
					if (asset as AudioClip != null)
					{
						bgmAudioSource.clip = asset as AudioClip;
						bgmAudioSource.Play();
						SetBgmVolume(1, fadeTime);

						CurrentPlayingBGM = audioClipName;
					}
					else
					{
						// A missing clip leaves the source faded out, muted and without a clip,
						// and records an empty name.
						Debug.LogWarning("BGM/" + audioClipName + " 不存在");
						bgmAudioSource.clip = null;
						CurrentPlayingBGM = string.Empty;
					}
				}
			);
		}
	}

	public void SetBgmVolume(float toVolume, float changeTime = 1f)
	{
		Timing.RunCoroutine(StartChangeBgmVolume(bgmAudioSource, toVolume, changeTime));
	}

	/// <summary>
	/// Eases bgmVolumeFactor toward to along an ease-in-out curve, one step per frame using
	/// Time.smoothDeltaTime, and writes the factor times the player's setting to the source. A
	/// target below the factor fades down, a target above it fades up, and an equal target does
	/// nothing.
	/// </summary>
	IEnumerator<float> StartChangeBgmVolume(AudioSource audioSource = null, float to = 0, float changeTime = 0)
	{
		if (audioSource == null)
		{
			yield break;
		}

		float totalDeltaTime = 0;
		if (bgmVolumeFactor > to)
		{
			// A running or finished fade-out takes priority, and this request is dropped.
			if (isChangingVolume)
			{
				yield break;
			}
			
			isChangingVolume = true;
			// With changeTime 0 the loop body never runs, so the factor drops straight to the
			// target, which PlayBgm's SetBgmVolume(0, 0) relies on.
			animationCurve = AnimationCurve.EaseInOut(0, bgmVolumeFactor, changeTime, 0);
			while (isChangingVolume && totalDeltaTime < changeTime && bgmVolumeFactor > to)
			{
				totalDeltaTime += Time.smoothDeltaTime;
				bgmVolumeFactor = animationCurve.Evaluate(totalDeltaTime);
				audioSource.volume = currentBgmVolume * bgmVolumeFactor;
				yield return Timing.WaitForOneFrame;
			}
			
			if (isChangingVolume)
			{
				bgmVolumeFactor = to;
			}
			// A fade-out interrupted by a fade-in stays above 0, so the source is not muted.
			if (bgmVolumeFactor <= 0)
			{
				audioSource.mute = true;
			}
		}
		else if (bgmVolumeFactor < to)
		{
			// A fade-in can only follow a fade-out; while the flag is false the factor is left as
			// it is.
			if (!isChangingVolume)
			{
				yield break;
			}
			
			isChangingVolume = false;
			animationCurve = AnimationCurve.EaseInOut(0, bgmVolumeFactor, changeTime, 1);
			audioSource.mute = false;
			while (!isChangingVolume && totalDeltaTime < changeTime && bgmVolumeFactor < to)
			{
				totalDeltaTime += Time.smoothDeltaTime;
				bgmVolumeFactor = animationCurve.Evaluate(totalDeltaTime);
				audioSource.volume = currentBgmVolume * bgmVolumeFactor;
				yield return Timing.WaitForOneFrame;
			}
			
			if (!isChangingVolume)
			{
				bgmVolumeFactor = to;
			}
		}
	}

	public void PlayJungle(string audioClipName)
	{
		if (bgmAudioSource == null || string.IsNullOrEmpty(audioClipName))
		{
			Debug.LogError("PlayBgm: 參數錯誤");
			return;
		}

		// Plays the clip once without fading out the previous one. SetBgmVolume(1, 0) snaps the
		// factor back to 1 only if the music had been faded out.
		bgmAudioSource.loop = false;
		ResourceManager.instance.Load("BGM/" + audioClipName,
			delegate(Object asset)
			{
				if (asset as AudioClip != null)
				{
					bgmAudioSource.clip = asset as AudioClip;
					bgmAudioSource.Play();
					SetBgmVolume(1, 0);

					CurrentPlayingBGM = audioClipName;
				}
			}
		);
	}
}
