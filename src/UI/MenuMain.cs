/*
 * Main menu that shows the coin total every frame and routes its buttons to rewarded ads, the IAP
 * window and a Play Games window.
 */
using UnityEngine.UI;

namespace Telolet.UI {
    public class MenuMain : MenuBase {
        public Text textCoin;
        public Button buttonGPGS;
        public Button buttonLeaderboard;

        void Start() {
            buttonLeaderboard.gameObject.SetActive(false);
        }

        void Update() {
            textCoin.text = Global.instance.GetCoin().ToString();
        }

        public void WatchAds() {
            AdsManager.instance.WatchAds();
        }

        public void ShowIAP() {
            WindowManager.instance.ShowWindow(Global.WindowIAP);
        }

        public void ShowGPGS() {
            // When signed in, opens the window; otherwise it authenticates and calls itself again
            // on success, which then finds the user signed in. A failed sign-in does nothing.
            if (UnityEngine.Social.localUser != null && UnityEngine.Social.localUser.authenticated) {
                WindowManager.instance.ShowWindow("gpgs");
            } else {
                UnityEngine.Social.localUser.Authenticate((success) => {
                    if (success) {
                        ShowGPGS();
                    }
                });
            }
        }

        public void ShowLeaderboard() {
        }
    }
}
