/*
 * Google Play Games window: opens the leaderboard or the achievements screen, or signs the player
 * out and closes.
 */
using UnityEngine;
using UnityEngine.UI;

using GooglePlayGames;

namespace Telolet.UI
{
	public class WindowGPGS : WindowBase
	{
		public void ShowLeaderboard()
		{
			PlayGamesPlatform.Instance.ShowLeaderboardUI("LEADERBOARD_ID_PLACEHOLDER");
		}

		public void ShowAchievements()
		{
			PlayGamesPlatform.Instance.ShowAchievementsUI();
		}

		public void Disconnect()
		{
			PlayGamesPlatform.Instance.SignOut();

			Close();
		}
	}
}
