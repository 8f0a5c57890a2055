/*
 * Holds one subscription integer; the merging constructor keeps the larger of the cloud and user
 * values, e.g. 2 and 5 give 5.
 */
using System;
using UnityEngine;

public class  SubscriptionData 
{
	public SubscriptionData ()
	{

	}
	public SubscriptionData (SubscriptionData cloud, SubscriptionData user)
	{
		_subscriptionValue = Math.Max (cloud.SubscriptionValue, user.SubscriptionValue);
	}

	int _subscriptionValue;
	public int SubscriptionValue
	{
		get {return _subscriptionValue;} 
		set{_subscriptionValue = value;}
	}

}
