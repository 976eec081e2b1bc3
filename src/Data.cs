using UnityEngine;

/// <summary>
/// Hands a watched rewarded ad on to the open shop panel, which rewards the user.
/// </summary>
public static class Data
{
	public static void RewardedAdWatched()
	{
		Object.FindObjectOfType<IAPPanel>().RewardUser();
	}
}
