/*
 * Exercises hero progression and the boss endgame by driving the game through the test base's
 * helpers rather than real input, physics or editor data. Each test first edits the shared balance
 * bands or Constants (after Boot and before StartLevel where the level start reads them), then
 * builds props, pickups and prefabs inside Engine.Build, sets their private fields by name with
 * Program.SetField and registers prefabs with Engine.Prefab. Touching, pickups and key presses are
 * simulated with SendMessage calls and Input.SetKey, while Engine.Run, Engine.Step and
 * SceneGame.RunUntil advance frames until an expected state appears. Assertions read back favour,
 * gold, XP, modifiers and state-machine names, and every test ends by checking that no script
 * reported an error.
 */
using System.Collections;
using UnityEngine;
using Xunit;

/// <summary>
/// XP and god statues, favour/gold and the store, pickups and powerups, portal and boss.
/// </summary>
public class ProgressionTests : GameTest
{
	// The balance set the game reads now (the band SystemBalance picked for the player count).
	static SystemBalance.BalanceData Balance()
	{
		// Reads the private m_balance array by name and picks the entry at SystemBalance.Index;
		// the tests write to the returned band and expect the game's later calls to read those
		// values.
		object sets = SceneGame.Get(SystemBalance.Get, "m_balance");
		return ((SystemBalance.BalanceData[])sets)[SystemBalance.Index];
	}

	/// <summary>
	/// With the default Multiply type, GameData.Modify(type, 1f) returns the product of all such
	/// modifiers, so two x3 modifiers read back as 9.
	/// </summary>
	static PlayerModifier Mod(PlayerModifier.eType type, float value, ValueModifier.eModifierType how = ValueModifier.eModifierType.Multiply)
	{
		return new PlayerModifier() { m_modify = type, m_value = value, m_type = how };
	}

	// A powerup prefab with its stack type and modifiers, as the editor's data holds it.
	static Powerup PowerupPrefab(string name, Powerup.eStackType stack, params PlayerModifier[] mods)
	{
		// The local is assigned inside the Build callback and read right after it returns, so the
		// callback must have run by then.
		Powerup powerup = null;
		Engine.Build(() =>
		{
			GameObject go = new GameObject(name);
			powerup = go.AddComponent<Powerup>();
			Program.SetField(powerup, "m_stackType", stack);
			// The params array is copied into a new List, so each prefab gets its own modifier
			// list.
			Program.SetField(powerup, "m_modifiers", new System.Collections.Generic.List<PlayerModifier>(mods));
			Engine.Prefab(go);
		});
		return powerup;
	}

	[Fact]
	public void KillsEarnXPAndEachCollectionGainsOneLevelWithItsUpgrade()
	{
		Boot();
		SystemBalance.BalanceData balance = Balance();
		// Each level costs the curve's value at the current level: 1 XP from level 1 and 2 XP from
		// level 2, which the asserts below trace.
		balance.m_xpCurve = new AnimationCurve(new Keyframe(1, 1), new Keyframe(2, 2), new Keyframe(3, 3));
		balance.m_xpPerMonsterKilled = 1;
		balance.m_xpPerHeroKilled = 2;
		balance.m_favourPerKill = 4;
		// The asserts expect level 2 to grant the second entry (Strength) and level 3, past the
		// end of this array, to grant nothing.
		balance.m_heroLevelUpgrades = new eHeroUpgradeType[] { eHeroUpgradeType.None, eHeroUpgradeType.Strength };
		// The second entry holds the x2 HeroDamage modifier that the Strength upgrade is expected
		// to apply; the first is empty to match None.
		Constants.Get.m_heroUpgradeTypes = new Constants.HeroUpgradeType[] { new Constants.HeroUpgradeType(),
			new Constants.HeroUpgradeType() { m_modifiers = new PlayerModifier[] { Mod(PlayerModifier.eType.HeroDamage, 2f) } } };

		PlayerData hero = SystemPlayers.GetPlayer(0), monster = SystemPlayers.GetPlayer(1), other = SystemPlayers.GetPlayer(2);
		// Player 0 gets its body flags before any kill; the later asserts treat it as the hero and
		// players 1 and 2 as monsters on the same side.
		hero.OnGameObjectAssigned(null, true, true);

		hero.OnKilledPlayer(monster);	// 1 XP reaches level 2, whose upgrade doubles the damage
		Assert.Equal(2f, hero.Level);
		Assert.Equal(0f, hero.XP);
		Assert.Equal(1f, hero.LevelTokens);
		Assert.Equal(2f, hero.GameData.Modify(PlayerModifier.eType.HeroDamage, 1f));

		balance.m_xpPerMonsterKilled = 5;
		// Trace: 5 XP arrives at level 2, which costs 2, so the hero reaches level 3 and keeps 3
		// XP rather than climbing further in the same call.
		hero.OnKilledPlayer(monster);	// one level per collection; the surplus is banked
		Assert.Equal(3f, hero.Level);
		Assert.Equal(3f, hero.XP);
		Assert.Equal(2f, hero.GameData.Modify(PlayerModifier.eType.HeroDamage, 1f));	// level 3 has no upgrade

		monster.OnKilledPlayer(hero);	// killing the hero earns favour and 2 XP (1 spent on level 2)
		Assert.Equal(4f, monster.Favour);
		Assert.Equal(1f, monster.XP);
		monster.OnKilledPlayer(other);	// a friendly kill earns neither
		Assert.Equal(4f, monster.Favour);
		Assert.Equal(1f, monster.XP);
		AssertNoScriptErrors();
	}

	[Fact]
	public void PowerupsStackOrSwapAsTheirStackTypeSays()
	{
		Boot();
		PlayerData player = SystemPlayers.GetPlayer(0);
		Powerup single = PowerupPrefab("Single", Powerup.eStackType.NoStack, Mod(PlayerModifier.eType.HeroSpeed, 2f));
		Powerup stack = PowerupPrefab("Stack", Powerup.eStackType.Stack, Mod(PlayerModifier.eType.HeroDamage, 3f));
		Powerup spellA = PowerupPrefab("SpellA", Powerup.eStackType.Swap, Mod(PlayerModifier.eType.TrapDamage, 5f));
		Powerup spellB = PowerupPrefab("SpellB", Powerup.eStackType.Swap, Mod(PlayerModifier.eType.PowerupDamage, 7f));

		single.Collect(player);
		single.Collect(player);	// already owned: no second copy, no second modifier
		// A NoStack powerup collected twice is counted once, and HeroSpeed reads 2, not 4.
		Assert.Equal(1, player.GameData.GetPowerupCount());
		Assert.Equal(2f, player.GameData.Modify(PlayerModifier.eType.HeroSpeed, 1f));

		stack.Collect(player);
		stack.Collect(player);
		// The count is 3: one NoStack copy plus two Stack copies, each Stack copy adding its own
		// x3 modifier (3 x 3 = 9).
		Assert.Equal(3, player.GameData.GetPowerupCount());
		Assert.Equal(9f, player.GameData.Modify(PlayerModifier.eType.HeroDamage, 1f));

		// Collect returns null when nothing is replaced, because no swappable spell is owned yet.
		Assert.Null(spellA.Collect(player));
		Assert.Same(spellA, spellB.Collect(player));	// the replaced spell is handed back, its modifiers gone
		Assert.Same(spellB, player.GameData.GetPowerupSwappablePrefab());
		Assert.Equal(1f, player.GameData.Modify(PlayerModifier.eType.TrapDamage, 1f));
		Assert.Equal(7f, player.GameData.Modify(PlayerModifier.eType.PowerupDamage, 1f));
		// The count stays at 3 because SpellB takes SpellA's slot instead of adding one.
		Assert.Equal(3, player.GameData.GetPowerupCount());
		AssertNoScriptErrors();
	}
	// An AnimStateMachine with the states the editor gives it; Activate and Deactivate play a clip
	// and move on when it ends.
	static AnimStateMachine Machine(GameObject go, params string[] states)
	{
		// Matching on "ctivate" catches both "Activate" and "Deactivate"; only Deactivate gets a
		// next state, the first name given, so callers must list the resting state first.
		AnimStateMachine machine = go.AddComponent<AnimStateMachine>();
		foreach (string state in states) machine.m_states.Add(new AnimState() { m_name = state, m_transitionOnFinish = state.EndsWith("ctivate"),
			m_nextState = state == "Deactivate" ? states[0] : "" });
		return machine;
	}

