/*
 * Answers store requests locally without a Java plugin: prices are reported at once as 0, every
 * purchase succeeds after 0.3 seconds, and restoring reports nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FreeBilling : IBillingPlatform
{
	#region variables
	private GameObject go;
	private BillingHandler bHandler;
	#endregion
	//------------

	#region methods
	public FreeBilling()
	{
		if (go == null)
		{
			go = new GameObject();
			go.name = "BillingGameObject";
			bHandler = go.AddComponent<BillingHandler>();
			GameObject.DontDestroyOnLoad(go);
		}
	}

	public void getItemDetail(string itemID)
	{
		// Several IDs may be passed space-separated, and each gets its own details reply.
		string[] idList = itemID.Split(' ');
		foreach (string id in idList) {
			bHandler.DetailsCallback ("1 " + id + " 1 0 ");
		}
	}
	
	public void purchaseItem(string itemID)
	{
		// Coroutines need a MonoBehaviour, so the delayed answer runs on the handler.
		bHandler.StartCoroutine (StoreAnswer (itemID));
	}
	
	IEnumerator StoreAnswer(string itemID)
	{
		yield return new WaitForSeconds(0.3f);
		bHandler.PurchaseCallback ("1 " + itemID + " 1 0");
		yield return null;
	}
	
	public void restoreItems()
	{
	}
	#endregion
}
