/*
 * Resume button: unpauses the game controller and hides the pause overlay.
 */
using UnityEngine;

namespace Telolet.UI
{
	public class Pause : MonoBehaviour
	{
		public GameController controller;

		public void OnClick()
		{
			controller.Unpause();
			gameObject.SetActive(false);
		}
	}
}
