// Stand-in for the analytics plug-in's component: starts the analytics session on Start and ends it on quit or destroy (the phone stand-in prints both).
using UnityEngine;

public class FlurryScript : MonoBehaviour
{
	public string ApiKey;

	private bool sessionStarted;

	void Start()
	{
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
		FlurryAgent.Instance.onEndSession();
	}
}
