/*
 * On start, moves to the menu scene through the shared loading screen.
 */
using UnityEngine;

namespace Telolet.UI
{
	public class ScenePreloader : MonoBehaviour
	{
		void Start()
		{
			SceneLoader.instance.ChangeScene(Global.SceneMenu);
		}
	}
}
