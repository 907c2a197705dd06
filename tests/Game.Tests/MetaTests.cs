using System.Linq;
using UnityEngine;
using Xunit;

public class MetaTests : GameTest
{
	static Player s_imp, s_demon;

	/// <summary>
	/// Boots with one deity whose players start with three imps; an imp evolves to a demon for one
	/// level's vitae (or the given cost).
	/// </summary>
	static void BootWithMonsters(float evolveCost = -1f)
	{
		Boot();
		Engine.Build(() =>
		{
			s_demon = MetaScene.Monster("Demon", evolveCost < 0f ? SystemBalance.VitaePerLevel : evolveCost);
			s_imp = MetaScene.Monster("Imp", 1f, s_demon);
		});
		// The hero portraits play the weapon's clips.
		Weapon weapon = Constants.Get.m_startingWeapons.GetSpawnItem().m_object.GetComponent<Weapon>();
		weapon.m_animationIdle = weapon.m_animationRun = new exSpriteAnimClip();
		MetaScene.Deity(s_imp, s_imp, s_imp);
	}

	static int Demons(int player)
	{
		return SystemPlayers.GetPlayer(player).GameData.GetMonsterData().Count(m => m != null && m.GetPrefab() == s_demon.gameObject);
	}

	static void GainLevels(int player, int levels)
	{
		PlayerData data = SystemPlayers.GetPlayer(player);
		int to = (int)data.Level + levels;
		while (data.Level < to) data.OnCollectXP(1);
	}

	// the level results screen counts up, shares vitae, bots evolve, Finished loads the next floor.
	[Fact]
	public void LevelResultsCountLevelsShareVitaeLetBotsEvolveAndLoadTheNextFloor()
	{
		BootWithMonsters();
		SystemPlayers.Get.AssignBot(0);
		SystemPlayers.Get.AssignBot(1);
		SystemPlayers.Get.OnLevelStart();
		GainLevels(0, 1);
		SystemPlayers.Get.OnLevelComplete();
		StartLevelResults();

		SceneGame.RunUntil(() => Application.loadedLevelName == "SceneGame");

		Assert.Equal("SceneGame", Application.loadedLevelName);
		Assert.Equal(2, SystemMain.GetLevel());
		// Player 0's level went to player 1 as vitae, which its bot spent on one evolution.
		Assert.Equal(0, Demons(0));
		Assert.Equal(1, Demons(1));
		Assert.Equal(0f, SystemPlayers.GetPlayer(1).Vitae, 3);
		AssertNoScriptErrors();
	}

	static MenuLevelResults StartLevelResults()
	{
		MenuLevelResults screen = null;
		Application.RegisterScene("SceneMenuLevelResults", () => screen = MetaScene.LevelResults());
		Application.RegisterScene("SceneGame", () => new GameObject("SystemLevel"));
		Application.LoadLevel("SceneMenuLevelResults");
		Engine.Step();
		return screen;
	}

	// each level gained is shared among the others, weighted toward the lower levels.
	[Fact]
	public void VitaeForALevelGoesToTheOthersRubberBandedTowardTheLowerLevel()
	{
		BootWithMonsters(100f);
		for (int i = 0; i < 3; i++) SystemPlayers.Get.AssignBot(i);
		GainLevels(2, 4);
		SystemPlayers.Get.OnLevelStart();
		GainLevels(0, 1);
		StartLevelResults();

		SceneGame.RunUntil(() => Application.loadedLevelName == "SceneGame");

		// Levels 2, 1 and 5: a ratio of 0.5 * 4/9 weighs the level 5 player 7/9 against 1.
		Assert.Equal(0f, SystemPlayers.GetPlayer(0).Vitae, 3);
		Assert.Equal(2.25f, SystemPlayers.GetPlayer(1).Vitae, 3);
		Assert.Equal(1.75f, SystemPlayers.GetPlayer(2).Vitae, 3);
		// Nothing affordable: the bots are ready without evolving.
		Assert.Equal(0, Demons(1) + Demons(2));
		AssertNoScriptErrors();
	}

