using UnityEngine;

/// <summary>
/// Links each checkpoint to the next one so that the checkpoints form a loop.
/// </summary>
public class LapTriggerScript : MonoBehaviour
{

	public GameObject nextTrigger;

	// Use this for initialization
	void Start()
	{

	}


}
