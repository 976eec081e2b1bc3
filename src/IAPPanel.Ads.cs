/*
 * Shows a rewarded video ad and passes its result to HandleShowResult.
 */
using UnityEngine.Advertisements;

public partial class IAPPanel
{
	void ShowRewardedAd()
	{
		ShowOptions options = new ShowOptions();
		options.resultCallback = HandleShowResult;
		Advertisement.Show("rewardedVideo", options);
	}
}
