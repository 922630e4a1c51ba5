/*
 * Roadside area that plays a random shout clip at random intervals until marked finished; the
 * trigger collider's isTrigger flag doubles as that finished state.
 */
using UnityEngine;

namespace Telolet {
    public class TeloletArea : ControllableObject {
        private float shoutTime;

        public AudioSource audioSource;
        public Vector3[] charOffets;
        public AudioClip[] soundTeloletShouts;
        public BoxCollider trigger;

        public bool isFinished {
            get { return !trigger.isTrigger; }
        }

        /// <summary>
        /// Re-arms the area: setting isTrigger clears isFinished, and the first shout is scheduled
        /// between the global min and max delays.
        /// </summary>
        public void Recycle() {
            trigger.enabled = true;
            trigger.isTrigger = true;

            this.shoutTime = Random.Range(Global.TeloletShoutMinTime, Global.TeloletShoutMaxTime);
        }

        public void Finished() {
            trigger.isTrigger = false;
            trigger.enabled = false;
        }

        void Update() {
            if (!isFinished) {
                // Counts down only while unfinished; each shout picks any clip index from 0 to
                // Length−1 and draws a fresh delay.
                shoutTime -= Time.deltaTime;
                if (shoutTime <= 0f) {
                    audioSource.PlayOneShot(soundTeloletShouts[UnityEngine.Random.Range(0, soundTeloletShouts.Length)]);
                    shoutTime = Random.Range(Global.TeloletShoutMinTime, Global.TeloletShoutMaxTime);
                }
            }
        }
    }
}
