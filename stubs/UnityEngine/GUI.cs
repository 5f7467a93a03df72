// Stand-in for the Unity engine (not on these machines): immediate-mode GUI and gizmos. Nothing is drawn: the
// GUI labels of the frame and the gizmo lines are recorded for the host to read.
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            richText = other.richText;
            alignment = other.alignment;
            font = other.font;
            fontStyle = other.fontStyle;
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }

        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public TextAnchor alignment { get; set; }
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; } = new GUIStyle();
        public GUIStyle box { get; } = new GUIStyle();
    }

    public static class GUI
    {
        internal static readonly List<string> labels = new List<string>();
        public static GUISkin skin { get; } = new GUISkin();

        /// <summary>
        /// Unity draws the text in the rectangle and throws when a GUI function is called outside
        /// OnGUI; this stub draws nothing, ignores position and style, and only records the text
        /// for Engine.Labels.
        /// </summary>
        public static void Label(Rect position, string text) => labels.Add(text);
        public static void Label(Rect position, string text, GUIStyle style) => labels.Add(text);
        /// <summary>
        /// Empty here, unlike Unity, which draws the texture; nothing is recorded.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public static class Gizmos
    {
        internal static readonly List<string> drawn = new List<string>();
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        static string P(Vector3 local) => matrix.MultiplyPoint3x4(local).ToString();
        static string F(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);

        public static void DrawLine(Vector3 from, Vector3 to) => drawn.Add($"line {P(from)} -> {P(to)}");
        public static void DrawRay(Vector3 from, Vector3 direction) => DrawLine(from, from + direction);
        public static void DrawWireSphere(Vector3 center, float radius) => drawn.Add($"wire sphere {P(center)} r {F(radius)}");
        public static void DrawSphere(Vector3 center, float radius) => drawn.Add($"sphere {P(center)} r {F(radius)}");
        public static void DrawCube(Vector3 center, Vector3 size) => drawn.Add($"cube {P(center)} size {size}");
        public static void DrawWireCube(Vector3 center, Vector3 size) => drawn.Add($"wire cube {P(center)} size {size}");
    }
}
