using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The level tests on the objects SceneGame holds.
/// </summary>
public class LevelTests : GameTest
{
	static Room Root { get { return SceneGame.Map.GetRootRoom(); } }
	static Room[] Rooms() { return GameObject.Find("Rooms").GetComponentsInChildren<Room>(); }
	static GameObject HeroObject { get { return SceneGame.HeroData.GameObject; } }

	// The hero's collider meets the room's "RoomBounds" trigger and stands in the room's middle.
	static void Enter(Room room, int frames = 10)
	{
		HeroObject.transform.position = (Vector2)room.transform.position;
		HeroObject.SendMessage("OnTriggerEnter", room.transform.FindChild("RoomBounds").collider);
		Engine.Run(frames);
	}

	// A neighbour of the root that is a plain room (no stairs, no shop).
	static Room PlainNeighbour(Room room)
	{
		return room.m_doors.Select(d => d.m_room).First(r => r != null && !r.HasStairs() && !r.HasPowerups() && !r.m_corridor);
	}

	static void Balance(System.Action<SystemBalance.BalanceData> set)
	{
		foreach (SystemBalance.BalanceData data in (SystemBalance.BalanceData[])SceneGame.Get(Singleton<SystemBalance>.Get, "m_balance")) set(data);
	}

	static void ReachStairs()
	{
		((Stairs)Object.FindObjectOfType(typeof(Stairs))).SendMessage("OnTriggerEnter", HeroObject.collider);
	}

	// ---- level start and map generation ----

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void LoadingTheLevelBuildsAFloorOfLinkedRoomsWithStairsAndSpawnsTheHeroInTheRoot(bool noUpDoors)
	{
		if (noUpDoors)
		{
			// No room prefab has an Up door, so free Down doors find no room and stay unused.
			Boot();
			SceneGame.Register();
			SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
			SystemPlayers.Get.AssignBot(1);
			Room room = null;
			Engine.Build(() => room = SceneGame.MakeRoom("RoomNoUp", 40f, 30f, DoorData.eDirection.Left, DoorData.eDirection.Right, DoorData.eDirection.Down));
			Balance(b => b.m_rooms = new Room[] { SceneGame.RoomCorridor, room });
			Assert.NotNull(SceneGame.Load());
		}
		else
		{
			SceneGame.Start(1, 1);
		}

		Room[] rooms = Rooms();
		Assert.True(SceneGame.Level.GetMapBuildingComplete());
		Assert.Equal(SceneGame.Map.GetNumRooms(), rooms.Length);
		Assert.True(rooms.Count(r => !r.m_corridor) >= 5);
		Assert.Equal(new Vector3(0, 0, 100), Root.transform.position);
		Assert.Single(rooms, r => r.HasStairs());
		Assert.Single(rooms, r => r.HasPowerups());
		// Every link is one door object shared by the doorways on both sides; the rooms form a tree.
		foreach (Room room in rooms)
		{
			foreach (DoorData door in room.m_doors.Where(d => d.m_room != null))
			{
				DoorData back = door.m_room.FindDoor(door.GetOppositeDirection());
				Assert.Same(room, back.m_room);
				Assert.NotNull(door.m_doorObject);
				Assert.Same(door.m_doorObject, back.m_doorObject);
			}
		}
		Assert.Equal(rooms.Length - 1, GameObject.Find("Doors").transform.childCount);

		Assert.Equal("Hero", HeroObject.name);
		Assert.True(Root.IsPointInRoom(HeroObject.transform.position));
		PlayerData other = SystemPlayers.GetPlayer(1 - SceneGame.HeroData.Id);
		Assert.NotNull(other.GameObject.GetComponent<Ghost>());
		Assert.Equal((Vector2)Root.transform.position, (Vector2)SceneGame.Camera.transform.position);
		Assert.Same(Root, SystemLevel.GetCurrentRoom());
		AssertNoScriptErrors();
	}

