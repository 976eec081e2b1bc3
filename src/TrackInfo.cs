using UnityEngine;

/// <summary>
/// On each level: checkPoints holds the checkpoints in order, each linked to the next by its
/// LapTriggerScript.
/// </summary>
public class TrackInfo : MonoBehaviour
{
	public Transform checkPoints;
}
