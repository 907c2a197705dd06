using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BotTests : GameTest
{
	// A floor whose hero (slot 0) is a bot with a sword its bot data reaches 8 units with, and
	// human monsters after it.
	static PlayerData BotHeroFloor(int humans = 1)
	{
		Program.Boot();
		Engine.Run(3);
		SceneGame.Register();
		List<AttackData> slash = new List<AttackData>() { new AttackData() { m_animationFront = SceneGame.Clip("Slash", 0.3f, WrapMode.Once), m_cooldown = 0.5f, m_botData = new BotAttackData() { m_rangeInner = 2f, m_rangeOuter = 8f } } };
		Constants.Get.m_startingWeapons.m_items[0].m_object.GetComponent<Weapon>().m_attacks = slash;
		Program.SetField(SceneGame.Hero.GetComponent<Player>(), "m_attacks", slash);
		SystemPlayers.Get.AssignBot(0);
		for (int i = 1; i <= humans; i++) SystemPlayers.Get.AssignPlayer(i, eController.Keyboard1 + i - 1);
		SceneGame.Load();
		return SystemPlayers.GetPlayer(0);
	}

	// a bot hero paths round a pillar in its room to a breakable lock and swings at it (the
	// test moves the body by its velocity, as physics would), in a room with or without top walls.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void BotHeroWalksTheRoomPathToALockAndAttacksIt(bool topWalls)
	{
		PlayerData heroData = BotHeroFloor();
		GameObject hero = heroData.GameObject;
		Room room = SystemLevel.GetCurrentRoom();
		if (!topWalls)
		{
			Object.Destroy(room.m_topWallContainer);
			room.m_topWallContainer = null;
		}
		Vector3 centre = room.transform.position;
		Rect pillar = new Rect(centre.x + 4, centre.y - 4, 4, 8);
		foreach (Pickup pickup in room.GetComponentsInChildren<Pickup>()) Object.Destroy(pickup.gameObject);
		Engine.Build(() =>
		{
			GameObject block = new GameObject("Pillar", typeof(BoxCollider));
			block.layer = 9;
			block.GetComponent<BoxCollider>().size = new Vector3(4, 8, 1);
			block.transform.parent = room.transform;
			block.transform.position = (Vector3)pillar.center;
			Object.Instantiate(SceneGame.Lock, centre + new Vector3(20, 2, 0), Quaternion.identity);
		});
		GameObject.Find("Lock(Clone)").transform.parent = room.transform;
		hero.transform.position = centre + new Vector3(-15, 0, 0);

		float highest = 0f;
		for (int i = 0; i < 600 && hero.GetComponent<Player>().GetState() != Player.ePlayerState.Attack; i++)
		{
			Engine.Step();
			hero.transform.position += hero.rigidbody.velocity * Engine.FrameTime;
			Assert.False(pillar.Contains((Vector2)hero.transform.position));
			highest = Mathf.Max(highest, Mathf.Abs(hero.transform.position.y - centre.y));
		}
		Assert.Equal(Player.ePlayerState.Attack, hero.GetComponent<Player>().GetState());
		Assert.True(highest > 4f);
		Assert.True((hero.transform.position - centre - new Vector3(20, 2, 0)).magnitude < 10f);
		AssertNoScriptErrors();
	}

	// in a fight the bot hero takes the nearest monster as its target, closes in on it and
	// swings once it is in reach.
	[Fact]
	public void BotHeroGoesForTheNearestMonster()
	{
		PlayerData heroData = BotHeroFloor(2);
		GameObject hero = heroData.GameObject;
		Engine.Run(120);
		GameObject far = SceneGame.Monster.Spawn(hero.transform.position + new Vector3(35, 0, 0));
		far.GetComponent<Player>().InitAsPlayer(SystemPlayers.GetPlayer(1));
		GameObject near = SceneGame.Monster.Spawn(hero.transform.position + new Vector3(-25, 0, 0));
		near.GetComponent<Player>().InitAsPlayer(SystemPlayers.GetPlayer(2));
		for (int i = 0; i < 600 && hero.GetComponent<Player>().GetState() != Player.ePlayerState.Attack; i++)
		{
			Engine.Step();
			hero.transform.position += hero.rigidbody.velocity * Engine.FrameTime;
		}
		Assert.Same(near, hero.GetComponent<BotHero>().GetTarget());
		Assert.Equal(Player.ePlayerState.Attack, hero.GetComponent<Player>().GetState());
		Assert.True((hero.transform.position - near.transform.position).magnitude < 10f);
		AssertNoScriptErrors();
	}

	// The physics step's trigger-stay call while the player's body overlaps this prop's trigger; it
	// comes after the scripts' FixedUpdate.
	class Trigger : MonoBehaviour
	{
		public GameObject m_player;
		public float m_radius = 3f;
		void FixedUpdate()
		{
			if (m_player != null && ((Vector2)(m_player.transform.position - transform.position)).magnitude < m_radius)
			{
				m_player.SendMessage("OnTriggerStay", GetComponent<Collider>());
			}
		}
	}

	// a bot ghost makes for a monster statue in its room and takes it: it walks on as that
	// monster, its bot switched on in the monster's body.
	[Fact]
	public void BotGhostTakesAMonsterStatue()
	{
		Program.Boot();
		Engine.Run(3);
		SceneGame.Register();
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard1);
		SystemPlayers.Get.AssignBot(1);
		SceneGame.Load();
		PlayerData ghostData = SystemPlayers.GetPlayer(1);
		Room room = SystemLevel.GetCurrentRoom();
		foreach (PropSpawner spawner in room.GetComponentsInChildren<PropSpawner>()) Object.Destroy(spawner.gameObject);
		PropMonsterStatue statue = null;
		Engine.Build(() =>
		{
			GameObject group = Engine.Prefab(new GameObject("Monsters", typeof(SpawnGroup)));
			group.GetComponent<SpawnGroup>().m_items = new List<SpawnItem>() { new SpawnItem() { m_object = SceneGame.Monster } };
			statue = new GameObject("Statue", typeof(BoxCollider), typeof(Trigger)).AddComponent<PropMonsterStatue>();
			Program.SetField(statue, "m_prefabMonsterGroup", group.GetComponent<SpawnGroup>());
			statue.transform.parent = room.transform;
			statue.transform.position = room.transform.position + new Vector3(20, 0, 0);
		});
		Vector3 at = statue.transform.position;
		for (int i = 0; i < 600 && statue != null; i++)
		{
			GameObject ghost = ghostData.GameObject;
			statue.GetComponent<Trigger>().m_player = ghost;
			Engine.Step();
			if (ghost != null) ghost.transform.position += ghost.rigidbody.velocity * Engine.FrameTime;
		}
		Assert.True(statue == null);
		GameObject monster = ghostData.GameObject;
		Assert.Null(monster.GetComponent<Ghost>());
		Assert.Equal(at.x, monster.transform.position.x);
		Assert.True(monster.GetComponent<BotMonster>().enabled);
		AssertNoScriptErrors();
	}

	// a ghost with ectoplasm for a fodder presses its special: a fodder monster, driven by AI
	// for that ghost's player, comes out at one of its indicators and the ectoplasm is spent.
	[Fact]
	public void GhostSpendsEctoplasmOnAFodder()
	{
		Program.Boot();
		Engine.Run(3);
		SceneGame.Register();
		PlayerSetup setup = ((PlayerSetup[])SceneGame.Get(SystemPlayers.Get, "m_playerSetup"))[1];
		Engine.Build(() => { setup.m_ghostFodderIndicator = Engine.Prefab(new GameObject("FodderIndicator", typeof(exSprite))); });
		setup.m_fodder = SceneGame.Monster;
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard2);
		SystemPlayers.Get.AssignPlayer(1, eController.Keyboard1);
		SceneGame.Load();
		PlayerData ghostData = SystemPlayers.GetPlayer(1);
		Engine.Run(70);
		ghostData.OnEctoplasmCollected(1000f);
		float before = ghostData.Ectoplasm;
		Engine.Step();
		int monsters = SystemLevel.Get.GetMonstersSpawned().Count;

		Input.SetKey(KeyCode.Z, true);
		Engine.Step();
		Input.SetKey(KeyCode.Z, false);
		Engine.Step();
		List<GameObject> spawned = SystemLevel.Get.GetMonstersSpawned();
		Assert.Equal(monsters + 1, spawned.Count);
		Assert.Same(ghostData, SceneGame.Get(spawned[spawned.Count - 1].GetComponent<Player>(), "m_spawner"));
		Assert.Equal(before - SystemBalance.EctoplasmFodderCost, ghostData.Ectoplasm);
		AssertNoScriptErrors();
	}

	// CameraTags' animation events drive the level camera: a zoom on the hero eases it to the
	// offset and size asked for until the zoom ends; a shake jolts it by up to its strength for
	// the time given, then it settles.
	[Fact]
	public void CameraTagsZoomOnTheHeroAndShakeTheLevelCamera()
	{
		SceneGame.Start(1, 0);
		GameObject hero = SceneGame.HeroData.GameObject;
		CameraTags tags = null;
		Engine.Build(() =>
		{
			tags = new GameObject("CameraTags").AddComponent<CameraTags>();
			Program.SetField(tags, "m_zoomParams", new[] { new CameraMain.ZoomParams() { m_position = new Vector2(0, 10), m_zoomOnHero = true, m_size = 20f } });
		});
		Transform camera = SceneGame.Camera.transform;

		tags.SendMessage("AnimZoom", (object)0);
		tags.SendMessage("AnimZoom", (object)5);
		Engine.Run(180);
		Assert.True(((Vector2)(camera.position - hero.transform.position) - new Vector2(0, 10)).magnitude < 0.1f);
		Assert.Equal(20f, SceneGame.Camera.camera.orthographicSize, 1);
		tags.SendMessage("AnimZoomEnd");
		Assert.False(SceneGame.Camera.GetZoomed());

		Engine.Run(180);
		Vector3 still = camera.position;
		tags.SendMessage("AnimShake3", 0.5f);
		float largest = 0f;
		for (int i = 0; i < 30; i++)
		{
			Engine.Step();
			largest = Mathf.Max(largest, (camera.position - still).magnitude);
		}
		Assert.InRange(largest, 1f, 5.7f);
		Engine.Run(5);
		Assert.True((camera.position - still).magnitude < 0.01f);
		AssertNoScriptErrors();
	}
}
