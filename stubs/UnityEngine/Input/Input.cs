// Stand-in for Unity's Input: one finger's touch with Unity's mouse emulation, keys, the keyboard axes and the compass, fed a frame at a time from the host's queue (EngineHost.TouchDown/Move/Up, KeyDown/Up).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Escape = 27,
        A = 97,
        D = 100,
        S = 115,
        W = 119,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Menu = 319,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
    }

    public class Compass
    {
        public bool enabled { get; set; }
    }

    public static class Input
    {
        // A host event: a touch (phase Began, Moved or Ended at a point) or a key going down or up.
        struct HostEvent
        {
            public TouchPhase phase;
            public Vector2 point;
            public KeyCode key;
            public bool keyDown;
        }

        static readonly Queue<HostEvent> queue = new Queue<HostEvent>();
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
        static bool touching;
        static Touch touch;
        static float touchChangeTime;
        static Vector3 mouse;
        static readonly Compass compassInstance = new Compass();

        internal static void Enqueue(TouchPhase phase, Vector2 point)
        {
            lock (queue) queue.Enqueue(new HostEvent { phase = phase, point = point });
        }

        internal static void Enqueue(KeyCode key, bool down)
        {
            lock (queue) queue.Enqueue(new HostEvent { key = key, keyDown = down });
        }

        internal static void Clear()
        {
            lock (queue) queue.Clear();
            held.Clear();
            pressed.Clear();
            released.Clear();
            touching = false;
        }

        // At a frame's start: last frame's ended touch goes, a held touch becomes stationary, and
        // one queued event takes effect, so a down and an up sent together still give a Began frame
        // and then an Ended frame.
        internal static void NextFrame()
        {
            pressed.Clear();
            released.Clear();
            if (touching && (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled))
                touching = false;
            else if (touching)
            {
                touch.phase = TouchPhase.Stationary;
                touch.deltaPosition = Vector2.zero;
            }
            HostEvent e;
            lock (queue)
            {
                if (queue.Count == 0) return;
                e = queue.Dequeue();
            }
            if (e.key != KeyCode.None)
            {
                if (e.keyDown && held.Add(e.key)) pressed.Add(e.key);
                if (!e.keyDown && held.Remove(e.key)) released.Add(e.key);
                return;
            }
            if (e.phase == TouchPhase.Began)
            {
                if (touching) return;
                touching = true;
                touch = new Touch { position = e.point, phase = TouchPhase.Began, pressure = 1f, maximumPossiblePressure = 1f };
            }
            else
            {
                if (!touching) return;
                touch.deltaPosition = e.point - touch.position;
                touch.position = e.point;
                touch.phase = e.phase;
                if (e.phase == TouchPhase.Ended) touch.pressure = 0f;
            }
            touch.deltaTime = Time.time - touchChangeTime;
            touchChangeTime = Time.time;
            mouse = new Vector3(e.point.x, e.point.y, 0f);
        }

        public static int touchCount { get { return touching ? 1 : 0; } }
        public static bool touchPressureSupported { get { return false; } }

        public static Touch GetTouch(int index)
        {
            if (index != 0 || !touching) throw new ArgumentException("Index out of bounds.");
            return touch;
        }

        static bool FingerDown { get { return touching && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled; } }

        // The first touch doubles as the left mouse button.
        public static bool GetMouseButton(int button) { return button == 0 && FingerDown; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && touching && touch.phase == TouchPhase.Began; }
        public static Vector3 mousePosition { get { return mouse; } }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressed.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }

        // As in Unity, mouse buttons count as keys here.
        public static bool anyKey { get { return held.Count > 0 || FingerDown; } }
        public static bool anyKeyDown { get { return pressed.Count > 0 || GetMouseButtonDown(0); } }

        // The default axes of Unity's input settings, keyboard part: arrows and WASD.
        public static float GetAxisRaw(string axisName)
        {
            if (axisName == "Horizontal") return Axis(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D);
            if (axisName == "Vertical") return Axis(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W);
            throw new ArgumentException("Input Axis " + axisName + " is not setup.");
        }

        static float Axis(KeyCode negative, KeyCode altNegative, KeyCode positive, KeyCode altPositive)
        {
            return (GetKey(positive) || GetKey(altPositive) ? 1f : 0f) - (GetKey(negative) || GetKey(altNegative) ? 1f : 0f);
        }

        public static Compass compass { get { return compassInstance; } }
    }
}
