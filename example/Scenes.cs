// Console host standing in for the engine's player and scenes: the game's three scenes and their assets,
// built in code as the engine would load them. Only the objects and fields the scripts use; the art and
// sounds are named placeholders.
using System;
using System.Reflection;
using DynamicShadowProjector;
using Five.Audio;
using Telolet;
using Telolet.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class Host
	{
		/// <summary>
		/// Each name is glued onto MenuShop field names (bar, barMax, buttonUpgrade) and method
		/// names (Upgrade) in BuildMenu, so it must match them exactly: "Chasis" looks up barChasis
		/// and wires UpgradeChasis, and a name with no such field makes GetField return null inside
		/// Set and throw.
		/// </summary>
		static readonly string[] stats = { "Engine", "Steering", "Suspension", "Chasis" };

		/// <summary>
		/// Built once by BuildAssets and read later by the scene builders: BuildPreloader takes
		/// shopData and windows, BuildGame the themes and descriptor arrays, which is why Start
		/// calls BuildAssets before registering any scene.
		/// </summary>
		static ShopData shopData;
		static WindowBase[] windows;
		static Theme[] themes;
		/// <summary>
		/// Descriptor arrays filled by GameAssets, one descriptor per prefab, and handed to the
		/// GameController as BuildGame makes it.
		/// </summary>
		static GameController.VehicleDescriptor[] vehicles;
		static GameController.ObstacleDescriptor[] obstacles;
		static GameController.CharacterDescriptor[] characters;
		static GameController.TeloletDescriptor[] telolets;
		static GameController.CoinDescriptor[] coins;
		static GameController.AlertDescriptor[] alerts;
		static GameController.PopupCoinDescriptor[] popupCoins;
		static GameController.ShadowProjectorDescriptor[] projectors;

		// Helpers

		static GameObject Obj(string name, Transform parent = null, bool active = true)
		{
			GameObject go = new GameObject(name);
			if (parent != null) {
				// worldPositionStays false keeps the new object's local position, rotation and
				// scale at identity under the parent, so positions set later are local to it.
				go.transform.SetParent(parent, false);
			}
			// Activation comes after parenting; an object made with active false is passed over by
			// the console's tap and screen commands until game code turns it on.
			go.SetActive(active);
			return go;
		}

		static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
		{
			return Obj(name, parent, active).AddComponent<T>();
		}

		static AudioClip Clip(string name)
		{
			return new AudioClip { name = name };
		}

		static AudioClip[] Clips(string name, int count)
		{
			AudioClip[] clips = new AudioClip[count];
			for (int i = 0; i < count; i++) {
				// Numbering starts at 1: Clips("shout", 2) makes shout1 and shout2.
				clips[i] = Clip(name + (i + 1));
			}
			return clips;
		}

		static Sprite Art(string name)
		{
			return new Sprite { name = name };
		}

		static Material Paint(string name, Color color)
		{
			return new Material { name = name, color = color };
		}

		/// <summary>
		/// Gives each unset engine field of c (a Text, an Image, a Button, a Transform, an AudioSource…)
		/// its own child object named after the field, and each unset AudioClip or Sprite a placeholder
		/// of that name. Fields of the game's own types are left to the caller.
		/// </summary>
		static T Fill<T>(T c, Transform parent = null, params string[] skip) where T : Component
		{
			// Only public instance fields are seen, and arrays match none of the branches below,
			// so callers set clip, sprite and component arrays themselves.
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
				Type type = f.FieldType;
				// A field is left as it is when hidden from the inspector, already holding an
				// object, or named in skip, so callers assign the fields they want built
				// differently before calling Fill.
				if (f.IsDefined(typeof(HideInInspector)) || (f.GetValue(c) as UnityEngine.Object) != null || Array.IndexOf(skip, f.Name) >= 0) {
					continue;
				}
				if (type == typeof(AudioClip)) {
					f.SetValue(c, Clip(f.Name));
				} else if (type == typeof(Sprite)) {
					f.SetValue(c, Art(f.Name));
				} else if (typeof(Component).IsAssignableFrom(type) && type.Assembly != typeof(Global).Assembly) {
					GameObject go = Obj(f.Name, parent ?? c.transform);
					// Every GameObject already has its Transform, so a Transform field takes the
					// child's own instead of adding one.
					f.SetValue(c, type == typeof(Transform) ? go.transform : go.AddComponent(type));
				}
			}
			return c;
		}

		/// <summary>
		/// The button's object is named name, which is what the console's tap command looks up;
		/// where names repeat, as Close does in many windows, Find takes the last active one.
		/// </summary>
		static Button Btn(Transform parent, string name, Component target, string method, params object[] args)
		{
			return On(Add<Button>(name, parent), target, method, args);
		}

		static Button On(Button button, Component target, string method, params object[] args)
		{
			button.onClick.AddPersistentListener(target, method, args);
			return button;
		}

		static void Set(object o, string field, object value)
		{
			// An unknown field name gives a null FieldInfo and so a NullReferenceException; a
			// value of the wrong type makes SetValue throw ArgumentException.
			o.GetType().GetField(field).SetValue(o, value);
		}

		static T Pooled<T>(string id, string tag = "Untagged") where T : ControllableObject
		{
			// The component goes on the object EngineHost.Prefab gives for id and takes the same
			// id; the tag defaults to "Untagged".
			T c = EngineHost.Prefab(id).AddComponent<T>();
			c.id = id;
			c.tag = tag;
			return c;
		}

		static BoxCollider Box(Component c, Vector3 center, Vector3 size, bool trigger = false)
		{
			BoxCollider box = c.gameObject.AddComponent<BoxCollider>();
			box.center = center;
			box.size = size;
			box.isTrigger = trigger;
			return box;
		}

		static TD[] Pool<TD, T>(params T[] prefabs) where TD : ObjectDescriptor<T>, new() where T : ControllableObject
		{
			// Each prefab gets its own descriptor starting at four instances; an empty prefab
			// array gives an empty descriptor array, which the themes use for the props they lack.
			return Array.ConvertAll(prefabs, p => new TD { prefab = p, initialCount = 4 });
		}

		// Assets

		static void BuildAssets()
		{
			shopData = ScriptableObject.CreateInstance<ShopData>();
			shopData.name = "ShopData";
			// The numbers after the colour pair up as value and maximum for engine, steering,
			// suspension and chasis: Classic's 3, 5, 2, 8, 2, 8, 4, 10 means engine 3 of 5 and
			// chasis 4 of 10.
			shopData.bus = new[] {
				Bus("bus_1", "Classic", 0, false, new Color(1f, 0.8f, 0.2f), 3, 5, 2, 8, 2, 8, 4, 10),
				Bus("bus_2", "Double Decker", 500, false, new Color(0.9f, 0.2f, 0.2f), 6, 12, 5, 12, 6, 14, 6, 14),
				Bus("bus_3", "Party Bus", 0, true, new Color(0.3f, 0.5f, 1f), 4, 10, 6, 10, 4, 10, 5, 12)
			};
			// busList keeps the order of bus, here bus_1, bus_2, bus_3.
			shopData.busList = Array.ConvertAll(shopData.bus, b => b.id);

			WindowAlert welcome = Window<WindowAlert>("welcome", "Close");
			welcome.textTitle.text = "Welcome!";
			// The welcome text is fixed here on the prefab, while the plain alert window gets no
			// text here.
			welcome.textMessage.text = "Here are " + Global.NewPlayerReward + " coins to start with.";
			// This order becomes the order of WindowManager's descriptors; the four upgrade
			// windows share one type and differ only in id.
			windows = new WindowBase[] {
				Window<WindowAlert>("alert", "Close"),
				welcome,
				Window<WindowNotEnoughCoins>("not_enough_coins", "WatchAds", "ShowIAP", "Close"),
				Window<WindowUpgrade>("upgrade_engine", "Upgrade", "Close"),
				Window<WindowUpgrade>("upgrade_steering", "Upgrade", "Close"),
				Window<WindowUpgrade>("upgrade_suspension", "Upgrade", "Close"),
				Window<WindowUpgrade>("upgrade_chasis", "Upgrade", "Close"),
				IAP(),
				Window<WindowGPGS>("gpgs", "ShowLeaderboard", "ShowAchievements", "Disconnect", "Close"),
				Window<WindowRateUs>("rate_us", "Like", "NotReally"),
				Window<WindowRateUs2>("rate_us_2", "Rate", "Close"),
				Window<WindowFeedback>("feedback", "SendMail", "Reject")
			};

			GameAssets();
		}

		/// <summary>
		/// stat is read by index 0 to 7, so fewer than eight values throw IndexOutOfRangeException.
		/// </summary>
		static ShopData.Bus Bus(string id, string name, int price, bool shareToUnlock, Color color, params int[] stat)
		{
			GameObject bus = EngineHost.Prefab(id);
			MeshRenderer body = Add<MeshRenderer>("body", bus.transform);
			body.sharedMaterial = Paint(id, color);
			// Centred 1 up with height 2, the box spans y 0 to 2 and z -3 to 3.
			Box(body, new Vector3(0f, 1f, 0f), new Vector3(2f, 2f, 6f));
			foreach (string wheel in new[] { "FWR", "FWL", "RWR", "RWL" }) {
				WheelCollider w = Add<WheelCollider>(wheel, bus.transform);
				w.radius = 0.5f;
				// The third letter picks the side and the first the axle: FWL sits at (-1, 0.4,
				// 2), RWR at (1, 0.4, -2).
				w.transform.localPosition = new Vector3(wheel[2] == 'R' ? 1f : -1f, 0.4f, wheel[0] == 'F' ? 2f : -2f);
			}
			// Runs after body and wheels exist and includes inactive children, so every part of
			// the bus ends on the player layer.
			foreach (Transform t in bus.GetComponentsInChildren<Transform>(true)) {
				t.gameObject.layer = LayerMask.NameToLayer(Global.LayerPlayer);
			}
			return new ShopData.Bus {
				id = id, name = name, prefab = bus.transform, soundTelolet = Clip("telolet_" + id),
				engine = stat[0], maxEngine = stat[1], steering = stat[2], maxSteering = stat[3],
				suspension = stat[4], maxSuspension = stat[5], chasis = stat[6], maxChasis = stat[7],
				price = price, shareToUnlock = shareToUnlock
			};
		}

		static T Window<T>(string id, params string[] buttons) where T : WindowBase
		{
			// Fill runs before the buttons are added; each button is then named after the window
			// method it calls, such as Close.
			T window = Fill(EngineHost.Prefab(id).AddComponent<T>());
			window.id = id;
			foreach (string method in buttons) {
				Btn(window.transform, method, window, method);
			}
			return window;
		}

		static WindowIAP IAP()
		{
			WindowIAP iap = Window<WindowIAP>("iap");
			// iap.facebook was made by Fill inside Window, so it exists to be wired here.
			On(iap.facebook, iap, "LikeFacebook");
			for (int i = 1; i <= 5; i++) {
				// Items coin.1 to coin.5 each get a purchase button whose name carries the item
				// id, so every one can be tapped by name.
				WindowIAPItem item = Fill(Add<WindowIAPItem>("coin." + i, iap.transform));
				item.id = "coin." + i;
				Btn(item.transform, "Purchase_coin." + i, item, "Purchase");
			}
			Btn(iap.transform, "WatchAds", iap, "WatchAds");
			Btn(iap.transform, "Close", iap, "Close");
			return iap;
		}

		static void GameAssets()
		{
			Vehicle car = Pooled<Vehicle>("car", Global.TagVehicle);
			car.body = car.gameObject.AddComponent<Rigidbody>();
			car.body.mass = 100f;
			// Centre 0.75 with height 1.5 puts the box's base at the car's origin, spanning y 0 to
			// 1.5.
			Box(car, new Vector3(0f, 0.75f, 0f), new Vector3(2f, 1.5f, 4f));
			vehicles = Pool<GameController.VehicleDescriptor, Vehicle>(car);

			Obstacle barrier = Pooled<Obstacle>("barrier", Global.TagObstacle);
			Box(barrier, new Vector3(0f, 0.5f, 0f), new Vector3(2.5f, 1f, 1f));
			obstacles = Pool<GameController.ObstacleDescriptor, Obstacle>(barrier);

			Character fan = Pooled<Character>("fan");
			// Fill makes the meshes child first, and the renderer goes on that child, not on the
			// fan itself.
			Fill(fan).meshes.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Paint("fan", Color.green);
			characters = Pool<GameController.CharacterDescriptor, Character>(fan);

			TeloletArea area = Pooled<TeloletArea>("telolet_area", Global.TagTelolet);
			area.audioSource = area.gameObject.AddComponent<AudioSource>();
			// Set before Fill so Fill keeps it; centred 20 ahead with size 40, the trigger covers
			// x -20 to 20 and z 0 to 40, which holds the character offsets at z 10, 20 and 30.
			area.trigger = Box(area, new Vector3(0f, 1f, 20f), new Vector3(40f, 4f, 40f), true);
			area.charOffets = new[] { new Vector3(-10f, 0f, 10f), new Vector3(10f, 0f, 20f), new Vector3(-10f, 0f, 30f) };
			area.soundTeloletShouts = Clips("shout", 2);
			telolets = Pool<GameController.TeloletDescriptor, TeloletArea>(Fill(area));

			Coin coin = Pooled<Coin>("coin", Global.TagCoin);
			Box(coin, Vector3.zero, Vector3.one, true);
			coins = Pool<GameController.CoinDescriptor, Coin>(coin);

			alerts = Pool<GameController.AlertDescriptor, Alert>(Fill(Pooled<Alert>("alert")));
			popupCoins = Pool<GameController.PopupCoinDescriptor, PopupCoin>(Pooled<PopupCoin>(Global.PopupCoin1), Pooled<PopupCoin>(Global.PopupCoin20));

			ShadowProjector projector = Pooled<ShadowProjector>(Global.AIShadowProjId);
			projector.drawer = projector.gameObject.AddComponent<DrawTargetObject>();
			// drawer is set beforehand and target named in skip, so Fill leaves both and builds
			// only the other engine fields.
			Fill(projector, null, "target");
			projector.offset = new Vector3(0f, 5f, 0f);
			// The offset puts the projector 5 above, and 90 degrees about x turns its forward axis
			// straight down.
			projector.rotation = new Vector3(90f, 0f, 0f);
			projectors = Pool<GameController.ShadowProjectorDescriptor, ShadowProjector>(projector);

			themes = new[] {
				Theme("countryside", new Color(0.4f, 0.7f, 0.3f), false),
				Theme("city", new Color(0.6f, 0.6f, 0.6f), true)
			};
		}

		static Theme Theme(string id, Color ground, bool city)
		{
			Theme theme = ScriptableObject.CreateInstance<Theme>();
			theme.name = theme.id = id;
			theme.groundColor = ground;

			Road road = Pooled<Road>("road_" + id, Global.TagRoad);
			road.length = 20f;
			road.leftGrounds = new MeshRenderer[2];
			road.rightGrounds = new MeshRenderer[2];
			for (int i = 0; i < 2; i++) {
				road.leftGrounds[i] = Add<MeshRenderer>("left" + i, road.transform);
				road.rightGrounds[i] = Add<MeshRenderer>("right" + i, road.transform);
				// Each index gets its own material, shared by the left and right ground at that
				// index.
				road.leftGrounds[i].sharedMaterial = road.rightGrounds[i].sharedMaterial = Paint("ground_" + id, ground);
			}
			Road.SpawnLocation[] both = { Road.SpawnLocation.Left, Road.SpawnLocation.Right };
			road.treeSpawnLocations = both;
			// Spawn locations follow the props each theme has: the city gets buildings and no
			// mountains, the countryside mountains and no buildings, and both get trees on either
			// side.
			road.mountainSpawnLocations = city ? new Road.SpawnLocation[0] : both;
			road.buildingSpawnLocations = city ? both : new Road.SpawnLocation[0];
			theme.roads = Pool<Theme.RoadDescriptor, Road>(road);

			theme.trees = Pool<Theme.PropTreeDescriptor, PropTree>(Prop<PropTree>("tree_" + id));
			theme.mountains = Pool<Theme.PropMountainDescriptor, PropMountain>(city ? new PropMountain[0] : new[] { Prop<PropMountain>("mountain_" + id) });
			theme.buildings = Pool<Theme.PropBuildingDescriptor, PropBuilding>(city ? new[] { Prop<PropBuilding>("building_" + id) } : new PropBuilding[0]);
			return theme;
		}

		static T Prop<T>(string id) where T : ControllableObject
		{
			T prop = Pooled<T>(id);
			prop.gameObject.layer = LayerMask.NameToLayer(Global.LayerCullFarAway);
			prop.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Paint(id, Color.white);
			return prop;
		}

		// Scene 0: the preloader, with the objects kept for the whole run

		static void BuildPreloader()
		{
			// Analytics, AdsManager and AudioManager mark themselves DontDestroyOnLoad in Awake
			// and destroy any later copy of themselves.
			Add<Global>("Global").shopData = shopData;
			Add<Analytics>("Analytics");
			Add<AdsManager>("AdsManager");
			// Fill gives AudioManager its musicSource and effectSource as AudioSource children.
			Fill(Add<AudioManager>("AudioManager"));
			WindowManager windowManager = Fill(Add<WindowManager>("WindowManager"));
			// One descriptor per window prefab from BuildAssets, in the same order.
			windowManager.descriptors = Array.ConvertAll(windows, w => new WindowManager.WindowDescriptor { prefab = w });

			SceneLoader loader = Add<SceneLoader>("SceneLoader");
			loader.canvasGroup = loader.gameObject.AddComponent<CanvasGroup>();
			loader.canvasGroup.alpha = 0f;
			loader.bar = Add<Bar>("Bar", loader.transform);
			loader.bar.fill = loader.bar.gameObject.AddComponent<Image>();
			loader.bar.color = Color.white;

			Add<Canvas>("Canvas");
			Add<ScenePreloader>("ScenePreloader");
		}

		// Scene 1: the menu

		static void BuildMenu()
		{
			Camera camera = Add<Camera>("Main Camera");
			camera.tag = "MainCamera";
			// This spot matches MenuMain's cameraPosition below, z -10.
			camera.transform.position = new Vector3(0f, 1f, -10f);

			Transform canvas = Add<Canvas>("Canvas").transform;
			BusDisplay display = Add<BusDisplay>("BusDisplay", canvas);
			// The display's body is a Rigidbody on its own child, set before Fill so Fill keeps
			// it.
			display.display = Add<Rigidbody>("display");
			display.sensitivity = 10f;
			Fill(display);

			SceneMenu sceneMenu = Add<SceneMenu>("SceneMenu");
			sceneMenu.busDiplay = display;
			sceneMenu.bgm = Clip("bgm_menu");

			// Fill runs before On because buttonGPGS and buttonLeaderboard are created by it.
			MenuMain main = Fill(Menu<MenuMain>("MenuMain", canvas, camera, -10f, true));
			On(main.buttonGPGS, main, "ShowGPGS");
			On(main.buttonLeaderboard, main, "ShowLeaderboard");
			Btn(main.transform, "WatchAds", main, "WatchAds");
			Btn(main.transform, "ShowIAP", main, "ShowIAP");
			// The button name carries ChangeMenu's argument, 1 here and 0 on the shop and result
			// menus, so each can be tapped by name.
			Btn(main.transform, "ChangeMenu1", sceneMenu, "ChangeMenu", 1);

			// The stat bars, upgrade buttons, buttonUnlock and its price are set before Fill so
			// Fill keeps them; the buttons Fill does create are wired after it.
			MenuShop shop = Menu<MenuShop>("MenuShop", canvas, camera, -8f, false);
			shop.display = display;
			shop.columnUpgrade = Add<RectTransform>("columnUpgrade", shop.transform);
			foreach (string stat in stats) {
				Bar bar = Add<Bar>("bar" + stat, shop.transform);
				bar.fill = bar.gameObject.AddComponent<Image>();
				bar.color = Color.white;
				BarMaxLevel max = Add<BarMaxLevel>("barMax" + stat, shop.transform);
				max.fill = max.gameObject.AddComponent<Image>();
				max.bar = bar;
				Set(shop, "bar" + stat, bar);
				Set(shop, "barMax" + stat, max);
				// Upgrade buttons sit under columnUpgrade, and each calls Upgrade plus the stat,
				// e.g. UpgradeEngine.
				Set(shop, "buttonUpgrade" + stat, Btn(shop.columnUpgrade, "buttonUpgrade" + stat, shop, "Upgrade" + stat));
			}
			shop.buttonUnlock = Btn(shop.transform, "buttonUnlock", shop, "UnlockBus");
			shop.buttonUnlockPrice = Add<Text>("buttonUnlockPrice", shop.buttonUnlock.transform);
			Fill(shop);
			On(shop.buttonPlay, shop, "Play");
			On(shop.buttonShare, shop, "Share");
			// Both share buttons call the same Share method.
			On(shop.buttonShareToUnlock, shop, "Share");
			foreach (string method in new[] { "Previous", "Next", "WatchAds", "ShowIAP" }) {
				Btn(shop.transform, method, shop, method);
			}
			Btn(shop.transform, "ChangeMenu0", sceneMenu, "ChangeMenu", 0);

			MenuResult result = Menu<MenuResult>("MenuResult", canvas, camera, -12f, false);
			result.columnNew = Add<RectTransform>("columnNew", result.transform);
			result.columnDiff = Add<RectTransform>("columnDiff", result.transform);
			// Every public field named new… becomes an Image under columnNew and every diff… a
			// Text under columnDiff, all before Fill; a field of another type would make SetValue
			// throw ArgumentException.
			foreach (FieldInfo f in typeof(MenuResult).GetFields()) {
				if (f.Name.StartsWith("new")) {
					f.SetValue(result, Add<Image>(f.Name, result.columnNew));
				} else if (f.Name.StartsWith("diff")) {
					f.SetValue(result, Add<Text>(f.Name, result.columnDiff));
				}
			}
			Fill(result);
			foreach (string method in new[] { "PlayAgain", "WatchAds", "ShowLeaderboard" }) {
				Btn(result.transform, method, result, method);
			}
			Btn(result.transform, "ChangeMenu0", sceneMenu, "ChangeMenu", 0);
			Btn(result.transform, "ChangeMenu1", sceneMenu, "ChangeMenu", 1);

			// Order here is main, shop, result.
			sceneMenu.menuList = new MenuBase[] { main, shop, result };
		}

		static T Menu<T>(string name, Transform canvas, Camera camera, float cameraZ, bool active) where T : MenuBase
		{
			T menu = Add<T>(name, canvas, active);
			menu.mainCamera = camera;
			// Menu cameras share x 0 and y 1 and differ only in z: main -10, shop -8, result -12.
			menu.cameraPosition = new Vector3(0f, 1f, cameraZ);
			return menu;
		}

		// Scene 2: the game

		static void BuildGame()
		{
			Player player = Add<Player>("Player");
			player.body = player.gameObject.AddComponent<Rigidbody>();
			player.audioSource = player.gameObject.AddComponent<AudioSource>();
			// The fever trail starts inactive; GameController later gets this same object.
			player.feverTrail = Fill(Add<FeverTrail>("FeverTrail", player.transform, false));
			player.soundTurns = Clips("soundTurn", 2);
			player.soundHits = Clips("soundHit", 2);
			// Fill comes after body, audio source, trail and clip arrays are set, so it builds
			// only what is left.
			Fill(player);

			PlayerCamera playerCamera = Add<PlayerCamera>("PlayerCamera");
			playerCamera.tag = "MainCamera";
			playerCamera.player = player;
			playerCamera.offset = new Vector3(0f, 4f, -9f);
			playerCamera.curvedCamera = playerCamera.gameObject.AddComponent<CurvedCamera>();
			playerCamera.curvedCamera.camera = playerCamera.gameObject.AddComponent<Camera>();
			playerCamera.curvedCamera.preCullFOV = 90f;
			playerCamera.curvedCamera.FOV = 60f;

			GameController gc = Add<GameController>("GameController");
			gc.player = player;
			gc.playerCamera = playerCamera;
			gc.feverTrail = player.feverTrail;
			gc.objects = Obj("objects", gc.transform).transform;
			gc.smoke = Add<ParticleSystem>("smoke", gc.transform);
			gc.crashSmoke = Add<ParticleSystem>("crashSmoke", gc.transform);
			gc.vehicleDescriptors = vehicles;
			gc.obstacleDescriptors = obstacles;
			gc.characterDescriptors = characters;
			gc.teloletDescriptors = telolets;
			gc.coinDescriptors = coins;
			gc.alertDescriptors = alerts;
			gc.popupCoinDescriptors = popupCoins;
			gc.shadowProjectorDescriptors = projectors;
			gc.themes = themes;

			Transform canvas = Add<Canvas>("Canvas").transform;
			// Engine fields of the controller get their children under the canvas;
			// windowTutorialTelolet is skipped because it is built below with its own button, and
			// textItemCount is left unset.
			Fill(gc, canvas, "windowTutorialTelolet", "textItemCount");
			// Fill made these texts just above, so they exist to be set here.
			gc.textCoin.text = gc.textScore.text = gc.textSpeed.text = "0";
			On(gc.buttonMute, gc, "Mute");
			On(gc.buttonUnmute, gc, "Unmute");
			Btn(canvas, "Pause", gc, "Pause");

			gc.panelActionAirTime = Fill(Add<PanelAction>("panelActionAirTime", canvas, false));
			gc.panelActionSideWheelie = Fill(Add<PanelAction>("panelActionSideWheelie", canvas, false));
			gc.panelAction1000pts = Add<PanelAction>("panelAction1000pts", canvas, false);
			// panelAction1000pts is not filled; its only child is this bonus text naming
			// Player1000ptsBonus coins.
			Add<Text>("bonus", gc.panelAction1000pts.transform).text = "+" + Global.Player1000ptsBonus + " coins";

			PanelTelolet panel = gc.panelTelolet = Add<PanelTelolet>("PanelTelolet", canvas, false);
			// The sign image comes from its own prefab, not a child of the panel; sprites and the
			// seven note clips are set before Fill.
			panel.sign = EngineHost.Prefab("sign").AddComponent<Image>();
			panel.signSprites = new[] { Art("sign0"), Art("sign1"), Art("sign2"), Art("sign3") };
			panel.soundNotes = Clips("soundNote", 7);
			Fill(panel);
			for (int i = 0; i < 4; i++) {
				// Buttons OnClick0 to OnClick3 pass their index to the one OnClick method.
				Btn(panel.transform, "OnClick" + i, panel, "OnClick", i);
			}

			FeverBar feverBar = gc.feverBar = Add<FeverBar>("FeverBar", canvas);
			feverBar.controller = gc;
			feverBar.fill = feverBar.gameObject.AddComponent<Image>();
			Fill(feverBar);
			CollectedStars stars = feverBar.collectedStars = Add<CollectedStars>("CollectedStars", feverBar.transform);
			// The stars' destination is the fever bar's own fill.
			stars.destination = feverBar.fill.transform;
			stars.lerp = 0.1f;
			Fill(stars);

			gc.feverText = Add<FeverText>("FeverText", canvas, false);
			gc.feverText.animator = gc.feverText.gameObject.AddComponent<Animator>();

			// controller and lights are set after Fill, as one is a game type and the other an
			// array, neither of which Fill builds.
			StartingLights lights = gc.startingLights = Fill(Add<StartingLights>("StartingLights", canvas));
			lights.controller = gc;
			lights.lights = new[] { Add<Image>("light0", lights.transform), Add<Image>("light1", lights.transform), Add<Image>("light2", lights.transform) };

			// The revive, tutorial and pause windows start inactive, so tap and screen skip their
			// buttons until the game shows them.
			gc.windowRevive = Add<WindowRevive>("WindowRevive", canvas, false);
			gc.windowRevive.controller = gc;
			Btn(gc.windowRevive.transform, "Revive", gc.windowRevive, "Revive");
			Btn(gc.windowRevive.transform, "Quit", gc.windowRevive, "Quit");

			gc.windowTutorialTelolet = Add<RectTransform>("windowTutorialTelolet", canvas, false);
			Btn(gc.windowTutorialTelolet, "HideTutorial", gc, "HideTutorial");

			gc.pause = Add<Pause>("PauseWindow", canvas, false);
			gc.pause.controller = gc;
			Btn(gc.pause.transform, "OnClick", gc.pause, "OnClick");
		}
	}
}