	[Fact]
	public void TheNextFloorKeepsTheHeroAndItsHealthShowsItsTitleAndHasAPortalRoomFromThePortalLevel()
	{
		SceneGame.Start(1, 1);
		Assert.DoesNotContain(Rooms(), r => r.HasPortal());
		PlayerData hero = SceneGame.HeroData;
		HeroObject.GetComponent<Health>().ChangeHealth(2f);

		ReachStairs();
		Assert.True(SceneGame.RunUntil(() => Application.loadedLevelName == "SceneMenuLevelResults", 120));
		Assert.NotNull(SceneGame.Load());

		Assert.Equal(2, SystemMain.GetLevel());
		Assert.Same(hero, SceneGame.HeroData);
		Assert.Equal(2f, HeroObject.GetComponent<Health>().GetHealthCurrent());
		Room portal = Rooms().Single(r => r.HasPortal());
		Assert.Contains(portal.GetComponentsInChildren<Transform>(), t => t.name == "Portal(Clone)");
		LevelTitle title = (LevelTitle)Object.FindObjectOfType(typeof(LevelTitle));
		Assert.Equal("Level 2", ((TextMesh)SceneGame.Get(title, "m_textLevel")).text);
		Assert.Equal(hero.Name + " leads", System.Text.RegularExpressions.Regex.Replace(((TextMesh)SceneGame.Get(title, "m_textPlayer")).text, "<[^>]*>", ""));
		AssertNoScriptErrors();
	}

	// ---- level exit by the stairs ----

	[Fact]
	public void TheHeroOnOpenStairsEndsTheFloorAndGoesToTheResultsAfterTheExitTime()
	{
		SceneGame.Start(1, 1);
		Health health = HeroObject.GetComponent<Health>();
		health.ChangeHealth(3f);

		ReachStairs();
		Assert.Equal(Player.ePlayerState.Stairs, HeroObject.GetComponent<Player>().GetState());
		Engine.Run(30);
		Assert.Equal("SceneGame", Application.loadedLevelName);
		Assert.True(SceneGame.RunUntil(() => Application.loadedLevelName == "SceneMenuLevelResults", 60));
		Assert.Equal(3f, SystemPlayers.Get.GetHeroInitialHealth());
		AssertNoScriptErrors();
	}

	[Fact]
	public void ClosedStairsAndOtherPlayersDoNotEndTheFloorAndAttractModeReturnsToTheTitle()
	{
		SceneGame.Start(1, 1);
		Stairs stairs = (Stairs)Object.FindObjectOfType(typeof(Stairs));
		PlayerData other = SystemPlayers.GetPlayer(1 - SceneGame.HeroData.Id);
		stairs.SendMessage("OnTriggerEnter", other.GameObject.collider);
		stairs.Close();
		stairs.SendMessage("OnTriggerEnter", HeroObject.collider);
		Engine.Run(120);
		Assert.Equal("SceneGame", Application.loadedLevelName);
		Assert.NotEqual(Player.ePlayerState.Stairs, HeroObject.GetComponent<Player>().GetState());

		SystemMenu.StartAttractMode();
		Assert.NotNull(SceneGame.RunUntilPlaying());
		ReachStairs();
		Assert.True(SceneGame.RunUntil(() => Application.loadedLevelName == SystemMain.SCENE_TITLE, 120));
		Assert.False(SystemMenu.GetAttractMode());
		AssertNoScriptErrors();
	}

	// ---- rooms, camera, doors and locks ----

	[Fact]
	public void AHeroInsideALockedRoomBlocksItsDoorsAndTheCameraFollowsUntilTheLockBreaks()
	{
		Boot();
		Balance(b =>
		{
			b.m_roomsBetweenEnemies = new MinMaxRange(1000); b.m_enemiesPerRoomAverage = 0;
			b.m_roomsBetweenGodStatues = new MinMaxRange(1000);
			b.m_roomsBetweenTraps = new MinMaxRange(-1); b.m_trapsPerRoom = new MinMaxRange(1);
			b.m_roomsBetweenLocks = new MinMaxRange(-1); b.m_locksPerRoom = new MinMaxRange(1);
		});
		// A floor whose root has a plain neighbour with room for its lock.
		UnityEngine.Random.seed = 4;
		SceneGame.Start(1, 1);
		Room room = PlainNeighbour(Root);
		Door door = Root.m_doors.First(d => d.m_room == room).m_doorObject;
		Assert.False(room.GetSeenRoom());

		Enter(room, 60);
		Assert.Same(room, SystemLevel.GetCurrentRoom());
		Assert.True(room.GetSeenRoom() && room.HasTraps());
		Assert.True(room.GetDoorsLocked());
		Assert.True(door.GetBlocked());
		Assert.True(door.GetOpen());
		Assert.True(SceneGame.Camera.transform.position.x != 0f && Mathf.Abs(SceneGame.Camera.transform.position.x - room.transform.position.x) < Mathf.Abs(room.transform.position.x));

		PropDoorLockBreakable doorLock = room.GetComponentInChildren<PropDoorLockBreakable>();
		doorLock.SendMessage("OnKilled", new DamageInfo(1f, 0f, 0f, Vector2.zero, null));
		Engine.Run(2);
		Assert.False(door.GetBlocked());
		Assert.False(room.GetDoorsLocked());
		AssertNoScriptErrors();
	}