	// a human picks a monster, buys its evolution, is refused one it can't afford, goes back and readies.
	[Fact]
	public void HumanBuysAnEvolutionIsRefusedTheNextAndReadiesThroughTheMenus()
	{
		BootWithMonsters();
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
		SystemPlayers.Get.AssignBot(1);
		SystemPlayers.Get.OnLevelStart();
		GainLevels(1, 1);
		SystemPlayers.GetPlayer(0).GameData.GetMonsterData()[2] = null;	// an empty third slot
		MenuLevelResults screen = StartLevelResults();
		MenuLevelResultsPlayer panel = screen.GetComponentsInChildren<MenuLevelResultsPlayer>(true)[0];
		SceneGame.RunUntil(() => panel.GetStateName() == "SelectMonster");
		AssertNoScriptErrors();

		FrontEndScene.Press(KeyCode.Space);	// the first imp
		Assert.Equal("SelectUpgrade", panel.GetStateName());
		FrontEndScene.Press(KeyCode.Space);	// its demon
		Assert.Equal("Upgrading", panel.GetStateName());
		SceneGame.RunUntil(() => panel.GetStateName() != "Upgrading");
		Assert.Equal("SelectUpgradeMaxed", panel.GetStateName());
		Assert.Equal(1, Demons(0));
		FrontEndScene.Press(KeyCode.Space);	// BACK
		FrontEndScene.Press(KeyCode.DownArrow);
		FrontEndScene.Press(KeyCode.Space);	// the second imp
		FrontEndScene.Press(KeyCode.Space);	// no vitae left for its demon
		Assert.Equal("SelectUpgrade", panel.GetStateName());
		FrontEndScene.Press(KeyCode.DownArrow);
		FrontEndScene.Press(KeyCode.Space);	// BACK
		FrontEndScene.Press(KeyCode.DownArrow);
		FrontEndScene.Press(KeyCode.DownArrow);
		Assert.Equal("Upgrade", screen.GetComponent<MenuStateMachine>().GetStateName());	// waits for the human
		FrontEndScene.Press(KeyCode.Space);	// READY

		SceneGame.RunUntil(() => Application.loadedLevelName == "SceneGame");
		Assert.Equal(1, Demons(0));
		Assert.Equal("SceneGame", Application.loadedLevelName);
		AssertNoScriptErrors();
	}

	/// <summary>
	/// Three players at the end of a game: ANN (the hero, least XP), BOB and the bot CAT (most XP).
	/// The humans' profiles are saved.
	/// </summary>
	static void BootEndOfGame()
	{
		BootWithMonsters();
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
		SystemPlayers.Get.AssignPlayer(1, eController.Keyboard2);
		SystemPlayers.Get.AssignBot(2);
		string[] names = { "ANN", "BOB", "CAT" };
		float[] xp = { 10f, 50f, 100f };
		for (int i = 0; i < 3; i++)
		{
			SystemPlayers.GetPlayer(i).SetName(names[i]);
			SystemPlayers.GetPlayer(i).DebugIncrementLifeStat(PlayerStats.eStat.XPEarned, xp[i]);
		}
		SystemPlayers.Get.OnPlayersConfirmed();
	}

	static GameObject Find(Component root, string path)
	{
		foreach (string part in path.Split('/')) root = root.GetComponentsInChildren<Transform>(true).First(t => t.name == part);
		return root.gameObject;
	}

	static string Text(Component root, string path)
	{
		return Find(root, path).GetComponent<TextMesh>().text;
	}

	static string Place(MenuWin win, int slot)
	{
		return Text(win, "Score" + slot + "/m_textName") + " " + Text(win, "Score" + slot + "/m_textNumber") + Text(win, "Score" + slot + "/m_textNumberExt");
	}

