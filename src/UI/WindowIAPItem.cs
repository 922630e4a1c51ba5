/*
 * One purchasable item. On enable it shows the store's localized price for its product id when
 * that product is available, and Purchase passes the id to the global purchase flow.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

namespace Telolet.UI
{
	public class WindowIAPItem : MonoBehaviour
	{
		public string id;
		public Text textPrice;

		private void OnEnable()
		{
			Product product = Global.instance.GetProduct(id);

			if (product != null)
			{
				textPrice.text = product.metadata.localizedPriceString;
			}
		}

		public void Purchase()
		{
			Global.instance.Purchase(id);
		}
	}
}
