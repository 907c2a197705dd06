using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
	[Fact]
	public void AProfileNameAndAKeyBindingSavedByTheSystemsComeBackAfterAFreshBoot()
	{
		Boot();
		SystemPlayers.Get.AssignPlayer(0, eController.Keyboard2);
		SystemPlayers.GetPlayer(0).SetName("Ann");
		// A second keyboard binds its first input (left) to A, held for the bind time.
		SystemInput.Get.StartBinding(eController.Keyboard2);
		Input.SetKey(KeyCode.A, true);
		string text; float ratio;
		for (int i = 0; i < 40; i++)
		{
			SystemInput.Get.UpdateBinding(eController.Keyboard2, false, out text, out ratio);
			Engine.Step();
		}
		Input.SetKey(KeyCode.A, false);
		SystemPlayers.Get.OnPlayersConfirmed();

		Engine.Reset();
		Boot();
		Assert.Equal("Ann", SystemPlayers.Get.GetProfileNameForInput(eController.Keyboard2));
		Input.SetKey(KeyCode.A, true);
		Engine.Step();
		Assert.True(SystemInput.InputState(eInput.Left, eController.Keyboard2));
		AssertNoScriptErrors();
	}

	[Fact]
	public void ASaveOlderThanTheRequiredVersionIsRefusedAndNothingSyncs()
	{
		SaveHelper save = new SaveHelper();
		save.StartSave(0);
		int count = 1, games = 5; string name = "Old";
		save.Sync("prof", ref count);
		save.Sync("prof0.name", ref name);
		save.Sync("unlocks.games", ref games);
		save.Commit();

		Boot();
		Assert.Null(SystemPlayers.Get.GetProfileNameForInput(eController.Controller1));
		Assert.Equal(0, SystemUnlocks.GetNumGamesPlayed());
		AssertNoScriptErrors();
	}
}
