/*
 * Builds and runs one race. Awake reads the chosen vehicle, mode and level from PlayerPrefs,
 * spawns the vehicle and level prefabs, and picks the matching AI path and skybox. It then
 * registers every AI car, and the player car after them, with the position manager. A countdown
 * coroutine drives the start lights and switches the AI cars on. The vehicle scripts reach this
 * object through the static instance to update the lap, coin and rank texts and to end the race.
 * The pause, resume and navigation buttons change the time scale and panels or reload a scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{

	public GameObject pausePanel;
	public GameObject gameplayPanel;
	public GameObject missionFailPanel;
	public GameObject missionCompletePanel;

	public GameObject[] vehicles;
	public GameObject[] levels;

	GameObject vehicleObj;
	GameObject levelObj;
	public Transform aiPathsTransform;
	public VehicleCamera vehicleCamera;

	public TrackInfo trackInfo;


	[HideInInspector]
	public AIPath aiPath;

	public Text[] rankText;

	public Text lapText;

	public Text lapTextAnim;

	public Text positionText;

	public Text coinsText;

	public Image fuelBar;
	public Image nitroBar;

	public AIVehicle[] aiVehicles;

	public PositionManager positionManager;

	public Material desertSkybox;
	public Material forestSkybox;
	public Material snowSkybox;

	[HideInInspector]
	public int totalLaps;

	/// <summary>
	/// Set by whichever of MissionFail or MissionComplete runs first, so any later call returns at
	/// once. A reloaded scene gets a new object where this starts false again.
	/// </summary>
	bool isGameOver;

	int currentVehicle;
	int currentLevel;
	int currentMode;


	/*
	0 == forest level
	*/

	public static GameManager instance;

	public Material lightsMatRed;
	public Material lightsMatGreen;

	public Text countText;

	public string ss;

	WaitForSeconds waitHalfSec = new WaitForSeconds(0.5f);

	void Awake()
	{
		instance = this;
		Application.targetFrameRate = 60;

		// Gameplay runs at 1.5x speed; Pause sets 0 and Resume sets it back to 1.5.
		Time.timeScale = 1.5f;

		currentVehicle = PlayerPrefs.GetInt("CurrentVehicle");
		int levelInMode = PlayerPrefs.GetInt("CurrentLevel");

		currentMode = PlayerPrefs.GetInt("Mode");
		// Levels are numbered ten per mode. Mode 1 with saved level 3 gives currentLevel 13, which
		// indexes both the levels array and the children of aiPathsTransform.
		currentLevel = (currentMode * 10) + levelInMode;

		vehicleObj = Instantiate(vehicles[currentVehicle]);
		levelObj = Instantiate(levels[currentLevel]);

		trackInfo = levelObj.GetComponent<TrackInfo>();

		// aiPathsTransform needs a child for every level index, in the same order as the levels
		// array.
		aiPath = aiPathsTransform.GetChild(currentLevel).GetComponent<AIPath>();

		vehicleCamera.target = vehicleObj.transform;

		// InfoList and M_VehicleController compare their lap counts against this value, so a race
		// is two laps.
		totalLaps = 2;

		// Levels 0 to 9 (mode 0) get the forest sky, 10 to 19 the desert sky, and anything higher
		// the snow sky.
		if (currentLevel < 10)
		{
			RenderSettings.skybox = forestSkybox;
		}
		else if (currentLevel < 20)
		{
			RenderSettings.skybox = desertSkybox;
		}
		else
		{
			RenderSettings.skybox = snowSkybox;
		}

		// The capacity of 4 is only an initial size, and the list grows if there are more AI cars.
		// The player car always ends up as the last entry.
		positionManager.listOfCars = new List<CarPos>(4);

		for (int i = 0; i < aiVehicles.Length; i++)
		{
			CarPos car = new CarPos();
			car.infoList = aiVehicles[i].GetComponent<InfoList>();
			positionManager.listOfCars.Add(car);
		}

		CarPos playerCar = new CarPos();
		playerCar.infoList = vehicleObj.GetComponent<InfoList>();
		positionManager.listOfCars.Add(playerCar);

		StartCoroutine(LightsAnim());
	}


	/// <summary>
	/// The waits use scaled time. At the 1.5 time scale, the 6 game seconds of countdown (3, 2 and
	/// 1 at 0, 1.5 and 3 s, the beep at 4 s, Go at 4.5 s, hidden at 6 s) pass in about 4 real
	/// seconds.
	/// </summary>
	IEnumerator LightsAnim()
	{
		lightsMatRed.SetColor("_Color", new Color(1, 0, 0));
		lightsMatGreen.SetColor("_Color", new Color(0, 0.2f, 0));

		countText.text = "3";
		// Rebind resets the text's Animator so its animation plays again for each new number.
		countText.GetComponent<Animator>().Rebind();
		SoundManager.instance.PlayOneShotClip(SoundManager.instance.bipClip);

		yield return new WaitForSeconds(1.5f);

		countText.text = "2";
		countText.GetComponent<Animator>().Rebind();
		SoundManager.instance.PlayOneShotClip(SoundManager.instance.bipClip);

		yield return new WaitForSeconds(1.5f);

		countText.text = "1";
		countText.GetComponent<Animator>().Rebind();
		SoundManager.instance.PlayOneShotClip(SoundManager.instance.bipClip);

		yield return new WaitForSeconds(1f);

		SoundManager.instance.PlayOneShotClip(SoundManager.instance.beepClip);


		yield return waitHalfSec;


		countText.text = "Go";
		countText.GetComponent<Animator>().Rebind();

		lightsMatRed.SetColor("_Color", new Color(0.5f, 0, 0));
		lightsMatGreen.SetColor("_Color", Color.green);

		// The gameplay panel and the AI car components are switched on only at Go.
		gameplayPanel.SetActive(true);

		for (int i = 0; i < aiVehicles.Length; i++)
		{
			aiVehicles[i].enabled = true;
		}

		yield return new WaitForSeconds(1.5f);
		countText.gameObject.SetActive(false);
	}


	void Update()
	{
		if (Input.GetKeyDown(KeyCode.P))
		{
			// Saves a screenshot named from ss. The same key also changes the time scale in
			// M_VehicleController.
			ScreenCapture.CaptureScreenshot(ss + ".png");
		}
	}


	public void MissionFail(int reason)
	{
		if (isGameOver == true)
		{
			return;
		}

		isGameOver = true;
		gameplayPanel.SetActive(false);

		int coins = PlayerPrefs.GetInt("Coins");
		coinsText.text = coins.ToString();

		StartCoroutine(MissionFailCoroutine());
	}


	IEnumerator MissionFailCoroutine()
	{
		yield return new WaitForSeconds(1);

		vehicleObj.SetActive(false);

		missionFailPanel.SetActive(true);
	}


	public void MissionComplete()
	{
		if (isGameOver == true)
		{
			return;
		}

		isGameOver = true;
		gameplayPanel.SetActive(false);

		int levelsUnlocked = PlayerPrefs.GetInt("Mode" + currentMode + "LevelsUnlocked");
		// Unlocks the next level of this mode only when the finished level is at or past the
		// highest unlocked one and that is below 9. Finishing level 2 with 2 stored saves 3, while
		// replaying level 1 changes nothing.
		if (currentLevel - currentMode * 10 >= levelsUnlocked && levelsUnlocked < 9)
		{
			levelsUnlocked++;
			PlayerPrefs.SetInt("Mode" + currentMode + "LevelsUnlocked", levelsUnlocked);
		}

		// Ranks 1 to 4 get a text; any other value leaves positionText as it was.
		int playerRank = vehicleObj.GetComponent<InfoList>().rank;

		if (playerRank == 1)
		{
			positionText.text = "1st";
		}
		else if (playerRank == 2)
		{
			positionText.text = "2nd";
		}
		else if (playerRank == 3)
		{
			positionText.text = "3rd";
		}
		else if (playerRank == 4)
		{
			positionText.text = "4th";
		}

		// Zeroes the engine, nitro and gear sounds, since the car object stays active after the
		// finish.
		VehicleControl vc = vehicleObj.GetComponent<VehicleControl>();
		vc.carSounds.HighEngine.volume = 0;
		vc.carSounds.IdleEngine.volume = 0;
		vc.carSounds.LowEngine.volume = 0;
		vc.carSounds.nitro.volume = 0;
		vc.carSounds.switchGear.volume = 0;

		StartCoroutine(MissionCompleteCoroutine());
	}


	IEnumerator MissionCompleteCoroutine()
	{
		yield return waitHalfSec;
		yield return waitHalfSec;

		// After one scaled second (two half-second waits), the body is made kinematic so physics
		// no longer moves it, and then the result panel opens.
		vehicleObj.GetComponent<Rigidbody>().isKinematic = true;

		missionCompletePanel.SetActive(true);
	}




	public void Pause()
	{
		// A zero time scale halts physics and every WaitForSeconds wait. Deactivating the vehicle
		// runs M_VehicleController.OnDisable, which zeroes its acceleration.
		Time.timeScale = 0;
		AudioListener.volume = 1;
		pausePanel.SetActive(true);
		gameplayPanel.SetActive(false);
		vehicleObj.SetActive(false);

		SoundManager.instance.PlayOneShotClip(SoundManager.instance.buttonClickClip);
	}



	public void Resume()
	{
		// Restores the 1.5 gameplay speed set in Awake, not 1.
		Time.timeScale = 1.5f;
		pausePanel.SetActive(false);
		gameplayPanel.SetActive(true);
		vehicleObj.SetActive(true);

		SoundManager.instance.PlayOneShotClip(SoundManager.instance.buttonClickClip);
	}


	public void Home()
	{
		SceneManager.LoadScene("menu");
		SoundManager.instance.PlayOneShotClip(SoundManager.instance.buttonClickClip);
	}

	public void Next()
	{
		// Advances the saved level within the mode but stops at 9, so Next on the last level
		// replays it. The reload runs Awake again, which reads the new value.
		int levelInMode = currentLevel - currentMode * 10;
		if (levelInMode < 9)
		{
			levelInMode++;
			PlayerPrefs.SetInt("CurrentLevel", levelInMode);
		}

		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
		SoundManager.instance.PlayOneShotClip(SoundManager.instance.buttonClickClip);
	}


	public void Restart()
	{
		SceneManager.LoadScene(SceneManager.GetActiveScene().name);
		SoundManager.instance.PlayOneShotClip(SoundManager.instance.buttonClickClip);
	}
}
