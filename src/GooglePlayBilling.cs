/*
 * Wraps a Java billing plugin singleton reached through Unity's Android bridge. The constructor
 * creates the persistent BillingGameObject with a BillingHandler. It registers that object's name
 * and the handler method names with the plugin, so the plugin's replies arrive as DetailsCallback,
 * PurchaseCallback and RestoreCallback messages. Init hands the plugin the current activity and a
 * public key. Every method silently returns when the plugin could not be obtained.
 */
using UnityEngine;

public class GooglePlayBilling : IBillingPlatform
{
	#region variables
	private GameObject go;
	private string gameObjectName = "BillingGameObject";
	private AndroidJavaObject BillingPlugin;
	#endregion
	//------------

	#region methods
	public GooglePlayBilling()
	{
		if (go == null)
		{
			go = new GameObject();
			go.name = gameObjectName;
			go.AddComponent<BillingHandler>();
			GameObject.DontDestroyOnLoad(go);
		}
		// The class wrapper is disposed right away; only the instance it returns is kept.
		using (AndroidJavaClass pluginClass = new AndroidJavaClass("com.renranix.common.GooglePlayBilling")) {
			BillingPlugin = pluginClass.CallStatic<AndroidJavaObject> ("getInstance");
		}
		if (BillingPlugin != null) {
			BillingPlugin.Call ("SetDetailsCallback", gameObjectName, "DetailsCallback");
			BillingPlugin.Call ("SetPurchaseCallback", gameObjectName, "PurchaseCallback");
			BillingPlugin.Call ("SetRestoreCallback", gameObjectName, "RestoreCallback");
		}
	}

	public void Init(string base64PublicKey)
	{
		if (BillingPlugin == null) {
			return;
		}
		using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			// The plugin is given the current Android activity, fetched from UnityPlayer.
			using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
				BillingPlugin.Call ("Init", activity, base64PublicKey);
			}
		}
	}

	public void getItemDetail(string itemID)
	{
		if (BillingPlugin == null) {
			return;
		}
		BillingPlugin.Call ("queryDetailsForItem", itemID);
	}
	
	public void getSubscriptionDetail(string itemID)
	{
		if (BillingPlugin == null) {
			return;
		}
		BillingPlugin.Call ("queryDetailsForSubscription", itemID);
	}
	
	public void purchaseItem(string itemID)
	{
		if (BillingPlugin == null) {
			return;
		}
		BillingPlugin.Call ("purchaseItem", itemID);
	}
	
	public void purchaseSubscription(string itemID)
	{
		if (BillingPlugin == null) {
			return;
		}
		BillingPlugin.Call ("purchaseSubscription", itemID);
	}

	/// <summary>
	/// Sends the same Java call as purchaseSubscription.
	/// </summary>
	public void replaceSubscription(string itemID)
	{
		if (BillingPlugin == null) {
			return;
		}
		BillingPlugin.Call ("purchaseSubscription", itemID);
	}
	
	public void restoreItems()
	{
		if (BillingPlugin == null) {
			return;
		}
		BillingPlugin.Call ("restoreItems");
	}

	public void setItemsConsumable(string itemIDs)
	{
		if (BillingPlugin == null) {
			return;
		}
		BillingPlugin.Call ("setItemsConsumable", itemIDs);
	}

	public string[] getRenewableItems()
	{
		if (BillingPlugin == null) {
			return null;
		}
		// Copies the returned array into a new managed array of the same length. When the plugin
		// is missing this method returns null rather than an empty array.
		string[] javaArray = BillingPlugin.Call<string[]> ("getRenewableItems");
		int arraySize = javaArray.Length;
		string[] result = new string[arraySize];
		for (int i = 0; i < arraySize; i++) {
			result [i] = javaArray [i];
		}
		return result;
	}
	#endregion
}
