// Stand-in for UnityEngine written for this project: the host-facing frame loop and input feed
// (used only by stubs/, the example and the tests).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class StandIn
    {
        static string press;

        // The texts of the GUI buttons and labels drawn in the last frame.
        public static readonly List<string> Drawn = new List<string>();

        // One frame: OnMouseDown for touches that begin, Start once for new behaviours, Update, then OnGUI
        // on the enabled behaviours of active scene objects; then the frame's input ends.
        public static void Frame()
        {
            Input.BeginFrame();
            Drawn.Clear();
            GUI.pressed = press; press = null;
            foreach (var t in Input.touches) if (t.phase == TouchPhase.Began) MouseDown(t.position);
            foreach (var b in Behaviours()) if (Live(b) && !b.started) { b.started = true; b.Send("Start"); }
            foreach (var b in Behaviours()) if (Live(b) && b.started) b.Send("Update");
            foreach (var b in Behaviours()) if (Live(b) && b.started) b.Send("OnGUI");
            Input.EndFrame();
            GUI.pressed = null;
        }

        static List<MonoBehaviour> Behaviours() => GameObject.Scene().SelectMany(g => g.comps.OfType<MonoBehaviour>()).ToList();
        static bool Live(MonoBehaviour b) => b && b.enabled && b.gameObject.InScene;

        // Sent to the behaviours of the collider under the point, seen from the first active camera.
        static void MouseDown(Vector2 p)
        {
            var cam = Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(p), out var hit))
                foreach (var b in hit.collider.GetComponents<MonoBehaviour>()) if (b.enabled) b.Send("OnMouseDown");
        }

        public static void Touch(int fingerId, float x, float y, TouchPhase phase) =>
            Input.nextTouches.Add(new UnityEngine.Touch { fingerId = fingerId, position = new Vector2(x, y), phase = phase });
        public static void Key(KeyCode key) => Input.nextKeys.Add(key);
        public static void Axes(float h, float v) { Input.nextH = h; Input.nextV = v; }
        public static void Look(float dx, float dy) { Input.nextMx = dx; Input.nextMy = dy; Input.nextLook = true; }
        public static void Press(string label) => press = label;

        public static void Reset()
        {
            foreach (var g in GameObject.all.ToArray()) Object.Destroy(g);
            Resources.Clear();
            Input.Clear();
            press = GUI.pressed = null;
            GUI.skin = null;
        }
    }
}
