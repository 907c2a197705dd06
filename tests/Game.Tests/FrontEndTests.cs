using UnityEngine;
using Xunit;
using static FrontEndScene;

public class FrontEndTests : GameTest
{
	// J2: the boot loads the title; state 0 is entered at Start, the splash times out, Action in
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
		AssertNoScriptErrors();
	}

	// J2: Up/Down move the selection and stop at the ends; each item's message reaches the owner:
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
		Press(KeyCode.DownArrow);
		Press(KeyCode.DownArrow);
		Assert.Equal(3, TitleMenu.GetSelectedId());
		Assert.False(Engine.HasQuit);
		Press(KeyCode.Return);
		Engine.Run(20);
		Assert.True(Engine.HasQuit);
		AssertNoScriptErrors();
	}

	// J2: Alt also leaves TitleIntro, to "MenuIntro" where the scene has no "TitleLoop"; once the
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

	// J2/J12: idling in the loop past the attract delay starts attract mode once: four bots and
	// the game scene.
	[Fact]
	public void IdleTitleLoopStartsAttractMode()
	{
		RegisterTitle();
		Boot();
		SetDeity();
		ToTitleLoop();
		Engine.Run(590);
		Assert.False(SystemMenu.GetAttractMode());
		Engine.Run(20);
		Assert.True(SystemMenu.GetAttractMode());
		Assert.Equal("SceneGame", Application.loadedLevelName);
		Assert.Equal(4, SystemPlayers.GetActivePlayers());
		Assert.Equal(0, SystemPlayers.GetNumHumanPlayers());
		AssertNoScriptErrors();
	}
}
