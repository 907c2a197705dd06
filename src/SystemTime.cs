using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Game speed through Time.timeScale. Slow motion is keyed by its source, so each source ends
/// only its own; the slowest running speed wins, and a timed pause or a menu pause stops time.
/// </summary>
public class SystemTime : Singleton<SystemTime>
{
	private bool m_paused = false;
	private Dictionary<string, float> m_slowMo = new Dictionary<string, float>();
	private Dictionary<string, float> m_slowMoPauseEnd = new Dictionary<string, float>();

	/// <summary>
	/// The game is paused by a menu.
	/// </summary>
	public static bool Paused
	{
		get { return HasInstance() && m_instance.m_paused; }
	}

	public static void SetPaused(bool paused)
	{
		m_instance.m_paused = paused;
		m_instance.UpdateTimeScale();
	}

	public static void SlowMoBegin(string key, float speed)
	{
		m_instance.m_slowMo[key] = speed;
		m_instance.UpdateTimeScale();
	}

	public static void SlowMoEnd(string key)
	{
		m_instance.m_slowMo.Remove(key);
		m_instance.m_slowMoPauseEnd.Remove(key);
		m_instance.UpdateTimeScale();
	}

	/// <summary>
	/// Stops game time for the given seconds of real time.
	/// </summary>
	public static void SlowMoPause(string key, float time)
	{
		m_instance.m_slowMoPauseEnd[key] = Time.realtimeSinceStartup + time;
		m_instance.UpdateTimeScale();
	}

	/// <summary>
	/// True on the one frame in each interval of game time that crosses a multiple of it, so
	/// callers can throttle work to once per interval.
	/// </summary>
	public static bool TimePassed(float interval)
	{
		return Mathf.Floor(Time.time / interval) != Mathf.Floor((Time.time - Time.deltaTime) / interval);
	}

	private void UpdateTimeScale()
	{
		float scale = m_paused ? 0f : 1f;
		foreach (float speed in m_slowMo.Values)
		{
			scale = Mathf.Min(scale, speed);
		}
		foreach (float end in m_slowMoPauseEnd.Values)
		{
			if (Time.realtimeSinceStartup < end)
			{
				scale = 0f;
			}
		}
		Time.timeScale = scale;
	}

	void Awake()
	{
		SetSingleton();
		DontDestroyOnLoad(this);
	}

	void Update()
	{
		// Timed pauses run out here.
		UpdateTimeScale();
	}
}