	/// <summary>
	/// The AnimStateMachine is added before the prop component, so the machine already exists when
	/// the prop component is added.
	/// </summary>
	static T PropWithStates<T>(params string[] states) where T : Prop
	{
		T prop = null;
		Engine.Build(() =>
		{
			GameObject go = new GameObject(typeof(T).Name);
			Machine(go, states);
			prop = go.AddComponent<T>();
		});
		return prop;
	}

	[Fact]
	public void GodStatueSpendsOneLevelTokenPerUpgradeOnlyForTheHero()
	{
		StartLevel(1, 1);
		PlayerData heroData = SceneGame.HeroData;
		// With a flat curve every level costs 1 XP, so three 1-XP collections give levels 2, 3 and
		// 4 and three unspent tokens.
		AllBands(b => b.m_xpCurve = new AnimationCurve(new Keyframe(1, 1), new Keyframe(10, 1)));
		for (int i = 0; i < 3; i++) heroData.OnCollectXP(1f);
		Assert.Equal(3f, heroData.LevelTokens);
		PropGodStatue statue = PropInRoom<PropGodStatue>("Inactive", "Activate", "Active", "ActiveInRange", "Deactivate");
		Program.SetField(statue, "m_godType", PropGodStatue.eGod.Strength);
		// A few frames let the statue and the players settle before OnAction is called directly.
		Engine.Run(5);
		Player hero = HeroBody(), monster = SystemPlayers.GetPlayer(1).GameObject.GetComponent<Player>();

		Assert.False(statue.OnAction(hero, true));	// the alt button does nothing
		Assert.False(statue.OnAction(monster, false));	// nor does a monster
		Assert.True(statue.OnAction(hero, false));
		Assert.True(statue.OnAction(hero, false));
		Assert.Equal(1f, heroData.GameData.Modify(PlayerModifier.eType.HeroDamage, 1f));
		// With three tokens spent on Strength, HeroDamage moves from 1 to 1.25 only on the third
		// point, not on the first or second.
		Assert.True(statue.OnAction(hero, false));	// every third strength point adds x1.25 damage
		Assert.Equal(1.25f, heroData.GameData.Modify(PlayerModifier.eType.HeroDamage, 1f));
		Assert.Equal(0f, heroData.LevelTokens);
		Assert.False(statue.OnAction(hero, false));	// no token left
		// The stat counts every point spent, even the two that added no modifier.
		Assert.Equal(3f, heroData.StatsGame.GetStat(PlayerStats.eStat.HeroStrength));
		AssertNoScriptErrors();
	}

	// ---- in a running level (SceneGame) ----

	static void AllBands(System.Action<SystemBalance.BalanceData> set)
	{
		// Setting every band means the value holds whichever band SystemBalance picks for the
		// player count.
		foreach (SystemBalance.BalanceData data in (SystemBalance.BalanceData[])SceneGame.Get(SystemBalance.Get, "m_balance")) set(data);
	}

	static Player HeroBody()
	{
		return SceneGame.HeroData.GameObject.GetComponent<Player>();
	}

	// The level's start sequence holds the hero in a cutscene; this runs until it can be played.
	static void StartLevel(int humans, int bots)
	{
		SceneGame.Start(humans, bots);
		// RunUntil gives up after 900 frames, and the assert turns a timeout into a failure.
		Assert.True(SceneGame.RunUntil(() => HeroBody().GetState() == Player.ePlayerState.Idle, 900));
	}

	// The physics engine's part: each physics step, after FixedUpdate cleared the player's props,
	// a player standing in a trigger gets OnTriggerStay for it.
	static IEnumerator Touching(Player body, Collider other, int steps)
	{
		// The loop ends early if either object is destroyed; the checks are repeated after the
		// yield because either may go during the wait.
		for (int i = 0; i < steps && body != null && other != null; i++)
		{
			yield return new WaitForFixedUpdate();
			// An inactive trigger is skipped, just as physics would stop reporting it.
			if (body != null && other != null && other.gameObject.activeInHierarchy) body.SendMessage("OnTriggerStay", other);
		}
	}

	// Stands the hero by a thing for a few frames, then presses the action key (X on keyboard 1).
	static void StandByAndPress(Component thing, int frames = 10)
	{
		// Contact runs two steps longer than the wait, so the trigger still holds on the press
		// frame and on the frame after it.
		SceneGame.Level.StartCoroutine(Touching(HeroBody(), thing.collider, frames + 2));
		Engine.Run(frames);
		// The key is held for one step and then released, which gives a single press.
		Input.SetKey(KeyCode.X, true);
		Engine.Step();
		Input.SetKey(KeyCode.X, false);
		Engine.Run(2);
	}

	// A prop with its state machine and trigger, placed in the room the hero is in.
	static T PropInRoom<T>(params string[] states) where T : Prop
	{
		T prop = PropWithStates<T>(states);
		Room room = SystemLevel.GetCurrentRoom();
		// Parenting to the current room and placing at its centre keeps the prop inside the room
		// the hero is standing in.
		prop.transform.parent = room.transform;
		prop.transform.position = room.transform.position;
		// The BoxCollider is what StandByAndPress passes to OnTriggerStay as the touched trigger.
		Engine.Build(() => prop.gameObject.AddComponent<BoxCollider>());
		return prop;
	}

	static GameObject PickupOf<T>(string message, float amount, GameObject item = null) where T : Pickup
	{
		GameObject go = null;
		Engine.Build(() =>
		{
			// The BoxCollider is what tests pass to the hero's OnTriggerEnter; m_msgParams carries
			// the amount and, for powerups, the item prefab.
			go = new GameObject("Pickup", typeof(BoxCollider));
			T pickup = go.AddComponent<T>();
			Program.SetField(pickup, "m_message", message);
			Program.SetField(pickup, "m_msgParams", new MsgParams() { m_float = amount, m_object = item });
		});
		return go;
	}

