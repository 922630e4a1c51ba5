/*
 * Counts down to the race start. A timer running at 1.25 times real time lights one yellow lamp at
 * each whole step, switches all lamps to green and sets controller.started once it passes 4, and
 * hides the lights after 6. The timer waits while the loading screen is showing.
 */
using UnityEngine;
using UnityEngine.UI;
using Five.Audio;

namespace Telolet.UI
{
	public class StartingLights : MonoBehaviour
	{
		public GameController controller;
		public Image[] lights;
		public Sprite yellowOff;
		public Sprite yellowOn;
		public Sprite greenOn;
		private float timer;

		public AudioClip soundReady;
		public AudioClip soundGo;

		void Start ()
		{
			Recycle();
		}

		public void Recycle()
		{
			timer = 0f;
			foreach (Image image in lights)
			{
				image.sprite = yellowOff;
			}
		}

		void Update ()
		{
			if (SceneLoader.instance != null && SceneLoader.instance.gameObject.activeSelf) {
				return;
			}

			// At 1.25x speed the lamps light about 0.8, 1.6 and 2.4 seconds in, turn green at
			// 3.2s, and hide at 4.8s.
			timer += Time.deltaTime * 1.25f;

			// Checking for yellowOff makes each lamp light and beep only once.
			if (lights[0].sprite == yellowOff && timer > 1f)
			{
				lights[0].sprite = yellowOn;
				AudioManager.instance.PlayClip(soundReady);
			}
			if (lights[1].sprite == yellowOff && timer > 2f)
			{
				lights[1].sprite = yellowOn;
				AudioManager.instance.PlayClip(soundReady);
			}
			if (lights[2].sprite == yellowOff && timer > 3f)
			{
				lights[2].sprite = yellowOn;
				AudioManager.instance.PlayClip(soundReady);
			}
			if (timer > 4f && !controller.started)
			{
				lights[0].sprite = greenOn;
				lights[1].sprite = greenOn;
				lights[2].sprite = greenOn;
				controller.started = true;
				AudioManager.instance.PlayClip(soundGo);
			}
			if (timer > 6f)
			{
				gameObject.SetActive(false);
			}
		}
	}
}
