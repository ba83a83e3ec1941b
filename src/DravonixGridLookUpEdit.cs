/*
 * A WinForms lookup editor. It is a text box with up to three buttons, and its drop-down shows a
 * DevExpress grid bound to a DataTable. The table is loaded by running DB_Query over a
 * SqlConnection or handed in through SetDatasourceFromOutside, and is kept in ds under the
 * tTableDropDown name. Typing builds a LIKE filter over the columns chosen by UpdateFilterColumns
 * and opens the popup; Enter, a click on a row or the browse module then picks a row, whose
 * ValueColumn becomes ChosenValue and whose DisplayColumn becomes the text. The popup is a
 * borderless DropDownForm that borrows the grid while open, is placed by GetDropDownBounds and is
 * also closed by a 100 ms timer polling the mouse button. The shared fields drop_state, phf,
 * move_ChangedValue and m_allow_performing_func decide whether a text change filters, whether a
 * key opens or closes the list and whether a selection is taken.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

using PluginInterface;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using System.Linq;

namespace PluginInterface
{
    public partial class DravonixGridLookUpEdit : UserControl
    {
        /// <summary>
        /// InitializeComponent builds the child controls first, since nearly every member reads
        /// them. The filter list is then seeded with DisplayColumn as it stands at construction,
        /// and UpdateFilterColumns rebuilds the list later from the real columns.
        /// </summary>
        public DravonixGridLookUpEdit()
        {
            InitializeComponent();
            if (m_ListOfFilterColumns.Count == 0)
            {
                m_ListOfFilterColumns.Add(DisplayColumn);
            }
        }


        /// <summary>
        /// Callback types for the events below; each handler receives only the argument shown, with
        /// no sender.
        /// </summary>
        public delegate void OnValueChanged(object new_value);

        public delegate void OnDisplayTextChanged(string new_text);

        public delegate void OnError(string errmsg);

        public delegate void OnTextKeyDown(KeyEventArgs e);

        public delegate void OnTextEnter();

        public delegate void OnDropDownButton_Click();

        public delegate void OnBrowseButton_Click();

        public delegate void OnCloseButton_Click();

        public delegate void OnDBChanged();

        public delegate void topmost();
        /// <summary>
        /// Popup lifecycle. DropDown_Open moves Closed to Dropping to Dropped, DropDown_Close sets
        /// Closing, and the popup's FormClosed handler ends at Closed. Key handling, the mouse
        /// timer and OnLeave all branch on this value.
        /// </summary>
        public enum eDropState
        {
            Closed,
            Closing,
            Dropping,
            Dropped
        }
        /// <summary>
        /// Raised from the ChosenValue setter on every assignment and from Enter in the text box;
        /// the argument is the new value.
        /// </summary>
        public event OnValueChanged onValueChanged;
        public event OnDisplayTextChanged onDisplayTextChanged;
        /// <summary>
        /// Receives every error text of this control: missing columns, missing source, load and
        /// lookup exceptions. With no subscriber those errors are silent.
        /// </summary>
        public event OnError onError;
        public event OnTextKeyDown onTextKeyDown;
        public event OnTextEnter onTextEnter;
        public event OnDropDownButton_Click onDropDownButton_Click;
        public event OnBrowseButton_Click onBrowseButton_Click;
        public event OnCloseButton_Click onCloseButton_Click;
        /// <summary>
        /// Raised by the default browse handling right before the browse module is shown.
        /// </summary>
        public event topmost _topmost;
        /// <summary>
        /// Raised after the browse module reports, in its second result, that data changed.
        /// </summary>
        public event OnDBChanged onDBChanged;

        /// <summary>
        /// SQL text run by LoadDropDownList; an empty or whitespace-only value makes loading fail
        /// with an onError message.
        /// </summary>
        public string DB_Query
        {
            get { return m_DBQuery; }
            set { m_DBQuery = value; }
        }

        /// <summary>
        /// Column whose text is shown in the editor and matched by DisplayText, GetDisplayText and
        /// the typing filter. Its setter does not rebuild the filter list; that happens on the next
        /// AdditionalFilterColumns, DropDown_Columns or data source change.
        /// </summary>
        public string DisplayColumn
        {
            get { return m_DisplayColumn; }
            set { m_DisplayColumn = value; }
        }
        /// <summary>
        /// Comma-separated extra filter columns, for example "Code, Inn". Each name is trimmed and
        /// kept only when both a grid column and a data column carry it.
        /// </summary>
        public string AdditionalFilterColumns
        {
            get
            {
                return m_AdditionalFilterColumns;
            }
            set
            {
                m_AdditionalFilterColumns = value;
                UpdateFilterColumns();
            }
        }


        private string m_DBQuery = string.Empty;

        private string m_DisplayColumn = string.Empty;
        private string m_AdditionalFilterColumns = string.Empty;
        /// <summary>
        /// Columns the typing filter and the match highlight use; rebuilt by UpdateFilterColumns.
        /// </summary>
        private List<string> m_ListOfFilterColumns = new List<string>();

        private string m_ValueColumn = string.Empty;

        /// <summary>
        /// Column whose value becomes ChosenValue when a row is picked. It must exist in the data
        /// table, or GetDisplayText reports an error and returns no text.
        /// </summary>
        public string ValueColumn
        {
            get { return m_ValueColumn; }
            set { m_ValueColumn = value; }
        }
        private Type m_ValueColumnType = typeof(string);
        /// <summary>
        /// Decides which filter syntax GetValueByColumnName writes. It is not read from the data
        /// column, so it has to match the column's real type (string, int, decimal, float, double,
        /// bool or DateTime) for that lookup to find rows.
        /// </summary>
        public Type ValueColumnType
        {
            get { return m_ValueColumnType; }
            set { m_ValueColumnType = value; }
        }
        /// <summary>
        /// Starts as DBNull, which GetDisplayText and GetValueByColumnName treat the same as null.
        /// </summary>
        private object m_ChosenValue = System.DBNull.Value;
        /// <summary>
        /// Set true by key presses and by UpdateValueDisplayText, reset by the ChosenValue setter.
        /// While true, text edits drive the filter. When the setter runs with it false, as in a
        /// plain assignment from outside, the new text is fully selected.
        /// </summary>
        private bool move_ChangedValue;
        public object ChosenValue
        {
            // The value is stored and onValueChanged raised, even if the value is unchanged.
            // GetDisplayText then looks up the text and focuses that row. If the text differs, it
            // is written with m_allow_performing_func off, so the edit handler neither filters nor
            // raises onDisplayTextChanged; the setter raises that event itself afterwards.
            set
            {
                var saved_value = value;
                // Captured before the reset below: true only when the assignment did not follow a
                // user selection or key press.
                var need_move = move_ChangedValue == false;
                m_ChosenValue = saved_value;

                if (move_ChangedValue)
                {
                    move_ChangedValue = false;
                }

                if (onValueChanged != null)
                {
                    onValueChanged(m_ChosenValue);
                }

                // A value with no matching row yields empty text, and the editor is cleared.
                var v = GetDisplayText(saved_value);
                if (v != m_TextEditor.Text)
                {
                    m_allow_performing_func = false;
                    if (v != string.Empty)
                    {
                        m_TextEditor.Text = v;
                    }
                    else
                    {
                        m_TextEditor.Text = string.Empty;
                    }
                    m_allow_performing_func = true;
                    if (need_move)
                    {
                        m_TextEditor.SelectAll();
                    }
                    if (onDisplayTextChanged != null)
                    {
                        onDisplayTextChanged(m_TextEditor.Text);
                    }
                }
            }
            get { return m_ChosenValue; }
        }

        /// <summary>
        /// Setting the text focuses the first grid row whose DisplayColumn equals it exactly.
        /// ChosenValue is left unchanged, and the text-edit handler is not suppressed, so the
        /// filter may run.
        /// </summary>
        public string DisplayText
        {
            get { return m_TextEditor.Text; }
            set
            {
                m_TextEditor.Text = value;
                if (m_DropDown_grid.DataSource != null)
                {
                    DataTable dt = (DataTable)m_DropDown_grid.DataSource;
                    DataRow[] dra;
                    {
                        // The first row whose DisplayColumn holds the text is focused.
                        dra = dt.Select(DisplayColumn + "= '" + FormPlugin.EscapeEqualOperator(m_TextEditor.Text) + "'");
                    }
                    if (dra.Length > 0)
                    {
                        // dt.Rows.IndexOf gives the row's position in the table; GetRowHandle
                        // turns that into the view's handle, which can differ once the view is
                        // sorted or filtered.
                        m_DropDown_view.FocusedRowHandle = m_DropDown_view.GetRowHandle(dt.Rows.IndexOf(dra[0]));
                    }
                }
            }
        }


        /// <summary>
        /// When false, Enter only closes the list, unless the user moved through it with Up or Down
        /// since the last text change.
        /// </summary>
        private bool m_IsChooseValueOnEnterKey = true;

        public bool IsChooseValueOnEnterKey
        {
            get { return m_IsChooseValueOnEnterKey; }
            set { m_IsChooseValueOnEnterKey = value; }
        }

        /// <summary>
        /// Reads as read-only while the editor does not exist. Setting it also disables all three
        /// buttons, and DropDown_Open refuses to open while it is true.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_TextEditor != null ? m_TextEditor.Properties.ReadOnly : true; }
            set
            {
                if (m_TextEditor != null)
                {
                    m_TextEditor.Properties.ReadOnly = value;
                }
                if (m_DropDownButton != null)
                {
                    m_DropDownButton.Enabled = !value;
                }
                if (m_BrowseButton != null)
                {
                    m_BrowseButton.Enabled = !value;
                }
                if (m_CloseButton != null)
                {
                    m_CloseButton.Enabled = !value;
                }
            }
        }

        /// <summary>
        /// Changing the font can resize the TextEdit, so the previous width is put back to keep the
        /// layout computed by RecalcTextBoxWidth.
        /// </summary>
        public Font EditorFont
        {
            get { return m_TextEditor.Font; }

            set
            {
                int w = m_TextEditor.Width;
                m_TextEditor.Font = value;
                if (w != m_TextEditor.Width)
                {
                    m_TextEditor.Width = w;
                }
            }
        }

        public Color BorderColor
        {
            get { return m_PanelControl.Appearance.BorderColor; }
            set { m_PanelControl.Appearance.BorderColor = value; }
        }

        /// <summary>
        /// The handlers wired in InitializeComponent stay on the original view and grid, so an
        /// assigned replacement gets none of them.
        /// </summary>
        public GridView DropDown_view
        {
            get { return m_DropDown_view; }
            set { m_DropDown_view = value; }
        }

        public GridControl DropDown_grid
        {
            get { return m_DropDown_grid; }
            set { m_DropDown_grid = value; }
        }


        /// <summary>
        /// Holds the drop-down data as the table named by tTableDropDown. LoadDropDownList and
        /// SetDatasourceFromOutside both replace that table, and UpdateFilterColumns and the browse
        /// button read it by that name.
        /// </summary>
        public DataSet ds = new DataSet();
        public string tTableDropDown = "GRIDLOOKUP_DROPDOWN";

        /// <summary>
        /// Number of rows the popup height is computed for on its first opening.
        /// </summary>
        private int m_DropDown_Rows = 12;

        public int DropDown_Rows
        {
            get { return m_DropDown_Rows; }
            set { m_DropDown_Rows = value; }
        }
        
        private string m_DropDown_Columns = string.Empty;

        /// <summary>
        /// Entries are separated by ';', each as field|width|caption|format, with all but the field
        /// optional. For "id|60|Id;Name|140|Name" two columns of 60 and 140 px are made, width_sum
        /// is 200, and the grid and popup width become 220. With no widths at all, the width is
        /// 200.
        /// </summary>
        public string DropDown_Columns
        {
            get
            {
                return m_DropDown_Columns;
            }
            set
            {
                m_DropDown_Columns = value;
                string[] split = m_DropDown_Columns.Split(';');
                // Existing columns, including the id and IdStr columns made by
                // InitializeComponent, are dropped before the list is rebuilt.
                m_DropDown_view.Columns.Clear();
                int width_sum = 0;
                for (int i = 0; i < split.Length; i++)
                {
                    string split_str = split[i];
                    // Blank entries, such as the one after a trailing ';', are skipped.
                    // VisibleIndex still uses the raw index i, so positions can have gaps.
                    if (split_str.Trim().Length == 0)
                        continue;

                    string[] sub = split_str.Trim().Split('|');
                    if (sub.Length == 0)
                        continue;

                    GridColumn c;
                    c = new GridColumn();
                    c.Name = sub[0].Trim();
                    c.FieldName = sub[0].Trim();
                    if (sub.Length > 1)
                    {
                        // A width that is not an integer makes Convert.ToInt32 throw, leaving the
                        // columns added so far in the view.
                        c.Width = Convert.ToInt32(sub[1]);
                        width_sum += Convert.ToInt32(sub[1]);
                    }
                    if (sub.Length > 2)
                    {
                        c.Caption = sub[2].Trim();
                    }
                    if (sub.Length > 3)
                    {
                        c.DisplayFormat.FormatType = FormatType.Custom;
                        c.DisplayFormat.FormatString = sub[3].Trim();
                    }
                    c.AppearanceHeader.TextOptions.HAlignment = HorzAlignment.Center;
                    c.AppearanceHeader.TextOptions.WordWrap = WordWrap.Wrap;
                    c.AppearanceHeader.Options.UseTextOptions = true;
                    c.Visible = true;
                    c.VisibleIndex = i;
                    m_DropDown_view.Columns.Add(c);
                }
                m_DropDownWidth = (width_sum != 0 ? (width_sum + 20) : 200);
                if (width_sum == 0)
                {
                    width_sum = m_DropDownWidth;
                }
                m_DropDown_grid.Width = m_DropDownWidth;
                // The filter list is rebuilt here because a filter column counts only while the
                // grid has a column for it.
                UpdateFilterColumns();
            }
        }

        /// <summary>
        /// Takes dt as the drop-down source: it is renamed to tTableDropDown and added to ds,
        /// replacing any previous table there. A table that already belongs to another DataSet
        /// makes Add throw.
        /// </summary>
        public void SetDatasourceFromOutside(DataTable dt)
        {
            if (ds.Tables.IndexOf(tTableDropDown) >= 0)
            {
                ds.Tables.Remove(tTableDropDown);
            }
            dt.TableName = tTableDropDown;
            ds.Tables.Add(dt);
            m_DropDown_grid.DataSource = dt;
            UpdateFilterColumns();
        }

        /// <summary>
        /// Puts DisplayColumn first, then each trimmed name from AdditionalFilterColumns. Each name
        /// is kept only when it is a grid column's FieldName and also a column of the
        /// tTableDropDown table. Before ds holds any table the data check fails and the list stays
        /// empty; a name listed twice is added twice.
        /// </summary>
        public void UpdateFilterColumns()
        {
            m_ListOfFilterColumns.Clear();

            bool gridColExists = false;
            bool dataColExists = false;
            foreach (GridColumn c in m_DropDown_view.Columns)
            {
                if (c.FieldName == DisplayColumn)
                {
                    gridColExists = true;
                    break;
                }
            }
            if (ds != null)
            {
                if (ds.Tables.Count > 0)
                {
                    foreach (DataColumn c in ds.Tables[tTableDropDown].Columns)
                    {
                        if (c.ColumnName == DisplayColumn)
                        {
                            dataColExists = true;
                            break;
                        }
                    }
                }
            }
            if (gridColExists & dataColExists)
            {
                m_ListOfFilterColumns.Add(DisplayColumn);		
            }

            if (m_AdditionalFilterColumns != string.Empty)
            {
                string[] split = m_AdditionalFilterColumns.Split(',');
                foreach (string filter_column in split)
                {
                    gridColExists = false;
                    dataColExists = false;
                    foreach (GridColumn c in m_DropDown_view.Columns)
                    {
                        if (c.FieldName == filter_column.Trim())
                        {
                            gridColExists = true;
                            break;
                        }
                    }
                    if (ds != null)
                    {
                        if (ds.Tables.Count > 0)
                        {
                            foreach (DataColumn c in ds.Tables[tTableDropDown].Columns)
                            {
                                if (c.ColumnName == filter_column.Trim())
                                {
                                    dataColExists = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (gridColExists & dataColExists)
                    {
                        m_ListOfFilterColumns.Add(filter_column.Trim());
                    }
                }
            }
        }


        /// <summary>
        /// When true, a mouse button release in the closed editor opens the list.
        /// </summary>
        private bool m_IsShowDropDownOnMouseClick = false;

        public bool IsShowDropDownOnMouseClick
        {
            get { return m_IsShowDropDownOnMouseClick; }
            set { m_IsShowDropDownOnMouseClick = value; }
        }


        /// <summary>
        /// The three Show flags, not the buttons' Visible values, drive RecalcTextBoxWidth; each
        /// setter lays out again only when its flag actually changes.
        /// </summary>
        private bool m_IsShowDropDownButton = true;

        public bool IsShowDropDownButton
        {
            get { return m_IsShowDropDownButton; }
            set
            {
                bool temp = m_IsShowDropDownButton;
                m_IsShowDropDownButton = value;
                if (temp != m_IsShowDropDownButton)
                {
                    m_DropDownButton.Visible = m_IsShowDropDownButton;
                    RecalcTextBoxWidth();
                }
            }
        }


        private bool m_IsShowBrowseButton = true;
        public bool IsShowBrowseButton
        {
            get { return m_IsShowBrowseButton; }
            set
            {
                bool temp = m_IsShowBrowseButton;
                m_IsShowBrowseButton = value;
                if (temp != m_IsShowBrowseButton)
                {
                    m_BrowseButton.Visible = m_IsShowBrowseButton;
                    RecalcTextBoxWidth();
                }
            }
        }

        private bool m_IsShowCloseButton = true;
        public bool IsShowCloseButton
        {
            get { return m_IsShowCloseButton; }
            set
            {
                bool temp = m_IsShowCloseButton;
                m_IsShowCloseButton = value;
                if (temp != m_IsShowCloseButton)
                {
                    m_CloseButton.Visible = m_IsShowCloseButton;
                    RecalcTextBoxWidth();
                }
            }
        }


        /// <summary>
        /// Module opened by the browse button when no onBrowseButton_Click handler is attached.
        /// </summary>
        private string m_BrowseModuleName = null;

        public string BrowseModuleName
        {
            get { return m_BrowseModuleName; }
            set { m_BrowseModuleName = value; }
        }


        /// <summary>
        /// True matches the typed text anywhere in a filter column, false only at its start. It is
        /// read on each text change.
        /// </summary>
        private bool m_IsFilterByContains = true;

        public bool IsFilterByContains
        {
            get { return m_IsFilterByContains; }
            set { m_IsFilterByContains = value; }
        }

        /// <summary>
        /// A non-empty NullText is also shown as the prompt while the editor is empty; an empty one
        /// turns the prompt off.
        /// </summary>
        public string NullValuePrompt
        {
            get
            {
                return m_TextEditor.Properties.NullText;
            }
            set
            {
                m_TextEditor.Properties.NullText = value;

                if (m_TextEditor.Properties.NullText == string.Empty)
                {
                    m_TextEditor.Properties.NullValuePrompt = string.Empty;
                    m_TextEditor.Properties.NullValuePromptShowForEmptyValue = false;
                }
                else
                {
                    m_TextEditor.Properties.NullValuePrompt = m_TextEditor.Properties.NullText;
                    m_TextEditor.Properties.NullValuePromptShowForEmptyValue = true;
                }
            }
        }


        /// <summary>
        /// Lower bound of the popup: it becomes the DropDownForm's MinimumSize and the floor for
        /// the computed height.
        /// </summary>
        private Size m_PopupMinSize = new Size(250, 100);
        public Size PopupMinSize
        {
            get { return m_PopupMinSize; }
            set { m_PopupMinSize = value; }
        }

        /// <summary>
        /// Size the next popup opens with. It is computed on the first opening and then overwritten
        /// by DropDown_Close with the popup's final size, so a size the user drags to is kept for
        /// next time.
        /// </summary>
        Size m_PopupCurrentSize = new Size(250, 100);
        public Size PopupCurrentSize
        {
            get { return m_PopupCurrentSize; }
            set { m_PopupCurrentSize = value; }
        }

        public bool PopupShowHeader
        {
            get { return m_DropDown_view.OptionsView.ShowColumnHeaders; }
            set { m_DropDown_view.OptionsView.ShowColumnHeaders = value; }
        }

        /// <summary>
        /// The setter replaces the reference only; the new editor gets none of this control's event
        /// handlers.
        /// </summary>
        public TextEdit TheTextEditor
        {
            get { return m_TextEditor; }
            set { m_TextEditor = value; }
        }

        /// <summary>
        /// For a 244 px control with the drop and close buttons shown, they get Left 0 and 21. The
        /// panel is 2*21-1 = 41 px wide at Left 244-41-1 = 202, and the text editor is 200 px. With
        /// no buttons the panel is 0 px and the editor 244-4 = 240 px.
        /// </summary>
        private void RecalcTextBoxWidth()
        {
            int button_count = 0;
            // Buttons are 20 px wide with a 1 px gap, in the order drop, browse, close. With three
            // visible buttons, their Left values are 0, 21 and 42 and the panel is 62 px. The Show
            // flags count, not Visible, which reads false while any parent is hidden.
            foreach (var b in new SimpleButton[]{m_DropDownButton,m_BrowseButton,m_CloseButton})
            {
                // The nested condition picks the Show flag that belongs to b.
                if (b == m_DropDownButton ? m_IsShowDropDownButton : b == m_BrowseButton ? m_IsShowBrowseButton : m_IsShowCloseButton)
                {
                    button_count++;
                    b.Left = (button_count-1) * 20 + (button_count-1) * 1;
                }
            }
            if (button_count > 0)
            {
                this.m_ButtonPanel.Width = button_count * 20 + button_count*1 - 1;
            }
            else
            {
                this.m_ButtonPanel.Width = 0;
            }
            this.m_ButtonPanel.Left = this.Width - this.m_ButtonPanel.Width - 1;
            if (button_count > 0)
            {
                this.m_TextEditor.Width = m_ButtonPanel.Left - 2;
            }
            else
            {
                this.m_TextEditor.Width = this.Width - 2 * 2;
            }
        }

        /// <summary>
        /// Returns the DisplayColumn text for val and focuses that row. A missing ValueColumn, a
        /// missing DisplayColumn or no data source raises onError and returns empty text. A null or
        /// DBNull val matches the first row whose value is null. Otherwise the focused row is used
        /// when its value has the same ToString form as val, and only when it does not is the table
        /// searched.
        /// </summary>
        private string GetDisplayText(object val)
        {
            string displayText = string.Empty;
            if (m_DropDown_grid.DataSource != null)
            {
                DataTable dt = (DataTable)m_DropDown_grid.DataSource;
                if (dt.Columns.IndexOf(ValueColumn) < 0)
                {
                    if (onError != null)
                    {
                        onError(ValueColumn + " column doesn't exist in source");
                    }
                    return string.Empty;
                }
                if (dt.Columns.IndexOf(DisplayColumn) < 0)
                {
                    if (onError != null)
                    {
                        onError(DisplayColumn + " column doesn't exist in source");
                    }
                    return string.Empty;
                }


                DataRow[] dra = null;
                if (val == null || val == DBNull.Value)
                {
                    dra = dt.Select(ValueColumn + " is null");
                }
                else
                {
                    // Checking the focused row first saves a table search when val already belongs
                    // to it.
                    var value = m_DropDown_view.GetRowCellValue(m_DropDown_view.FocusedRowHandle, ValueColumn);
                    if (((val == null || val == DBNull.Value) && (value == null || value == DBNull.Value))
                        || (val != null && val != DBNull.Value && value != null && value != DBNull.Value && val.ToString() == value.ToString()))
                    {
                        var disp_val = m_DropDown_view.GetRowCellValue(m_DropDown_view.FocusedRowHandle, DisplayColumn);
                        if (disp_val != null && disp_val != DBNull.Value)
                        {
                            displayText = disp_val.ToString();
                        }
                    }
                    else
                    if (dt.Columns[ValueColumn].DataType == typeof(string))
                    {
                        // String keys are quoted in the filter expression. Other types are compared
                        // as values of the column's type, so no date or decimal literal is written.
                        dra = dt.Select(ValueColumn + " = '" + FormPlugin.EscapeEqualOperator(val.ToString()) + "'");
                    }
                    else
                    {
                        // Convert.ChangeType turns val into the column's type, so for an int
                        // column the string "42" finds the row holding 42. A val that cannot be
                        // converted throws out of this method.
                        object key = Convert.ChangeType(val, dt.Columns[ValueColumn].DataType);
                        dra = dt.Select().Where(r => key.Equals(r[ValueColumn])).ToArray();
                    }
                }
                // Only the first match counts.
                if ((dra != null) && (dra.Length > 0))
                {
                    displayText = dra[0][DisplayColumn].ToString();
                    m_DropDown_view.FocusedRowHandle = m_DropDown_view.GetRowHandle(dt.Rows.IndexOf(dra[0]));
                }
            }
            else
            {
                if (onError != null)
                {
                    onError("No source is detected, pls set DB_Query property or use setDatasourceFromOutside method");
                }
            }
            return displayText;
        }





        /// <summary>
        /// Takes the focused row of the open list as the selection: its DisplayColumn goes into the
        /// editor, the popup closes, and ChosenValue receives its ValueColumn. With the list closed
        /// or no valid focused row, ChosenValue becomes null, which clears the text.
        /// </summary>
        private void UpdateValueDisplayText()
        {
            // Marks the change as user-made, so the text write below runs through the filtering
            // handler and the setter skips SelectAll.
            move_ChangedValue = true;
            object val = null;
            DataRow focusedRow = null;
            if (drop_state == eDropState.Dropped)
            {
                if (m_DropDown_view.FocusedRowHandle >= 0 && m_DropDown_view.RowCount > m_DropDown_view.FocusedRowHandle)
                {
                    focusedRow = m_DropDown_view.GetFocusedDataRow();
                }
            }
            if (focusedRow != null)
            {
                if (focusedRow[ValueColumn] != null)
                {
                    val = focusedRow[ValueColumn];
                }
                if (focusedRow[DisplayColumn] != null)
                {
                    m_TextEditor.Text = focusedRow[DisplayColumn].ToString();
                }
            }
            // Closing comes before the ChosenValue assignment, so GetDisplayText in the setter
            // works on a view whose filter has been cleared.
            if (drop_state == eDropState.Dropped)
            {
                DropDown_Close();
            }
            ChosenValue = val;
        }

        /// <summary>
        /// Uses the shared connection FormPlugin.DBRes.conn.
        /// </summary>
        public bool LoadDropDownList()
        {
            return LoadDropDownList(FormPlugin.DBRes.conn);
        }
        /// <summary>
        /// Runs DB_Query and replaces the tTableDropDown table with its result, then binds the grid
        /// to it and rebuilds the filter columns. It returns false after reporting through onError
        /// on an empty query or a failed fill. The command is given 300 seconds.
        /// </summary>
        public bool LoadDropDownList(SqlConnection conn_Inner)
        {
            if (DB_Query.Trim() == string.Empty)
            {
                if (onError != null)
                {
                    onError("please set DB_Query property");
                }
                return false;
            }

            SqlDataAdapter sda = new SqlDataAdapter(DB_Query, conn_Inner);
            sda.SelectCommand.CommandTimeout = 300;
            sda.SelectCommand.CommandType = CommandType.Text;
            // Removing the old table first makes Fill create a fresh table from the query's
            // columns rather than adding rows to the old one.
            if (ds.Tables.IndexOf(tTableDropDown) >= 0)
            {
                ds.Tables.Remove(tTableDropDown);
            }
            try
            {
                sda.Fill(ds, tTableDropDown);
            }
            catch (Exception e)
            {
                sda.Dispose();
                if (onError != null)
                {
                    // Only the first 20 characters of the query go into the message.
                    onError("exception occured while loading data to drop down list : " + e.Message + " query string begins here :\n" + DB_Query.Substring(0, Math.Min(20, DB_Query.Length)));
                }
                return false;
            }
            sda.Dispose();
            m_DropDown_grid.DataSource = ds.Tables[tTableDropDown];
            UpdateFilterColumns();
            return true;
        }

        /// <summary>
        /// Value of field_name in the row of the current ChosenValue, or null.
        /// </summary>
        public object GetColumnValue(string field_name)
        {
            return GetValueByColumnName(field_name);
        }

        /// <summary>
        /// Finds the row whose ValueColumn equals ChosenValue, using the filter syntax
        /// ValueColumnType calls for, and returns its field. Null comes back when there is no
        /// source or no chosen value, when ValueColumnType is not a listed type, when nothing
        /// matches, or when the field is not a column. It also comes back after an exception, which
        /// is reported through onError.
        /// </summary>
        private object GetValueByColumnName(string field)
        {
            if (m_DropDown_grid.DataSource == null)
            {
                return null;
            }
            if (this.ChosenValue == null || this.ChosenValue == DBNull.Value)
            {
                return null;
            }
            DataTable dt = (DataTable)m_DropDown_grid.DataSource;
            DataRow[] dra = null;
            try
            {
                if (ValueColumnType == typeof(string))
                {
                    dra = dt.Select(ValueColumn + " = '" + FormPlugin.EscapeEqualOperator(this.ChosenValue.ToString()) + "'");
                }
                if (ValueColumnType == typeof(int) || ValueColumnType == typeof(decimal) || ValueColumnType == typeof(float) || ValueColumnType == typeof(double))
                {
                    // Invariant culture keeps the decimal point a '.', so 12.5 becomes "Id = 12.5"
                    // on any system locale.
                    dra = dt.Select(ValueColumn + " = " + Convert.ToString(this.ChosenValue, System.Globalization.CultureInfo.InvariantCulture));
                }
                if (ValueColumnType == typeof(bool) || ValueColumnType == typeof(Boolean))
                {
                    dra = dt.Select(ValueColumn + " = " + this.ChosenValue.ToString());
                }
                if (ValueColumnType == typeof(DateTime))
                {
                    if (ChosenValue != null && ChosenValue != DBNull.Value)
                    {
                        // Field<DateTime> throws on a null cell; that lands in the catch below and
                        // returns null.
                        List<DataRow> dr_list = dt.AsEnumerable().Where(r => r.Field<DateTime>(ValueColumn) == (DateTime)ChosenValue).ToList();

                        if (dr_list.Count > 0)
                        {
                            dra = new DataRow[dr_list.Count];
                            dra[0] = dr_list[0];
                        }
                    }
                }

            }
            catch (Exception e)
            {
                if (onError != null)
                {
                    onError("exception occured while selecting data from drop down list for field " + field + " : " + e.Message);
                }
                return null;
            }
            if ((dra != null) && (dra.Length > 0) && (dt.Columns.IndexOf(field) >= 0))
            {
                return dra[0][field];
            }

            return null;
        }

        /// <summary>
        /// Runs on every text change; code that writes the text turns m_allow_performing_func off
        /// to skip it. Otherwise it requires DisplayColumn among the grid columns and raises
        /// onDisplayTextChanged. While move_ChangedValue is set, it replaces the view filter with
        /// one built from the text, or clears it when the text is empty.
        /// </summary>
        private void m_TextEditor_EditValueChanged(object sender, EventArgs e)
        {
            // Any text change ends an arrow-key navigation, so Enter falls back to
            // IsChooseValueOnEnterKey.
            needPerformFilteringFunction = false;
            if (!m_allow_performing_func)
            {
                return;
            }
            if (m_DropDown_view.Columns.ColumnByFieldName(DisplayColumn) == null)
            {
                if (onError != null)
                {
                    onError("DisplayColumn  " + DisplayColumn + " is not setted, please do it!");
                }
                return;
            }

            if (onDisplayTextChanged != null)
            {
                onDisplayTextChanged(m_TextEditor.Text);
            }
            if (move_ChangedValue)
            {
                if (m_TextEditor.Text.Length > 0)
                {
                    string query = string.Empty;
                    foreach (string col in m_ListOfFilterColumns)
                    {
                        if (query != string.Empty)
                        {
                            query += " or ";
                        }
                        // The filter ORs all filter columns. With columns Name and Code, typing
                        // builds "Name like '%'+'<text>'+'%' or Code like '%'+'<text>'+'%'". With
                        // IsFilterByContains off, the leading '%' is dropped and only prefixes
                        // match.
                        query = query + col + " like " + (IsFilterByContains ? "'%'+" : "") + "'" + FormPlugin.EscapeLikeValue(m_TextEditor.Text) + "'+'%'";
                    }
                    // The new filter string replaces any previous one rather than adding to it.
                    m_DropDown_view.ActiveFilterString = query;
                }
                else
                {
                    m_DropDown_view.ActiveFilter.Clear();
                }
            }
        }

        /// <summary>
        /// Every key marks the next change as user-made. Enter accepts the focused row, Escape
        /// closes, and typing or an arrow in the closed state opens the list. Arrows move the
        /// focused row, and onTextKeyDown is raised last for every key.
        /// </summary>
        private void TextEditor_KeyDown(object sender, KeyEventArgs e)
        {
            move_ChangedValue = true;
            // Turns false when this key opened or closed the list, so an arrow that opens the list
            // does not also move the focused row.
            bool needOpen = true;

            if (e.KeyCode == Keys.Return)
            {
                // needPerformFilteringFunction is true when Up or Down was pressed since the last
                // text change.
                if ((m_IsChooseValueOnEnterKey) || (needPerformFilteringFunction))
                {
                    if (drop_state == eDropState.Dropped)
                    {
                        move_ChangedValue = true;
                        object val = null;
                        DataRow focusedRow = null;
                        string m_TextEditorText = string.Empty;
                        if (m_DropDown_view.FocusedRowHandle >= 0 && m_DropDown_view.RowCount > m_DropDown_view.FocusedRowHandle)
                        {
                            focusedRow = m_DropDown_view.GetFocusedDataRow();
                        }
                        if (focusedRow != null)
                        {
                            if (focusedRow[ValueColumn] != null)
                            {
                                val = focusedRow[ValueColumn];
                            }
                            if (focusedRow[DisplayColumn] != null)
                            {
                                m_TextEditorText = focusedRow[DisplayColumn].ToString();
                            }
                        }
                        // onValueChanged fires when the value differs, and also when both old and
                        // new are null or DBNull. Unlike the ChosenValue setter, an equal non-null
                        // value raises nothing.
                        if ((((m_ChosenValue == null || m_ChosenValue == DBNull.Value) && (val == null || val == DBNull.Value))
                            || !Equals(m_ChosenValue, val))
                        )
                        {
                            m_ChosenValue = val;
                            if (onValueChanged != null)
                            {
                                onValueChanged(m_ChosenValue);
                            }
                        }
                        // The text is rewritten only for a non-null value; for a null one the
                        // typed text stays.
                        if (val != null && val != DBNull.Value)
                        {
                            m_allow_performing_func = false;
                            m_TextEditor.Text = m_TextEditorText;
                            m_allow_performing_func = true;

                            m_TextEditor.Select();
                            m_TextEditor.SelectAll();

                            if (onDisplayTextChanged != null)
                            {
                                onDisplayTextChanged(m_TextEditor.Text);
                            }
                        }
                    }
                }

                // Enter always closes an open list, whether or not a row was taken.
                if (drop_state == eDropState.Dropped)
                {
                    DropDown_Close();
                }
            }
            else if (drop_state == eDropState.Closed)
            {
                // Only digits, letters, Backspace, Delete, Space and the two arrows open a closed
                // list; keys such as Tab or function keys leave it closed.
                if (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9
                    || e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9
                    || e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z
                    || e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete || e.KeyCode == Keys.Space
                    || (e.KeyCode == Keys.Down) || (e.KeyCode == Keys.Up)

                    )
                {
                    needOpen = false;
                    DropDown_Open();
                }
            }
            else if (e.KeyCode == Keys.Cancel || e.KeyCode == Keys.Escape)
            {
                // Reached only when the list is not Closed.
                needOpen = false;
                DropDown_Close();
            }
            if ((e.KeyCode == Keys.Down) || (e.KeyCode == Keys.Up))
            {
                needPerformFilteringFunction = true;
                TextEdit te = (TextEdit)sender;

                if (e.KeyCode == Keys.Down && needOpen)
                {
                    // The focused row stays between 0 and RowCount - 1; in a 5-row list focused on
                    // row 4, Down is ignored.
                    if (m_DropDown_view.RowCount > m_DropDown_view.FocusedRowHandle + 1)
                        m_DropDown_view.FocusedRowHandle++;
                }
                if (e.KeyCode == Keys.Up && needOpen)
                {
                    if ((m_DropDown_view.FocusedRowHandle - 1) >= 0)
                        m_DropDown_view.FocusedRowHandle--;
                }

                //запоминаем позицию курсора
                _TextEdit_SelectionStart = te.SelectionStart + te.SelectionLength;


                // Down puts the caret one position before the recorded selection end, and Up one
                // position after it; with the caret at 2 in "abc", Down leaves it at 1.
                // TextEdit_KeyUp handles the cases this offset cannot express: position 0 for Down
                // and the text's end for Up.
                if ((e.KeyCode == Keys.Down) &&
                    (_TextEdit_SelectionStart > 0))
                {
                    te.Select(_TextEdit_SelectionStart - 1, 0);
                    te.Focus();
                    te.ScrollToCaret();
                }
                if ((e.KeyCode == Keys.Up))
                {
                    te.Select(_TextEdit_SelectionStart + 1, 0);
                    te.Focus();
                    te.ScrollToCaret();
                }
            }

            if (onTextKeyDown != null)
            {
                onTextKeyDown(e);
            }
        }

        /// <summary>
        /// Completes the caret handling of TextEditor_KeyDown at the two boundary positions, using
        /// the position recorded there.
        /// </summary>
        private void TextEdit_KeyUp(object sender, KeyEventArgs e)
        {
            if (
                (e.KeyCode == Keys.Down) && (_TextEdit_SelectionStart == 0))
            {
                TextEdit te = (TextEdit)sender;
                te.Select(0, 0);
                te.Focus();
                te.ScrollToCaret();
            }

            if ((e.KeyCode == Keys.Up))
            {
                TextEdit te = (TextEdit)sender;
                if (_TextEdit_SelectionStart == te.Text.Length)
                {
                    te.Select(te.Text.Length, 0);
                    te.Focus();
                    te.ScrollToCaret();
                }
            }

        }

        /// <summary>
        /// Raised each time the editor gets focus.
        /// </summary>
        private void m_TextEditor_Enter(object sender, EventArgs e)
        {
            if (onTextEnter != null)
            {
                onTextEnter();
            }
        }

        /// <summary>
        /// A release, not a press, triggers opening, so a click that places the caret also opens
        /// the list.
        /// </summary>
        private void m_TextEditor_MouseUp(object sender, MouseEventArgs e)
        {
            if ((IsShowDropDownOnMouseClick) && (drop_state == eDropState.Closed))
            {
                DropDown_Open();
            }
        }

        /// <summary>
        /// Toggles the list, then gives focus back to the editor with its text selected before
        /// raising onDropDownButton_Click.
        /// </summary>
        private void m_DropDownButton_Click(object sender, EventArgs e)
        {
            if (drop_state == eDropState.Closed)
            {
                DropDown_Open();
            }
            else
            {
                DropDown_Close();
            }
            m_TextEditor.Select();
            m_TextEditor.SelectAll();
            if (onDropDownButton_Click != null)
            {
                onDropDownButton_Click();
            }
        }

        /// <summary>
        /// An attached onBrowseButton_Click handler replaces everything after it. Otherwise the
        /// module named by BrowseModuleName gets the current IdStr value and FormPlugin.UserID. In
        /// its result list, element 1 true means data changed, and element 0 is the id of the
        /// record to select.
        /// </summary>
        private void m_BrowseButton_Click(object sender, EventArgs e)
        {
            if (drop_state == eDropState.Dropped)
            {
                DropDown_Close();
            }
            m_TextEditor.Select();
            m_TextEditor.SelectAll();

            if (onBrowseButton_Click != null)
            {
                onBrowseButton_Click();
                return;
            }


            object[] obj = new object[2];
            obj[0] = GetColumnValue("IdStr");
            obj[1] = FormPlugin.UserID;

            if (_topmost != null)
                _topmost();

            object[] obj_res =
                FormPlugin.ShowModule(BrowseModuleName, obj).resultList;
            if (obj_res == null)
            {
                FormPlugin.SetOrShowErrMsg("Первый параметр возвращаемый модулем " + BrowseModuleName + " не может быть null.");
                return;
            }

            // When DB_Query is set, the list is reloaded before the id lookup, so a record created
            // in the module can be found.
            if (obj_res.Length > 1)
            {
                if (!FormPlugin.NULL.Contains(obj_res[1]) && Convert.ToBoolean(obj_res[1]))
                {
                    if (DB_Query.Trim() != string.Empty)
                    {
                        LoadDropDownList();
                    }

                    if (onDBChanged != null)
                        onDBChanged();
                }
            }

            if (obj_res.Length > 0)
            {
                if (!FormPlugin.NULL.Contains(obj_res[0]))
                {
                    // The id is matched against a column named id, not ValueColumn, and the chosen
                    // value is then that row's ValueColumn. An id with no row leaves ChosenValue
                    // as it was.
                    int rec_id = Convert.ToInt32(obj_res[0]);


                    DataRow[] drs = ds.Tables[tTableDropDown].Select("id = " + rec_id.ToString());
                    if (drs.Length > 0)
                    {
                        this.ChosenValue = drs[0][this.ValueColumn];
                    }
                }
            }

        }

        /// <summary>
        /// Closes the list and raises onCloseButton_Click; ChosenValue is not cleared here.
        /// </summary>
        private void m_CloseButton_Click(object sender, EventArgs e)
        {
            if (drop_state == eDropState.Dropped)
            {
                DropDown_Close();
            }
            m_TextEditor.Select();
            m_TextEditor.SelectAll();
            if (onCloseButton_Click != null)
                onCloseButton_Click();
        }

        /// <summary>
        /// Paints the focused row blue on white. In filter columns it also draws the first
        /// case-insensitive occurrence of the typed text in black on yellow; for the text "ab" and
        /// a cell "Cabin", index is 1 and the matched part is highlighted.
        /// </summary>
        private void m_DropDown_view_CustomDrawCell(object sender, DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventArgs e)
        {
            // This local hides the field but is the view that raised the event.
            GridView m_DropDown_view = (GridView)sender;
            if (!m_DropDown_view.IsDataRow(e.RowHandle))
                return;

            if (e.RowHandle == m_DropDown_view.FocusedRowHandle)
            {
                e.Appearance.BackColor = m_SelectedState_BackColor;
                e.Appearance.ForeColor = m_SelectedState_ForeColor;
            }

            string filter_str = m_TextEditor.Text;
            if (string.IsNullOrEmpty(filter_str))
            {
                return;
            }
            if (m_ListOfFilterColumns.Contains(e.Column.FieldName))
            {
                int index = e.DisplayText.IndexOf(filter_str, StringComparison.CurrentCultureIgnoreCase);
                if (index == -1)
                    return;

                // Filling the background and then setting Handled replaces the default cell
                // drawing.
                e.Appearance.FillRectangle(e.Cache, e.Bounds);
                e.Cache.Paint.DrawMultiColorString(e.Cache, e.Bounds, e.DisplayText, filter_str, e.Appearance, Color.Black, Color.Yellow, false, index);
                e.Handled = true;
            }
        }


        /// <summary>
        /// Width set by DropDown_Columns and used for the popup on its first opening.
        /// </summary>
        private int m_DropDownWidth;

        /// <summary>
        /// Wired to the grid's MouseClick; a click on a data cell takes that row, and header or
        /// empty-area clicks are ignored.
        /// </summary>
        private void m_DropDown_view_MouseDown(object sender, MouseEventArgs e)
        {
            var info = m_DropDown_view.CalcHitInfo(e.Location);
            if (info.InRowCell && info.RowHandle >= 0)
            {
                UpdateValueDisplayText();
            }
        }

        /// <summary>
        /// Enter inside the grid either takes the focused row or, when neither Enter selection nor
        /// arrow navigation applies, only closes the list.
        /// </summary>
        void m_DropDown_view_KeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Return))
            {
                if (m_IsChooseValueOnEnterKey || needPerformFilteringFunction)
                {
                    UpdateValueDisplayText();
                }
                else
                {
                    if (drop_state == eDropState.Dropped)
                    {
                        DropDown_Close();
                    }
                }
            }
        }
        
        /// <summary>
        /// Tracks the row under the mouse for RowStyle; refreshing the previous row repaints it
        /// without the hover colour.
        /// </summary>
        void m_DropDown_view_MouseMove(object sender, MouseEventArgs e)
        {
            GridView view = sender as GridView;
            var info = m_DropDown_view.CalcHitInfo(e.Location);
            if (!info.InRow) return;

            prevRow = currRow;
            currRow = info.RowHandle;

            view.RefreshRow(prevRow);
        }

        /// <summary>
        /// The hovered row gets light blue unless it is focused, in which case CustomDrawCell
        /// paints it blue.
        /// </summary>
        void m_DropDown_view_RowStyle(object sender, RowStyleEventArgs e)
        {
            if (e.RowHandle == currRow)
            {
                if (e.RowHandle != m_DropDown_view.FocusedRowHandle)
                {
                    e.Appearance.BackColor = Color.LightBlue;
                }
            }
        }

        #region Methods
        /// <summary>
        /// base.OnLeave runs after closing, so Leave subscribers see the list already closed.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            if (drop_state == eDropState.Dropped)
            {
                DropDown_Close(); //когда фокус курсора убирается с поля, закрыть дроп-даун список
            }
            base.OnLeave(e);
        }
        #endregion
        
        #region Popup code
        /// <summary>
        /// Win32 calls used by the mouse poll: the cursor position in screen coordinates and the
        /// state of a virtual key.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool GetCursorPos(ref Point p);

        [DllImport("user32.dll")]
        static extern short GetKeyState(ushort p);
        private void timer1_Tick(object sender, EventArgs e)
        {
            // Called every 100 ms. It polls the left mouse button and reacts only when the returned
            // state differs from the last poll, so only a press or release triggers the check.
            vKey = GetKeyState((ushort)Keys.LButton);
            // GetKeyState's high bit marks the button as down and its low bit toggles on each
            // press, so the value changes on both press and release.
            if (vKey != prevvKey)
            {
                prevvKey = vKey;
                closeDropDownFormOnDemand();
            }
        }
        private void closeDropDownFormOnDemand()
        {
            // The popup closes only when the cursor is outside both the popup and this control.
            if ((drop_state == eDropState.Dropped) && (phf != null) && phf.Visible)
            {
                bool IsMouseOutsideThisControl = false;
                bool IsMouseOutsideDropDownForm = false;
                Rectangle rect;
                Point pn = new Point();
                GetCursorPos(ref pn);



                // Edges count as inside: with the popup at Left 100 and Width 300, a cursor X of
                // 400 is still inside.
                if (pn.X < phf.Left || pn.Y < phf.Top ||
                    pn.X > phf.Left + phf.Width || pn.Y > phf.Top + phf.Height)
                {
                    IsMouseOutsideDropDownForm = true;
                }
                // If PointToScreen throws, for example when there is no Parent,
                // IsMouseOutsideThisControl stays false and the popup stays open.
                try
                {
                    // Bounds are relative to the parent, so they go through Parent.PointToScreen
                    // before being compared with the screen cursor.
                    rect = new Rectangle(this.Parent.PointToScreen(new Point(this.Bounds.X, this.Bounds.Y)), new Size(this.Width,
                        this.Height));
                    if (pn.X < rect.Left || pn.Y < rect.Top ||
            pn.X > rect.Left + rect.Width || pn.Y > rect.Top + rect.Height)
                    {
                        IsMouseOutsideThisControl = true;
                    }
                }
                catch
                {
                }
                if (IsMouseOutsideThisControl && IsMouseOutsideDropDownForm)
                {
                    DropDown_Close();
                }
            }
        }
        
        /// <summary>
        /// Runs during phf.Close(), before DropDown_Close sets phf to null, so phf still refers to
        /// the closing form here. It unhooks both handlers attached in DropDown_Open, disposes the
        /// form and ends at Closed.
        /// </summary>
        private void dropDownForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            if(!phf.IsDisposed)
            {
                phf.FormClosed -= new FormClosedEventHandler(dropDownForm_FormClosed);
                this.ParentForm.Move -= new EventHandler(ParentForm_Move);
                phf.Dispose();
            }
            phf = null;
            drop_state = eDropState.Closed;
            Invalidate();

        }

        /// <summary>
        /// Keeps the popup under the control while the parent form moves; attached only while the
        /// popup exists.
        /// </summary>
        void ParentForm_Move(object sender, EventArgs e)
        {
            phf.Bounds = GetDropDownBounds();
        }

        /// <summary>
        /// Builds and shows a new DropDownForm around the grid, unless one exists or the control is
        /// read-only. Any exception, for example with no ParentForm, is shown in a message box
        /// instead of propagating.
        /// </summary>
        private void DropDown_Open()
        {
            try
            {

                if (phf != null)
                {
                    return;
                }
                if (IsReadOnly)
                {
                    return;
                }
                if (close_img == null)
                {
                    close_img = (Image)_static.Resources.GetObject("close1");
                }
                if (corner_grip_img == null)
                {
                    corner_grip_img = (Image)_static.Resources.GetObject("cornerGrip");
                }
                // The size is computed only once. With 20 px rows, 12 DropDown_Rows and headers
                // shown, the height is 20*13 = 260, raised to PopupMinSize.Height if smaller, and
                // PopupCurrentSize becomes (m_DropDownWidth, 278) with the 18 px toolbar. Later
                // openings reuse PopupCurrentSize as DropDown_Close left it.
                if (bNeedRecalcPopupSize)
                {
                    #region вычисление размеров всплывающего списка
                    if (ds != null && ds.Tables.IndexOf(tTableDropDown) >= 0 && ds.Tables[tTableDropDown].Rows.Count > 0 && m_DropDown_view != null)
                    {
                        // Row height is measured from the first laid-out row. With no rows laid
                        // out, the previous height, zero at first, is kept and then raised to the
                        // minimum.
                        GridViewInfo gvinfo = m_DropDown_view.GetViewInfo() as GridViewInfo;
                        if (gvinfo.RowsInfo.Count > 0)
                        {
                            int row_height = gvinfo.RowsInfo[0].Bounds.Height;
                            m_DropDownHeight = row_height * (DropDown_Rows + (PopupShowHeader == true ? 1 : 0));
                        }
                    }
                    if (m_DropDownHeight < PopupMinSize.Height)
                    {
                        m_DropDownHeight = PopupMinSize.Height;
                    }
                    PopupCurrentSize = new Size(m_DropDownWidth, m_DropDownHeight + dropDownFormBorderHeight);
                    #endregion
                }
                bNeedRecalcPopupSize = false;

                // The grid is moved into the popup, whose MinimumSize is PopupMinSize.
                phf = new DropDownForm(m_DropDown_grid, corner_grip_img, close_img, PopupMinSize);
                phf.Bounds = GetDropDownBounds();

                // One timer is created on first use and afterwards only started and stopped.
                if (timer1 == null)
                {
                    timer1 = new Timer();
                    timer1.Interval = 100;
                    timer1.Tick += new EventHandler(timer1_Tick);
                }
                if (!timer1.Enabled)
                {
                    timer1.Start();
                }
                phf.FormClosed += new FormClosedEventHandler(dropDownForm_FormClosed);
                this.ParentForm.Move += new EventHandler(ParentForm_Move);

                drop_state = eDropState.Dropping;
                // An owned form stays above its owner; popup_owner_form, when set, replaces
                // ParentForm as that owner.
                if (this.popup_owner_form == null)
                {
                    phf.Owner = this.ParentForm;
                }
                else
                {
                    phf.Owner = this.popup_owner_form;
                }
                phf.Show();
                // Showing the popup takes the keyboard focus. Typing goes on in the text box.
                m_TextEditor.Focus();
                drop_state = eDropState.Dropped;
                Invalidate();

                // Focuses the row of the current value, so the list opens on it.
                GetDisplayText(ChosenValue);
            }
            catch (Exception ie)
            {
                MessageBox.Show(ie.Message);
            }
        }

        /// <summary>
        /// Clears the grid filter, keeps the popup's current size for the next opening and closes
        /// it; the FormClosed handler then disposes the form and sets Closed. With no popup it does
        /// nothing.
        /// </summary>
        private void DropDown_Close()
        {
            if (phf == null)
            {
                return;
            }
            m_DropDown_view.ClearColumnsFilter();
            PopupCurrentSize = new Size(phf.Width, phf.Height);

            drop_state = eDropState.Closing;
            // Close must run while phf is still set, because the FormClosed handler reads it.
            phf.Close();
            phf = null;
            if (timer1 != null)
            {
                if (timer1.Enabled)
                {
                    timer1.Stop();
                }
            }

        }
        #endregion
        
        #region GetDropDownBounds
        /// <summary>
        /// Returns a screen rectangle of PopupCurrentSize under the control's bottom-left corner,
        /// pulled into the working area of its screen. A 278 px popup whose top would be 900 on an
        /// area ending at 1040 is moved up to 762. It is shifted only when it fits, so a taller
        /// popup keeps its position.
        /// </summary>
        protected virtual Rectangle GetDropDownBounds()
        {
            Rectangle rect = new Rectangle(this.Parent.PointToScreen(new Point(this.Bounds.X, this.Bounds.Bottom)), new Size(
                PopupCurrentSize.Width,
                PopupCurrentSize.Height));
            Rectangle realScreen = Screen.GetWorkingArea(rect);
            if (rect.X < realScreen.X)
                rect.X = realScreen.X;
            if (rect.Y < realScreen.Y)
                rect.Y = realScreen.Y;
            if (rect.Right > realScreen.Right && realScreen.Width > rect.Width)
                rect.X = realScreen.Right - rect.Width;
            if (rect.Bottom > realScreen.Bottom && realScreen.Height > rect.Height)
                rect.Y = realScreen.Bottom - rect.Height;

            return rect;
        }
        #endregion

        #region Dispose(bool disposing)
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DravonixGridLookUpEdit));
            this.m_DropDownButton = new DevExpress.XtraEditors.SimpleButton();
            this.m_DropDown_grid = new DevExpress.XtraGrid.GridControl();
            this.m_DropDown_view = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn1 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn2 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.m_TextEditor = new DevExpress.XtraEditors.TextEdit();
            this.m_BrowseButton = new DevExpress.XtraEditors.SimpleButton();
            this.m_CloseButton = new DevExpress.XtraEditors.SimpleButton();
            this.m_ButtonPanel = new DevExpress.XtraEditors.PanelControl();
            this.m_PanelControl = new DevExpress.XtraEditors.PanelControl();
            ((System.ComponentModel.ISupportInitialize)(this.m_DropDown_grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_DropDown_view)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_TextEditor.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ButtonPanel)).BeginInit();
            this.m_ButtonPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_PanelControl)).BeginInit();
            this.m_PanelControl.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_DropDownButton
            // 
            this.m_DropDownButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_DropDownButton.Appearance.BackColor = System.Drawing.Color.White;
            this.m_DropDownButton.Appearance.Options.UseBackColor = true;
            this.m_DropDownButton.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_DropDownButton.Image = ((System.Drawing.Image)(resources.GetObject("m_DropDownButton.Image")));
            this.m_DropDownButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.m_DropDownButton.Location = new System.Drawing.Point(0, 0);
            this.m_DropDownButton.Name = "m_DropDownButton";
            this.m_DropDownButton.Size = new System.Drawing.Size(20, 20);
            this.m_DropDownButton.TabIndex = 7;
            this.m_DropDownButton.TabStop = false;
            this.m_DropDownButton.Click += new System.EventHandler(this.m_DropDownButton_Click);
            // 
            // m_DropDown_grid
            // 
            this.m_DropDown_grid.Location = new System.Drawing.Point(0, 24);
            this.m_DropDown_grid.MainView = this.m_DropDown_view;
            this.m_DropDown_grid.Name = "m_DropDown_grid";
            this.m_DropDown_grid.Size = new System.Drawing.Size(352, 200);
            this.m_DropDown_grid.TabIndex = 1;
            this.m_DropDown_grid.TabStop = false;
            this.m_DropDown_grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.m_DropDown_view});
            this.m_DropDown_grid.KeyDown += new System.Windows.Forms.KeyEventHandler(this.m_DropDown_view_KeyDown);
            this.m_DropDown_grid.MouseClick += new System.Windows.Forms.MouseEventHandler(this.m_DropDown_view_MouseDown);
            // 
            // m_DropDown_view
            // 
            this.m_DropDown_view.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn1,
            this.gridColumn2});
            this.m_DropDown_view.GridControl = this.m_DropDown_grid;
            this.m_DropDown_view.Name = "m_DropDown_view";
            this.m_DropDown_view.OptionsBehavior.AutoPopulateColumns = false;
            this.m_DropDown_view.OptionsBehavior.Editable = false;
            this.m_DropDown_view.OptionsFilter.AllowColumnMRUFilterList = false;
            this.m_DropDown_view.OptionsFilter.AllowFilterEditor = false;
            this.m_DropDown_view.OptionsFilter.AllowFilterIncrementalSearch = false;
            this.m_DropDown_view.OptionsFilter.AllowMRUFilterList = false;
            this.m_DropDown_view.OptionsFilter.AllowMultiSelectInCheckedFilterPopup = false;
            this.m_DropDown_view.OptionsView.ColumnAutoWidth = false;
            this.m_DropDown_view.OptionsView.ShowFilterPanelMode = DevExpress.XtraGrid.Views.Base.ShowFilterPanelMode.Never;
            this.m_DropDown_view.OptionsView.ShowGroupPanel = false;
            this.m_DropDown_view.OptionsView.ShowIndicator = false;
            this.m_DropDown_view.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.m_DropDown_view_CustomDrawCell);
            this.m_DropDown_view.RowStyle += new DevExpress.XtraGrid.Views.Grid.RowStyleEventHandler(this.m_DropDown_view_RowStyle);
            this.m_DropDown_view.MouseMove += new MouseEventHandler(this.m_DropDown_view_MouseMove);
            // 
            // gridColumn1
            // 
            this.gridColumn1.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumn1.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.gridColumn1.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gridColumn1.Caption = "id";
            this.gridColumn1.FieldName = "id";
            this.gridColumn1.Name = "gridColumn1";
            this.gridColumn1.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn1.OptionsColumn.AllowMove = false;
            this.gridColumn1.OptionsColumn.AllowShowHide = false;
            this.gridColumn1.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn1.OptionsFilter.AllowFilter = false;
            this.gridColumn1.Visible = true;
            this.gridColumn1.VisibleIndex = 0;
            this.gridColumn1.Width = 100;
            // 
            // gridColumn2
            // 
            this.gridColumn2.AppearanceHeader.Options.UseTextOptions = true;
            this.gridColumn2.AppearanceHeader.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.gridColumn2.AppearanceHeader.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.gridColumn2.Caption = "IdStr";
            this.gridColumn2.FieldName = "IdStr";
            this.gridColumn2.Name = "gridColumn2";
            this.gridColumn2.OptionsColumn.AllowMerge = DevExpress.Utils.DefaultBoolean.False;
            this.gridColumn2.OptionsColumn.AllowMove = false;
            this.gridColumn2.OptionsColumn.AllowShowHide = false;
            this.gridColumn2.OptionsFilter.AllowAutoFilter = false;
            this.gridColumn2.OptionsFilter.AllowFilter = false;
            this.gridColumn2.Visible = true;
            this.gridColumn2.VisibleIndex = 1;
            this.gridColumn2.Width = 200;
            // 
            // m_TextEditor
            // 
            this.m_TextEditor.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_TextEditor.Location = new System.Drawing.Point(2, 2);
            this.m_TextEditor.Name = "m_TextEditor";
            this.m_TextEditor.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_TextEditor.Size = new System.Drawing.Size(179, 18);
            this.m_TextEditor.TabIndex = 0;
            this.m_TextEditor.EditValueChanged += new System.EventHandler(this.m_TextEditor_EditValueChanged);
            this.m_TextEditor.Enter += new System.EventHandler(this.m_TextEditor_Enter);
            this.m_TextEditor.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TextEditor_KeyDown);
            this.m_TextEditor.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TextEdit_KeyUp);
            this.m_TextEditor.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_TextEditor_MouseUp);
            // 
            // m_BrowseButton
            // 
            this.m_BrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_BrowseButton.Appearance.BackColor = System.Drawing.Color.White;
            this.m_BrowseButton.Appearance.Options.UseBackColor = true;
            this.m_BrowseButton.Appearance.Options.UseTextOptions = true;
            this.m_BrowseButton.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.m_BrowseButton.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_BrowseButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.m_BrowseButton.Location = new System.Drawing.Point(21, 0);
            this.m_BrowseButton.Name = "m_BrowseButton";
            this.m_BrowseButton.Size = new System.Drawing.Size(20, 20);
            this.m_BrowseButton.TabIndex = 8;
            this.m_BrowseButton.TabStop = false;
            this.m_BrowseButton.Text = "...";
            this.m_BrowseButton.Click += new System.EventHandler(this.m_BrowseButton_Click);
            // 
            // m_CloseButton
            // 
            this.m_CloseButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.m_CloseButton.Appearance.BackColor = System.Drawing.Color.White;
            this.m_CloseButton.Appearance.Options.UseBackColor = true;
            this.m_CloseButton.ButtonStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_CloseButton.Image = ((System.Drawing.Image)(resources.GetObject("m_CloseButton.Image")));
            this.m_CloseButton.ImageLocation = DevExpress.XtraEditors.ImageLocation.MiddleCenter;
            this.m_CloseButton.Location = new System.Drawing.Point(42, 0);
            this.m_CloseButton.Name = "m_CloseButton";
            this.m_CloseButton.Size = new System.Drawing.Size(20, 20);
            this.m_CloseButton.TabIndex = 9;
            this.m_CloseButton.TabStop = false;
            this.m_CloseButton.Click += new System.EventHandler(this.m_CloseButton_Click);
            // 
            // m_ButtonPanel
            // 
            this.m_ButtonPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_ButtonPanel.Appearance.BackColor = System.Drawing.Color.White;
            this.m_ButtonPanel.Appearance.BorderColor = System.Drawing.Color.DarkGray;
            this.m_ButtonPanel.Appearance.Options.UseBackColor = true;
            this.m_ButtonPanel.Appearance.Options.UseBorderColor = true;
            this.m_ButtonPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_ButtonPanel.Controls.Add(this.m_CloseButton);
            this.m_ButtonPanel.Controls.Add(this.m_DropDownButton);
            this.m_ButtonPanel.Controls.Add(this.m_BrowseButton);
            this.m_ButtonPanel.Location = new System.Drawing.Point(181, 1);
            this.m_ButtonPanel.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Flat;
            this.m_ButtonPanel.LookAndFeel.UseDefaultLookAndFeel = false;
            this.m_ButtonPanel.Name = "m_ButtonPanel";
            this.m_ButtonPanel.Size = new System.Drawing.Size(62, 20);
            this.m_ButtonPanel.TabIndex = 1;
            // 
            // m_PanelControl
            // 
            this.m_PanelControl.Appearance.BackColor = System.Drawing.Color.White;
            this.m_PanelControl.Appearance.BorderColor = System.Drawing.Color.Silver;
            this.m_PanelControl.Appearance.Options.UseBackColor = true;
            this.m_PanelControl.Appearance.Options.UseBorderColor = true;
            this.m_PanelControl.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.Simple;
            this.m_PanelControl.Controls.Add(this.m_ButtonPanel);
            this.m_PanelControl.Controls.Add(this.m_TextEditor);
            this.m_PanelControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_PanelControl.Location = new System.Drawing.Point(0, 0);
            this.m_PanelControl.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Flat;
            this.m_PanelControl.LookAndFeel.UseDefaultLookAndFeel = false;
            this.m_PanelControl.Name = "m_PanelControl";
            this.m_PanelControl.Size = new System.Drawing.Size(244, 22);
            this.m_PanelControl.TabIndex = 0;
            // 
            // DravonixGridLookUpEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.DarkGray;
            this.Controls.Add(this.m_PanelControl);
            this.Controls.Add(this.m_DropDown_grid);
            this.Name = "DravonixGridLookUpEdit";
            this.Size = new System.Drawing.Size(244, 22);
            ((System.ComponentModel.ISupportInitialize)(this.m_DropDown_grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_DropDown_view)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_TextEditor.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ButtonPanel)).EndInit();
            this.m_ButtonPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_PanelControl)).EndInit();
            this.m_PanelControl.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion


        /// <summary>
        /// Colours CustomDrawCell uses for the focused row.
        /// </summary>
        private Color m_SelectedState_BackColor = Color.Blue;
        private Color m_SelectedState_ForeColor = Color.White;

        /// <summary>
        /// Row handles of the previous and current hover row, -1 before any hover.
        /// </summary>
        private int prevRow = -1;
        private int currRow = -1;
        /// <summary>
        /// Left-button state from the last timer poll, compared with the new one on each tick.
        /// </summary>
        private short vKey = 0;
        private short prevvKey = 0;
        /// <summary>
        /// Computed popup height without the toolbar, kept between openings.
        /// </summary>
        private int m_DropDownHeight;
        /// <summary>
        /// Caret position recorded by TextEditor_KeyDown for arrow keys and read by TextEdit_KeyUp.
        /// </summary>
        private int _TextEdit_SelectionStart = -1;
        /// <summary>
        /// Matches the 18 px height of the DropDownForm toolbar and is added to the computed
        /// height.
        /// </summary>
        private int dropDownFormBorderHeight = 18;
        /// <summary>
        /// True after Up or Down and false after any text change; lets Enter take a row even when
        /// IsChooseValueOnEnterKey is false.
        /// </summary>
        private bool needPerformFilteringFunction;
        /// <summary>
        /// Cleared after the first opening, so the height formula runs once per control.
        /// </summary>
        private bool bNeedRecalcPopupSize = true;


        #region DropDownForm itself
        internal sealed partial class DropDownForm : Form
        {
            /// <summary>
            /// The grid lent by the lookup control; OnClosing removes it again.
            /// </summary>
            private Control dropDownControl;
            private Panel toolbarPanel;
            private Panel grip;
            private Panel closeButton;
            private bool resizing;

            /// <summary>
            /// Builds a bottom-docked 18 px toolbar with a 16 px close panel at its left and a 16
            /// px resize grip at its right, then docks the given control to fill the rest.
            /// StartPosition Manual lets the Bounds set by the caller stand.
            /// </summary>
            public DropDownForm(Control control, Image cornergrip_img, Image close_img, Size minsize)
			{
                toolbarPanel = new Panel();
                {
                    toolbarPanel.Height = 18;
                    toolbarPanel.BorderStyle = BorderStyle.FixedSingle;
                    toolbarPanel.Name = "ToolbarPanel";
                    toolbarPanel.Parent = this;
                    toolbarPanel.Dock = DockStyle.Bottom;

                    // Initialize the Cornergrip placed on the bottom right.
                    grip = new Panel();
                    grip.Anchor = AnchorStyles.Top | AnchorStyles.Right;
                    grip.BackgroundImage = cornergrip_img;
                    grip.Cursor = Cursors.SizeNWSE;
                    grip.Name = "GripPanel";
                    grip.Width = 16;
                    grip.Height = 16;
                    grip.Parent = toolbarPanel;
                    grip.Top = 1;
                    // Starts right-aligned, and the Right anchor keeps it there as the toolbar
                    // widens.
                    grip.Left = toolbarPanel.Width - grip.Width - 1; //1 for border
                    grip.MouseDown += grip_MouseDown;
                    grip.MouseMove += grip_MouseMove;
                    grip.MouseUp += grip_MouseUp;
                    closeButton = new Panel();
                    closeButton.BackgroundImage = close_img;
                    closeButton.Cursor = Cursors.Hand;
                    closeButton.Location = new Point(1, 1);
                    closeButton.Name = "CloseButton";
                    closeButton.Size = new Size(16, 16);
                    closeButton.Parent = toolbarPanel;
                    closeButton.Click += CloseButton_Click;
                }
                dropDownControl = control;

                FormBorderStyle = FormBorderStyle.None;
				dropDownControl.Location = new Point(0,0);
				this.Controls.Add(dropDownControl);
				// BringToFront before Dock makes the control dock last, so Fill takes only the
				// area the toolbar leaves.
				dropDownControl.BringToFront();
				dropDownControl.Dock = DockStyle.Fill;

				StartPosition = FormStartPosition.Manual;
				ShowInTaskbar = false;
                this.MinimumSize = minsize;
			}
            /// <summary>
            /// Removing the grid first keeps it alive for the next popup, since disposing a form
            /// disposes its child controls. Owner.Select then moves activation back to the owner.
            /// </summary>
            protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
            {
                foreach (Control c in this.Controls)
                {
                    if (c == dropDownControl)
                    {
                        this.Controls.Remove(dropDownControl);
                        break;
                    }
                }
                Owner.Select();
                base.OnClosing(e);
            }

            protected override void OnShown(EventArgs e)
            {
                // A 2 px strip spanning the form inside a 1 px margin is laid over the line
                // between grid and toolbar, one pixel above the toolbar's top.
                Panel p = new Panel(){
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                    Width = this.Width - 1 * 2,
                    Height = 2,
                    Parent = this,
                    Left = 1,
                    Top = toolbarPanel.Top-1
                };
                p.BringToFront();
                // Focus goes back to the owner form, and DropDown_Open hands it to the text box, so
                // typing continues there while the popup is visible.
                Owner.Activate();
                base.OnShown(e);
            }

        }
        #endregion


#region переменные-константы
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Polls the mouse every 100 ms while the popup is open; created in DropDown_Open.
        /// </summary>
        private Timer timer1 = null;
        /// <summary>
        /// Images for the popup's close panel and resize grip, loaded on the first opening.
        /// </summary>
        public Image corner_grip_img, close_img;

        DevExpress.XtraEditors.SimpleButton m_DropDownButton;
        DevExpress.XtraGrid.Columns.GridColumn gridColumn1;
        DevExpress.XtraGrid.Columns.GridColumn gridColumn2;
        DevExpress.XtraEditors.TextEdit m_TextEditor;
        DevExpress.XtraEditors.SimpleButton m_BrowseButton;
        DevExpress.XtraEditors.SimpleButton m_CloseButton;
        DevExpress.XtraEditors.PanelControl m_ButtonPanel;
        DevExpress.XtraEditors.PanelControl m_PanelControl;
        DevExpress.XtraGrid.GridControl m_DropDown_grid;
        DevExpress.XtraGrid.Views.Grid.GridView m_DropDown_view;
        
#endregion
        
        /// <summary>
        /// Off while code writes the editor text, so m_TextEditor_EditValueChanged returns before
        /// filtering or raising events.
        /// </summary>
        private bool m_allow_performing_func = true;
        /// <summary>
        /// Public so callers can read the popup state; every handler here branches on it.
        /// </summary>
        public eDropState drop_state = eDropState.Closed;
        /// <summary>
        /// The open popup, or null; DropDown_Open returns early while it is set.
        /// </summary>
        private DropDownForm phf = null;
        /// <summary>
        /// Owner for the popup when not null; otherwise ParentForm is used.
        /// </summary>
        public Form popup_owner_form = null;
    }


}