	// a won game reaches the win screen; a lost one the boss cutscene, then the lose screen.
	[Fact]
	public void WonGameReachesTheWinScreenAndALostOneTheBossThenTheLoseScreen()
	{
		BootEndOfGame();
		MenuWin win = null;
		Application.RegisterScene("SceneMenuWin", () => win = MetaScene.Win(true));
		Application.RegisterScene("SceneMenuBoss", MetaScene.Boss);
		Application.RegisterScene("SceneMenuLose", () => win = MetaScene.Win(false));

		SystemMain.OnGameCompleted(true);
		Engine.Step();
		Assert.Equal("SceneMenuWin", Application.loadedLevelName);
		Assert.Equal("ANN ", Place(win, 0));	// a winning hero has no place

		SystemMain.OnGameCompleted(false);
		SceneGame.RunUntil(() => Application.loadedLevelName == "SceneMenuLose");
		Assert.Equal("SceneMenuLose", Application.loadedLevelName);
		Assert.Equal("ANN 3RD", Place(win, 0));
		AssertNoScriptErrors();
	}

	// the hero comes first, the rest by XP; a losing hero places last, the ghosts of the top two play.
	[Fact]
	public void EndScreensRankTheHeroFirstThenByXPAndShowTheLosersGhosts()
	{
		BootEndOfGame();
		MenuWin win = null;
		Application.RegisterScene("SceneMenuWin", () => win = MetaScene.Win(true));
		Application.RegisterScene("SceneMenuLose", () => win = MetaScene.Win(false));

		Application.LoadLevel("SceneMenuWin");
		Engine.Run(2);
		// Three players fill slots 0, 1 and 3; the hero's slot shows no place.
		Assert.Equal("ANN ", Place(win, 0));
		Assert.Equal("CAT 2ND", Place(win, 1));
		Assert.False(Find(win, "Score2").activeSelf);
		Assert.Equal("BOB 3RD", Place(win, 3));
		Assert.Equal(Mathf.FloorToInt(100f / SystemBalance.XPPerPickup).ToString(), Text(win, "Score1/m_textXP"));
		Assert.Equal(2, MenuPlayerNumber.GetPlayerNumber(Find(win, "Score1")));

		Application.LoadLevel("SceneMenuLose");
		Engine.Run(2);
		Assert.Equal(new[] { "ANN 3RD", "CAT 1ST", "BOB 2ND" }, new[] { Place(win, 0), Place(win, 1), Place(win, 3) });
		exSpriteAnimation[] ghosts = win.GetComponentsInChildren<exSpriteAnimation>(true);
		Assert.Equal("Ghost1P2", ghosts[0].GetCurrentAnimation().clip.name);
		Assert.Equal("Ghost2P1", ghosts[1].GetCurrentAnimation().clip.name);
		Assert.False(ghosts[2].gameObject.activeSelf);
		AssertNoScriptErrors();
	}

	// a lost game deletes the hero's profile and saves, so it is gone after a restart.
	[Fact]
	public void LosingDeletesTheHerosProfileAndSavesIt()
	{
		BootEndOfGame();
		Application.RegisterScene("SceneMenuLose", () => MetaScene.Win(false));
		Application.LoadLevel("SceneMenuLose");
		Engine.Run(2);
		Assert.Equal(new[] { "BOB" }, SystemPlayers.Get.GetProfileNamesOrdered(eController.Keyboard2));

		Engine.Reset();
		Boot();
		Assert.Equal(new[] { "BOB" }, SystemPlayers.Get.GetProfileNamesOrdered(eController.Keyboard2));
		AssertNoScriptErrors();
	}

	static SystemUnlocks.Unlock Unlock(GameObject prefab, string type = null, string description = null)
	{
		return new SystemUnlocks.Unlock { m_prefab = prefab, m_type = type, m_description = description };
	}

	/// <summary>
	/// The unlock list: the demon evolution, then the deity "Zeus" (a sub-item of the deity prefab).
	/// </summary>
	static GameObject SetUnlocks()
	{
		GameObject deities = null;
		Engine.Build(() => Engine.Prefab(deities = new GameObject("Deities")));
		Constants.Get.m_startingMonsters = new[] { s_imp.gameObject };
		MetaScene.Set(SystemUnlocks.Get, "m_unlocks", new System.Collections.Generic.List<SystemUnlocks.Unlock> { Unlock(s_demon.gameObject), Unlock(deities, "Zeus") });
		return deities;
	}

