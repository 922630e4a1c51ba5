using System;
using Telolet.UI;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Telolet
{
    /// <summary>
    /// Kept across scenes; shows rewarded and interstitial ads, one at a time.
    /// </summary>
    public class AdsManager : MonoBehaviour
    {
        public static AdsManager instance;

        public bool isWatching;

        void Awake()
        {
            if (instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Rewarded ad: watched to the end, it gives WatchVideoReward coins and says so.
        /// </summary>
        public void WatchAds()
        {
            WatchAds((ShowResult result) =>
            {
                if (result == ShowResult.Finished)
                {
                    Global.instance.AddCoin(Global.WatchVideoReward);
                    ((WindowAlert)WindowManager.instance.ShowWindow(Global.WindowAlert)).SetContent("Thank You!", "You received " + Global.WatchVideoReward + " coins!");
                    Analytics.instance.LogEvent("Watch Video", "success", Global.WatchVideoReward);
                }
                else
                {
                    Analytics.instance.LogEvent("Watch Video", "failed");
                }
            });
        }

        /// <summary>
        /// Rewarded ad whose result goes to callback instead. Ignored while another ad shows.
        /// </summary>
        public void WatchAds(Action<ShowResult> callback)
        {
            Show("rewardedVideo", callback);
        }

        public void ShowInterstitial()
        {
            Show("video", null);
        }

        void Show(string placementId, Action<ShowResult> callback)
        {
            if (isWatching)
                return;
            isWatching = true;
            Advertisement.Show(placementId, new ShowOptions
            {
                resultCallback = (ShowResult result) =>
                {
                    isWatching = false;
                    if (callback != null)
                        callback(result);
                }
            });
        }
    }
}
