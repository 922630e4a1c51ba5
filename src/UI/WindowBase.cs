using UnityEngine;

namespace Telolet.UI
{
	/// <summary>
	/// Base of the popups WindowManager creates; id is the prefab's id in WindowManager.
	/// </summary>
	public class WindowBase : MonoBehaviour
	{
		public string id;

		public void Show()
		{
			gameObject.SetActive(true);
		}

		public void Close()
		{
			WindowManager.instance.DestroyWindow(id);
		}
	}
}
