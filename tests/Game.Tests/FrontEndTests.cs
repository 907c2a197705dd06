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
}
