// Stand-in for Unity's legacy Animation: plays a clip by name and reports it playing until the clip's length has passed; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8,
	}

	public sealed class AnimationClip : Object
	{
		public float length { get; set; }
		public WrapMode wrapMode { get; set; }
	}

	public sealed class Animation : Behaviour
	{
		// Clip states by name. Replaced, never changed in place, so a copy of this component
		// never shares changes with its original.
		private Dictionary<string, AnimationClip> m_clips = new Dictionary<string, AnimationClip>();
		[System.NonSerialized] private string m_playing;
		[System.NonSerialized] private float m_startTime;

		public bool isPlaying
		{
			get
			{
				if (m_playing == null)
				{
					return false;
				}
				AnimationClip clip = m_clips[m_playing];
				bool loops = clip.wrapMode == WrapMode.Loop || clip.wrapMode == WrapMode.PingPong || clip.wrapMode == WrapMode.ClampForever;
				if (!loops && Time.time - m_startTime >= clip.length)
				{
					m_playing = null;
				}
				return m_playing != null;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null)
			{
				return;
			}
			Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>(m_clips);
			clips[newName] = clip;
			m_clips = clips;
		}

		public AnimationClip GetClip(string name)
		{
			AnimationClip clip;
			return m_clips.TryGetValue(name, out clip) ? clip : null;
		}

		public bool Play(string animation)
		{
			if (!m_clips.ContainsKey(animation))
			{
				return false;
			}
			m_playing = animation;
			m_startTime = Time.time;
			return true;
		}

		public bool IsPlaying(string name)
		{
			return isPlaying && m_playing == name;
		}

		public void Stop()
		{
			m_playing = null;
		}

		public void Rewind()
		{
			m_startTime = Time.time;
		}

		public void Rewind(string name)
		{
			if (m_playing == name)
			{
				m_startTime = Time.time;
			}
		}

		public void Sample()
		{
		}
	}
}
