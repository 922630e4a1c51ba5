/*
 * Second rating step: stores 2 under "rate", opens the game's store page and closes.
 */
using UnityEngine;
using SecPlayerPrefs;

namespace Telolet.UI
{
	public class WindowRateUs2 : WindowBase
	{
		public void Rate()
		{
			Analytics.instance.LogEvent("Rate Now");

			SecurePlayerPrefs.SetInt("rate", 2);
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.busgame");
			Close();
		}
	}
}
