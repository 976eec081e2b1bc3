/*
 * Runs the coin shop panel. Opening it shows the saved coin balance and the progress on two ad
 * rewards. Each buy button records which reward it is before calling ShowRewardedAd, and
 * RewardUser later credits that reward. The remove-ads and unlock-all buttons pass straight to the
 * MyIAPManager found at Start.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using UnityEngine.Purchasing;


public partial class IAPPanel : MonoBehaviour
{

	public Text coinsText;
	public Text reward1Text;
	public Text reward2Text;

	int v1Count;
	int v2Count;

	/// <summary>
	/// Set by the buy buttons and read by RewardUser: 1 means the first pack, and any other value
	/// means the second.
	/// </summary>
	int currentReward;

	MyIAPManager myIAPManager;

	// Use this for initialization
	void Start()
	{
		myIAPManager = FindObjectOfType<MyIAPManager>();
	}



	void OnEnable()
	{
		coinsText.text = PlayerPrefs.GetInt("Coins").ToString();
		reward1Text.text = "0 / 1";
		v2Count = PlayerPrefs.GetInt("Video2Count");
		reward2Text.text = v2Count + " / 3";
	}

	public void BuyCoinPack1()
	{
		currentReward = 1;
		ShowRewardedAd();
	}


	public void BuyCoinPack2()
	{
		currentReward = 2;
		ShowRewardedAd();
	}


	public void RewardUser()
	{
		if (currentReward == 1)
		{
			int coins = PlayerPrefs.GetInt("Coins");
			coins += 100;
			PlayerPrefs.SetInt("Coins", coins);
			coinsText.text = coins.ToString();
		}
		else
		{
			// The second pack pays 500 coins on every third watched ad. The count is saved under
			// Video2Count, so a count of 2 plus one more ad pays out and returns to 0.
			v2Count++;
			if (v2Count >= 3)
			{
				v2Count = 0;
				int coins = PlayerPrefs.GetInt("Coins");
				coins += 500;
				PlayerPrefs.SetInt("Coins", coins);
				coinsText.text = coins.ToString();
			}
			reward2Text.text = v2Count + " / 3";
			PlayerPrefs.SetInt("Video2Count", v2Count);
		}
	}


	public void RemoveAds()
	{
		myIAPManager.RemoveAds();
	}


	public void UnlockAllVehicles()
	{
		myIAPManager.UnlockAll();
	}

	public void Back()
	{
		gameObject.SetActive(false);
	}




	void HandleShowResult(ShowResult result)
	{
		switch (result)
		{
			case ShowResult.Finished:
				Debug.Log("The ad was successfully shown.");
				Data.RewardedAdWatched();
				break;
			case ShowResult.Skipped:
				Debug.Log("The ad was skipped before reaching the end.");
				break;
			case ShowResult.Failed:
				Debug.LogError("The ad failed to be shown.");
				break;
		}
	}
}
