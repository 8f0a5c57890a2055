/*
 * Gives a control its own orthographic camera that draws only the objects on the layer named
 * layerName, limited to the panel's screen rectangle. OnLayout recomputes that rectangle from the
 * laid-out position and size. It also moves the camera to the rectangle's centre, so the camera's
 * contents are cut at the panel edges. While enabled the panel is registered with MouseManager as
 * a panel.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Interface
{
	public class ClippingPanel : Control
	{
		public string layerName = "List";
		public int depth = 50;

		protected Camera clippingCamera;
		
		public override void Awake()
		{
			base.Awake();
			
			clippingCamera = this.gameObject.AddComponent<Camera>();
			clippingCamera.orthographic = true;

			int mask = 1 << LayerMask.NameToLayer(layerName);
			clippingCamera.cullingMask = mask;
			
			// Clears only depth, so it draws over cameras with a lower depth value without erasing
			// their image.
			clippingCamera.clearFlags = CameraClearFlags.Depth;
			clippingCamera.depth = depth;
			
			// A wide near/far range keeps objects at any z in the layer visible.
			clippingCamera.nearClipPlane = -10000;
			clippingCamera.farClipPlane = 10000;
	    }

        /// <summary>
        /// Converts a centre-origin rectangle to a pixel rect from the bottom-left corner and
        /// clamps it to the screen. For a screen of 800x600, pos (0,0) and sz (200,100): lt is
        /// (300,250), rb is (500,350), and the rect is (300,250,200,100).
        /// </summary>
        public static Rect ScreenClipping(Vector2 pos, Vector2 sz)
        {
            Vector2 lt = new Vector2(Screen.width, Screen.height) / 2 + pos - sz / 2;
            Vector2 rb = new Vector2(Screen.width, Screen.height) / 2 + pos + sz / 2;

            Vector2 min = new Vector2(Mathf.Min(lt.x, rb.x), Mathf.Min(lt.y, rb.y));
            Vector2 max = new Vector2(Mathf.Max(lt.x, rb.x), Mathf.Max(lt.y, rb.y));

            min.x = Mathf.Max(0, min.x);
            min.y = Mathf.Max(0, min.y);
            max.x = Mathf.Min(Screen.width, max.x);
            max.y = Mathf.Min(Screen.height, max.y);

            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }

        public override void OnLayout()
        {
            clippingCamera.pixelRect = ScreenClipping(position, size);
            // Half the pixel height as orthographic size makes one world unit equal one screen
            // pixel.
            clippingCamera.orthographicSize = clippingCamera.pixelRect.height / 2;

            // Places the camera at the clipped rect's centre, converted back to centre-origin
            // coordinates.
            transform.position = new Vector3(
                clippingCamera.pixelRect.x + clippingCamera.pixelRect.width / 2  - Screen.width / 2f, 
                clippingCamera.pixelRect.y + clippingCamera.pixelRect.height / 2 - Screen.height / 2f, transform.position.z);
        }



        protected override void OnEnable()
        {
            base.OnEnable();
            MouseManager.RegisterPanel(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            MouseManager.UnregisterPanel(this);
        }
	}
}