	[Fact]
	public void EnemiesAliveKeepTheDoorsShutAndArrowsPointToUnseenRoomsAndFoundStairs()
	{
		Boot();
		NoFights();
		SceneGame.Start(1, 1);
		// Only doors to unseen rooms get an arrow once the new-room delay has passed.
		Engine.Run(30);
		Assert.Equal(Root.m_doors.Count(d => d.m_room != null), Object.FindObjectsOfType(typeof(Transform)).Count(t => t.name == "Arrow(Clone)"));

		// A monster statue makes a monster of the ghost: the current room's doors shut while it lives.
		PlayerData other = SystemPlayers.GetPlayer(1 - SceneGame.HeroData.Id);
		Assert.True(SceneGame.Level.SpawnMonster(other.GameObject.GetComponent<Player>(), SceneGame.Monster.GetComponent<Player>(), (Vector2)Root.transform.position));
		Engine.Run(5);
		Door door = Root.m_doors.First(d => d.m_doorObject != null).m_doorObject;
		Assert.Equal(1, SystemLevel.GetEnemiesAlive());
		Assert.False(door.GetOpen());
		Assert.True(SystemLevel.GetDoorsLocked());
		Player monster = other.GameObject.GetComponent<Player>();
		SceneGame.Level.OnPlayerKilled(monster, new DamageInfo(1f, 0f, 0f, Vector2.zero, null));
		Engine.Run(2);
		Assert.Equal(0, SystemLevel.GetEnemiesAlive());
		Assert.True(door.GetOpen());

		// The stairs arrow shows the way once the stairs were seen.
		Room stairsRoom = Rooms().Single(r => r.HasStairs());
		Enter(stairsRoom, 60);
		// Away from the root, the arrow to an unseen neighbour stands at that door.
		DoorData unseen = stairsRoom.m_doors.First(d => d.m_room != null && !d.m_room.GetSeenRoom() && !d.m_room.HasPowerups());
		Assert.Contains((Vector2)stairsRoom.transform.position + unseen.m_position, Arrows("Arrow"));
		Enter(Root, 60);
		GameObject arrow = GameObject.Find("ArrowStairs(Clone)");
		DoorData toStairs = Root.GetDoorToStairs();
		Assert.Equal((Vector2)Root.transform.position + toStairs.m_position - toStairs.GetDirectionVector() * 10f, (Vector2)arrow.transform.position);
		AssertNoScriptErrors();
	}

	// Rooms get no spawners and no locks, so their doors never lock.
	static void NoFights()
	{
		Balance(b => { b.m_enemiesPerRoom = new MinMaxRange(0); b.m_enemiesPerRoomAverage = 0; b.m_locksPerRoom = new MinMaxRange(0); });
	}

	// Where SystemLevel places a guide arrow for a door of the room, and where arrows of a kind stand.
	static Vector2 ArrowAt(Room room, DoorData door) { return (Vector2)room.transform.position + door.m_position - door.GetDirectionVector() * 10f; }
	static Vector2[] Arrows(string name)
	{
		return Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Where(t => t.name == name + "(Clone)" && t.gameObject.activeInHierarchy).Select(t => (Vector2)t.position).ToArray();
	}

