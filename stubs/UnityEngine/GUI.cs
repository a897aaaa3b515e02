// Stand-in for the Unity engine (UnityEngine.dll): input, time, screen and the immediate-mode GUI, which
// records what a frame draws instead of drawing it, and FrameDriver, the host's side: it queues input and
// runs frames.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Return = 13, Escape = 27, F9 = 290 }
    public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, Repaint = 7, Used = 12 }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
    public enum TextAnchor { UpperLeft = 0, MiddleCenter = 4 }
    public enum FontStyle { Normal, Bold }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return FrameDriver.keys.Contains(key); }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        /// <summary>In GUI coordinates: from the top-left corner, y downward.</summary>
        public Vector2 mousePosition { get; set; }
        public KeyCode keyCode { get; set; }
        public void Use() { type = EventType.Used; }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
            fontStyle = other.fontStyle;
            normal.textColor = other.normal.textColor;
            hover.textColor = other.hover.textColor;
        }
        public static GUIStyle none { get { return new GUIStyle(); } }
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; } = new GUIStyleState();
        public GUIStyleState hover { get; } = new GUIStyleState();
    }

    public class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle button { get; } = new GUIStyle();
        public GUIStyle box { get; } = new GUIStyle();
    }

    public class GUIContent
    {
        public static GUIContent none { get { return new GUIContent(); } }
        public string text { get; set; } = "";
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>
        /// The scale mode and alpha blending are ignored, so the whole rect is recorded as given,
        /// while Unity fits the image inside the rect according to the scale mode.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { FrameDriver.Record("DrawTexture", position, image, null); }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { DrawTexture(position, image); }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { FrameDriver.Record("Box", position, null, content.text); }
        public static void Label(Rect position, string text, GUIStyle style) { FrameDriver.Record("Label", position, null, text); }

        /// <summary>True for a click inside the button; the click is then used up.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            FrameDriver.Record("Button", position, null, content.text);
            var e = Event.current;
            // Any MouseUp inside the rect counts as a click here, whereas Unity also needs the
            // matching MouseDown to have started on the same button.
            if (e.type != EventType.MouseUp || !position.Contains(e.mousePosition)) return false;
            e.Use();
            return true;
        }
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            GUI.matrix = Matrix4x4.Translate(new Vector3(pivotPoint.x, pivotPoint.y, 0f)) * Matrix4x4.RotateZ(angle)
                * Matrix4x4.Translate(new Vector3(-pivotPoint.x, -pivotPoint.y, 0f)) * GUI.matrix;
        }
    }

    /// <summary>
    /// The host's side of the stand-in engine: queue a key press or a click, run one frame (Update on every
    /// active behaviour, then OnGUI for the queued event and for Repaint) and read what that frame drew.
    /// </summary>
    public static class FrameDriver
    {
        public struct Drawn
        {
            public string kind, text;
            public Texture texture;
            public Rect rect;
            public Color color;
        }

        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly List<Drawn> drawn = new List<Drawn>();
        static Event queued;
        static Vector2 mouse;

        public static void PressKey(KeyCode key)
        {
            keys.Add(key);
            queued = new Event { type = EventType.KeyDown, keyCode = key, mousePosition = mouse };
        }

        /// <summary>A click at a GUI position (from the top-left corner of the screen).</summary>
        public static void Click(Vector2 position)
        {
            mouse = position;
            queued = new Event { type = EventType.MouseUp, mousePosition = position };
        }

        /// <summary>
        /// Each frame sends at most one queued input event and then one Repaint, with no Layout
        /// pass, while Unity calls OnGUI with a Layout event before each other event.
        /// </summary>
        public static void Frame(float deltaTime = 0.1f)
        {
            Time.unscaledDeltaTime = deltaTime;
            Time.unscaledTime += deltaTime;
            foreach (var b in Live()) b.Send("Update");
            if (queued != null) Gui(queued);
            drawn.Clear();
            Gui(new Event { type = EventType.Repaint, mousePosition = mouse });
            queued = null;
            keys.Clear();
        }

        /// <summary>What the last frame's Repaint drew, in order.</summary>
        public static Drawn[] LastFrame { get { return drawn.ToArray(); } }

        static IEnumerable<MonoBehaviour> Live() { return Object.All<MonoBehaviour>().Where(b => b && b.isActiveAndEnabled); }

        static void Gui(Event e)
        {
            Event.current = e;
            foreach (var b in Live()) b.Send("OnGUI");
            Event.current = null;
        }

        internal static void Record(string kind, Rect rect, Texture texture, string text)
        {
            if (Event.current.type == EventType.Repaint)
                drawn.Add(new Drawn { kind = kind, rect = rect, texture = texture, text = text, color = GUI.color });
        }
    }
}
