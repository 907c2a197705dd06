/*
 * Runs a singleton debug menu that stays off outside debug builds until a key sequence is typed
 * while holding Tab. Other code registers named actions with AddDebugItem. Tab plus BackQuote then
 * opens a modal menu with RESUME first, followed by those actions sorted by type and then by name.
 * A chosen entry arrives as a message, which maps the selected row back into the sorted list and
 * runs its action.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SystemDebug : Singleton<SystemDebug>
{
	[SerializeField]private MenuDebug	m_prefabDebugMenu;

	private bool	m_enabled = false;
	private MenuTextMenu m_menu;
	
	private bool m_soakTest = false;
	
	private List<Action>	m_actionsOnDataChange = new List<Action>();
	private List<DebugMenuItem>	m_menuItems = new List<DebugMenuItem>();
	
	private static readonly string	MSG_ITEM_ACTIONED = "MsgItemActioned";
	
	/// <summary>
	/// Index of the next expected key in DEBUG_KEY_CODES; it only advances while Tab is held and
	/// debug is still off.
	/// </summary>
	private int m_debugKeyStage = 0;
	private static readonly KeyCode[] DEBUG_KEY_CODES = new KeyCode[] {
		KeyCode.UpArrow, KeyCode.UpArrow,
		KeyCode.DownArrow, KeyCode.DownArrow,
		KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow,
		KeyCode.B, KeyCode.A,
		KeyCode.Return,
	};
	
	public static bool Enabled
	{
		get
		{
			if (HasInstance()) {
				return m_instance.m_enabled;
			}
			return false;
		}
	}

	public static bool GetSoakTest()
	{
		if (HasInstance()) {
			return m_instance.m_soakTest;
		}
		return false;
	}

	/// <summary>
	/// Callbacks registered while debug is off are dropped, and they are not kept for a later
	/// unlock.
	/// </summary>
	public void RegisterChangeCallback(Action callback)
	{
		if (!m_enabled) return;
		
		m_actionsOnDataChange.Add(callback);
	}
	
	public void UnregisterChangeCallback(UnityEngine.Object obj)
	{
		if (!m_enabled) return;
		
		// Remove any of the stored delegates that are from the specified object.
		m_actionsOnDataChange.RemoveAll(
			delegate(Action toRemove)
			{
				// Delegates bound to static methods have no Target, so they are removed only when
				// obj is null.
				return toRemove.Target as UnityEngine.Object == obj;
			}
		);
	}
	
	public void ShowDebugMenu()
	{
		if (!m_enabled) return;

		GameObject menu = SystemMenu.Get.ShowModalPopup(m_prefabDebugMenu.CreateInstance(-1));

		if (menu != null) {
			m_menu = (menu.GetComponent(typeof(MenuTextMenu)) as MenuTextMenu);
			m_menu.SetOwner(this.gameObject);

			// This sort fixes the order that MsgItemActioned relies on to turn a selected row back
			// into an index into m_menuItems.
			m_menuItems.Sort(CompareDebugMenuItems);

			m_menu.AddItem(new MenuTextMenuItemData{ m_text = "RESUME", m_message = "MsgResume", m_enabled = true, m_ouya = true, m_pc = true });
			
			foreach(DebugMenuItem item in m_menuItems) {
				m_menu.AddItem(new MenuTextMenuItemData{ m_text = item.m_name, m_message = MSG_ITEM_ACTIONED, m_enabled = true, m_ouya = true, m_pc = true });
			}
		}
	}
	
	static private int CompareDebugMenuItems(DebugMenuItem a, DebugMenuItem b)
	{
		// Orders by type first and then by name; for example, type "AI" sorts before "Test"
		// whatever the names are.
		int result = a.m_type.CompareTo(b.m_type);
		
		if (result == 0) {
			return a.m_name.CompareTo(b.m_name);
		}
		
		return result;
	}
	
	public static void AddDebugItem(string type, string name, Action action)
	{
		if (HasInstance() && m_instance.m_enabled) {
			m_instance.m_menuItems.Add(new DebugMenuItem{m_type = type, m_name = name, m_action = action});
		}
	}
	
	public static void RemoveDebugItem(string name)
	{
		if (HasInstance() && m_instance.m_enabled) {
			m_instance.m_menuItems.RemoveAll(
				delegate(DebugMenuItem item)
				{
					return (item.m_name == name);
				}
			);
		}
	}
	
	void Awake()
	{
		SetSingleton();
		DontDestroyOnLoad(this);
		
		// The OR keeps a value that is already set. Debug builds start enabled; in other builds
		// this AddDebugItem call does nothing, and Update adds the Soak Test item on unlock
		// instead.
		m_enabled |= Debug.isDebugBuild;
		AddDebugItem("Test", "Soak Test", ToggleSoakTest);
    }
	
	void OnDestroy()
	{
		RemoveDebugItem("Soak Test");
	}

	void InvokeChangeCallback()
	{
		foreach(Action action in m_actionsOnDataChange) {
			action();
		}
	}

	void Update()
	{
		// If we're not in debug, and we're holding tab, and the key codes are matching, then get at it!
		if (!m_enabled && Input.GetKey(KeyCode.Tab)) {
			// A wrong key does not reset progress. Only releasing Tab, or debug already being on,
			// sends the stage back to zero.
			if (Input.GetKeyDown(DEBUG_KEY_CODES[m_debugKeyStage])) {
				++m_debugKeyStage;

				if (m_debugKeyStage >= DEBUG_KEY_CODES.Length) {
					m_enabled = true;
					m_debugKeyStage = 0;
					
					AddDebugItem("Test", "Soak Test", ToggleSoakTest);
				}
			}
		} else {
			m_debugKeyStage = 0;
		}		
		
		if (!m_enabled) return;

		if (Input.GetKey(KeyCode.Tab) && Input.GetKeyDown(KeyCode.BackQuote)) {
			ShowDebugMenu();
		}
	}
	
	void MsgItemActioned()
	{
		if (m_menu) {
			m_menu.SendMessage("MsgResume");

			// Menu row 0 is RESUME, so subtracting one gives the index into the sorted
			// m_menuItems. Selecting RESUME gives -1, which fails the index check.
			int id = m_menu.GetSelectedId() - 1;
			
			if (m_menuItems.IsIndexValid(id)) {
				m_menuItems[id].m_action();
			}
		}
	}

	void MsgResume()
	{
		if (m_menu) {
			m_menu.SendMessage("MsgResume");
		}
	}	

	private void ToggleSoakTest()
	{
		m_soakTest = !m_soakTest;
		Application.runInBackground = m_soakTest;
		Debug.Log("Soak Test: " + (m_soakTest ? "On" : "Off"));
	}
}
