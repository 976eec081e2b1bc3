using UnityEngine;

/// <summary>
/// Drives its car along the level's AI path, waypoint after waypoint, round and round. It stays
/// disabled until GameManager enables it at Go.
/// </summary>
public class AIVehicle : MonoBehaviour
{
	public float speed = 25;

	int waypoint;

	void Update()
	{
		Transform path = GameManager.instance.aiPath.transform;
		Vector3 target = path.GetChild(waypoint).position;
		transform.position = Vector3.MoveTowards(transform.position, target, speed * Time.deltaTime);

		if (Vector3.Distance(transform.position, target) < 0.1f)
		{
			waypoint = (waypoint + 1) % path.childCount;
		}
	}
}
