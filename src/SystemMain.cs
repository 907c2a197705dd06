using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The preloader manager: it lives for the whole run, loads the save once the systems have
/// registered, asks for the title scene, and counts the floors of the current game.
/// </summary>
public class SystemMain : Singleton<SystemMain>
{
	public static readonly string SCENE_TITLE = "SceneMenuMain";
	private static readonly string SCENE_WIN = "SceneMenuWin";
	private static readonly string SCENE_BOSS = "SceneMenuBoss";
	private static readonly string SCENE_LEVEL_RESULTS = "SceneMenuLevelResults";

	private static readonly int SAVE_VERSION = 1;
	private static readonly int SAVE_VERSION_REQUIRED = 1;

	// Static, so objects destroyed after this system during a quit can still read it.
	private static bool s_shutdownInProgress = false;

	[SerializeField] private bool m_guiHidden = false;

	private int m_level = 1;
	private List<ISaveable> m_saveables = new List<ISaveable>();

	public static bool GetShutdownInProgress()
	{
		return s_shutdownInProgress;
	}

	public static bool GetGUIHidden()
	{
		return HasInstance() && m_instance.m_guiHidden;
	}

	/// <summary>
	/// The floor being played, from 1. Each floor completed (its results screen reached) adds one,
	/// and ResetNewGame starts again at 1.
	/// </summary>
	public static int GetLevel()
	{
		return m_instance.m_level;
	}

	public static void RegisterSaveable(ISaveable saveable)
	{
		m_instance.m_saveables.Add(saveable);
	}

	public static void UnregisterSaveable(ISaveable saveable)
	{
		m_instance.m_saveables.Remove(saveable);
	}

	public static void Save()
	{
		SaveHelper save = new SaveHelper();
		save.StartSave(SAVE_VERSION);
		foreach (ISaveable saveable in m_instance.m_saveables)
		{
			saveable.Sync(save);
		}
		save.Commit();
		Debug.Log("Saved " + m_instance.m_saveables.Count + " systems");
	}

	/// <summary>
	/// A save older than SAVE_VERSION_REQUIRED is refused by SaveHelper, and then nothing syncs.
	/// </summary>
	private void Load()
	{
		SaveHelper save = new SaveHelper();
		if (save.StartLoad(SAVE_VERSION_REQUIRED))
		{
			foreach (ISaveable saveable in m_saveables)
			{
				saveable.Sync(save);
			}
			save.Commit();
			Debug.Log("Loaded save version " + save.GetVersion() + " into " + m_saveables.Count + " systems");
		}
	}

	public static void PlayMusic(AudioCue music, float fadeTime = 0f)
	{
		SystemAudio.PlayMusic(music, fadeTime);
	}

	/// <summary>
	/// Once any player reaches level 10 (the portal opens) the level 10 music replaces the game
	/// music.
	/// </summary>
	public static void PlayMusicGame()
	{
		PlayMusic(SystemPlayers.Get.GetHasPortalOpened() ? Constants.Get.m_musicLevel10 : Constants.Get.m_musicGame);
	}

	public static void PlayMusicTitle()
	{
		PlayMusic(Constants.Get.m_musicTitle);
	}

	/// <summary>
	/// Counts the game for the unlocks and saves. The hero's win goes to the win screen; a loss
	/// goes to the boss screen, which leads to the lose screen.
	/// </summary>
	public static void OnGameCompleted(bool won)
	{
		SystemUnlocks.OnGameCompleted();
		Save();
		Application.LoadLevel(won ? SCENE_WIN : SCENE_BOSS);
	}

	/// <summary>
	/// Ends the run: fresh players, floor 1, and back to the title.
	/// </summary>
	public static void ResetNewGame()
	{
		m_instance.m_level = 1;
		SystemPlayers.Get.Reset();
		PlayMusicTitle();
		Application.LoadLevel(SCENE_TITLE);
	}

	public void LogStats()
	{
		string str = "---------------------------------------\nGame Stats, level " + m_level + ":\n";
		for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
		{
			PlayerData player = SystemPlayers.GetPlayer(i);
			if (player != null && player.IsActive)
			{
				str += " - " + player.Name + ":\n";
				for (int stat = 0; stat < (int)PlayerStats.eStat.Count; stat++)
				{
					str += "   " + (PlayerStats.eStat)stat + ": " + player.StatsGame.GetStat((PlayerStats.eStat)stat) + "\n";
				}
			}
		}
		Debug.Log(str);
	}

	void Awake()
	{
		SetSingleton();
		DontDestroyOnLoad(this);
		s_shutdownInProgress = false;
	}

	void Start()
	{
		StartCoroutine(CoroutineBoot());
	}

	/// <summary>
	/// SystemInput registers in its Start and needs its controllers built there before a load, so
	/// the save is loaded one frame after the systems start.
	/// </summary>
	private IEnumerator CoroutineBoot()
	{
		yield return null;
		Load();
		PlayMusicTitle();
		Application.LoadLevel(SCENE_TITLE);
	}

	void OnLevelWasLoaded(int level)
	{
		if (Application.loadedLevelName == SCENE_LEVEL_RESULTS)
		{
			m_level++;
		}
		// SystemInput drops the presses held across the load on its first frame after it.
		if (SystemInput.HasInstance())
		{
			SystemInput.Get.SendMessage("OnLevelLoad");
		}
	}

	void OnApplicationQuit()
	{
		s_shutdownInProgress = true;
	}
}
