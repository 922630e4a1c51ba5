/*
 * Revive offer after a crash. A fully watched ad revives the player through the controller and
 * hides the window; a skipped or failed ad only logs a failure and leaves the window open.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Advertisements;

namespace Telolet.UI
{
	public class WindowRevive : MonoBehaviour
	{
		public GameController controller;

		public void Revive()
		{
			AdsManager.instance.WatchAds(delegate(ShowResult result) {
				if (result == ShowResult.Finished)
				{
					controller.Revive();
					gameObject.SetActive(false);

					Analytics.instance.LogEvent("Watch Video - Revive", "success");
				}
				else
				{
					Analytics.instance.LogEvent("Watch Video - Revive", "failed");
				}
			});
		}

		public void Quit()
		{
			controller.Quit();
		}
	}
}
