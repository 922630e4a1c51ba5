using UnityEngine;
using UnityEngine.UI;

namespace Telolet.UI
{
	/// <summary>
	/// Stunt panel (air time, side wheelie, 1000 pts); hides itself PanelActionDuration seconds after
	/// the last Show.
	/// </summary>
	public class PanelAction : MonoBehaviour
	{
		public Text textValue;

		private float remaining;
		private float total;

		public void Show()
		{
			remaining = Global.PanelActionDuration;
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			// The next showing counts from zero.
			total = 0f;
			gameObject.SetActive(false);
		}

		public void UpdateContent(float delta)
		{
			total += delta;
			textValue.text = total.ToString("F2") + "s";
		}

		void Update()
		{
			remaining -= Time.deltaTime;
			if (remaining <= 0f) {
				Hide();
			}
		}
	}
}