	[Fact]
	public void HeroLevelsUpFromXPPickupsAndSpendsTheTokenAtAGodStatue()
	{
		Boot();
		// Each pickup here carries 0, so the XP comes from m_xpPerPickup: two pickups give 0.5 +
		// 0.5 = 1 XP, which is one level on the flat curve.
		AllBands(b => { b.m_xpPerPickup = 0.5f; b.m_xpCurve = new AnimationCurve(new Keyframe(1, 1), new Keyframe(10, 1)); });
		StartLevel(1, 1);
		Player hero = HeroBody();
		float healthMax = hero.GetComponent<Health>().GetHealthMax();

		for (int i = 0; i < 2; i++)
		{
			GameObject xp = PickupOf<Pickup>("MsgCollectXP", 0f);
			hero.SendMessage("OnTriggerEnter", xp.collider);
			// The step lets the pickup's destruction take effect, after which the Unity object
			// compares equal to null.
			Engine.Step();
			Assert.True(xp == null);	// collected once, then gone
		}
		Assert.Equal(2f, SceneGame.HeroData.Level);
		Assert.Equal(1f, SceneGame.HeroData.LevelTokens);

		// m_godType is left at its default, and the asserts show that statue raising HeroVitality.
		PropGodStatue statue = PropInRoom<PropGodStatue>("Inactive", "Activate", "Active", "ActiveInRange", "Deactivate");
		StandByAndPress(statue);
		Assert.Equal(0f, SceneGame.HeroData.LevelTokens);
		Assert.Equal(1f, SceneGame.HeroData.StatsGame.GetStat(PlayerStats.eStat.HeroVitality));
		// One vitality point raises maximum health by exactly 1 from the value read before.
		Assert.Equal(healthMax + 1f, hero.GetComponent<Health>().GetHealthMax());
		AssertNoScriptErrors();
	}
	[Fact]
	public void HeroPaysFavourForAPowerupPickupAndItsModifierApplies()
	{
		Boot();
		// Trace: an 8-favour price times the x2 multiplier is 16; 20 starting favour minus 16
		// leaves 4.
		AllBands(b => { b.m_favourStarting = 20; b.m_powerupCostMultiplier = 2; });
		StartLevel(1, 1);
		// The cost label prefab needs both EffectText and TextMesh, because the label's text is
		// read from the TextMesh.
		Engine.Build(() => Constants.Get.m_prefabEffectTextPickupCost = Engine.Prefab(new GameObject("Cost", typeof(EffectText), typeof(TextMesh))).GetComponent<EffectText>());
		Player hero = HeroBody();
		Powerup boots = PowerupPrefab("Boots", Powerup.eStackType.NoStack, Mod(PlayerModifier.eType.HeroSpeed, 1.5f));
		// Both pickups offer the same Boots prefab; the second checks refusal when favour is
		// short.
		GameObject first = PickupOf<PickupPowerup>("MsgCollectPowerup", 0f, boots.gameObject), second = PickupOf<PickupPowerup>("MsgCollectPowerup", 0f, boots.gameObject);
		Program.SetField(first.GetComponent<PickupPowerup>(), "m_favourRequired", 8f);
		Program.SetField(second.GetComponent<PickupPowerup>(), "m_favourRequired", 8f);
		Engine.Run(130);	// a new pickup can't be touched for 2 s
		Assert.Equal("f16", first.GetComponentInChildren<TextMesh>().text);	// the label shows the scaled price

		hero.SendMessage("OnTriggerEnter", first.collider);
		Engine.Step();
		Assert.True(first == null);
		Assert.Equal(4f, SceneGame.HeroData.Favour);	// 8 at the x2 cost multiplier
		Assert.True(SceneGame.HeroData.GameData.HasPowerup(boots));
		Assert.Equal(1.5f, SceneGame.HeroData.GameData.Modify(PlayerModifier.eType.HeroSpeed, 1f));

		hero.SendMessage("OnTriggerEnter", second.collider);	// 4 favour can't pay 16
		Engine.Step();
		// A refused pickup is not destroyed, so it still exists after the step.
		Assert.True(second != null);
		Assert.Equal(4f, SceneGame.HeroData.Favour);
		AssertNoScriptErrors();
	}

	// The HUD's store box (GUIGame shows an item's info in it) and a shop item for sale in the
	// hero's room, as PowerupRoomManager sets one up.
	static PropPurchasable ForSale(Powerup item, PropPurchasable.eType type)
	{
		GUIGame gui = SceneGame.Gui;
		// The store box is built only when the GUI has none yet, so several ForSale calls in one
		// test share it.
		if (SceneGame.Get(gui, "m_guiStore") == null)
		{
			Engine.Build(() =>
			{
				GameObject box = new GameObject("GUIStore", typeof(GUIStore));
				box.transform.parent = gui.transform;
				GUIStore store = box.GetComponent<GUIStore>();
				// Each text slot gets a separate new TextMesh object.
				foreach (string text in new[] { "m_textTitle", "m_textBuy", "m_textNoBuy", "m_textCost" }) Program.SetField(store, text, new GameObject(text, typeof(TextMesh)).GetComponent<TextMesh>());
				Program.SetField(store, "m_textDescription", new GameObject("Description", typeof(GUIText), typeof(TextMesh)).GetComponent<GUIText>());
				Program.SetField(store, "m_containerBuy", new GameObject("Buy"));
				Program.SetField(store, "m_containerNoBuy", new GameObject("NoBuy"));
				Program.SetField(store, "m_portrait", new GameObject("Portrait", typeof(exSpriteAnimation)).GetComponent<exSpriteAnimation>());
				Program.SetField(gui, "m_guiStore", store);
			});
		}
		// The shop item gets an empty state machine and a trigger in the hero's room.
		PropPurchasable prop = PropInRoom<PropPurchasable>();
		Engine.Build(() =>
		{
			prop.gameObject.AddComponent<exSprite>();
			prop.gameObject.AddComponent<ColorTinter>();
			Program.SetField(prop, "m_indicator", new GameObject("Indicator"));
			Program.SetField(prop, "m_bubbleAnim", prop.gameObject.AddComponent<Animation>());
		});
		// SetPurchasable is called only after the sprite, tinter, indicator and animation fields
		// exist.
		prop.SetPurchasable(item, type);
		return prop;
	}

	[Fact]
	public void HeroWithEnoughGoldBuysAnArtifactAndOwnsIt()
	{
		Boot();
		// Trace: 30 starting gold minus the ring's cost of 20 leaves the 10 asserted below.
		AllBands(b => b.m_goldStarting = 30);
		StartLevel(1, 1);
		Powerup ring = PowerupPrefab("Ring", Powerup.eStackType.NoStack, Mod(PlayerModifier.eType.HeroDamage, 2f));
		ring.m_cost = 20;
		PropPurchasable item = ForSale(ring, PropPurchasable.eType.Artifact);

		StandByAndPress(item);
		Assert.Equal(10f, SceneGame.HeroData.Gold);
		Assert.True(SceneGame.HeroData.GameData.HasPowerup(ring));
		Assert.Equal(2f, SceneGame.HeroData.GameData.Modify(PlayerModifier.eType.HeroDamage, 1f));
		Assert.True(item == null);	// sold
		AssertNoScriptErrors();
	}
	[Fact]
	public void PurchaseIsRefusedWithoutEnoughGoldOrForAnOwnedArtifact()
	{
		Boot();
		AllBands(b => b.m_goldStarting = 30);
		StartLevel(1, 1);
		PlayerData hero = SceneGame.HeroData;
		Powerup ring = PowerupPrefab("Ring", Powerup.eStackType.NoStack), cloak = PowerupPrefab("Cloak", Powerup.eStackType.Stack);
		ring.m_cost = 20;
		cloak.m_cost = 40;
		// Owning the ring before it is offered makes the prop report it as owned.
		hero.GameData.AddPowerup(ring, null);	// the ring is owned already

		PropPurchasable owned = ForSale(ring, PropPurchasable.eType.Artifact);
		Assert.True(owned.GetAlreadyOwned());
		StandByAndPress(owned);
		Assert.Equal(30f, hero.Gold);
		// The refused item stays in place, unlike a sold one.
		Assert.True(owned != null);

		PropPurchasable costly = ForSale(cloak, PropPurchasable.eType.Artifact);
		StandByAndPress(costly);
		Assert.Equal(30f, hero.Gold);
		Assert.False(hero.GameData.HasPowerup(cloak));
		Assert.True(costly != null);

		hero.GameData.AddModifier("Haggle", Mod(PlayerModifier.eType.PurchasableCost, 0.74f));	// 29.6, floored to 29
		// GetCost applies the hero's PurchasableCost modifiers to the base cost of 40.
		Assert.Equal(29f, costly.GetCost());
		StandByAndPress(costly);
		// Trace: 30 gold minus the reduced price of 29 leaves 1.
		Assert.Equal(1f, hero.Gold);
		Assert.True(hero.GameData.HasPowerup(cloak));
		AssertNoScriptErrors();
	}

	static GameObject Gold(int value)
	{
		// The coin carries its value as the pickup amount, and the name tells the 1 and 10 prefabs
		// apart.
		GameObject gold = PickupOf<Pickup>("MsgCollectGold", value);
		gold.name = "Gold" + value;
		return Engine.Prefab(gold);
	}

