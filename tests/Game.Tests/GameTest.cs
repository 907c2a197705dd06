using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Each test runs in a fresh world and an empty working folder (where the save, PlayerPrefs and
/// the Steam stand-in keep their files). Boot() starts the program as Program does.
/// </summary>
public abstract class GameTest : IDisposable
{
	readonly string m_previous = Environment.CurrentDirectory;
	readonly string m_folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Directory.CreateDirectory(m_folder);
		Environment.CurrentDirectory = m_folder;
		Engine.Reset();
		UnityEngine.Random.seed = 1;
	}

	public virtual void Dispose()
	{
		Engine.Reset();
		Environment.CurrentDirectory = m_previous;
		Directory.Delete(m_folder, true);
	}

	/// <summary>
	/// Boots the systems and runs until the title scene has been asked for.
	/// </summary>
	protected static GameObject Boot()
	{
		GameObject systems = Program.Boot();
		Engine.Run(3);
		return systems;
	}

	/// <summary>
	/// Fails with the first exception a script threw, which the engine logs and passes over.
	/// </summary>
	protected static void AssertNoScriptErrors()
	{
		if (Engine.Exceptions.Count > 0) throw new Exception("A script threw", Engine.Exceptions[0]);
	}
}
