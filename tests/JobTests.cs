/*
 * Plays the racing game end to end through a command host and checks what the player would see and
 * what gets saved. Each test uses Menu or Race to clear PlayerPrefs, seed chosen keys and start
 * the program. Run then feeds it semicolon-separated commands such as click, wait, hold, enter and
 * hit, one at a time and in order. The small lookups (Find, Get, Shown, Player, Control) read the
 * resulting scene, PlayerPrefs and global settings like Time.timeScale. Tests share state through
 * PlayerPrefs and the host, so the assembly turns off parallel test runs.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jobs of shared/PROJECT.md, played through the example's scenes and commands.
/// </summary>
public class JobTests
{
	/// <summary>
	/// Seven checkpoint entries: the three checkpoints twice, then CheckPoint0 a third time, which
	/// the lap test shows is the crossing that ends a two-lap race. Callers add waits afterwards
	/// because the end panels appear later.
	/// </summary>
	const string FinishRace = "enter player CheckPoint0; enter player CheckPoint1; enter player CheckPoint2; enter player CheckPoint0; enter player CheckPoint1; enter player CheckPoint2; enter player CheckPoint0";

	static void Run(string commands)
	{
		// The separator is exactly "; ", so a script written with a bare ";" would reach Host.Do
		// as one command.
		foreach (string command in commands.Split("; "))
		{
			Host.Do(command);
		}
	}

	/// <summary>
	/// Tests assert null on this for absent objects, so a missing name yields null rather than
	/// throwing.
	/// </summary>
	static GameObject Find(string name) => Host.Find(name);

	/// <summary>
	/// Not null-safe: if the object is missing, the GetComponent call on the null result throws.
	/// </summary>
	static T Get<T>(string name) => Find(name).GetComponent<T>();

	static string Shown(string name) => Get<Text>(name).text;

	/// <summary>
	/// The null-conditional makes this null whenever no M_VehicleController exists, as after Pause
	/// or a mission fail.
	/// </summary>
	static GameObject Player => Object.FindObjectOfType<M_VehicleController>()?.gameObject;

	static VehicleControl Control => Player.GetComponent<VehicleControl>();

	/// <summary>
	/// DeleteAll runs first so each test starts with only the listed keys. They are written before
	/// Host.Start so the started program already has them, which the level-screen test relies on.
	/// </summary>
	static void Menu(params (string key, int value)[] saved)
	{
		PlayerPrefs.DeleteAll();
		foreach (var (key, value) in saved)
		{
			PlayerPrefs.SetInt(key, value);
		}
		Host.Start();
	}

	/// <summary>
	/// Starts the program, opens level (1-10) of the saved mode and waits out the countdown.
	/// </summary>
	static void Race(int level, params (string key, int value)[] saved)
	{
		Menu(saved);
		// Three and a half seconds clears the countdown, which the countdown test shows reaching
		// Go about 3.22 s after the level click (0.02 + 1.1 + 1.7 + 0.4).
		Run("click Play; wait 1; click Level" + level + "; wait 3.5");
	}

	[Fact]
	public void LevelScreenShowsTheSavedModeAndOpensUnlockedLevels()
	{
		// The unlocked count acts as a zero-based index. With 2, buttons Level1 to Level3 are
		// open, and Level4 shows the lock with no number label.
		Menu(("Mode", 1), ("Mode1LevelsUnlocked", 2));
		Run("click Play; wait 1");
		Assert.Equal("desert bar", Get<Image>("Bar").sprite.name);
		Assert.Equal("desert button", Get<Image>("Level3").sprite.name);
		Assert.True(Get<Button>("Level3").interactable);
		Assert.Equal("lock", Get<Image>("Level4").sprite.name);
		Assert.False(Get<Button>("Level4").interactable);
		Assert.Null(Find("Number4"));
		Assert.Equal(1, Find("Level1").transform.localScale.x, 3);
		Run("click Back");
		Assert.NotNull(Find("VehicleSelection"));
		Assert.Null(Find("LevelSelection"));
	}

	[Fact]
	public void ChosenLevelIsSavedAndRaced()
	{
		Menu(("Mode0LevelsUnlocked", 4));
		Run("click Play; wait 1; click Level3");
		Assert.NotNull(Find("Loading"));
		// The saved level is zero-based: clicking Level3 stores 2.
		Assert.Equal(2, PlayerPrefs.GetInt("CurrentLevel"));
		Run("wait 0.1");
		Assert.NotNull(Find("Level3(Clone)"));
	}

	[Fact]
	public void ShopShowsTheSavedCoinsAndCloses()
	{
		Menu(("Coins", 70));
		Run("click OpenShop");
		// Each pack label shows ads watched over ads needed: one for Pack1, three for Pack2.
		Assert.Equal(new[] { "70", "0 / 1", "0 / 3" }, new[] { "ShopCoins", "Pack1Ads", "Pack2Ads" }.Select(Shown));
		Run("click CloseShop");
		Assert.Null(Find("Shop"));
	}

	[Fact]
	public void RewardedAdsPayCoinsAndThirdPackTwoAdPays500()
	{
		Menu();
		// One Pack1 ad plus two Pack2 ads come to 100 coins in total and leave Pack2 at 2 / 3.
		Run("click OpenShop; click Pack1; click Pack2; click Pack2");
		Assert.Equal(new[] { "100", "2 / 3" }, new[] { "ShopCoins", "Pack2Ads" }.Select(Shown));
		// Restarting without DeleteAll keeps PlayerPrefs, so Pack2's progress must survive a
		// relaunch.
		Host.Start();
		Run("click OpenShop");
		Assert.Equal("2 / 3", Shown("Pack2Ads"));
		Run("click Pack2");
		// The third Pack2 ad adds 500 to the earlier 100 and resets the counter to 0 / 3.
		Assert.Equal(new[] { "600", "0 / 3" }, new[] { "ShopCoins", "Pack2Ads" }.Select(Shown));
		Assert.Equal(600, PlayerPrefs.GetInt("Coins"));
	}

	[Fact]
	public void UnpaidPurchasesGrantNothingAndConfirmedOnesAreRecorded()
	{
		Menu();
		Run("click OpenShop; click RemoveAds; click UnlockAll");
		// Clicks without a confirmed store purchase must write no key at all.
		Assert.Empty(PlayerPrefs.All);
		UnityPurchasing.ConfirmNextPurchase();
		Run("click UnlockAll");
		Assert.Equal(1, PlayerPrefs.GetInt(MyIAPManager.unlockAllId));
		// Only the unlock flag is written, with no coins or other keys.
		Assert.Single(PlayerPrefs.All);
	}

	[Fact]
	public void PriceLabelsShowTheStorePrices()
	{
		Menu();
		Run("click OpenShop");
		Assert.Equal(new[] { "$1.99", "$4.99" }, new[] { "RemoveAdsPrice", "UnlockAllPrice" }.Select(Shown));
	}

	[Theory]
	[InlineData(0, "forest")]
	[InlineData(1, "desert")]
	[InlineData(2, "snow")]
	public void RaceStartsWithTheSavedVehicleLevelPathAndSky(int mode, string sky)
	{
		Menu(("CurrentVehicle", 1), ("Mode", mode), ("Mode" + mode + "LevelsUnlocked", 9));
		Run("click Play; wait 1; click Level5; wait 0.02");
		GameManager gm = Object.FindObjectOfType<GameManager>();
		// Level and path names combine mode and level: mode 2 with Level5 gives Level25 and
		// AIPath25. CurrentVehicle 1 picks Car2, so the vehicle index is zero-based too.
		Assert.NotNull(Find("Level" + (mode * 10 + 5) + "(Clone)"));
		Assert.Same(Get<AIPath>("AIPath" + (mode * 10 + 5)), gm.aiPath);
		Assert.Same(Find("Car2(Clone)").transform, gm.vehicleCamera.target);
		Assert.Equal(sky, RenderSettings.skybox.name);
		// Racers are listed with the three AI first and the player last. The race runs at
		// timeScale 1.5.
		Assert.Equal(new[] { "AI 1", "AI 2", "AI 3", "You" }, gm.positionManager.listOfCars.Select(c => c.infoList.p_name));
		Assert.Equal(1.5f, Time.timeScale);
	}

	[Fact]
	public void CountdownBeepsThenGoStartsTheRace()
	{
		Menu();
		Run("click Play; wait 1; click Level1; wait 0.02");
		AudioSource speaker = Get<AudioSource>("SoundManager");
		// The timeline after the level click is: "3" with a bip at 0.02 s, "2" at 1.12 s, a beep
		// at 2.82 s while the gameplay panel is still absent, and "Go" at 3.22 s. At Go the lights
		// turn green and every AI is enabled.
		Assert.Equal("3", Shown("Count"));
		Assert.Equal("bip", speaker.lastOneShot.name);
		Run("wait 1.1");
		Assert.Equal("2", Shown("Count"));
		Run("wait 1.7");
		Assert.Equal("beep", speaker.lastOneShot.name);
		Assert.Null(Find("GameplayPanel"));
		Run("wait 0.4");
		Assert.Equal("Go", Shown("Count"));
		Assert.Equal(Color.green, Object.FindObjectOfType<GameManager>().lightsMatGreen.color);
		Assert.NotNull(Find("GameplayPanel"));
		Assert.All(Object.FindObjectOfType<GameManager>().aiVehicles, ai => Assert.True(ai.enabled));
		Run("wait 1.1");
		Assert.Null(Find("Count"));
	}

	[Fact]
	public void PedalsAndKeysDriveAndSteerTheCarWithTheCameraBehind()
	{
		Race(1);
		Transform car = Player.transform;
		Run("hold Gas; hold Right; wait 1");
		// After one second of gas with right held, the car should be 5 to 100 units down z and
		// turned 1 to 90 degrees.
		Assert.InRange(car.position.z, 5, 100);
		float heading = car.eulerAngles.y;
		Assert.InRange(heading, 1, 90);
		Run("letgo Right; press A; wait 0.1");
		Assert.True(car.eulerAngles.y < heading);
		// The camera distance is checked to one decimal.
		Assert.Equal(6.7f, Vector3.Distance(Find("Camera").transform.position, car.position), 1);
		float speed = Control.speed;
		Run("release A; letgo Gas; press UpArrow; wait 0.5; release UpArrow");
		Assert.True(Control.speed > speed);
		// Five samples 0.02 s apart must not all be equal, so the first child's height has to
		// change over time.
		float[] heights = Enumerable.Range(0, 5).Select(i => { Run("wait 0.02"); return car.GetChild(0).localScale.y; }).ToArray();
		Assert.True(heights.Distinct().Count() > 1);
	}

	[Fact]
	public void TurnAssistSteersByLaneAndLetsGoAtTheTargetHeading()
	{
		Race(1);
		M_VehicleController controller = Player.GetComponent<M_VehicleController>();
		// In the Turn zone, steering input is 0.35 and steer 1.2. A coin pickup leaves steer
		// unchanged, LowerLane changes it to 1, and after a second the heading is exactly 90.
		Run("hold Gas; wait 4; enter player Turn; stay player Turn");
		Assert.Equal(0.35f, controller.currentSteerInputUser);
		Assert.Equal(1.2f, Control.steer, 3);
		Run("enter player Coin2; stay player Turn");
		Assert.Equal(1.2f, Control.steer, 3);
		Run("stay player LowerLane; stay player LowerLane");
		Assert.Equal(1f, Control.steer, 3);
		Run("wait 1");
		Assert.Equal(90, Player.transform.eulerAngles.y);
		Run("stay player grassLower; stay player grassLower");
		Assert.Equal(0, Control.steer);
		// A hurdle hit followed by leaving the zone sets the steering input to 0.5. Pressing D
		// then turns the car past 100 degrees.
		Run("hit player LeftHurdle; leave player Turn");
		Assert.Equal(0.5f, controller.currentSteerInputUser);
		Run("wait 1; press D; wait 1");
		Assert.InRange(Player.transform.eulerAngles.y, 100, 180);
	}

	[Fact]
	public void CheckpointsInOrderCountLapsAndTwoLapsFinish()
	{
		Race(1);
		Run("enter player CheckPoint0; enter player CheckPoint1; enter player CheckPoint2; enter player CheckPoint0");
		// Reaching CheckPoint0 after the other two shows "Lap 2" on both labels. The animated
		// label is gone 1.4 s later.
		Assert.Equal(new[] { "Lap 2", "Lap 2" }, new[] { "Lap", "LapAnim" }.Select(Shown));
		Run("wait 1.4");
		Assert.Null(Find("LapAnim"));
		// These entries do not finish the race; the next CheckPoint0 does, disabling control and
		// showing the panel within a second.
		Run("enter player CheckPoint2; enter player CheckPoint1; enter player CheckPoint2");
		Assert.True(Control.enabled);
		Run("enter player CheckPoint0; wait 1");
		Assert.False(Control.enabled);
		Assert.NotNull(Find("MissionCompletePanel"));
	}

	[Fact]
	public void CoinsAddTenAndAreSavedAtOnce()
	{
		// A coin adds 10 (30 to 40), writes PlayerPrefs at once and removes the coin object.
		Race(1, ("Coins", 30));
		Run("enter player Coin1");
		Assert.Equal("40", Shown("Coins"));
		Assert.Equal(40, PlayerPrefs.GetInt("Coins"));
		Assert.Null(Find("Coin1"));
	}

	[Fact]
	public void CrashesSparkAndEndNitroAndFastHurdleHitsSpinTheCar()
	{
		Race(1);
		ParticleSystem sparks = Player.GetComponent<M_VehicleController>().psCollision;
		CameraFilterPack_FX_EarthQuake quake = Get<CameraFilterPack_FX_EarthQuake>("Camera");
		// LeftShift sets shift. Hitting Road makes no sparks and keeps it. Hitting Wall plays
		// sparks at the wall's position and clears shift.
		Run("press LeftShift; hit player Road; release LeftShift");
		Assert.False(sparks.isPlaying);
		Assert.True(Control.shift);
		Run("hit player Wall");
		Assert.True(sparks.isPlaying);
		Assert.Equal(Find("Wall").transform.position, sparks.transform.position);
		Assert.False(Control.shift);
		// A hurdle hit from standstill causes no quake. After a second of gas it turns the quake
		// on for under a second and moves the car 10 units along x.
		Run("hit player LeftHurdle");
		Assert.False(quake.enabled);
		Run("hold Gas; wait 1");
		Vector3 before = Player.transform.position;
		Run("letgo Gas; hit player LeftHurdle");
		Assert.True(quake.enabled);
		Run("wait 1");
		Assert.False(quake.enabled);
		Assert.Equal(before.x + 10, Player.transform.position.x, 1);
	}

	[Fact]
	public void StandingsRankCarsByLapsThenCheckpointsAndLabelsShowAfterFiveSeconds()
	{
		Menu();
		Run("click Play; wait 1; click Level1; wait 3");
		InfoList ai = Get<InfoList>("AI2");
		// The AI's name label is hidden 3 s after the level click and shown by 3.5 s.
		Assert.False(ai.textMesh.gameObject.activeSelf);
		Run("wait 0.5");
		Assert.True(ai.textMesh.gameObject.activeSelf);
		// After these entries AI2 ranks first. Three checkpoints in order then put the player
		// above it, and AI2's finishing entries hide its label.
		Run("enter AI2 CheckPoint0; enter AI2 CheckPoint1; enter AI2 CheckPoint0");
		Assert.Equal(1, ai.rank);
		Assert.Equal("AI 2", Shown("Rank1"));
		Run("enter player CheckPoint0; enter player CheckPoint1; enter player CheckPoint2");
		Assert.Equal(new[] { "You", "AI 2" }, new[] { "Rank1", "Rank2" }.Select(Shown));
		Run("enter AI2 CheckPoint2; enter AI2 CheckPoint0; enter AI2 CheckPoint1; enter AI2 CheckPoint2");
		Assert.False(ai.textMesh.gameObject.activeSelf);
	}

	[Fact]
	public void AICarsWaitForGoThenDriveTheLevelPath()
	{
		Menu();
		Run("click Play; wait 1; click Level1; wait 2.5");
		// AI1 stays at its start through 2.5 s. One second later it has moved to x ≈ 0 and forward
		// along z.
		Assert.Equal(new Vector3(-4, 0, -4), Find("AI1").transform.position);
		Run("wait 1");
		Vector3 position = Find("AI1").transform.position;
		Assert.Equal(0, position.x, 1);
		Assert.InRange(position.z, 1, 150);
	}

	[Theory]
	[InlineData(1, 0, 1)]
	[InlineData(1, 5, 5)]
	[InlineData(10, 9, 9)]
	public void MissionCompleteUnlocksTheNextLevelAndFreezesTheCar(int level, int unlocked, int unlockedAfter)
	{
		// Cases: finishing level 1 with 0 unlocked raises it to 1. With 5 it stays 5, so the count
		// is never lowered. Finishing level 10 with 9 leaves 9.
		Race(level, ("Mode0LevelsUnlocked", unlocked));
		Run(FinishRace);
		Assert.Equal(unlockedAfter, PlayerPrefs.GetInt("Mode0LevelsUnlocked"));
		// The engine is muted at once, while the panel is not yet shown.
		Assert.Equal(0, Control.carSounds.HighEngine.volume);
		Assert.Null(Find("MissionCompletePanel"));
		// A MissionFail sent after completion shows no fail panel. The car ends kinematic and
		// placed "1st".
		Run("wait 0.7; send GameManager MissionFail 0; wait 1");
		Assert.True(Player.GetComponent<Rigidbody>().isKinematic);
		Assert.Equal("1st", Shown("Position"));
		Assert.Null(Find("MissionFailPanel"));
	}

	[Fact]
	public void MissionFailShowsCoinsAndHidesTheCar()
	{
		Race(1, ("Coins", 20));
		Run("send GameManager MissionFail 0");
		Assert.Equal("20", Shown("Coins"));
		Assert.NotNull(Player);
		Run("wait 0.7");
		// The car stays until about 0.7 s after the fail, then disappears while the fail panel
		// shows.
		Assert.Null(Player);
		Assert.NotNull(Find("MissionFailPanel"));
	}

	[Fact]
	public void PauseResumeRestartNextAndHome()
	{
		Race(9, ("Mode0LevelsUnlocked", 9));
		Run("click Pause");
		// Pause sets timeScale to 0 and hides the car; Resume restores 1.5.
		Assert.Equal(0, Time.timeScale);
		Assert.Null(Player);
		Run("click Resume");
		Assert.Equal(1.5f, Time.timeScale);
		Assert.NotNull(Player);
		Run("click Pause; click Restart");
		Assert.Equal("3", Shown("Count"));
		Assert.NotNull(Find("Level9(Clone)"));
		// Next after finishing level 9 loads Level10. Next after level 10 loads Level10 again, and
		// Home returns to the "menu" scene.
		Run("wait 3.5; " + FinishRace + "; wait 1; click Next; wait 3.5");
		Assert.NotNull(Find("Level10(Clone)"));
		Run(FinishRace + "; wait 1; click Next");
		Assert.NotNull(Find("Level10(Clone)"));
		Run("wait 3.5; click Pause; click Home");
		Assert.Equal("menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void PKeyTakesAScreenshotAndTogglesSlowMotion()
	{
		Race(1);
		// The old file is deleted first so that File.Exists proves a new screenshot. The same key
		// toggles timeScale to 0.2 and back to 1.5.
		File.Delete("screenshot.png");
		Run("press P");
		Assert.True(File.Exists("screenshot.png"));
		Assert.Equal(0.2f, Time.timeScale, 3);
		Run("release P; press P");
		Assert.Equal(1.5f, Time.timeScale, 3);
	}
}
