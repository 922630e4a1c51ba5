// One test a job, 13 to 23 (shared/jobs.md), each run from the start through the host's scenes and commands.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using Five.Audio;
using SecPlayerPrefs;
using Telolet;
using Telolet.UI;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// Like the other job tests, these build on GameTest's helpers; most go through Play, Crash and
/// "tap Quit" with waits to reach results.
/// </summary>
public class Jobs13To23Tests : GameTest
{
	[Fact]
	public void Job13_CrashOffersReviveAndTheAdRevives()
	{
		GameController game = Play();
		Crash();
		Assert.True(game.player.ragdoll);
		Assert.True(game.windowRevive.gameObject.activeSelf);

		// The Revive tap shows a rewarded video; once it ends the wreck is undone and the starting
		// lights run again, so the race is not started.
		Run("tap Revive", "wait 0.1");
		Assert.True(Logged("Ad: shows rewardedVideo"));
		Assert.False(game.windowRevive.gameObject.activeSelf);
		Assert.False(game.player.ragdoll);
		Assert.False(game.started);
		Assert.True(game.startingLights.gameObject.activeSelf);
		Run("wait 5");
		Assert.True(game.started);
	}

	[Fact]
	public void Job14_PauseResumeBackgroundAndMute()
	{
		Shop();
		Run("tap buttonUnlock", "tap Close", "tap buttonPlay", "wait 1", "background", "foreground");
		GameController game = Get<GameController>();
		Assert.False(game.isPaused); // still loading

		// The race starts about 6 s after Play, so pausing here pauses a running race; the
		// position read before a 1 s wait must not change.
		Run("wait 5", "tap Pause");
		float z = game.player.transform.position.z;
		Run("wait 1");
		Assert.True(game.isPaused);
		Assert.Equal(z, game.player.transform.position.z);
		// The OnClick tap resumes the race and brings the time scale back to 1.
		Run("tap OnClick", "wait 1");
		Assert.Equal(1f, Time.timeScale);
		Assert.True(game.player.transform.position.z > z);

		// Sending the app to the background during the race pauses it.
		Run("background", "foreground");
		Assert.True(game.isPaused);
		Run("tap OnClick", "tap buttonMute", "wait 0.1");
		Assert.True(AudioManager.instance.IsMute());
		Assert.Contains("buttonUnmute", Run("screen"));
		// Only log lines written after the mute are checked, and the swipes there must log no
		// sound; after the unmute one swipe logs one again.
		int heard = log.Count;
		Run("swipe left", "swipe up", "wait 0.5");
		Assert.DoesNotContain(log.Skip(heard), line => line.Contains("Sound:"));
		Run("tap buttonUnmute", "wait 0.1");
		Assert.False(AudioManager.instance.IsMute());
		heard = log.Count;
		Run("swipe right", "wait 0.5");
		Assert.Contains(log.Skip(heard), line => line.Contains("Sound:"));
	}

	[Fact]
	public void Job15_ResultsCountUpShowRecordsAddCoinsAndPlayAgain()
	{
		SecurePlayerPrefs.SetInt("gameFinished", 5); // this run is the sixth: an interstitial
		GameController game = Play();
		int coins = Coins;
		// Air time for a second (coins every half second): no solver to lift the bus, so it is lifted by hand.
		game.player.transform.position += Vector3.up * 2f;
		Run("wait 1");
		// The bus is set back on the road at x = 0 and the same z, so the crash that follows
		// starts from the road.
		game.player.transform.position = Vector3.forward * game.player.transform.position.z;
		Crash();
		// 2.2 s after Quit the results screen is still counting the score up.
		Run("tap Quit", "wait 2.2");

		GameResult result = Global.instance.GetLastGameResult();
		MenuResult menu = Get<MenuResult>();
		Assert.True(result.coins.Decrypt() > 0);
		Assert.NotEqual(result.score.ToString(), menu.textScore.text); // still counting
		// Tapping the score ends the count and shows the final value at once.
		Run("tap textScore");
		Assert.Equal(result.score.ToString(), menu.textScore.text);
		Assert.True(menu.newScore.gameObject.activeSelf);
		// The run's coins are shown as a plus difference and added to the saved total.
		Assert.Equal("+" + result.coins, menu.diffCoin.text);
		Assert.Equal(coins + result.coins.Decrypt(), Coins);
		Assert.Equal(Coins.ToString(), menu.textTotalCoin.text);
		// The finished-game count set above makes this the sixth run, which shows a video ad.
		Assert.True(Logged("Ad: shows video"));

		Run("tap PlayAgain", "wait 3");
		Assert.Equal("bus_1", Get<GameController>().player.data.id);
	}

