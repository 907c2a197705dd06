using System.Linq;
using UnityEngine;
using Xunit;
using static FrontEndScene;

public class FrontEndTests : GameTest
{
	// the boot loads the title; state 0 is entered at Start, the splash times out, Action in
	// TitleIntro shows the loop, and the Start item plays the Outro.
	[Fact]
	public void TitleRunsFromSplashToOutro()
	{
		RegisterTitle();
		Boot();
		Assert.Equal("Splash", TitleStates.GetStateName());
		Engine.Run(125);
		Assert.Equal("TitleIntro", TitleStates.GetStateName());
		Press(KeyCode.Return);
		Assert.Equal("TitleLoop", TitleStates.GetStateName());
		Engine.Step();
		Press(KeyCode.Return);
		Engine.Run(20);
		Assert.Equal("Outro", TitleStates.GetStateName());
		// A first state skipped when entered backwards has none before it, so it is entered.
		TitleStates.m_states[0].m_backTransitionInstant = true;
		TitleStates.SetState(0);
		Assert.Equal("Splash", TitleStates.GetStateName());
		AssertNoScriptErrors();
	}

	// Up/Down move the selection and stop at the ends; each item's message reaches the owner:
	// Options and Credits go back to the loop on Alt, Quit quits.
	[Fact]
	public void MenuItemsNavigateAndSendTheirMessages()
	{
		RegisterTitle();
		Boot();
		ToTitleLoop();
		Press(KeyCode.UpArrow);
		Assert.Equal(0, TitleMenu.GetSelectedId());
		string[] states = { "Options", "Credits" };
		for (int i = 0; i < states.Length; i++)
		{
			Press(KeyCode.DownArrow);
			Assert.Equal(i + 1, TitleMenu.GetSelectedId());
			Press(KeyCode.Return);
			Engine.Run(20);
			Assert.Equal(states[i], TitleStates.GetStateName());
			Press(KeyCode.Z);
			Assert.Equal("TitleLoop", TitleStates.GetStateName());
			Engine.Step();
		}
		// With disabled items hidden, the selection stays on its item as others go and come back.
		Program.SetField(TitleMenu, "m_hideDisabledItems", true);
		TitleMenu.SetItemEnabled(0, false);
		Assert.Equal("Credits", TitleMenu.GetSelectedString());
		TitleMenu.SetItemEnabled(3, false);
		TitleMenu.SetItemEnabled(3, true);
		TitleMenu.SetItemEnabled(0, true);
		Press(KeyCode.DownArrow);
		Press(KeyCode.DownArrow);
		Assert.Equal(3, TitleMenu.GetSelectedId());
		Assert.False(Engine.HasQuit);
		Press(KeyCode.Return);
		Engine.Run(20);
		Assert.True(Engine.HasQuit);
		AssertNoScriptErrors();
	}

	// Alt also leaves TitleIntro, to "MenuIntro" where the scene has no "TitleLoop"; once the
	// splash screens were seen, the title starts at "Cyleria".
	[Fact]
	public void TitleIntroFindsMenuIntroAndSeenSplashIsSkipped()
	{
		RegisterTitle("MenuIntro");
		Boot();
		Engine.Run(125);
		Press(KeyCode.Z);
		Assert.Equal("MenuIntro", TitleStates.GetStateName());
		Assert.True(SystemMenu.GetSeenSplashScreens());
		Application.LoadLevel(SystemMain.SCENE_TITLE);
		Engine.Run(2);
		Assert.Equal("Cyleria", TitleStates.GetStateName());
		AssertNoScriptErrors();
	}

	/// <summary>
	/// Holds a key for the given frames while the options screen updates the binding each frame;
	/// returns what it shows.
	/// </summary>
	static string HoldToBind(int playerId, KeyCode key, int frames = 40)
	{
		string text; float ratio;
		Input.SetKey(key, true);
		for (int i = 0; i < frames; i++)
		{
			Engine.Step();
			SystemInput.Get.UpdateBinding(playerId, false, out text, out ratio);
		}
		Input.SetKey(key, false);
		Engine.Step();
		SystemInput.Get.UpdateBinding(playerId, false, out text, out ratio);
		return text;
	}

