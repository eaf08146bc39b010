// Stand-in for UnityEngine written for this project: input fed by the host through StandIn, screen,
// cursor and a fixed frame time.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, Mouse0 = 323, Mouse1, Mouse2
    }

    // The touches of this frame in finger-id order: an ended touch is kept in its last frame, a touch
    // that neither began nor moved is Stationary; a touch ends where it last was. The mouse follows the first touch.
    public static class Input
    {
        static readonly List<Touch> ts = new List<Touch>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static float h, v, mx, my;
        static bool look;
        static Vector3 mouse;
        // What the host queued for the next frame.
        internal static readonly List<Touch> nextTouches = new List<Touch>();
        internal static readonly HashSet<KeyCode> nextKeys = new HashSet<KeyCode>();
        internal static float nextH, nextV, nextMx, nextMy;
        internal static bool nextLook;

        public static Touch[] touches => ts.ToArray();
        public static int touchCount => ts.Count;
        public static Vector3 mousePosition => mouse;
        /// <summary>
        /// An unknown axis gives 0 here, where Unity throws ArgumentException; the values are the
        /// host's for one frame, with none of Unity's smoothing.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch { "Horizontal" => h, "Vertical" => v, "Mouse X" => mx, "Mouse Y" => my, _ => 0 };
        public static bool GetMouseButton(int button) => button == 0 ? ts.Exists(t => t.phase < TouchPhase.Ended) : button == 1 && look;
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// A queued key is down for one frame and up the next whatever the host does; Unity reports
        /// up only on release.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);

        internal static void BeginFrame()
        {
            up.Clear(); up.UnionWith(down); down.Clear(); down.UnionWith(nextKeys); nextKeys.Clear();
            (h, v, mx, my, look) = (nextH, nextV, nextMx, nextMy, nextLook);
            nextH = nextV = nextMx = nextMy = 0; nextLook = false;
            for (int i = 0; i < ts.Count; i++) ts[i] = ts[i] with { phase = TouchPhase.Stationary };
            foreach (var e in nextTouches)
            {
                int i = ts.FindIndex(t => t.fingerId == e.fingerId);
                if (e.phase == TouchPhase.Began) { if (i < 0) ts.Add(e); else ts[i] = e; }
                else if (e.phase == TouchPhase.Moved && i >= 0) ts[i] = ts[i] with { position = e.position, phase = ts[i].phase == TouchPhase.Began ? TouchPhase.Began : e.phase };
                else if (i >= 0) ts[i] = ts[i] with { phase = e.phase };
            }
            nextTouches.Clear();
            ts.Sort((a, b) => a.fingerId.CompareTo(b.fingerId));
            if (ts.Count > 0) mouse = ts[0].position;
        }

        internal static void EndFrame() => ts.RemoveAll(t => t.phase >= TouchPhase.Ended);

        internal static void Clear()
        {
            ts.Clear(); down.Clear(); up.Clear(); nextTouches.Clear(); nextKeys.Clear();
            h = v = mx = my = nextH = nextV = nextMx = nextMy = 0; look = nextLook = false; mouse = default;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed here; Unity measures each frame.
        /// </summary>
        public static float deltaTime => 1f / 60;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }
}
