// Stand-in for the game engine's audio types (a sound is a logged line), written for this project from its callers.
namespace UnityEngine {
    public class AudioClip : Object { }

    public static class AudioListener {
        public static float volume = 1f;
    }

    public class AudioSource : Behaviour {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        private bool playing;

        public bool isPlaying => playing;

        private bool CanPlay => enabled && gameObject != null && gameObject.activeInHierarchy;

        public void Play() {
            if (!CanPlay || clip == null) return;
            playing = true;
            if (AudioListener.volume > 0f) Debug.Log("Sound: " + clip.name);
        }

        public void PlayOneShot(AudioClip oneShot) {
            if (!CanPlay || oneShot == null) return;
            if (AudioListener.volume > 0f) Debug.Log("Sound: " + oneShot.name);
        }

        public void Stop() {
            playing = false;
        }
    }
}
