/*
 * Simulates the store for editor testing by feeding fake replies through BillingHandler in the
 * same message format as real ones. Details report the price TestPrice for each space-separated
 * ID. Purchases and subscriptions succeed after 0.3 seconds, and restoring reports a single fixed
 * item ID after the same delay.
 */
using System.Collections;
using UnityEngine;
using System;

public class UnityEditorTestBilling:IBillingPlatform
{
	#region variables
	private GameObject go;
	private BillingHandler bHandler;
	#endregion
	//------------

	#region methods
	public UnityEditorTestBilling()
	{
		if (go == null)
		{
			go = new GameObject();
			go.name = "BillingGameObject";
			bHandler = go.AddComponent<BillingHandler>();
			GameObject.DontDestroyOnLoad(go);
		}
	}

	public void Init(string base64PublicKey)
	{
	}

	public void getItemDetail(string itemID)
	{
		string[] idList = itemID.Split (' ');
		foreach (string id in idList) {
			bHandler.DetailsCallback ("1 " + id + " 1 TestPrice ");
		}
	}
	
	public void purchaseItem(string itemID)
	{
		bHandler.StartCoroutine (StoreAnswer (itemID));
	}

	public void purchaseSubscription(string itemID)
	{
		bHandler.StartCoroutine (StoreAnswer (itemID));
	}
	
	IEnumerator StoreAnswer(string itemID)
	{
		yield return new WaitForSeconds(0.3f);
		// Result code 0 maps to PurchaseResult.Purchased.
		bHandler.PurchaseCallback ("1 " + itemID + " 1 0");
		yield return null;
	}
	
	public void restoreItems()
	{
		bHandler.StartCoroutine (RestoreAnswer ());
	}
	
	IEnumerator RestoreAnswer()
	{
		yield return new WaitForSeconds(0.3f);
		bHandler.RestoreCallback ("1 sw2.RED_planet");
		yield return null;
	}
	#endregion
}
