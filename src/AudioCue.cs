using UnityEngine;

/// <summary>
/// A sound as the editor sets it up: its clip, volume and whether it loops. It plays through
/// SystemAudio.
/// </summary>
public class AudioCue : MonoBehaviour
{
	[SerializeField] private AudioClip m_clip;
	[SerializeField] private float m_volume = 1f;
	[SerializeField] private bool m_loop = false;

	/// <summary>
	/// Returns the source playing the cue, or null when there is no SystemAudio.
	/// </summary>
	public AudioSource Play()
	{
		return SystemAudio.Play(this);
	}

	public void SetupSource(AudioSource source)
	{
		source.clip = m_clip;
		source.volume = m_volume;
		source.loop = m_loop;
	}
}
