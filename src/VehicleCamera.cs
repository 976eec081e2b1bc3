using UnityEngine;

/// <summary>
/// Follows the target car from behind and above. Its object carries the earthquake effect that
/// shakes the view during a spin.
/// </summary>
public class VehicleCamera : MonoBehaviour
{
	public Transform target;

	public float distance = 6;
	public float height = 3;

	void LateUpdate()
	{
		transform.position = target.position - target.forward * distance + new Vector3(0, height, 0);
		transform.eulerAngles = target.eulerAngles;
	}

	public void DeactiveNitro()
	{
		target.GetComponent<VehicleControl>().shift = false;
	}
}
