// Stand-in for the game engine's audio types (a sound is a logged line), written for this project from its callers.
namespace UnityEngine {
    public class AudioClip : Object { }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1f;
        public bool mute;
        public bool loop;
        private bool playing;

        public bool isPlaying => playing;

        private bool CanPlay => enabled && gameObject != null && gameObject.activeInHierarchy;

        public void Play() {
            if (!CanPlay || clip == null) return;
            playing = true;
            if (!mute) Debug.Log("Sound: " + clip.name);
        }

        public void PlayOneShot(AudioClip oneShot) {
            if (!CanPlay || oneShot == null) return;
            if (!mute) Debug.Log("Sound: " + oneShot.name);
        }

        public void Stop() {
            playing = false;
        }
    }
}