	[Fact]
	public void FavourBecomesGoldAtTheStatueWhoseTeleporterTakesTheHeroToTheStore()
	{
		Boot();
		// Trace: 5 favour at 10 gold per favour is 50 gold, paid out as five 10-gold coins.
		AllBands(b => { b.m_favourStarting = 5; b.m_goldPerFavour = 10; });
		StartLevel(1, 1);
		PlayerData hero = SceneGame.HeroData;
		string[] states = { "Inactive", "InactiveInRange", "Activate", "Active", "ActiveInRange", "Deactivate", "Disabled", "Action" };
		PropStoreTeleporter teleporterPrefab = PropWithStates<PropStoreTeleporter>(states);
		Engine.Build(() =>
		{
			teleporterPrefab.gameObject.AddComponent<BoxCollider>();
			// The teleporter prefab gets a collider, so the hero can be stood by it, and spawn
			// constraints for where it is placed.
			teleporterPrefab.gameObject.AddComponent<SpawnConstraints>().SetDistFromWall(2f);
			Program.SetField(teleporterPrefab, "m_textContainer", new GameObject("Text"));
			Engine.Prefab(teleporterPrefab.gameObject);
		});
		PropGodStatueGold statue = PropInRoom<PropGodStatueGold>(states);
		Engine.Build(() =>
		{
			Program.SetField(statue, "m_textContainer", new GameObject("Text"));
			Program.SetField(statue, "m_textBlood", new GameObject("Blood", typeof(TextMesh)).GetComponent<TextMesh>());
			Program.SetField(statue, "m_prefabGold1", Gold(1));
			Program.SetField(statue, "m_prefabGold10", Gold(10));
			Program.SetField(statue, "m_propStoreTeleporterPrefab", teleporterPrefab.gameObject);
		});
		// The statue spawns its teleporter here, and the test reads the spawned object back from
		// m_propStoreTeleporter.
		statue.SendMessage("MsgSpawnProps");	// as the level does for the god statue it places
		// The shop room is found once, before the trip, for comparison after the teleport.
		Room room = SystemLevel.GetCurrentRoom(), shop = room.FindPowerupRoom(null);
		PropStoreTeleporter teleporter = ((GameObject)SceneGame.Get(statue, "m_propStoreTeleporter")).GetComponent<PropStoreTeleporter>();

		// Thirty frames of contact give the statue time to reach its in-range state before the
		// press.
		StandByAndPress(statue, 30);
		Assert.Equal(0f, hero.Favour);
		Engine.Run(10);
		// Only gold pickups are counted, filtered by message rather than by type.
		Pickup[] gold = System.Array.FindAll((Pickup[])Object.FindObjectsOfType(typeof(Pickup)), p => p.GetMessage() == "MsgCollectGold");
		Assert.Equal(5, gold.Length);	// 50 gold, a 10 for each point of favour
		// Collection through OnTriggerEnter takes effect at once, so no frame is run before the
		// gold is read.
		foreach (Pickup coin in gold) HeroBody().SendMessage("OnTriggerEnter", coin.collider);
		Assert.Equal(50f, hero.Gold);

		StandByAndPress(teleporter, 30);
		Assert.True(SceneGame.RunUntil(() => SystemLevel.GetCurrentRoom() == shop, 300));
		// The trip costs 15 gold: 50 before and 35 after.
		Assert.Equal(35f, hero.Gold);
		AssertNoScriptErrors();
	}
	// The portal prop in the hero's room (six stones, each with its dormant, waking and melting
	// clips) and the level's boss encounter data: entry and boss rooms, a boss with a critical part,
	// the hero's portal clips.
	static PropPortal PortalAndEncounter(out GameObject critical, GameObject bossPrefab = null)
	{
		// The portal's states, in the order they are listed, make Inactive its resting state.
		PropPortal portal = PropInRoom<PropPortal>("Inactive", "InactiveInRange", "Active", "ActiveInRange", "Action", "OpenPortal", "TeleportBack", "Disabled", "DestroyPortal");
		GameObject boss = null, part = null;
		Engine.Build(() =>
		{
			// Six stones each get Wake, Dormant and Melt clips; the tests check which stones play
			// Wake for a given attempt count.
			exSpriteAnimation[] stones = new exSpriteAnimation[6];
			for (int i = 0; i < 6; i++)
			{
				stones[i] = new GameObject("Stone", typeof(exSpriteAnimation)).GetComponent<exSpriteAnimation>();
				foreach (string clip in new[] { "Wake", "Dormant", "Melt" }) stones[i].animations.Add(SceneGame.Clip(clip, 0.5f, WrapMode.Once));
			}
			Program.SetField(portal, "m_stones", stones);
			Program.SetField(portal, "m_textInactiveInRange", new GameObject("TextInactive"));
			Program.SetField(portal, "m_textActiveInRange", new GameObject("TextActive"));
			// The gate and the triforce are separate state machines on their own objects, with
			// states named for their parts of the sequence.
			Program.SetField(portal, "m_portal", Machine(new GameObject("Gate"), "Activate", "Deactivate", "DeactivateFinal"));
			Program.SetField(portal, "m_triforce", Machine(new GameObject("Triforce"), "Inactive", "Inactive1", "Inactive2", "Depleted", "Active1", "Active2", "Active3", "Action1", "Action2", "Action3"));

			boss = new GameObject("Boss");
			part = new GameObject("Eye", typeof(Health));
			part.transform.parent = boss.transform;
			// The Eye child holds the Health that the win tests damage; Boss is told it is the
			// critical part.
			Program.SetField(boss.AddComponent<Boss>(), "m_criticalPart", part);
			boss.AddComponent<SpawnConstraints>();
			Engine.Prefab(boss);
		});
		critical = part;
		// The encounter data lives on the level object and is edited in place, outside Build.
		BossEncounter encounter = (BossEncounter)SceneGame.Get(SceneGame.Level, "m_bossEncounter");
		// The entry room and the boss room are both RoomCross.
		Program.SetField(encounter, "m_bossRoom", SceneGame.RoomCross);
		Program.SetField(encounter, "m_entryRooms", new Room[] { SceneGame.RoomCross });
		// A boss prefab passed in by a test replaces the default boss.
		Program.SetField(encounter, "m_boss", bossPrefab ?? boss);
		foreach (string group in new[] { "m_entryRoomStatues", "m_entryRoomProps", "m_bossRoomProps" })
		{
			// Each spawn group is a separate empty SpawnGroup prefab.
			Engine.Build(() => Program.SetField(encounter, group, Engine.Prefab(new GameObject(group, typeof(SpawnGroup))).GetComponent<SpawnGroup>()));
		}
		foreach (string clip in new[] { "m_playerActivatePortalAnim", "m_playerEnterPortalAnim", "m_playerTeleportedAnim", "m_playerExitPortalAnim" })
		{
			Program.SetField(encounter, clip, SceneGame.Clip(clip, 0.5f, WrapMode.Once));
		}
		// A single death clip is enough for the encounter's death handling.
		Program.SetField(encounter, "m_playerDeathAnims", new exSpriteAnimClip[] { SceneGame.Clip("Death", 0.5f, WrapMode.Once) });
		return portal;
	}

	static void ReachLevel10()
	{
		// On a flat curve each 1-XP collection is one level, so nine collections take the hero
		// from level 1 to 10.
		AllBands(b => b.m_xpCurve = new AnimationCurve(new Keyframe(1, 1), new Keyframe(10, 1)));
		for (int i = 0; i < 9; i++) SceneGame.HeroData.OnCollectXP(1f);
	}

