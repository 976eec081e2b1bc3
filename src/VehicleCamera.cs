using UnityEngine;

/// <summary>
/// Follows the target car from behind and above. Its object carries the earthquake effect that
/// shakes the view during a spin.
/// </summary>
public class VehicleCamera : MonoBehaviour
{
	public Transform target;

	void LateUpdate()
	{
		transform.position = target.position - target.forward * 6 + new Vector3(0, 3, 0);
		transform.eulerAngles = target.eulerAngles;
	}

	public void DeactivateNitro()
	{
		target.GetComponent<VehicleControl>().shift = false;
	}
}