	[Fact]
	public void TheHelpingHandLeadsAWeakFavouredHeroToAGodStatueThenWithTheStoreArrowToTheStore()
	{
		Boot();
		NoFights();
		Balance(b => b.m_roomsBetweenGodStatues = new MinMaxRange(-1));
		SceneGame.Start(1, 1);
		PlayerData hero = SceneGame.HeroData, other = SystemPlayers.GetPlayer(1 - hero.Id);
		hero.DebugIncrementLifeStat(PlayerStats.eStat.FavourEarned, 20f);
		for (int i = 0; i < 4; i++) other.OnCollectXP(1e6f);
		// A dead end whose neighbour leads elsewhere to the store gets a god statue.
		Room end = Rooms().First(r => r.m_doors.Count(d => d.m_room != null) == 1 && !r.HasPowerups() && !r.HasStairs() && r != Root
			&& r.GetFirstDoor().m_room.GetDoorToPowerupRoom().m_room != r);
		Room room = end.GetFirstDoor().m_room;
		Enter(end);
		Assert.True(end.HasGodStatues());
		Balance(b => b.m_roomsBetweenGodStatues = new MinMaxRange(1000));

		Enter(room, 60);
		Assert.False(room.HasGodStatues());
		Assert.Equal(new[] { ArrowAt(room, room.m_doors.First(d => d.m_room == end)) }, Arrows("ArrowHelpingHand"));
		Assert.Empty(Arrows("ArrowShop"));

		// Once a room by the store was seen, both arrows point the way to it.
		Enter(Rooms().Single(r => r.HasPowerups()));
		Enter(room, 60);
		Vector2 toStore = ArrowAt(room, room.GetDoorToPowerupRoom());
		Assert.Equal(new[] { toStore }, Arrows("ArrowShop"));
		Assert.Equal(new[] { toStore }, Arrows("ArrowHelpingHand"));
		AssertNoScriptErrors();
	}

	[Fact]
	public void FromThePortalFloorAHeroOfLevelTenIsShownTheWayToThePortal()
	{
		Boot();
		SceneGame.Set(Singleton<SystemMain>.Get, "m_level", 2);
		NoFights();
		SceneGame.Start(1, 1);
		Room room = Rooms().First(r => r.GetDoorToPortalRoom() != null && r.GetDoorToPortalRoom() != r.GetFirstDoor() && !r.HasPowerups());
		Enter(room, 60);
		Assert.Empty(Arrows("ArrowPortal"));

		for (int i = 0; i < 9; i++) SceneGame.HeroData.OnCollectXP(1e6f);
		Assert.Equal(10f, SceneGame.HeroData.Level);
		Enter(Root);
		Enter(room, 60);
		Assert.Equal(new[] { ArrowAt(room, room.GetDoorToPortalRoom()) }, Arrows("ArrowPortal"));
		Assert.Empty(Arrows("ArrowStairs"));
		AssertNoScriptErrors();
	}

	// ---- room content and balance by player count ----

	[Fact]
	public void RoomsGetEnemySpawnersOnFirstEntrySpacedByTheBalanceRange()
	{
		Boot();
		Balance(b => { b.m_roomsBetweenEnemies = new MinMaxRange(1); b.m_enemiesPerRoom = new MinMaxRange(2); b.m_enemiesPerRoomAverage = 0; });
		SceneGame.Start(1, 1);
		Room[] rooms = Rooms().Where(r => r != Root && !r.m_corridor && !r.HasPowerups()).Take(4).ToArray();

		Assert.Empty(Root.GetComponentsInChildren<PropSpawner>());
		foreach (Room room in rooms) Enter(room);
		// With one room between, every other room entered gets the rolled number of spawners.
		int[] spawners = rooms.Select(r => r.GetComponentsInChildren<PropSpawner>().Length).ToArray();
		Assert.All(spawners, n => Assert.True(n == 0 || n == 2));
		for (int i = 1; i < rooms.Length; i++) Assert.NotEqual(spawners[i - 1], spawners[i]);
		Assert.All(rooms, r => Assert.Equal(r.GetNumUnspawnedEnemies() > 0, r.m_hasEnemies));
		// Each room keeps the content it got the first time.
		int props = rooms[0].transform.childCount;
		Enter(rooms[0]);
		Assert.Equal(props, rooms[0].transform.childCount);
		AssertNoScriptErrors();
	}

