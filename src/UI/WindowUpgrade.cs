/*
 * Confirms one stat upgrade for a bus. SetContent records the bus and the stat and shows the
 * price, then Upgrade asks global state to apply it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Telolet.UI
{
	public class WindowUpgrade : WindowBase
	{
		private string busId;
		private Global.UpgradeType type;

		public Text textPrice;

		public void SetContent(string busId, Global.UpgradeType type)
		{
			this.busId = busId;
			this.type = type;

			textPrice.text = Global.instance.GetUpgradePrice(busId, type) + " coins";
		}

		public void Upgrade()
		{
			// The window closes whatever the status; when coins are short, the not-enough-coins
			// window also opens.
			switch (Global.instance.Upgrade(busId, type))
			{
				case Global.UpgradeStatus.Success:
					break;
				case Global.UpgradeStatus.NotEnoughCoin:
					WindowManager.instance.ShowWindow(Global.WindowNotEnoughCoins);
					break;
			}

			Close();
		}
	}
}
