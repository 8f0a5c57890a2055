// Stand-in for the install-attribution plug-in: keeps the key and prints each launch it is asked to track.
using UnityEngine;

public class AppsFlyer
{
	private static string appsFlyerKey;

	public static void setAppsFlyerKey(string key)
	{
		appsFlyerKey = key;
		Debug.Log("AppsFlyer: key " + key);
	}

	public static void trackAppLaunch()
	{
		Debug.Log("AppsFlyer: track app launch for key " + appsFlyerKey);
	}
}
