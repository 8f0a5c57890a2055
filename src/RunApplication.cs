/*
 * Shows a splash while the "Main" scene loads additively in the background, then fades the splash
 * out and removes itself. Awake creates the loading camera from Resources, Start lowers the
 * loading priority and frame rate, and Update starts the load once and, once it is done, drives
 * the fade on every frame.
 */
using UnityEngine;
using System.Collections;
using Evrerel.MathLib;

public class RunApplication : MonoBehaviour {

	static RunApplication instance;

	void Awake () {
		Object o = Resources.Load("LoadingScreen/LoadingCamera");
		GameObject g = (GameObject)Instantiate (o);	
		g.name = "LoadingCamera";
		loadingCam = g.GetComponent<LoadingCamera>();
	}

	private LoadingCamera loadingCam;
	IEnumerator Start () {
		instance = this;
        Application.backgroundLoadingPriority = ThreadPriority.Low;
        Application.targetFrameRate = 10;
        yield break;
	}

	private bool loading = false;

	/// <summary>
	/// Waits until the current frame has rendered before starting the load.
	/// </summary>
	IEnumerator Wait() {
        yield return new WaitForEndOfFrame ();
		StartCoroutine (LoadLevel ());
	}
	
	private IEnumerator LoadLevel() {
        yield return Application.LoadLevelAdditiveAsync("Main");
		loaded = true;
	}

	private bool loaded = false;

	private bool cameraDontClear = false;
	private float splashAlpha = 1.0f;

	void Update () {
        if (!loading){
			loading = true;
			StartCoroutine (Wait ());		
		}
		if (!cameraDontClear && loadingCam != null) {
			loadingCam.GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;
			cameraDontClear = true;
		}

		// The splash fades once the main scene has loaded. At zero the splash camera is hidden
		// and this object, held in the static instance, is destroyed.
		if (splashAlpha == 0.0f) {
			if(loadingCam != null) {
				loadingCam.gameObject.SetActive(false);
			}
			DestroyImmediate(instance.gameObject);
			instance = null;
		} else if (loaded) {
            float dt = Mathf.Clamp(Time.deltaTime, 0.0f, 0.03f);
			MathEx.go_to(ref splashAlpha, 0.0f, dt);
			if(loadingCam != null) {
				// The sine curve keeps the splash near full opacity early and drops it faster at
				// the end, e.g. 0.5 gives about 0.71.
				float a = Mathf.Sin(splashAlpha * Mathf.PI / 2);
		        loadingCam.background.alpha = a;	
				loadingCam.logo.alpha = a;
			}
		}
	}
}
