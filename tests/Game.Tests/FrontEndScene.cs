using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The front end's scene objects as the editor would hold them, with the plainest data, and the
/// input the tests give them.
/// </summary>
public static class FrontEndScene
{
	public static readonly string[] TITLE_ITEMS = { "MsgStart", "MsgOptions", "MsgCredits", "MsgQuit" };

	/// <summary>
	/// The title scene: a menu camera, and a root holding the title's state machine and MenuMain,
	/// whose text menu (a child shown in the loop state) sends its items' messages to the root.
	/// </summary>
	public static void RegisterTitle(string loopState = "TitleLoop")
	{
		Application.RegisterScene(SystemMain.SCENE_TITLE, () =>
		{
			new GameObject("CameraMenu").AddComponent<Camera>().gameObject.AddComponent<MenuCamera>();
			GameObject root = new GameObject("MenuMain");
			GameObject menu = new GameObject("Menu");
			menu.transform.parent = root.transform;
			menu.SetActive(false);
			List<GameObject> menuList = new List<GameObject> { menu };
			root.AddComponent<MenuStateMachine>().m_states = new List<MenuState>
			{
				new MenuState { m_name = "Splash", m_transitionOnTime = 1f },
				new MenuState { m_name = "Cyleria", m_transitionOnTime = 1f },
				new MenuState { m_name = "TitleIntro", m_transitionOnTime = 5f },
				new MenuState { m_name = loopState, m_turnOn = menuList },
				new MenuState { m_name = "Outro", m_turnOff = menuList },
				new MenuState { m_name = "Options", m_turnOff = menuList, m_backTransitionOnInput = true, m_backState = loopState },
				new MenuState { m_name = "Credits", m_turnOff = menuList, m_backTransitionOnInput = true, m_backState = loopState },
			};
			root.AddComponent<MenuMain>();
			MenuTextMenu text = menu.AddComponent<MenuTextMenu>();
			Program.SetField(text, "m_owner", root);
			Program.SetField(text, "m_prefabMenuItemDefault", ItemPrefab());
			foreach (string message in TITLE_ITEMS)
			{
				text.m_itemsData.Add(new MenuTextMenuItemData { m_enabled = true, m_text = message.Substring(3), m_message = message });
			}
		});
	}

	/// <summary>
	/// A text button prefab without the spawn effect (which needs a pixel sprite).
	/// </summary>
	public static MenuTextMenuItem ItemPrefab(float actionWait = 0.25f)
	{
		GameObject go = new GameObject("MenuItem");
		go.AddComponent<TextMesh>();
		go.AddComponent<GUIText>();
		MenuItemTextButton item = go.AddComponent<MenuItemTextButton>();
		Program.SetField(item, "m_useSpawnEffect", false);
		Program.SetField(item, "m_actionWaitTime", actionWait);
		Engine.Prefab(go);
		return item;
	}

	/// <summary>
	/// Monster prefabs: a Player and its sprite.
	/// </summary>
	public static GameObject[] Monsters(int count)
	{
		GameObject[] monsters = new GameObject[count];
		Engine.Build(() =>
		{
			for (int i = 0; i < count; i++)
			{
				monsters[i] = new GameObject("Monster" + i);
				monsters[i].AddComponent<Player>();
				monsters[i].AddComponent<exSprite>();
				Engine.Prefab(monsters[i]);
			}
		});
		return monsters;
	}

	/// <summary>
	/// Gives the boot's SystemDeity one deity with three starting monsters and the given loadout.
	/// </summary>
	public static Deity SetDeity(int gold = 0, Weapon weapon = null, Powerup[] powerups = null, PlayerModifier[] modifiers = null)
	{
		Deity deity = new Deity();
		Program.SetField(deity, "m_name", "Deity");
		Program.SetField(deity, "m_startingMonsters", Monsters(3));
		Program.SetField(deity, "m_gold", gold);
		Program.SetField(deity, "m_startingWeapon", weapon);
		Program.SetField(deity, "m_startingPowerups", powerups ?? new Powerup[0]);
		Program.SetField(deity, "m_modifiers", modifiers ?? new PlayerModifier[0]);
		Program.SetField(SystemDeity.Get, "m_deities", new Deity[] { deity });
		return deity;
	}

