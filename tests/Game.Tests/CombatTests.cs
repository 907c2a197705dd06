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
}
