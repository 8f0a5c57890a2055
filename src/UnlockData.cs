/*
 * Holds one unlock integer; merging two instances keeps the larger value, so neither source can
 * lower it.
 */
using System;
using UnityEngine;

public class UnlockData 
{
	public UnlockData()
	{
	}

	public UnlockData(UnlockData cloud, UnlockData user)
	{
		_unlockValue = Math.Max (cloud.UnlockValue, user.UnlockValue);
	}

	int _unlockValue;
	public int UnlockValue
	{
		get {return _unlockValue;} 
		set{_unlockValue = value;}
	}

}
