using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CombatTests : GameTest
{
	static AudioCue Cue(string name, float length, bool loop = false)
	{
		AudioCue cue = null;
		Engine.Build(() =>
		{
			cue = new GameObject(name).AddComponent<AudioCue>();
			Program.SetField(cue, "m_clip", new AudioClip() { name = name, length = length });
			Program.SetField(cue, "m_loop", loop);
			Engine.Prefab(cue.gameObject);
		});
		return cue;
	}

	// an effect of a prefab the pool lists despawns itself into the pool at the end of its
	// life; spawning its prefab again reuses it, and OnSpawn starts it afresh (offset applied from
	// the new position, life restarted).
	[Fact]
	public void PooledEffectComesBackThroughOnSpawn()
	{
		Boot();
		GameObject prefab = null;
		Engine.Build(() =>
		{
			prefab = new GameObject("Puff");
			Effect effect = prefab.AddComponent<Effect>();
			Program.SetField(effect, "m_destroyAfterTime", 0.5f);
			Program.SetField(effect, "m_offsetX", new MinMaxRange(3f));
			Engine.Prefab(prefab);
		});
		Program.SetField(SystemPool.Get, "m_prefabsPooled", new List<GameObject>() { prefab });

		GameObject first = prefab.Spawn(new Vector3(10, 0, 0));
		Engine.Step();
		Assert.Equal(13f, first.transform.position.x);
		Engine.Run(30);
		Assert.False(first.activeSelf);

		GameObject second = prefab.Spawn(new Vector3(20, 0, 0));
		Assert.Same(first, second);
		Assert.True(second.activeSelf);
		Assert.Equal(23f, second.transform.position.x);
		Engine.Run(20);
		Assert.True(second.activeSelf);
		Engine.Run(15);
		Assert.False(second.activeSelf);
		AssertNoScriptErrors();
	}

	// slow motion from animation events is keyed by the object that started it; the slowest
	// wins, and a timed pause stops time for its real seconds.
	[Fact]
	public void SlowMotionIsKeyedBySourceAndTimedPausesStopTime()
	{
		Boot();
		GameObject effect = null, tags = null;
		Engine.Build(() =>
		{
			effect = new GameObject("Effect");
			effect.AddComponent<Effect>();
			tags = new GameObject("CameraTags");
			tags.AddComponent<CameraTags>();
		});
		Engine.Step();

		effect.SendMessage("AnimSlowMo", 0.5f);
		tags.SendMessage("AnimSlowMo", 0.25f);
		Assert.Equal(0.25f, Time.timeScale);
		tags.SendMessage("AnimSlowMoEnd");
		Assert.Equal(0.5f, Time.timeScale);

		effect.SendMessage("AnimSlowMoPause", 0.1f);
		Assert.Equal(0f, Time.timeScale);
		Engine.Run(10);
		Assert.Equal(0.5f, Time.timeScale);

		effect.SendMessage("AnimSlowMoEnd");
		Assert.Equal(1f, Time.timeScale);
		AssertNoScriptErrors();
	}

	// the title music starts at boot and keeps playing when asked for again; the game music
	// replaces it, fading it out; a sound takes a free source and reuses one that has finished.
	[Fact]
	public void MusicAndSoundsPlayThroughSystemAudio()
	{
		Program.Boot();
		AudioCue title = Cue("Title", 60f, true), game = Cue("Game", 60f, true), hit = Cue("Hit", 0.1f);
		Constants.Get.m_musicTitle = title;
		Constants.Get.m_musicGame = game;
		Engine.Run(3);

		AudioSource music = SystemAudio.Get.GetComponentInChildren<AudioSource>();
		Assert.True(music.isPlaying && music.loop);
		Assert.Equal("Title", music.clip.name);
		SystemMain.PlayMusicTitle();
		Assert.Single(SystemAudio.Get.GetComponentsInChildren<AudioSource>());

		SystemMain.PlayMusic(game, 0.05f);
		AudioSource[] sources = SystemAudio.Get.GetComponentsInChildren<AudioSource>();
		Assert.Equal(2, sources.Length);
		Assert.Equal("Game", sources[1].clip.name);
		Engine.Run(5);
		Assert.False(music.isPlaying);

		AudioSource sound = hit.Play();
		Assert.Same(music, sound);
		Assert.NotSame(sound, hit.Play());
		Engine.Run(10);
		Assert.Same(sound, hit.Play());
		AssertNoScriptErrors();
	}

	static DamageEffect Hitbox(string name, Vector3 at, ContactData contact)
	{
		DamageEffect effect = new GameObject(name).AddComponent<DamageEffect>();
		effect.transform.position = at;
		Program.SetField(effect, "m_damage", 4f);
		effect.m_contactData.Add(contact ?? new ContactData());
		return effect;
	}

	// As an attack spawns its hitbox: the source comes after Awake.
	static void SetSpawner(DamageEffect effect, GameObject owner, bool attached)
	{
		effect.SendMessage("MsgSetSpawner", new DamageSource(null, owner, null, 0, 0, null, attached));
	}

	// A target as a level holds one: Health on the root, its collider on a HitZone child.
	static Health Target(string name, Vector3 at, bool anySource)
	{
		GameObject root = new GameObject(name);
		root.transform.position = at;
		Health health = root.AddComponent<Health>();
		Program.SetField(health, "m_healthMax", 10f);
		Program.SetField(health, "m_spawnInvulnerableTime", 0f);
		Program.SetField(health, "m_allowAnyDamageSource", anySource);
		GameObject zone = new GameObject("HitZone");
		zone.transform.parent = root.transform;
		zone.transform.localPosition = new Vector3(0, 2, 0);
		zone.AddComponent<HitZone>();
		zone.AddComponent<BoxCollider>();
		return health;
	}

	static void Touch(DamageEffect effect, Health target)
	{
		effect.SendMessage("OnTriggerEnter", target.GetComponentInChildren<Collider>());
	}

	// a hitbox queues what it touches and deals its damage in the next physics step, once per
	// activation; between players that are not the hero the balance's friendly multiplier scales it,
	// and a contact that may not hit friends passes them by; the owner is never hit.
	[Fact]
	public void HitboxDamagesOncePerActivationAndFriendlyFireFollowsBalance()
	{
		Boot();
		Program.SetField(SystemBalance.Get, "m_balance", new[] { new SystemBalance.BalanceData() { m_friendlyDamageMultiplier = 0.5f } });
		DamageEffect slash = null, careful = null;
		Health crate = null, friend = null, owner = null;
		Engine.Build(() =>
		{
			owner = Target("Owner", Vector3.zero, true);
			slash = Hitbox("Slash", Vector3.zero, null);
			careful = Hitbox("Careful", Vector3.zero, new ContactData() { m_hitFriendly = false });
			crate = Target("Crate", new Vector3(3, 0, 0), true);
			friend = Target("Friend", new Vector3(3, 0, 0), false);
		});
		SetSpawner(slash, owner.gameObject, true);
		SetSpawner(careful, owner.gameObject, true);
		Engine.Step();

		Touch(slash, crate); Touch(slash, friend); Touch(slash, owner);
		Engine.Step();
		Assert.Equal(6f, crate.GetHealthCurrent());
		Assert.Equal(8f, friend.GetHealthCurrent());
		Assert.Equal(10f, owner.GetHealthCurrent());

		Touch(slash, crate);
		Engine.Step();
		Assert.Equal(6f, crate.GetHealthCurrent());
		slash.AnimDamageOff(); slash.AnimDamageOn();
		Touch(slash, crate);
		Engine.Step();
		Assert.Equal(2f, crate.GetHealthCurrent());

		Touch(careful, friend);
		Engine.Step();
		Assert.Equal(8f, friend.GetHealthCurrent());
		// The hitzone keeps its world offset when its root moves and turns.
		crate.transform.position = new Vector3(20, 0, 0);
		crate.transform.rotation = Quaternion.Euler(0, 0, 180);
		Engine.Step();
		Assert.Equal(new Vector3(20, 2, 0), crate.GetComponentInChildren<HitZone>().transform.position);
		AssertNoScriptErrors();
	}

	// a nullifier between a projectile and its target blocks it: the target behind is spared,
	// one in front is still hit, the blocker spawns its hit effect, and the projectile is gone. A
	// blocker of the same player blocks only if it may nullify its own effects.
	[Fact]
	public void NullifierBlocksProjectilesFromItsSide()
	{
		Boot();
		DamageEffect arrow = null, second = null, shield = null;
		Health near = null, behind = null;
		GameObject spark = null;
		Engine.Build(() =>
		{
			spark = Engine.Prefab(new GameObject("Spark"));
			arrow = Hitbox("Arrow", Vector3.zero, null);
			second = Hitbox("Second", Vector3.zero, null);
			shield = Hitbox("Shield", new Vector3(5, 0, 0), null);
			shield.gameObject.AddComponent<BoxCollider>();
			DamageNullifier nullifier = shield.gameObject.AddComponent<DamageNullifier>();
			Program.SetField(nullifier, "m_spawnOnHit", spark);
			near = Target("Near", new Vector3(3, 0, 0), true);
			behind = Target("Behind", new Vector3(10, 0, 0), true);
		});
		SetSpawner(arrow, null, false);
		SetSpawner(second, null, false);
		SetSpawner(shield, null, true);
		Engine.Step();

		arrow.SendMessage("OnTriggerEnter", shield.GetComponent<Collider>());
		Touch(arrow, near);
		Engine.Step();
		Assert.Equal(6f, near.GetHealthCurrent());
		Assert.Null(GameObject.Find("Spark(Clone)"));

		Program.SetField(shield.GetComponent<DamageNullifier>(), "m_nullifyOwnEffects", true);
		second.SendMessage("OnTriggerEnter", shield.GetComponent<Collider>());
		Touch(second, behind);
		Engine.Step();
		Assert.Equal(10f, behind.GetHealthCurrent());
		Assert.NotNull(GameObject.Find("Spark(Clone)"));
		Assert.True(second == null);
		AssertNoScriptErrors();
	}

	// A floor with a bot as the hero (slot 0) and a human on the keyboard, whose ghost takes a
	// biting monster's body as a spawner gives it. The bite hitbox is pooled and carries a status
	// that stops its victim moving.
	static GameObject Duel(out PlayerData heroData, out PlayerData monsterData, out GameObject prefab)
	{
		prefab = BitingMonster(out heroData, out monsterData);
		GameObject monster = prefab.Spawn(heroData.GameObject.transform.position + new Vector3(-5, 0, 0));
		monster.GetComponent<Player>().InitAsPlayer(monsterData);
		Engine.Run(60);
		return monster;
	}

	static GameObject BitingMonster(out PlayerData heroData, out PlayerData monsterData)
	{
		Program.Boot();
		Engine.Run(3);
		SceneGame.Register();
		SystemPlayers.Get.AssignBot(0);
		SystemPlayers.Get.AssignPlayer(1, eController.Keyboard1);
		Application.LoadLevel("SceneGame");
		SceneGame.RunUntil(() => SceneGame.Level != null && SceneGame.Level.GetMapBuildingComplete() && SceneGame.HeroData != null && SceneGame.HeroData.GameObject != null, 600);
		heroData = SystemPlayers.GetPlayer(0);
		monsterData = SystemPlayers.GetPlayer(1);

		GameObject prefab = null;
		Engine.Build(() =>
		{
			GameObject hitbox = new GameObject("Bite");
			DamageEffect effect = hitbox.AddComponent<DamageEffect>();
			Program.SetField(effect, "m_damage", 4f);
			Status held = new GameObject("Held").AddComponent<Status>();
			held.m_duration = 2f;
			held.m_preventMove = true;
			held.m_damage = 1f;
			held.m_damageRate = 0.5f;
			Program.SetField(effect, "m_status", Engine.Prefab(held.gameObject).GetComponent<Status>());
			effect.m_contactData.Add(new ContactData());
			Program.SetField(hitbox.AddComponent<Effect>(), "m_destroyAfterTime", 0.2f);
			((List<GameObject>)SceneGame.Get(SystemPool.Get, "m_prefabsPooled")).Add(Engine.Prefab(hitbox));
			prefab = Engine.Prefab((GameObject)Object.Instantiate(SceneGame.Monster));
			Player player = prefab.GetComponent<Player>();
			Program.SetField(player, "m_attacks", new List<AttackData>() { new AttackData() { m_animationFront = SceneGame.Clip("Bite", 0.3f, WrapMode.Once), m_cooldown = 0.5f, m_botData = new BotAttackData() { m_rangeOuter = 8f } } });
			Program.SetField(player, "m_attackDamageEffects", new List<DamageEffectData>() { new DamageEffectData() { m_object = hitbox } });
		});
		return prefab;
	}

	// The physics step's trigger-stay calls, which come after the scripts' FixedUpdate.
	internal class Stay : MonoBehaviour
	{
		public GameObject m_player;
		void FixedUpdate() { m_player.SendMessage("OnTriggerStay", GetComponent<Collider>()); }
	}

	// The monster's player presses attack; the clip's event spawns the hitbox, which touches the hero.
	static void Bite(GameObject monster, GameObject hero)
	{
		Input.SetKey(KeyCode.X, true);
		Engine.Step();
		Input.SetKey(KeyCode.X, false);
		Engine.Step();
		monster.SendMessage("AnimAttack", (object)0);
		GameObject.Find("Bite(Clone)").SendMessage("OnTriggerEnter", hero.GetComponent<Collider>());
		Engine.Step();
	}

	// a monster's bite takes the hero's health, holds the hero with its status, knocks the hero
	// away and credits the biter with favour and a hit.
	[Fact]
	public void MonsterBiteHurtsHoldsAndPushesTheHeroAndEarnsFavour()
	{
		PlayerData heroData, monsterData;
		GameObject monster = Duel(out heroData, out monsterData, out _);
		GameObject hero = heroData.GameObject;

		Bite(monster, hero);
		Engine.Step();
		Assert.Equal(11f, hero.GetComponent<Health>().GetHealthCurrent());
		Assert.True(hero.GetComponent<Player>().GetStatusManager().GetPreventMove());
		Assert.True(hero.rigidbody.velocity.x > 0f);
		Assert.Equal(4f, monsterData.StatsLife.GetStat(PlayerStats.eStat.FavourEarned));
		Assert.Equal(1f, monsterData.StatsLife.GetStat(PlayerStats.eStat.HitsHero));
		// Paused, the hold's damage does not tick.
		Time.timeScale = 0f;
		Engine.Run(10);
		Assert.Equal(11f, hero.GetComponent<Health>().GetHealthCurrent());
		Time.timeScale = 1f;
		Assert.True(GameObject.Find("Bite(Clone)").transform.position.x > monster.transform.position.x);
		// Turned to the left, the monster bites on its left.
		Input.SetKey(KeyCode.LeftArrow, true);
		Engine.Run(60);
		Input.SetKey(KeyCode.LeftArrow, false);
		Bite(monster, hero);
		Assert.True(GameObject.Find("Bite(Clone)").transform.position.x < monster.transform.position.x);
		AssertNoScriptErrors();
	}

	// the monster that kills the hero gets the kill and its XP, then, in slow motion and
	// invincible, becomes the hero with the ascend effect on it; the old hero becomes a ghost, who
	// wins the next change the same way from a statue's monster body.
	[Fact]
	public void HeroKillerAscendsAndTheOldHeroBecomesAGhost()
	{
		PlayerData heroData, monsterData;
		GameObject prefab, monster = Duel(out heroData, out monsterData, out prefab);
		GameObject glow = null;
		PropMonsterStatue statue = null;
		foreach (PropSpawner spawner in Object.FindObjectsOfType(typeof(PropSpawner))) Object.Destroy(spawner.gameObject);	// no altar draws the bot ghost
		Engine.Build(() =>
		{
			glow = Engine.Prefab(new GameObject("Glow"));
			GameObject group = Engine.Prefab(new GameObject("Monsters"));
			group.AddComponent<SpawnGroup>().m_items = new List<SpawnItem>() { new SpawnItem() { m_object = prefab } };
			statue = new GameObject("Statue", typeof(BoxCollider)).AddComponent<PropMonsterStatue>();
			Program.SetField(statue, "m_prefabMonsterGroup", group.GetComponent<SpawnGroup>());
			statue.transform.parent = SystemLevel.GetCurrentRoom().transform;
			statue.transform.position = heroData.GameObject.transform.position;
		});
		Program.SetField(SceneGame.Level, "m_heroAscendData", new HeroAscendData() { m_spawnEffect = glow, m_waitTimeEffect = 0.1f, m_waitTimeAscend = 0.1f, m_waitTimeHeroChange = 0.5f, m_waitTimeEnd = 0.5f, m_ascendGameSpeed = 0.5f });
		heroData.GameObject.GetComponent<Health>().ChangeHealth(3f);

		Bite(monster, heroData.GameObject);
		Assert.Equal(1f, monsterData.StatsLife.GetStat(PlayerStats.eStat.KillsHero));
		Assert.Equal(SystemBalance.XPPerHeroKilled, monsterData.XP);
		Engine.Run(15);
		Assert.Equal(0.5f, Time.timeScale);
		Assert.False(monster.GetComponent<Health>().CanDamage(new DamageSource(null, null, heroData)));

		Engine.Run(150);
		Assert.True(monsterData.IsHero);
		Assert.Equal("Hero", monsterData.GameObject.name);
		Assert.Same(monsterData, SystemLevel.GetHeroPlayerData());
		Assert.Same(monsterData.GameObject.transform, GameObject.Find("Glow(Clone)").transform.parent);
		Assert.False(heroData.IsHero);
		Assert.NotNull(heroData.GameObject.GetComponent<Ghost>());
		Assert.Equal(1f, Time.timeScale);

		// The old hero's bot ghost takes a statue of the killer's kind; that body bites the new hero to death.
		statue.gameObject.AddComponent<Stay>().m_player = heroData.GameObject;
		monsterData.GameObject.GetComponent<Health>().ChangeHealth(3f);
		Assert.True(SceneGame.RunUntil(() => heroData.IsAlive && heroData.GameObject.GetComponent<Player>().GetState() == Player.ePlayerState.Attack, 600));
		heroData.GameObject.SendMessage("AnimAttack", (object)0);
		GameObject.Find("Bite(Clone)").SendMessage("OnTriggerEnter", monsterData.GameObject.collider);
		Assert.True(SceneGame.RunUntil(() => heroData.IsHero, 200));
		AssertNoScriptErrors();
	}

	// a ghost over a monster statue in the room takes it with the action button and walks as
	// that monster; killed by the hero, the player's ghost comes back.
	[Fact]
	public void GhostTakesAStatueAndReturnsAsAGhostWhenKilled()
	{
		PlayerData heroData, ghostData;
		GameObject monsterPrefab = BitingMonster(out heroData, out ghostData);
		// Its bite has an angle clip and no front one.
		AttackData bite = ((List<AttackData>)SceneGame.Get(monsterPrefab.GetComponent<Player>(), "m_attacks"))[0];
		bite.m_animAngles.Add(new AnimAngle() { m_animation = bite.m_animationFront, m_angleRange = new MinMaxRange(-360f, 360f) });
		bite.m_animationFront = null;
		GameObject ghost = ghostData.GameObject;
		Room room = SystemLevel.GetCurrentRoom();
		PropMonsterStatue statue = null;
		Engine.Build(() =>
		{
			GameObject group = new GameObject("Monsters");
			group.AddComponent<SpawnGroup>().m_items = new List<SpawnItem>() { new SpawnItem() { m_object = monsterPrefab } };
			statue = new GameObject("Statue").AddComponent<PropMonsterStatue>();
			Program.SetField(statue, "m_prefabMonsterGroup", group.GetComponent<SpawnGroup>());
			statue.gameObject.AddComponent<BoxCollider>();
			statue.gameObject.AddComponent<Stay>().m_player = ghost;
			statue.transform.parent = room.transform;
			statue.transform.position = room.transform.position;
			Engine.Prefab(group);
		});
		Engine.Run(70);
		Input.SetKey(KeyCode.X, true);
		Engine.Step();
		Input.SetKey(KeyCode.X, false);
		Engine.Run(2);
		Assert.True(statue == null);
		Assert.True(ghostData.IsAlive);
		Assert.NotNull(ghostData.GameObject.GetComponent<PlayerMovement>());
		Assert.Null(ghostData.GameObject.GetComponent<Ghost>());
		Assert.Equal(room.transform.position.x, ghostData.GameObject.transform.position.x);

		Engine.Run(40);
		Input.SetKey(KeyCode.X, true);
		Engine.Step();
		Input.SetKey(KeyCode.X, false);
		Assert.Equal(Player.ePlayerState.Attack, ghostData.GameObject.GetComponent<Player>().GetState());
		AssertNoScriptErrors();
		DamageEffect sword = null;
		Engine.Build(() => { sword = Hitbox("Sword", heroData.GameObject.transform.position, null); });
		Program.SetField(sword, "m_damage", 100f);
		sword.SendMessage("MsgSetSpawner", new DamageSource(sword.gameObject, heroData.GameObject, heroData));
		sword.SendMessage("OnTriggerEnter", ghostData.GameObject.GetComponent<Collider>());
		Engine.Step();
		Assert.False(ghostData.IsAlive);
		Assert.Equal(1f, heroData.StatsLife.GetStat(PlayerStats.eStat.KillsMonster));
		GameObject newGhost = ghostData.GameObject;
		Assert.NotNull(newGhost.GetComponent<Ghost>());
		Assert.Equal("Spawn", SceneGame.Get(newGhost.GetComponent<Player>(), "m_state").ToString());
		Engine.Run(100);
		Assert.Equal("Idle", SceneGame.Get(newGhost.GetComponent<Player>(), "m_state").ToString());

		// Killed each time, the ghost comes back at an altar as each of its deity's monsters in turn.
		HashSet<PlayerMonsterData> taken = new HashSet<PlayerMonsterData>();
		for (int i = 0; i < 3; i++)
		{
			GameObject altar = null;
			Engine.Build(() => { altar = (GameObject)Object.Instantiate(SceneGame.PropSpawner, room.transform.position, Quaternion.identity); altar.transform.parent = room.transform; });
			altar.GetComponent<PropSpawner>().Initialise(1);
			altar.AddComponent<BoxCollider>();
			altar.AddComponent<Stay>().m_player = ghostData.GameObject;
			Input.SetKey(KeyCode.X, true);
			Engine.Step();
			Input.SetKey(KeyCode.X, false);
			Engine.Run(40);
			AssertNoScriptErrors();
			Assert.True(ghostData.IsAlive);
			Assert.True(taken.Add(ghostData.GameData.GetMonsterDataCurrent()));
			ghostData.GameObject.GetComponent<Health>().Suicide();
			Assert.True(SceneGame.RunUntil(() => ghostData.GameObject.GetComponent<Player>().GetState() == Player.ePlayerState.Idle, 600));
		}
		AssertNoScriptErrors();
	}
}
