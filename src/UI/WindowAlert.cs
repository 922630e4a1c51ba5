/*
 * A generic message window; callers show it through WindowManager and then fill in its title and
 * message.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telolet.UI
{
	public class WindowAlert : WindowBase
	{
		public Text textTitle;
		public Text textMessage;

		public void SetContent(string title, string message)
		{
			textTitle.text = title;
			textMessage.text = message;
		}
	}
}
