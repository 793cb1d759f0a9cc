// Stand-in for the Unity engine (UnityEngine): touch, mouse and axis input, set by the host.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Where a touch is in its life.</summary>
    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled
    }

    /// <summary>One finger on the screen, in pixels.</summary>
    public struct Touch
    {
        public TouchPhase phase;
        public Vector2 position, deltaPosition;
    }

    /// <summary>Input read by scripts; the host sets touches, mouse and axes between frames.</summary>
    public static class Input
    {
        static Touch[] fingers = new Touch[0];
        static readonly bool[] held = new bool[3], was = new bool[3], down = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        /// <summary>The current touches (host settable; never null).</summary>
        public static Touch[] touches
        {
            get => fingers;
            set => fingers = value ?? new Touch[0];
        }

        public static int touchCount => fingers.Length;
        public static Vector3 mousePosition { get; set; }

        public static Touch GetTouch(int index) => fingers[index];
        public static bool GetMouseButton(int button) => held[button];

        /// <summary>True in the first frame in which the button is held.</summary>
        public static bool GetMouseButtonDown(int button) => down[button];

        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;

        /// <summary>Host: holds or releases mouse button 0, 1 or 2.</summary>
        public static void SetMouseButton(int button, bool isHeld) => held[button] = isHeld;

        /// <summary>Host: sets the value GetAxis returns.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        internal static void NextFrame()
        {
            for (int i = 0; i < held.Length; i++)
            {
                down[i] = held[i] && !was[i];
                was[i] = held[i];
            }
        }

        internal static void Reset()
        {
            fingers = new Touch[0];
            mousePosition = Vector3.zero;
            Array.Clear(held, 0, 3);
            Array.Clear(was, 0, 3);
            axes.Clear();
        }
    }
}
