using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts the program as the host does, with its own empty data folder.</summary>
public abstract class GameTest : IDisposable
{
	protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		Engine.Reset();
		Backend.Reset();
		ExitGames.Client.Photon.LocalRoomServer.Reset();
		Scenes.Start(false);
	}

	/// <summary>A new start of the program on the same data folder (the servers keep theirs).</summary>
	protected static void Restart()
	{
		Engine.Reset();
		ExitGames.Client.Photon.LocalRoomServer.Reset();
		Scenes.Start(false);
	}

	protected static void Run(params string[] commands)
	{
		foreach (var c in commands) Commands.Execute(c);
	}

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
	}
}
