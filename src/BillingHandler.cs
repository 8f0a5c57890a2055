/*
 * Receives text replies from the store implementations, decodes their length-prefixed fields and
 * passes them to Billing.Instance.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BillingHandler : MonoBehaviour {
	
	public void DetailsCallback(string msg)
	{
		string[] spilt = processMessageString(msg);
		string itemID = spilt[0];
		string itemPrice = spilt[1];
		Billing.Instance.OnDetailsUpdated(itemID, itemPrice);
	}
	public void PurchaseCallback(string msg)
	{		
		string[] spilt = processMessageString(msg);
		string itemID = spilt[0];
		// The second field is the numeric result code, so "0" becomes PurchaseResult.Purchased.
		int resultCode = Convert.ToInt16(spilt[1]);
		Billing.Instance.OnPurchaseItem(itemID, (Billing.PurchaseResult)resultCode);
	}
	public void RestoreCallback(string msg)
	{
		string[] spilt = processMessageString(msg);
		Billing.Instance.OnRestoreItems (spilt);
	}
	
	/// <summary>
	/// Each field is a word count followed by that many words, so values may contain spaces. For "1
	/// gold 1 0.99" it reads 1 at index 0 and 1 at index 2, giving ["gold", "0.99"]. Null or empty
	/// input gives an empty array.
	/// </summary>
	string[] processMessageString(string msg){
		if (string.IsNullOrEmpty (msg)) {
			return new string[0];
		}
//                          message: {Item1Length} {Item1 tokens} {Item2Length} {Item2 tokens}...
		string[] spilt = msg.Split (new char[]{' '}, StringSplitOptions.RemoveEmptyEntries);
		List<string> resultList = new List<string>();
		int i = 0;
		do {
			int itemLength = Convert.ToInt16 (spilt [i]);
			resultList.Add (String.Join(" ", spilt, i + 1, itemLength));
			i = i + itemLength + 1;
		} while(i < spilt.Length);
		return resultList.ToArray ();
	}
}