	// a finished game unlocks the next entry and saves it; the unlock screen shows it; a new game starts.
	[Fact]
	public void FinishedGameUnlocksSavesShowsTheUnlockAndStartsANewGameAtTheTitle()
	{
		BootEndOfGame();
		GameObject deities = SetUnlocks();
		Application.LoadLevel("SceneMenuLevelResults");
		Engine.Step();
		MenuUnlock unlock = null;
		Application.RegisterScene("SceneMenuWin", () => MetaScene.Win(true));
		Application.RegisterScene("SceneMenuUnlock", () => unlock = MetaScene.Unlock());
		Assert.True(SystemUnlocks.GetLocked(s_demon.gameObject));

		SystemMain.OnGameCompleted(true);
		Engine.Run(5);
		FrontEndScene.Press(KeyCode.Space);
		SceneGame.RunUntil(() => Application.loadedLevelName == "SceneMenuUnlock");
		SceneGame.RunUntil(() => Text(unlock, "Text") != "");
		Assert.Equal("NEW EVOLUTION UNLOCKED", Text(unlock, "Text"));
		Assert.True(Find(unlock, "m_monsterArrow").activeSelf);
		SceneGame.RunUntil(() => Application.loadedLevelName == SystemMain.SCENE_TITLE);

		Assert.Equal(SystemMain.SCENE_TITLE, Application.loadedLevelName);
		Assert.Equal(0, SystemPlayers.GetActivePlayers());
		Assert.Equal(1, SystemMain.GetLevel());
		Assert.False(SystemUnlocks.GetLocked(s_demon.gameObject));
		Assert.True(SystemUnlocks.GetLocked(deities, "Zeus"));

		Engine.Reset();
		BootWithMonsters();
		deities = SetUnlocks();
		Assert.False(SystemUnlocks.GetLocked(s_demon.gameObject));
		Assert.True(SystemUnlocks.GetLocked(deities, "Zeus"));
		Assert.Equal(1, SystemUnlocks.GetNumGamesPlayed());
		AssertNoScriptErrors();
	}

	// the unlock screen captions each unlock in turn: description, type, name, new monster, evolution.
	[Fact]
	public void UnlockScreenCaptionsEachUnlockInTurn()
	{
		BootWithMonsters();
		GameObject deities = SetUnlocks();
		Player bat = null;
		Engine.Build(() => bat = MetaScene.Monster("Bat", 1f));
		Constants.Get.m_startingMonsters = new[] { s_imp.gameObject, bat.gameObject };
		// Shown on its own (no players), the screen shows every unlock.
		MetaScene.Set(SystemUnlocks.Get, "m_unlocks", new System.Collections.Generic.List<SystemUnlocks.Unlock> {
			Unlock(deities, "Zeus", "Thunder god"), Unlock(deities, "Zeus"), Unlock(deities), Unlock(bat.gameObject), Unlock(s_demon.gameObject) });
		MenuUnlock unlock = null;
		Application.RegisterScene("SceneMenuUnlock", () => unlock = MetaScene.Unlock());
		Application.LoadLevel("SceneMenuUnlock");
		Engine.Step();

		var captions = new System.Collections.Generic.List<string>();
		MenuStateMachine states = unlock.GetComponent<MenuStateMachine>();
		for (int i = 0; i < 300 && Application.loadedLevelName == "SceneMenuUnlock"; i++)
		{
			Engine.Step();
			if (states && states.GetStateName() == "UnlockIn" && states.GetStateTime() == 0f) captions.Add(Text(unlock, "Text"));
		}
		Assert.Equal(new[] { "THUNDER GOD UNLOCKED", "ZEUS UNLOCKED", "DEITIES UNLOCKED", "NEW MONSTER UNLOCKED", "NEW EVOLUTION UNLOCKED" }, captions);
		Assert.Equal(SystemMain.SCENE_TITLE, Application.loadedLevelName);
		AssertNoScriptErrors();
	}

