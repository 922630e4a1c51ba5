/*
 * Fever meter fed by collected stars: each Add counts a star, emits a trail of star particles,
 * then eases the fill toward the new share of the stars needed. The coroutine started by the star
 * that completes the count also drives the fever visuals, shifting skybox, ambient and fog colours
 * toward fever colours until the player's fever begins, then fading them back once it ends.
 * Consume and Recycle reset only the count, not the shown value.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Five.Audio;

namespace Telolet.UI {
    public class FeverBar : MonoBehaviour {
        private float _value;
        private int starCollected;

        public GameController controller;
        public Image fill;
        public CollectedStars collectedStars;
        public AudioClip soundPreFever;

        public float value {
            get { return this._value; }
            set {
                this._value = value;
                if (this._value >= 1f) {
                    fill.fillAmount = 1f;
                } else {
                    // Maps value 0–1 onto fill 0.13–1, so an empty meter still shows 13%; e.g. 0.5
                    // gives 0.5×0.87+0.13 = 0.565.
                    fill.fillAmount = this._value * 0.87f + 0.13f;
                }
            }
        }

        public bool isCompleted {
            get { return this.starCollected >= Global.PlayerFeverTeloletNeeded; }
        }

        void Awake() {
            this.value = 0f;
        }

        public void Recycle() {
            if (starCollected > 0) {
                Consume();
            }
        }

        public void Add() {
            // Stars past the threshold are ignored until Consume resets the count.
            if (this.isCompleted) {
                return;
            }

            this.starCollected += 1;

            StartCoroutine(AddCoroutine());
        }

        IEnumerator AddCoroutine() {
            // The count this star made; only the third star's coroutine runs the fever lead-in.
            int collected = this.starCollected;

            // Ten single particles, two frames apart.
            for (int i = 0; i < 10; i++) {
                collectedStars.Emit(1);
                yield return null;
                yield return null;
            }

            yield return new WaitForSeconds(0.4f);

            // Reads starCollected after the waits, so it includes stars added meanwhile rather
            // than this coroutine's own count.
            float targetValue = starCollected / Global.PlayerFeverTeloletNeeded;
            // Eases 10% of the remaining gap per frame and snaps once within 0.01; a target below
            // the current value skips the loop and drops the value at once.
            while (this.value < targetValue - 0.01f) {
                this.value = Mathf.Lerp(this.value, starCollected / Global.PlayerFeverTeloletNeeded, 0.1f);
                yield return null;
            }
            this.value = targetValue;

            if (collected == Global.PlayerFeverTeloletNeeded) {
                // The pre-fever sound and colour shift wait until the player reports willFever.
                while (!controller.player.willFever) {
                    yield return null;
                }

                AudioManager.instance.PlayClip(soundPreFever);

                // Start fever everything
                float t = 0f;

                // Ends after PlayerFeverCountdown seconds or as soon as fever starts, whichever
                // comes first.
                while (t < Global.PlayerFeverCountdown && !controller.player.fever) {
                    // Full fever colours arrive at Countdown − EnterThreshold seconds and hold;
                    // with a countdown of 3 and threshold of 1 that is after 2 s.
                    float factor = Mathf.Min(1f, t / (Global.PlayerFeverCountdown - Global.PlayerFeverEnterThreshold));

                    RenderSettings.skybox.color = Color.Lerp(Color.white, Global.FeverSkyColor, factor);
                    RenderSettings.ambientSkyColor = Color.Lerp(Global.NormalAmbient, Global.FeverAmbient, factor);
                    RenderSettings.fogColor = Color.Lerp(Global.NormalFogColor, Global.FeverFogColor, factor);

                    t += Time.deltaTime;
                    yield return null;
                }

                // If the countdown ran out before fever started, this wait is skipped and the
                // fade-back begins at once.
                while (controller.player.fever) {
                    yield return null;
                }

                t = 0f;

                // Back to normal
                while (t < Global.PlayerFeverCountdown) {
                    // Always fades from the full fever colours over a whole countdown, however far
                    // the lead-in got.
                    float factor = Mathf.Min(1f, t / Global.PlayerFeverCountdown);

                    RenderSettings.skybox.color = Color.Lerp(Global.FeverSkyColor, Color.white, factor);
                    RenderSettings.ambientSkyColor = Color.Lerp(Global.FeverAmbient, Global.NormalAmbient, factor);
                    RenderSettings.fogColor = Color.Lerp(Global.FeverFogColor, Global.NormalFogColor, factor);

                    t += Time.deltaTime;

                    yield return null;
                }
            }
        }

        /// <summary>
        /// Only the count resets; the fill keeps its shown value.
        /// </summary>
        public void Consume() {
            this.starCollected = 0;
        }
    }
}
