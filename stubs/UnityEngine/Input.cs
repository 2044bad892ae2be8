// Stand-in for the Unity engine: Input (keys, mouse) and KeyCode, plus setters for the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Space = 32,
        A = 97, D = 100, S = 115, W = 119,
        Mouse0 = 323, Mouse1
    }

    public static partial class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), last = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Vector3 lastMouse, mouseDelta;
        static bool mouseStarted;
        public static Vector3 mousePosition { get; set; }

        // Host setters: what is held from now on; GetKeyDown/GetKeyUp are true in the next frame when this changes.
        public static void SetKey(KeyCode key, bool isHeld) { if (isHeld) held.Add(key); else held.Remove(key); }
        public static void SetMouseButton(int button, bool isHeld) => SetKey(KeyCode.Mouse0 + button, isHeld);

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        // Mouse axes: the mouse's movement since the last frame, 0.1 per pixel.
        public static float GetAxis(string axisName)
        {
            switch (axisName)
            {
                case "Mouse X": return mouseDelta.x * 0.1f;
                case "Mouse Y": return mouseDelta.y * 0.1f;
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        internal static void BeginFrame()
        {
            down.Clear(); up.Clear();
            foreach (KeyCode k in held) if (!last.Contains(k)) down.Add(k);
            foreach (KeyCode k in last) if (!held.Contains(k)) up.Add(k);
            last.Clear(); last.UnionWith(held);
            if (!mouseStarted) { lastMouse = mousePosition; mouseStarted = true; }
            mouseDelta = mousePosition - lastMouse;
            lastMouse = mousePosition;
        }

        internal static void Reset()
        {
            held.Clear(); last.Clear(); down.Clear(); up.Clear();
            mousePosition = Vector3.zero; lastMouse = Vector3.zero; mouseDelta = Vector3.zero; mouseStarted = false;
        }
    }
}
