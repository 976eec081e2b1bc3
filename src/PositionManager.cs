using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Ranks the cars each frame: more laps first, then more checkpoints, then less distance to the
/// next checkpoint, and lists their names in that order.
/// </summary>
public class PositionManager : MonoBehaviour
{
	public List<CarPos> listOfCars;

	void Update()
	{
		List<CarPos> ranked = listOfCars.OrderByDescending(c => c.infoList.lapNo).ThenByDescending(c => c.infoList.triggerCount).ThenBy(c => c.infoList.distanceToNextTrigger).ToList();

		for (int i = 0; i < ranked.Count; i++)
		{
			ranked[i].infoList.rank = i + 1;
			GameManager.instance.rankText[i].text = ranked[i].infoList.p_name;
		}
	}
}
