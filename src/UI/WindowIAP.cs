/*
 * Coin shop window with a one-time social reward. The "facebook" key records that the reward was
 * claimed, which disables the button and shows the claimed mark whenever the window opens later.
 */
using UnityEngine;
using UnityEngine.UI;
using SecPlayerPrefs;

namespace Telolet.UI
{
	public class WindowIAP : WindowBase
	{
		public Button facebook;
		public RectTransform facebookClaimed;

		void Start ()
		{
			facebook.interactable = !SecurePlayerPrefs.HasKey("facebook");
			facebookClaimed.gameObject.SetActive(!facebook.interactable);
		}

		public void LikeFacebook()
		{
			// Guarded by the key so the coins are granted only once per player.
			if (!SecurePlayerPrefs.HasKey("facebook")) {
				Application.OpenURL("https://www.facebook.com/examplestudio");

				SecurePlayerPrefs.SetBool("facebook", true);

				Global.instance.AddCoin(Global.LikeFacebookReward);

				((WindowAlert)WindowManager.instance.ShowWindow(Global.WindowAlert)).SetContent("Thank You!", "You received " + Global.LikeFacebookReward + " coins!");

				// Updates the button at once, since Start only reads the key when the window is
				// created.
				facebook.interactable = false;
				facebookClaimed.gameObject.SetActive(!facebook.interactable);
			}
		}

		public void WatchAds()
		{
			AdsManager.instance.WatchAds();
		}
	}
}
