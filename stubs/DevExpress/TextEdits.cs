// Stand-in for the DevExpress text editors: TextEdit, ButtonEdit, LookUpEdit and DateEdit.
// Each is a TextBox that keeps an EditValue and shows it as text; typing turns the text back
// into a value.
using System;
using System.Data;
using System.Globalization;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class TextEdit : TextBox
    {
        private readonly RepositoryItemTextEdit properties;
        private object editValue;
        private bool showingValue;

        public TextEdit()
        {
            properties = CreateProperties();
            properties.Changed += (s, e) => OnPropertiesChanged();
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

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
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

        protected virtual void OnButtonsChanged()
        {
        }

        protected virtual void OnButtonClick(ButtonPressedEventArgs e)
        {
            ButtonClick?.Invoke(this, e);
        }
    }

    public class LookUpEdit : ButtonEdit
    {
        private string toolTip = string.Empty;

        protected override RepositoryItemTextEdit CreateProperties()
        {
            return new RepositoryItemLookUpEdit();
        }

        public new RepositoryItemLookUpEdit Properties { get { return (RepositoryItemLookUpEdit)base.Properties; } }

        public string ToolTip
        {
            get { return toolTip; }
            set { toolTip = value ?? string.Empty; }
        }

        public ToolTipIconType ToolTipIconType { get; set; }

        /// <summary>The DataSource's table, whether a DataTable or a DataView was given.</summary>
        protected DataTable SourceTable
        {
            get
            {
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
            if (row == null || !row.Table.Columns.Contains(Properties.DisplayMember))
            {
                return (value == null || value == DBNull.Value) ? Properties.NullText : string.Empty;
            }
            return Convert.ToString(row[Properties.DisplayMember]);
        }

        protected override object ParseText(string text)
        {
            DataRow row = FindRow(Properties.DisplayMember, text);
            return row == null ? null : row[Properties.ValueMember];
        }

        protected override void OnPropertiesChanged()
        {
            base.OnPropertiesChanged();
            ShowEditValue();
        }
    }

    public class DateEdit : ButtonEdit
    {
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
            return text;
        }
    }
}
