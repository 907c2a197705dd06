/*
 * Writes a version-0 save holding a profile count, a profile name and a games-played count, then
 * boots and expects none of them loaded: no profile name for the first controller, zero games, and
 * no script errors.
 */
using UnityEngine;
using Xunit;

public class BootTests : GameTest
{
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
