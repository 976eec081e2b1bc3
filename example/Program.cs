// The host's part of the engine: builds the "menu" and "game" scenes as their scene files would,
// loads "menu", then takes one command a line from standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Every public method works on the static engine state in UnityEngine.Engine, so Start must run
/// before any Do. Commands then act on whatever scene Start or a later LoadScene made current.
/// </summary>
public static class Host
{
	/// <summary>
	/// Three level themes, in this order; Menu builds every sprite array of the level selection
	/// from it, one sprite per mode, such as "forest bar", "desert bar" and "snow bar".
	/// </summary>
	static readonly string[] modes = { "forest", "desert", "snow" };

	// The pedal and steer buttons: what they send to the player's car when held (1) and let go (0).
	static readonly Dictionary<string, Action<M_VehicleController, float>> pedals = new()
	{
		["Gas"] = (car, v) => car.CarAccelForward(v),
		["Brake"] = (car, v) => car.CarAccelBack(v),
		["Left"] = (car, v) => car.CarSteer(-v),
		["Right"] = (car, v) => car.CarSteer(v),
	};

	/// <summary>
	/// Reads until the end of input. An exception from a command only prints its message, so the
	/// loop and the scene go on. Commands that return an empty string print nothing, not even a
	/// newline.
	/// </summary>
	public static void Main()
	{
		Start();
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			try
			{
				Console.Write(Do(line));
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}
	}

	/// <summary>
	/// The prices must be in the catalogue before the menu loads, because MyIAPManager's Awake
	/// initialises the store, and the store looks up each product's price there. LoadScene only
	/// marks the scene as pending; Frame loads it and runs its first frame.
	/// </summary>
	public static void Start()
	{
		Time.timeScale = 1;
		UnityPurchasing.catalogue[MyIAPManager.removeAdsId] = "$1.99";
		UnityPurchasing.catalogue[MyIAPManager.unlockAllId] = "$4.99";
		SceneManager.scenes["menu"] = Menu;
		SceneManager.scenes["game"] = Game;
		SceneManager.LoadScene("menu");
		Engine.Frame();
	}

	/// <summary>
	/// Runs one command, then a frame; returns what it has to say.
	/// </summary>
	public static string Do(string line)
	{
		// Runs of spaces give no empty words, so "click  Play" reads as two words.
		string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// Whenever there are at least two words, the last one names the target; for "enter player
		// Coin1" it is Coin1. Find gives null when no active object has that name.
		GameObject target = w.Length > 1 ? Find(w[w.Length - 1]) : null;
		// Only with three or more words does the second word name the car. "player" means the
		// first object with an M_VehicleController, which in these scenes only cars built by Car
		// carry.
		GameObject car = w.Length > 2 ? (w[1] == "player" ? Object.FindObjectOfType<M_VehicleController>()?.gameObject : Find(w[1])) : null;
		// An empty line gives null and falls to the help text.
		switch (w.FirstOrDefault())
		{
			case "look":
				return Look();
			case "wait":
				// Sixty frames per second asked for, so "wait 0.5" runs 30 frames. Each frame
				// advances game time by timeScale/60, so the wait covers S times timeScale of game
				// time.
				for (int i = 0; i < float.Parse(w[1]) * 60; i++)
				{
					Engine.Frame();
				}
				// Returns before the trailing frame below, so wait adds no extra frame.
				return "";
			case "press":
			case "release":
				// Key names match without regard to case, so "press leftshift" works. An unknown
				// name throws, and Main prints the message.
				KeyCode key = Enum.Parse<KeyCode>(w[1], true);
				(w[0] == "press" ? (Action<KeyCode>)Input.Press : Input.Release)(key);
				// Input applies the change from the next frame on, which is the frame run at the
				// end of Do.
				break;
			case "click":
			case "hold":
			case "letgo":
				// Nothing happens to a hidden or not interactable button.
				Button button = target?.GetComponent<Button>();
				// click runs the listeners. hold and letgo look up the button's name in pedals, so
				// they act only on Gas, Brake, Left and Right; any other name throws from the
				// dictionary.
				if (button?.interactable == true && w[0] == "click")
				{
					button.onClick?.Invoke();
				}
				else if (button?.interactable == true)
				{
					// hold sends 1 and letgo sends 0 to the first M_VehicleController found.
					pedals[w[1]](Object.FindObjectOfType<M_VehicleController>(), w[0] == "hold" ? 1 : 0);
				}
				break;
			case "enter":
			case "stay":
			case "leave":
			case "hit":
				if (w[0] == "hit")
				{
					// hit sends a collision at the target's position without moving the car.
					car.SendMessage("OnCollisionEnter", new Collision { gameObject = target, contacts = new[] { new ContactPoint { point = target.transform.position } } });
					break;
				}
				if (w[0] != "leave")
				{
					// enter and stay first move the car onto the target's position, so its scripts
					// see it there. leave keeps the car where it is.
					car.transform.position = target.transform.position;
				}
				// The argument is null when the target has no Collider.
				car.SendMessage(w[0] == "enter" ? "OnTriggerEnter" : w[0] == "stay" ? "OnTriggerStay" : "OnTriggerExit", target.GetComponent<Collider>());
				break;
			case "send":
				// The optional number is passed boxed as an int. Without it null is passed, and
				// MonoBehaviour.Call gives no argument to a method that takes none.
				Find(w[1]).SendMessage(w[2], w.Length > 3 ? int.Parse(w[3]) : null);
				break;
			default:
				return "commands: look, wait S, press/release KEY, click/hold/letgo BUTTON, enter/stay/leave/hit CAR OBJECT, send OBJECT METHOD [NUMBER]\n";
		}
		// Every command except look, wait and the help ends with one frame, so its effects show in
		// the next look.
		Engine.Frame();
		return "";
	}

