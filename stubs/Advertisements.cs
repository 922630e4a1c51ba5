// Stand-in for the ad service, written for this project: an ad shown is reported on a later frame,
// Finished unless a test has set nextResult (used once, then reset).
using System;

namespace UnityEngine.Advertisements {
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement {
        public static ShowResult? nextResult;
        static AdRunner runner;

        public static void Show(string placementId, ShowOptions options) {
            ShowResult result = nextResult ?? ShowResult.Finished;
            nextResult = null;
            if (runner == null) {
                GameObject go = new GameObject("Advertisement");
                Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<AdRunner>();
            }
            Debug.Log("Ad: shows " + placementId);
            runner.showing = options ?? new ShowOptions();
            runner.result = result;
            runner.frames = 0;
        }
    }

    // Reports the ad in progress two Updates after it was shown, so always on a later frame.
    internal sealed class AdRunner : MonoBehaviour {
        internal ShowOptions showing;
        internal ShowResult result;
        internal int frames;

        void Update() {
            if (showing == null || ++frames < 2)
                return;
            ShowOptions done = showing;
            showing = null;
            Debug.Log("Ad: " + result);
            done.resultCallback?.Invoke(result);
        }
    }
}
