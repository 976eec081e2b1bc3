using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Sells the store's two products. Once the store is ready their prices are kept for the price
/// labels (LocalPrice); a purchase that the store confirms is saved in PlayerPrefs under its id.
/// </summary>
public class MyIAPManager : MonoBehaviour, IStoreListener
{
	public static string removeAdsPriceText;
	public static string unlockAllPriceText;

	public const string removeAdsId = "remove_ads";
	public const string unlockAllId = "unlock_all_vehicles";

	IStoreController storeController;

	void Awake()
	{
		ConfigurationBuilder builder = ConfigurationBuilder.Instance();
		builder.AddProduct(removeAdsId, ProductType.NonConsumable);
		builder.AddProduct(unlockAllId, ProductType.NonConsumable);
		UnityPurchasing.Initialize(this, builder);
	}

	public void OnInitialized(IStoreController controller)
	{
		storeController = controller;
		removeAdsPriceText = controller.products.WithID(removeAdsId).metadata.localizedPriceString;
		unlockAllPriceText = controller.products.WithID(unlockAllId).metadata.localizedPriceString;
	}

	public void RemoveAds()
	{
		storeController.InitiatePurchase(removeAdsId);
	}

	public void UnlockAll()
	{
		storeController.InitiatePurchase(unlockAllId);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		PlayerPrefs.SetInt(e.purchasedProduct.definition.id, 1);
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		Debug.Log("The purchase of " + product.definition.id + " failed: " + reason);
	}
}