	[Fact]
	public void PortalWakesAtLevel10AndTakesTheHeroToTheBoss()
	{
		StartLevel(1, 1);
		GameObject critical;
		PropPortal portal = PortalAndEncounter(out critical);
		AnimStateMachine states = portal.GetComponent<AnimStateMachine>();
		// Before level 10 the portal rests in Inactive.
		Engine.Run(5);
		Assert.Equal("Inactive", states.GetStateName());
		ReachLevel10();
		// A few frames after reaching level 10 the portal has moved to Active.
		Engine.Run(3);
		Assert.Equal("Active", states.GetStateName());

		StandByAndPress(portal);
		Assert.True(SystemLevel.GetBossEncounterActive());
		// Entering the portal counts as one boss attempt for the hero.
		Assert.Equal(1, SceneGame.HeroData.BossAttempts);
		// The hero's x passing 9000 is how these tests see that the teleport has happened.
		Assert.True(SceneGame.RunUntil(() => SceneGame.HeroData.GameObject.transform.position.x > 9000f, 900));
		Assert.Equal("OpenPortal", states.GetStateName());
		Assert.NotNull(Object.FindObjectOfType(typeof(Boss)));
		AssertNoScriptErrors();
	}
	// Plays up to the hero standing in the boss's entry room.
	static PropPortal EnterBossEncounter(int attemptsBefore, out GameObject critical, System.Action<exSpriteAnimation[]> woken = null, GameObject bossPrefab = null)
	{
		StartLevel(1, 1);
		PropPortal portal = PortalAndEncounter(out critical, bossPrefab);
		// Recording attempts before the portal wakes lets tests start at a later attempt.
		for (int i = 0; i < attemptsBefore; i++) SceneGame.HeroData.OnBossEncounterStarted();
		ReachLevel10();
		Engine.Run(3);
		// The callback sees the stones after the portal has woken and before the hero presses at
		// it.
		if (woken != null) woken((exSpriteAnimation[])SceneGame.Get(portal, "m_stones"));
		StandByAndPress(portal);
		Assert.True(SceneGame.RunUntil(() => SceneGame.HeroData.GameObject.transform.position.x > 9000f, 900));
		// The test waits for Idle so that the caller starts from a hero that can be played.
		Assert.True(SceneGame.RunUntil(() => HeroBody().GetState() == Player.ePlayerState.Idle, 900));	// the hero plays on
		return portal;
	}

	[Fact]
	public void TheLastAllowedAttemptLostEndsTheGameAsALoss()
	{
		GameObject critical;
		// two stones stay dormant for each attempt made
		PropPortal portal = EnterBossEncounter(Constants.BOSS_ATTEMPTS_ALLOWED - 1, out critical, stones => { Assert.False(stones[3].IsPlaying("Wake")); Assert.True(stones[4].IsPlaying("Wake")); });
		Assert.Equal("DestroyPortal", portal.GetComponent<AnimStateMachine>().GetStateName());	// no attempt is left
		Assert.Equal(3, SystemPlayers.GetTotalBossAttempts());

		// Killing the hero on the last allowed attempt should load the boss loss menu.
		SceneGame.HeroData.GameObject.GetComponent<Health>().Suicide();
		Assert.True(SceneGame.RunUntil(() => Application.loadedLevelName == "SceneMenuBoss", 900));
		AssertNoScriptErrors();
	}

	[Fact]
	public void AnEarlierAttemptLostSendsTheHeroBackToThePortal()
	{
		GameObject critical;
		PropPortal portal = EnterBossEncounter(0, out critical);
		GameObject body = SceneGame.HeroData.GameObject;
		// On an earlier attempt the hero's death ends the encounter without ending the game.
		body.GetComponent<Health>().Suicide();
		Assert.True(SceneGame.RunUntil(() => !SystemLevel.GetBossEncounterActive(), 900));
		Assert.Equal("Disabled", portal.GetComponent<AnimStateMachine>().GetStateName());
		Assert.NotSame(body, SceneGame.HeroData.GameObject);	// a new body at the portal, in the room left
		Assert.True(SceneGame.HeroData.GameObject.transform.position.x < 9000f);
		Assert.Equal(1, SystemPlayers.GetTotalBossAttempts());
		Assert.Equal("SceneGame", Application.loadedLevelName);

		SceneGame.Level.OnEnterPortal(portal.gameObject);	// a later attempt that kills the boss still wins
		Assert.True(SceneGame.RunUntil(() => SceneGame.HeroData.GameObject.transform.position.x > 9000f && HeroBody().GetState() == Player.ePlayerState.Idle, 1800));
		Health eye = ((Boss)Object.FindObjectOfType(typeof(Boss))).GetComponentInChildren<Health>();
		GameObject hero = SceneGame.HeroData.GameObject;
		// The damage, far above any health set here, comes from the hero, with the eye as the
		// victim.
		eye.Damage(new DamageInfo(1000f, 0f, 0f, Vector2.right, new DamageSource(hero, hero, null)) { m_victim = eye.gameObject });
		Assert.True(SceneGame.RunUntil(() => Application.loadedLevelName == "SceneMenuWin", 1200));
		AssertNoScriptErrors();
	}

	[Fact]
	public void KillingTheBossWinsTheGame()
	{
		GameObject critical;
		EnterBossEncounter(0, out critical);
		GameObject boss = ((Boss)Object.FindObjectOfType(typeof(Boss))).gameObject;
		Health eye = boss.GetComponentInChildren<Health>();
		GameObject hero = SceneGame.HeroData.GameObject;
		eye.Damage(new DamageInfo(1000f, 0f, 0f, Vector2.right, new DamageSource(hero, hero, null)) { m_victim = eye.gameObject });
		Assert.True(SceneGame.RunUntil(() => Application.loadedLevelName == "SceneMenuWin", 1200));
		AssertNoScriptErrors();
	}
	[Fact]
	public void FullTeleportStatueTakesTheHeroToTheStoreOnlyWhenTheGoldIsThere()
	{
		Boot();
		AllBands(b => { b.m_favourStarting = 5; b.m_goldPerFavour = 10; });
		StartLevel(1, 1);
		PlayerData hero = SceneGame.HeroData;
		PropGodStatueGoldTeleport statue = PropInRoom<PropGodStatueGoldTeleport>("Inactive", "InactiveInRange", "Activate", "Active", "ActiveInRange", "Deactivate", "Disabled", "Action", "FullActive", "FullInRange", "FullAction", "FullDeactivate");
		// Index 7 is "Action" in the list above: Inactive, InactiveInRange, Activate, Active,
		// ActiveInRange, Deactivate, Disabled, Action.
		AnimState action = statue.GetComponent<AnimStateMachine>().m_states[7];
		action.m_transitionOnFinish = true;	// converting fills the statue
		action.m_nextState = "FullActive";
		Engine.Build(() =>
		{
			foreach (string text in new[] { "m_textContainerBlood", "m_textContainerGold" }) Program.SetField(statue, text, new GameObject(text));
			Program.SetField(statue, "m_textBlood", new GameObject("Blood", typeof(TextMesh)).GetComponent<TextMesh>());
			Program.SetField(statue, "m_prefabGold10", Gold(10));
		});
		Room shop = SystemLevel.GetCurrentRoom().FindPowerupRoom(null);

		StandByAndPress(statue, 30);
		// Converting takes all 5 favour at once.
		Assert.Equal(0f, hero.Favour);
		Engine.Run(10);
		Assert.Equal("FullActive", statue.GetComponent<AnimStateMachine>().GetStateName());
		StandByAndPress(statue, 30);	// no gold yet for the teleport
		Assert.NotSame(shop, SystemLevel.GetCurrentRoom());

		// The coins are collected only after the refused teleport, so the second press shows that
		// gold is the missing condition.
		foreach (Pickup coin in (Pickup[])Object.FindObjectsOfType(typeof(Pickup))) if (coin.GetMessage() == "MsgCollectGold") HeroBody().SendMessage("OnTriggerEnter", coin.collider);
		Assert.Equal(50f, hero.Gold);
		StandByAndPress(statue, 30);
		Assert.True(SceneGame.RunUntil(() => SystemLevel.GetCurrentRoom() == shop, 300));
		// The teleport costs 15 gold here as well: 50 before and 35 after.
		Assert.Equal(35f, hero.Gold);
		AssertNoScriptErrors();
	}