	// one unlock a game, in list order; with none left the win screen goes straight to a new game.
	[Fact]
	public void GamesUnlockOneEntryEachInOrderAndWithNoneLeftWinGoesStraightToTheTitle()
	{
		BootEndOfGame();
		GameObject deities = SetUnlocks();
		Application.RegisterScene("SceneMenuWin", () => MetaScene.Win(true));
		Assert.False(SystemUnlocks.GetLocked(s_imp.gameObject));	// not in the list

		SystemUnlocks.OnGameCompleted();
		Assert.True(SystemUnlocks.GetLocked(deities, "Zeus"));
		Assert.False(SystemUnlocks.GetLocked(deities));	// the prefab itself is not listed
		Assert.False(SystemUnlocks.GetLocked(deities, "Hera"));	// nor its other sub-items
		SystemMain.OnGameCompleted(true);
		Engine.Step();
		Assert.False(SystemUnlocks.GetLocked(deities, "Zeus"));
		Assert.True(SystemUnlocks.GetUnlocksPending());

		SystemMain.OnGameCompleted(true);
		Engine.Run(5);
		Assert.False(SystemUnlocks.GetUnlocksPending());
		Assert.Equal(3, SystemUnlocks.GetNumGamesPlayed());
		FrontEndScene.Press(KeyCode.Space);
		SceneGame.RunUntil(() => Application.loadedLevelName != "SceneMenuWin");
		Assert.Equal(SystemMain.SCENE_TITLE, Application.loadedLevelName);
		AssertNoScriptErrors();
	}

	/// <summary>
	/// Boots with the title scene and a stand-in SceneGame that counts its loads.
	/// </summary>
	void BootToTitle()
	{
		Application.RegisterScene(SystemMain.SCENE_TITLE, () => m_title = MetaScene.Title());
		Application.RegisterScene("SceneGame", () => { m_gameLoads++; new GameObject("SystemLevel"); });
		BootWithMonsters();
	}

	MenuMain m_title;
	int m_gameLoads;

	string TitleState()
	{
		return m_title.GetComponent<MenuStateMachine>().GetStateName();
	}

	// idle at the title past the delay, four bots play a level; ending it goes back to the title.
	[Fact]
	public void IdleTitleStartsAttractModeWithFourBotsAndEndingItReturnsToTheTitle()
	{
		BootToTitle();
		Engine.Run(590);
		Assert.Equal("TitleLoop", TitleState());
		Assert.False(SystemMenu.GetAttractMode());

		SceneGame.RunUntil(() => Application.loadedLevelName == "SceneGame", 30);
		Assert.True(SystemMenu.GetAttractMode());
		Assert.Equal(1, m_gameLoads);
		for (int i = 0; i < 4; i++)
		{
			PlayerData bot = SystemPlayers.GetPlayer(i);
			Assert.True(bot.IsActive && bot.IsBot);
			Assert.InRange(bot.Level, 1, 8);
			Assert.True(Demons(i) >= 2);	// at least two levels' vitae spent on evolving
		}

		SystemMenu.EndAttractMode();
		Engine.Step();
		Assert.Equal(SystemMain.SCENE_TITLE, Application.loadedLevelName);
		Assert.False(SystemMenu.GetAttractMode());
		Assert.Equal(0, SystemPlayers.GetActivePlayers());
		// A player seated afterwards starts fresh, not at the demo bot's level.
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
		Assert.Equal(1, SystemPlayers.GetPlayer(0).Level);
		Assert.Equal(0f, SystemPlayers.GetPlayer(0).XP);
		AssertNoScriptErrors();
	}

	// called every frame past the delay, attract mode starts once and keeps its bots.
	[Fact]
	public void StartingAttractModeAgainChangesNothing()
	{
		BootToTitle();
		SystemMenu.StartAttractMode();
		float[] levels = Enumerable.Range(0, 4).Select(i => SystemPlayers.GetPlayer(i).Vitae + 100f * SystemPlayers.GetPlayer(i).Level).ToArray();
		SystemMenu.StartAttractMode();
		Engine.Run(2);
		Assert.Equal(levels, Enumerable.Range(0, 4).Select(i => SystemPlayers.GetPlayer(i).Vitae + 100f * SystemPlayers.GetPlayer(i).Level));
		Assert.Equal(1, m_gameLoads);
		AssertNoScriptErrors();
	}

	static readonly KeyCode[] SEQUENCE = { KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.LeftArrow,
		KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.B, KeyCode.A, KeyCode.Return };