	[Fact]
	public void ARunningAverageBelowItsTargetForcesTheMostSpawnersUntilItCatchesUp()
	{
		Boot();
		Balance(b => { b.m_roomsBetweenEnemies = new MinMaxRange(1000); b.m_enemiesPerRoom = new MinMaxRange(1, 3); b.m_enemiesPerRoomAverage = 2.5f; });
		SceneGame.Start(1, 1);
		Room[] rooms = Rooms().Where(r => r != Root && !r.m_corridor && !r.HasPowerups()).Take(3).ToArray();
		foreach (Room room in rooms) Enter(room);
		// The average starts at 2 (the target rounded down): the first room gets the maximum, 3,
		// which lifts it to 2.5, and no spacing is ever reached after that.
		Assert.Equal(new[] { 3, 0, 0 }, rooms.Select(r => r.GetComponentsInChildren<PropSpawner>().Length));
		AssertNoScriptErrors();
	}

	// ---- HUD ----

	// The flicker's spawn clip ends with its event, which shows the HUD.
	static void ShowHud()
	{
		((EffectFlicker)Object.FindObjectOfType(typeof(EffectFlicker))).SendMessage("OnSpawnComplete");
		Engine.Run(2);
	}

	static GUIPlayer[] Panels() { return SceneGame.Gui.GetComponentsInChildren<GUIPlayer>(true); }
	static string Text(GUIPlayer panel, string field) { return ((TextMesh)SceneGame.Get(panel, field)).text; }

	[Fact]
	public void TheHudShowsAPanelPerActivePlayerThatFollowsItsData()
	{
		SceneGame.Start(1, 1);
		ShowHud();

		GUIPlayer[] panels = Panels();
		Assert.Equal(4, panels.Length);
		Assert.Equal(new[] { true, true, false, false }, panels.Select(p => p.gameObject.activeSelf));
		Assert.Equal(new[] { 0.25f, 0.75f }, panels.Take(2).Select(p => p.GetComponent<ScreenAlign>().m_offsetRatio.x));
		PlayerData hero = SceneGame.HeroData;
		GUIPlayer panel = panels[hero.Id];
		Assert.Equal(hero.Name, Text(panel, "m_name"));

		hero.OnGoldCollected(25f);
		hero.OnCollectXP(1000f);
		HeroObject.GetComponent<Health>().ChangeHealth(4f);
		Engine.Run(2);
		Assert.Equal(Mathf.FloorToInt(hero.Gold).ToString(), Text(panel, "m_gold"));
		Assert.Equal(Mathf.FloorToInt(hero.Level).ToString(), Text(panel, "m_level"));
		Assert.Equal("2", Text(panel, "m_level"));
		GUIBar bar = (GUIBar)SceneGame.Get(panel, "m_barHealth");
		Assert.True(bar.gameObject.activeSelf);
		Assert.Equal(4f, (float)SceneGame.Get(bar, "m_current"));
		Assert.False(((GUIBar)SceneGame.Get(panels[1 - hero.Id], "m_barHealth")).gameObject.activeSelf);
		AssertNoScriptErrors();
	}

	[Fact]
	public void TheHudHidesWithTheGlobalFlagAndTheHeroBarsFollowItsHealth()
	{
		SceneGame.Start(1, 1);
		ShowHud();
		SceneGame.Set(Singleton<SystemMain>.Get, "m_guiHidden", true);
		Engine.Run(1);
		Assert.All(Panels(), p => Assert.False(p.gameObject.activeSelf));
		SceneGame.Set(Singleton<SystemMain>.Get, "m_guiHidden", false);
		Engine.Run(1);
		Assert.Equal(2, Panels().Count(p => p.gameObject.activeSelf));

		// The bar over the hero shows for a while after its health changes, then hides.
		GUIHealthBar healthBar = HeroObject.GetComponentInChildren<GUIHealthBar>();
		Health health = HeroObject.GetComponent<Health>();
		health.ChangeHealth(health.GetHealthCurrent() - 1f);
		Engine.Run(1);
		Assert.True(healthBar.m_barHealth.enabled);
		Assert.Equal(health.GetHealthMax(), healthBar.m_total.scale.x);
		Assert.Equal(health.GetHealthCurrent() + 1f, healthBar.m_barDamage.scale.x);
		Engine.Run(60);
		Assert.False(healthBar.m_barHealth.enabled);
		// The hero's name bubble appears over it once its delay has passed.
		Assert.Equal(SceneGame.HeroData.Name, HeroObject.GetComponentInChildren<GUINameBubble>().GetComponent<exSpriteFont>().text);
		AssertNoScriptErrors();
	}

