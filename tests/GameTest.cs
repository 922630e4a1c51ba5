// Shared start for the tests: each test runs the game from the start (example/), as the console does, with
// its own folder of saved progress and the log lines kept for reading.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using Telolet;
using Telolet.UI;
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

	// The active objects of that type in the loaded scenes.
	protected static T[] Actives<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectsOfType<T>();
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

	// Wrecks the bus and waits for the wreck to settle (about 8 s) and the revive window or the results to
	// follow. No solver here to roll the bus over: it is turned upside down by hand, which the game's own
	// Player.Update turns into a wreck.
	protected void Crash()
	{
		Get<GameController>().player.transform.rotation = Quaternion.Euler(0, 0, 180);
		Run("wait 12");
	}

	// Runs the game 0.05 s at a time until the condition holds (true) or the seconds run out (false).
	protected bool Until(Func<bool> condition, float seconds)
	{
		for (float t = 0f; t < seconds; t += 0.05f) {
			if (condition()) {
				return true;
			}
			Run("wait 0.05");
		}
		return condition();
	}

	// A telolet zone at the bus at once (test shortcut): zeroes the game's countdown to the next zone,
	// then moves the zone it lays ~300 ahead back onto the bus.
	protected TeloletArea Zone(GameController game)
	{
		typeof(GameController).GetField("nextTelolet", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, 0f);
		TeloletArea area = null;
		Until(() => (area = UnityEngine.Object.FindObjectsOfType<TeloletArea>().LastOrDefault(a => !a.isFinished)) != null, 2);
		area.transform.position = game.player.transform.position - Vector3.forward;
		Run("wait 0.5");
		return area;
	}

	// The signs the open telolet panel asks for, in order (its private list).
	protected static List<int> Signs(GameController game)
	{
		return new List<int>((List<int>)typeof(PanelTelolet).GetField("signs", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.panelTelolet));
	}

	public void Dispose()
	{
		EngineHost.log = Console.WriteLine;
		if (Directory.Exists(data)) {
			Directory.Delete(data, true);
		}
	}
}
