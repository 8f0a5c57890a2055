// Stand-in for the analytics plug-in's component: starts the analytics session on Start and ends it on quit or destroy, printing both.
using UnityEngine;

public class FlurryScript : MonoBehaviour
{
	public string ApiKey;

	private bool sessionStarted;

	void Start()
	{
		Debug.Log("Flurry: start session with key " + ApiKey);
		FlurryAgent.Instance.onStartSession(ApiKey);
		sessionStarted = true;
	}

	void OnApplicationQuit()
	{
		EndSession();
	}

	void OnDestroy()
	{
		EndSession();
	}

	// Quitting also destroys the object, so the session is ended once only.
	private void EndSession()
	{
		if (!sessionStarted)
		{
			return;
		}
		sessionStarted = false;
		Debug.Log("Flurry: end session");
		FlurryAgent.Instance.onEndSession();
	}
}
