// Stand-in for Unity's AudioSource and AudioClip: no sound is made; a source reports playing until its clip's length has passed (in real time), or for good when it loops.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; set; }
	}

	public sealed class AudioSource : Behaviour
	{
		[System.NonSerialized] private bool m_playing;
		[System.NonSerialized] private float m_startTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1.0f;
		public bool loop { get; set; }

		public bool isPlaying
		{
			get
			{
				if (m_playing && (clip == null || (!loop && Time.realtimeSinceStartup - m_startTime >= clip.length)))
				{
					m_playing = false;
				}
				return m_playing;
			}
		}

		public void Play()
		{
			m_playing = clip != null;
			m_startTime = Time.realtimeSinceStartup;
		}

		public void Stop()
		{
			m_playing = false;
		}
	}
}