	/// <summary>
	/// The starting-monster screen: its states, a pointer, four monster slots around it (right,
	/// up, left, down), three selected slots and an arrow per player.
	/// </summary>
	public static MenuStateMachine BuildMonsterSelect()
	{
		MenuStateMachine states = null;
		Engine.Build(() =>
		{
			GameObject root = new GameObject("MenuMonsterSelect");
			states = root.AddComponent<MenuStateMachine>();
			foreach (string name in new[] { "Intro", "Idle", "Select1", "Select2", "Select3", "Selected", "Finished" })
			{
				states.m_states.Add(new MenuState { m_name = name, m_transitionOnTime = name.StartsWith("Select") ? 0f : 0.5f });
			}
			states.m_states[5].m_transitionOnTime = 0.5f;
			GameObject pointer = new GameObject("Pointer");
			pointer.AddComponent<SinMotion>().enabled = false;
			exSprite[] monsters = new exSprite[4], selected = new exSprite[3];
			GameObject[] arrows = new GameObject[4];
			Vector3[] places = { Vector3.right, Vector3.up, Vector3.left, Vector3.down };
			for (int i = 0; i < 4; i++)
			{
				monsters[i] = new GameObject("Slot" + i).AddComponent<exSprite>();
				monsters[i].transform.parent = root.transform;
				monsters[i].transform.localPosition = places[i];
				arrows[i] = new GameObject("Arrow" + i);
			}
			for (int i = 0; i < 3; i++)
			{
				selected[i] = new GameObject("Selected" + i).AddComponent<exSprite>();
			}
			MenuMonsterSelect select = root.AddComponent<MenuMonsterSelect>();
			Program.SetField(select, "m_pointer", pointer);
			Program.SetField(select, "m_monsters", monsters);
			Program.SetField(select, "m_monstersSelected", selected);
			Program.SetField(select, "m_arrows", arrows);
		});
		return states;
	}

	/// <summary>
	/// Gives SystemMenu a pause and a tips popup: a text menu whose one item resumes. Its item
	/// acts without a wait, as the pause stops game time (a wait in game time never ends).
	/// </summary>
	public static void SetPopups()
	{
		foreach (string field in new[] { "m_prefabPause", "m_prefabTips" })
		{
			Engine.Build(() =>
			{
				GameObject popup = new GameObject(field.Substring(8));
				MenuTextMenu menu = popup.AddComponent<MenuTextMenu>();
				Program.SetField(menu, "m_prefabMenuItemDefault", ItemPrefab(0f));
				menu.m_itemsData.Add(new MenuTextMenuItemData { m_enabled = true, m_text = "Resume", m_message = "MsgResume" });
				Program.SetField(SystemMenu.Get, field, Engine.Prefab(popup));
			});
		}
	}

	/// <summary>
	/// A prefab holding one component of type T.
	/// </summary>
	public static T Prefab<T>(string name) where T : Component
	{
		T component = null;
		Engine.Build(() =>
		{
			component = new GameObject(name).AddComponent<T>();
			Engine.Prefab(component.gameObject);
		});
		return component;
	}

	public static MenuStateMachine TitleStates
	{
		get { return ((MenuMain)Object.FindObjectOfType(typeof(MenuMain))).GetComponent<MenuStateMachine>(); }
	}

	public static MenuTextMenu TitleMenu
	{
		get { return (MenuTextMenu)Object.FindObjectOfType(typeof(MenuTextMenu)); }
	}

	/// <summary>
	/// Presses and releases a key: it is down during the next frame.
	/// </summary>
	public static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Engine.Step();
		Input.SetKey(key, false);
		Engine.Step();
	}

	/// <summary>
	/// Runs the title from boot to the loop state, where the menu is up.
	/// </summary>
	public static void ToTitleLoop()
	{
		Engine.Run(125);
		Press(KeyCode.Return);
		Engine.Step();
	}
}
