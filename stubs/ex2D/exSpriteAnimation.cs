// Stand-in for ex2D's exSpriteAnimation: plays a clip by name and reports it playing until the clip's
// length has passed, then stops or loops as the clip's wrap mode says. Frames are not shown.
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimation : MonoBehaviour
{
	public exSpriteAnimClip defaultAnimation;
	public List<exSpriteAnimClip> animations = new List<exSpriteAnimClip>();
	public bool playAutomatically = true;

	// Registered states and the index of the one playing (-1: none); not saved, so a copy starts
	// with none, as in Unity.
	[System.NonSerialized] private List<exSpriteAnimState> m_states = new List<exSpriteAnimState>();
	[System.NonSerialized] private int m_current = -1;
	[System.NonSerialized] private bool m_paused;

	void Start()
	{
		if (playAutomatically && defaultAnimation != null)
		{
			PlayDefault();
		}
	}

	void Update()
	{
		exSpriteAnimState current = GetCurrentAnimation();
		if (current == null || m_paused)
		{
			return;
		}
		current.time += Time.deltaTime * current.speed;
		float length = current.clip.length;
		if (current.time < length)
		{
			return;
		}
		WrapMode wrap = current.clip.wrapMode;
		if (wrap == WrapMode.Loop || wrap == WrapMode.PingPong)
		{
			current.time = length > 0.0f ? current.time % length : 0.0f;
		}
		else if (wrap != WrapMode.ClampForever)
		{
			Stop();
		}
	}

	// The named state; a clip in the list or the default clip gets one under its own name.
	public exSpriteAnimState GetAnimation(string name)
	{
		foreach (exSpriteAnimState state in m_states)
		{
			if (state.name == name)
			{
				return state;
			}
		}
		exSpriteAnimClip found = null;
		foreach (exSpriteAnimClip clip in animations)
		{
			if (clip != null && clip.name == name)
			{
				found = clip;
				break;
			}
		}
		if (found == null && defaultAnimation != null && defaultAnimation.name == name)
		{
			found = defaultAnimation;
		}
		if (found == null)
		{
			return null;
		}
		exSpriteAnimState added = new exSpriteAnimState(name, found);
		m_states.Add(added);
		return added;
	}

	public exSpriteAnimState GetCurrentAnimation()
	{
		return m_current >= 0 ? m_states[m_current] : null;
	}

	// The frame shown at the current play time; -1 when nothing plays.
	public int GetCurFrameIndex()
	{
		exSpriteAnimState current = GetCurrentAnimation();
		if (current == null)
		{
			return -1;
		}
		List<exSpriteAnimClip.FrameInfo> frames = current.clip.frameInfos;
		float end = 0.0f;
		for (int i = 0; i < frames.Count; i++)
		{
			end += frames[i].length;
			if (current.time < end)
			{
				return i;
			}
		}
		return frames.Count - 1;
	}

	public void AddAnimation(exSpriteAnimClip clip)
	{
		AddAnimation(clip.name, clip);
	}

	// A state of the same name but another clip is replaced.
	public void AddAnimation(string name, exSpriteAnimClip clip)
	{
		if (!animations.Contains(clip))
		{
			animations.Add(clip);
		}
		exSpriteAnimState state = GetAnimation(name);
		if (state == null)
		{
			m_states.Add(new exSpriteAnimState(name, clip));
		}
		else if (state.clip != clip)
		{
			if (state == GetCurrentAnimation())
			{
				Stop();
			}
			m_states[m_states.IndexOf(state)] = new exSpriteAnimState(name, clip);
		}
	}

	public void RemoveAnimation(exSpriteAnimClip clip)
	{
		animations.Remove(clip);
		exSpriteAnimState current = GetCurrentAnimation();
		if (current != null && current.clip == clip)
		{
			Stop();
			current = null;
		}
		m_states.RemoveAll(state => state.clip == clip);
		m_current = m_states.IndexOf(current);
	}

	public void Play(string name)
	{
		Play(name, 0);
	}

	// Starts the named clip at the given frame.
	public void Play(string name, int frame)
	{
		exSpriteAnimState state = GetAnimation(name);
		if (state == null)
		{
			return;
		}
		List<exSpriteAnimClip.FrameInfo> frames = state.clip.frameInfos;
		state.time = 0.0f;
		for (int i = 0; i < frame && i < frames.Count; i++)
		{
			state.time += frames[i].length;
		}
		m_current = m_states.IndexOf(state);
		m_paused = false;
	}

	public void PlayDefault()
	{
		if (defaultAnimation != null)
		{
			Play(defaultAnimation.name);
		}
	}

	// Holds the current clip where it is; it still counts as playing.
	public void Pause()
	{
		m_paused = true;
	}

	public void Stop()
	{
		m_current = -1;
		m_paused = false;
	}

	public bool IsPlaying(string name = "")
	{
		exSpriteAnimState current = GetCurrentAnimation();
		return current != null && (string.IsNullOrEmpty(name) || current.name == name);
	}
}
