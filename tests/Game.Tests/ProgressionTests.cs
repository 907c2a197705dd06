using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// J23-J26: XP and god statues, favour/gold and the store, pickups and powerups, portal and boss.
/// </summary>
public class ProgressionTests : GameTest
{
	// The balance set the game reads now (the band SystemBalance picked for the player count).
	static SystemBalance.BalanceData Balance()
	{
		object sets = typeof(SystemBalance).GetField("m_balance", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(SystemBalance.Get);
		return ((SystemBalance.BalanceData[])sets)[SystemBalance.Index];
	}

	static PlayerModifier Mod(PlayerModifier.eType type, float value, ValueModifier.eModifierType how = ValueModifier.eModifierType.Multiply)
	{
		return new PlayerModifier() { m_modify = type, m_value = value, m_type = how };
	}

	// A powerup prefab with its stack type and modifiers, as the editor's data holds it.
	static Powerup PowerupPrefab(string name, Powerup.eStackType stack, params PlayerModifier[] mods)
	{
		Powerup powerup = null;
		Engine.Build(() =>
		{
			GameObject go = new GameObject(name);
			powerup = go.AddComponent<Powerup>();
			Program.SetField(powerup, "m_stackType", stack);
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
		balance.m_xpCurve = new AnimationCurve(new Keyframe(1, 1), new Keyframe(2, 2), new Keyframe(3, 3));
		balance.m_xpPerMonsterKilled = 1;
		balance.m_xpPerHeroKilled = 2;
		balance.m_favourPerKill = 4;
		balance.m_heroLevelUpgrades = new eHeroUpgradeType[] { eHeroUpgradeType.None, eHeroUpgradeType.Strength };
		Constants.Get.m_heroUpgradeTypes = new Constants.HeroUpgradeType[] { new Constants.HeroUpgradeType(),
			new Constants.HeroUpgradeType() { m_modifiers = new PlayerModifier[] { Mod(PlayerModifier.eType.HeroDamage, 2f) } } };

		PlayerData hero = SystemPlayers.GetPlayer(0), monster = SystemPlayers.GetPlayer(1), other = SystemPlayers.GetPlayer(2);
		hero.OnGameObjectAssigned(null, true, true);

		hero.OnKilledPlayer(monster);	// 1 XP reaches level 2, whose upgrade doubles the damage
		Assert.Equal(2f, hero.Level);
		Assert.Equal(0f, hero.XP);
		Assert.Equal(1f, hero.LevelTokens);
		Assert.Equal(2f, hero.GameData.Modify(PlayerModifier.eType.HeroDamage, 1f));

		balance.m_xpPerMonsterKilled = 5;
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
		Assert.Equal(1, player.GameData.GetPowerupCount());
		Assert.Equal(2f, player.GameData.Modify(PlayerModifier.eType.HeroSpeed, 1f));

		stack.Collect(player);
		stack.Collect(player);
		Assert.Equal(3, player.GameData.GetPowerupCount());
		Assert.Equal(9f, player.GameData.Modify(PlayerModifier.eType.HeroDamage, 1f));

		Assert.Null(spellA.Collect(player));
		Assert.Same(spellA, spellB.Collect(player));	// the replaced spell is handed back, its modifiers gone
		Assert.Same(spellB, player.GameData.GetPowerupSwappablePrefab());
		Assert.Equal(1f, player.GameData.Modify(PlayerModifier.eType.TrapDamage, 1f));
		Assert.Equal(7f, player.GameData.Modify(PlayerModifier.eType.PowerupDamage, 1f));
		Assert.Equal(3, player.GameData.GetPowerupCount());
		AssertNoScriptErrors();
	}
	// A prop with the AnimStateMachine states the editor gives it.
	static T PropWithStates<T>(params string[] states) where T : Prop
	{
		T prop = null;
		Engine.Build(() =>
		{
			GameObject go = new GameObject(typeof(T).Name);
			AnimStateMachine machine = go.AddComponent<AnimStateMachine>();
			foreach (string state in states) machine.m_states.Add(new AnimState() { m_name = state });
			prop = go.AddComponent<T>();
		});
		return prop;
	}

	// The body a player acts through (Player.Update hands it to the prop it stands by).
	static Player Body(PlayerData data)
	{
		Player player = null;
		Engine.Build(() =>
		{
			GameObject go = new GameObject("Body");
			go.AddComponent<Rigidbody>();
			player = go.AddComponent<Player>();
			Program.SetField(player, "m_playerData", data);
		});
		return player;
	}

	[Fact]
	public void GodStatueSpendsOneLevelTokenPerUpgradeOnlyForTheHero()
	{
		Boot();
		Balance().m_xpCurve = new AnimationCurve(new Keyframe(1, 1), new Keyframe(10, 1));
		PlayerData heroData = SystemPlayers.GetPlayer(0), monsterData = SystemPlayers.GetPlayer(1);
		heroData.OnGameObjectAssigned(null, true, true);
		for (int i = 0; i < 3; i++) heroData.OnCollectXP(1f);
		Assert.Equal(3f, heroData.LevelTokens);
		PropGodStatue statue = PropWithStates<PropGodStatue>("Inactive", "Activate", "Active", "ActiveInRange", "Deactivate");
		Program.SetField(statue, "m_godType", PropGodStatue.eGod.Strength);
		Player hero = Body(heroData), monster = Body(monsterData);
		Engine.Run(2);

		Assert.False(statue.OnAction(hero, true));	// the alt button does nothing
		Assert.False(statue.OnAction(monster, false));	// nor does a monster
		Assert.True(statue.OnAction(hero, false));
		Assert.True(statue.OnAction(hero, false));
		Assert.Equal(1f, heroData.GameData.Modify(PlayerModifier.eType.HeroDamage, 1f));
		Assert.True(statue.OnAction(hero, false));	// every third strength point adds x1.25 damage
		Assert.Equal(1.25f, heroData.GameData.Modify(PlayerModifier.eType.HeroDamage, 1f));
		Assert.Equal(0f, heroData.LevelTokens);
		Assert.False(statue.OnAction(hero, false));	// no token left
		Assert.Equal(3f, heroData.StatsGame.GetStat(PlayerStats.eStat.HeroStrength));
		AssertNoScriptErrors();
	}
}