	[Fact]
	public void TheHeroXpBarAndTheGhostEctoplasmBarShowTheirValuesOnChangeThenHide()
	{
		Boot();
		Balance(b => b.m_xpCurve = new AnimationCurve(new Keyframe(0f, 10f), new Keyframe(100f, 10f)));
		SceneGame.Start(1, 1);
		PlayerData hero = SceneGame.HeroData, ghost = SystemPlayers.GetPlayer(1 - hero.Id);
		GUIXPBar xp = HeroObject.GetComponentInChildren<GUIXPBar>();
		GUIEctoplasmBar ecto = ghost.GameObject.GetComponentInChildren<GUIEctoplasmBar>();
		Engine.Step();
		Assert.False(xp.m_current.enabled || ecto.m_current.enabled);

		hero.OnCollectXP(4f);
		ghost.OnEctoplasmCollected(0.5f);
		Engine.Step();
		Assert.True(xp.m_current.enabled && ecto.m_current.enabled);
		Assert.Equal(new[] { 10f, 4f }, new[] { xp.m_total.scale.x, xp.m_current.scale.x });
		Assert.Equal(0.5f, ecto.m_current.scale.x);
		// A whole unit of ectoplasm (a fodder ready) shows the bar full.
		ghost.OnEctoplasmCollected(0.5f);
		Engine.Step();
		Assert.Equal(1f, ecto.m_current.scale.x);
		Engine.Run(150);
		Assert.False(xp.m_current.enabled || ecto.m_current.enabled);

		// A level gained fills the bar at the old level, then it runs on to the XP left over.
		hero.OnCollectXP(8f);
		Engine.Step();
		Assert.Equal(10f, xp.m_current.scale.x);
		Assert.True(SceneGame.RunUntil(() => xp.m_currentAnimated.scale.x == 2f, 200));
		Assert.True(xp.m_current.enabled);
		Assert.Equal(new[] { 10f, 2f }, new[] { xp.m_total.scale.x, xp.m_current.scale.x });
		AssertNoScriptErrors();
	}

	// The physics step's trigger-stay calls, which come after the scripts' FixedUpdate.
	class Stay : MonoBehaviour
	{
		public GameObject m_player;
		void FixedUpdate() { m_player.SendMessage("OnTriggerStay", GetComponent<Collider>()); }
	}

	[Fact]
	public void AStoreItemByTheHeroShowsInTheStoreBoxAndOnceBoughtItsIconJoinsTheHeroPanel()
	{
		SceneGame.Start(1, 1);
		ShowHud();
		exSpriteAnimClip icon = SceneGame.Clip("ElixirIcon", 0.5f, WrapMode.Loop);
		PropPurchasable item = null;
		Engine.Build(() =>
		{
			GameObject potion = new GameObject("Elixir", typeof(Powerup), typeof(exSprite));
			Powerup powerup = potion.GetComponent<Powerup>();
			powerup.m_displayName = "Elixir";
			powerup.m_description = "Heals";
			powerup.m_cost = 30f;
			SceneGame.Set(powerup, "m_guiIcon", icon);
			Engine.Prefab(potion);
			GameObject go = new GameObject("Purchasable", typeof(PropPurchasable), typeof(exSprite), typeof(ColorTinter), typeof(BoxCollider), typeof(Animation));
			go.transform.parent = Root.transform;
			item = go.GetComponent<PropPurchasable>();
			SceneGame.Set(item, "m_indicator", new GameObject("Indicator"));
			SceneGame.Set(item, "m_bubbleAnim", go.GetComponent<Animation>());
			item.SetPurchasable(powerup, PropPurchasable.eType.Potion);
		});
		Assert.True(SceneGame.RunUntil(() => HeroObject.GetComponent<Player>().GetState() == Player.ePlayerState.Idle, 600));
		item.gameObject.AddComponent<Stay>().m_player = HeroObject;
		Engine.Run(2);

		GUIStore store = (GUIStore)SceneGame.Get(SceneGame.Gui, "m_guiStore");
		string Text(string field) { return ((TextMesh)SceneGame.Get(store, field)).text; }
		Assert.True(store.gameObject.activeSelf);
		Assert.Equal(new[] { "Elixir", "30", "NOT ENOUGH GOLD" }, new[] { Text("m_textTitle"), Text("m_textCost"), Text("m_textNoBuy") });
		Assert.Equal("Heals", store.GetComponentInChildren<GUIText>().GetComponentInChildren<TextMesh>().text);
		Assert.False(((GameObject)SceneGame.Get(store, "m_containerBuy")).activeSelf);

		PlayerData hero = SceneGame.HeroData;
		hero.OnGoldCollected(50f);
		Input.SetKey(KeyCode.X, true);
		Engine.Run(2);
		Input.SetKey(KeyCode.X, false);
		Engine.Run(2);
		Assert.Equal(20f, hero.Gold);
		Assert.False(store.gameObject.activeSelf);
		GUIPowerups powerups = Panels()[hero.Id].GetComponentInChildren<GUIPowerups>();
		Assert.Same(icon, powerups.GetComponentInChildren<exSpriteAnimation>().GetCurrentAnimation().clip);
		AssertNoScriptErrors();
	}

