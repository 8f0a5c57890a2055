/*
 * Fronts the store through one lazily created instance that forwards requests to a Google Play
 * implementation and turns replies back into C# events. Requests go out through the
 * implementation, and answers come back later through BillingHandler. BillingHandler parses them
 * and calls the On... methods here, which raise the events only when subscribers exist. Calls that
 * only some implementations have are type-checked and skipped otherwise.
 */
using UnityEngine;

public class Billing{
#region events
	/// <summary>
	/// The numeric values must match the result codes in purchase replies, because BillingHandler
	/// casts the parsed number straight to this type.
	/// </summary>
	public enum PurchaseResult{
		Purchased = 0,
        UserCancelled = 1, 
        Error = 2,
        BillingUnavailable = 3,
		Owned = 7,
		NotOwned = 8,
		AnotherSubActive = 10
	}
	public delegate void BillingItemUpdated(string itemID, string price);
	public event BillingItemUpdated onBillingItemUpdated;

	public delegate void BillingPurchaseResult(string itemID, PurchaseResult resultCode);
	public event BillingPurchaseResult onPurchaseResult;

	public delegate void BillingRestoredItems(string[] itemIDs);
	public event BillingRestoredItems onRestoredItems;

	public void OnDetailsUpdated(string itemID, string price)
	{
		if (onBillingItemUpdated != null) {
			onBillingItemUpdated(itemID, price);
		}
	}
	public void OnPurchaseItem(string itemID, PurchaseResult resultCode)
	{
		if (onPurchaseResult != null) {
			onPurchaseResult (itemID, resultCode);
		}
	}
	public void OnRestoreItems(string[] itemIDs)
	{
		if (onRestoredItems != null) {
			onRestoredItems (itemIDs);
		}
	}
	#endregion

	public Billing()
	{
		impl = new GooglePlayBilling();
	}

	public void getItemDetail(string itemID)
	{	
		impl.getItemDetail (itemID);
	}
	
	public void getSubscriptionDetail(string itemID)
	{	
		if (impl is GooglePlayBilling) {
			(impl as GooglePlayBilling).getSubscriptionDetail(itemID);
		}
	}
	
	public void purchaseItem(string itemID)
	{
		impl.purchaseItem (itemID);
	}
	
	public void purchaseSubscription(string itemID)
	{
		if (impl is GooglePlayBilling) {
			(impl as GooglePlayBilling).purchaseSubscription (itemID);
		}
		
		if (impl is UnityEditorTestBilling) {
			(impl as UnityEditorTestBilling).purchaseSubscription (itemID);
		}
	}
	
	public void restoreItems()
	{	
		impl.restoreItems ();
	}

	private IBillingPlatform impl;

	private static Billing _instance;

	/// <summary>
	/// The first access builds the Billing, and with it the implementation and its persistent
	/// callback GameObject.
	/// </summary>
	public static Billing Instance{
		get{
			if (_instance == null) {
				_instance = new Billing();
			}
			return _instance; 
		}
	}

	public void InitGoogle(string publicKey) {
		if (impl is GooglePlayBilling) {
			(impl as GooglePlayBilling).Init(publicKey);
		}
	}

	public void MarkItemsConsumable(string itemIDs) {
		if (impl is GooglePlayBilling) {
			(impl as GooglePlayBilling).setItemsConsumable(itemIDs);
		}
	}

	/// <summary>
	/// Returns an empty array for non-Google implementations, but the Google implementation itself
	/// returns null when its Java plugin is missing.
	/// </summary>
	public string[] GetRenewableItems() {
		if (impl is GooglePlayBilling) {
			return (impl as GooglePlayBilling).getRenewableItems();
		}
		return new string[]{};
	}
}