	[Fact]
	public void ShopRoomStocksOneItemAtEachMarkerWithAWeaponPricedForTheParty()
	{
		StartLevel(1, 1);
		// The shop comes from the generated level, not from a prop the test builds.
		Room shop = SystemLevel.GetCurrentRoom().FindPowerupRoom(null);
		PowerupRoomManager manager = SceneGame.Map.GetPowerupRoomData();
		RoomPowerup stock = shop.GetComponent<RoomPowerup>();
		PropPurchasable[] items = shop.GetComponentsInChildren<PropPurchasable>();
		// Four items: one each for spell, artifact, potion and weapon.
		Assert.Equal(4, items.Length);
		// Finds the single item of a type and checks that it stands on the type's first marker,
		// comparing x and y only.
		PropPurchasable Sold(PropPurchasable.eType type, GameObject[] markers)
		{
			PropPurchasable item = System.Array.Find(items, p => p.GetPurchasableType() == type);
			Assert.Equal((Vector2)markers[0].transform.position, (Vector2)item.transform.position);
			return item;
		}
		// Each non-weapon slot holds the first item of its group in the PowerupRoomManager data.
		Assert.Same(manager.GetSpellsGroup().m_items[0].m_object, Sold(PropPurchasable.eType.Spell, stock.GetSpellPositions()).GetPowerup().gameObject);
		Assert.Same(manager.GetArtifactsGroup().m_items[0].m_object, Sold(PropPurchasable.eType.Artifact, stock.GetArtifactPositions()).GetPowerup().gameObject);
		Assert.Same(manager.GetPotionsGroup().m_items[0].m_object, Sold(PropPurchasable.eType.Potion, stock.GetPotionPositions()).GetPowerup().gameObject);
		// the hero's 20-gold weapon and no gold: a window of 22 to 47, which only the 30 fits
		WeaponData weapon = Sold(PropPurchasable.eType.Weapon, stock.GetWeaponPositions()).GetWeaponData();
		Assert.Equal("Weapon30", weapon.m_weapon.m_weaponName);
		Assert.Equal(30f, weapon.GetCost());
		AssertNoScriptErrors();
	}

	[Fact]
	public void WeaponPropSwapsTheHerosWeaponForFavourOnlyWhenItCanBePaid()
	{
		Boot();
		// Trace: 40 starting favour minus the 30-favour weapon leaves 10.
		AllBands(b => b.m_favourStarting = 40);
		StartLevel(1, 1);
		PlayerData hero = SceneGame.HeroData;
		WeaponData old = hero.GameData.GetWeaponData();
		PropWeapon prop = PropInRoom<PropWeapon>("Inactive", "Activate", "Active", "Deactivate");
		TextMesh name = null, cost = null;
		Engine.Build(() =>
		{
			// ShopWeapons[1] is the weapon the asserts name "Weapon30".
			Program.SetField(prop, "m_weapon", SceneGame.ShopWeapons[1].GetComponent<Weapon>());
			Program.SetField(prop, "m_text", name = new GameObject("Name", typeof(TextMesh)).GetComponent<TextMesh>());
			Program.SetField(prop, "m_textCost", cost = new GameObject("Cost", typeof(TextMesh)).GetComponent<TextMesh>());
		});

		StandByAndPress(prop);
		Assert.Equal(10f, hero.Favour);
		Assert.Equal("Weapon30", hero.GameData.GetWeaponData().m_weapon.m_weaponName);
		Assert.Equal(old.GetDisplayName(), name.text);	// the prop now offers the old weapon
		// The cost label is "f" followed by the old weapon's cost.
		Assert.Equal("f" + old.GetCost(), cost.text);

		StandByAndPress(prop);	// 10 favour can't pay for the old one back (15 or more)
		Assert.Equal(10f, hero.Favour);
		Assert.Equal("Weapon30", hero.GameData.GetWeaponData().m_weapon.m_weaponName);
		Assert.Equal(old.GetDisplayName(), name.text);
		AssertNoScriptErrors();
	}

	[Fact]
	public void BossWaitsUnseenInItsRoomAndEndsTheGameAsAWinOnceTheHeroHasEnteredIt()
	{
		StartLevel(1, 1);
		// A neighbouring room without powerups or stairs holds the boss, so the boss does not
		// start in the hero's room.
		Room room = System.Linq.Enumerable.First(SystemLevel.GetCurrentRoom().m_doors, d => d.m_room != null && !d.m_room.HasPowerups() && !d.m_room.HasStairs()).m_room;
		// The boss is placed with no encounter data, so its own waiting and ending are what is
		// tested.
		Engine.Build(() => new GameObject("Boss", typeof(Boss)).transform.parent = room.transform);
		Engine.Run(600);	// unseen: it keeps waiting
		Assert.Equal("SceneGame", Application.loadedLevelName);

		GameObject hero = SceneGame.HeroData.GameObject;
		hero.transform.position = (Vector2)room.transform.position;
		// Entering the room's bounds trigger marks the room as seen within a few frames.
		hero.SendMessage("OnTriggerEnter", room.transform.FindChild("RoomBounds").collider);
		Assert.True(SceneGame.RunUntil(() => room.GetSeenRoom(), 10));
		// the boss looks again within 5 s; the game ends 4 s after
		Assert.True(SceneGame.RunUntil(() => Application.loadedLevelName == "SceneMenuWin", 9 * 60 + 30));
		AssertNoScriptErrors();
	}

