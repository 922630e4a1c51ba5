/*
 * Results screen for the last run. Start fills in each stat, submits it as a per-bus record, marks
 * new bests with a badge and a plus-difference text, and shows an interstitial ad every
 * InterstitialIteration finished games. Update counts the shown score up to the final score with a
 * ticking sound, and a click skips to the end; once the count completes it submits the score
 * record and may open a rating window. Air time and side wheelie are kept in milliseconds and
 * shown as seconds with two decimals.
 */
using UnityEngine;
using UnityEngine.UI;
using Five.Audio;
using SecPlayerPrefs;

namespace Telolet.UI {
    public class MenuResult : MenuBase {
        /// <summary>
        /// Time.time of the last tick sound, used to space ticks at least ScoreCounterSoundDelay
        /// apart.
        /// </summary>
        private float lastCounterTime = 0f;
        /// <summary>
        /// Shown score kept as a float so per-frame steps accumulate before rounding for display.
        /// </summary>
        private float score;

        public Text textTotalCoin;
        /// <summary>
        /// The new-record and difference columns are shown only when at least one stat set a
        /// record.
        /// </summary>
        public RectTransform columnNew;
        public RectTransform columnDiff;

        public Text textScore;
        public Image newScore;

        public Text textCoin;
        public Image newCoin;
        public Text diffCoin;

        public Text textTelolet;
        public Image newTelolet;
        public Text diffTelolet;

        public Text textAirTime;
        public Image newAirTime;
        public Text diffAirTime;

        public Text textSideWheelie;
        public Image newSideWheelie;
        public Text diffSideWheelie;

        public Text textCarCrashed;
        public Image newCarCrashed;
        public Text diffCarCrashed;

        public AudioClip soundCounter;

        void Start() {
            newScore.gameObject.SetActive(false);
            newCoin.gameObject.SetActive(false);
            newTelolet.gameObject.SetActive(false);
            newAirTime.gameObject.SetActive(false);
            newSideWheelie.gameObject.SetActive(false);
            newCarCrashed.gameObject.SetActive(false);

            this.score = 0f;

            var result = Global.instance.GetLastGameResult();
            this.textScore.text = "0";

            var busId = Global.instance.selectedBusId;

            // Becomes true when any stat below beats its stored record.
            bool shouldShowColumn = false;

            // Each SubmitRecord result is treated as the gain over the stored record: a positive
            // value shows the badge and a plus-prefixed difference, anything else blanks the
            // difference text.
            int diff = 0;


            this.textCoin.text = result.coins.ToString();
            if ((diff = Global.instance.SubmitRecord(busId, Global.RecordType.Coin, result.coins.Decrypt())) > 0) {
                this.newCoin.gameObject.SetActive(true);
                this.diffCoin.text = "+" + diff;
                shouldShowColumn = true;
            } else {
                diffCoin.text = string.Empty;
            }

            this.textTelolet.text = result.telolets.ToString();
            if ((diff = Global.instance.SubmitRecord(busId, Global.RecordType.Telolet, result.telolets.Decrypt())) > 0) {
                this.newTelolet.gameObject.SetActive(true);
                this.diffTelolet.text = "+" + diff;
                shouldShowColumn = true;
            } else {
                this.diffTelolet.text = string.Empty;
            }

            // Milliseconds shown as seconds, e.g. 1500 becomes 1.50s.
            this.textAirTime.text = (result.airTime.Decrypt() / 1000f).ToString("F2") + "s";
            if ((diff = Global.instance.SubmitRecord(busId, Global.RecordType.AirTime, result.airTime.Decrypt())) > 0) {
                this.newAirTime.gameObject.SetActive(true);
                // The gain is milliseconds too, so 250 shows as +0.25s.
                this.diffAirTime.text = "+" + (diff / 1000f).ToString("F2") + "s";
                shouldShowColumn = true;
            } else {
                this.diffAirTime.text = string.Empty;
            }


            this.textSideWheelie.text = (result.sideWheelie.Decrypt() / 1000f).ToString("F2") + "s";
            if ((diff = Global.instance.SubmitRecord(busId, Global.RecordType.SideWheelie, result.sideWheelie.Decrypt())) > 0) {
                this.newSideWheelie.gameObject.SetActive(true);
                this.diffSideWheelie.text = "+" + (diff / 1000f).ToString("F2") + "s";
                shouldShowColumn = true;
            } else {
                this.diffSideWheelie.text = string.Empty;
            }

            // The score itself is not submitted here; that happens in Update once the counter
            // reaches it.
            this.textCarCrashed.text = result.carCrashed.ToString();
            if ((diff = Global.instance.SubmitRecord(busId, Global.RecordType.CarCrashed, result.carCrashed.Decrypt())) > 0) {
                this.newCarCrashed.gameObject.SetActive(true);
                this.diffCarCrashed.text = "+" + diff;
                shouldShowColumn = true;
            } else {
                this.diffCarCrashed.text = string.Empty;
            }

            columnNew.gameObject.SetActive(shouldShowColumn);
            columnDiff.gameObject.SetActive(shouldShowColumn);

            lastCounterTime = Time.time;

            var gameFinished = SecurePlayerPrefs.GetInt("gameFinished");
            // The count is only read here; a count of 0 also passes, so with an iteration of 3 the
            // ad shows at 0, 3, 6 and so on.
            if (gameFinished % Global.InterstitialIteration == 0) {
                AdsManager.instance.ShowInterstitial();
            }
        }