	/// <summary>
	/// The active object of that name in the scene.
	/// </summary>
	public static GameObject Find(string name) => Engine.Components<Transform>().FirstOrDefault(t => t.name == name)?.gameObject;

	static string Look()
	{
		// The format "0.##" prints a scale of 1 as "x1" and 0.5 as "x0.5".
		StringBuilder s = new StringBuilder($"scene {SceneManager.GetActiveScene().name}, time x{Time.timeScale:0.##}\n");
		// Both scenes build a Canvas. Enumerating its Transform yields its direct children, and
		// only those active themselves are listed.
		s.AppendLine("panels: " + string.Join(", ", Find("Canvas").transform.Cast<Transform>().Where(c => c.gameObject.activeSelf).Select(c => c.name)));
		foreach (Component c in Engine.Components<Component>())
		{
			s.Append(c is Text t ? t.name + ": " + t.text + "\n" : c is TextMeshPro m ? "label over a car: " + m.text + "\n" : "");
			// Buttons made by Click are Images too, so a level button shows as "[Level3 desert
			// button, locked]". Trim drops the trailing space when the sprite is null.
			s.Append(c is Image i ? "[" + (i.name + " " + i.sprite?.name).Trim() + (i.GetComponent<Button>()?.interactable == false ? ", locked" : "") + "]\n" : "");
		}
		GameManager gm = Object.FindObjectOfType<GameManager>();
		M_VehicleController car = Object.FindObjectOfType<M_VehicleController>();
		if (gm != null)
		{
			// Only the game scene has a GameManager. The light reads green when the green
			// material's colour equals Color.green, and red otherwise.
			s.AppendLine("sky " + RenderSettings.skybox.name + ", light " + (gm.lightsMatGreen.color.Equals(Color.green) ? "green" : "red") + (gm.vehicleCamera.GetComponent<CameraFilterPack_FX_EarthQuake>().enabled ? ", camera shaking" : ""));
		}
		if (car != null)
		{
			VehicleControl v = car.GetComponent<VehicleControl>();
			s.AppendLine($"car at {car.transform.position}, heading {car.transform.eulerAngles.y:0}, speed {v.speed:0}" + (v.shift ? ", nitro on" : "") + (car.psCollision.isPlaying ? ", sparks" : ""));
		}
		// Keys are sorted so the line keeps a stable order between runs.
		s.AppendLine("saved: " + string.Join(", ", PlayerPrefs.All.OrderBy(p => p.Key).Select(p => p.Key + "=" + p.Value)));
		return s.ToString();
	}

