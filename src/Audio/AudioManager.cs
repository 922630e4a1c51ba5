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

		public void Mute()
		{
			musicSource.mute = true;
			effectSource.mute = true;
		}

		public void Unmute()
		{
			musicSource.mute = false;
			effectSource.mute = false;
		}

		public bool IsMute()
		{
			return musicSource.mute;
		}
	}
}
