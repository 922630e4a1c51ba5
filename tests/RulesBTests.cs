// The rules jobs 3, 4, 13, 15, 16 and 17 rest on, branch by branch: prices and caps, records, unlocks, the
// single revive, when the results ask for a rating, and the purchase answers.
using System;
using GooglePlayGames;
using SecPlayerPrefs;
using Telolet;
using Telolet.UI;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

public class RulesBTests : GameTest
{
	const Global.UpgradeType Engine = Global.UpgradeType.Engine;

	// Results → another run of the first bus, wrecked and quit → results, the score counted up.
	void Again()
	{
		Run("tap PlayAgain", "wait 6");
		Crash();
		Run("tap Quit", "wait 4");
	}

	[Fact]
	public void TheUpgradeToTheCapIsReportedAndTheCapTakesNoCoins()
	{
		Global g = Global.instance; // bus_1: engine 3 of 5, one level bought
		SecurePlayerPrefs.SetInt("upgradeEngine_bus_1", 1);
		g.AddCoin(5000);
		Assert.Equal(Global.UpgradeStatus.Success, g.Upgrade("bus_1", Engine));
		Assert.Equal(4500, Coins);
		Assert.Equal(100.0, PlayGamesPlatform.Instance.progress[GPGSIds.achievement_its_worth_the_wait]);

		Assert.Equal(Global.UpgradeStatus.MaxLevel, g.Upgrade("bus_1", Engine));
		Assert.Equal(4500, Coins);
		Assert.Equal(2, g.GetUpgrade("bus_1", Engine));
	}

	[Fact]
	public void OnlyAHigherValueReplacesARecord()
	{
		Global g = Global.instance;
		Assert.Equal(120, g.SubmitRecord("bus_1", Global.RecordType.Score, 120));
		Assert.Equal(30, g.SubmitRecord("bus_1", Global.RecordType.Score, 150));
		Assert.Equal(0, g.SubmitRecord("bus_1", Global.RecordType.Score, 150));
		Assert.Equal(0, g.SubmitRecord("bus_1", Global.RecordType.Score, 100));
		Assert.Equal(150, g.GetRecord("bus_1", Global.RecordType.Score));
		Assert.Equal(0, g.GetRecord("bus_1", Global.RecordType.Coin));
		Assert.Equal(0, g.GetRecord("bus_2", Global.RecordType.Score));
	}

	[Fact]
	public void UnlockChargesOnceAndReportsOnlyLaterBuses()
	{
		Global g = Global.instance; // bus_2 costs 500
		Assert.Equal(Global.UnlockStatus.Unlocked, g.UnlockBus("bus_1"));
		Assert.False(PlayGamesPlatform.Instance.progress.ContainsKey(GPGSIds.achievement_just_gotta_have_more));

		g.AddCoin(700);
		Assert.Equal(Global.UnlockStatus.Unlocked, g.UnlockBus("bus_2"));
		Assert.Equal(200, Coins);
		Assert.Equal(Global.UnlockStatus.Unlocked, g.UnlockBus("bus_2"));
		Assert.Equal(200, Coins);
		Assert.True(PlayGamesPlatform.Instance.progress.ContainsKey(GPGSIds.achievement_just_gotta_have_more));
	}

	[Fact]
	public void ReviveIsOfferedOnceAndOnlyAFinishedAdRevives()
	{
		GameController game = Play();
		Crash();
		Run("background", "foreground");
		Assert.False(game.isPaused); // no pause over a wreck

		Advertisement.nextResult = ShowResult.Skipped;
		Run("tap Revive", "wait 0.1");
		Assert.True(game.windowRevive.gameObject.activeSelf);
		Assert.True(game.player.ragdoll);
		Assert.True(Logged("Analytics: event Watch Video - Revive / failed"));

		Run("tap Revive", "wait 6");
		Assert.True(game.started);
		Crash(); // the second wreck goes straight to the results
		Run("wait 2");
		Assert.True(Get<MenuResult>().gameObject.activeSelf);
		Assert.NotNull(Global.instance.GetLastGameResult());
	}

	[Fact]
	public void RateUsWaitsForTenGamesAndAnUpgrade()
	{
		SecurePlayerPrefs.SetInt("gameFinished", 9); // this run is the tenth, with no upgrade
		Play();
		Crash();
		Run("tap Quit", "wait 4");
		Assert.Null(UnityEngine.Object.FindObjectOfType<WindowRateUs>());

		Assert.Equal(Global.UpgradeStatus.Success, Global.instance.Upgrade("bus_1", Engine));
		SecurePlayerPrefs.SetInt("gameFinished", 8); // the next is the ninth, upgraded
		Again();
		Assert.Null(UnityEngine.Object.FindObjectOfType<WindowRateUs>());
	}

	[Fact]
	public void RateUsAfterAnAnswer()
	{
		SecurePlayerPrefs.SetInt("gameFinished", 9);
		Play();
		Assert.Equal(Global.UpgradeStatus.Success, Global.instance.Upgrade("bus_1", Engine));
		Crash();
		Run("tap Quit", "wait 4", "tap NotReally", "tap SendMail");
		Assert.True(Logged("OpenURL: mailto:"));
		Again(); // not liked: never asked again
		Assert.Null(UnityEngine.Object.FindObjectOfType<WindowBase>());

		// Liked, and last asked a day ago: asked again, then not again that day.
		int now = unchecked((int)((DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond) & 0xFFFFFFFFL));
		SecurePlayerPrefs.SetInt("rate", 1);
		SecurePlayerPrefs.SetInt("rateTimestamp", now - Global.RateUsLaterDuration - 60);
		Again();
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<WindowRateUs2>());
		Run("tap Close");
		Again();
		Assert.Null(UnityEngine.Object.FindObjectOfType<WindowRateUs2>());
	}

	[Fact]
	public void UnpaidOrRefusedPurchasesGiveNoCoins()
	{
		Run("tap ShowIAP", "tap Purchase_coin.2");
		Assert.Contains("textMessage: Payment declined", Run("screen"));
		Assert.Equal(0, Coins);

		// A receipt the store signed, but for another app.
		StandInStore.nextReceipt = StandInStore.Receipt("coin.1", "com.other.game");
		Run("tap Close", "tap Purchase_coin.1");
		Assert.True(Logged("Analytics: event In App Purchase / coin.1 / failed"));
		Assert.Equal(0, Coins);
		Assert.DoesNotContain("Thank You!", Run("screen"));
	}
}