	[Fact]
	public void Job16_RateUsAfterTenGamesLikeOpensTheStore()
	{
		SecurePlayerPrefs.SetInt("gameFinished", 9); // this run is the tenth
		Shop();
		// This spends the 200 welcome coins on an engine upgrade before the race.
		Run("tap buttonUnlock", "tap Close", "tap buttonUpgradeEngine", "tap Upgrade", "tap buttonPlay", "wait 6");
		Crash();
		Run("tap Quit", "wait 4");
		Assert.NotNull(Object.FindObjectOfType<WindowRateUs>());

		// Like closes the first window, Rate opens the store page for the app's bundle identifier,
		// and no second window follows.
		Run("tap Like");
		Assert.Null(Object.FindObjectOfType<WindowRateUs>());
		Run("tap Rate");
		Assert.True(Logged("OpenURL: https://play.google.com/store/apps/details?id=" + Application.bundleIdentifier));
		Assert.Null(Object.FindObjectOfType<WindowRateUs2>());
	}

	[Fact]
	public void Job17_StoreListsPricesAPaidPackAddsCoinsFacebookOnce()
	{
		Run("tap ShowIAP");
		// Five products, coin.1 to coin.5, must be listed in that order with their localized
		// prices.
		IEnumerable<string> prices = Enumerable.Range(1, 5).Select(i => "textPrice: " + Global.instance.GetProduct("coin." + i).metadata.localizedPriceString);
		Assert.Equal(prices, Run("screen").Split('\n').Where(l => l.StartsWith("textPrice: ")));

		// The next purchase will receive this receipt for coin.1 with the app's bundle identifier.
		StandInStore.nextReceipt = StandInStore.Receipt("coin.1", Application.bundleIdentifier);
		Run("tap Purchase_coin.1");
		// The start has no coins, so the pack alone gives the 5000.
		Assert.Equal(5000, Coins);
		Assert.Contains("textMessage: You received 5000 coins!", Run("screen"));

		// The Facebook button is tapped twice but rewards once: 5000 + 200 = 5200.
		Run("tap Close", "tap facebook", "tap Close", "tap facebook");
		Assert.Equal(5200, Coins);
		Assert.True(Logged("OpenURL: https://www.facebook.com/"));
	}

	[Fact]
	public void Job18_EachWatchAdsButtonGives200Coins()
	{
		Play();
		Crash();
		Run("tap Quit", "wait 4");
		int coins = Coins;
		// Each of five screens has its own WatchAds button, and each adds the reward, 200 coins.
		Run("tap WatchAds", "wait 0.1", "tap Close");                    // results
		Run("tap ChangeMenu1", "wait 0.1", "tap Next", "tap buttonUnlock"); // bus_2, 500: too few coins
		Run("tap WatchAds", "wait 0.1", "tap Close", "tap Close");       // not-enough-coins window
		Run("tap WatchAds", "wait 0.1", "tap Close", "tap ChangeMenu0"); // shop
		Run("tap WatchAds", "wait 0.1", "tap Close", "tap ShowIAP");     // main menu
		Run("tap WatchAds", "wait 0.1");                                 // IAP window
		Assert.Equal(coins + 5 * Global.WatchVideoReward, Coins);
		Assert.Contains("textMessage: You received 200 coins!", Run("screen"));

		// A skipped video adds nothing.
		Advertisement.nextResult = ShowResult.Skipped;
		Run("tap Close", "tap WatchAds", "wait 0.1");
		Assert.Equal(coins + 5 * Global.WatchVideoReward, Coins);
	}

	[Fact]
	public void Job19_PlayGamesWindowSignOutAndRunReports()
	{
		Assert.True(Logged("PlayGames: signed in"));
		// Disconnect signs the player out and closes the window.
		Run("tap buttonGPGS", "tap ShowLeaderboard", "tap ShowAchievements", "tap Disconnect");
		Assert.True(Logged("PlayGames: shows leaderboard"));
		Assert.True(Logged("PlayGames: shows achievements"));
		Assert.False(Social.localUser.authenticated);
		Assert.Null(Object.FindObjectOfType<WindowGPGS>());

		Run("tap buttonGPGS", "tap Close"); // signs in again, then opens the window
		Assert.True(Social.localUser.authenticated);
		Play();
		Crash();
		Run("tap Quit", "wait 4");
		// The leaderboard gets the run's score, the achievements its counts.
		Assert.True(GooglePlayGames.PlayGamesPlatform.Instance.scores[GPGSIds.leaderboard_high_score] > 0);
		// The log line must be exact: the run's telolet count goes to the telolet achievement as
		// an increment.
		Assert.Contains("PlayGames: increment " + GPGSIds.achievement_pro_telolet + " by " + Global.instance.GetLastGameResult().telolets, log);
		log.Clear();
		Run("tap ShowLeaderboard");
		Assert.True(Logged("PlayGames: shows leaderboard"));
	}

