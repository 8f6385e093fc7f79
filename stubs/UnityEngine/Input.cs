// Stand-in for the Unity engine: Input (a pointer the tests drive), a fixed Screen and SystemInfo.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// The mouse/finger is driven by tests through <see cref="SimulatePointer"/>: each queued state
    /// is taken at the start of one frame, so down and up land on separate frames.
    /// </summary>
    public static class Input
    {
        static readonly Queue<KeyValuePair<Vector2, bool>> s_queue = new Queue<KeyValuePair<Vector2, bool>>();
        static Vector3 s_position;
        static bool s_held, s_down;

        public static Vector3 mousePosition { get { return s_position; } }
        public static bool GetMouseButton(int button) { return button == 0 && s_held; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_down; }

        /// <summary>Stand-in only: queues the pointer at a screen position, pressed or not, for the next frame.</summary>
        public static void SimulatePointer(Vector2 position, bool down)
        {
            s_queue.Enqueue(new KeyValuePair<Vector2, bool>(position, down));
        }

        internal static void BeginFrame()
        {
            s_down = false;
            if (s_queue.Count == 0) return;
            var next = s_queue.Dequeue();
            s_position = next.Key;
            s_down = next.Value && !s_held;
            s_held = next.Value;
        }

        internal static void ResetState()
        {
            s_queue.Clear();
            s_position = Vector3.zero;
            s_held = s_down = false;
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