	// The tentacle blob: its states, mouth, eye and tentacles (traps), weak point and head; it
	// throws a plain bomber every second.
	static GameObject TentacleBlob(bool actionableIndicator = true)
	{
		GameObject boss = null;
		Engine.Build(() =>
		{
			boss = new GameObject("TentacleBlob", typeof(SpawnConstraints));
			// The blob's states are built from the names listed; VulnerableOut is then pointed
			// back to Idle.
			MenuStateMachine states = MetaScene.States(boss, "Wait", "OnEnterRoom:0.1", "Spawn:0.1", "Idle", "Vulnerable:0.1", "VulnerableOut:0.1", "Win", "Dead", "Death");
			MetaScene.State(states, "VulnerableOut").m_nextState = "Idle";
			BossTentacleBlob blob = boss.AddComponent<BossTentacleBlob>();
			Program.SetField(blob, "m_prefabBomber", Engine.Prefab(new GameObject("Bomber")));
			// Minimum and maximum are both 1, so the throw interval is exactly one second.
			Program.SetField(blob, "m_spawnBombTime", new MinMaxRange(1f, 1f));
			Program.SetField(blob, "m_mouthCollision", MetaScene.Child(boss, "Mouth").AddComponent<TriggerCallback>());
			// One PropTrapData is shared by all three traps; the theory's false case leaves its
			// actionable indicator unset.
			PropTrapData shared = Engine.Prefab(new GameObject("TrapData", typeof(PropTrapData))).GetComponent<PropTrapData>();
			if (actionableIndicator) shared.m_actionableIndicator = Engine.Prefab(new GameObject("Actionable"));
			foreach (string part in new[] { "m_eye", "m_tentacleL", "m_tentacleR" })
			{
				GameObject trap = MetaScene.Child(boss, part);
				// The trap machines include ActivateWon and ActiveWon, which the eye is expected
				// to enter when the blob wins.
				Machine(trap, "Inactive", "Activate", "Active", "ActiveInRange", "Deactivate", "Disabled", "ActivateWon", "ActiveWon");
				Program.SetField(blob, part, trap.AddComponent<PropTrap>());
				Program.SetField(trap.GetComponent<PropTrap>(), "m_sharedData", shared);
				Program.SetField(trap.GetComponent<PropTrap>(), "m_showIndicator", false);
			}
			GameObject weakPoint = MetaScene.Child(boss, "WeakPoint");
			Machine(weakPoint, "Idle", "VulnerableLoop");
			// The weak point has 10 health, its own states and an Animation that the hit prop can
			// play.
			Program.SetField(weakPoint.AddComponent<Health>(), "m_healthMax", 10f);
			weakPoint.AddComponent<Animation>();
			Program.SetField(blob, "m_weakPoint", weakPoint.AddComponent<PropHitable>());
			Program.SetField(blob, "m_headCollision", MetaScene.Child(boss, "Head"));
			Engine.Prefab(boss);
		});
		return boss;
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]	// trap data without an actionable indicator
	public void TentacleBlobWakesForTheHeroThrowsBombsOpensUpToOneInItsMouthAndWinsWhenTheHeroDies(bool actionableIndicator)
	{
		GameObject critical;
		EnterBossEncounter(0, out critical, null, TentacleBlob(actionableIndicator));
		BossTentacleBlob blob = (BossTentacleBlob)Object.FindObjectOfType(typeof(BossTentacleBlob));
		MenuStateMachine states = blob.GetComponent<MenuStateMachine>();
		Room room = blob.transform.parent.GetComponent<Room>();
		// Two seconds before the hero enters, the blob still waits and has thrown nothing.
		Engine.Run(120);
		Assert.Equal("Wait", states.GetStateName());
		Assert.Null(GameObject.Find("Bomber(Clone)"));

		GameObject hero = SceneGame.HeroData.GameObject;
		hero.transform.position = (Vector2)room.transform.position;
		hero.SendMessage("OnTriggerEnter", room.transform.FindChild("RoomBounds").collider);
		Assert.True(SceneGame.RunUntil(() => states.GetStateName() == "Idle", 120));
		Assert.True(blob.GetAttackable());
		// Just over one second in Idle gives time for the first throw.
		Engine.Run(65);
		Assert.NotNull(GameObject.Find("Bomber(Clone)"));

		GameObject bomb = null;
		// An object named with BossTentacleBlobBomb.STR_BOMB and given a collider is enough to
		// open the mouth, as the next asserts show.
		Engine.Build(() => bomb = new GameObject(BossTentacleBlobBomb.STR_BOMB, typeof(BoxCollider)));
		blob.transform.FindChild("Mouth").SendMessage("OnCollisionEnter", new Collision() { collider = bomb.collider });
		Assert.Equal("Vulnerable", states.GetStateName());
		Engine.Step();
		// The swallowed object is destroyed by the next frame.
		Assert.True(bomb == null);
		Assert.True(SceneGame.RunUntil(() => states.GetStateName() == "Idle", 60));

		hero.GetComponent<Health>().Suicide();
		// The blob switches to Win within a few frames of the hero's death.
		Assert.True(SceneGame.RunUntil(() => states.GetStateName() == "Win", 10));
		Engine.Run(2);
		Assert.Equal("ActivateWon", blob.transform.FindChild("m_eye").GetComponent<AnimStateMachine>().GetStateName());
		AssertNoScriptErrors();
	}
	// The bomber the blob throws: a monster body driven by its bomb AI, whose one attack (its
	// Explode clip) spawns the boss explosion; hit by the hero it becomes a rolling "Bomb".
	static GameObject Bomber(out GameObject roll, out GameObject explosion)
	{
		GameObject bomber = null, r = null, e = null;
		Engine.Build(() =>
		{
			// The explosion prefab's name is what the tests later find as "(Clone)" once the
			// attack frame fires.
			e = Engine.Prefab(new GameObject("Effect_BombExplosionBoss"));
			// The roll prefab has its sprite on a child, which the water test switches on and off.
			r = new GameObject("BombRoll", typeof(BossTentacleBlobBombRoll), typeof(exSpriteAnimation), typeof(BoxCollider));
			Program.SetField(r.GetComponent<BossTentacleBlobBombRoll>(), "m_sprite", MetaScene.Child(r, "Sprite").AddComponent<exSprite>());
			Engine.Prefab(r);
			// The bomber is a full monster body: movement, health, sprites, animation and physics.
			bomber = new GameObject("Bomber", typeof(BossTentacleBlobBomb), typeof(Player), typeof(PlayerMovement), typeof(Health), typeof(exSprite), typeof(Renderer), typeof(exSpriteAnimation), typeof(Animation), typeof(BoxCollider), typeof(Rigidbody));
			Player body = bomber.GetComponent<Player>();
			foreach (string clip in new[] { "m_animationIdle", "m_animationRun", "m_animationDead" }) Program.SetField(body, clip, SceneGame.Clip(clip, 0.5f, WrapMode.Loop));
			Program.SetField(body, "m_showDirectionIndicator", false);
			// The bomber has one attack, and its front clip is named "Explode".
			Program.SetField(body, "m_attacks", new System.Collections.Generic.List<AttackData> { new AttackData { m_animationFront = SceneGame.Clip("Explode", 0.5f, WrapMode.Once) } });
			// The attack's damage effect spawns the explosion prefab.
			Program.SetField(body, "m_attackDamageEffects", new System.Collections.Generic.List<DamageEffectData> { new DamageEffectData { m_object = e } });
			Program.SetField(bomber.GetComponent<Health>(), "m_healthMax", 10f);
			// Minimum and maximum are both 2, so a bomber goes off exactly 2 seconds after it
			// starts.
			Program.SetField(bomber.GetComponent<BossTentacleBlobBomb>(), "m_explodeTime", new MinMaxRange(2f, 2f));
			// When hit, the bomber is expected to be replaced by this roll prefab.
			Program.SetField(bomber.GetComponent<BossTentacleBlobBomb>(), "m_hitEffect", r);
			Engine.Prefab(bomber);
		});
		roll = r;
		explosion = e;
		return bomber;
	}

	// The blob throwing the given bomber in its room, its mouth a collider on the boss layer; plays
	// until the hero has entered the boss room and the blob idles.
	static BossTentacleBlob BlobThrowing(GameObject bomber)
	{
		GameObject prefab = TentacleBlob();
		BossTentacleBlob blob = prefab.GetComponent<BossTentacleBlob>();
		// The blob built by TentacleBlob throws the given bomber instead of its plain one.
		Program.SetField(blob, "m_prefabBomber", bomber);
		// Bombers appear within this rectangle.
		Program.SetField(blob, "m_spawnBombZone", new Rect(-10f, -10f, 20f, 10f));
		Engine.Build(() => prefab.transform.FindChild("Mouth").gameObject.AddComponent<BoxCollider>().gameObject.layer = 16);
		GameObject critical;
		EnterBossEncounter(0, out critical, null, prefab);
		blob = (BossTentacleBlob)Object.FindObjectOfType(typeof(BossTentacleBlob));
		Room room = blob.transform.parent.GetComponent<Room>();
		GameObject hero = SceneGame.HeroData.GameObject;
		hero.transform.position = (Vector2)room.transform.position;
		hero.SendMessage("OnTriggerEnter", room.transform.FindChild("RoomBounds").collider);
		Assert.True(SceneGame.RunUntil(() => blob.GetComponent<MenuStateMachine>().GetStateName() == "Idle", 120));
		return blob;
	}