	/// <summary>
	/// parent may be a GameObject, a Transform or null; anything else also leaves the object a
	/// root. The position is set after parenting, so x, y and z are relative to the parent.
	/// </summary>
	static GameObject Make(string name, object parent = null, float x = 0, float y = 0, float z = 0)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = (parent as GameObject)?.transform ?? parent as Transform;
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	/// <summary>
	/// A prefab: kept out of the scene until copied in.
	/// </summary>
	static GameObject Prefab(string name)
	{
		GameObject go = Make(name);
		// The GameObject constructor adds every new object to the roots. Taking it out hides the
		// object, and the children later built under it, from Components and FindObjectOfType, and
		// Engine.Load never wakes it.
		Engine.roots.Remove(go);
		return go;
	}

	/// <summary>
	/// Hiding a panel during the build only marks it, because no script has woken yet. Its scripts
	/// wake when the panel is first shown.
	/// </summary>
	static GameObject Panel(string name, Transform canvas, bool active)
	{
		GameObject panel = Make(name, canvas);
		panel.SetActive(active);
		return panel;
	}

	static Text Label(string name, GameObject parent, string text = "")
	{
		Text t = Make(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static Image Picture(string name, GameObject parent) => Make(name, parent).AddComponent<Image>();

	static Button Click(string name, GameObject parent, params Action[] calls)
	{
		Button b = Picture(name, parent).gameObject.AddComponent<Button>();
		// Combine calls the actions in the given order. With none, onClick stays null, which the
		// click command passes over through ?.Invoke.
		b.onClick = (Action)Delegate.Combine(calls);
		return b;
	}

	static Sprite Art(string name) => new Sprite { name = name };

	/// <summary>
	/// A flat box: sx and sz are its sizes on the ground, and its height is always 0.2. Raycast
	/// treats it as a box of that scale.
	/// </summary>
	static GameObject Solid(string name, GameObject parent, string tag, float x, float z, float sx = 1, float sz = 1, float y = 0)
	{
		GameObject go = Make(name, parent, x, y, z);
		go.tag = tag;
		go.transform.localScale = new Vector3(sx, 0.2f, sz);
		go.AddComponent<Collider>();
		return go;
	}

	static void Sound()
	{
		GameObject go = Make("SoundManager");
		go.AddComponent<AudioSource>();
		SoundManager sound = go.AddComponent<SoundManager>();
		sound.bipClip = new AudioClip { name = "bip" };
		sound.beepClip = new AudioClip { name = "beep" };
		sound.buttonClickClip = new AudioClip { name = "click" };
		sound.coinPickClip = new AudioClip { name = "coin" };
	}

	static void Menu()
	{
		Sound();
		Make("IAP").AddComponent<MyIAPManager>();
		Transform canvas = Make("Canvas").transform;
		GameObject vehicles = Panel("VehicleSelection", canvas, true);
		GameObject levels = Panel("LevelSelection", canvas, false);
		GameObject loading = Panel("Loading", canvas, false);
		GameObject shop = Panel("Shop", canvas, false);
		// Play hides the vehicle panel, then shows the level panel.
		Click("Play", vehicles, () => vehicles.SetActive(false), () => levels.SetActive(true));
		Click("OpenShop", vehicles, () => shop.SetActive(true));

		LevelSelection select = levels.AddComponent<LevelSelection>();
		select.vehicleSelectionPanel = vehicles;
		select.loadingPanel = loading;
		select.levelLockSprite = Art("lock");
		select.barImg = Picture("Bar", levels);
		select.sideImg = Picture("Side", levels);
		select.barSprites = modes.Select(m => Art(m + " bar")).ToArray();
		select.sideImgSprites = modes.Select(m => Art(m + " side")).ToArray();
		select.buttonSprites = modes.Select(m => Art(m + " button")).ToArray();
		select.levelButtons = new Button[10];
		for (int i = 0; i < 10; i++)
		{
			// Each closure needs its own copy of the number. The loop variable is shared, so after
			// the loop it would read 10 in every closure.
			int level = i;
			select.levelButtons[i] = Click("Level" + (i + 1), levels, () => select.SelectLevel(level));
			Label("Number" + (i + 1), select.levelButtons[i].gameObject, (i + 1).ToString());
		}
		Click("Back", levels, select.Back);

		IAPPanel panel = shop.AddComponent<IAPPanel>();
		panel.coinsText = Label("ShopCoins", shop);
		panel.reward1Text = Label("Pack1Ads", shop);
		panel.reward2Text = Label("Pack2Ads", shop);
		Click("Pack1", shop, panel.BuyCoinPack1);
		Click("Pack2", shop, panel.BuyCoinPack2);
		LocalPrice removeAds = Click("RemoveAds", shop, panel.RemoveAds).gameObject.AddComponent<LocalPrice>();
		removeAds.price = Label("RemoveAdsPrice", removeAds.gameObject);
		removeAds.isRemoveAd = true;
		LocalPrice unlockAll = Click("UnlockAll", shop, panel.UnlockAllVehicles).gameObject.AddComponent<LocalPrice>();
		unlockAll.price = Label("UnlockAllPrice", unlockAll.gameObject);
		unlockAll.isUnlockAll = true;
		Click("CloseShop", shop, panel.Back);
	}

	static void Game()
	{
		Sound();
		GameObject camera = Make("Camera");
		// The effect starts off; look reports "camera shaking" only while it is enabled.
		camera.AddComponent<CameraFilterPack_FX_EarthQuake>().enabled = false;
		GameManager gm = Make("GameManager").AddComponent<GameManager>();
		gm.vehicleCamera = camera.AddComponent<VehicleCamera>();
		gm.positionManager = Make("PositionManager").AddComponent<PositionManager>();
		gm.forestSkybox = new Material { name = "forest" };
		gm.desertSkybox = new Material { name = "desert" };
		gm.snowSkybox = new Material { name = "snow" };
		gm.lightsMatRed = new Material { name = "red light" };
		gm.lightsMatGreen = new Material { name = "green light" };
		gm.ss = "screenshot";

		Transform canvas = Make("Canvas").transform;
		GameObject hud = Panel("Hud", canvas, true);
		GameObject play = gm.gameplayPanel = Panel("GameplayPanel", canvas, false);
		gm.pausePanel = Panel("PausePanel", canvas, false);
		gm.missionCompletePanel = Panel("MissionCompletePanel", canvas, false);
		gm.missionFailPanel = Panel("MissionFailPanel", canvas, false);
		gm.coinsText = Label("Coins", hud);
		gm.countText = Label("Count", hud);
		gm.countText.gameObject.AddComponent<Animator>();
		gm.lapTextAnim = Label("LapAnim", hud);
		gm.lapTextAnim.gameObject.SetActive(false);
		gm.lapText = Label("Lap", play, "Lap 1");
		// PositionManager writes the i-th ranked name to rankText[i], so a race can rank at most
		// these four cars.
		gm.rankText = Enumerable.Range(1, 4).Select(i => Label("Rank" + i, play)).ToArray();
		gm.fuelBar = Picture("Fuel", play);
		gm.nitroBar = Picture("Nitro", play);
		foreach (string pedal in pedals.Keys)
		{
			// Pedal buttons get no click action; hold and letgo drive them through pedals.
			Click(pedal, play);
		}
		Click("Pause", play, gm.Pause);
		Click("Resume", gm.pausePanel, gm.Resume);
		gm.positionText = Label("Position", gm.missionCompletePanel);
		// Each end panel gets its own Home and Restart, so these names repeat. Find reaches only
		// the one on the panel that is shown.
		foreach (GameObject panel in new[] { gm.pausePanel, gm.missionCompletePanel, gm.missionFailPanel })
		{
			Click("Home", panel, gm.Home);
			Click("Restart", panel, gm.Restart);
		}
		Click("Next", gm.missionCompletePanel, gm.Next);

		gm.vehicles = new[] { Car("Car1"), Car("Car2") };
		// Select passes the indices 0 to 29, which build Level1 to Level30 as prefabs.
		gm.levels = Enumerable.Range(0, 30).Select(Level).ToArray();
		gm.aiPathsTransform = Make("AIPaths").transform;
		// Path i copies level i's checkpoints, in order, as waypoints at the same local x and z:
		// (0,0), (0,150) and (60,75). Unlike the levels, the paths are in the scene.
		for (int i = 0; i < 30; i++)
		{
			GameObject path = Make("AIPath" + (i + 1), gm.aiPathsTransform);
			path.AddComponent<AIPath>();
			foreach (Transform point in gm.levels[i].GetComponent<TrackInfo>().checkPoints)
			{
				Make("Waypoint", path, point.localPosition.x, 0, point.localPosition.z);
			}
		}
		gm.aiVehicles = new AIVehicle[3];
		for (int i = 0; i < 3; i++)
		{
			// i - 1 runs -1, 0, 1, so the AI cars start at x -4, 0 and 4, all at z -4.
			GameObject ai = Make("AI" + (i + 1), null, 4 * (i - 1), 0, -4);
			Driver(ai, "AI " + (i + 1));
			gm.aiVehicles[i] = ai.AddComponent<AIVehicle>();
			// Disabled before Load wakes the scene, so the frame loop gives this script neither
			// Start nor Update.
			gm.aiVehicles[i].enabled = false;
		}
	}

	static GameObject Car(string name)
	{
		GameObject car = Prefab(name);
		Make("Body", car);
		M_VehicleController controller = car.AddComponent<M_VehicleController>();
		// Half a unit above the car's origin.
		controller.rayCastPos = Make("RayCastPos", car, 0, 0.5f, 0).transform;
		controller.hitMovePos = Make("HitMovePos", car).transform;
		controller.psNitro = Make("NitroFlame", car).AddComponent<ParticleSystem>();
		controller.psCollision = Make("Sparks", car).AddComponent<ParticleSystem>();
		controller.coinParticle = Make("CoinShine", car).AddComponent<ParticleSystem>();

		VehicleControl control = car.AddComponent<VehicleControl>();
		control.myRigidbody = car.AddComponent<Rigidbody>();
		control.carSetting = new VehicleControl.CarSetting();
		control.carSounds = new VehicleControl.CarSounds
		{
			IdleEngine = car.AddComponent<AudioSource>(),
			LowEngine = car.AddComponent<AudioSource>(),
			HighEngine = car.AddComponent<AudioSource>(),
			nitro = car.AddComponent<AudioSource>(),
			switchGear = car.AddComponent<AudioSource>(),
		};

		Driver(car, "You");
		return car;
	}

	static void Driver(GameObject car, string name)
	{
		InfoList info = car.AddComponent<InfoList>();
		info.p_name = name;
		info.textMesh = Make("Label", car).AddComponent<TextMeshPro>();
		info.textMesh.text = name;
	}

	/// <summary>
	/// Level i: three checkpoints in a loop, the first on the start line; a right turn to heading
	/// 90 over an upper and a lower lane beside the grass; two coins, two hurdles and a wall.
	/// </summary>
	static GameObject Level(int i)
	{
		GameObject level = Prefab("Level" + (i + 1));
		// Centred at z 100 and 400 long, the road runs from z -100 to 300 and is 200 wide, sunk to
		// y -1.
		Solid("Road", level, "Road", 0, 100, 200, 400, -1);
		GameObject checkPoints = Make("CheckPoints", level);
		level.AddComponent<TrackInfo>().checkPoints = checkPoints.transform;
		// Three checkpoints at (x, z) = (0,0), (0,150) and (60,75), each 20 wide and 2 deep,
		// tagged for laps.
		LapTriggerScript[] points = new[] { (0, 0), (0, 150), (60, 75) }.Select((p, n) => Solid("CheckPoint" + n, checkPoints, "LapCheckPoint", p.Item1, p.Item2, 20, 2).AddComponent<LapTriggerScript>()).ToArray();
		for (int n = 0; n < points.Length; n++)
		{
			// Each checkpoint links to the next, and the last wraps to the first: 0 to 1, 1 to 2,
			// 2 to 0.
			points[n].nextTrigger = points[(n + 1) % points.Length].gameObject;
		}

		TurnAngleTrigger turn = Solid("Turn", level, "Untagged", 3, 100).AddComponent<TurnAngleTrigger>();
		// Overrides Solid's flat size with a trigger box 30 wide, 10 high and 20 long.
		turn.transform.localScale = new Vector3(30, 10, 20);
		turn.steerAmount = 1;
		turn.targetAngle = 90;
		Solid("UpperLane", level, "TurnUpper", 3, 100, 6, 20, -0.5f);
		Solid("LowerLane", level, "TurnLower", -3, 100, 6, 20, -0.5f);
		Solid("grassLower", level, "Grass", -9, 100, 6, 20, -0.5f);
		Solid("Coin1", level, "Coin", 0, 40);
		Solid("Coin2", level, "Coin", 0, 60);
		Solid("LeftHurdle", level, "LeftHurdle", -2, 120);
		Solid("RightHurdle", level, "RightHurdle", 2, 130);
		// A wall at x 12, 150 long, running from z 0 to 150.
		Solid("Wall", level, "Wall", 12, 75, 1, 150);
		return level;
	}
}