	static bool ActionDownOn(KeyCode key, eController controller)
	{
		Input.SetKey(key, true);
		Engine.Step();
		Input.SetKey(key, false);
		bool down = SystemInput.InputDown(eInput.Action, controller);
		Engine.Step();
		return down;
	}

	// a second keyboard is bound in the options by holding each input in turn; it then reads
	// its own keys, and the bindings come back from the save at the next start.
	[Fact]
	public void SecondKeyboardBoundInOptionsReadsItsKeysAfterASave()
	{
		Boot();
		SystemPlayers.Get.AssignPlayer(1, eController.Keyboard2);
		Assert.True(SystemInput.Get.GetControllerRequiresBinding(1));
		SystemInput.Get.StartBinding(1);
		foreach (KeyCode key in new[] { KeyCode.A, KeyCode.D, KeyCode.W, KeyCode.S, KeyCode.F, KeyCode.G })
		{
			HoldToBind(1, key);
		}
		Assert.False(SystemInput.Get.GetControllerRequiresBinding(1));
		Assert.True(ActionDownOn(KeyCode.F, eController.Keyboard2));
		Assert.False(ActionDownOn(KeyCode.F, eController.Keyboard1));
		Assert.True(ActionDownOn(KeyCode.Return, eController.Keyboard1));
		Assert.False(ActionDownOn(KeyCode.Return, eController.Keyboard2));
		SystemMain.Save();

		Engine.Reset();
		Boot();
		Assert.True(SystemInput.GetSharedKeyboard());
		Assert.True(ActionDownOn(KeyCode.F, eController.Keyboard2));
		AssertNoScriptErrors();
	}

	// Escape, arrows (while the first keyboard has no binding), another keyboard's keys and
	// a short hold bind nothing; ResetBindings forgets every binding and the shared keyboard.
	[Fact]
	public void BindingRefusesReservedKeysAndResets()
	{
		Boot();
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
		SystemPlayers.Get.AssignPlayer(1, eController.Keyboard2);
		SystemPlayers.Get.AssignPlayer(2, eController.Keyboard3);
		Assert.False(SystemInput.Get.GetControllerRequiresBinding(0));
		Assert.False(SystemInput.Get.GetControllerRequiresBinding(3));
		SystemInput.Get.StartBinding(1);
		Assert.Equal("Hold left", HoldToBind(1, KeyCode.Escape));
		Assert.Equal("Hold left", HoldToBind(1, KeyCode.UpArrow));
		Assert.Equal("Hold left", HoldToBind(1, KeyCode.A, 10));
		Assert.Equal("Hold right", HoldToBind(1, KeyCode.A));
		SystemInput.Get.StartBinding(2);
		Assert.Equal("Hold left", HoldToBind(2, KeyCode.A));
		Assert.Equal("Hold right", HoldToBind(2, KeyCode.J));
		SystemInput.Get.ResetBindings();
		Assert.True(SystemInput.Get.GetControllerRequiresBinding(1));
		Assert.False(SystemInput.GetSharedKeyboard());
		AssertNoScriptErrors();
	}

	/// <summary>
	/// Frames of the join screen, which asks SystemPlayers for assignment input each frame.
	/// </summary>
	static bool Join(int frames)
	{
		bool changed = false;
		for (int i = 0; i < frames; i++)
		{
			Engine.Step();
			changed |= SystemPlayers.Get.CheckAssignmentInput(false, false);
		}
		return changed;
	}

	// pressing on a keyboard at the join screen assigns it to the first free player.
	[Fact]
	public void KeyboardPressJoinsAPlayer()
	{
		Boot();
		Input.SetKey(KeyCode.Return, true);
		Assert.True(Join(5));
		Assert.Equal(eController.Keyboard1, SystemPlayers.GetPlayer(0).ControllerId);
		Assert.True(SystemPlayers.GetPlayer(0).IsActive);
		Assert.Equal(1, SystemPlayers.GetNumHumanPlayers());
		AssertNoScriptErrors();
	}