	[Fact]
	public void BlobsBomberIsAMonsterThatExplodesOnceItsTimeIsUpAndThenGoes()
	{
		GameObject roll, explosion;
		BossTentacleBlob blob = BlobThrowing(Bomber(out roll, out explosion));
		BossTentacleBlobBomb bomb = null;
		// With a one-second throw interval, 70 frames is enough for the first bomber.
		Assert.True(SceneGame.RunUntil(() => (bomb = (BossTentacleBlobBomb)Object.FindObjectOfType(typeof(BossTentacleBlobBomb))) != null, 70));
		Engine.Step();	// started
		Player body = bomb.GetComponent<Player>();
		Assert.True(body.GetIsAI());
		Assert.Equal(1, SystemLevel.GetEnemiesAlive());
		Assert.Equal((Vector2)SystemLevel.GetCurrentRoom().transform.position, bomb.GetBombTarget());	// no door: the mouth offset from the room
		Engine.Run(60);
		// After one second of its two the bomber has not yet begun its attack.
		Assert.False(body.GetAttackComponent().GetAttacking());	// 2 s to go off

		Assert.True(SceneGame.RunUntil(() => body.GetAttackComponent().GetAttacking(), 70));
		Assert.True(bomb.GetComponent<exSpriteAnimation>().IsPlaying("Explode"));
		// The value is boxed because SendMessage takes an object; 0 picks the bomber's only
		// attack.
		body.SendMessage("AnimAttack", (object)0);	// the clip's attack frame
		Assert.NotNull(GameObject.Find("Effect_BombExplosionBoss(Clone)"));
		// The bomber is deactivated, not destroyed, so the check is on activeSelf.
		Assert.True(SceneGame.RunUntil(() => !bomb.gameObject.activeSelf, 60));	// despawned when the clip ends
		BossTentacleBlobBomb[] earlier = (BossTentacleBlobBomb[])Object.FindObjectsOfType(typeof(BossTentacleBlobBomb));
		Assert.True(SceneGame.RunUntil(() => System.Array.Exists((BossTentacleBlobBomb[])Object.FindObjectsOfType(typeof(BossTentacleBlobBomb)), b => System.Array.IndexOf(earlier, b) < 0 && b.GetComponent<Player>().GetAttackComponent().GetAttacking()), 200));	// one thrown since goes off too
		AssertNoScriptErrors();
	}
	[Fact]
	public void HeroHitBomberRollsAimedAtTheMouthShowsOnlyOnWaterAndOpensTheBlobUp()
	{
		GameObject rollPrefab, explosion;
		BossTentacleBlob blob = BlobThrowing(Bomber(out rollPrefab, out explosion));
		BossTentacleBlobBomb bomb = null;
		Assert.True(SceneGame.RunUntil(() => (bomb = (BossTentacleBlobBomb)Object.FindObjectOfType(typeof(BossTentacleBlobBomb))) != null, 70));
		Engine.Run(35);	// past its spawn invulnerability
		Vector2 mouth = bomb.GetBombTarget();
		// Trace: from 15 right and 20 below the mouth, the direction (-5, 20) leads to a point 10
		// right of the mouth's centre.
		bomb.transform.position = mouth + new Vector2(15f, -20f);	// straight up it would pass 15 right of the centre
		GameObject hero = SceneGame.HeroData.GameObject;
		hero.GetComponent<PlayerMovement>().SetDirection(Vector2.up);
		// A 1-point hit from the hero, aimed up, turns the bomber into the roll.
		bomb.GetComponent<Health>().Damage(new DamageInfo(1f, 0f, 0f, Vector2.up, new DamageSource(hero, hero, SceneGame.HeroData)) { m_victim = bomb.gameObject });
		GameObject roll = GameObject.Find(BossTentacleBlobBomb.STR_BOMB);
		Assert.NotNull(roll.GetComponent<BossTentacleBlobBombRoll>());
		Assert.False(bomb.gameObject.activeSelf);
		// The roll's z rotation equals the angle of (-5, 20), within 3 decimal places.
		Assert.Equal(Mathf.Atan2(20f, -5f) * Mathf.Rad2Deg, roll.transform.rotation.eulerAngles.z, 3);	// steered to the mouth's right edge

		exSprite sprite = roll.GetComponentInChildren<exSprite>();
		GameObject water = null;
		Engine.Build(() => water = new GameObject("WaterCollision", typeof(BoxCollider)));
		roll.SendMessage("OnTriggerStay", water.collider);
		// Touching water shows the sprite for a few frames, then it hides again.
		Assert.True(SceneGame.RunUntil(() => sprite.enabled, 5));	// shown while it touches water
		Assert.True(SceneGame.RunUntil(() => !sprite.enabled, 5));
		Engine.Run(60);
		roll.SendMessage("OnTriggerStay", water.collider);
		Engine.Run(5);
		// After 60 more frames, touching water no longer shows the sprite.
		Assert.False(sprite.enabled);	// not after its stop time

		Collider mouthCollider = blob.transform.FindChild("Mouth").collider;
		float y = roll.transform.position.y;
		// Both sides of the contact are sent, the roll's and the mouth's, as physics would send
		// them.
		roll.SendMessage("OnCollisionEnter", new Collision() { collider = mouthCollider });
		mouthCollider.SendMessage("OnCollisionEnter", new Collision() { collider = roll.collider });
		// The roll is put back 5 units below where it hit.
		Assert.Equal(y - 5f, roll.transform.position.y, 3);	// stopped at the boss
		Assert.Equal("Vulnerable", blob.GetComponent<MenuStateMachine>().GetStateName());
		Engine.Step();
		Assert.True(roll == null);
		AssertNoScriptErrors();
	}
	[Fact]
	public void DestructableDoorThrowsBombersUntilABossBombGoesOffAtItsHeadThenLetsTheHeroThrough()
	{
		GameObject roll, explosionPrefab, door = null;
		GameObject bomber = Bomber(out roll, out explosionPrefab);
		Engine.Build(() =>
		{
			door = new GameObject("BossDoor", typeof(BossDestructableDoor), typeof(Health), typeof(SpawnConstraints));
			// The door has 100 health and its head 10; only a boss bomb near enough to the door is
			// expected to bring it down.
			Program.SetField(door.GetComponent<Health>(), "m_healthMax", 100f);
			GameObject head = MetaScene.Child(door, "Head");
			// The head's Rigidbody is what the test expects to stop detecting collisions once the
			// door falls.
			head.AddComponent<Rigidbody>();
			Program.SetField(head.AddComponent<Health>(), "m_healthMax", 10f);
			BossDestructableDoor data = door.GetComponent<BossDestructableDoor>();
			Program.SetField(data, "m_prefabBomber", bomber);
			Program.SetField(data, "m_spawnBombTime", new MinMaxRange(1f, 1f));
			// The first bomber comes after half a second, and then one every second.
			Program.SetField(data, "m_initialBombDelay", 0.5f);
			Program.SetField(data, "m_spawnBombZone", new Rect(-10f, -10f, 20f, 10f));
			Program.SetField(data, "m_headCollision", head);
			Engine.Prefab(door);
		});
		GameObject critical;
		EnterBossEncounter(0, out critical, null, door);
		BossDestructableDoor boss = (BossDestructableDoor)Object.FindObjectOfType(typeof(BossDestructableDoor));
		Room room = boss.transform.parent.GetComponent<Room>();
		GameObject hero = SceneGame.HeroData.GameObject;
		hero.transform.position = (Vector2)room.transform.position;
		hero.SendMessage("OnTriggerEnter", room.transform.FindChild("RoomBounds").collider);
		Assert.True(SceneGame.RunUntil(() => SystemLevel.GetCurrentRoom() == room, 10));
		Assert.False(boss.GetCanGoThrough());

		// a bomber started in the door's room aims at the door
		BossTentacleBlobBomb bomb = null;
		// The door's bomber is the one whose target is the door's own position.
		Assert.True(SceneGame.RunUntil(() => (bomb = System.Array.Find((BossTentacleBlobBomb[])Object.FindObjectsOfType(typeof(BossTentacleBlobBomb)), b => b.GetBombTarget() == (Vector2)boss.transform.position)) != null, 130));
		Player body = bomb.GetComponent<Player>();
		Assert.True(SceneGame.RunUntil(() => body.GetAttackComponent().GetAttacking(), 130));
		body.SendMessage("AnimAttack", (object)0);
		GameObject explosion = GameObject.Find("Effect_BombExplosionBoss(Clone)");
		Health head = boss.transform.FindChild("Head").GetComponent<Health>();
		// Moves the damage source to a point and then hits the head for 1 with the bomber as the
		// owner, so only where the source stands and what it is change between calls.
		System.Action<GameObject, Vector2> blast = (source, at) =>
		{
			source.transform.position = at;
			head.Damage(new DamageInfo(1f, 0f, 0f, Vector2.up, new DamageSource(source, bomb.gameObject, null)) { m_victim = head.gameObject });
		};
		// From 30 units above the door, the explosion does not bring it down.
		blast(explosion, (Vector2)boss.transform.position + new Vector2(0f, 30f));	// too far from the door
		// The bomber itself as the source, even at the door, counts for nothing.
		blast(bomb.gameObject, boss.transform.position);	// not a boss bomb
		Assert.True(boss.GetComponent<Health>().IsAlive());
		Assert.False(boss.GetCanGoThrough());

		// From 20 units above, the same explosion destroys the door.
		blast(explosion, (Vector2)boss.transform.position + new Vector2(0f, 20f));
		Assert.False(boss.GetComponent<Health>().IsAlive());
		Assert.True(boss.GetCanGoThrough());
		Assert.False(head.rigidbody.detectCollisions);
		GameObject marker = null;
		Engine.Build(() => marker = Engine.Prefab(new GameObject("Thrown")));
		// Swapping in a marker prefab shows whether any further throw spawns, since a throw would
		// create "Thrown(Clone)".
		Program.SetField(boss, "m_prefabBomber", marker);
		// 90 frames is longer than the one-second throw interval.
		Engine.Run(90);
		Assert.Null(GameObject.Find("Thrown(Clone)"));	// it throws nothing more
		AssertNoScriptErrors();
	}
}
