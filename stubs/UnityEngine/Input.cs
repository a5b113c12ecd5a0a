// Stand-in for Unity's engine: Input, set by the host or tests (no device).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        Space = 32,
        Z = 122
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public struct Touch
    {
        public int fingerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 deltaPosition { get; set; }

        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_keysDown = new HashSet<KeyCode>();
        private static readonly bool[] s_buttons = new bool[3];
        private static readonly bool[] s_buttonsDown = new bool[3];
        private static readonly bool[] s_buttonsUp = new bool[3];
        private static Touch[] s_touches = new Touch[0];

        public static Vector3 mousePosition { get; set; }

        public static Touch[] touches
        {
            get { return (Touch[])s_touches.Clone(); }
            set { s_touches = value ?? new Touch[0]; }
        }

        public static int touchCount
        {
            get { return s_touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return s_touches[index];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keysDown.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return s_buttons[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return s_buttonsDown[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return s_buttonsUp[button];
        }

        /// <summary>Host/test hook: the key reads as pressed down until the end of the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            s_keysDown.Add(key);
        }

        /// <summary>Host/test hook: holds or releases a mouse button; the edge reads until the end of the next frame.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (s_buttons[button] == pressed)
            {
                return;
            }
            s_buttons[button] = pressed;
            if (pressed)
            {
                s_buttonsDown[button] = true;
            }
            else
            {
                s_buttonsUp[button] = true;
            }
        }

        internal static void EndFrame()
        {
            s_keysDown.Clear();
            for (int i = 0; i < s_buttons.Length; i++)
            {
                s_buttonsDown[i] = false;
                s_buttonsUp[i] = false;
            }
        }

        internal static void Reset()
        {
            EndFrame();
            for (int i = 0; i < s_buttons.Length; i++)
            {
                s_buttons[i] = false;
            }
            s_touches = new Touch[0];
            mousePosition = Vector3.zero;
        }
    }
}
