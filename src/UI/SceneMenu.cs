/*
 * Switches among the menu screens in menuList by index (0 main, 1 shop, 2 result), activating only
 * the chosen one and logging its screen name. Escape first closes the topmost window; with no
 * window open it steps back from result to shop, from shop to main, and from main quits the game.
 */
using UnityEngine;
using Five.Audio;

namespace Telolet.UI
{
	public class SceneMenu : MonoBehaviour
	{
		private int currentMenuIndex;

		public BusDisplay busDiplay;
		public MenuBase[] menuList;

		public AudioClip bgm;

		void Start()
		{
			// A stored last game result means the scene was entered after a game, so the menu
			// opens on the result screen.
			if (Global.instance.GetLastGameResult() != null) {
				ChangeMenu(2);
			}

			busDiplay.Select(Global.instance.GetSelectedBus());

			AudioManager.instance.PlayMusic(bgm);
		}

		void Update()
		{
			// Only the current menu drives the camera each frame.
			menuList[currentMenuIndex].UpdateCamera();

			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (!WindowManager.instance.Back())
				{
					// Main Menu
					if (currentMenuIndex == 0)
					{
						// Quit game
						Debug.Log("QUIT");
						Application.Quit();
					}
					// Shop
					else if (currentMenuIndex == 1)
					{
						// Goto main menu
						ChangeMenu(0);
					}
					// Result
					else if (currentMenuIndex == 2)
					{
						// Goto shop
						ChangeMenu(1);
					}
					else
					{
						ChangeMenu(0);
					}
				}
			}
		}

		public void ChangeMenu(int index)
		{
			for (int i = 0; i < menuList.Length; i++) {
				menuList[i].gameObject.SetActive(i == index);
			}

			currentMenuIndex = index;

			switch (index)
			{
				case 0:
					Analytics.instance.LogScreen("Main Menu");
					break;
				case 1:
					Analytics.instance.LogScreen("Shop");
					break;
				case 2:
					Analytics.instance.LogScreen("Result");
					break;
			}
		}
	}
}
