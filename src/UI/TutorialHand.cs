/*
 * A tutorial hint that stays on screen until the race has started and the player then taps or
 * clicks.
 */
using UnityEngine;

namespace Telolet.UI
{
	public class TutorialHand : MonoBehaviour
	{
		public GameController controller;

		void Update ()
		{
			if (!controller.started) {
				return;
			}

			if (Input.GetMouseButtonDown(0))
			{
				gameObject.SetActive(false);
			}
		}
	}
}