	static void Type(params KeyCode[] keys)
	{
		Input.SetKey(KeyCode.Tab, true);
		foreach (KeyCode key in keys) FrontEndScene.Press(key);
	}

	/// <summary>
	/// Enables debugging with the Tab-held sequence and opens the debug menu with Tab+`.
	/// </summary>
	static MenuTextMenu OpenDebugMenu()
	{
		Engine.Build(() => MetaScene.Set(SystemDebug.Get, "m_prefabDebugMenu", MetaScene.DebugMenuPrefab()));
		Type(SEQUENCE);
		return ShowDebugMenu();
	}

	static MenuTextMenu ShowDebugMenu()
	{
		Type(KeyCode.BackQuote);
		Input.SetKey(KeyCode.Tab, false);
		Engine.Step();
		return Popup();
	}

	static MenuTextMenu Popup()
	{
		MenuDebug popup = (MenuDebug)Object.FindObjectOfType(typeof(MenuDebug));
		return popup ? popup.GetComponent<MenuTextMenu>() : null;
	}

	// the Tab-held sequence enables debugging, Tab+` pauses under the debug menu, RESUME closes it.
	[Fact]
	public void DebugSequenceEnablesTheMenuWhichPausesAndResumes()
	{
		Boot();
		MenuTextMenu menu = OpenDebugMenu();
		Assert.True(SystemDebug.Enabled);
		Assert.True(menu != null && SystemTime.Paused);
		Assert.Equal(new[] { "RESUME", "Soak Test" }, menu.GetComponentsInChildren<MenuTextMenuItem>().Select(i => i.GetText()));

		FrontEndScene.Press(KeyCode.Space);	// RESUME
		Engine.Step();
		Assert.Null(Popup());
		Assert.False(SystemTime.Paused);
		Assert.False(SystemDebug.GetSoakTest());
		AssertNoScriptErrors();
	}

	// a wrong key keeps the stage, releasing Tab starts again, and nothing opens before the sequence.
	[Fact]
	public void DebugSequenceSurvivesAWrongKeyButNotReleasingTab()
	{
		Boot();
		Engine.Build(() => MetaScene.Set(SystemDebug.Get, "m_prefabDebugMenu", MetaScene.DebugMenuPrefab()));
		Type(KeyCode.BackQuote);
		Assert.Null(Popup());
		Type(SEQUENCE.Take(5).ToArray());
		Input.SetKey(KeyCode.Tab, false);
		Engine.Step();
		Type(SEQUENCE.Skip(5).ToArray());
		Assert.False(SystemDebug.Enabled);	// the first half was dropped with Tab

		Input.SetKey(KeyCode.Tab, false);
		Engine.Step();
		Type(SEQUENCE.Take(4).ToArray());
		FrontEndScene.Press(KeyCode.Q);
		Type(SEQUENCE.Skip(4).ToArray());
		Assert.True(SystemDebug.Enabled);
		AssertNoScriptErrors();
	}

	// once enabled, Tab+1..4 seat keyboard 1, Tab+7..0 seat bots, Tab+, and Tab+. step the bot difficulty.
	[Fact]
	public void DebugKeysSeatPlayersAndBotsAndStepTheBotDifficultyOnlyWhenEnabled()
	{
		BootWithMonsters();
		SystemBot.eDifficulty start = SystemBot.Get.GetDifficulty();
		Type(KeyCode.Alpha2, KeyCode.Alpha0, KeyCode.Comma);
		Assert.Equal(0, SystemPlayers.GetActivePlayers());
		Assert.Equal(start, SystemBot.Get.GetDifficulty());

		Type(SEQUENCE);
		Type(KeyCode.Alpha2, KeyCode.Alpha0);
		Assert.Equal(eController.Keyboard1, SystemPlayers.GetPlayer(1).ControllerId);
		Assert.True(SystemPlayers.GetPlayer(3).IsBot);
		Type(KeyCode.Alpha1);	// keyboard 1 moves to slot 0
		Assert.Equal(eController.Keyboard1, SystemPlayers.GetPlayer(0).ControllerId);
		Assert.False(SystemPlayers.GetPlayer(1).IsActive);

		Type(KeyCode.Period, KeyCode.Period, KeyCode.Period);
		Assert.Equal(SystemBot.eDifficulty.Hard, SystemBot.Get.GetDifficulty());
		Type(KeyCode.Comma);
		Assert.Equal(SystemBot.eDifficulty.Hard - 1, SystemBot.Get.GetDifficulty());
		AssertNoScriptErrors();
	}

