// Stand-in for Unity's IMGUI: GUI, GUIStyle, GUISkin, GUIContent, Event, Font, TouchScreenKeyboard. Nothing is
// drawn; each call of the Repaint pass is recorded (kind, screen rect, text, texture name) so the host can
// print what the screen shows. Text is measured at a fixed width per character.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum ImagePosition { ImageLeft, ImageAbove, ImageOnly, TextOnly }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextClipping { Overflow, Clip }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type;
        public Vector2 mousePosition;
        public void Use() { type = EventType.Used; }
    }

    public class Font : Object
    {
        public int fontSize;
        public Material material;
    }

    public class GUIContent
    {
        public string text = "";
        public Texture image;
        public string tooltip = "";
        public static GUIContent none { get { return new GUIContent(); } }
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
        public GUIContent(GUIContent src) { text = src.text; image = src.image; tooltip = src.tooltip; }
    }

    public class GUIStyleState
    {
        public Texture2D background;
        public Color textColor = Color.black;
    }

    public class GUIStyle
    {
        public string name = "";
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public bool wordWrap;
        public TextClipping clipping;
        public ImagePosition imagePosition;
        public float fixedWidth, fixedHeight;
        public RectOffset padding = new RectOffset(), margin = new RectOffset(), border = new RectOffset(), overflow = new RectOffset();
        public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            // The copy takes the same padding, margin, border, overflow and state objects as the
            // original, so setting copy.normal.textColor also changes the original. In Unity, a
            // style built from another is independent of it.
            foreach (var f in typeof(GUIStyle).GetFields()) f.SetValue(this, f.GetValue(other));
        }
        public static GUIStyle none { get { return new GUIStyle(); } }

        /// <summary>Pixel size of the text: fontSize, else the font's, else 14.</summary>
        int Size { get { return fontSize > 0 ? fontSize : font != null && font.fontSize > 0 ? font.fontSize : 14; } }
        public float lineHeight { get { return Mathf.Round(Size * 1.2f); } }
        float CharWidth { get { return Size * 0.6f; } }
        float TextWidth(string line) { return line.Length * CharWidth; }

        public Vector2 CalcSize(GUIContent c)
        {
            string[] lines = (c.text ?? "").Split('\n');
            float w = lines.Max(l => TextWidth(l)), h = lines.Length * lineHeight;
            if (c.image != null && imagePosition != ImagePosition.TextOnly)
            {
                if (imagePosition == ImagePosition.ImageAbove) { w = Mathf.Max(w, c.image.width); h += c.image.height; }
                else { w += c.image.width; h = Mathf.Max(h, c.image.height); }
            }
            return new Vector2(fixedWidth > 0 ? fixedWidth : w + padding.horizontal, fixedHeight > 0 ? fixedHeight : h + padding.vertical);
        }
        public float CalcHeight(GUIContent c, float width)
        {
            if (fixedHeight > 0) return fixedHeight;
            float avail = Mathf.Max(width - padding.horizontal, CharWidth);
            int rows = 0;
            foreach (string line in (c.text ?? "").Split('\n'))
                rows += wordWrap ? Math.Max(1, Wrap(line, avail).Count) : 1;
            return rows * lineHeight + padding.vertical;
        }
        public void CalcMinMaxWidth(GUIContent c, out float minWidth, out float maxWidth)
        {
            string[] words = (c.text ?? "").Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            maxWidth = CalcSize(c).x;
            minWidth = wordWrap ? (words.Length == 0 ? 0 : words.Max(w => TextWidth(w))) + padding.horizontal : maxWidth;
        }
        List<string> Wrap(string line, float width)
        {
            var rows = new List<string>();
            string row = "";
            foreach (string word in line.Split(' '))
            {
                string next = row.Length == 0 ? word : row + " " + word;
                if (TextWidth(next) > width && row.Length > 0) { rows.Add(row); row = word; }
                else row = next;
            }
            rows.Add(row);
            return rows;
        }

        public void Draw(Rect r, GUIContent c, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            GUI.Record("Style", r, c.text, c.image);
        }
        public void Draw(Rect r, string text, bool isHover, bool isActive, bool on, bool hasKeyboardFocus)
        {
            GUI.Record("Style", r, text, null);
        }
        public void Draw(Rect r, bool isHover, bool isActive, bool on, bool hasKeyboardFocus) { GUI.Record("Style", r, null, null); }
    }

    public class GUISkin : Object
    {
        public Font font;
        public GUIStyle box = new GUIStyle(), label = new GUIStyle(), button = new GUIStyle(), textField = new GUIStyle(), textArea = new GUIStyle();
        public GUIStyle toggle = new GUIStyle(), window = new GUIStyle(), horizontalSlider = new GUIStyle(), horizontalSliderThumb = new GUIStyle();
        public GUIStyle[] customStyles = new GUIStyle[0];


        /// <summary>A skin file: JSON of the styles, each with name, fontSize, fontStyle, alignment, wordWrap,
        /// imagePosition, padding [l,r,t,b], textColor [r,g,b,a].</summary>
        internal static GUISkin FromJson(string json)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                GUISkin skin = new GUISkin();
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    if (p.Name == "customStyles")
                        skin.customStyles = p.Value.EnumerateArray().Select(ReadStyle).ToArray();
                    else
                    {
                        var f = typeof(GUISkin).GetField(p.Name);
                        if (f != null && f.FieldType == typeof(GUIStyle)) f.SetValue(skin, ReadStyle(p.Value));
                    }
                }
                return skin;
            }
        }
        static GUIStyle ReadStyle(JsonElement e)
        {
            GUIStyle s = new GUIStyle();
            foreach (JsonProperty p in e.EnumerateObject())
            {
                switch (p.Name)
                {
                    case "name": s.name = p.Value.GetString(); break;
                    case "fontSize": s.fontSize = p.Value.GetInt32(); break;
                    case "fontStyle": s.fontStyle = Enum.Parse<FontStyle>(p.Value.GetString()); break;
                    case "alignment": s.alignment = Enum.Parse<TextAnchor>(p.Value.GetString()); break;
                    case "imagePosition": s.imagePosition = Enum.Parse<ImagePosition>(p.Value.GetString()); break;
                    case "wordWrap": s.wordWrap = p.Value.GetBoolean(); break;
                    case "padding":
                        int[] v = p.Value.EnumerateArray().Select(x => x.GetInt32()).ToArray();
                        s.padding = new RectOffset(v[0], v[1], v[2], v[3]);
                        break;
                    case "textColor":
                        float[] c = p.Value.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                        s.normal.textColor = new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1);
                        break;
                }
            }
            return s;
        }
    }

    /// <summary>One recorded IMGUI call of the last Repaint pass.</summary>
    public class GUIDraw
    {
        public string Kind;
        public Rect Rect;
        public string Text;
        public string Texture;
        public override string ToString()
        {
            return string.Format("{0} ({1:0},{2:0} {3:0}x{4:0})", Kind, Rect.x, Rect.y, Rect.width, Rect.height)
                + (string.IsNullOrEmpty(Text) ? "" : " \"" + Text.Replace("\n", "\\n") + "\"")
                + (string.IsNullOrEmpty(Texture) ? "" : " [" + Texture + "]");
        }
    }

    public static class GUI
    {
        public static Color color = Color.white, backgroundColor = Color.white, contentColor = Color.white;
        public static bool enabled = true, changed;
        public static int depth;
        public static GUISkin skin = new GUISkin();
        public static Matrix4x4 matrix = Matrix4x4.identity;
        static readonly Stack<Vector2> groups = new Stack<Vector2>();
        static Vector2 offset;
        static List<GUIDraw> recording = new List<GUIDraw>();
        /// <summary>What the last frame's Repaint pass drew, in call order.</summary>
        public static List<GUIDraw> LastFrame { get; private set; } = new List<GUIDraw>();

        internal static void Reset() { LastFrame = new List<GUIDraw>(); recording = new List<GUIDraw>(); groups.Clear(); offset = Vector2.zero; color = Color.white; }
        internal static void BeginPass(Event e)
        {
            Event.current = e;
            groups.Clear();
            offset = Vector2.zero;
            if (e.type == EventType.Repaint) recording = new List<GUIDraw>();
        }
        internal static void EndPass()
        {
            if (Event.current.type == EventType.Repaint) LastFrame = recording;
            Event.current = null;
        }

        internal static void Record(string kind, Rect r, string text, Texture image)
        {
            if (Event.current == null || Event.current.type != EventType.Repaint) return;
            recording.Add(new GUIDraw
            {
                Kind = kind,
                Rect = new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height),
                Text = text,
                Texture = image == null ? null : image.name
            });
        }

        /// <summary>
        /// A MouseUp inside the rect counts as a click even if the press began elsewhere, and the
        /// event is not marked used, so every button under the point reports the click. Unity
        /// requires the press to start on the same control and uses the event.
        /// </summary>
        static bool Clicked(Rect r)
        {
            Event e = Event.current;
            return e != null && e.type == EventType.MouseUp && enabled && r.Contains(e.mousePosition);
        }

        /// <summary>The group is recorded too: Unity clips what it holds to its rect.</summary>
        public static void BeginGroup(Rect r)
        {
            Record("Group", r, null, null);
            groups.Push(offset);
            offset += new Vector2(r.x, r.y);
            if (Event.current != null) Event.current.mousePosition -= new Vector2(r.x, r.y);
        }
        public static void EndGroup()
        {
            Vector2 previous = groups.Pop();
            if (Event.current != null) Event.current.mousePosition += offset - previous;
            offset = previous;
        }

        public static void Label(Rect r, string text) { Record("Label", r, text, null); }
        public static void Label(Rect r, string text, GUIStyle s) { Record("Label", r, text, null); }
        public static void Label(Rect r, GUIContent c) { Record("Label", r, c.text, c.image); }
        public static void Label(Rect r, GUIContent c, GUIStyle s) { Record("Label", r, c.text, c.image); }
        public static void Label(Rect r, Texture t) { Record("Label", r, null, t); }
        public static void Box(Rect r, string text) { Record("Box", r, text, null); }
        public static void Box(Rect r, string text, GUIStyle s) { Record("Box", r, text, null); }
        public static void Box(Rect r, GUIContent c) { Record("Box", r, c.text, c.image); }
        public static void Box(Rect r, GUIContent c, GUIStyle s) { Record("Box", r, c.text, c.image); }
        public static bool Button(Rect r, string text) { Record("Button", r, text, null); return Clicked(r); }
        public static bool Button(Rect r, string text, GUIStyle s) { Record("Button", r, text, null); return Clicked(r); }
        public static bool Button(Rect r, Texture t) { Record("Button", r, null, t); return Clicked(r); }
        public static bool Button(Rect r, Texture t, GUIStyle s) { Record("Button", r, null, t); return Clicked(r); }
        public static bool Button(Rect r, GUIContent c) { Record("Button", r, c.text, c.image); return Clicked(r); }
        public static bool Button(Rect r, GUIContent c, GUIStyle s) { Record("Button", r, c.text, c.image); return Clicked(r); }
        public static void DrawTexture(Rect r, Texture t) { Record("Texture", r, null, t); }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m) { Record("Texture", r, null, t); }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alphaBlend) { Record("Texture", r, null, t); }
        public static void DrawTexture(Rect r, Texture t, ScaleMode m, bool alphaBlend, float aspect) { Record("Texture", r, null, t); }
        public static float VerticalSlider(Rect r, float value, float top, float bottom)
        {
            Record("Slider", r, value.ToString("0.##"), null);
            Event e = Event.current;
            if (e != null && (e.type == EventType.MouseDown || e.type == EventType.MouseDrag) && r.Contains(e.mousePosition))
                return Mathf.Lerp(top, bottom, (e.mousePosition.y - r.y) / r.height);
            return value;
        }
        /// <summary>
        /// The text is returned unchanged whatever keys are queued, unlike Unity, whose TextField
        /// applies the keys typed while it has focus.
        /// </summary>
        public static string TextField(Rect r, string text) { Record("TextField", r, text, null); return text; }
        public static bool Toggle(Rect r, bool value, string text) { Record("Toggle", r, text, null); return Clicked(r) ? !value : value; }
    }

    public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    /// <summary>The on-screen keyboard: the host types into the open one and closes it.</summary>
    public class TouchScreenKeyboard
    {
        public static TouchScreenKeyboard Current { get; private set; }
        public string text;
        public bool active, done, wasCanceled;
        public static bool visible { get { return Current != null && Current.active; } }
        /// <summary>
        /// This is always the lower half of the screen, even when no keyboard is open. Unity
        /// reports the area that the system keyboard actually covers, which is empty while it is
        /// hidden.
        /// </summary>
        public static Rect area { get { return new Rect(0, Screen.height / 2, Screen.width, Screen.height / 2); } }

        public TouchScreenKeyboard(string text, TouchScreenKeyboardType type, bool autocorrection, bool multiline, bool secure, bool alert, string placeholder)
        {
            this.text = text ?? "";
            active = true;
            Current = this;
        }
        public static TouchScreenKeyboard Open(string text) { return new TouchScreenKeyboard(text, TouchScreenKeyboardType.Default, true, false, false, false, ""); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type) { return new TouchScreenKeyboard(text, type, true, false, false, false, ""); }
        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection, bool multiline, bool secure, bool alert, string placeholder)
        {
            return new TouchScreenKeyboard(text, type, autocorrection, multiline, secure, alert, placeholder);
        }
        /// <summary>The user types the text and presses Done.</summary>
        public void Submit(string typed)
        {
            text = typed;
            done = true;
            active = false;
        }
        public void Cancel() { wasCanceled = true; done = true; active = false; }
        internal static void Reset() { Current = null; }
    }

    public class GUITexture : Behaviour
    {
        public Texture texture;
        public Color color = Color.gray;
    }
}
