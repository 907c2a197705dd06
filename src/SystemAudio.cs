using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Plays cues on a set of sources kept under this system, reusing those that have finished, and
/// keeps the one music source.
/// </summary>
public class SystemAudio : Singleton<SystemAudio>
{
	private List<AudioSource> m_sources = new List<AudioSource>();
	private AudioSource m_music;
	private AudioCue m_musicCue;

	/// <summary>
	/// Plays at the given transform's position, or at this system's. The returned source is the
	/// handle for StopFade.
	/// </summary>
	public static AudioSource Play(AudioCue cue, Transform at = null)
	{
		if ((cue == null) || !HasInstance())
		{
			return null;
		}
		AudioSource source = m_instance.GetFreeSource();
		cue.SetupSource(source);
		source.transform.position = (at != null) ? at.position : m_instance.transform.position;
		source.Play();
		return source;
	}

	/// <summary>
	/// Fades the source out over fadeTime seconds of real time, then stops it.
	/// </summary>
	public static void StopFade(AudioSource source, float fadeTime)
	{
		if ((source == null) || !HasInstance())
		{
			return;
		}
		m_instance.StartCoroutine(m_instance.CoroutineFade(source, fadeTime));
	}

	/// <summary>
	/// The current music fades out over fadeTime while the new one starts, looping. Asking for the
	/// music already playing leaves it playing.
	/// </summary>
	public static void PlayMusic(AudioCue cue, float fadeTime)
	{
		if (!HasInstance() || (cue == m_instance.m_musicCue))
		{
			return;
		}
		StopMusic(fadeTime);
		m_instance.m_musicCue = cue;
		m_instance.m_music = Play(cue);
		if (m_instance.m_music != null)
		{
			m_instance.m_music.loop = true;
		}
	}

	public static void StopMusic(float fadeTime)
	{
		if (!HasInstance())
		{
			return;
		}
		StopFade(m_instance.m_music, fadeTime);
		m_instance.m_music = null;
		m_instance.m_musicCue = null;
	}

	private AudioSource GetFreeSource()
	{
		foreach (AudioSource source in m_sources)
		{
			if (!source.isPlaying)
			{
				return source;
			}
		}
		GameObject sourceObject = new GameObject("AudioSource");
		sourceObject.transform.parent = transform;
		AudioSource newSource = sourceObject.AddComponent<AudioSource>();
		m_sources.Add(newSource);
		return newSource;
	}

	private IEnumerator CoroutineFade(AudioSource source, float fadeTime)
	{
		float startTime = Time.realtimeSinceStartup;
		float startVolume = source.volume;
		while (Time.realtimeSinceStartup - startTime < fadeTime)
		{
			source.volume = startVolume * (1f - (Time.realtimeSinceStartup - startTime) / fadeTime);
			yield return null;
		}
		source.Stop();
	}

	void Awake()
	{
		SetSingleton();
		DontDestroyOnLoad(this);
	}
}