	// a second press of a joined keyboard changes nothing; bots cycle through the seats left
	// and are cut back when a human takes a bot's seat; the balance set follows the player count
	// and its base modifiers replace the last set's; the bot difficulty cycles down and wraps.
	[Fact]
	public void BotsShareTheSeatsAndBalanceFollowsThePlayerCount()
	{
		Boot();
		SystemBalance.BalanceData[] bands = (SystemBalance.BalanceData[])SceneGame.Get(SystemBalance.Get, "m_balance");
		for (int i = 0; i < 3; i++)
		{
			bands[i].m_heroHealth = 10 * (i + 1);
			bands[i].m_monsterHealthMultiplier = i + 1;
		}
		SystemPlayers players = SystemPlayers.Get;
		players.AssignPlayer(eController.Keyboard1);
		Input.SetKey(KeyCode.Return, true);
		Assert.False(Join(5));
		Assert.Equal(0, SystemBalance.Index);
		SystemBot bots = SystemBot.Get;
		Assert.Equal(new[] { 1, 2, 3, 0, 1, 2, 3 }, new[] { bots.ToggleNumBots(), bots.ToggleNumBots(), bots.ToggleNumBots(), bots.ToggleNumBots(), bots.ToggleNumBots(), bots.ToggleNumBots(), bots.ToggleNumBots() });
		for (int i = 1; i < 4; i++)
		{
			players.AssignBot(i);
		}
		Assert.Equal(2, SystemBalance.Index);
		PlayerGameData data = SystemPlayers.GetPlayer(0).GameData;
		Assert.Equal(30f, data.Modify(PlayerModifier.eType.HeroHealth, 0f));
		Assert.Equal(15f, data.Modify(PlayerModifier.eType.MonsterHealth, 5f));
		players.AssignPlayer(eController.Keyboard2);
		Assert.Equal(eController.Keyboard2, SystemPlayers.GetPlayer(1).ControllerId);
		Assert.Equal(2, SystemPlayers.GetNumHumanPlayers());
		Assert.Equal(2, bots.GetNumBots());
		players.UnassignPlayer(3);
		Assert.Equal(1, SystemBalance.Index);
		Assert.Equal(20f, data.Modify(PlayerModifier.eType.HeroHealth, 0f));
		players.UnassignPlayer(2);
		players.UnassignPlayer(1);
		Assert.Equal(0, SystemBalance.Index);
		Assert.Equal(SystemBot.eDifficulty.Easy, bots.ToggleDifficulty());
		Assert.Equal(SystemBot.eDifficulty.Hard, bots.ToggleDifficulty());
		AssertNoScriptErrors();
	}

	// confirmed players are saved as profiles of their controller (bots are not) and are
	// offered again after the next start.
	[Fact]
	public void ConfirmedPlayersBecomeProfilesOfTheirController()
	{
		Boot();
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
		SystemPlayers.GetPlayer(0).SetName("ANN");
		SystemPlayers.Get.AssignBot(1);
		SystemPlayers.GetPlayer(1).SetName("BOT");
		SystemPlayers.Get.OnPlayersConfirmed();

		Engine.Reset();
		Boot();
		Assert.Equal("ANN", SystemPlayers.Get.GetProfileNameForInput(eController.Keyboard1));
		Assert.Null(SystemPlayers.Get.GetProfileNameForInput(eController.Keyboard2));
		Assert.Equal(new[] { "ANN" }, SystemPlayers.Get.GetProfileNamesOrdered(eController.Keyboard2));
		AssertNoScriptErrors();
	}

	// an assigned player gets the deity's monsters, weapon, powerups, modifiers and gold.
	[Fact]
	public void AssignedPlayerGetsItsDeitysLoadout()
	{
		Boot();
		Weapon sword = Prefab<Weapon>("Sword");
		Powerup ring = Prefab<Powerup>("Ring");
		PlayerModifier fast = new PlayerModifier { m_modify = PlayerModifier.eType.HeroSpeed, m_value = 2f };
		Deity deity = SetDeity(10, sword, new[] { ring }, new[] { fast });
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
		PlayerData player = SystemPlayers.GetPlayer(0);
		Assert.Same(deity, player.GameData.GetDeity());
		Assert.Equal(deity.GetStartingMonsters(), System.Array.ConvertAll(player.GameData.GetMonsterData(), m => m.GetPrefab()));
		Assert.Same(sword, player.GameData.GetWeaponData().m_weapon);
		Assert.Equal(new[] { ring }, player.GameData.GetPowerups());
		Assert.Equal(3f, player.GameData.Modify(PlayerModifier.eType.HeroSpeed, 1f));
		Assert.Equal(10f, player.Gold);
		AssertNoScriptErrors();
	}

