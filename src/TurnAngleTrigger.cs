using UnityEngine;

/// <summary>
/// On each turn trigger: how much the turn assist steers, and the heading (0, 90, 180 or 270) at
/// which it lets go.
/// </summary>
public class TurnAngleTrigger : MonoBehaviour
{
	public float steerAmount;
	public float targetAngle;
	public bool isLeft;
}
