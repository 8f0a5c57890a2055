/*
 * Static hub that turns hardware keys, touch axes and externally injected presses into events.
 * Update polls Unity's per-frame input, so it has to run once per frame to catch key-up
 * transitions. ExternalDPadPress and ExternalClick let other code raise the same events directly.
 * The handlers are plain static events, so subscribers stay attached until they remove themselves.
 */
using UnityEngine;

namespace Evrerel.Interface
{
    public static class HardwareInputManager
    {
        public enum DPad
        {
            Up,
            Down,
            Left,
            Right,
        }

        public delegate void EventHardwareInputManagerHandler();
        public delegate void EventHardwareInputManagerDPadHandler(DPad dpad);

        public enum HardwareButton
        {
            Back,
            Menu,
            Play,
            Click,
        }

        public static event EventHardwareInputManagerHandler BackPressed;
        public static event EventHardwareInputManagerHandler MenuPressed;
        public static event EventHardwareInputManagerHandler ClickPressed;
        public static event EventHardwareInputManagerHandler PlayPressed;
        public static event EventHardwareInputManagerDPadHandler DPadPressed;

        /// <summary>
        /// While this is set, Update ignores the touch axes and keeps lastAxe at zero.
        /// </summary>
        public static bool BlockDPadBorderPress = false;
        public static bool requestLocationAuthorization = false;
		public static Vector2 lastAxe = Vector2.zero;
		public static bool prevTouch = false;

        public static void ExternalDPadPress(DPad dpad)
        {
            if (DPadPressed != null)
                DPadPressed(dpad);
        }
		public static void Tune ()
		{
			
		}
        public static void ExternalClick(HardwareButton b)
        {
            // Click and any value outside the listed ones both raise ClickPressed.
            switch (b)
            {
                case HardwareButton.Back:
                    if (BackPressed != null)
                        BackPressed();
                    break;
                case HardwareButton.Menu:
                    if (MenuPressed != null)
                        MenuPressed();
                    break;
                case HardwareButton.Play:
                    if (PlayPressed != null)
                        PlayPressed();
                    break;
                default:
                    if (ClickPressed != null)
                        ClickPressed();
                    break;
            }
        }

        public static void Update()
        {
            // The raw axes are stored only while a touch is down and not blocked. Otherwise
            // lastAxe and prevTouch reset, so both reflect only the current frame.
            if (Input.touchCount > 0 && !BlockDPadBorderPress)
			{
				lastAxe.x = Input.GetAxisRaw("Horizontal");
				lastAxe.y = Input.GetAxisRaw("Vertical");
				prevTouch = true;
			}
			else
			{
				lastAxe = Vector2.zero;
				prevTouch = false;
			}
				
            // Escape raises BackPressed when anything subscribes. With no subscriber it quits the
            // application instead.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                if (BackPressed != null)
                {
                    Log("Back");
                    BackPressed();
                }
                else
                {
                    Application.Quit();
                }
            }

            // Unlike Back, an unhandled Menu key does nothing.
            if (Input.GetKeyUp(KeyCode.Menu))
            {
                if (MenuPressed != null)
                {
                    Log("Menu");
                    MenuPressed();
                }
            }
        }

        private static void Log(string msg)
        {
        }
    }
}