	// without a deity weapon the first weapon is given; a new assignment resets gold and does
	// not stack powerups or modifiers; a live hero keeps its weapon.
	[Fact]
	public void DeityLoadoutFallsBackResetsAndSparesTheHerosWeapon()
	{
		Boot();
		PlayerModifier fast = new PlayerModifier { m_modify = PlayerModifier.eType.HeroSpeed, m_value = 2f };
		SetDeity(5, null, new[] { Prefab<Powerup>("Ring") }, new[] { fast });
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
		PlayerData player = SystemPlayers.GetPlayer(0);
		Weapon first = player.GameData.GetWeaponData().m_weapon;
		Assert.Equal("Weapon", first.m_weaponName);
		player.OnGoldCollected(50f);
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
		Assert.Equal(5f, player.Gold);
		Assert.Single(player.GameData.GetPowerups());
		Assert.Equal(3f, player.GameData.Modify(PlayerModifier.eType.HeroSpeed, 1f));

		SetDeity(0, Prefab<Weapon>("Axe"));
		player.OnGameObjectAssigned(new GameObject("Hero"), true, true);
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
		Assert.Same(first, player.GameData.GetWeaponData().m_weapon);
		SystemPlayers.Get.AssignBot(1);
		Assert.Equal("Axe", SystemPlayers.GetPlayer(1).GameData.GetWeaponData().m_weapon.name);
		AssertNoScriptErrors();
	}

	/// <summary>
	/// Four starting monsters, the second one locked.
	/// </summary>
	static GameObject[] StartingMonstersOneLocked()
	{
		GameObject[] monsters = Monsters(4);
		for (int i = 0; i < 4; i++)
		{
			monsters[i].GetComponent<exSprite>().SetSprite(null, i);
		}
		Constants.Get.m_startingMonsters = monsters;
		Program.SetField(SystemUnlocks.Get, "m_unlocks", new System.Collections.Generic.List<SystemUnlocks.Unlock> { new SystemUnlocks.Unlock { m_prefab = monsters[1] } });
		return monsters;
	}

	// three unlocked starting monsters are picked in turn and given to every active player,
	// then the game scene loads.
	[Fact]
	public void MonsterSelectGivesPlayersThreeUnlockedMonstersAndStartsTheGame()
	{
		Boot();
		GameObject[] monsters = StartingMonstersOneLocked();
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
		SystemPlayers.Get.AssignPlayer(1, eController.Keyboard2);
		BuildMonsterSelect();
		Engine.Run(720);
		Assert.Equal("SceneGame", Application.loadedLevelName);
		GameObject[] picked = System.Array.ConvertAll(SystemPlayers.GetPlayer(0).GameData.GetMonsterData(), m => m.GetPrefab());
		Assert.Equal(new[] { monsters[0], monsters[2], monsters[3] }, picked.OrderBy(m => m.name));
		Assert.Equal(picked, System.Array.ConvertAll(SystemPlayers.GetPlayer(1).GameData.GetMonsterData(), m => m.GetPrefab()));
		Assert.Null(SystemPlayers.GetPlayer(2).GameData.GetMonsterData()[0]);
		AssertNoScriptErrors();
	}

	// a player pushing the stick early in a pick draws the pointer to the monster on that
	// side.
	[Fact]
	public void PlayerPushDrawsThePointerToItsSide()
	{
		Boot();
		GameObject[] monsters = StartingMonstersOneLocked();
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
		MenuStateMachine states = BuildMonsterSelect();
		Engine.Run(70);
		Assert.Equal("Select1", states.GetStateName());
		Input.SetKey(KeyCode.LeftArrow, true);
		Engine.Run(110);
		Input.SetKey(KeyCode.LeftArrow, false);
		Engine.Run(100);
		Assert.Equal("Select2", states.GetStateName());
		Assert.Same(monsters[2], ((GameObject[])SceneGame.Get(states.GetComponent<MenuMonsterSelect>(), "m_selectedMonsterObjs"))[0]);
		AssertNoScriptErrors();
	}

