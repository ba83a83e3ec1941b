// Stand-in for DevExpress.XtraEditors.Controls and .Mask: editor buttons, lookup columns and
// the enums the editors are set up with.
using System;
using DevExpress.Utils;

namespace DevExpress.XtraEditors.Controls
{
    public enum BorderStyles { Default, NoBorder, Simple, Flat, Style3D }

    /// <summary>
    /// Only four kinds exist here; DevExpress's ButtonPredefines has many more, such as Close, OK,
    /// Search and the spin buttons.
    /// </summary>
    public enum ButtonPredefines { Ellipsis, Combo, Plus, Delete }

    public enum SearchMode { OnlyInPopup, AutoComplete, AutoFilter }

    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }

    public enum ShowDropDown { Never, SingleClick, DoubleClick }

    /// <summary>A button of a button editor; Kind says what it does.</summary>
    public class EditorButton
    {
        private bool enabled = true;

        public EditorButton() : this(ButtonPredefines.Ellipsis) { }

        public EditorButton(ButtonPredefines kind)
        {
            Kind = kind;
        }

        public ButtonPredefines Kind { get; set; }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; Changed?.Invoke(this, EventArgs.Empty); }
        }

        public event EventHandler Changed;
    }

    public class EditorButtonCollection : ChangeNotifyingCollection<EditorButton>
    {
    }

    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button)
        {
            Button = button;
        }

        public EditorButton Button { get; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    /// <summary>One column of a lookup editor's drop-down list.</summary>
    public class LookUpColumnInfo
    {
        public LookUpColumnInfo() { }

        public LookUpColumnInfo(string fieldName, string caption, int width, FormatType formatType, string formatString, bool visible, HorzAlignment alignment)
        {
            FieldName = fieldName;
            Caption = caption;
            Width = width;
            FormatType = formatType;
            FormatString = formatString;
            Visible = visible;
            Alignment = alignment;
        }

        public string FieldName { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public int Width { get; set; } = 20;
        public bool Visible { get; set; } = true;
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = string.Empty;
        public HorzAlignment Alignment { get; set; }
    }

    public class LookUpColumnInfoCollection : ChangeNotifyingCollection<LookUpColumnInfo>
    {
    }
}

namespace DevExpress.XtraEditors.Mask
{
    /// <summary>
    /// Only None and RegEx exist here; DevExpress's MaskType also has Numeric, DateTime, Simple and
    /// Regular masks.
    /// </summary>
    public enum MaskType { None, RegEx }

    public class MaskProperties
    {
        public MaskType MaskType { get; set; }
        public string EditMask { get; set; } = string.Empty;
    }
}
