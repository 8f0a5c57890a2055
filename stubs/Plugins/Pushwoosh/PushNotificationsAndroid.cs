// Stand-in for the push plug-in's Android component: prints what it is asked and, as a phone without push services, fails registration on the next frame.
using System.Collections;
using UnityEngine;

public class PushNotificationsAndroid : Pushwoosh
{
	public event NotificationHandler OnPushNotificationsReceived;
	public event RegistrationSuccessHandler OnRegisteredForPushNotifications;
	public event RegistrationErrorHandler OnFailedToRegisteredForPushNotifications;

	public void ForceInitialize()
	{
		Debug.Log("Push: initialize, application code " + ApplicationCode + ", GCM project " + GcmProjectNumber);
	}

	public void RegisterForPushNotifications()
	{
		Debug.Log("Push: register for push notifications");
		StartCoroutine(FailRegistration());
	}

	private IEnumerator FailRegistration()
	{
		yield return null;
		string error = "Push services are not available on this device";
		Debug.Log("Push: registration failed: " + error);
		if (OnFailedToRegisteredForPushNotifications != null)
		{
			OnFailedToRegisteredForPushNotifications(error);
		}
	}
}
