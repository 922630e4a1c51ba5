/*
 * A loading screen that persists across scenes. It fades its canvas in, loads a scene
 * asynchronously while the bar tracks progress, holds for a second, then fades out and hides
 * itself. It runs only one load at a time.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Telolet.UI
{
	public class SceneLoader : MonoBehaviour
	{
		private static SceneLoader _instance;
		public static SceneLoader instance {
			get {
				// If no loader has registered yet, this finds a loaded but inactive loader and
				// switches it on and off so that its Awake runs and sets _instance.
				if (_instance == null) {
					SceneLoader instance = Resources.FindObjectsOfTypeAll<SceneLoader>()[0];
					instance.gameObject.SetActive(true);
					instance.gameObject.SetActive(false);
				}
				return _instance;
			}
		}

		public CanvasGroup canvasGroup;
		public Bar bar;

		private Coroutine coroutine;

		// Use this for initialization
		void Awake()
		{
			// A duplicate loader from a reloaded scene destroys itself; the first one stays hidden
			// until ChangeScene is called.
			if (_instance != null) {
				DestroyImmediate(gameObject);
			}
			else {
				_instance = this;
				DontDestroyOnLoad(gameObject);
				gameObject.SetActive(false);
			}
		}

		public void ChangeScene(int index)
		{
			// Ignores new requests while a transition is running.
			if (coroutine != null) {
				return;
			}

			gameObject.SetActive(true);
			coroutine = StartCoroutine(ChangeSceneCoroutine (index));
		}

		IEnumerator ChangeSceneCoroutine(int index)
		{
			bar.value = 0f;
			bar.FillInstantly();

			while (canvasGroup.alpha < 1f) {
				// Adding 2 alpha per second makes each fade take about half a second.
				canvasGroup.alpha += Time.deltaTime * 2f;
				yield return null;
			}

			canvasGroup.alpha = 1f;

			AsyncOperation op = SceneManager.LoadSceneAsync(index, LoadSceneMode.Single);

			while (!op.isDone) {
				bar.value = op.progress;
				yield return new WaitForEndOfFrame();
			}

			bar.value = 1f;
			yield return new WaitForSeconds(1f);

			canvasGroup.alpha = 1f;

			while (canvasGroup.alpha > 0f) {
				canvasGroup.alpha -= Time.deltaTime * 2f;
				yield return null;
			}

			canvasGroup.alpha = 0f;

			coroutine = null;
			gameObject.SetActive(false);
		}
	}
}
