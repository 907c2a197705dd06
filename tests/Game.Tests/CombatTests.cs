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

	// J31: an effect despawns itself into the pool at the end of its life; spawning its prefab again
	// reuses it, and OnSpawn starts it afresh (offset applied from the new position, life restarted).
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

	// J31: slow motion from animation events is keyed by the object that started it; the slowest
	// wins, a timed pause stops time for its real seconds, and a modal popup pauses until it goes.
	[Fact]
	public void SlowMotionIsKeyedBySourceAndPausesStopTime()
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

		GameObject popup = SystemMenu.Get.ShowModalPopup(new GameObject("Popup"));
		Assert.True(SystemTime.Paused);
		Engine.Run(2);
		Assert.Equal(0f, Time.timeScale);
		Object.Destroy(popup);
		Engine.Run(2);
		Assert.False(SystemTime.Paused);
		Assert.Equal(0.5f, Time.timeScale);

		effect.SendMessage("AnimSlowMoEnd");
		Assert.Equal(1f, Time.timeScale);
		AssertNoScriptErrors();
	}

	// J31: the title music starts at boot and keeps playing when asked for again; the game music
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

	// J20: a hitbox queues what it touches and deals its damage in the next physics step, once per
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

	// J20: a nullifier between a projectile and its target blocks it: the target behind is spared,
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
}
