// Stand-in for Unity's immediate-mode GUI types that src uses: GUIStyle measures text with plain metrics (each character advances half the font size, a line is 1.2 font sizes high, word wrap breaks at spaces), GUI draws nothing.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextClipping { Overflow = 0, Clip = 1 }

    public class GUIContent
    {
        public string text { get; set; } = string.Empty;
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = new Color(0f, 0f, 0f, 1f);
    }

    public class GUIStyle
    {
        // The size used when neither the style nor its font gives one.
        const int DefaultFontSize = 16;
        // Unity's rich text tags, which take no room when richText is on.
        static readonly Regex Tags = new Regex("</?(b|i)>|<(size|color|material)=[^>]*>|</(size|color|material)>|<quad[^>]*/>");

        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public TextClipping clipping { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; }
        public bool stretchHeight { get; set; }
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public GUIStyleState normal { get; set; } = new GUIStyleState();

        float Size { get { return fontSize > 0 ? fontSize : DefaultFontSize; } }
        float Advance { get { return 0.5f * Size; } }
        public float lineHeight { get { return 1.2f * Size; } }

        // Where the cursor before each character stands (line and x; the entry at text.Length is
        // the end), and each line's width, wrapping at wrapWidth when it is above 0.
        void Layout(string text, float wrapWidth, out int[] line, out float[] x, out List<float> widths)
        {
            int n = text.Length;
            line = new int[n + 1];
            x = new float[n + 1];
            widths = new List<float>();
            bool[] hidden = new bool[n];
            if (richText)
                foreach (Match m in Tags.Matches(text))
                    for (int k = m.Index; k < m.Index + m.Length; k++) hidden[k] = true;
            int current = 0, lineStart = 0, afterSpace = -1;
            float cx = 0f;
            for (int i = 0; i < n; i++)
            {
                line[i] = current;
                x[i] = cx;
                char c = text[i];
                if (c == '\n')
                {
                    widths.Add(cx);
                    current++;
                    cx = 0f;
                    lineStart = i + 1;
                    afterSpace = -1;
                    continue;
                }
                if (hidden[i]) continue;
                if (wrapWidth > 0f && c != ' ' && cx + Advance > wrapWidth && i > lineStart)
                {
                    // Break after the line's last space, or before this character in a word too
                    // long for a line; the moved characters start the next line.
                    int from = afterSpace > lineStart ? afterSpace : i;
                    widths.Add(x[from]);
                    current++;
                    cx = 0f;
                    lineStart = from;
                    afterSpace = -1;
                    for (int j = from; j <= i; j++)
                    {
                        line[j] = current;
                        x[j] = cx;
                        if (j < i && !hidden[j]) cx += Advance;
                    }
                }
                cx += Advance;
                if (c == ' ') afterSpace = i + 1;
            }
            line[n] = current;
            x[n] = cx;
            widths.Add(cx);
        }

        // The size of the text on one line per paragraph, word wrap not applied (as in Unity).
        public Vector2 CalcSize(GUIContent content)
        {
            int[] line;
            float[] x;
            List<float> widths;
            Layout(content.text ?? string.Empty, 0f, out line, out x, out widths);
            float w = 0f;
            foreach (float lw in widths) w = Mathf.Max(w, lw);
            return new Vector2(fixedWidth > 0f ? fixedWidth : w + (padding.left + padding.right),
                fixedHeight > 0f ? fixedHeight : widths.Count * lineHeight + (padding.top + padding.bottom));
        }

        // The height of the text in the given width, wrapped when wordWrap is on.
        public float CalcHeight(GUIContent content, float width)
        {
            int[] line;
            float[] x;
            List<float> widths;
            Layout(content.text ?? string.Empty, wordWrap ? width - (padding.left + padding.right) : 0f, out line, out x, out widths);
            return widths.Count * lineHeight + (padding.top + padding.bottom);
        }

        // The top left of the cursor before the character at cursorStringIndex when the text is
        // laid out in position (wrapped to its width when wordWrap is on, placed by alignment).
        public Vector2 GetCursorPixelPosition(Rect position, GUIContent content, int cursorStringIndex)
        {
            string text = content.text ?? string.Empty;
            int[] line;
            float[] x;
            List<float> widths;
            float innerWidth = position.width - (padding.left + padding.right);
            Layout(text, wordWrap ? innerWidth : 0f, out line, out x, out widths);
            int i = Mathf.Clamp(cursorStringIndex, 0, text.Length);
            int column = (int)alignment % 3, row = (int)alignment / 3;
            float dx = column == 0 ? 0f : (innerWidth - widths[line[i]]) * (column == 1 ? 0.5f : 1f);
            float dy = row == 0 ? 0f : (position.height - (padding.top + padding.bottom) - widths.Count * lineHeight) * (row == 1 ? 0.5f : 1f);
            return new Vector2(position.x + padding.left + dx + x[i], position.y + padding.top + dy + line[i] * lineHeight);
        }
    }

    public class GUISettings
    {
        public Color cursorColor { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public class GUISkin
    {
        public GUISettings settings { get; } = new GUISettings();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        // No keyboard reaches the immediate-mode GUI here, so the text comes back unchanged.
        public static string TextField(Rect position, string text, GUIStyle style)
        {
            return text;
        }
    }
}
