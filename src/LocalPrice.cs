/*
 * Fills the price label at Start from MyIAPManager's static price texts, preferring remove-ads
 * when both flags are set.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalPrice : MonoBehaviour
{
	public Text price;
	public bool isRemoveAd;
	public bool isUnlockAll;

	void Start()
	{
		if (isRemoveAd)
		{
			price.text = MyIAPManager.removeAdsPriceText;
		}
		else if (isUnlockAll)
		{
			price.text = MyIAPManager.unlockAllPriceText;
		}
	}



}
