/*
 * Tracks one car's progress along the track's checkpoint chain. Each frame it measures the
 * distance to the next expected checkpoint. It counts checkpoints passed in order and adds a lap
 * when the count reaches the checkpoint total. GameManager reads rank from here at the finish.
 */
using UnityEngine;
using TMPro;

public class InfoList : MonoBehaviour
{
	public int totalCheckPoints;
	public int lapNo = 0;
	public int triggerCount = 0;
	public float distanceToNextTrigger;

	public Transform nextLapTrigger;

	Transform m_Transform;

	public string p_name;
	public int rank;

	public TextMeshPro textMesh;

	private string LapCheckPoint = "LapCheckPoint";

	// Use this for initialization
	void Start()
	{
		nextLapTrigger = GameManager.instance.trackInfo.checkPoints.GetChild(0);
		totalCheckPoints = GameManager.instance.trackInfo.checkPoints.childCount;
		m_Transform = GetComponent<Transform>();
		textMesh.gameObject.SetActive(false);
		// The label is hidden for the first 5 seconds, and again once lapNo reaches totalLaps.
		Invoke("EnableTextMesh", 5);
	}

	void EnableTextMesh()
	{
		textMesh.gameObject.SetActive(true);
	}

	// Update is called once per frame
	void Update()
	{
		distanceToNextTrigger = Vector3.Distance(nextLapTrigger.position, m_Transform.position);
	}



	void OnTriggerEnter(Collider col)
	{
		if (col.CompareTag(LapCheckPoint))
		{
			// Only the expected checkpoint counts, so skipped or repeated ones do nothing. With 8
			// checkpoints, the eighth in-order crossing adds a lap.
			if (nextLapTrigger == col.transform)
			{
				triggerCount++;

				nextLapTrigger = col.GetComponent<LapTriggerScript>().nextTrigger.transform;

				if (triggerCount == totalCheckPoints)
				{
					lapNo++;
					triggerCount = 0;

					if (lapNo >= GameManager.instance.totalLaps)
					{
						textMesh.gameObject.SetActive(false);
					}
				}
			}
			else if (nextLapTrigger == null)
			{
				triggerCount++;
				nextLapTrigger = col.GetComponent<LapTriggerScript>().nextTrigger.transform;
			}
		}
	}
}
