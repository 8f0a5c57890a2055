// Stand-in for UnityEngine.Time: game time advancing by a fixed step per frame, so runs repeat exactly.
namespace UnityEngine
{
    public static class Time
    {
        static int frames;

        public static int frameCount { get { return frames; } }
        public static float deltaTime { get { return EngineHost.FrameTime; } }
        public static float time { get { return (float)(frames * (double)EngineHost.FrameTime); } }
        // Game time since the start too, not the wall clock.
        public static float realtimeSinceStartup { get { return time; } }

        internal static void Advance()
        {
            frames++;
        }

        internal static void Reset()
        {
            frames = 0;
        }
    }
}