	// Escape during play shows the pause menu, owned by SystemMenu, and pauses: a held direction
	// gives the hero no speed under it; a second Escape while paused is refused; resumed, it runs.
	[Fact]
	public void EscapeInPlayPausesTheGame()
	{
		SceneGame.Start(1, 0);
		SetPopups();
		Rigidbody hero = SceneGame.HeroData.GameObject.rigidbody;
		Engine.Run(50);	// the hero's intro cutscene
		Press(KeyCode.Escape);
		Assert.True(SystemTime.Paused);
		Press(KeyCode.Escape);
		Assert.Single(Object.FindObjectsOfType(typeof(MenuTextMenu)));
		Input.SetKey(KeyCode.RightArrow, true);
		Engine.Run(20);
		Assert.Equal(Vector3.zero, hero.velocity);
		Input.SetKey(KeyCode.RightArrow, false);
		Press(KeyCode.Return);
		Engine.Run(30);
		Assert.False(SystemTime.Paused);
		Input.SetKey(KeyCode.RightArrow, true);
		Engine.Run(20);
		Input.SetKey(KeyCode.RightArrow, false);
		Assert.True(hero.velocity.x > 0f);
		AssertNoScriptErrors();
	}

	// Escape is refused on the attract floor.
	[Fact]
	public void PauseIsRefusedInAttractMode()
	{
		Boot();
		SceneGame.Register();
		SetPopups();
		SystemMenu.StartAttractMode();
		Assert.NotNull(SceneGame.RunUntilPlaying());
		Press(KeyCode.Escape);
		Engine.Run(30);
		Assert.False(SystemTime.Paused);
		Assert.Null(Object.FindObjectOfType(typeof(MenuTextMenu)));
		AssertNoScriptErrors();
	}

	// a sign in the hero's room wakes while the hero stands at it; the action button then shows
	// the hero's tips, which pause until resumed. Alt does not read it, nor a sign still waking.
	[Fact]
	public void AHeroActioningASignGetsTheTipsWhichPause()
	{
		SceneGame.Start(1, 0);
		SetPopups();
		GameObject hero = SceneGame.HeroData.GameObject;
		AnimStateMachine sign = null;
		Engine.Build(() =>
		{
			GameObject go = new GameObject("Sign", typeof(PropSign), typeof(BoxCollider));
			go.transform.parent = SystemLevel.GetCurrentRoom().transform;
			sign = go.AddComponent<AnimStateMachine>();
			foreach (string name in new[] { "Inactive", "Activate:0.5", "Active", "Deactivate:0.1" })
			{
				string[] parts = name.Split(':');
				sign.m_states.Add(new AnimState { m_name = parts[0], m_transitionOnTime = new MinMaxRange(parts.Length > 1 ? float.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : 0f) });
			}
			sign.m_states[3].m_nextState = "Inactive";
			go.AddComponent<CombatTests.Stay>().m_player = hero;
		});
		Engine.Run(50);	// the hero's intro cutscene, then a few frames at the sign
		Assert.Equal("Activate", sign.GetStateName());
		Press(KeyCode.X);
		Assert.False(SystemTime.Paused);
		Engine.Run(30);
		Assert.Equal("Active", sign.GetStateName());
		Press(KeyCode.Z);
		Assert.False(SystemTime.Paused);

		Press(KeyCode.X);
		Assert.True(SystemTime.Paused);
		MenuTextMenu tips = (MenuTextMenu)Object.FindObjectOfType(typeof(MenuTextMenu));
		Assert.Equal("Tips(Clone)", tips.name);
		Assert.Equal(SceneGame.HeroData.Id, (int)SceneGame.Get(tips, "m_playerId"));
		// The action key that closes the tips reaches the hero at the sign too: no second tips opens.
		Press(KeyCode.X);
		Engine.Step();
		Assert.False(SystemTime.Paused);
		Assert.Null(Object.FindObjectOfType(typeof(MenuTextMenu)));
		Assert.Equal(1f, Time.timeScale);

		// Once the hero has left, the sign goes back to sleep.
		Object.Destroy(sign.GetComponent<CombatTests.Stay>());
		Engine.Run(20);
		Assert.Equal("Inactive", sign.GetStateName());
		AssertNoScriptErrors();
	}
}
