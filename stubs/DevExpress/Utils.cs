// Stand-in for DevExpress.Utils and DevExpress.LookAndFeel: formats, alignments and the
// appearance objects that the editors, the grid and the forms read and set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace DevExpress.Utils
{
    public enum FormatType { None, Numeric, DateTime, Custom }

    public enum HorzAlignment { Default, Near, Center, Far }

    public enum VertAlignment { Default, Top, Center, Bottom }

    public enum WordWrap { Default, NoWrap, Wrap }

    public enum DefaultBoolean { True, False, Default }

    public enum ToolTipIconType { None, Application, Asterisk, Error, Exclamation, Hand, Information, Question, Warning, WindLogo }

    /// <summary>A list of an editor's or a view's parts that tells its owner when it changes.</summary>
    public class ChangeNotifyingCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public event EventHandler CollectionChanged;

        public int Count { get { return items.Count; } }
        public T this[int index] { get { return items[index]; } }

        public void Add(T item)
        {
            items.Add(item);
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void AddRange(T[] range)
        {
            items.AddRange(range);
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            items.Clear();
            CollectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    /// <summary>A format type and string, and the text a value shows through them.</summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = string.Empty;

        public string GetDisplayText(object value)
        {
            if (value == null || value == DBNull.Value) return string.Empty;
            if (string.IsNullOrEmpty(FormatString) || FormatType == FormatType.None) return value.ToString();
            return value is IFormattable f ? f.ToString(FormatString, null) : value.ToString();
        }
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
        public VertAlignment VAlignment { get; set; }
        public WordWrap WordWrap { get; set; }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseBorderColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseTextOptions { get; set; }
    }

    /// <summary>Colours, font and text options; Changed tells the owning control to apply them.</summary>
    public class AppearanceObject
    {
        private Color backColor = Color.Empty, foreColor = Color.Empty, borderColor = Color.Empty;
        private Font font;

        public event EventHandler Changed;

        /// <summary>
        /// Setting a colour or the font leaves Options untouched here, and ApplyTo ignores Options
        /// altogether; in DevExpress, assigning BackColor, ForeColor, BorderColor or Font also
        /// turns on the matching Use flag, and that flag decides whether the setting is used.
        /// </summary>
        public Color BackColor { get { return backColor; } set { backColor = value; OnChanged(); } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; OnChanged(); } }
        public Color BorderColor { get { return borderColor; } set { borderColor = value; OnChanged(); } }
        public Font Font { get { return font; } set { font = value; OnChanged(); } }
        public TextOptions TextOptions { get; } = new TextOptions();
        public AppearanceOptions Options { get; } = new AppearanceOptions();

        private void OnChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Gives the control the colours and font that are set.</summary>
        public void ApplyTo(System.Windows.Forms.Control control)
        {
            if (backColor != Color.Empty) control.BackColor = backColor;
            if (foreColor != Color.Empty) control.ForeColor = foreColor;
            if (font != null) control.Font = font;
        }

        /// <summary>Fills the rectangle with BackColor.</summary>
        public void FillRectangle(Drawing.GraphicsCache cache, Rectangle bounds)
        {
            using (SolidBrush brush = new SolidBrush(backColor))
            {
                cache.Graphics.FillRectangle(brush, bounds);
            }
        }
    }
}

namespace DevExpress.Utils.Drawing
{
    /// <summary>The Graphics a custom-draw handler paints on.</summary>
    public class GraphicsCache
    {
        public GraphicsCache(Graphics graphics)
        {
            Graphics = graphics;
            Paint = new XPaint();
        }

        public Graphics Graphics { get; }
        public XPaint Paint { get; }
    }

    public class XPaint
    {
        /// <summary>Draws text with the part starting at index and as long as highlight in the highlight colours.</summary>
        public void DrawMultiColorString(GraphicsCache cache, Rectangle bounds, string text, string highlight, AppearanceObject appearance, Color highlightForeColor, Color highlightBackColor, bool caseSensitive, int index)
        {
            Font font = appearance.Font ?? SystemFonts.DefaultFont;
            int length = Math.Min(highlight.Length, text.Length - index);
            string[] parts = { text.Substring(0, index), text.Substring(index, length), text.Substring(index + length) };
            using (StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone())
            {
                format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap;
                float x = bounds.X + 2;
                float y = bounds.Y + (bounds.Height - font.GetHeight(cache.Graphics)) / 2;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (parts[i].Length == 0) continue;
                    float width = cache.Graphics.MeasureString(parts[i], font, PointF.Empty, format).Width;
                    if (i == 1)
                    {
                        using (SolidBrush back = new SolidBrush(highlightBackColor))
                        {
                            cache.Graphics.FillRectangle(back, x, y, width, font.GetHeight(cache.Graphics));
                        }
                    }
                    using (SolidBrush fore = new SolidBrush(i == 1 ? highlightForeColor : appearance.ForeColor))
                    {
                        cache.Graphics.DrawString(parts[i], font, fore, new RectangleF(x, y, Math.Max(bounds.Right - x, 0), bounds.Height), format);
                    }
                    x += width;
                }
            }
        }
    }
}

namespace DevExpress.LookAndFeel
{
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }

    public class UserLookAndFeel
    {
        public LookAndFeelStyle Style { get; set; } = LookAndFeelStyle.Skin;
        public bool UseDefaultLookAndFeel { get; set; } = true;
    }
}
