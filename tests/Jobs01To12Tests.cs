// One test a job (jobs 1–12 of shared/jobs.md), each run from the start through the host's scenes
// and typed commands, reading the game's own state, screen and log.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Example;
using Telolet;
using Telolet.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The GameTest constructor has already started the game on an empty temporary folder and waited 3
/// s for the main menu, so each test begins there with no coins and no unlocked bus.
/// </summary>
public class Jobs01To12Tests : GameTest
{
	/// <summary>
	/// The array is split into lines so that Assert.Contains on it needs an exact line such as
	/// "textCoin: 120", where Contains on the joined string would also accept a longer line.
	/// </summary>
	string[] Screen()
	{
		return Run("screen").Split('\n');
	}

	[Fact]
	public void Job01_StartUpFadesTheLoaderInLoadsTheMenuAndFadesOut()
	{
		// Quitting saves the 120 coins. Host.Start is called directly rather than through Restart
		// so the test can look at the first 0.3 s, before the 3 s wait that Start adds. The log is
		// cleared so that Logged only sees this second start.
		Global.instance.AddCoin(120);
		Run("quit");
		log.Clear();
		Host.Start(data);
		// At 0.3 s the loader is shown and partly faded in, and the menu scene is not loaded yet.
		Run("wait 0.3");
		Assert.True(SceneLoader.instance.gameObject.activeSelf);
		Assert.InRange(SceneLoader.instance.canvasGroup.alpha, 0.2f, 0.9f);
		Assert.Null(UnityEngine.Object.FindObjectOfType<MenuMain>());
		// At 0.9 s the menu is loaded behind a fully opaque loader; 2 s later the loader has faded
		// to 0 and been switched off.
		Run("wait 0.6");
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<MenuMain>());
		Assert.Equal(1f, SceneLoader.instance.canvasGroup.alpha);
		Run("wait 2");
		Assert.False(SceneLoader.instance.gameObject.activeSelf);
		Assert.Equal(0f, SceneLoader.instance.canvasGroup.alpha);
		Assert.True(Logged("Sound: bgm_menu"));
		// The screen shows the coins saved before the quit, and 120 shows the fresh start held
		// none.
		Assert.Contains("textCoin: 120", Screen());
	}

	[Fact]
	public void Job02_ShopShowsEachBusAndWelcomesOnce()
	{
		// The records are saved before the shop opens, so its first drawing of bus_1 reads them.
		Global.instance.SubmitRecord("bus_1", Global.RecordType.Telolet, 3);
		Global.instance.SubmitRecord("bus_1", Global.RecordType.AirTime, 2350);
		Run("tap ChangeMenu1", "wait 1");
		Assert.Contains("textTitle: Welcome!", Screen());
		// The start has no coins (see Job01), so the first visit's welcome is what gives these
		// 200.
		Assert.Equal(200, Coins);
		Run("tap Close");
		string[] screen = Screen();
		Assert.Contains("textName: Classic", screen);
		Assert.Contains("textTelolet: 3", screen);
		// The air time record of 2350 is shown divided by 1000 with an "s" suffix.
		Assert.Contains("textAirTime: 2.35s", screen);
		Assert.Contains("buttonUnlock", screen);
		// The engine bar of the unupgraded first bus is 3 of 20 steps, which is 0.15; Job04 sees
		// one upgrade raise it to 4/20.
		Assert.Equal(3 / 20f, Get<MenuShop>().barEngine.value);
		// Unlocking the first bus is free: Job04 spends its whole 200 on the first upgrade after
		// this same step.
		Run("tap buttonUnlock", "tap Close");
		screen = Screen();
		Assert.Contains("buttonPlay", screen);
		Assert.Contains("buttonShare", screen);
		Assert.DoesNotContain("buttonUnlock", screen);

		Run("tap Next");
		screen = Screen();
		Assert.Contains("textName: Double Decker", screen);
		Assert.Contains("buttonUnlock", screen);
		// The second bus costs 500, which the 200 welcome coins cannot pay, so Play is hidden
		// until it is unlocked.
		Assert.Contains("buttonUnlockPrice: 500", screen);
		Assert.DoesNotContain("buttonPlay", screen);
		// Unity's Color times a float scales all four channels, alpha included, so a locked bus is
		// drawn as (0.18, 0.04, 0.04, 0.2).
		Assert.Equal(new Color(0.9f, 0.2f, 0.2f) * 0.2f, Get<BusDisplay>().display.GetComponentInChildren<MeshRenderer>().material.color);
		// The third bus is unlocked by sharing, not by coins (see Job21).
		Run("tap Next");
		Assert.Contains("buttonShareToUnlock", Screen());
		// Next from the third and last bus wraps to the first, and Previous from the first wraps
		// back to the third.
		Run("tap Next");
		Assert.Contains("textName: Classic", Screen());
		Run("tap Previous");
		Assert.Contains("textName: Party Bus", Screen());
		// A carousel of two of the three buses wraps round those two.
		Global.instance.shopData.busList = new[] { "bus_1", "bus_2" };
		Run("tap Next", "tap Previous");
		Assert.Contains("textName: Double Decker", Screen());

		// After a restart the welcome window does not return and the coins stay at 200, so the
		// welcome is given once and saved.
		Restart();
		Run("tap ChangeMenu1", "wait 1");
		Assert.DoesNotContain("textTitle: Welcome!", Screen());
		Assert.Equal(200, Coins);
	}

	[Fact]
	public void Job03_UnlockTakesTheCoinsOrAsksForMore()
	{
		Shop();
		// With 200 coins and a price of 500, the not-enough-coins window opens and nothing is
		// spent or unlocked.
		Run("tap Next", "tap buttonUnlock");
		Assert.Single(Actives<WindowNotEnoughCoins>());
		Assert.Equal(200, Coins);
		Assert.False(Global.instance.IsBusUnlocked("bus_2"));
		Run("tap Close");
		// 200 + 400 = 600, and the unlock costs 500, leaving 100.
		Global.instance.AddCoin(400);
		Run("tap buttonUnlock");
		Assert.Equal(100, Coins);
		Assert.True(Global.instance.IsBusUnlocked("bus_2"));
		Assert.Contains("textTitle: Unlock Bus", Screen());
		Assert.True(Logged("Sound: soundUnlock"));
		Assert.True(Logged("Analytics: event Unlock Bus / bus_2"));
	}

	[Fact]
	public void Job04_UpgradePricesRiseAndTheButtonHidesAtTheMaximum()
	{
		Shop();
		Run("tap buttonUnlock", "tap Close", "tap buttonUpgradeEngine");
		// The first engine upgrade costs 200, exactly the welcome coins, so afterwards 0 is left.
		Assert.Contains("textPrice: 200 coins", Screen());
		Run("tap Upgrade", "wait 0.1");
		Assert.Equal(0, Coins);
		Assert.Equal(4 / 20f, Get<MenuShop>().barEngine.value);
		Assert.True(Logged("Analytics: event Upgrade / bus_1 / Engine / 200"));
		Run("tap buttonUpgradeEngine");
		// The second upgrade costs 500. The failed attempt leaves the level at 1 and shows the
		// same window as a failed unlock.
		Assert.Contains("textPrice: 500 coins", Screen());
		Run("tap Upgrade");
		Assert.Single(Actives<WindowNotEnoughCoins>());
		Assert.Equal(1, Global.instance.GetUpgrade("bus_1", Global.UpgradeType.Engine));
		Run("tap Close");
		// After 500 is added and spent on the second upgrade, the engine button is gone while
		// steering, a separate upgrade, still shows.
		Global.instance.AddCoin(500);
		Run("tap buttonUpgradeEngine", "tap Upgrade", "wait 0.1");
		Assert.Equal(0, Coins);
		string[] screen = Screen();
		Assert.DoesNotContain("buttonUpgradeEngine", screen);
		Assert.Contains("buttonUpgradeSteering", screen);
	}

	[Fact]
	public void Job05_PlayLoadsTheGameWithTheSelectedBus()
	{
		Shop();
		// 200 + 300 is exactly the 500 that bus_2 costs, so this unlock spends every coin.
		Global.instance.AddCoin(300);
		Run("tap Next", "tap buttonUnlock", "tap Close", "tap buttonPlay", "wait 0.1");
		// 0.1 s after Play the loader covers the switch; 3 s later the game scene is running.
		Assert.True(SceneLoader.instance.gameObject.activeSelf);
		Run("wait 3");
		GameController game = Get<GameController>();
		Assert.Equal("bus_2", game.player.data.id);
		// The chosen bus model is instantiated as the player's last child, and Unity's Instantiate
		// names the copy with a "(Clone)" suffix.
		Assert.Equal("bus_2(Clone)", game.player.transform.GetChild(game.player.transform.childCount - 1).name);
		Assert.True(Logged("Analytics: screen Game"));
	}

	[Fact]
	public void Job06_LightsTurnGreenBeforeSwipesSteer()
	{
		Shop();
		// This waits 3 s rather than Play's 6 s, so the lights can still be watched changing.
		Run("tap buttonUnlock", "tap Close", "tap buttonPlay", "wait 3");
		GameController game = Get<GameController>();
		Image[] lights = game.startingLights.lights;
		// The yellow lights come on one at a time, left first, while the middle one is still off.
		Assert.True(Until(() => lights[0].sprite.name == "yellowOn", 3));
		Assert.Equal("yellowOff", lights[1].sprite.name);
		Assert.True(Until(() => lights[2].sprite.name == "yellowOn", 3));
		Assert.Equal(new[] { "yellowOn", "yellowOn", "yellowOn" }, lights.Select(l => l.sprite.name));
		Assert.False(game.started);
		// A swipe before the start is ignored: x stays 0 to one decimal place.
		Run("swipe right", "wait 0.5");
		Assert.Equal(0f, game.player.transform.position.x, 1);
		Run("wait 0.5");
		Assert.True(game.started);
		Assert.Equal(new[] { "greenOn", "greenOn", "greenOn" }, lights.Select(l => l.sprite.name));
		Assert.True(Logged("Sound: soundGo"));
		// After the start, one swipe moves one lane of 3 to the right; Job09 works out lanes with
		// the same width.
		Run("swipe right", "wait 1");
		Assert.Equal(3f, game.player.transform.position.x, 1);
	}

	[Fact]
	public void Job07_SwipesDriveOnARoadLaidAheadRecycledBehindWithThemesAndBonuses()
	{
		GameController game = Play();
		Player player = game.player;
		// Each reading is compared with the one just before it, so the speed must rise by more
		// than 5 after the up swipe and then fall by more than 5 after the down swipe.
		float speed = player.velocity.z;
		Run("swipe up", "wait 0.5");
		Assert.True(player.velocity.z > speed + 5f);
		speed = player.velocity.z;
		Run("swipe down", "wait 0.5");
		Assert.True(player.velocity.z < speed - 5f);
		Run("swipe left", "wait 1");
		Assert.Equal(-3f, player.transform.position.x, 1);
		float z = player.transform.position.z;
		string[] screen = Screen();
		// The speed text is the body's forward velocity rounded to a whole number.
		Assert.Contains("textSpeed: " + Mathf.RoundToInt(player.body.velocity.z), screen);
		// "textScore: " has 11 characters, so Substring(11) leaves the number, which must lag the
		// bus's z by no more than 2.
		Assert.InRange(int.Parse(screen.Single(l => l.StartsWith("textScore: ")).Substring(11)), z - 2f, z);
		// Road is laid more than 280 ahead and recycled once it is more than 103 behind; trees are
		// recycled once more than 22 behind.
		Assert.Contains(Actives<Road>(), r => r.transform.position.z > z + 280f);
		Assert.DoesNotContain(Actives<Road>(), r => z - r.transform.position.z > 103f);
		Assert.DoesNotContain(Actives<PropTree>(), t => z - t.transform.position.z > 22f);

		// The game picks a theme at random every 10–20 s; the test runs that countdown out by hand until
		// the other theme comes up: the road and props laid next are in it.
		FieldInfo nextTheme = typeof(GameController).GetField("nextTheme", BindingFlags.NonPublic | BindingFlags.Instance);
		// The road furthest ahead carries the newest theme: its id minus the first five
		// characters, matched below against the tree ids "tree_" plus that text.
		System.Func<string> ahead = () => Actives<Road>().OrderBy(r => r.transform.position.z).Last().id.Substring(5);
		string theme = ahead();
		// The countdown is zeroed again on each 0.05 s step, because a fresh random pick may
		// repeat the current theme.
		Assert.True(Until(() => { nextTheme.SetValue(game, 0f); return ahead() != theme; }, 3));
		Assert.True(Until(() => Actives<PropTree>().Any(t => t.id == "tree_" + ahead()), 1));

		// Every 1000 of distance: the bus is moved by hand to just short of 1000 (a 20 s drive).
		int coins = game.gameResult.coins.Decrypt();
		// z = 995 is 5 short of 1000, which the bus covers in the next 0.5 s.
		player.transform.position = new Vector3(player.transform.position.x, 0f, 995f);
		Run("wait 0.5");
		// Crossing 1000 adds 20 coins to the run's coins, which are held encoded and read through
		// Decrypt.
		Assert.Equal(coins + 20, game.gameResult.coins.Decrypt());
		Assert.True(game.panelAction1000pts.gameObject.activeSelf);
		Assert.True(Logged("Sound: soundCoin20"));
	}

	[Fact]
	public void Job08_TrafficAheadAndFastBehindIsRemovedOncePassedAndARammedSlowerCarIsWrecked()
	{
		GameController game = Play();
		Player player = game.player;
		// The alert stands for traffic coming from behind, so once one shows, a faster vehicle
		// behind the bus can be checked.
		Assert.True(Until(() => Actives<Alert>().Length > 0, 10));
		float z = player.transform.position.z;
		Assert.Contains(Actives<Vehicle>(), v => v.transform.position.z < z && v.velocity.z > player.body.velocity.z);
		Assert.Contains(Actives<Vehicle>(), v => v.transform.position.z > z + 100f);
		// No slower vehicle stays more than 6 behind: passed cars are removed.
		Assert.DoesNotContain(Actives<Vehicle>(), v => z - v.transform.position.z > 6f && v.velocity.z < player.velocity.z);

		// A slower car put by hand just ahead in the bus's lane.
		Vehicle car = Actives<Vehicle>().First(v => v.transform.position.z > z + 100f && v.velocity.z < 30f);
		// 6 ahead in the bus's own x, so within 0.5 s the bus hits it from behind.
		car.transform.position = new Vector3(player.transform.position.x, 0f, z + 6f);
		Run("wait 0.5");
		// The car alone is wrecked and counted once; it is switched off within 5 s.
		Assert.True(car.ragdoll);
		Assert.Equal(1, game.gameResult.carCrashed.Decrypt());
		Assert.False(player.ragdoll);
		Assert.True(Until(() => !car.gameObject.activeSelf, 5));
	}

	[Fact]
	public void Job09_DrivingThroughARowOfCoinsCollectsThem()
	{
		GameController game = Play();
		Coin first = null;
		Assert.True(Until(() => (first = Actives<Coin>().OrderBy(c => c.transform.position.z).FirstOrDefault()) != null, 5));
		// A row is the coins in the nearest coin's lane within 60 ahead of it, and there are 3 or
		// 4 of them.
		Coin[] row = Actives<Coin>().Where(c => c.transform.position.x == first.transform.position.x && c.transform.position.z < first.transform.position.z + 60f).ToArray();
		Assert.InRange(row.Length, 3, 4);
		// The bus starts in lane 0 at x = 0, so x / 3 gives the swipes needed: x = -3 is one left,
		// and x = 6 is two right.
		int lane = Mathf.RoundToInt(first.transform.position.x / 3f);
		for (int i = 0; i < Mathf.Abs(lane); i++) {
			Run(lane < 0 ? "swipe left" : "swipe right");
		}
		Assert.True(Until(() => first.collected, 10));
		Assert.Equal(1, game.gameResult.coins.Decrypt());
		Assert.Equal("1", game.textCoin.text);
		Assert.Single(Actives<PopupCoin>());
		// Contains on the log needs this exact line, where Logged accepts any line holding the
		// text.
		Assert.Contains("Sound: soundCoin", log);
		Assert.True(Until(() => row.All(c => c.collected), 2));
		// Each coin adds 1, so once the whole row is collected the count equals its length.
		Assert.Equal(row.Length, game.gameResult.coins.Decrypt());
	}

	[Fact]
	public void Job10_ATeloletZoneSlowsTimeAndItsSignsInOrderSucceedWithTheTutorialOnce()
	{
		GameController game = Play();
		Zone(game);
		// A zone at the bus slows time to below a tenth.
		Assert.True(Time.timeScale < 0.1f);
		List<int> signs = Signs(game);
		Assert.Equal(3, signs.Count);
		// The screen lists the sign objects in the same order as the panel's private list.
		Assert.Equal(signs.Select(s => "sign(Clone): sign" + s), Screen().Where(l => l.StartsWith("sign(Clone)")));
		foreach (int s in signs) {
			Run("tap OnClick" + s);
		}
		Assert.Equal(1, game.gameResult.telolets.Decrypt());
		Assert.False(game.panelTelolet.gameObject.activeSelf);
		Assert.True(Logged("Sound: telolet_bus_1"));
		// The first success opens the tutorial, and while it is open the bus does not move.
		Assert.True(game.windowTutorialTelolet.gameObject.activeSelf);
		float z = game.player.transform.position.z;
		Run("wait 1");
		Assert.Equal(z, game.player.transform.position.z);
		Run("tap HideTutorial", "wait 1");
		Assert.True(game.player.transform.position.z > z + 10f);
		// Traced: one third of 0.87 is 0.29, plus 0.13 gives a fill of 0.42, checked to two
		// decimals.
		Assert.Equal(1 / 3f * 0.87f + 0.13f, game.feverBar.fill.fillAmount, 2);
	}

	[Fact]
	public void Job11_ThreeSuccessesFillTheBarAndAFeverFollows()
	{
		GameController game = Play();
		for (int i = 0; i < 3; i++) {
			Zone(game);
			List<int> signs = Signs(game);
			// Each zone asks for one sign more than the last: 3, 4, then 5.
			Assert.Equal(3 + i, signs.Count);
			foreach (int s in signs) {
				Run("tap OnClick" + s);
			}
			// The tutorial opens on the first success only. HideTutorial is tapped every time and
			// does nothing when no tutorial is open.
			Assert.Equal(i == 0, game.windowTutorialTelolet.gameObject.activeSelf);
			Run("tap HideTutorial", "wait 1");
		}
		Assert.True(Until(() => game.feverBar.fill.fillAmount == 1f, 1));
		// The full bar does not start the fever at once; it can take up to 6 s to come.
		Assert.True(Until(() => game.player.fever, 6));
		Assert.True(game.player.isInvincible);
		Assert.True(game.feverTrail.gameObject.activeSelf);
		Assert.True(Logged("Sound: bgmFever"));
		Run("wait 3");
		// 3 s into the fever the skybox's blue channel has reached the fever sky's, to one
		// decimal.
		Assert.Equal(Global.FeverSkyColor.b, RenderSettings.skybox.color.b, 1);
		float z = game.player.transform.position.z;
		Coin[] fever = Actives<Coin>().Where(c => c.transform.position.z > z + 200f).ToArray();
		// Coins laid more than 200 ahead during the fever sit in at least three lanes.
		Assert.True(fever.Select(c => c.transform.position.x).Distinct().Count() >= 3);
	}

	[Fact]
	public void Job12_AirTimeAndSideWheeliePayACoinEveryHalfSecond()
	{
		GameController game = Play();
		Player player = game.player;
		// No solver here to throw the bus off the road: it is lifted by hand.
		player.transform.position += Vector3.up * 2f;
		// 1.05 s in the air covers two half-second payments, so 2 coins, and the panel's value
		// begins "1.0".
		Run("wait 1.05");
		Assert.True(game.panelActionAirTime.gameObject.activeSelf);
		Assert.Contains(Screen(), l => l.StartsWith("textValue: 1.0"));
		Assert.Equal(2, game.gameResult.coins.Decrypt());
		Assert.Contains("Sound: soundCoin", log);

		// Nor to tip it onto two wheels: it is set down and tilted by hand.
		player.transform.position -= Vector3.up * 2f;
		// A 40° roll about z counts as two wheels without wrecking the bus, unlike the 180° of
		// Crash.
		player.transform.rotation = Quaternion.Euler(0f, 0f, 40f);
		Run("wait 1.05");
		Assert.True(game.panelActionSideWheelie.gameObject.activeSelf);
		Assert.False(game.panelActionAirTime.gameObject.activeSelf);
		// Two more half seconds on two wheels bring the coins to 4, and the air time panel has
		// gone.
		Assert.Equal(4, game.gameResult.coins.Decrypt());
		Assert.False(player.ragdoll);

		// Set upright: each panel hides itself once its duration has passed.
		player.transform.rotation = Quaternion.identity;
		// Waiting 0.1 s past the panel duration is enough for both panels to hide.
		Run("wait " + (Global.PanelActionDuration + 0.1f));
		Assert.False(game.panelActionSideWheelie.gameObject.activeSelf);
		Assert.False(game.panelActionAirTime.gameObject.activeSelf);
	}
}
