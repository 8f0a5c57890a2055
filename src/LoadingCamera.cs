/*
 * Each frame sizes the splash camera to one unit per pixel, pins it at the origin, and lays out
 * its sprites.
 */
using UnityEngine;
using Evrerel;
using Evrerel.Interface;


public class LoadingCamera : Control {
	public Evrerel.Interface.Sprite logo, background;
    private Camera loadingCamera;

	private void Update()
	{

        if (null == loadingCamera)
        {
            loadingCamera = gameObject.GetComponent<Camera>();
        }

		// Integer division: a screen 1081 pixels tall gives 540.
		loadingCamera.orthographicSize = Screen.height / 2;

		transform.position = new Vector3(0.0f, 0.0f, 0.0f);
		
		Layout();
	}
}
