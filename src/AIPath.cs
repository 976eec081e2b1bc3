using UnityEngine;

/// <summary>
/// One per level under GameManager.aiPathsTransform; its children are the waypoints in order.
/// </summary>
public class AIPath : MonoBehaviour
{
}
