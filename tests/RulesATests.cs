// Rule tests under jobs 7, 8, 10 and 11: the object pools (recycling, clearing, the 3000 wrap), the fever
// timings in Player, the invincible bus wrecking a car, a wreck spending the full bar and the telolet
// panel's success and failure paths.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telolet;
using UnityEngine;
using Xunit;

public class RulesATests : GameTest
{
	[Fact]
	public void APassedObjectGoesBackToItsPoolAndIsLaidAheadAgainAndReviveClearsEveryActive()
	{
		GameController game = Play();
		Coin last = null;
		Assert.True(Until(() => (last = Actives<Coin>().OrderBy(c => c.transform.position.z).LastOrDefault()) != null, 5));
		Assert.True(Until(() => !last.gameObject.activeSelf, 15));
		Assert.Equal(Global.poolContainer.transform, last.transform.parent);
		Assert.True(Until(() => last.gameObject.activeSelf, 5));
		Assert.Equal(game.objects, last.transform.parent);
		Assert.True(last.transform.position.z > game.player.transform.position.z + 250f);

		Vehicle[] made = Resources.FindObjectsOfTypeAll<Vehicle>().Where(v => v.transform.parent != null).ToArray();
		Assert.NotEmpty(Actives<Vehicle>());
		// What WindowRevive does once the ad is watched (job 13), called directly.
		game.Revive();
		Assert.Empty(Actives<Vehicle>());
		Assert.Empty(Actives<Coin>());
		Assert.Empty(Actives<TeloletArea>());
		Assert.Empty(Actives<Character>());
		Assert.Empty(Actives<Alert>());
		Assert.True(Until(() => Actives<Vehicle>().Length > 1, 5));
		Assert.Subset(new HashSet<Vehicle>(made), new HashSet<Vehicle>(Actives<Vehicle>()));
	}

	[Fact]
	public void ALongRunWrapsZBy3000WithEveryObjectAndKeepsCounting()
	{
		GameController game = Play();
		Player player = game.player;
		// A 3000 drive takes a minute: the bus is moved ahead by hand, and a telolet zone laid at once.
		player.transform.position = new Vector3(0f, 0f, 2850f);
		typeof(GameController).GetField("nextTelolet", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, 0f);
		Assert.True(Until(() => Actives<Vehicle>().Any(v => v.transform.position.z > 3060f) && Actives<Coin>().Any(c => c.transform.position.z > 3060f), 5));
		Assert.True(player.transform.position.z < 2995f);
		Assert.Contains(Actives<TeloletArea>(), a => a.transform.position.z > 3060f);
		Dictionary<ControllableObject, float> ahead = Actives<ControllableObject>().Where(c => c.transform.position.z > 3060f).ToDictionary(c => c, c => c.transform.position.z);
		float time = Time.time;
		Assert.True(Until(() => player.transform.position.z < 100f, 2));
		Run("wait 1");
		float z = player.transform.position.z;
		foreach (KeyValuePair<ControllableObject, float> pair in ahead) {
			Vehicle vehicle = pair.Key as Vehicle;
			Assert.Equal(pair.Value - 3000f + (vehicle != null ? vehicle.velocity.z * (Time.time - time) : 0f), pair.Key.transform.position.z, 1.0);
		}
		Assert.InRange(game.gameResult.score.Decrypt(), 3000f + z - 2f, 3000f + z);
		Assert.Equal(2, game.difficultyLevel);
		float[] roads = Actives<Road>().Select(r => r.transform.position.z).OrderBy(r => r).ToArray();
		Assert.All(roads.Skip(1).Zip(roads, (b, a) => b - a), d => Assert.Equal(20f, d, 2));
		Assert.True(roads.Last() > z + 280f);
	}

	// A zone at the bus whose success fills the bar: two thirds by hand, as two earlier successes leave it.
	void FillTheBar(GameController game)
	{
		Zone(game);
		game.feverBar.Add();
		game.feverBar.Add();
		foreach (int s in Signs(game)) {
			Run("tap OnClick" + s);
		}
		Run("tap HideTutorial");
		Assert.True(game.feverBar.isCompleted);
	}

	[Fact]
	public void FeverNearsAt1833msOfInvincibilityLeftLasts14sAndEndsWith3sOfInvincibility()
	{
		GameController game = Play();
		Player player = game.player;
		FillTheBar(game);
		Assert.True(Until(() => player.willFever, 6));
		float near = Time.time;
		Assert.False(player.fever);
		Assert.True(Until(() => player.fever, 2));
		float fever = Time.time;
		// A car put by hand just ahead of the invincible bus is wrecked by it, and counted once.
		int crashed = game.gameResult.carCrashed.Decrypt();
		Vehicle car = Actives<Vehicle>().First(v => !v.ragdoll);
		car.transform.position = player.transform.position + Vector3.forward * 6f;
		Run("wait 0.5");
		Assert.True(car.ragdoll);
		Assert.Equal(crashed + 1, game.gameResult.carCrashed.Decrypt());
		Assert.True(Until(() => !player.fever, 16));
		float end = Time.time;
		Assert.True(player.isInvincible);
		Assert.True(Until(() => !player.isInvincible, 5));
		Assert.InRange(fever - near, 0.75f, 0.9f);
		Assert.InRange(end - fever, 13.9f, 14.1f);
		Assert.InRange(Time.time - end, 2.9f, 3.1f);
	}

	[Fact]
	public void AWreckWhileTheFullBarWaitsSpendsItAndStartsNoFever()
	{
		GameController game = Play();
		Player player = game.player;
		FillTheBar(game);
		player.Ragdoll();
		Run("wait 1");
		Assert.False(player.fever);
		Assert.False(player.isInvincible);
		Assert.False(player.willFever);
	}

	[Fact]
	public void ATeloletFailsOnceOnAWrongSignOrLeavingTheZoneAndSucceedsOnceOnTheWholeSequence()
	{
		GameController game = Play();
		GameResult result = game.gameResult;
		Zone(game);
		Assert.True(game.player.isInvincible);
		Run("tap OnClick" + (Signs(game)[0] + 1) % 4, "wait 0.5");
		Assert.False(game.panelTelolet.gameObject.activeSelf);
		Assert.Equal(1, result.failedTelolets.Decrypt());
		Assert.Single(log, "Sound: soundTeloletFailed");
		Assert.False(game.player.isInvincible);

		TeloletArea area = Zone(game);
		Run("tap OnClick" + Signs(game)[0]);
		// Leaving the zone: it is moved behind the bus by hand (a 15 s crawl in slow motion).
		area.transform.position -= Vector3.forward * 60f;
		Run("wait 0.5");
		Assert.False(game.panelTelolet.gameObject.activeSelf);
		Assert.True(area.isFinished);
		Assert.Equal(2, result.failedTelolets.Decrypt());
		Assert.Equal(2, log.Count(l => l == "Sound: soundTeloletFailed"));

		Zone(game);
		foreach (int s in Signs(game)) {
			Run("tap OnClick" + s);
		}
		Run("tap HideTutorial", "wait 0.5");
		Assert.Equal(1, result.telolets.Decrypt());
		Assert.Equal(2, result.failedTelolets.Decrypt());
		Assert.Single(log, "Sound: telolet_bus_1");
		Assert.Equal(2, log.Count(l => l == "Sound: soundTeloletFailed"));

		// The finished run logs each count under its own name.
		game.Quit();
		Assert.True(Logged("Analytics: event Telolet / success / 1"));
		Assert.True(Logged("Analytics: event Telolet / failed / 2"));
	}
}
