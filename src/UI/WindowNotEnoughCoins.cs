/*
 * Shown when the player is short of coins; offers an ad or the coin shop window.
 */
using UnityEngine;

namespace Telolet.UI
{
	public class WindowNotEnoughCoins : WindowBase
	{
		public void WatchAds()
		{
			AdsManager.instance.WatchAds();
		}

		public void ShowIAP()
		{
			WindowManager.instance.ShowWindow(Global.WindowIAP);
		}
	}
}
