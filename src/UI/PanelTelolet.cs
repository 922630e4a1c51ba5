/*
 * Runs a sign-matching round. SetContent takes a list of sign indexes and pulls one pooled image
 * per sign, and OnClick expects the player to press the signs in order. Each correct press
 * brightens its sign and plays a note. Completing the list, or a single wrong press, ends the
 * round, tells the area it has finished and reports success or failure through OnTeloletFinished.
 * If the panel is disabled mid-round it reports a failure, and callbackCalled keeps any round from
 * being reported twice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Five.Utility;
using Five.Audio;

namespace Telolet.UI
{
	public class PanelTelolet : MonoBehaviour
	{
		private Pool<Image> pool;
		public RectTransform guide;
		public Image sign;

		private int index;
		private List<int> signs;
		private List<Image> activeSigns;
		private TeloletArea area;
		private bool callbackCalled;

		public UnityAction<bool> OnTeloletFinished;

		public Sprite[] signSprites;

		public AudioClip[] soundNotes;
		public AudioClip soundError;

		private void Awake()
		{
			activeSigns = new List<Image>();

			// The pool's get callback activates an image, parents it under guide and appends it to
			// activeSigns, so activeSigns matches the order of signs. Recycle deactivates and
			// unparents an image and removes it from the list; the last callback destroys it.
			pool = new Pool<Image>(
				delegate(){
					return Instantiate(sign);
				},
				delegate(Image item){
					item.gameObject.SetActive(true);
					item.transform.SetParent(guide, false);
					activeSigns.Add(item);
				},
				delegate(Image item){
					item.gameObject.SetActive(false);
					item.transform.SetParent(null, false);
					activeSigns.Remove(item);
				},
				delegate(Image item){
					if (item != null) {
						Destroy(item.gameObject);
					}
				}, 5
			);
		}

		private void OnDestroy()
		{
			pool.Dispose();
		}

		private void OnDisable()
		{
			// Only an unfinished round that has not already reported counts as a failure here.
			if (signs.Count > 0 && index < signs.Count && !callbackCalled) {
				callbackCalled = true;
				area.Finished();
				OnTeloletFinished(false);
			}
			area = null;
			index = 0;

			// Each pass recycles the first active image, which also removes it from activeSigns,
			// so both lists shrink together.
			while (signs.Count > 0) {
				signs.RemoveAt(0);
				pool.Recycle(activeSigns[0]);
			}
		}

		public void SetContent(TeloletArea area, List<int> signs)
		{
			for (int i = 0; i < signs.Count; i++) {
				Image item = pool.Get();
				item.sprite = signSprites[signs[i]];
				// Signs start at 60% alpha; a correct press raises its sign to full white.
				item.color = new Color(1f, 1f, 1f, 0.6f);
			}

			this.signs = new List<int>(signs);

			this.area = area;
			this.index = 0;
			this.callbackCalled = false;
		}

		public void OnClick(int type)
		{
			int s = signs[index];

			if (s == type) {
				activeSigns[index].color = Color.white;

				// The note index is clamped to the last clip, so signs beyond the number of clips
				// repeat the highest note.
				AudioManager.instance.PlayClip(soundNotes[Mathf.Min(index, soundNotes.Length - 1)]);

				index++;
				if (index == signs.Count) {
					callbackCalled = true;
					area.Finished();
					gameObject.SetActive(false);

					OnTeloletFinished(true);
				}
			}
			else {
				callbackCalled = true;
				area.Finished();
				gameObject.SetActive(false);

				OnTeloletFinished(false);
			}
		}
	}
}
