/*
 * Builds, in code, everything the game scene needs so tests can play a floor without editor
 * assets. Register makes prefabs as GameObjects carrying the needed components, with private
 * fields filled by name through reflection. It also gives the booted singleton systems their data
 * and registers BuildScene to run when "SceneGame" loads. Start boots only once, assigns humans
 * and bots, and loads the scene. Load and RunUntilPlaying then step the engine until the level
 * reports its map built and the hero exists. The prefabs sit in static fields that every later
 * call reads, so Register must run before the scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What "SceneGame" holds, with the plainest data the level reads: a SystemLevel with its
/// MapGenerator and prefabs, "CameraMain", "CameraGUI" and "GUIGame". The persistent systems'
/// editor data the level needs (room prefabs in SystemBalance, PlayerSetup, the HUD prefabs of
/// Constants, the prefabs SystemPool reuses) is set on the booted systems by Register.
/// Use: SceneGame.Start(humans, bots) boots, assigns players and loads the level until it plays.
/// </summary>
public static class SceneGame
{
	// Prefabs made by Register, for tests that need them.
	public static GameObject Hero, Ghost, Monster, Indicator, Flicker, PropSpawner, GodStatue, Stairs, Portal, Prop, Lock, Trap, Statue, Pickup, Arrow, ArrowStairs, ArrowShop, ArrowPortal, ArrowHelpingHand, LowHealth;
	/// <summary>
	/// Doors is indexed by direction cast from 0 to 3. ShopWeapons holds three weapons costing 10,
	/// 30 and 300.
	/// </summary>
	public static GameObject[] Doors, ShopWeapons;
	public static PropPurchasable ShopItem;
	/// <summary>
	/// Only RoomCross and RoomCorridor go into the balance data. RoomShop goes to the shop manager
	/// and RoomPortal to the map generator.
	/// </summary>
	public static Room RoomCross, RoomCorridor, RoomShop, RoomPortal;
	public static GUIPlayer PanelPrefab;
	public static LevelTitle Title;
	public static exSpriteAnimClip ClipIdle, ClipRun, ClipDead, ClipStairs;

	/// <summary>
	/// Gives null until a SystemLevel singleton exists, so RunUntilPlaying's check can run before
	/// the scene is built.
	/// </summary>
	public static SystemLevel Level { get { return Singleton<SystemLevel>.HasInstance() ? SystemLevel.Get : null; } }
	public static MapGenerator Map { get { return SystemLevel.MapGenerator; } }
	public static CameraMain Camera { get { return SystemLevel.GetCamera(); } }
	public static GUIGame Gui { get { return SystemLevel.GetGUI(); } }
	public static PlayerData HeroData { get { return SystemLevel.GetHeroPlayerData(); } }

	/// <summary>
	/// Boots (if no system is up yet), assigns humans on keyboards 1.. then bots, registers and
	/// loads SceneGame, and runs frames until the floor plays and the hero has been spawned.
	/// </summary>
	public static SystemLevel Start(int humans, int bots)
	{
		// Boot and its three frames run only when no SystemMain exists yet, so later calls reuse
		// the systems already up.
		if (!Singleton<SystemMain>.HasInstance())
		{
			Program.Boot();
			Engine.Run(3);
		}
		// Runs on every Start, remaking all prefabs and overwriting the static fields and the
		// systems' data.
		Register();
		for (int i = 0; i < humans; i++)
		{
			// Human i gets controller Keyboard1 + i. With two humans, players 0 and 1 get
			// Keyboard1 and the controller one after it.
			SystemPlayers.Get.AssignPlayer(i, eController.Keyboard1 + i);
		}
		// Bots fill the slots after the humans. One human and two bots puts bots in slots 1 and 2.
		for (int i = humans; i < humans + bots; i++)
		{
			SystemPlayers.Get.AssignBot(i);
		}
		return Load();
	}

	/// <summary>
	/// Loads SceneGame (the next floor, after the results) and runs until it plays.
	/// </summary>
	public static SystemLevel Load()
	{
		// The load is queued; RunUntilPlaying's first step lets it happen.
		Application.LoadLevel("SceneGame");
		return RunUntilPlaying();
	}

	/// <summary>
	/// Runs frames (a pending load first) until the floor is built and the hero spawned; null if
	/// that did not happen within 600 frames.
	/// </summary>
	public static SystemLevel RunUntilPlaying()
	{
		// Steps once before testing, so a floor already playing can't satisfy the check before the
		// queued load replaces it.
		Engine.Step();
		// The && chain stops at the first null, so GetMapBuildingComplete and GameObject are read
		// only once Level and HeroData exist.
		bool playing = RunUntil(() => Level != null && Level.GetMapBuildingComplete() && HeroData != null && HeroData.GameObject != null, 600);
		return playing ? Level : null;
	}

	/// <summary>
	/// Runs frames until the condition holds; false if it did not within the frames given.
	/// </summary>
	public static bool RunUntil(Func<bool> done, int frames = 1200)
	{
		// Tests before each step and once after the last. With frames = 3 there are at most three
		// steps and four tests, and no step at all if the condition already holds.
		for (int i = 0; i < frames; i++)
		{
			if (done()) return true;
			Engine.Step();
		}
		return done();
	}

	/// <summary>
	/// Makes the prefabs, gives the booted systems their editor data and registers SceneGame.
	/// </summary>
	public static void Register()
	{
		// MakePrefabs must come first, because SetSystemsData hands out Lock, Monster, Ghost,
		// Indicator and the rooms it assigns.
		Engine.Build(() =>
		{
			MakePrefabs();
			SetSystemsData();
		});
		// BuildScene reads the static prefabs when the scene loads, so they must already be made.
		Application.RegisterScene("SceneGame", BuildScene);
	}

	/// <summary>
	/// Writes into the live singletons Constants, SystemPool, SystemBalance, SystemDeity and
	/// SystemPlayers. Most fields are set by name, so a renamed field surfaces only when this runs.
	/// </summary>
	static void SetSystemsData()
	{
		Constants constants = Constants.Get;
		// Each name listed becomes both a child exSprite and the Bar component field that holds
		// it.
		constants.m_guiHealthBar = Bar<GUIHealthBar>("m_total", "m_barHealth", "m_barDamage", "m_barHeal", "m_barBossProtection");
		constants.m_guiXPBar = Bar<GUIXPBar>("m_total", "m_current", "m_currentAnimated");
		// XP only grows: the bar animates its rises (and the levels passed), none of its falls.
		constants.m_guiXPBar.m_animDecreaseSpeed = 0f;
		constants.m_guiEctoplasmBar = Bar<GUIEctoplasmBar>("m_total", "m_current", "m_currentAnimated");
		constants.m_guiNameBubble = Make("GUINameBubble", typeof(GUINameBubble), typeof(exSprite), typeof(exSpriteFont));
		// The bubble's four sprite names match the four names in its atlas, and it starts on index
		// 0, "P1".
		Set(constants.m_guiNameBubble.GetComponent<GUINameBubble>(), "m_spriteNames", new string[] { "P1", "P2", "P3", "P4" });
		constants.m_guiNameBubble.GetComponent<exSprite>().SetSprite(Atlas("P1", "P2", "P3", "P4"), 0, false);
		Prefab(constants.m_guiNameBubble);
		constants.m_spawnGroupContainer = Prefab(Make("SpawnGroupContainer"));
		// The pool reuses the prefabs made for it (their scripts take Recycle, PreSpawn or OnSpawn).
		Set(SystemPool.Get, "m_prefabsPooled", new List<GameObject>() { Lock });

		// Makes the prefabs ToolTipSpecial, ToolTipXP, ToolTipExitBoss and ToolTipAttack, in that
		// order.
		constants.m_tutorialData.m_toolTipPrefabs = Array.ConvertAll(new string[] { "Special", "XP", "ExitBoss", "Attack" }, n => Prefab(Make("ToolTip" + n)));

		SystemBalance balance = Singleton<SystemBalance>.Get;
		// Every balance entry gets the same two rooms.
		foreach (SystemBalance.BalanceData data in (SystemBalance.BalanceData[])Get(balance, "m_balance"))
		{
			data.m_rooms = new Room[] { RoomCross, RoomCorridor };
		}

		// Every hero holds a swappable powerup from its deity, which a bot hero's shopping weighs.
		Powerup relic = Make("Relic", typeof(Powerup)).GetComponent<Powerup>();
		// Swap is the stack type the comment above relies on.
		Set(relic, "m_stackType", Powerup.eStackType.Swap);
		Prefab(relic.gameObject);
		// Every deity starts with three Monster prefabs and the one relic.
		foreach (Deity deity in (Deity[])Get(Singleton<SystemDeity>.Get, "m_deities"))
		{
			Set(deity, "m_startingMonsters", new GameObject[] { Monster, Monster, Monster });
			Set(deity, "m_startingPowerups", new Powerup[] { relic });
		}

		// The array is changed in place, so SystemPlayers sees the new and filled setups without
		// being set again.
		PlayerSetup[] setups = (PlayerSetup[])Get(SystemPlayers.Get, "m_playerSetup");
		GameObject fodderIndicator = Prefab(Make("FodderIndicator", typeof(exSprite)));
		for (int i = 0; i < setups.Length; i++)
		{
			// Empty slots get a new setup before their fields are filled.
			if (setups[i] == null) setups[i] = new PlayerSetup();
			setups[i].m_ghost = Ghost;
			setups[i].m_indicator = Indicator;
			setups[i].m_ghostFodderIndicator = fodderIndicator;
			setups[i].m_heroMaterial = new Material((Shader)null);
			setups[i].m_heroClipMaterial = new Material((Shader)null);
			setups[i].m_colourGUI = Color.white;
		}
	}

	/// <summary>
	/// Runs when "SceneGame" loads. It creates the four root objects named in the summary and wires
	/// each from the static prefabs.
	/// </summary>
	static void BuildScene()
	{
		GameObject level = new GameObject("SystemLevel");
		SystemLevel systemLevel = level.AddComponent<SystemLevel>();
		Set(systemLevel, "m_spawnAnimation", new AnimationClip() { length = 0.5f });
		Set(systemLevel, "m_prefabHero", Hero);
		Set(systemLevel, "m_prefabGhost", Ghost);
		Set(systemLevel, "m_flickerEffect", Flicker);
		Set(systemLevel, "m_prefabLevelTitle", Title);
		Set(systemLevel, "m_prefabEffectLowHealth", LowHealth);
		Set(systemLevel, "m_prefabPropSpawner", PropSpawner);
		Set(systemLevel, "m_prefabGodStatue", GodStatue);
		// Each prop kind gets its own one-item SpawnGroup prefab.
		Set(systemLevel, "m_prefabPropsFeature", Group("PropsFeature", Prop));
		Set(systemLevel, "m_prefabPropsLarge", Group("PropsLarge", Prop));
		Set(systemLevel, "m_prefabPropsSmall", Group("PropsSmall", Prop));
		Set(systemLevel, "m_prefabTraps", Group("Traps", Trap));
		Set(systemLevel, "m_prefabLocks", Group("Locks", Lock));
		Set(systemLevel, "m_prefabStatues", Group("Statues", Statue));
		SpawnGroup pickups = Group("Pickups", Pickup);
		// The same pickups group fills all three slots.
		Set(systemLevel, "m_prefabPickupsBalanced", new SpawnGroup[] { pickups, pickups, pickups });

		// Made with new and stored on the level by field name.
		GhostPickupManager ghostPickups = new GhostPickupManager();
		Set(ghostPickups, "m_prefabPickup", Group("GhostPickups", Pickup));
		Set(systemLevel, "m_ghostPickupManager", ghostPickups);
		SystemLevel.ArrowData arrows = new SystemLevel.ArrowData();
		arrows.m_prefabGoArrow = Arrow;
		arrows.m_prefabGoArrowStairs = ArrowStairs;
		arrows.m_prefabGoArrowPowerups = ArrowShop;
		arrows.m_prefabGoArrowPortal = ArrowPortal;
		arrows.m_prefabGoArrowHelpingHand = ArrowHelpingHand;
		Set(systemLevel, "m_arrowData", arrows);

		// Filled here, then handed to the level, where SceneGame.Map reads it back.
		MapGenerator map = new MapGenerator();
		Set(map, "m_doorPrefabs", Doors);
		Set(map, "m_prefabStairs", Stairs);
		Set(map, "m_prefabPortal", Portal);
		Set(map, "m_portalRoom", RoomPortal);
		Set(map, "m_firstPortalLevel", 2);
		PowerupRoomManager shop = new PowerupRoomManager();
		Set(shop, "m_powerupRoom", RoomShop);
		Set(shop, "m_prefabTreasureProps", Group("Treasure", Prop));
		// Passing null leaves the group empty. The loop then adds the three shop weapons.
		SpawnGroup weapons = Group("ShopWeapons", null);
		foreach (GameObject weapon in ShopWeapons) weapons.m_items.Add(new SpawnItem() { m_object = weapon });
		Set(shop, "m_weapons", weapons);
		Set(shop, "m_spells", Group("Spells", Prefab(Make("Spell", typeof(Powerup)))));
		Set(shop, "m_potions", Group("Potions", Prefab(Make("Potion", typeof(Powerup)))));
		Set(shop, "m_artifacts", Group("Artifacts", Prefab(Make("Artifact", typeof(Powerup)))));
		Set(shop, "m_prefabPropPurchasable", ShopItem);
		Set(shop, "m_minDepth", 1);
		Set(shop, "m_minRoomsFromStart", 1);
		Set(map, "m_powerupRoomData", shop);
		// Set last, after the generator and its shop manager are fully filled.
		Set(systemLevel, "m_mapGenerator", map);

		GameObject cameraMain = new GameObject("CameraMain");
		cameraMain.AddComponent<Camera>().orthographicSize = 60f;
		cameraMain.AddComponent<CameraMain>();

		GameObject cameraGUI = new GameObject("CameraGUI");
		cameraGUI.AddComponent<Camera>();

		GameObject gui = new GameObject("GUIGame");
		GUIGame guiGame = gui.AddComponent<GUIGame>();
		Set(guiGame, "m_prefabGUIPlayer", PanelPrefab);
		// InsertCoin is parented under GUIGame.
		GameObject insertCoin = new GameObject("InsertCoin");
		insertCoin.transform.parent = gui.transform;
		Set(guiGame, "m_insertCoin", insertCoin);
		// Each text field gets a child named after the field.
		GameObject store = Child(gui, "GUIStore", typeof(GUIStore));
		GUIStore guiStore = store.GetComponent<GUIStore>();
		foreach (string field in new[] { "m_textTitle", "m_textBuy", "m_textNoBuy", "m_textCost" })
		{
			Set(guiStore, field, Child(store, field, typeof(TextMesh)).GetComponent<TextMesh>());
		}
		// The inner Child call returns "Text", and its parent is "Description", whose GUIText
		// becomes the description field.
		Set(guiStore, "m_textDescription", Child(Child(store, "Description", typeof(GUIText)), "Text", typeof(TextMesh)).transform.parent.GetComponent<GUIText>());
		Set(guiStore, "m_containerBuy", Child(store, "Buy"));
		Set(guiStore, "m_containerNoBuy", Child(store, "NoBuy"));
		Set(guiStore, "m_portrait", Child(store, "Portrait", typeof(exSprite), typeof(exSpriteAnimation)).GetComponent<exSpriteAnimation>());
		// The store is built fully, then deactivated.
		store.SetActive(false);
		Set(guiGame, "m_guiStore", guiStore);
		// One offset per panel for each player count; two players put panels at 0.25 and 0.75.
		Set(guiGame, "m_plrOffset1", new float[] { 0.5f });
		Set(guiGame, "m_plrOffset2", new float[] { 0.25f, 0.75f });
		Set(guiGame, "m_plrOffset3", new float[] { 0.2f, 0.5f, 0.8f });
		Set(guiGame, "m_plrOffset4", new float[] { 0.1f, 0.35f, 0.65f, 0.9f });
	}

	/// <summary>
	/// Clips come first, because MakePlayer and Stairs read them. Indicator and the players come
	/// before SetSystemsData reads them.
	/// </summary>
	static void MakePrefabs()
	{
		ClipIdle = Clip("Idle", 0.5f, WrapMode.Loop);
		ClipRun = Clip("Run", 0.5f, WrapMode.Loop);
		ClipDead = Clip("Dead", 0.5f, WrapMode.Once);
		ClipStairs = Clip("Stairs", 0.5f, WrapMode.Once);

		Indicator = Prefab(Make("Indicator"));
		// Only Hero is a hero and only Ghost a ghost; Monster is neither.
		Hero = Prefab(MakePlayer("Hero", true, false));
		Ghost = Prefab(MakePlayer("Ghost", false, true));
		Monster = Prefab(MakePlayer("Monster", false, false));

		// The flicker effect gets a spawn clip, a despawn clip and a looping clip.
		Flicker = Make("Flicker", typeof(EffectFlicker), typeof(exSpriteAnimation));
		exSpriteAnimation flickerAnimation = Flicker.GetComponent<exSpriteAnimation>();
		flickerAnimation.animations.Add(Clip("ScreenFlickerSpawn", 0.5f, WrapMode.Once));
		flickerAnimation.animations.Add(Clip("ScreenFlickerDespawn", 0.5f, WrapMode.Once));
		flickerAnimation.animations.Add(Clip("ScreenFlickerLoop", 0.5f, WrapMode.Loop));
		Prefab(Flicker);

		// The spawner has an "Inactive" animation state, one candle child and a spawn-effect child
		// that starts inactive.
		PropSpawner = Placed(Make("PropSpawner", typeof(PropSpawner), typeof(AnimStateMachine)), 4f);
		PropSpawner.GetComponent<AnimStateMachine>().m_states.Add(new AnimState() { m_name = "Inactive" });
		Set(PropSpawner.GetComponent<PropSpawner>(), "m_candles", new exSpriteAnimation[] { Child(PropSpawner, "Candle", typeof(exSpriteAnimation)).GetComponent<exSpriteAnimation>() });
		GameObject spawnEffect = Child(PropSpawner, "SpawnEffect", typeof(exSprite), typeof(Renderer));
		spawnEffect.SetActive(false);
		Set(PropSpawner.GetComponent<PropSpawner>(), "m_spawnEffectSprite", spawnEffect.GetComponent<exSprite>());
		Prefab(PropSpawner);
		// The number passed to Placed is each prop's gap: 4 for the larger pieces, 2 for props and
		// 1 for pickups.
		GodStatue = Prefab(Placed(Make("GodStatue"), 4f));
		Prop = Prefab(Placed(Make("Prop"), 2f));
		Trap = Prefab(Placed(Make("Trap"), 2f));
		Lock = Prefab(Placed(Make("Lock", typeof(PropDoorLockBreakable)), 2f));
		Statue = Prefab(Placed(Make("Statue"), 2f));
		Pickup = Prefab(Placed(Make("Pickup", typeof(Pickup)), 1f));
		Portal = Prefab(Placed(Make("Portal"), 4f));
		LowHealth = Prefab(Make("LowHealth"));
		Arrow = Prefab(Make("Arrow"));
		ArrowStairs = Prefab(Make("ArrowStairs"));
		ArrowShop = Prefab(Make("ArrowShop"));
		ArrowPortal = Prefab(Make("ArrowPortal"));
		ArrowHelpingHand = Prefab(Make("ArrowHelpingHand"));

		// The stairs atlas holds two names and starts on index 0, "staircase". The hero plays
		// ClipStairs on them.
		Stairs = Placed(Make("Stairs", typeof(Stairs), typeof(exSprite)), 4f);
		Stairs.GetComponent<exSprite>().SetSprite(Atlas("staircase", "staircaseLocked"), 0, false);
		Stairs.GetComponent<Stairs>().m_heroAnimation = ClipStairs;
		Prefab(Stairs);

		Doors = new GameObject[4];
		for (int i = 0; i < 4; i++)
		{
			// Each door is named "Door" plus its direction's enum name.
			Doors[i] = Prefab(Make("Door" + (DoorData.eDirection)i, typeof(Door), typeof(exSprite), typeof(BoxCollider)));
		}

		// Half size 40 by 30, so the bounds span 80 by 30 doubled, with a door on each of the four
		// walls.
		RoomCross = MakeRoom("RoomCross", 40f, 30f, DoorData.eDirection.Up, DoorData.eDirection.Right, DoorData.eDirection.Down, DoorData.eDirection.Left);
		RoomCorridor = MakeRoom("RoomCorridor", 40f, 10f, DoorData.eDirection.Right, DoorData.eDirection.Left);
		// Marks the 40 by 10 room as a corridor; it has doors only left and right.
		RoomCorridor.m_corridor = true;
		RoomShop = MakeRoom("RoomShop", 30f, 30f, DoorData.eDirection.Up, DoorData.eDirection.Right, DoorData.eDirection.Down, DoorData.eDirection.Left);
		// The shop's stock markers (one of each kind), the item prop sold at each, and weapons
		// costing 10, 30 and 300 that keep their base cost.
		RoomPowerup stock = RoomShop.gameObject.AddComponent<RoomPowerup>();
		// Marker i goes left when i is even and up when i < 2. Weapons sit at (-10, 10), spells at
		// (10, 10), artifacts at (-10, -10) and potions at (10, -10).
		string[] kinds = { "m_weaponPositions", "m_spellPositions", "m_artifactPositions", "m_potionPositions" };
		for (int i = 0; i < 4; i++)
		{
			GameObject marker = Child(RoomShop.gameObject, kinds[i]);
			marker.transform.localPosition = new Vector3(i % 2 == 0 ? -10f : 10f, i < 2 ? 10f : -10f, 0f);
			Set(stock, kinds[i], new GameObject[] { marker });
		}
		// The item prop has an indicator child and uses its own Animation as the bubble animation.
		GameObject item = Placed(Make("PropPurchasable", typeof(PropPurchasable), typeof(exSprite), typeof(ColorTinter), typeof(Animation), typeof(BoxCollider)), 2f);
		Set(item.GetComponent<PropPurchasable>(), "m_indicator", Child(item, "Indicator"));
		Set(item.GetComponent<PropPurchasable>(), "m_bubbleAnim", item.GetComponent<Animation>());
		ShopItem = Prefab(item).GetComponent<PropPurchasable>();
		ShopWeapons = Array.ConvertAll(new int[] { 10, 30, 300 }, cost =>
		{
			Weapon weapon = Make("Weapon" + cost, typeof(Weapon)).GetComponent<Weapon>();
			weapon.m_weaponName = "Weapon" + cost;
			weapon.m_cost = cost;
			weapon.m_chanceOfDamageLow = weapon.m_chanceOfDamageHigh = weapon.m_chanceOfSpeedLow = weapon.m_chanceOfSpeedHigh = 0f;
			return Prefab(weapon.gameObject);
		});
		RoomPortal = MakeRoom("RoomPortal", 30f, 30f, DoorData.eDirection.Up, DoorData.eDirection.Right, DoorData.eDirection.Down, DoorData.eDirection.Left);

		PanelPrefab = MakePanel();

		// One player-text format, "{0} leads", and one floor name.
		GameObject title = Make("LevelTitle", typeof(LevelTitle));
		Title = title.GetComponent<LevelTitle>();
		Set(Title, "m_stringPlayerText", new string[] { "{0} leads" });
		Set(Title, "m_stringFloorNames", new string[] { "Crypt" });
		Set(Title, "m_textLevel", Child(title, "Level", typeof(TextMesh)).GetComponent<TextMesh>());
		Set(Title, "m_textPlayer", Child(title, "Player", typeof(TextMesh)).GetComponent<TextMesh>());
		Set(Title, "m_textFloor", Child(title, "Floor", typeof(TextMesh)).GetComponent<TextMesh>());
		Prefab(title);
	}

	/// <summary>
	/// Builds the hero, ghost and monster prefabs from the same component set. Only the bot type
	/// and the flags differ.
	/// </summary>
	static GameObject MakePlayer(string name, bool hero, bool ghost)
	{
		// The bot comes first, so its simulated input is there when Player reads it in the same
		// frame; it is off until InitAsPlayer turns it on for a bot's player.
		Type bot = hero ? typeof(BotHero) : ghost ? typeof(BotGhost) : typeof(BotMonster);
		GameObject go = Make(name, bot, typeof(Player), typeof(PlayerMovement), typeof(Health), typeof(exSprite), typeof(Renderer), typeof(exSpriteAnimation), typeof(Animation), typeof(BoxCollider), typeof(Rigidbody));
		go.GetComponent<Bot>().enabled = false;
		// Hero health is left unchanged; ghosts and monsters get a maximum of 10.
		if (!hero) Set(go.GetComponent<Health>(), "m_healthMax", 10f);
		if (ghost) go.AddComponent<Ghost>();
		// Every one of the three is tagged "Player".
		go.tag = "Player";
		Player player = go.GetComponent<Player>();
		Set(player, "m_isHero", hero);
		Set(player, "m_isGhost", ghost);
		Set(player, "m_animationIdle", ClipIdle);
		Set(player, "m_animationRun", ClipRun);
		Set(player, "m_animationDead", ClipDead);
		Set(player, "m_showDirectionIndicator", false);
		return go;
	}

	/// <summary>
	/// A room of half size w x h centred on its position, with a doorway in the middle of each
	/// wall asked for, and its "RoomBounds" child.
	/// </summary>
	internal static Room MakeRoom(string name, float w, float h, params DoorData.eDirection[] directions)
	{
		GameObject go = Make(name, typeof(Room), typeof(exSprite));
		Room room = go.GetComponent<Room>();
		room.m_doors = new List<DoorData>();
		foreach (DoorData.eDirection direction in directions)
		{
			DoorData door = new DoorData() { m_direction = direction };
			// The door sits at its direction vector scaled by the half sizes. If Right's vector is
			// (1, 0), a 40 by 30 room puts that door at (40, 0).
			door.m_position = new Vector2(door.GetDirectionVector().x * w, door.GetDirectionVector().y * h);
			room.m_doors.Add(door);
		}
		room.m_wallContainer = Child(go, "Walls");
		room.m_topWallContainer = Child(go, "TopWalls");
		room.m_maxSmallProps = new MinMaxRange(1f, 2f);
		room.m_maxLargeProps = new MinMaxRange(0f, 1f);
		room.m_maxFeatureProps = new MinMaxRange(0f, 1f);

		GameObject bounds = Make("RoomBounds", typeof(CollisionShape2D), typeof(MeshCollider));
		bounds.transform.parent = go.transform;
		CollisionShape2D shape = bounds.GetComponent<CollisionShape2D>();
		// The bounds' corners go clockwise from bottom left. For RoomCorridor they run from (-40,
		// -10) to (40, 10).
		shape.m_points = new List<Vector2>() { new Vector2(-w, -h), new Vector2(-w, h), new Vector2(w, h), new Vector2(w, -h) };
		shape.m_collisionMesh = new Mesh();
		Prefab(go);
		return room;
	}

	/// <summary>
	/// A HUD panel with every part GUIPlayer reads.
	/// </summary>
	static GUIPlayer MakePanel()
	{
		// Each GUIPlayer field gets its own named child, carrying the component type that field
		// holds.
		GameObject go = Make("GUIPlayer", typeof(GUIPlayer), typeof(ScreenAlign), typeof(MenuPlayerNumber));
		GUIPlayer panel = go.GetComponent<GUIPlayer>();
		Set(panel, "m_barHealth", Child(go, "BarHealth", typeof(GUIBar)).GetComponent<GUIBar>());
		Set(panel, "m_barHealthFront", Child(go, "BarHealthFront", typeof(exSprite)).GetComponent<exSprite>());
		Set(panel, "m_barSpecial", Child(go, "BarSpecial", typeof(GUIBar)).GetComponent<GUIBar>());
		Set(panel, "m_barFodder", Child(go, "BarFodder", typeof(GUIBar)).GetComponent<GUIBar>());
		Set(panel, "m_name", Child(go, "Name", typeof(TextMesh)).GetComponent<TextMesh>());
		Set(panel, "m_level", Child(go, "Level", typeof(TextMesh)).GetComponent<TextMesh>());
		Set(panel, "m_levelContainer", Child(go, "LevelContainer", typeof(MenuFlashEffect)).GetComponent<MenuFlashEffect>());
		Set(panel, "m_favour", Child(go, "Favour", typeof(TextMesh)).GetComponent<TextMesh>());
		Set(panel, "m_favourContainer", Child(go, "FavourContainer", typeof(MenuFlashEffect)).GetComponent<MenuFlashEffect>());
		Set(panel, "m_favourTallyContainer", Child(go, "FavourTallyContainer", typeof(MenuFlashEffect)).GetComponent<MenuFlashEffect>());
		Set(panel, "m_favourTallyText", Child(go, "FavourTally", typeof(TextMesh)).GetComponent<TextMesh>());
		Set(panel, "m_gold", Child(go, "Gold", typeof(TextMesh)).GetComponent<TextMesh>());
		Set(panel, "m_goldContainer", Child(go, "GoldContainer", typeof(MenuFlashEffect)).GetComponent<MenuFlashEffect>());
		Set(panel, "m_vitae", Child(go, "Vitae", typeof(TextMesh)).GetComponent<TextMesh>());
		Set(panel, "m_vitaeContainer", Child(go, "VitaeContainer", typeof(MenuFlashEffect)).GetComponent<MenuFlashEffect>());
		Set(panel, "m_portrait", Child(go, "Portrait", typeof(exSprite), typeof(exClipping)).GetComponent<exSprite>());
		Set(panel, "m_powerups", Child(go, "Powerups", typeof(GUIPowerups)).GetComponent<GUIPowerups>());
		Prefab(go);
		return panel;
	}

	// ---- plain helpers ----

	static GameObject Make(string name, params Type[] components)
	{
		// The GameObject constructor adds the components in the order given.
		return new GameObject(name, components);
	}

	/// <summary>
	/// A bar prefab whose sprite fields each hold a child sprite.
	/// </summary>
	static T Bar<T>(params string[] sprites) where T : Component
	{
		// The bar object is named after its component type.
		GameObject go = Make(typeof(T).Name, typeof(T));
		foreach (string field in sprites)
		{
			Set(go.GetComponent<T>(), field, Child(go, field, typeof(exSprite)).GetComponent<exSprite>());
		}
		Prefab(go);
		return go.GetComponent<T>();
	}

	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject go = Make(name, components);
		// Only parents the object; it is not made a prefab on its own.
		go.transform.parent = parent.transform;
		return go;
	}

	static GameObject Prefab(GameObject go)
	{
		return Engine.Prefab(go);
	}

	/// <summary>
	/// Gives a prop the SpawnConstraints rooms place it with: gap kept from the walls and others.
	/// </summary>
	static GameObject Placed(GameObject go, float gap)
	{
		// The same gap is handed to SetDistFromWall.
		go.AddComponent<SpawnConstraints>().SetDistFromWall(gap);
		return go;
	}

	static SpawnGroup Group(string name, GameObject item)
	{
		GameObject go = Make(name, typeof(SpawnGroup));
		SpawnGroup group = go.GetComponent<SpawnGroup>();
		group.m_items = new List<SpawnItem>();
		// A null item leaves the group with no entries.
		if (item != null) group.m_items.Add(new SpawnItem() { m_object = item });
		Prefab(go);
		return group;
	}

	static exAtlas Atlas(params string[] names)
	{
		exAtlas atlas = new exAtlas();
		// Atlas elements carry only names, and their indices follow the argument order.
		atlas.elements = Array.ConvertAll(names, n => new exAtlas.Element() { name = n });
		return atlas;
	}

	public static exSpriteAnimClip Clip(string name, float length, WrapMode wrap)
	{
		// Each clip holds a single frame of the given length.
		exSpriteAnimClip clip = new exSpriteAnimClip() { name = name, wrapMode = wrap };
		clip.frameInfos.Add(new exSpriteAnimClip.FrameInfo() { length = length });
		return clip;
	}

	public static void Set(object target, string field, object value)
	{
		Program.SetField(target, field, value);
	}

	public static object Get(object target, string field)
	{
		// Reads an instance field of any access level on the runtime type. GetField gives null for
		// a name it can't find, and the GetValue call then throws a NullReferenceException.
		return target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);
	}
}
