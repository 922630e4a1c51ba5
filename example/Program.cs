// Console host standing in for the engine's player and scenes: it loads the game's scenes (Scenes.cs) and
// plays the part of the phone's finger, back key and screen through typed commands, one a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Host
	{
		static Vector3 centre {
			get { return new Vector3(Screen.width / 2f, Screen.height / 2f, 0f); }
		}

		/// <summary>
		/// Builds the assets, registers scenes 0 (preloader), 1 (menu) and 2 (game) and loads scene 0,
		/// with the saved progress kept in dataPath. Whatever ran before is cleared first, so a test can
		/// quit and start again from the saved progress.
		/// </summary>
		public static void Start(string dataPath)
		{
			EngineHost.Reset();
			BuildAssets();
			EngineHost.RegisterScene(Telolet.Global.ScenePreloader, BuildPreloader);
			EngineHost.RegisterScene(Telolet.Global.SceneMenu, BuildMenu);
			EngineHost.RegisterScene(Telolet.Global.SceneGame, BuildGame);
			EngineHost.Start(dataPath);
		}

		/// <summary>
		/// Runs one command and returns what it prints (empty for most; Debug lines go to EngineHost.log).
		/// </summary>
		public static string Run(string commandLine)
		{
			string[] words = commandLine.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) {
				return "";
			}
			GameObject target = null;
			if ((words[0] == "tap" || words[0] == "drag") && words.Length > 1 && (target = Find(words[1])) == null) {
				return "no active object named " + words[1];
			}
			switch (words[0] + " " + words.Length) {
				case "wait 2":
					Frames(Mathf.RoundToInt(Number(words[1]) * 60f));
					break;
				case "tap 2":
					EngineHost.SetMouse(true, centre);
					EngineHost.PointerDown(target);
					Frames(1);
					EngineHost.SetMouse(false, centre);
					EngineHost.PointerUp(target, true);
					Frames(1);
					break;
				case "drag 3":
					float pixels = Number(words[2]);
					EngineHost.SetMouse(true, centre);
					EngineHost.PointerDown(target);
					Frames(1);
					for (int i = 1; i <= 5; i++) {
						EngineHost.SetMouse(true, centre + Vector3.right * pixels * i / 5f);
						Frames(1);
					}
					EngineHost.SetMouse(false, centre + Vector3.right * pixels);
					EngineHost.PointerUp(target, false);
					Frames(1);
					break;
				case "swipe 2":
					Vector3 direction;
					switch (words[1]) {
						case "up": direction = Vector3.up; break;
						case "down": direction = Vector3.down; break;
						case "left": direction = Vector3.left; break;
						case "right": direction = Vector3.right; break;
						default: return "swipe up, down, left or right";
					}
					EngineHost.SetMouse(true, centre);
					Frames(1);
					EngineHost.SetMouse(false, centre + direction * Screen.dpi);
					Frames(1);
					break;
				case "back 1":
					EngineHost.PressKey(KeyCode.Escape);
					Frames(1);
					break;
				case "background 1":
					EngineHost.ApplicationPause(true);
					break;
				case "foreground 1":
					EngineHost.ApplicationPause(false);
					break;
				case "screen 1":
					return ScreenText();
				case "quit 1":
					EngineHost.Quit();
					break;
				default:
					return "unknown command: " + commandLine.Trim() + " (wait S, tap NAME, drag NAME PIXELS, swipe up|down|left|right, back, background, foreground, screen, quit)";
			}
			return "";
		}

		static float Number(string word)
		{
			float value;
			return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
		}

		static void Frames(int count)
		{
			for (int i = 0; i < count && !EngineHost.quit; i++) {
				EngineHost.Frame();
			}
		}

		/// <summary>
		/// The active object so named; the newest (last in the hierarchy, as a window opened last) where
		/// several are.
		/// </summary>
		static GameObject Find(string name)
		{
			return EngineHost.Hierarchy().LastOrDefault(go => go.activeInHierarchy && go.name == name);
		}

		/// <summary>
		/// Each active Text (name: text), Image (name: sprite, and how full where it is a bar) and Button
		/// (name, and whether it is disabled), in hierarchy order.
		/// </summary>
		static string ScreenText()
		{
			List<string> lines = new List<string>();
			foreach (GameObject go in EngineHost.Hierarchy()) {
				if (!go.activeInHierarchy) {
					continue;
				}
				Text text = go.GetComponent<Text>();
				Image image = go.GetComponent<Image>();
				if (text != null && text.enabled) {
					lines.Add(go.name + ": " + text.text);
				}
				if (image != null && image.enabled) {
					lines.Add(go.name + ": " + (image.sprite != null ? image.sprite.name : "-") + (image.fillAmount < 1f ? " (" + image.fillAmount.ToString("F2", CultureInfo.InvariantCulture) + " full)" : ""));
				}
				Button button = go.GetComponent<Button>();
				if (button != null) {
					lines.Add(go.name + (button.interactable ? "" : " (disabled)"));
				}
			}
			return string.Join(Environment.NewLine, lines);
		}
	}

	static class Program
	{
		static void Main(string[] args)
		{
			string data = Path.Combine(Directory.GetCurrentDirectory(), "data");
			for (int i = 0; i < args.Length - 1; i++) {
				if (args[i] == "--data") {
					data = args[i + 1];
				}
			}
			Host.Start(data);

			string line;
			while (!EngineHost.quit && (line = Console.ReadLine()) != null) {
				Console.WriteLine("> " + line);
				string output = Host.Run(line);
				if (output.Length > 0) {
					Console.WriteLine(output);
				}
			}
			EngineHost.Quit();
		}
	}
}
