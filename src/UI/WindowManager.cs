/*
 * A persistent registry of popup windows. Prefabs are keyed by their id, ShowWindow keeps at most
 * one instance per id under the scene's Canvas, and activeWindows keeps the opening order so that
 * Back closes the most recent window.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Telolet.UI
{
	public class WindowManager : MonoBehaviour
	{
		[Serializable]
		public class WindowDescriptor
		{
			public WindowBase prefab;
		}

		public static WindowManager instance;

		Dictionary<string, WindowBase> windowsDict;
		Dictionary<string, WindowBase> activeWindowsDict;
		List<string> activeWindows;

		public AudioSource audioSource;
		public WindowDescriptor[] descriptors;

		void Awake()
		{
			if (instance != null) {
				DestroyImmediate(gameObject);
			}
			else {
				instance = this;
				DontDestroyOnLoad(gameObject);

				activeWindowsDict = new Dictionary<string, WindowBase>();
				activeWindows = new List<string>();

				windowsDict = new Dictionary<string, WindowBase>();
				foreach (WindowDescriptor descriptor in descriptors) {
					// Dictionary.Add throws if two descriptors share a prefab id.
					windowsDict.Add(descriptor.prefab.id, descriptor.prefab);
				}
			}
		}

		public WindowBase ShowWindow(string id)
		{
			// If the window is already open, the existing instance is shown again and keeps its
			// original place in the back order.
			if (activeWindowsDict.ContainsKey(id)) {
				activeWindowsDict[id].Show();
				return activeWindowsDict[id];
			}

			WindowBase window = Instantiate(windowsDict[id]);
			// Parented to the first Canvas found in the current scene, keeping its local layout.
			window.transform.SetParent(FindObjectOfType<Canvas>().transform, false);

			activeWindowsDict.Add(id, window);
			activeWindows.Add(id);
			return window;
		}

		public void DestroyWindow(string id)
		{
			if (!activeWindowsDict.ContainsKey(id)) {
				return;
			}

			Destroy(activeWindowsDict[id].gameObject);

			activeWindowsDict.Remove(id);
			activeWindows.Remove(id);
		}

		public void PlayButtonSound()
		{
			audioSource.Play();
		}

		public bool Back()
		{
			// Returns false when no window is open, so the caller can handle Escape itself.
			if (activeWindows.Count > 0) {
				string id = activeWindows[activeWindows.Count - 1];
				DestroyWindow(id);
				return true;
			}
			return false;
		}
	}
}