	// the debug menu's Soak Test makes the title start games and the end screen move on by itself.
	[Fact]
	public void SoakTestStartsGamesFromTheTitleAndLeavesTheEndScreenByItself()
	{
		BootToTitle();
		MenuTextMenu menu = OpenDebugMenu();
		FrontEndScene.Press(KeyCode.DownArrow);
		FrontEndScene.Press(KeyCode.Space);	// Soak Test
		Engine.Step();
		Assert.True(SystemDebug.GetSoakTest() && Application.runInBackground);
		Assert.Null(Popup());
		Assert.False(SystemTime.Paused);

		Application.LoadLevel(SystemMain.SCENE_TITLE);
		SceneGame.RunUntil(() => TitleState() == "Outro", 20);
		Assert.Equal("Outro", TitleState());

		Application.RegisterScene("SceneMenuWin", () => MetaScene.Win(true));
		SystemMain.OnGameCompleted(true);
		SceneGame.RunUntil(() => Application.loadedLevelName == SystemMain.SCENE_TITLE, 120);
		Assert.Equal(SystemMain.SCENE_TITLE, Application.loadedLevelName);
		Application.runInBackground = false;
		AssertNoScriptErrors();
	}

	/// <summary>
	/// Selects the debug menu's item of that name with Down and actions it.
	/// </summary>
	static void Choose(MenuTextMenu menu, string item)
	{
		int id = menu.GetComponentsInChildren<MenuTextMenuItem>().Select(i => i.GetText()).ToList().IndexOf(item);
		for (int i = 0; i < id; i++) FrontEndScene.Press(KeyCode.DownArrow);
		FrontEndScene.Press(KeyCode.Space);
		Engine.Step();
	}

	// on a floor started with debugging on, the menu holds the level's items: "Open Doors"
	// kills the monster that kept the doors shut, "Win Game" ends the game; the items go with the floor.
	[Fact]
	public void LevelDebugItemsOpenTheDoorsAndWinTheGameAndLeaveWithTheFloor()
	{
		BootWithMonsters();
		OpenDebugMenu();
		FrontEndScene.Press(KeyCode.Space);	// RESUME
		SceneGame.Start(1, 1);
		PlayerData other = SystemPlayers.GetPlayer(1 - SceneGame.HeroData.Id);
		Program.SetField(SceneGame.Monster.GetComponent<Health>(), "m_healthMax", 5f);	// alive, so it can die
		SceneGame.Level.SpawnMonster(other.GameObject.GetComponent<Player>(), SceneGame.Monster.GetComponent<Player>(), (Vector2)SystemLevel.GetCurrentRoom().transform.position);
		Engine.Run(5);
		Assert.True(SystemLevel.GetDoorsLocked());

		MenuTextMenu menu = ShowDebugMenu();
		Assert.Equal(13, menu.GetItemCount());
		Choose(menu, "Open Doors");
		Engine.Run(2);
		Assert.False(other.IsAlive);
		Assert.Equal(0, SystemLevel.GetEnemiesAlive());
		Assert.False(SystemLevel.GetDoorsLocked());

		Application.RegisterScene("SceneMenuWin", () => MetaScene.Win(true));
		Choose(ShowDebugMenu(), "Win Game");
		Assert.Equal("SceneMenuWin", Application.loadedLevelName);
		Assert.Equal(new[] { "RESUME", "Soak Test" }, ShowDebugMenu().GetComponentsInChildren<MenuTextMenuItem>().Select(i => i.GetText()));
		AssertNoScriptErrors();
	}

