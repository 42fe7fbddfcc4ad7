// Stand-in for Unity's Input, Gyroscope, DeviceOrientation and KeyCode (UnityEngine): state fed by the host each frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
    public enum KeyCode { None = 0, Escape = 27 }

    public partial class Gyroscope
    {
        /// <summary>
        /// Gravity starts pointing straight down and comes from no sensor, unlike Unity, which
        /// reads it from the device.
        /// </summary>
        internal Vector3 m_Gravity = new Vector3(0f, -1f, 0f);
        public bool enabled { get; set; }
        public Vector3 gravity { get { return m_Gravity; } }
    }

    public static partial class Input
    {
        static readonly Gyroscope s_Gyro = new Gyroscope();
        static readonly bool[] s_Held = new bool[3], s_Down = new bool[3], s_Up = new bool[3];
        static readonly bool[] s_ReleaseAtEndOfFrame = new bool[3];
        static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>(), s_KeysDown = new HashSet<KeyCode>(), s_KeysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }
        public static DeviceOrientation deviceOrientation { get; private set; } = DeviceOrientation.Portrait;
        public static Gyroscope gyro { get { return s_Gyro; } }
        public static bool GetMouseButtonDown(int button) { return s_Down[button]; }
        public static bool GetMouseButtonUp(int button) { return s_Up[button]; }
        public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }

        public static void HostSetMousePosition(Vector2 position) { mousePosition = new Vector3(position.x, position.y, 0f); }
        public static void HostSetMouseButton(int button, bool pressed)
        {
            if (pressed == s_Held[button]) return;
            s_Held[button] = pressed;
            if (pressed) s_Down[button] = true; else s_Up[button] = true;
        }
        public static void HostTap(Vector2 position)
        {
            HostSetMousePosition(position);
            HostSetMouseButton(0, true);
            s_ReleaseAtEndOfFrame[0] = true;
        }
        public static void HostSetKey(KeyCode key, bool pressed)
        {
            if (pressed == s_Keys.Contains(key)) return;
            if (pressed) { s_Keys.Add(key); s_KeysDown.Add(key); } else { s_Keys.Remove(key); s_KeysUp.Add(key); }
        }
        public static void HostPressKey(KeyCode key) { HostSetKey(key, true); s_PressedKeys.Add(key); }
        static readonly HashSet<KeyCode> s_PressedKeys = new HashSet<KeyCode>();

        public static void HostEndFrame()
        {
            for (int i = 0; i < 3; i++)
            {
                s_Down[i] = false; s_Up[i] = false;
                if (s_ReleaseAtEndOfFrame[i]) { s_ReleaseAtEndOfFrame[i] = false; s_Held[i] = false; s_Up[i] = true; }
            }
            s_KeysDown.Clear(); s_KeysUp.Clear();
            foreach (var k in s_PressedKeys) { s_Keys.Remove(k); s_KeysUp.Add(k); }
            s_PressedKeys.Clear();
        }
    }
}
