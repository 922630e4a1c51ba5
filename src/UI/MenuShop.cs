/*
 * Runs the bus shop screen. An index into the shop's bus list picks the bus on show, and Previous
 * and Next step through that list with wrap-around. Select refreshes the bus name, its records,
 * the display's lock state and which action buttons appear. UpdateUI also runs every frame from
 * Update, so the upgrade buttons and stat bars follow upgrades bought in other windows without an
 * explicit refresh. Awake has to run before Start so that the first Select shows the bus already
 * chosen. A bus is unlocked either by paying coins through UnlockBus or, for share-to-unlock
 * buses, after ShareCoroutine has saved and shared a screenshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using SecPlayerPrefs;

namespace Telolet.UI
{
	public class MenuShop : MenuBase
	{

		/// <summary>
		/// Position in the shop's bus list, not a bus id. Every method turns it into a bus through
		/// busList and GetBus, so it must stay within the range of that list.
		/// </summary>
		private int selectedIndex;

		public BusDisplay display;

		public Text textName;

		public Bar barEngine;
		public BarMaxLevel barMaxEngine;
		public Button buttonUpgradeEngine;

		public Bar barSteering;
		public BarMaxLevel barMaxSteering;
		public Button buttonUpgradeSteering;

		public Bar barSuspension;
		public BarMaxLevel barMaxSuspension;
		public Button buttonUpgradeSuspension;

		public Bar barChasis;
		public BarMaxLevel barMaxChasis;
		public Button buttonUpgradeChasis;

		public RectTransform columnUpgrade;

		public Text textCoin;
		public Text textTelolet;
		public Text textAirTime;
		public Text textSideWheelie;
		public Text textCarCrashed;

		public Button buttonShare;
		public Button buttonUnlock;
		public Text buttonUnlockPrice;
		public Button buttonPlay;
		public Button buttonShareToUnlock;

		public NativeShare nativeShare;

		public AudioClip soundUnlock;

		public void Previous()
		{
			selectedIndex--;

			// Wraps to the end: with four buses, stepping back from 0 gives -1, which becomes 3.
			if (selectedIndex < 0) {
				selectedIndex = Global.instance.shopData.busList.Length - 1;
			}

			Select(selectedIndex);
		}

		public void Next()
		{
			selectedIndex++;

			// Wraps to the start: with four buses, stepping forward from 3 gives 4, which becomes
			// 0.
			if (selectedIndex >= Global.instance.shopData.busList.Length) {
				selectedIndex = 0;
			}

			Select(selectedIndex);
		}

		void Awake()
		{
			// Finds the list position of the bus chosen in global state. If no entry matches,
			// selectedIndex keeps its default of 0.
			for (int i = 0; i < Global.instance.shopData.busList.Length; i++)
			{
				if (Global.instance.shopData.busList[i] == Global.instance.selectedBusId) {
					selectedIndex = i;
					break;
				}
			}
		}

		// Use this for initialization
		void Start()
		{
			Select(selectedIndex);

			// Runs on first launch only. A missing "welcome" key marks a new player, who gets the
			// welcome window and the new-player coin reward; setting the key afterwards stops this
			// from happening again.
			if (!SecurePlayerPrefs.HasKey("welcome")) {
				WindowManager.instance.ShowWindow("welcome");
				Global.instance.AddCoin(Global.NewPlayerReward);
				SecurePlayerPrefs.SetBool("welcome", true);
			}
		}

		// Update is called once per frame
		void Update()
		{
			// Refreshed every frame so the coin count and upgrade state follow changes made by
			// other windows.
			textCoin.text = Global.instance.GetCoin().ToString();
			UpdateUI();
		}

		void Select(int index)
		{
			// Stored first because UpdateUI reads selectedIndex instead of taking the bus as an
			// argument.
			selectedIndex = index;

			ShopData.Bus bus = Global.instance.shopData.GetBus(Global.instance.shopData.busList[index]);

			textName.text = bus.name;
			UpdateUI();

			display.Select(bus);

			textTelolet.text = Global.instance.GetRecord(bus.id, Global.RecordType.Telolet).ToString();
			// Air time and side-wheelie records are divided by 1000 and shown with two decimals
			// and an "s", so a stored 2345 reads as 2.35s. Telolet and crash counts are shown as
			// they are.
			textAirTime.text = (Global.instance.GetRecord(bus.id, Global.RecordType.AirTime) / 1000f).ToString("F2") + "s";
			textSideWheelie.text = (Global.instance.GetRecord(bus.id, Global.RecordType.SideWheelie) / 1000f).ToString("F2") + "s";
			textCarCrashed.text = Global.instance.GetRecord(bus.id, Global.RecordType.CarCrashed).ToString();

			// All four action buttons are hidden first, so only the branch below decides which
			// ones are visible.
			buttonUnlock.gameObject.SetActive(false);
			buttonShareToUnlock.gameObject.SetActive(false);
			buttonShare.gameObject.SetActive(false);
			buttonPlay.gameObject.SetActive(false);

			bool unlocked = Global.instance.IsBusUnlocked(bus.id);

			// A locked share-to-unlock bus shows the share-to-unlock button and an
			// unlocked-looking display. Any other locked bus shows the buy button and a locked
			// display. An owned bus shows the share and play buttons.
			if (!unlocked) {
				if (bus.shareToUnlock) {
					buttonShareToUnlock.gameObject.SetActive(true);
					display.Unlock();
				}
				else {
					buttonUnlock.gameObject.SetActive(true);
					display.Lock();
				}
			}
			else
			{
				display.Unlock();
				buttonShare.gameObject.SetActive(true);
				buttonPlay.gameObject.SetActive(true);
			}
		}

		private void UpdateUI()
		{
			// Recomputed from the current selection on each call. The upgrade column shows only
			// for an owned bus with at least one stat still below its maximum.
			ShopData.Bus bus = Global.instance.shopData.GetBus(Global.instance.shopData.busList[selectedIndex]);

			bool unlocked = Global.instance.IsBusUnlocked(bus.id);

			buttonUnlockPrice.text = bus.price.ToString();

			// A stat's button shows while the base value plus the purchased upgrade levels is
			// below that stat's maximum for the bus. For example, a base of 3 plus 2 upgrades
			// against a maximum of 5 hides the button.
			buttonUpgradeEngine.gameObject.SetActive(bus.engine + Global.instance.GetUpgrade(bus.id, Global.UpgradeType.Engine) < bus.maxEngine);
			buttonUpgradeSteering.gameObject.SetActive(bus.steering + Global.instance.GetUpgrade(bus.id, Global.UpgradeType.Steering) < bus.maxSteering);
			buttonUpgradeSuspension.gameObject.SetActive(bus.suspension + Global.instance.GetUpgrade(bus.id, Global.UpgradeType.Suspension) < bus.maxSuspension);
			buttonUpgradeChasis.gameObject.SetActive(bus.chasis + Global.instance.GetUpgrade(bus.id, Global.UpgradeType.Chasis) < bus.maxChasis);

			columnUpgrade.gameObject.SetActive(unlocked && (buttonUpgradeEngine.gameObject.activeSelf || buttonUpgradeSteering.gameObject.activeSelf || buttonUpgradeSuspension.gameObject.activeSelf || buttonUpgradeChasis.gameObject.activeSelf));

			// Each bar shows the current level, and its matching max bar shows the ceiling; both
			// are scaled by the global maximum upgrade level.
			barEngine.value = (bus.engine + Global.instance.GetUpgrade(bus.id, Global.UpgradeType.Engine)) / Global.PlayerUpgradeMaxLevel;
			barMaxEngine.value = bus.maxEngine / Global.PlayerUpgradeMaxLevel;
			barSteering.value = (bus.steering + Global.instance.GetUpgrade(bus.id, Global.UpgradeType.Steering)) / Global.PlayerUpgradeMaxLevel;
			barMaxSteering.value = bus.maxSteering / Global.PlayerUpgradeMaxLevel;
			barSuspension.value = (bus.suspension + Global.instance.GetUpgrade(bus.id, Global.UpgradeType.Suspension)) / Global.PlayerUpgradeMaxLevel;
			barMaxSuspension.value = bus.maxSuspension / Global.PlayerUpgradeMaxLevel;
			barChasis.value = (bus.chasis + Global.instance.GetUpgrade(bus.id, Global.UpgradeType.Chasis)) / Global.PlayerUpgradeMaxLevel;
			barMaxChasis.value = bus.maxChasis / Global.PlayerUpgradeMaxLevel;
		}

		/* ---------- CALLBACKS ---------- */
		public void Play()
		{
			// Passes the shop list index, not the bus id, to SelectBus.
			Global.instance.SelectBus(selectedIndex);
			Global.instance.GameStart();
		}

		public void UnlockBus()
		{
			ShopData.Bus bus = Global.instance.shopData.GetBus(Global.instance.shopData.busList[selectedIndex]);
			// Only Unlocked and NotEnoughCoin are handled; any other status leaves the screen as
			// it is.
			switch (Global.instance.UnlockBus(bus.id))
			{
				case Global.UnlockStatus.Unlocked:
					// Reselecting refreshes the buttons and the display for the newly owned bus.
					Select(selectedIndex);
					((WindowAlert)WindowManager.instance.ShowWindow(Global.WindowAlert)).SetContent("Unlock Bus", "You unlocked a new bus!");

					Five.Audio.AudioManager.instance.PlayClip(soundUnlock);
					break;
				case Global.UnlockStatus.NotEnoughCoin:
					WindowManager.instance.ShowWindow(Global.WindowNotEnoughCoins);
					break;
			}
		}

		public void Upgrade(Global.UpgradeType type)
		{
			ShopData.Bus bus = Global.instance.shopData.GetBus(Global.instance.shopData.busList[selectedIndex]);

			// The engine window is the default if the switch matches no case.
			string windowId = Global.WindowUpgradeEngine;

			switch (type)
			{
				case Global.UpgradeType.Engine:		windowId = Global.WindowUpgradeEngine;		break;
				case Global.UpgradeType.Steering:	windowId = Global.WindowUpgradeSteering;		break;
				case Global.UpgradeType.Suspension:	windowId = Global.WindowUpgradeSuspension;	break;
				case Global.UpgradeType.Chasis:		windowId = Global.WindowUpgradeChasis;		break;
			}

			((WindowUpgrade)WindowManager.instance.ShowWindow(windowId)).SetContent(bus.id, type);
		}

		public void UpgradeEngine()
		{
			Upgrade(Global.UpgradeType.Engine);
		}

		public void UpgradeSteering()
		{
			Upgrade(Global.UpgradeType.Steering);
		}

		public void UpgradeSuspension()
		{
			Upgrade(Global.UpgradeType.Suspension);
		}

		public void UpgradeChasis()
		{
			Upgrade(Global.UpgradeType.Chasis);
		}

		public void WatchAds()
		{
			AdsManager.instance.WatchAds();
		}

		public void ShowIAP()
		{
			WindowManager.instance.ShowWindow(Global.WindowIAP);
		}

		public void Share()
		{
			Analytics.instance.LogEvent("Share");

			StartCoroutine(ShareCoroutine());
		}

		IEnumerator ShareCoroutine()
		{
			// Waits until rendering has finished so that ReadPixels copies the completed frame.
			yield return new WaitForEndOfFrame();

			string filename = Application.persistentDataPath + "/ss.jpg";
			// A screen-sized texture. ReadPixels fills it from the framebuffer and Apply commits
			// it before it is encoded as a JPG under persistentDataPath.
			Texture2D tex = new Texture2D(Screen.width, Screen.height);

			//Get Image from screen
			tex.ReadPixels(
				new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
			tex.Apply();

			//Convert to jpg
			byte[] bytes = tex.EncodeToJPG();

			//Write to file
			System.IO.File.WriteAllBytes(filename, bytes);

			//Destroy Texture
			Destroy(tex);

			//Share the screenshot
			nativeShare.Share(string.Empty, filename, string.Empty, "http://bit.ly/example_share");

			// After a one-second wait, a still-locked share-to-unlock bus is unlocked through
			// UnlockBus. The unlock does not depend on what the share sheet returns.
			yield return new WaitForSeconds(1f);

			ShopData.Bus bus = Global.instance.shopData.GetBus(Global.instance.shopData.busList[selectedIndex]);
			if (!Global.instance.IsBusUnlocked(bus.id) && bus.shareToUnlock)
			{
				UnlockBus();
			}
		}
	}
}