        void Update() {
            // The coin total refreshes every frame, before the early returns below.
            this.textTotalCoin.text = Global.instance.GetCoin().ToString();

            GameResult result = Global.instance.GetLastGameResult();
            if (result == null) {
                return;
            }

            // The score does not count while the scene loader's GameObject is active.
            if (SceneLoader.instance.gameObject.activeSelf) {
                return;
            }

            int targetScore = result.score.Decrypt();
            if (this.score < targetScore) {
                // Step is the larger of 1 and targetScore / ScoreCounterIteration, so the count
                // ends in about ScoreCounterIteration frames; e.g. 5000 over 50 steps adds 100 per
                // frame.
                this.score += Mathf.Max(1f, targetScore / Global.ScoreCounterIteration);
                // A click during the count jumps straight to the final score.
                if (Input.GetMouseButtonDown(0)) {
                    this.score = targetScore;
                }

                // This runs once, on the frame the count reaches the target, since later frames
                // fail score < targetScore. With a target of 0 the outer check fails from the
                // start, so no score record is submitted and no rating window opens.
                if (this.score >= targetScore) {
                    this.score = targetScore;

                    if (Global.instance.SubmitRecord(Global.instance.selectedBusId, Global.RecordType.Score, result.score.Decrypt()) > 0) {
                        this.newScore.gameObject.SetActive(true);
                    }

                    var gameFinished = SecurePlayerPrefs.GetInt("gameFinished");
                    var upgraded = SecurePlayerPrefs.HasKey("upgradedOnce");
                    var alreadyRated = SecurePlayerPrefs.GetInt("rate");
                    int lastTimestamp = SecurePlayerPrefs.GetInt("rateTimestamp");
                    // A rating prompt needs at least RateUsMatchesNeeded finished games and an
                    // upgradedOnce key; rate 0 shows the first prompt, 1 the follow-up once
                    // RateUsLaterDuration seconds have passed, and any other value shows nothing.
                    if (gameFinished >= Global.RateUsMatchesNeeded && upgraded) {
                        if (alreadyRated == 0) {
                            WindowManager.instance.ShowWindow(Global.WindowRateUs);
                        } else if (alreadyRated == 1) {
                            // Seconds counted from DateTime's epoch, masked to the low 32 bits and
                            // reinterpreted as a possibly negative int, the same form stored under
                            // rateTimestamp.
                            long seconds = System.DateTime.UtcNow.Ticks / System.TimeSpan.TicksPerSecond;
                            int timestamp = unchecked((int)(seconds & 0xFFFFFFFFL));

                            if (timestamp - lastTimestamp >= Global.RateUsLaterDuration) {
                                WindowManager.instance.ShowWindow(Global.WindowRateUs2);

                                // Saving the prompt time makes the next follow-up wait another
                                // RateUsLaterDuration seconds.
                                SecurePlayerPrefs.SetInt("rateTimestamp", timestamp);
                            }
                        }
                    }
                }

                this.textScore.text = Mathf.RoundToInt(this.score).ToString();
                // While counting, the tick sound plays at most once per ScoreCounterSoundDelay
                // seconds, however fast the number moves.
                if (Time.time - lastCounterTime > Global.ScoreCounterSoundDelay) {
                    AudioManager.instance.PlayClip(soundCounter);
                    lastCounterTime = Time.time;
                }
            }
        }

        public void PlayAgain() {
            Global.instance.GameStart();
        }

        public void WatchAds() {
            AdsManager.instance.WatchAds();
        }

        public void ShowLeaderboard() {
            // When signed in, opens the Play Games leaderboard UI directly; otherwise it
            // authenticates and retries on success, and a failed sign-in does nothing.
            if (Social.localUser != null && Social.localUser.authenticated) {
                GooglePlayGames.PlayGamesPlatform.Instance.ShowLeaderboardUI("LEADERBOARD_ID_PLACEHOLDER");
            } else {
                Social.localUser.Authenticate((success) => {
                    if (success) {
                        ShowLeaderboard();
                    }
                });
            }
        }
    }
}
