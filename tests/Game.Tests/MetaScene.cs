using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The menu scenes (level results, win/lose, boss, unlock, title, debug menu),
/// built with the plainest data their scripts read. Call the builders inside Engine.Build or a
/// registered scene.
/// </summary>
static class MetaScene
{
	/// <summary>
	/// A private or protected field of the object's class or one of its bases, as editor data.
	/// </summary>
	public static void Set(object target, string name, object value)
	{
		Program.SetField(target, name, value);
	}

	public static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		if (parent != null) go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>
	/// A state machine with the named states in order; "Name:0.1" moves on after that time.
	/// </summary>
	public static MenuStateMachine States(GameObject go, params string[] names)
	{
		MenuStateMachine machine = go.AddComponent<MenuStateMachine>();
		foreach (string name in names)
		{
			string[] parts = name.Split(':');
			machine.m_states.Add(new MenuState
			{
				m_name = parts[0], m_transitionOnTime = parts.Length > 1 ? float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : 0f,
				m_turnOn = new List<GameObject>(), m_turnOff = new List<GameObject>(), m_animate = new List<MenuStateActionAnimate>(),
			});
		}
		return machine;
	}

	public static MenuState State(MenuStateMachine machine, string name)
	{
		return machine.m_states[machine.GetStateId(name)];
	}

	/// <summary>
	/// A menu item prefab acting at once, without the spawn effect.
	/// </summary>
	public static T ItemPrefab<T>() where T : MenuTextMenuItem
	{
		GameObject go = new GameObject(typeof(T).Name);
		T item = go.AddComponent<T>();
		Set(item, "m_useSpawnEffect", false);
		Set(item, "m_actionWaitTime", 0f);
		Engine.Prefab(go);
		return item;
	}

	public static MenuTextMenu Menu(GameObject parent, string name, GameObject owner, MenuTextMenuItem itemPrefab)
	{
		MenuTextMenu menu = Child(parent, name).AddComponent<MenuTextMenu>();
		menu.SetOwner(owner);
		menu.SetDefaultMenuItemPrefab(itemPrefab);
		return menu;
	}

