using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the program as the host does, with its own empty data folder, in a process of
/// its own: the game keeps state in statics that only a new process starts afresh.
/// </summary>
public abstract class GameTest : IDisposable
{
	const string ChildVariable = "GAME_TEST_PROCESS";

	static bool InChild { get { return Environment.GetEnvironmentVariable(ChildVariable) != null; } }

	protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		if (!InChild) return;
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		Scenes.Start(false);
	}

	/// <summary>
	/// False in the test runner, after running the calling test in a process of its own and
	/// failing as it failed; true in that process, where the test goes on.
	/// </summary>
	protected bool OwnProcess([CallerMemberName] string test = null)
	{
		if (InChild) return true;
		var start = new ProcessStartInfo("dotnet", "\"" + typeof(GameTest).Assembly.Location + "\" " + GetType().FullName + " " + test) {
			RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
		};
		start.Environment[ChildVariable] = "1";
		using (var child = Process.Start(start)) {
			var output = child.StandardOutput.ReadToEndAsync();
			var error = child.StandardError.ReadToEnd();
			child.WaitForExit();
			if (child.ExitCode != 0) throw new Xunit.Sdk.XunitException(error + "\n--- last output ---\n" + Tail(output.Result));
		}
		return false;
	}

	static string Tail(string text)
	{
		var lines = text.Split('\n');
		return string.Join("\n", lines, Math.Max(0, lines.Length - 30), Math.Min(30, lines.Length));
	}

	/// <summary>Runs the host's commands, as the start's standard input would.</summary>
	protected static void Run(params string[] commands)
	{
		foreach (var c in commands) Commands.Execute(c);
	}

	/// <summary>
	/// A new start of the program, in a process of its own, on the same data folder: runs the
	/// host's commands and returns what it printed.
	/// </summary>
	protected string RunProgram(params string[] commands)
	{
		var start = new ProcessStartInfo("dotnet", "\"" + typeof(Program).Assembly.Location + "\"") {
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
		};
		start.Environment["GAME_DATA_DIR"] = DataDir;
		using (var program = Process.Start(start)) {
			program.StandardInput.Write(string.Join("\n", commands) + "\n");
			program.StandardInput.Close();
			var output = program.StandardOutput.ReadToEnd();
			program.WaitForExit();
			return output;
		}
	}

	public void Dispose()
	{
		if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
	}
}

/// <summary>The test process's entry: runs one test (class and method named) and exits 1 if it fails.</summary>
public static class TestProcess
{
	public static int Main(string[] args)
	{
		var type = typeof(TestProcess).Assembly.GetType(args[0]);
		var test = (IDisposable)Activator.CreateInstance(type);
		try {
			type.GetMethod(args[1]).Invoke(test, null);
			return 0;
		} catch (TargetInvocationException e) {
			Console.Error.WriteLine(e.InnerException);
			return 1;
		} finally {
			test.Dispose();
		}
	}
}
