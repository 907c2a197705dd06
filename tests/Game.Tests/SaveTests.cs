/*
 * Checks that SaveHelper's saves come back intact and that it recovers when stored saves can't be
 * read. The first test saves one value of each supported kind under version 3, commits, then reads
 * them back through a new helper into emptied locals and compares. The second test overwrites the
 * stored copies with junk and checks that SaveStrategyFile refuses such a file with a logged
 * reason. It then checks that a helper loading version 7 gets its values from PlayerPrefs. Test
 * parallelisation is off for the whole assembly.
 */
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SaveTests : GameTest
{
	[Fact]
	public void EveryKindOfValueComesBackFromANewHelper()
	{
		// Four scalar kinds and their four array kinds: bool, int, float and string.
		bool flag = true; int number = 42; float ratio = 0.25f; string name = "Ann";
		bool[] flags = { true, false, true }; int[] numbers = { 3, -1 }; float[] ratios = { 1.5f }; string[] names = { "a", "b" };

		SaveHelper save = new SaveHelper();
		// The version given here is the one GetVersion reports after loading.
		save.StartSave(3);
		// Sync takes each value by ref. Whether it stores the value or fills it in is set by the
		// StartSave or StartLoad call before it, so the load below must use the same keys.
		save.Sync("flag", ref flag); save.Sync("number", ref number); save.Sync("ratio", ref ratio); save.Sync("name", ref name);
		save.Sync("flags", ref flags); save.Sync("numbers", ref numbers); save.Sync("ratios", ref ratios); save.Sync("names", ref names);
		save.Commit();

		// Each target starts at a value unlike the saved one, so a passing assert shows Sync
		// filled it in.
		bool flag2 = false; int number2 = 0; float ratio2 = 0; string name2 = null;
		bool[] flags2 = null; int[] numbers2 = null; float[] ratios2 = null; string[] names2 = null;
		SaveHelper load = new SaveHelper();
		Assert.True(load.StartLoad(3));
		load.Sync("flag", ref flag2); load.Sync("number", ref number2); load.Sync("ratio", ref ratio2); load.Sync("name", ref name2);
		load.Sync("flags", ref flags2); load.Sync("numbers", ref numbers2); load.Sync("ratios", ref ratios2); load.Sync("names", ref names2);
		load.Commit();

		Assert.Equal(3, load.GetVersion());
		Assert.True(flag2); Assert.Equal(42, number2); Assert.Equal(0.25f, ratio2); Assert.Equal("Ann", name2);
		// xUnit compares arrays element by element, so freshly loaded arrays with the same
		// contents pass.
		Assert.Equal(flags, flags2); Assert.Equal(numbers, numbers2); Assert.Equal(ratios, ratios2); Assert.Equal(names, names2);
	}

	[Fact]
	public void DamagedSaveFileIsRefusedWithAReasonAndTheHelperFallsBack()
	{
		// A save made through the helper, then damaged where it was kept.
		SaveHelper save = new SaveHelper();
		save.StartSave(7);
		save.Commit();
		byte[] damaged = { 1, 2, 3, 4, 5, 6, 7, 8 };
		// Every file in the SteamRemoteStorage folder gets the same eight bytes.
		foreach (string path in Directory.GetFiles("SteamRemoteStorage")) File.WriteAllBytes(path, damaged);

		File.WriteAllBytes("damaged.sav", damaged);
		// Points a file strategy at the damaged copy and loads it directly.
		SaveStrategyFile file = new SaveStrategyFile();
		file.SetPath("damaged.sav");
		Assert.False(file.Load());
		Assert.StartsWith("Load failed:", file.GetLog());

		// Neither the remote copy nor a file can be read, so the helper reads PlayerPrefs instead.
		UnityEngine.PlayerPrefs.SetInt("ver", 7);
		// "ver" is set to the same 7 that StartLoad is given below.
		UnityEngine.PlayerPrefs.SetInt("score", 99);
		int score = 0;
		SaveHelper load = new SaveHelper();
		Assert.True(load.StartLoad(7));
		load.Sync("score", ref score);
		Assert.Equal(99, score);
		// Clears PlayerPrefs so later tests don't see these keys.
		UnityEngine.PlayerPrefs.DeleteAll();
	}
}
