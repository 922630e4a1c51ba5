// Shared start for the tests: each test runs the game from the start (example/), as the console does, with
// its own folder of saved progress and the log lines kept for reading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Telolet;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	protected readonly List<string> log = new List<string>();
	protected readonly string data = Path.Combine(Path.GetTempPath(), "busgame-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Start();
	}

	// Starts the program on this test's saved progress and waits for the main menu.
	protected void Start()
	{
		EngineHost.log = log.Add;
		UnityEngine.Random.InitState(7);
		Host.Start(data);
		Run("wait 3");
	}

	// Quits (saving progress) and starts again.
	protected void Restart()
	{
		Run("quit");
		Start();
	}

	// Runs typed commands as the console does and returns what they print.
	protected string Run(params string[] commands)
	{
		return string.Join("\n", commands.Select(Host.Run));
	}

	protected bool Logged(string text)
	{
		return log.Any(line => line.Contains(text));
	}

	protected int Coins {
		get { return Global.instance.GetCoin(); }
	}

	// The first object of that type in the loaded scenes, active or not.
	protected static T Get<T>() where T : UnityEngine.Object
	{
		return Resources.FindObjectsOfTypeAll<T>().First();
	}

	// Main menu → shop, closing the welcome window of the first visit.
	protected void Shop()
	{
		Run("tap ChangeMenu1", "wait 1");
		if (Run("screen").Contains("Welcome!")) {
			Run("tap Close");
		}
	}

	// Shop → a race with the first bus, unlocked (free), past the starting lights.
	protected GameController Play()
	{
		Shop();
		Run("tap buttonUnlock", "tap Close", "tap buttonPlay", "wait 6");
		return Get<GameController>();
	}

	public void Dispose()
	{
		EngineHost.log = Console.WriteLine;
		if (Directory.Exists(data)) {
			Directory.Delete(data, true);
		}
	}
}
