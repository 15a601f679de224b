using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the game's sounds: SoundIds are looked up in SoundConfig's specs and played on their
/// pooled AudioSources, obeying GameData's sound/music switches and volumes.
/// </summary>
public class AudioManager : MonoBehaviour
{
	private static AudioManager instance;

	public static AudioManager Instance
	{
		get { return instance; }
	}

	// Beyond this distance from the listener an attenuated sound is silent.
	public float AttenuationMaxDistance = 30f;

	private readonly Dictionary<SoundIds, AudioSource> loops = new Dictionary<SoundIds, AudioSource>();
	private readonly List<AudioSource> musicSources = new List<AudioSource>();

	void Awake()
	{
		if (instance != null && instance != this)
		{
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void Start()
	{
		settingsChanged();
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private static bool IsMusic(SoundIds id)
	{
		return id.ToString().StartsWith("MUSIC_");
	}

	private static bool SoundEnabled
	{
		get { return GameData.Instance == null || GameData.Instance.isSoundEnabled(); }
	}

	private static bool MusicEnabled
	{
		get { return GameData.Instance == null || GameData.Instance.isMusicEnabled(); }
	}

	private static SoundSpecs GetSpecs(SoundIds id)
	{
		if (id == SoundIds.SOUND_NONE || ListConfig<SoundSpecs, SoundIds>.instance == null)
		{
			return null;
		}
		return ListConfig<SoundSpecs, SoundIds>.getSpecs(id);
	}

	public AudioSource playSound(SoundIds id)
	{
		return playSound(GetSpecs(id), false, 1f);
	}

	public AudioSource playSound(SoundIds id, Vector3 position)
	{
		AudioSource source = playSound(GetSpecs(id), false, 1f);
		if (source != null && position != Vector3.zero)
		{
			source.transform.position = position;
		}
		return source;
	}

	/// <summary>
	/// Plays one of the specs' clips (picked at random) on the specs' next pooled source, with the specs'
	/// pitch shifted within its range. Nothing plays (null) while sounds are switched off.
	/// </summary>
	public AudioSource playSound(SoundSpecs specs, bool loop = false, float volume = 1f)
	{
		if (specs == null || specs.sounds == null || specs.sounds.Length == 0 || specs.sources == null || specs.sources.Length == 0)
		{
			return null;
		}
		bool music = IsMusic(specs.id);
		if (music ? !MusicEnabled : !SoundEnabled)
		{
			return null;
		}
		AudioClip clip = specs.sounds[Random.Range(0, specs.sounds.Length)];
		AudioSource source = specs.getSource(clip);
		if (source == null)
		{
			return null;
		}
		source.loop = loop;
		source.volume = Mathf.Clamp01(volume);
		source.pitch = specs.Pitch * Random.Range(specs.PitchShiftRangeFrom, specs.PitchShiftRangeTo);
		source.Play();
		if (music && !musicSources.Contains(source))
		{
			musicSources.Add(source);
		}
		return source;
	}

	/// <summary>Plays an already prepared source (its clip set by the caller) at the given volume and a pitch within the range.</summary>
	public AudioSource playSound(AudioSource source, float volume = 1f, float pitchFrom = 1f, float pitchTo = 1f, Transform position = null)
	{
		if (source == null || !SoundEnabled)
		{
			return source;
		}
		if (position != null)
		{
			source.transform.position = position.position;
		}
		source.volume = Mathf.Clamp01(volume);
		source.pitch = Random.Range(pitchFrom, pitchTo);
		source.Play();
		return source;
	}

	/// <summary>Volume falls linearly with the distance of the target from the listener (the main camera), never below minVolume.</summary>
	public AudioSource playSoundAttenuated(SoundIds id, Transform target, float minVolume = 0f)
	{
		float volume = 1f;
		Camera listener = Camera.main;
		if (target != null && listener != null && AttenuationMaxDistance > 0f)
		{
			float distance = Vector3.Distance(listener.transform.position, target.position);
			volume = Mathf.Max(minVolume, 1f - distance / AttenuationMaxDistance);
		}
		if (volume <= 0f)
		{
			return null;
		}
		AudioSource source = playSound(GetSpecs(id), false, volume);
		if (source != null && target != null)
		{
			source.transform.position = target.position;
		}
		return source;
	}

	/// <summary>Starts a looping sound once; a loop already playing under this id is kept.</summary>
	public AudioSource playSoundLoop(SoundIds id)
	{
		AudioSource running;
		if (loops.TryGetValue(id, out running) && running != null && running.isPlaying)
		{
			return running;
		}
		AudioSource source = playSound(GetSpecs(id), true, 1f);
		if (source != null)
		{
			loops[id] = source;
		}
		return source;
	}

	public void stopSoundLoop(SoundIds id)
	{
		AudioSource source;
		if (loops.TryGetValue(id, out source))
		{
			loops.Remove(id);
			if (source != null)
			{
				source.Stop();
				source.loop = false;
			}
		}
	}

	public void stopSound(SoundIds id)
	{
		stopSoundLoop(id);
		stopSound(GetSpecs(id), false);
	}

	/// <summary>Stops the specs' sources that are playing one of its clips; with loopsOnly only the looping ones.</summary>
	public void stopSound(SoundSpecs specs, bool loopsOnly = false)
	{
		if (specs == null || specs.sources == null)
		{
			return;
		}
		foreach (AudioSource source in specs.sources)
		{
			if (source == null || !source.isPlaying || (loopsOnly && !source.loop))
			{
				continue;
			}
			if (specs.sounds != null && System.Array.IndexOf(specs.sounds, source.clip) < 0)
			{
				continue;
			}
			source.Stop();
		}
	}

	/// <summary>Plays a music piece (e.g. a jingle) when music is switched on.</summary>
	public AudioSource playMusic(SoundIds id)
	{
		if (!MusicEnabled)
		{
			return null;
		}
		return playSound(GetSpecs(id), false, 1f);
	}

	/// <summary>Slider value 0..1 to mixer decibels: 0 is silent (-80 dB), otherwise 20*log10(value), not below -range.</summary>
	public float FloatToDb(float value, float range)
	{
		if (value <= 0.0001f)
		{
			return -80f;
		}
		return Mathf.Max(-Mathf.Abs(range), 20f * Mathf.Log10(Mathf.Clamp01(value)));
	}

	/// <summary>
	/// Applies GameData's switches and volumes: switched-off sounds or music stop at once, and the mixer
	/// gets the music and effect volumes.
	/// </summary>
	public void settingsChanged()
	{
		if (!SoundEnabled)
		{
			foreach (AudioSource source in loops.Values)
			{
				if (source != null)
				{
					source.Stop();
				}
			}
			loops.Clear();
			if (ListConfig<SoundSpecs, SoundIds>.instance != null)
			{
				foreach (SoundSpecs specs in ListConfig<SoundSpecs, SoundIds>.getSpecsList())
				{
					if (specs != null && !IsMusic(specs.id))
					{
						stopSound(specs, false);
					}
				}
			}
		}
		if (!MusicEnabled)
		{
			foreach (AudioSource source in musicSources)
			{
				if (source != null)
				{
					source.Stop();
				}
			}
			musicSources.Clear();
		}
		if (GameData.Instance != null && GameData.Instance.AudioMixerRef != null)
		{
			GameData.Instance.AudioMixerRef.SetFloat("MsxVolume", MusicEnabled ? FloatToDb(GameData.Instance.GetMsxVolume(), 30) : -80f);
			GameData.Instance.AudioMixerRef.SetFloat("SfxVolume", SoundEnabled ? FloatToDb(GameData.Instance.GetSfxVolume(), 20) : -80f);
		}
	}
}
