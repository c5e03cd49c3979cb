using System;
using System.IO;
using UnityEngine;

// Base of the tests that run the game's code on the engine stand-in: each starts from an empty
// scene and an empty save folder.
public abstract class GameTest : IDisposable
{
	protected readonly string dataPath;

	protected GameTest()
	{
		EngineLoop.Reset();
		dataPath = Path.Combine(Path.GetTempPath(), "kart-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Application.persistentDataPath = dataPath;
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		Directory.Delete(dataPath, true);
	}
}
