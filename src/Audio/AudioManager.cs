using UnityEngine;

namespace Five.Audio
{
	/// <summary>
	/// Kept across scenes: one looping music source and one source for sound effects.
	/// </summary>
	public class AudioManager : MonoBehaviour
	{
		public static AudioManager instance;

		public AudioSource musicSource;
		public AudioSource effectSource;

		void Awake()
		{
			if (instance != null) {
				DestroyImmediate(gameObject);
				return;
			}
			instance = this;
			DontDestroyOnLoad(gameObject);
		}

		public void PlayMusic(AudioClip clip)
		{
			// The same clip keeps playing instead of starting over.
			if (musicSource.clip == clip && musicSource.isPlaying) {
				return;
			}
			musicSource.clip = clip;
			musicSource.loop = true;
			musicSource.Play();
		}

		public void PlayClip(AudioClip clip)
		{
			effectSource.PlayOneShot(clip);
		}

		// The listener's volume silences every source, those of the bus and of later scenes too.
		public void Mute()
		{
			AudioListener.volume = 0f;
		}

		public void Unmute()
		{
			AudioListener.volume = 1f;
		}

		public bool IsMute()
		{
			return AudioListener.volume == 0f;
		}
	}
}