	[Fact]
	public void Job20_BackClosesNewestWindowThenLeavesTheMenu()
	{
		Play();
		Crash();
		// Back on the results screen goes to the shop, and back again goes to the main menu.
		Run("tap Quit", "wait 4", "back");
		Assert.True(Get<MenuShop>().gameObject.activeSelf);
		Run("wait 0.1", "back");
		Assert.True(Get<MenuMain>().gameObject.activeSelf);

		// With an alert open over the store window, back closes only the alert.
		Run("tap ShowIAP", "tap WatchAds", "wait 0.1", "back");
		Assert.Null(Object.FindObjectOfType<WindowAlert>());
		Assert.NotNull(Object.FindObjectOfType<WindowIAP>());
		Run("back");
		Assert.Null(Object.FindObjectOfType<WindowIAP>());
		Assert.False(EngineHost.quit);
		// Back on the main menu with no window open quits the app.
		Run("back");
		Assert.True(EngineHost.quit);
	}

	[Fact]
	public void Job21_ShareSavesAScreenshotAndUnlocksTheShareBus()
	{
		Shop();
		// Sharing saves a screenshot as ss.jpg in the test's data folder with an empty body; the
		// bus is not unlocked straight away.
		Run("tap Next", "tap Next", "tap buttonShareToUnlock", "wait 0.1");
		Assert.True(Logged("Share: body \"\", file " + Path.Combine(data, "ss.jpg")));
		Assert.True(File.Exists(Path.Combine(data, "ss.jpg")));
		Assert.False(Global.instance.IsBusUnlocked("bus_3"));

		// After about a second the share counts and the third bus unlocks.
		Run("wait 1");
		Assert.True(Global.instance.IsBusUnlocked("bus_3"));
		Assert.Contains("textMessage: You unlocked a new bus!", Run("screen"));
	}

	[Fact]
	public void Job22_DraggingSpinsTheBusATapSoundsItsHorn()
	{
		// Dragging 200 spins the display with a negative y angular velocity and sounds nothing; a
		// tap sounds the selected bus's horn.
		Run("drag BusDisplay 200");
		Assert.True(Get<BusDisplay>().display.angularVelocity.y < 0f);
		Assert.False(Logged("Sound: telolet_"));
		Run("tap BusDisplay");
		Assert.True(Logged("Sound: telolet_bus_1"));
	}

	[Fact]
	public void Job23_ProgressSurvivesARestart()
	{
		Shop();
		// Waiting 1.2 s covers the second the share takes before bus_3 unlocks.
		Run("tap Next", "tap Next", "tap buttonShareToUnlock", "wait 1.2", "tap Close"); // bus_3
		// The welcome 200 pays for the engine upgrade; the ad's 200 goes to the total before the
		// race with bus_3.
		Run("tap buttonUpgradeEngine", "tap Upgrade", "tap WatchAds", "wait 0.1", "tap Close", "tap buttonPlay", "wait 6");
		Crash();
		Run("tap Quit", "wait 4");
		int coins = Coins;
		int score = Global.instance.GetRecord("bus_3", Global.RecordType.Score);
		Assert.True(coins > 0 && score > 0);

		// Restarting saves and reloads, so coins, record, upgrade, unlock and selected bus must
		// all come back unchanged.
		Restart();
		Assert.Equal(coins, Coins);
		Assert.Equal(score, Global.instance.GetRecord("bus_3", Global.RecordType.Score));
		Assert.Equal(1, Global.instance.GetUpgrade("bus_3", Global.UpgradeType.Engine));
		Assert.True(Global.instance.IsBusUnlocked("bus_3"));
		Run("tap ChangeMenu1", "wait 0.1");
		Assert.Equal("bus_3", Global.instance.selectedBusId);
		Assert.Equal("Party Bus", Get<MenuShop>().textName.text);
		// The welcome window stays closed after a restart.
		Assert.DoesNotContain("Welcome!", Run("screen"));
	}
}