	// on a floor, Tab+F, G and X give every player favour, gold and XP once debugging is on;
	// Tab+S takes the hero to the shop and Tab+R reloads the floor.
	[Fact]
	public void LevelDebugKeysGiveFavourGoldAndXPTakeTheHeroToTheShopAndReload()
	{
		SceneGame.Start(1, 1);
		PlayerData hero = SceneGame.HeroData, other = SystemPlayers.GetPlayer(1 - hero.Id);
		Type(KeyCode.G);
		Assert.Equal(0f, hero.Gold);

		Type(SEQUENCE);
		Type(KeyCode.F, KeyCode.G, KeyCode.X);
		Assert.Equal(new[] { 5f, 10f, 1f }, new[] { other.Favour, other.Gold, other.XP });
		Assert.Equal(10f, hero.Gold);

		Type(KeyCode.S);
		Room shop = SystemLevel.GetCurrentRoom();
		Assert.True(shop.m_isPowerupRoom);
		Assert.Equal((Vector2)shop.transform.position, (Vector2)hero.GameObject.transform.position);

		SystemLevel level = SceneGame.Level;
		Type(KeyCode.R);
		Input.SetKey(KeyCode.Tab, false);
		Assert.NotNull(SceneGame.RunUntilPlaying());
		Assert.NotSame(level, SceneGame.Level);
		Assert.False(SystemLevel.GetCurrentRoom().m_isPowerupRoom);
		AssertNoScriptErrors();
	}
	// OverlayText: the win screen's hero name, drawn in a back and a front layer, shows the
	// hero's name in both and takes the colours of the hero's player number from its score slot.
	[Fact]
	public void WinScreenHeroNameShowsInBothLayersInTheHerosColours()
	{
		BootEndOfGame();
		OverlayText name = null;
		exSpriteFont front = null;
		Color[] tops = { Color.red, Color.green, Color.blue, Color.yellow }, backs = { new Color(0.2f, 0.2f, 0.2f, 1f), new Color(0.5f, 0f, 0.5f, 1f), Color.white, Color.black };
		Application.RegisterScene("SceneMenuWin", () =>
		{
			MenuWin win = MetaScene.Win(true);
			name = ((OverlayText)SceneGame.Get(win, "m_heroNameText"));
			name.transform.parent = Find(win, "Score0").transform;	// the hero's slot
			name.gameObject.AddComponent<exSpriteFont>();
			name.gameObject.AddComponent<TextMesh>();
			front = MetaScene.Child(name.gameObject, "Front").AddComponent<exSpriteFont>();
			MetaScene.Set(name, "m_overlay", front);
			MetaScene.Set(name, "m_overlayMesh", MetaScene.Child(name.gameObject, "FrontMesh").AddComponent<TextMesh>());
			System.Type type = typeof(OverlayText).GetNestedType("OverlayColours", System.Reflection.BindingFlags.NonPublic);
			System.Array colours = System.Array.CreateInstance(type, 4);
			for (int p = 0; p < 4; p++)
			{
				object c = System.Activator.CreateInstance(type);
				MetaScene.Set(c, "m_top", tops[p]);
				MetaScene.Set(c, "m_backTop", backs[p]);
				MetaScene.Set(c, "m_shadow", Color.black);
				colours.SetValue(c, p);
			}
			MetaScene.Set(name, "m_colours", colours);
		});
		SystemPlayers.GetPlayer(0).OnGameObjectAssigned(null, false, true);
		SystemPlayers.GetPlayer(1).OnGameObjectAssigned(null, true, true);	// BOB leads

		Application.LoadLevel("SceneMenuWin");
		Engine.Run(2);
		Assert.Equal("BOB", front.text);
		Assert.Equal("BOB", name.GetComponent<exSpriteFont>().text);
		Assert.Equal("BOB", name.GetComponent<TextMesh>().text);
		Assert.Equal("BOB", name.transform.FindChild("FrontMesh").GetComponent<TextMesh>().text);
		Assert.Equal(Color.green, front.topColor);	// player 2's colours, not the first
		Assert.Equal(new Color(0.5f, 0f, 0.5f, 1f), name.GetComponent<exSpriteFont>().topColor);
		Assert.Equal(Color.black, name.GetComponent<exSpriteFont>().shadowColor);
		AssertNoScriptErrors();
	}
}
