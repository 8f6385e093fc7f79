// Stand-in for the Unity engine: Input (the mouse and two fingers the tests drive), a fixed Screen and SystemInfo.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Ended }

    public struct Touch
    {
        public Vector2 position { get; internal set; }
        public Vector2 deltaPosition { get; internal set; }
        public TouchPhase phase { get; internal set; }
    }

    /// <summary>
    /// Two fingers, driven by tests through <see cref="SimulatePointer"/>: each finger's queued states
    /// are taken one at the start of each frame, so down and up land on separate frames and states
    /// queued for both fingers land together. Finger 0 is also the mouse. A finger is a touch from
    /// the frame it goes down (Began) to the frame it is lifted (Ended), in finger order.
    /// </summary>
    public static class Input
    {
        static readonly Queue<KeyValuePair<Vector2, bool>>[] s_queues = { new Queue<KeyValuePair<Vector2, bool>>(), new Queue<KeyValuePair<Vector2, bool>>() };
        static readonly Touch[] s_fingers = new Touch[2];
        static readonly bool[] s_held = new bool[2];
        static readonly List<Touch> s_touches = new List<Touch>();

        public static Vector3 mousePosition { get { return s_fingers[0].position; } }
        public static bool GetMouseButton(int button) { return button == 0 && s_held[0]; }
        public static bool GetMouseButtonDown(int button) { return GetMouseButton(button) && s_fingers[0].phase == TouchPhase.Began; }
        public static int touchCount { get { return s_touches.Count; } }
        public static Touch GetTouch(int index) { return s_touches[index]; }

        /// <summary>Stand-in only: queues a finger (0, the mouse, or 1) at a screen position, pressed or not, for the next frame.</summary>
        public static void SimulatePointer(Vector2 position, bool down, int finger = 0)
        {
            s_queues[finger].Enqueue(new KeyValuePair<Vector2, bool>(position, down));
        }

        internal static void BeginFrame()
        {
            s_touches.Clear();
            for (int i = 0; i < s_fingers.Length; i++)
            {
                bool wasHeld = s_held[i];
                Vector2 last = s_fingers[i].position;
                if (s_queues[i].Count > 0)
                {
                    var next = s_queues[i].Dequeue();
                    s_fingers[i].position = next.Key;
                    s_held[i] = next.Value;
                }
                s_fingers[i].deltaPosition = wasHeld ? s_fingers[i].position - last : Vector2.zero;
                s_fingers[i].phase = !wasHeld ? TouchPhase.Began : !s_held[i] ? TouchPhase.Ended : TouchPhase.Moved;
                if (wasHeld || s_held[i])
                    s_touches.Add(s_fingers[i]);
            }
        }

        internal static void ResetState()
        {
            for (int i = 0; i < s_fingers.Length; i++)
            {
                s_queues[i].Clear();
                s_fingers[i] = new Touch();
                s_held[i] = false;
            }
            s_touches.Clear();
        }
    }

    public static class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public static class SystemInfo
    {
        /// <summary>Stable per data folder: a hash of Application.persistentDataPath.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (SHA1 sha = SHA1.Create())
                {
                    byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(Application.persistentDataPath));
                    return BitConverter.ToString(h).Replace("-", string.Empty).ToLowerInvariant();
                }
            }
        }
    }
}