	/// <summary>
	/// A monster prefab: a sprite, its idle clip (for portraits) and what it evolves to.
	/// </summary>
	public static Player Monster(string name, float evolveCost, params Player[] evolveTo)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<exSprite>();
		go.AddComponent<Renderer>();
		Player player = go.AddComponent<Player>();
		exSpriteAnimClip idle = new exSpriteAnimClip();
		idle.frameInfos.Add(new exSpriteAnimClip.FrameInfo { length = 1f });
		Set(player, "m_animationIdle", idle);
		Set(player, "m_evolveCost", evolveCost);
		Set(player, "m_evolveTo", evolveTo);
		Engine.Prefab(go);
		return player;
	}

	/// <summary>
	/// The only deity, so every assigned player starts with these three monsters.
	/// </summary>
	public static void Deity(params Player[] monsters)
	{
		Deity deity = new Deity();
		Set(deity, "m_startingMonsters", System.Array.ConvertAll(monsters, m => m.gameObject));
		Set(deity, "m_startingPowerups", new Powerup[0]);
		Set(deity, "m_modifiers", new PlayerModifier[0]);
		Set(SystemDeity.Get, "m_deities", new[] { deity });
	}

	/// <summary>
	/// SceneMenuLevelResults: the screen and its four player panels.
	/// </summary>
	public static MenuLevelResults LevelResults()
	{
		GameObject root = new GameObject("MenuLevelResults");
		States(root, "Intro:0.05", "IntroDone:0.1", "Level", "LevelDone:0.1", "UpgradeIntro:0.1", "Upgrade", "Ready:0.2", "Finished");
		MenuLevelResults screen = root.AddComponent<MenuLevelResults>();
		MenuTextMenuItem textItem = ItemPrefab<MenuTextMenuItem>();
		MenuItemMonster monsterItem = MonsterItemPrefab();
		MenuLevelResultsPlayer[] panels = new MenuLevelResultsPlayer[4];
		for (int i = 0; i < 4; i++)
		{
			GameObject go = Child(root, "Player" + i);
			MenuStateMachine machine = States(go, "Intro", "IntroDone", "NameFlash", "Level", "LevelDone", "UpgradeIntro", "Upgrade:0.1",
				"SelectMonster", "SelectUpgrade", "SelectUpgradeMaxed", "Upgrading", "Ready");
			MenuLevelResultsPlayer panel = panels[i] = go.AddComponent<MenuLevelResultsPlayer>();
			GameObject name = Child(go, "Name");
			name.AddComponent<MenuFlashEffect>();
			Set(panel, "m_name", name.AddComponent<OverlayText>());
			GameObject hero = Child(go, "Hero");
			hero.AddComponent<exSpriteAnimation>();
			hero.AddComponent<exSprite>();
			hero.AddComponent<ColorTinter>();
			Set(panel, "m_hero", hero.AddComponent<MenuLevelResultsHero>());
			Set(panel, "m_heroBackground", Child(go, "HeroBackground").AddComponent<ColorTinter>());
			Set(panel, "m_levelText", Child(go, "LevelText").AddComponent<OverlayText>());
			Set(panel, "m_levelBar", Child(go, "LevelBar").AddComponent<GUIBar>());
			Set(panel, "m_vitaeTextNum", Child(go, "Vitae").AddComponent<TextMesh>());
			MenuTextMenu monsters = Menu(go, "SelectMonster", go, textItem);
			MenuTextMenu upgrades = Menu(go, "SelectUpgrade", go, textItem);
			Set(panel, "m_selectMonsterMenu", monsters);
			Set(panel, "m_selectUpgradeMenu", upgrades);
			Set(panel, "m_upgradeTreePrev", Child(go, "TreePrev"));
			Set(panel, "m_upgradeTreeOne", Child(go, "TreeOne"));
			Set(panel, "m_upgradeTreeTwo", Child(go, "TreeTwo"));
			GameObject upgradeSprite = Child(go, "UpgradeMonster");
			upgradeSprite.AddComponent<Renderer>();
			Set(panel, "m_upgradeMonsterSprite", upgradeSprite.AddComponent<exSprite>());
			Set(panel, "m_prefabMenuItemMonster", monsterItem);
			// Each select state shows its own menu only, so one press acts on one menu.
			foreach (MenuState state in machine.m_states)
			{
				bool monsterMenu = state.m_name == "SelectMonster", upgradeMenu = state.m_name.StartsWith("SelectUpgrade");
				(monsterMenu ? state.m_turnOn : state.m_turnOff).Add(monsters.gameObject);
				(upgradeMenu ? state.m_turnOn : state.m_turnOff).Add(upgrades.gameObject);
			}
		}
		Set(screen, "m_playerMenues", panels);
		return screen;
	}

	static MenuItemMonster MonsterItemPrefab()
	{
		GameObject go = new GameObject("MenuItemMonster");
		MenuItemMonster item = go.AddComponent<MenuItemMonster>();
		GameObject image = Child(go, "Image");
		image.AddComponent<exSprite>();
		image.AddComponent<exClipping>();
		Set(item, "m_image", image.GetComponent<exSprite>());
		Set(item, "m_lock", Child(go, "Lock"));
		GameObject price = Child(go, "Price");
		Set(item, "m_price", price);
		Set(item, "m_priceText", price.AddComponent<TextMesh>());
		Set(item, "m_useSpawnEffect", false);
		Set(item, "m_actionWaitTime", 0f);
		Engine.Prefab(go);
		return item;
	}

	/// <summary>
	/// The win screen (heroWon) or SceneMenuLose: four score slots and three ghost frames.
	/// </summary>
	public static MenuWin Win(bool heroWon)
	{
		GameObject root = new GameObject("MenuWin");
		States(root, "Intro", "WaitForInput", "Outro:0.1", "Finished");
		State(root.GetComponent<MenuStateMachine>(), "Intro").m_transitionOnTime = 0.05f;
		State(root.GetComponent<MenuStateMachine>(), "WaitForInput").m_transitionOnInput = true;
		MenuWin win = root.AddComponent<MenuWin>();
		Set(win, "m_heroWon", heroWon);
		Set(win, "m_heroNameText", Child(root, "HeroName").AddComponent<OverlayText>());
		var slots = System.Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(MenuWin).GetNestedType("GameOverPlayerData", BindingFlags.NonPublic)));
		for (int i = 0; i < 4; i++)
		{
			object slot = System.Activator.CreateInstance(slots.GetType().GetGenericArguments()[0]);
			GameObject score = Child(root, "Score" + i);
			score.AddComponent<MenuPlayerNumber>();
			foreach (string field in new[] { "m_textName", "m_textNumber", "m_textNumberExt", "m_textXP" })
			{
				Set(slot, field, Child(score, field).AddComponent<TextMesh>());
			}
			Set(slot, "m_scoreObject", score);
			((System.Collections.IList)slots).Add(slot);
		}
		Set(win, "m_gameOverPlayerData", slots);
		exSpriteAnimation[] ghosts = new exSpriteAnimation[3];
		exSpriteAnimClip[][] clips = new exSpriteAnimClip[3][];
		for (int i = 0; i < 3; i++)
		{
			ghosts[i] = Child(root, "Ghost" + i).AddComponent<exSpriteAnimation>();
			clips[i] = new exSpriteAnimClip[4];
			for (int p = 0; p < 4; p++)
			{
				clips[i][p] = new exSpriteAnimClip { name = "Ghost" + (i + 1) + "P" + p };
				clips[i][p].frameInfos.Add(new exSpriteAnimClip.FrameInfo { length = 1f });
			}
		}
		Set(win, "m_ghostSprites", ghosts);
		Set(win, "m_ghostAnims1st", clips[0]);
		Set(win, "m_ghostAnims2nd", clips[1]);
		Set(win, "m_ghostAnims3rd", clips[2]);
		return win;
	}

	/// <summary>
	/// The boss cutscene: it plays, then "Finished".
	/// </summary>
	public static void Boss()
	{
		GameObject root = new GameObject("MenuBoss");
		States(root, "Cutscene:0.2", "Finished");
		root.AddComponent<MenuBoss>();
	}

	/// <summary>
	/// SceneMenuUnlock: each unlock comes in, is shown for a moment, then the next.
	/// </summary>
	public static MenuUnlock Unlock()
	{
		GameObject root = new GameObject("MenuUnlock");
		States(root, "Intro:0.05", "UnlockIn:0.2", "UnlockFinished", "Finished");
		MenuUnlock unlock = root.AddComponent<MenuUnlock>();
		GameObject icon = Child(root, "Icon");
		icon.AddComponent<exSprite>();
		icon.AddComponent<Renderer>();
		Set(unlock, "m_icon", icon.AddComponent<exSpriteAnimation>());
		foreach (string field in new[] { "m_iconMonster", "m_iconMonsterFrom", "m_monsterArrow" })
		{
			GameObject go = Child(root, field);
			go.AddComponent<Renderer>();
			Set(unlock, field, go.AddComponent<exSprite>());
		}
		Set(unlock, "m_text", Child(root, "Text").AddComponent<TextMesh>());
		return unlock;
	}

	/// <summary>
	/// The title: intro, title loop (attract mode after its delay), menu, outro.
	/// </summary>
	public static MenuMain Title()
	{
		GameObject root = new GameObject("MenuMain");
		States(root, "TitleIntro", "TitleLoop", "Outro");
		MenuMain main = root.AddComponent<MenuMain>();
		State(root.GetComponent<MenuStateMachine>(), "TitleIntro").m_transitionOnTime = 0.05f;
		return main;
	}

	/// <summary>
	/// The debug menu prefab that SystemDebug copies for each popup.
	/// </summary>
	public static MenuDebug DebugMenuPrefab()
	{
		GameObject go = new GameObject("MenuDebug");
		MenuTextMenu menu = go.AddComponent<MenuTextMenu>();
		menu.SetDefaultMenuItemPrefab(ItemPrefab<MenuTextMenuItem>());
		MenuDebug debug = go.AddComponent<MenuDebug>();
		Engine.Prefab(go);
		return debug;
	}
}
