using System;
using UnityEngine;

/// <summary>
/// Drives the car: accel is the throttle from the pedals (accelFwd, accelBack) or the up and down
/// arrow keys; speed follows it up to LimitForwardSpeed, and the car moves forward at its speed and
/// turns by steer. Left shift turns the nitro on.
/// </summary>
public class VehicleControl : MonoBehaviour
{
	[Serializable]
	public class CarSounds
	{
		public AudioSource IdleEngine;
		public AudioSource LowEngine;
		public AudioSource HighEngine;
		public AudioSource nitro;
		public AudioSource switchGear;
	}

	[Serializable]
	public class CarSetting
	{
		public float LimitForwardSpeed = 200;
		// Speed gained or lost per second.
		public float acceleration = 40;
		// Degrees per second at full steer and top speed.
		public float turnSpeed = 90;
	}

	public CarSounds carSounds;
	public CarSetting carSetting;
	public Rigidbody myRigidbody;

	public float accelFwd;
	public float accelBack;
	public float accel;
	public float steer;
	public float speed;
	public bool shift;

	void Update()
	{
		float keys = (Input.GetKey(KeyCode.UpArrow) ? 1 : 0) - (Input.GetKey(KeyCode.DownArrow) ? 1 : 0);
		accel = Math.Clamp(accelFwd - accelBack + keys, -1, 1);

		if (Input.GetKeyDown(KeyCode.LeftShift))
		{
			shift = true;
		}

		float step = carSetting.acceleration * Time.deltaTime;
		speed += Math.Clamp(accel * carSetting.LimitForwardSpeed - speed, -step, step);

		// A kinematic body is moved by its script alone, as during a spin.
		if (myRigidbody.isKinematic)
		{
			return;
		}

		transform.eulerAngles += new Vector3(0, steer * carSetting.turnSpeed * speed / carSetting.LimitForwardSpeed * Time.deltaTime, 0);
		transform.position += transform.forward * (speed / 3.6f * Time.deltaTime);
	}
}
