using UnityEngine;

/// <summary>
/// Menus and overlays that live across scenes: attract mode, the splash screens, and the modal
/// popups (pause, tips, debug) that pause the game while they are up.
/// </summary>
public class SystemMenu : Singleton<SystemMenu>
{
	[SerializeField] private GameObject m_prefabPause;
	[SerializeField] private GameObject m_prefabTips;
	[SerializeField] private bool m_tutorialEnabled = true;

	private bool m_attractMode = false;
	private bool m_seenSplashScreens = false;
	private GameObject m_popup;

	public static bool GetAttractMode()
	{
		return HasInstance() && m_instance.m_attractMode;
	}

	/// <summary>
	/// MenuMain calls this every frame once its delay has passed, so only the first call starts
	/// a bots-only game.
	/// </summary>
	public static void StartAttractMode()
	{
		if (m_instance.m_attractMode)
		{
			return;
		}
		m_instance.m_attractMode = true;
		SystemPlayers.Get.StartAttractMode();
		Application.LoadLevel("SceneGame");
	}

	public static void EndAttractMode()
	{
		m_instance.m_attractMode = false;
		SystemPlayers.Get.EndAttractMode();
		SystemMain.ResetNewGame();
	}

	public static bool GetSeenSplashScreens()
	{
		return HasInstance() && m_instance.m_seenSplashScreens;
	}

	public static void OnSeenSplashScreens()
	{
		m_instance.m_seenSplashScreens = true;
	}

	public static bool GetTutorialEnabled()
	{
		return HasInstance() && m_instance.m_tutorialEnabled;
	}

	/// <summary>
	/// Pauses the game until the popup is destroyed, and returns it. While one is up, another is
	/// destroyed and null returned.
	/// </summary>
	public GameObject ShowModalPopup(GameObject popup)
	{
		if (m_popup != null)
		{
			Destroy(popup);
			return null;
		}
		m_popup = popup;
		SystemTime.SetPaused(true);
		return popup;
	}

	/// <summary>
	/// playerId -1 lets any player use the menu.
	/// </summary>
	public void ShowPause(int playerId)
	{
		ShowMenu(m_prefabPause, playerId);
	}

	public void ShowTips(int playerId)
	{
		ShowMenu(m_prefabTips, playerId);
	}

	private void ShowMenu(GameObject prefab, int playerId)
	{
		if (prefab == null)
		{
			return;
		}
		GameObject popup = ShowModalPopup(Instantiate(prefab) as GameObject);
		if (popup != null)
		{
			MenuTextMenu menu = popup.GetComponent<MenuTextMenu>();
			menu.SetOwner(gameObject);
			menu.SetPlayerId(playerId);
		}
	}

	/// <summary>
	/// Sent by the resume item of the pause and tips menus, which this system owns.
	/// </summary>
	private void MsgResume()
	{
		Destroy(m_popup);
	}

	void Awake()
	{
		SetSingleton();
		DontDestroyOnLoad(this);
	}

	void Update()
	{
		// However a popup closes, the game resumes once it is gone.
		if ((m_popup == null) && SystemTime.Paused)
		{
			SystemTime.SetPaused(false);
		}
	}
}
