/*
 * Swaps between a normal and a pressed visual as a touch starts, ends or loses focus, and raises
 * delegate callbacks for down, up, click and strong 3D touch. If the visuals are not assigned,
 * Awake looks them up as children named "normal" and "pressed". Each state change switches both
 * the cached Control, through Control.SetActive, which re-lays it out when shown, and the raw
 * GameObject. The GameObject switch also covers visuals that carry no Control. Click is a separate
 * callback from up; OnEnd only restores visuals and fires OnButtonUp.
 */
using UnityEngine;

namespace Evrerel.Interface
{
	public class Button : Control
	{
        public delegate void OnClickDelegate(Button who);
        public delegate void On3DTouchDelegate(Button who, float pressure, float maxPressure);

        public OnClickDelegate OnButtonClick;
        public OnClickDelegate OnButtonDown;
        public OnClickDelegate OnButtonUp;
        public On3DTouchDelegate OnButton3DTouch;

        public Transform normal;
        public Transform pressed;
        /// <summary>
        /// Filled from the normal and pressed transforms in Awake or SetButtonStates; null when
        /// those transforms have no Control.
        /// </summary>
        public Control normalControl;
        public Control pressedControl;
		
		public override void Awake()
		{
			base.Awake();
			
			if (normal == null)
				normal = transform.Find("normal");
			if (pressed == null)
				pressed = transform.Find("pressed");
			
			if (normal != null)
				normalControl = normal.gameObject.GetComponent<Control>();
			if (pressed != null)
				pressedControl = pressed.gameObject.GetComponent<Control>();

			if (normalControl != null)
				normalControl.SetActive(true);
			if (pressedControl != null)
				pressedControl.SetActive(false);
			
			if (normal != null)
				normal.gameObject.SetActive(true);
			if (pressed != null)
				pressed.gameObject.SetActive(false);

        }
		
		public override void OnBegin(Vector2 pos)
		{
			if (normalControl != null)
				normalControl.SetActive(false);
			if (pressedControl != null)
				pressedControl.SetActive(true);
			
			if (normal != null)
				normal.gameObject.SetActive(false);
			if (pressed != null)
				pressed.gameObject.SetActive(true);

            if (OnButtonDown != null)
                OnButtonDown(this);
		}

        public override void On3DTouch(Vector2 pos, float pressure, float maxPressure)
        {
            // Only pressure above 1 reaches the callback, so a light touch does not fire it.
            if (OnButton3DTouch != null && pressure > 1)
                OnButton3DTouch(this, pressure, maxPressure);
        }
		
		public override void OnEnd()
		{
			if (normalControl != null)
				normalControl.SetActive(true);
			if (pressedControl != null)
				pressedControl.SetActive(false);
			
			if (normal != null)
				normal.gameObject.SetActive(true);
			if (pressed != null)
				pressed.gameObject.SetActive(false);

            if (OnButtonUp != null)
                OnButtonUp.Invoke(this);
		}

        /// <summary>
        /// Restores the normal look like OnEnd does, but raises no OnButtonUp.
        /// </summary>
        public override void OnLoseFocus()
        {
            if (normalControl != null)
                normalControl.SetActive(true);
            if (pressedControl != null)
                pressedControl.SetActive(false);

            if (normal != null)
                normal.gameObject.SetActive(true);
            if (pressed != null)
                pressed.gameObject.SetActive(false);
        }
		
		public override void OnClick(Vector2 pos)
		{
			if (OnButtonClick != null) OnButtonClick(this);
		}

        /// <summary>
        /// Lets outside code hold the button visually pressed or released without firing any
        /// callback.
        /// </summary>
        public void SetPressed(bool pressedState)
        {
            if (normalControl != null)
                normalControl.SetActive(!pressedState);
            if (pressedControl != null)
                pressedControl.SetActive(pressedState);

            if (normal != null)
                normal.gameObject.SetActive(!pressedState);
            if (pressed != null)
                pressed.gameObject.SetActive(pressedState);
        }

        /// <summary>
        /// Replaces both visuals at runtime and shows the new pair in the released state.
        /// </summary>
        public void SetButtonStates(Transform extNormal, Transform extPressed)
        {
            normal = extNormal;
            pressed = extPressed;

            if (normal != null)
                normalControl = normal.gameObject.GetComponent<Control>();
            if (pressed != null)
                pressedControl = pressed.gameObject.GetComponent<Control>();

            if (normalControl != null)
                normalControl.SetActive(true);
            if (pressedControl != null)
                pressedControl.SetActive(false);

            if (normal != null)
                normal.gameObject.SetActive(true);
            if (pressed != null)
                pressed.gameObject.SetActive(false);
        }
        
	}
}
