// Stand-in for UnityEngine.Input (touches, mouse, keys), Touch, TouchPhase and KeyCode.
// Host setters (call before EngineHost.RunFrame; Down/Up flags and touches last that one frame):
//   Input.SetTouches(params Touch[] touches)   touches seen during the next frame
//   Input.SetKey(KeyCode key, bool down)        press or release a key
//   Input.SetMouseButton(int button, bool down) press or release a mouse button
//   Input.SetMousePosition(Vector3 position)    the pointer in screen pixels
//   new Touch(Vector2 position, TouchPhase phase)
// The engine calls Input.EndFrame() at the end of each frame and Input.Reset() on EngineHost.Reset.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    public enum KeyCode
    {
        None = 0,
        A = 97,
        D = 100
    }

    public struct Touch
    {
        private Vector2 m_Position;
        private TouchPhase m_Phase;

        public Touch(Vector2 position, TouchPhase phase)
        {
            m_Position = position;
            m_Phase = phase;
        }

        public Vector2 position { get { return m_Position; } }
        public TouchPhase phase { get { return m_Phase; } }
    }

    public static class Input
    {
        private static Touch[] s_Touches = new Touch[0];
        private static HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
        private static HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
        private static bool[] s_MouseHeld = new bool[3];
        private static bool[] s_MouseDown = new bool[3];
        private static bool[] s_MouseUp = new bool[3];
        private static Vector3 s_MousePosition;

        public static int touchCount { get { return s_Touches.Length; } }

        public static Touch GetTouch(int index)
        {
            return s_Touches[index];
        }

        public static Vector3 mousePosition { get { return s_MousePosition; } }

        public static bool GetMouseButton(int button) { return s_MouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return s_MouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return s_MouseUp[button]; }

        public static bool GetKeyUp(KeyCode key) { return s_KeysUp.Contains(key); }

        // Host setters.
        public static void SetTouches(params Touch[] touches)
        {
            s_Touches = touches ?? new Touch[0];
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                s_KeysHeld.Add(key);
            }
            else if (s_KeysHeld.Remove(key))
            {
                s_KeysUp.Add(key);
            }
        }

        public static void SetMouseButton(int button, bool down)
        {
            if (down && !s_MouseHeld[button])
                s_MouseDown[button] = true;
            if (!down && s_MouseHeld[button])
                s_MouseUp[button] = true;
            s_MouseHeld[button] = down;
        }

        public static void SetMousePosition(Vector3 position)
        {
            s_MousePosition = position;
        }

        // End of a frame: the one-frame flags and the touches are spent.
        public static void EndFrame()
        {
            s_Touches = new Touch[0];
            s_KeysUp.Clear();
            for (int i = 0; i < s_MouseDown.Length; ++i)
            {
                s_MouseDown[i] = false;
                s_MouseUp[i] = false;
            }
        }

        public static void Reset()
        {
            EndFrame();
            s_KeysHeld.Clear();
            for (int i = 0; i < s_MouseHeld.Length; ++i)
                s_MouseHeld[i] = false;
            s_MousePosition = Vector3.zero;
        }
    }
}
