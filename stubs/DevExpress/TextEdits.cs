// Stand-in for the DevExpress text editors: TextEdit, ButtonEdit, LookUpEdit and DateEdit.
// Each is a TextBox that keeps an EditValue and shows it as text; typing turns the text back
// into a value.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// Built on a WinForms TextBox, so every TextBox member is exposed on it; a DevExpress TextEdit
    /// derives from BaseEdit and is not a TextBox.
    /// </summary>
    public class TextEdit : TextBox
    {
        private readonly RepositoryItemTextEdit properties;
        private readonly Label prompt = new Label { AutoSize = true, Location = new Point(1, 1), ForeColor = SystemColors.GrayText, Visible = false };
        private object editValue;
        private bool showingValue;

        public TextEdit()
        {
            properties = CreateProperties();
            properties.Changed += (s, e) => OnPropertiesChanged();
            prompt.Click += (s, e) => Focus();
            Controls.Add(prompt);
        }

        protected virtual RepositoryItemTextEdit CreateProperties()
        {
            return new RepositoryItemTextEdit();
        }

        public RepositoryItemTextEdit Properties { get { return properties; } }

        public event EventHandler EditValueChanged;

        /// <summary>The value; setting it shows its display text, and a change raises EditValueChanged.</summary>
        public virtual object EditValue
        {
            get { return editValue; }
            set
            {
                bool changed = !Equals(editValue, value);
                editValue = value;
                ShowEditValue();
                if (changed) OnEditValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>Writes the display text of the current value without treating it as typing.</summary>
        protected void ShowEditValue()
        {
            showingValue = true;
            try
            {
                Text = GetDisplayText(editValue);
            }
            finally
            {
                showingValue = false;
            }
        }

        protected virtual string GetDisplayText(object value)
        {
            return Properties.DisplayFormat.GetDisplayText(value);
        }

        /// <summary>The value that typed text stands for.</summary>
        protected virtual object ParseText(string text)
        {
            return text;
        }

        /// <summary>
        /// Outside the focus, a null value shows NullValuePrompt (or NullText), and so does empty text
        /// when NullValuePromptShowForEmptyValue is set.
        /// </summary>
        private void UpdatePrompt()
        {
            string text = properties.NullValuePrompt.Length > 0 ? properties.NullValuePrompt : properties.NullText;
            bool isNull = editValue == null || editValue == DBNull.Value;
            prompt.Text = text;
            prompt.BackColor = BackColor;
            prompt.Visible = text.Length > 0 && !Focused && Text.Length == 0 && (isNull || properties.NullValuePromptShowForEmptyValue);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            UpdatePrompt();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            UpdatePrompt();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            UpdatePrompt();
            if (showingValue) return;
            object value = ParseText(Text);
            if (!Equals(value, editValue))
            {
                editValue = value;
                OnEditValueChanged(EventArgs.Empty);
            }
        }

        protected virtual void OnEditValueChanged(EventArgs e)
        {
            EditValueChanged?.Invoke(this, e);
        }

        protected virtual void OnPropertiesChanged()
        {
            ReadOnly = properties.ReadOnly;
            BorderStyle = properties.BorderStyle == BorderStyles.NoBorder ? BorderStyle.None : BorderStyle.Fixed3D;
            UpdatePrompt();
        }
    }

    /// <summary>A TextEdit with the buttons of Properties.Buttons on its right side.</summary>
    public class ButtonEdit : TextEdit
    {
        public ButtonEdit()
        {
            Properties.Buttons.CollectionChanged += (s, e) => OnButtonsChanged();
        }

        protected override RepositoryItemTextEdit CreateProperties()
        {
            return new RepositoryItemButtonEdit();
        }

        public new RepositoryItemButtonEdit Properties { get { return (RepositoryItemButtonEdit)base.Properties; } }

        public event ButtonPressedEventHandler ButtonClick;

        /// <summary>One WinForms button for each editor button, in their order from left to right.</summary>
        protected virtual void OnButtonsChanged()
        {
            foreach (Control old in Controls.OfType<Button>().ToList())
            {
                Controls.Remove(old);
                old.Dispose();
            }
            foreach (EditorButton editorButton in Properties.Buttons)
            {
                EditorButton source = editorButton;
                SimpleButton button = new SimpleButton
                {
                    Text = source.Kind == ButtonPredefines.Combo ? "v" : source.Kind == ButtonPredefines.Plus ? "+" : source.Kind == ButtonPredefines.Delete ? "x" : "...",
                    ButtonStyle = BorderStyles.Simple,
                    Width = 18,
                    Dock = DockStyle.Right,
                    Cursor = Cursors.Default,
                    TabStop = false,
                    Font = new Font(FontFamily.GenericSansSerif, 7f),
                    Enabled = source.Enabled
                };
                button.Click += (s, e) => OnButtonClick(new ButtonPressedEventArgs(source));
                source.Changed += (s, e) => button.Enabled = source.Enabled;
                Controls.Add(button);
            }
        }

        protected virtual void OnButtonClick(ButtonPressedEventArgs e)
        {
            ButtonClick?.Invoke(this, e);
        }
    }

    /// <summary>A ButtonEdit whose Combo button opens a popup below it.</summary>
    public abstract class PopupBaseEdit : ButtonEdit
    {
        private Form popup;

        public bool IsPopupOpen { get { return popup != null; } }

        protected abstract Control CreatePopupContent();

        protected virtual Size PopupSize { get { return new Size(Width, 160); } }

        public void ShowPopup()
        {
            if (popup != null || Properties.ReadOnly || !Enabled) return;
            Control content = CreatePopupContent();
            if (content == null) return;
            content.Dock = DockStyle.Fill;
            popup = new Form
            {
                FormBorderStyle = FormBorderStyle.None,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                Bounds = new Rectangle(PointToScreen(new Point(0, Height)), PopupSize),
                Owner = FindForm()
            };
            popup.Controls.Add(content);
            popup.Deactivate += (s, e) => ClosePopup();
            popup.FormClosed += (s, e) => popup = null;
            content.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Escape) ClosePopup();
            };
            popup.Show();
            content.Focus();
        }

        public void ClosePopup()
        {
            Form closing = popup;
            popup = null;
            if (closing != null && !closing.IsDisposed) closing.Close();
        }

        /// <summary>Sets the value the popup picked, closes it and gives the focus back.</summary>
        protected void PickFromPopup(object value)
        {
            ClosePopup();
            EditValue = value;
            Focus();
        }

        protected override void OnButtonClick(ButtonPressedEventArgs e)
        {
            if (e.Button.Kind == ButtonPredefines.Combo)
            {
                if (IsPopupOpen) ClosePopup(); else ShowPopup();
            }
            base.OnButtonClick(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            ShowPopup();
        }
    }

    public class LookUpEdit : PopupBaseEdit
    {
        private static readonly ToolTip toolTips = new ToolTip();
        private string toolTip = string.Empty;

        public LookUpEdit()
        {
            BackColor = SystemColors.Window;
        }

        protected override RepositoryItemTextEdit CreateProperties()
        {
            return new RepositoryItemLookUpEdit();
        }

        public new RepositoryItemLookUpEdit Properties { get { return (RepositoryItemLookUpEdit)base.Properties; } }

        public string ToolTip
        {
            get { return toolTip; }
            set
            {
                toolTip = value ?? string.Empty;
                toolTips.SetToolTip(this, toolTip);
            }
        }

        public ToolTipIconType ToolTipIconType { get; set; }

        /// <summary>The DataSource's table, whether a DataTable or a DataView was given.</summary>
        protected DataTable SourceTable
        {
            get
            {
                // Only a DataTable or a DataView is read here; any other DataSource, such as a
                // List, gives no table, so the editor shows no text and opens no popup, whereas a
                // DevExpress LookUpEdit binds any list.
                if (Properties.DataSource is DataView view) return view.Table;
                return Properties.DataSource as DataTable;
            }
        }

        /// <summary>The row whose ValueMember holds value, compared as text as the keys come from SQL.</summary>
        protected DataRow FindRow(string member, object value)
        {
            DataTable table = SourceTable;
            if (table == null || value == null || value == DBNull.Value || !table.Columns.Contains(member)) return null;
            foreach (DataRow row in table.Rows)
            {
                if (row.RowState != DataRowState.Deleted && Convert.ToString(row[member], CultureInfo.InvariantCulture) == Convert.ToString(value, CultureInfo.InvariantCulture))
                {
                    return row;
                }
            }
            return null;
        }

        protected override string GetDisplayText(object value)
        {
            DataRow row = FindRow(Properties.ValueMember, value);
            if (row == null || !row.Table.Columns.Contains(Properties.DisplayMember)) return string.Empty;
            return Convert.ToString(row[Properties.DisplayMember]);
        }

        /// <summary>The rows of the DataSource in the visible columns; the current value's row is selected.</summary>
        protected override Control CreatePopupContent()
        {
            DataTable table = SourceTable;
            if (table == null) return null;
            ListView list = new ListView
            {
                View = View.Details,
                FullRowSelect = true,
                HideSelection = false,
                MultiSelect = false,
                Activation = ItemActivation.OneClick,
                HeaderStyle = Properties.ShowHeader ? ColumnHeaderStyle.Nonclickable : ColumnHeaderStyle.None
            };
            List<LookUpColumnInfo> columns = Properties.Columns.Where(c => c.Visible && table.Columns.Contains(c.FieldName)).ToList();
            // With no usable Columns, only the DisplayMember column is shown; a DevExpress
            // LookUpEdit with an empty Columns collection creates a column for each field of the
            // data source.
            if (columns.Count == 0 && table.Columns.Contains(Properties.DisplayMember))
            {
                columns.Add(new LookUpColumnInfo { FieldName = Properties.DisplayMember, Width = Width });
            }
            foreach (LookUpColumnInfo column in columns)
            {
                list.Columns.Add(column.Caption.Length > 0 ? column.Caption : column.FieldName, column.Width,
                    column.Alignment == HorzAlignment.Far ? HorizontalAlignment.Right : HorizontalAlignment.Left);
            }
            DataRow current = FindRow(Properties.ValueMember, EditValue);
            foreach (DataRow row in table.Rows)
            {
                if (row.RowState == DataRowState.Deleted) continue;
                ListViewItem item = new ListViewItem(columns.Select(c => new FormatInfo { FormatType = c.FormatType, FormatString = c.FormatString }.GetDisplayText(row[c.FieldName])).ToArray()) { Tag = row };
                list.Items.Add(item);
                item.Selected = row == current;
            }
            list.ItemActivate += (s, e) =>
            {
                if (list.SelectedItems.Count > 0) PickFromPopup(((DataRow)list.SelectedItems[0].Tag)[Properties.ValueMember]);
            };
            return list;
        }

        protected override Size PopupSize
        {
            get
            {
                int rows = SourceTable == null ? 0 : Math.Min(SourceTable.Rows.Count, 8);
                return new Size(Math.Max(Properties.PopupWidth, Width), (rows + (Properties.ShowHeader ? 2 : 1)) * 20);
            }
        }

        protected override object ParseText(string text)
        {
            DataRow row = FindRow(Properties.DisplayMember, text);
            return row == null ? null : row[Properties.ValueMember];
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            // The text box is always made read-only here, whatever Properties.ReadOnly says, so
            // the value can only be picked from the popup; a DevExpress LookUpEdit by default lets
            // the user type to search the list.
            ReadOnly = true;
            ShowEditValue();
        }
    }

    public class DateEdit : PopupBaseEdit
    {
        public DateEdit()
        {
            Properties.Buttons.Add(new EditorButton(ButtonPredefines.Combo));
        }

        protected override RepositoryItemTextEdit CreateProperties()
        {
            return new RepositoryItemDateEdit();
        }

        public new RepositoryItemDateEdit Properties { get { return (RepositoryItemDateEdit)base.Properties; } }

        /// <summary>The value as a date; DateTime.MinValue when it holds none.</summary>
        public DateTime DateTime
        {
            get { return EditValue is DateTime d ? d : DateTime.MinValue; }
            set { EditValue = value; }
        }

        /// <summary>Text typed in the EditFormat becomes a date; other text is kept as it is.</summary>
        protected override object ParseText(string text)
        {
            if (text.Trim().Length == 0) return null;
            string format = Properties.EditFormat.FormatString;
            DateTime date;
            if (!string.IsNullOrEmpty(format) && DateTime.TryParseExact(text.Trim(), format, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            // Text that does not match EditFormat exactly stays in EditValue as a string, and
            // DateTime then gives DateTime.MinValue; a DevExpress DateEdit does not take such text
            // as its value but treats it as invalid input.
            return text;
        }

        /// <summary>Typed characters are limited to those the RegEx mask's character classes and literals allow.</summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            // Each key is checked alone against the set of characters that any class or literal of
            // the mask allows, so order, position and count are not enforced; a DevExpress RegEx
            // mask checks the text against the whole expression.
            if (e.Handled || char.IsControl(e.KeyChar) || Properties.Mask.MaskType != Mask.MaskType.RegEx || Properties.Mask.EditMask.Length == 0) return;
            StringBuilder allowed = new StringBuilder();
            foreach (Match atom in Regex.Matches(Properties.Mask.EditMask, @"\\[a-zA-Z]|\[[^\]]*\]|[^()|?*+^$\\{}]"))
            {
                allowed.Append(allowed.Length == 0 ? "^(?:" : "|").Append(Regex.IsMatch(atom.Value, @"^[\w\s-]$") ? Regex.Escape(atom.Value) : atom.Value);
            }
            if (allowed.Length > 0 && !Regex.IsMatch(e.KeyChar.ToString(), allowed.Append(")$").ToString()))
            {
                e.Handled = true;
            }
        }

        /// <summary>A calendar on the current date; the day picked becomes the value.</summary>
        protected override Control CreatePopupContent()
        {
            MonthCalendar calendar = new MonthCalendar { MaxSelectionCount = 1 };
            if (EditValue is DateTime current && current >= calendar.MinDate && current <= calendar.MaxDate) calendar.SetDate(current);
            calendar.DateSelected += (s, e) => PickFromPopup(e.Start);
            calendar.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Enter) PickFromPopup(calendar.SelectionStart);
            };
            return calendar;
        }

        protected override Size PopupSize { get { return new Size(230, 170); } }
    }
}
