// Stand-in for UnityEngine written for this project: IMGUI (nothing drawn; the host presses buttons
// by label through StandIn.Press), Canvas, UnityEngine.UI and UnityEngine.Events.
namespace UnityEngine
{
    public class Canvas : Behaviour { }

    public class GUIStyle
    {
        public int fontSize { get; set; }
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        static GUISkin s;
        internal static string pressed;
        public static GUISkin skin { get => s ??= ScriptableObject.CreateInstance<GUISkin>(); set => s = value; }
        // True for the first button of this frame with the label the host pressed.
        public static bool Button(Rect position, string text)
        {
            StandIn.Drawn.Add(text);
            if (pressed == null || pressed != text) return false;
            pressed = null;
            return true;
        }
        public static void Label(Rect position, string text) => StandIn.Drawn.Add(text);
        public static void DrawTexture(Rect position, Texture image) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        UnityAction calls;
        public void AddListener(UnityAction call) => calls += call;
        public void Invoke() => calls?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite { get; set; }
        public RectTransform rectTransform => (RectTransform)transform;
        internal override void Init() => gameObject.UseRect();
    }
}