	// ---- tutorial tool-tips ----

	[Theory]
	[InlineData(1, 0, 2)]
	[InlineData(0, 1, 0)]
	public void TheXpTipShowsUpToItsShowCountForAHumanHeroAndNeverForABot(int humans, int bots, int shown)
	{
		SceneGame.Start(humans, bots);
		int appeared = 0;
		GameObject present = null;
		for (int round = 0; round < 3; round++)
		{
			SceneGame.HeroData.OnSpawnXP(20);
			for (int frame = 0; frame < 180; frame++)
			{
				Engine.Step();
				GameObject now = GameObject.Find("ToolTipXP(Clone)");
				Assert.False(now != null && round == 0 && frame < 60);	// the missed XP must hold first
				// A tip hidden while the XP is still missed is followed by the next in the same frame.
				if (now != null && now != present) appeared++;
				present = now;
			}
		}
		Assert.Equal(shown, appeared);
		AssertNoScriptErrors();
	}

	static int Tips(string name) { return Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Count(t => t.name == "ToolTip" + name + "(Clone)" && t.gameObject.activeInHierarchy); }

	[Fact]
	public void AHumanMonsterLeavingItsSpecialUnusedGetsTheSpecialTipUpToItsShowCountAndABotNever()
	{
		SceneGame.Start(2, 1);
		Player monster = SceneGame.Monster.GetComponent<Player>();
		SceneGame.Set(monster, "m_hasSpecialAttack", true);
		SceneGame.Set(monster, "m_specialAttack", new AttackData());
		SceneGame.Set(monster, "m_specialAttackChargeTime", 1f);
		Constants.Get.m_tutorialData.m_toolTipSpecialUnusedTime = 2f;
		PlayerData[] others = Enumerable.Range(0, 3).Select(SystemPlayers.GetPlayer).Where(p => !p.IsHero).ToArray();
		int[] shown = new int[3];
		for (int round = 0; round < 3; round++)
		{
			// Both others (the human and the bot) become monsters with a special, which charges and stays unused.
			foreach (PlayerData data in others) Assert.True(SceneGame.Level.SpawnMonster(data.GameObject.GetComponent<Player>(), monster, (Vector2)Root.transform.position));
			// Ready after its 1 s charge, the tip waits for 2 s unused (the unused time is kept over deaths).
			Engine.Run(150);
			if (round == 0) Assert.Equal(0, Tips("Special"));
			Engine.Run(60);
			shown[round] = Tips("Special");
			if (round == 0)
			{
				// The tip follows the human's monster.
				Transform human = others.Single(p => !p.IsBot).GameObject.transform;
				human.position += new Vector3(7f, 3f, 0f);
				Engine.Step();
				Assert.Equal((Vector2)human.position, (Vector2)GameObject.Find("ToolTipSpecial(Clone)").transform.position);
			}
			// Death hides the tip.
			foreach (PlayerData data in others) data.GameObject.GetComponent<Health>().Suicide();
			Engine.Run(90);
			Assert.Equal(0, Tips("Special"));
		}
		Assert.Equal(new[] { 1, 1, 0 }, shown);
		AssertNoScriptErrors();
	}
}
