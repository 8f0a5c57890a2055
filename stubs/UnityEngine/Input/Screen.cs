// Stand-in for Unity's Screen and Display: the phone's screen size and density, from the settings STUB_SCREEN_WIDTH, STUB_SCREEN_HEIGHT and STUB_SCREEN_DPI; the host changes them with EngineHost.SetScreen and EngineHost.Rotate.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static class Screen
    {
        static int screenWidth = (int)Setting("STUB_SCREEN_WIDTH", 1080);
        static int screenHeight = (int)Setting("STUB_SCREEN_HEIGHT", 1920);
        static float screenDpi = Setting("STUB_SCREEN_DPI", 420);

        public static int width { get { return screenWidth; } }
        public static int height { get { return screenHeight; } }
        public static float dpi { get { return screenDpi; } }

        internal static void Set(int w, int h, float d)
        {
            screenWidth = w;
            screenHeight = h;
            screenDpi = d;
        }

        static float Setting(string name, float fallback)
        {
            float value;
            string text = Environment.GetEnvironmentVariable(name);
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && value > 0 ? value : fallback;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();

        // The phone has one display, the screen; its size follows the screen's orientation.
        public int systemWidth { get { return Screen.width; } }
        public int systemHeight { get { return Screen.height; } }
    }
}
