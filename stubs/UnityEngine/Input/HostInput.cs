// Stand-in only: the host's input and screen controls of the engine (touches, keys, screen size and rotation), read by Input at each frame's start.
namespace UnityEngine
{
    public static partial class EngineHost
    {
        // Screen pixels, origin bottom left. Each call is queued and takes effect at the start of a
        // later frame, one queued event per frame.
        public static void TouchDown(float x, float y) { Input.Enqueue(TouchPhase.Began, new Vector2(x, y)); }
        public static void TouchMove(float x, float y) { Input.Enqueue(TouchPhase.Moved, new Vector2(x, y)); }
        public static void TouchUp(float x, float y) { Input.Enqueue(TouchPhase.Ended, new Vector2(x, y)); }
        public static void KeyDown(KeyCode key) { Input.Enqueue(key, true); }
        public static void KeyUp(KeyCode key) { Input.Enqueue(key, false); }

        public static void SetScreen(int width, int height, float dpi)
        {
            Screen.Set(width, height, dpi);
        }

        // Turns the phone: the screen's width and height swap.
        public static void Rotate()
        {
            Screen.Set(Screen.height, Screen.width, Screen.dpi);
        }

        static partial void OnReset()
        {
            Input.Clear();
        }

        static partial void OnFrameStart()
        {
            Input.NextFrame();
        }
    }
}
