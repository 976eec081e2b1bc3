/*
 * Controls the player car on top of VehicleControl. Keys and the UI steer and accelerate calls set
 * user input, and each frame the user steer plus an automatic turn steer is written to
 * vehicleControl.steer. Entering a turn trigger sets a target heading and direction. OnTriggerStay
 * then scales the automatic steer by speed and road surface, and Update snaps the car to the
 * target heading once it has turned past it. Checkpoint crossings count laps and end the race
 * through GameManager. Coins are saved on pickup, and hurdle hits at speed start a timed spin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class M_VehicleController : MonoBehaviour
{
	private Transform m_Transform;

	private VehicleControl vehicleControl;

	public ParticleSystem psNitro;
	public ParticleSystem psCollision;
	public ParticleSystem coinParticle;


	int totalCheckPoints;
	int currentLap;

	[HideInInspector]
	public float currentSteerInputUser = 0.5f;
	/// <summary>
	/// Starts at -1 so that crossing checkpoint 0 at the start makes it 0. With 5 checkpoints
	/// chained back to 0, crossing 1 to 4 reaches 4, and crossing 0 again reaches 5, which counts a
	/// lap and resets it to 0.
	/// </summary>
	private int checkPointCounter = -1;

	float time = 2;


	float targetAngle;
	bool isMovingLeft;
	bool isInTrigger;
	bool canTriggerStay;

	bool isOnLowerRoad;
	bool isOnGrass;

	bool isInCollisionState;
	int coins;

	string TurnUpper = "TurnUpper";
	string TurnLower = "TurnLower";

	string Grass = "Grass";
	string Sand = "Sand";
	string Snow = "Snow";
	string Road = "Road";
	string grassLower = "grassLower";


	string LeftHurdle = "LeftHurdle";
	string RightHurdle = "RightHurdle";

	string LapCheckPoint = "LapCheckPoint";

	string Coin = "Coin";

	Transform body;

	float steerInputUser;
	float steerInputAI;

	public Transform rayCastPos;

	/// <summary>
	/// Turn strength multiplier set by the downward ray: 1 over TurnLower and 1.2 over TurnUpper.
	/// It keeps its last value until another of those surfaces is hit.
	/// </summary>
	float roadFactor = 1;

	float fuel;

	TurnAngleTrigger tat;

	public GameObject nextLapTrigger;

	WaitForSeconds wait = new WaitForSeconds(0.04f);

	// Use this for initialization
	void Start()
	{
		vehicleControl = GetComponent<VehicleControl>();
		m_Transform = GetComponent<Transform>();
		body = m_Transform.GetChild(0);
		StartCoroutine(BodyAnim());


		totalCheckPoints = GameManager.instance.trackInfo.checkPoints.childCount;
		nextLapTrigger = GameManager.instance.trackInfo.checkPoints.GetChild(0).gameObject;

		coins = PlayerPrefs.GetInt("Coins");
		GameManager.instance.coinsText.text = coins.ToString();
		coinParticle.gameObject.SetActive(false);
	}


	/// <summary>
	/// Bobs the body's y scale up 0.015, down 0.03 and back up 0.015, in 12 steps of 0.04 s. It
	/// then starts itself again, so it repeats until the object is deactivated.
	/// </summary>
	IEnumerator BodyAnim()
	{
		Vector3 scale = body.localScale;

		for (int i = 0; i < 3; i++)
		{
			scale.y += 0.005f;
			body.localScale = scale;
			yield return wait;
		}

		for (int i = 0; i < 6; i++)
		{
			scale.y -= 0.005f;
			body.localScale = scale;
			yield return wait;
		}

		for (int i = 0; i < 3; i++)
		{
			scale.y += 0.005f;
			body.localScale = scale;
			yield return wait;
		}

		StartCoroutine(BodyAnim());
	}

	//Moving and Accelerating the vehicle
	public void CarSteer(float amount)
	{
		// amount comes from the UI. An amount of 1 gives 0.5, or 0.35 inside a turn.
		steerInputUser = amount * currentSteerInputUser;

	}

	public void CarAccelForward(float amount)
	{
		// Acceleration is held at 0 while a spin runs.
		if (isInCollisionState == true)
		{
			vehicleControl.accelFwd = 0;
		}
		else
		{
			vehicleControl.accelFwd = amount;
		}
	}

	public void CarAccelBack(float amount)
	{
		if (isInCollisionState == true)
		{
			vehicleControl.accelBack = 0;
		}
		else
		{
			vehicleControl.accelBack = amount;
		}
	}


	void Update()
	{
		fuel -= vehicleControl.speed;

		if (Input.GetKeyDown(KeyCode.P))
		{
			// Toggles between game speed and slow motion: 1.5 becomes 0.2, and 0.2 becomes 1.5.
			Time.timeScale = 1.7f - Time.timeScale;
		}

		if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
		{
			steerInputUser = -currentSteerInputUser;
		}

		// Releasing either left key zeroes steering even if a right key is still held, and the
		// same holds the other way round.
		if (Input.GetKeyUp(KeyCode.LeftArrow) || Input.GetKeyUp(KeyCode.A))
		{
			steerInputUser = 0;
		}

		if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
		{
			steerInputUser = currentSteerInputUser;
		}

		if (Input.GetKeyUp(KeyCode.RightArrow) || Input.GetKeyUp(KeyCode.D))
		{
			steerInputUser = 0;
		}


		if (isInTrigger == true)
		{
			RaycastHit hit;
			// A 1-unit ray straight down from rayCastPos reads the surface, but only while in a
			// trigger. Grass, snow or sand named grassLower sets isOnGrass, which makes
			// OnTriggerStay drop the automatic steer.
			if (Physics.Raycast(rayCastPos.position, -rayCastPos.up, out hit, 1))
			{
				if (hit.collider.CompareTag(TurnLower))
				{
					Debug.DrawRay(rayCastPos.position, -rayCastPos.up * 1, Color.red);
					roadFactor = 1;
				}
				else if (hit.collider.CompareTag(TurnUpper))
				{
					Debug.DrawRay(rayCastPos.position, -rayCastPos.up * 1, Color.yellow);
					roadFactor = 1.2f;
				}
				else if (hit.collider.CompareTag(Grass) || hit.collider.CompareTag(Snow) || hit.collider.CompareTag(Sand))
				{
					if (hit.collider.name == grassLower)
					{
						isOnGrass = true;
					}
					else
					{
						isOnGrass = false;
					}
				}
			}
			else
			{
				Debug.DrawRay(rayCastPos.position, -rayCastPos.up * 1, Color.gray);
			}

			// eulerAngles.y lies in 0 to 360. Each case releases once the heading has swung past
			// targetAngle in the turn direction. Turning left toward 90 from 180, a yaw of 85
			// releases and snaps to 90; turning right toward 90 from 0, a yaw of 93 does.
			if (isMovingLeft == true)
			{
				if (targetAngle == 0)
				{
					if (m_Transform.eulerAngles.y > targetAngle && m_Transform.eulerAngles.y < 270)
					{
						canTriggerStay = true;
					}
					else
					{
						ReleaseCar();
					}
				}
				else if (targetAngle == 90)
				{
					if (m_Transform.eulerAngles.y < targetAngle && m_Transform.eulerAngles.y < 180)
					{
						ReleaseCar();
					}
					else
					{
						canTriggerStay = true;
					}
				}
				else if (targetAngle == 180)
				{
					if (m_Transform.eulerAngles.y < targetAngle && m_Transform.eulerAngles.y < 270)
					{
						ReleaseCar();
					}
					else
					{
						canTriggerStay = true;
					}
				}
				else if (targetAngle == 270)
				{
					if (m_Transform.eulerAngles.y < targetAngle && m_Transform.eulerAngles.y > 90)
					{
						ReleaseCar();
					}
					else
					{
						canTriggerStay = true;
					}
				}

			}
			else
			{
				if (targetAngle == 0)
				{
					if (m_Transform.eulerAngles.y > targetAngle && m_Transform.eulerAngles.y < 90)
					{
						ReleaseCar();
					}
					else
					{
						canTriggerStay = true;
					}
				}
				else if (targetAngle == 90)
				{
					if (m_Transform.eulerAngles.y > targetAngle && m_Transform.eulerAngles.y < 180)
					{
						ReleaseCar();
					}
					else
					{
						canTriggerStay = true;
					}
				}
				else if (targetAngle == 180)
				{
					if (m_Transform.eulerAngles.y > targetAngle && m_Transform.eulerAngles.y < 270)
					{
						ReleaseCar();
					}
					else
					{
						canTriggerStay = true;
					}
				}
				else if (targetAngle == 270)
				{
					if (m_Transform.eulerAngles.y > targetAngle)
					{
						ReleaseCar();
					}
					else
					{
						canTriggerStay = true;
					}
				}
			}
		}

		vehicleControl.steer = steerInputUser + steerInputAI;
	}


	/// <summary>
	/// Zeroes the automatic steer and sets the yaw exactly to targetAngle, keeping pitch and roll,
	/// so the car leaves the turn aligned with that axis.
	/// </summary>
	void ReleaseCar()
	{
		canTriggerStay = false;
		steerInputAI = 0;
		Vector3 eulerAngles = m_Transform.eulerAngles;
		eulerAngles.y = targetAngle;
		m_Transform.eulerAngles = eulerAngles;
	}


	//Event Handling
	void OnTriggerEnter(Collider col)
	{
		if (col.CompareTag(Coin))
		{
			col.gameObject.SetActive(false);
			coinParticle.gameObject.SetActive(true);
			coinParticle.Play();
			SoundManager.instance.PlayOneShotClip(SoundManager.instance.coinPickClip);
			// Each coin adds 10, and the total is saved at once, so pickups count even if the race
			// is not finished.
			coins += 10;
			GameManager.instance.coinsText.text = coins.ToString();
			PlayerPrefs.SetInt("Coins", coins);
		}

		if (col.CompareTag(LapCheckPoint))
		{
			if (nextLapTrigger != null)
			{
				if (nextLapTrigger == col.gameObject)
				{
					checkPointCounter++;
					nextLapTrigger = col.GetComponent<LapTriggerScript>().nextTrigger;

					if (checkPointCounter == totalCheckPoints)
					{
						currentLap++;
						// The label shows the lap now being driven: after the first lap,
						// currentLap is 1 and it reads Lap 2.
						GameManager.instance.lapText.text = "Lap " + (currentLap + 1);
						GameManager.instance.lapTextAnim.text = "Lap " + (currentLap + 1);
						GameManager.instance.lapTextAnim.gameObject.SetActive(true);
						Invoke("DisableLapTextAnim", 2);
						checkPointCounter = 0;

						// With totalLaps 2, this is the second lap completion. User control stops,
						// a drag of 2 slows the rolling car, nitro ends if shift is on, and
						// GameManager shows the finish.
						if (currentLap >= GameManager.instance.totalLaps)
						{
							vehicleControl.enabled = false;
							vehicleControl.myRigidbody.drag = 2;
							PlayerPrefs.SetInt("Coins", coins);

							if (vehicleControl.shift == true)
							{
								GameManager.instance.vehicleCamera.DeactivateNitro();
							}

							GameManager.instance.MissionComplete();
						}
					}
				}
			}
			else
			{
				// With no expected checkpoint, any checkpoint counts, and its successor becomes
				// the expected one.
				checkPointCounter++;
				nextLapTrigger = col.GetComponent<LapTriggerScript>().nextTrigger;
			}
		}

		if (col.GetComponent<TurnAngleTrigger>() != null)
		{
			tat = col.GetComponent<TurnAngleTrigger>();
			isInTrigger = true;
			// The initial automatic steer grows with speed: at 100 of a 200 speed limit with
			// steerAmount 0.8, it is 0.4.
			steerInputAI = vehicleControl.speed / vehicleControl.carSetting.LimitForwardSpeed * tat.steerAmount;
			targetAngle = tat.targetAngle;
			canTriggerStay = true;
			isMovingLeft = tat.isLeft;
			currentSteerInputUser = 0.35f;
		}
	}


	void DisableLapTextAnim()
	{
		GameManager.instance.lapTextAnim.gameObject.SetActive(false);
	}

	float speedFactor;

	/// <summary>
	/// Uses tat from the most recent OnTriggerEnter of a turn trigger.
	/// </summary>
	void OnTriggerStay(Collider col)
	{
		if (canTriggerStay == true)
		{
			// Below speed 80 the steer is scaled by 0.5, below 120 by 0.6, and otherwise by 1. At
			// speed 100, a limit of 200 and steerAmount 0.8 over TurnUpper, it is 0.5 × 0.8 × 0.6
			// × 1.2 = 0.288.
			if (vehicleControl.speed < 80)
			{
				speedFactor = 0.5f;
			}
			else if (vehicleControl.speed < 120)
			{
				speedFactor = 0.6f;
			}
			else if (vehicleControl.speed < 150)
			{
				speedFactor = 1;
			}
			else
			{
				speedFactor = 1f;
			}

			if(isOnGrass == true)
			{
				steerInputAI = 0;
			}
			else
			{
				steerInputAI = vehicleControl.speed / vehicleControl.carSetting.LimitForwardSpeed * tat.steerAmount * speedFactor * roadFactor;
			}
		}

	}

	void OnTriggerExit(Collider col)
	{
		// Any trigger exit, including a coin or a checkpoint, clears the turn state and restores
		// the normal steering scale.
		isInTrigger = false;
		steerInputAI = 0;
		canTriggerStay = false;
		currentSteerInputUser = 0.5f;
		isOnGrass = false;
	}


	public Transform hitMovePos;

	void OnCollisionEnter(Collision col)
	{
		if (col.gameObject.CompareTag(Road))
		{

		}
		else if (col.gameObject.CompareTag(Grass) || col.gameObject.CompareTag(Sand) || col.gameObject.CompareTag(Snow))
		{
		}
		else
		{
			// Hits on anything other than road or ground surfaces play the collision particles at
			// the first contact point, and end nitro if shift is on.
			psCollision.transform.position = col.contacts[0].point;
			psCollision.Play();

			if (vehicleControl.shift == true)
			{
				GameManager.instance.vehicleCamera.DeactivateNitro();
			}
		}

		// Only hurdle hits above speed 50 spin the car: LeftHurdle calls Spin with false, and
		// RightHurdle calls it with true.
		if (vehicleControl.speed > 50)
		{
			if (col.gameObject.CompareTag(LeftHurdle))
			{
				StartCoroutine(Spin(false));
			}
			else if (col.gameObject.CompareTag(RightHurdle))
			{
				StartCoroutine(Spin(true));
			}
		}
	}


	/// <summary>
	/// The 30 spin steps take at least about 0.3 s. When frames are longer than 0.01 s, each step
	/// takes one frame.
	/// </summary>
	WaitForSeconds waitSpin = new WaitForSeconds(0.01f);
	/// <summary>
	/// Places hitMovePos 10 units to one side and 10 forward of its parent, then detaches it so it
	/// stays fixed in the world. Thirty steps of up to 0.7 units cover 21 units, enough for the
	/// 14.1-unit distance. Meanwhile the body turns 12 degrees per step, one full turn in all. The
	/// rigidbody stays kinematic and acceleration stays blocked until the loop ends.
	/// </summary>
	public IEnumerator Spin(bool Right)
	{
		GameManager.instance.vehicleCamera.GetComponent<CameraFilterPack_FX_EarthQuake>().enabled = true;
		isInCollisionState = true;
		vehicleControl.myRigidbody.isKinematic = true;

		bool wasInTrigger = isInTrigger;

		Vector3 eulerAngles = m_Transform.GetChild(0).eulerAngles;

		if (Right == true)
		{
			hitMovePos.localPosition = new Vector3(-10, 0, 10);
		}
		else
		{
			hitMovePos.localPosition = new Vector3(10, 0, 10);
		}

		hitMovePos.parent = null;

		for (int i = 0; i < 30; i++)
		{
			m_Transform.position = Vector3.MoveTowards(m_Transform.position, hitMovePos.position, 0.7f);

			if (Right == true)
			{
				eulerAngles.y += 12;
				m_Transform.GetChild(0).eulerAngles = eulerAngles;
			}
			else
			{
				eulerAngles.y -= 12;
				m_Transform.GetChild(0).eulerAngles = eulerAngles;
			}

			yield return waitSpin;
		}

		GameManager.instance.vehicleCamera.GetComponent<CameraFilterPack_FX_EarthQuake>().enabled = false;

		hitMovePos.parent = m_Transform;
		vehicleControl.myRigidbody.isKinematic = false;
		isInCollisionState = false;
		// Keeps the turn flag as it was before the spin, unless the car left a trigger during it.
		isInTrigger = wasInTrigger && isInTrigger;
	}



	void OnDisable()
	{
		// Deactivating the car, as GameManager.Pause does, zeroes its acceleration.
		vehicleControl.accel = 0;
	}
}
