/*
 * First rating question. A like stores 1 under "rate" and opens the store-rating window; a dislike
 * stores -1 and opens the feedback window. Both then close this window.
 */
using UnityEngine;
using SecPlayerPrefs;

namespace Telolet.UI
{
	public class WindowRateUs : WindowBase
	{
		public void Like()
		{
			Analytics.instance.LogEvent("Like Game");

			SecurePlayerPrefs.SetInt("rate", 1);
			WindowManager.instance.ShowWindow(Global.WindowRateUs2);
			Close();
		}

		public void NotReally()
		{
			Analytics.instance.LogEvent("Hate Game");

			WindowManager.instance.ShowWindow(Global.WindowFeedback);
			SecurePlayerPrefs.SetInt("rate", -1);
			Close();
		}
	}
}
