/*
 * A DevExpress lookup editor that picks one row by its id from a table filled by an SQL query.
 * Setting _sSQL loads the rows into Data, and _sViewValue then builds the popup columns from them.
 * Setting _choosed_id moves the selection and raises _valuechanged with the chosen row's values.
 * The plus button opens a module through FormPlugin.ShowModule, which may report a new id and a
 * data change, and the delete button clears the choice. canChange guards EditValue writes made
 * from code, so that EditValueChanged does not feed them back into _choosed_id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using System.Windows.Forms;
using System.Data;
using DevExpress.Utils;

namespace PluginInterface
{
    public class _btnEdit : LookUpEdit
    {
        /// <summary>
        /// Name of the one table in Data that holds the lookup rows; the binding and every lookup
        /// use it.
        /// </summary>
        const string DS_NAME = "DT_LOOKUP";

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit repositoryItemLookUpEdit1;

        /// <summary>
        /// Backing fields: an empty SQL string means nothing is loaded, and -1 means no row is
        /// chosen.
        /// </summary>
        private string _sSQLs = "";
        private string _moduleNames = "";
        private string _sViewValues = "";
        private int _choosed_ids = -1;
        private int _user_ids = -1;

        #region delegate and events

        /// <summary>
        /// Raised just before the plus button opens the module.
        /// </summary>
        public delegate void topmost();
        private topmost _topmost_handler;
        public event topmost _topmost { add { _topmost_handler += value; } remove { _topmost_handler -= value; } }
        /// <summary>
        /// Receives the chosen row's values in column order, or null when the choice is cleared or
        /// no table is loaded.
        /// </summary>
        public delegate void valuechanged(object[] param);
        private valuechanged _valuechanged_handler;
        public event valuechanged _valuechanged { add { _valuechanged_handler += value; } remove { _valuechanged_handler -= value; } }

        /// <summary>
        /// Raised after the module reports changed data and the rows have been reloaded.
        /// </summary>
        public delegate void dbchange();
        private dbchange _dbchange_handler;
        public event dbchange _dbchange { add { _dbchange_handler += value; } remove { _dbchange_handler -= value; } }


        #endregion

        #region public properties
        /// <summary>
        /// Holds the DT_LOOKUP table; LoadData and SetWithoutLoad clear it before they refill it.
        /// </summary>
        public DataSet Data = new DataSet();

        public string _sSQL
        {
            get { return _sSQLs; }
            // Setting the query reloads the rows at once, so set it before _sViewValue, which
            // checks fields and types against the loaded table.
            set { _sSQLs = value; LoadData(); }
        }

        public string _moduleName
        {
            get { return _moduleNames; }
            set { _moduleNames = value; }
        }

        /// <summary>
        /// Column spec: entries are split on ';', or on ',' when no ';' is present, and each entry
        /// is field|width|caption|format. For "code|80|Code;name|200|Name" both columns get
        /// captions and the header is shown, the popup is 280 wide, and code becomes the display
        /// member. Nothing happens while _sSQL is empty.
        /// </summary>
        public string _sViewValue
        {
            get { return _sViewValues; }
            set
            {
                _sViewValues = value;
                if (_sSQLs != string.Empty)
                {
                    LookUpColumnInfo lc;
                    string[] ss;
                    string[] _views;

                    LookUpColumnInfo _lc;

                    string sDisplayMem = string.Empty;

                    if (_sViewValues.Split(';').Length > 1)
                    {
                        _views = _sViewValues.Split(';');
                    }
                    else
                    {
                        _views = _sViewValues.Split(',');
                    }

                    Properties.Columns.Clear();

                    int width_search = 0;
                    bool is_head_visible = false;
                    for (int r = 0; r < _views.Length; r++)
                    {
                        // The first entry's field becomes the display member even when the check
                        // below skips that entry.
                        ss = _views[r].Trim().Split('|');
                        if (r == 0)
                        {
                            sDisplayMem = ss[0].Trim();
                        }

                        // A field missing from a loaded table is skipped; when no table is loaded,
                        // every field is kept.
                        if ((!Data.Tables.IndexOf(DS_NAME).Equals(-1) && Data.Tables[DS_NAME].Columns.IndexOf(ss[0].Trim()).Equals(-1)))
                        {
                            continue;
                        }
                        lc = new LookUpColumnInfo();
                        lc.FieldName = ss[0].Trim();
                        lc.Visible = true;
                        Properties.Columns.Add(lc);

                        if (ss.Length > 1)
                        {
                            // A non-numeric width makes Convert.ToInt32 throw; the widths add up
                            // to the popup width.
                            lc.Width = Convert.ToInt32(ss[1]);
                            width_search += Convert.ToInt32(ss[1]);
                        }

                        if (ss.Length > 2)
                        {
                            lc.Caption = ss[2].Trim();
                            is_head_visible = true;
                        }

                        // A fourth part sets a custom, right-aligned format; without it, the
                        // column's data type chooses the format.
                        if (ss.Length > 3)
                        {
                            lc.FormatString = ss[3].Trim();
                            lc.FormatType = FormatType.Custom;
                            lc.Alignment = DevExpress.Utils.HorzAlignment.Far;
                        }
                        else if (!Data.Tables.IndexOf(DS_NAME).Equals(-1))
                        {
                            Type tp = Data.Tables[DS_NAME].Columns[ss[0].Trim()].DataType;
                            // Int32, Double, decimal and float columns show as N2, right aligned,
                            // and DateTime columns show as dd-MM-yyyy.
                            if (tp == typeof(Int32) || tp == typeof(Double) || tp == typeof(decimal) || tp == typeof(float))
                            {
                                lc.FormatString = "N2";
                                lc.FormatType = FormatType.Numeric;
                                lc.Alignment = DevExpress.Utils.HorzAlignment.Far;
                            }
                            if (tp == typeof(DateTime))
                            {
                                lc.FormatString = "dd-MM-yyyy";
                                lc.FormatType = FormatType.DateTime;

                            }
                        }

                        
                    }
                    // Each collected column is hidden and a visible copy with the same settings is
                    // appended, so the list ends with the visible copies after the hidden
                    // originals.
                    int column_count = Properties.Columns.Count;
                    for (int i = 0; i < column_count; i++)
                    {
                        Properties.Columns[i].Visible = false;
                    }
                    for (int i = 0; i < column_count; i++)
                    {
                        _lc = Properties.Columns[i];
                        Properties.Columns.Add(new LookUpColumnInfo(_lc.FieldName, _lc.Caption, _lc.Width, _lc.FormatType, _lc.FormatString, true, _lc.Alignment));
                    }

                    // When no widths are given, the popup falls back to a width of 200.
                    Properties.PopupWidth = width_search == 0 ? (width_search = 200) : width_search;
                    Properties.DisplayMember = sDisplayMem;
                    if (is_head_visible) Properties.ShowHeader = true;

                }

            }
        }

        /// <summary>
        /// False while code writes EditValue, so _btnEdit_EditValueChanged ignores those writes
        /// instead of calling the _choosed_id setter again.
        /// </summary>
        private bool canChange = true;
        public int _choosed_id
        {
            get { return _choosed_ids; }
            set
            {
                // EditValue is cleared first, so a failed lookup leaves the editor empty.
                _choosed_ids = value;
                canChange = false;
                this.EditValue = null;
                canChange = true;
                this.ToolTip = string.Empty;
                if (_choosed_ids == -1)
                {
                    if (_valuechanged_handler != null) _valuechanged_handler(null);

                }
                else
                {
                    // With no query set, the id is kept, but no event is raised and nothing is
                    // shown.
                    if (_sSQLs == string.Empty)
                    {
                        return;
                    }

                    if (Data.Tables.IndexOf(DS_NAME) < 0)
                    {
                        _choosed_ids = -1;
                        if (_valuechanged_handler != null) _valuechanged_handler(null);
                        return;
                    }

                    object[] val = new object[Data.Tables[DS_NAME].Columns.Count];
                    // The table needs an id column, matching ValueMember. Setting 7 filters "id =
                    // 7"; a found row sets EditValue to 7, the tooltip to the shown text, and val
                    // to that row's values.
                    DataRow[] rows = Data.Tables[DS_NAME].Select("id = " + _choosed_ids.ToString());
                    if (rows.Length > 0)
                    {
                        canChange = false;
                        this.EditValue = _choosed_ids;
                        canChange = true;
                        this.ToolTip = this.Text;
                        for (int i = 0; i < rows[0].ItemArray.Length; i++)
                        {
                            val[i] = rows[0].ItemArray[i];
                        }
                    }
                    else
                    {
                        // An id with no matching row resets to -1, yet subscribers still get val:
                        // an array of nulls sized to the column count.
                        _choosed_ids = -1;
                    }

                    if (_valuechanged_handler != null) _valuechanged_handler(val);
                }
            }
        }

        public int _user_id
        {
            get { return _user_ids; }
            set { _user_ids = value; }
        }

        /// <summary>
        /// Turns on the digit-key rewriting done by the key handlers.
        /// </summary>
        bool isForBarcode = false;
        public bool IsForBarcode
        {
            get { return isForBarcode; }
            set { isForBarcode = value; }
        }
        #endregion

        /// <summary>
        /// Adds the combo, plus and delete buttons in that order; the popup opens on double click,
        /// and rows match on the id column.
        /// </summary>
        public _btnEdit()
        {                        
            InitializeComponent();

            EditorButton ed = new EditorButton(ButtonPredefines.Plus);
            Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo), ed, new EditorButton(ButtonPredefines.Delete)
            });

            Properties.AutoSearchColumnIndex = 0;
            Properties.HideSelection = true;
            Properties.SearchMode = SearchMode.AutoFilter;
            Properties.TextEditStyle = TextEditStyles.HideTextEditor;
            Properties.NullText = string.Empty;
            Properties.ShowHeader = false;
            Properties.ShowDropDown = ShowDropDown.DoubleClick;
            ToolTipIconType = ToolTipIconType.WindLogo;
            Properties.ValueMember = "id";

            this.ButtonClick += new ButtonPressedEventHandler(_btnEdit_ButtonClick);

            this.EditValueChanged += new EventHandler(_btnEdit_EditValueChanged);
            this.EnabledChanged += new EventHandler(_btnEdit_EnabledChanged);
            this.KeyDown += new KeyEventHandler(_btnEdit_KeyDown);
            this.KeyPress += new KeyPressEventHandler(_btnEdit_KeyPress);
        }

        /// <summary>
        /// Key code from the last KeyDown in barcode mode, read by KeyPress; it starts as
        /// Keys.None.
        /// </summary>
        private Keys character_input = new Keys();
        /// <summary>
        /// In barcode mode the key code recorded by KeyDown replaces the typed char for top-row
        /// digit keys, Keys.D0 to D9, so for example Shift+D1 still yields '1'.
        /// </summary>
        void _btnEdit_KeyPress(object sender, KeyPressEventArgs e)
        {
            if(!isForBarcode) return;
            if (character_input >= Keys.D0 && character_input <= Keys.D9)
            {
                switch (character_input)
                {
                    case Keys.D0:
                        e.KeyChar = '0'; break;
                    case Keys.D1:
                        e.KeyChar = '1'; break;
                    case Keys.D2:
                        e.KeyChar = '2'; break;
                    case Keys.D3:
                        e.KeyChar = '3'; break;
                    case Keys.D4:
                        e.KeyChar = '4'; break;
                    case Keys.D5:
                        e.KeyChar = '5'; break;
                    case Keys.D6:
                        e.KeyChar = '6'; break;
                    case Keys.D7:
                        e.KeyChar = '7'; break;
                    case Keys.D8:
                        e.KeyChar = '8'; break;
                    case Keys.D9:
                        e.KeyChar = '9'; break;
                }
            }
        }
        /// <summary>
        /// KeyDown runs before KeyPress for the same key, so the code stored here is the one
        /// KeyPress checks.
        /// </summary>
        void _btnEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (!isForBarcode) return;
            character_input = e.KeyCode;
        }

        /// <summary>
        /// Keeps every button's enabled state equal to the editor's.
        /// </summary>
        void _btnEdit_EnabledChanged(object sender, EventArgs e)
        {
            for (int i = 0; i < Properties.Buttons.Count; i++)
            {
                Properties.Buttons[i].Enabled = this.Enabled;
            }
        }

        void _btnEdit_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            // A read-only or disabled editor ignores all buttons.
            if (Properties.ReadOnly || !Enabled) return;
            if (e.Button.Kind == ButtonPredefines.Delete)
            {
                // Going through the setter clears EditValue and raises _valuechanged with null.
                _choosed_id = -1;
                return;
            }

            if (e.Button.Kind == ButtonPredefines.Plus)
            {
                // The module gets the current id and the user id; its resultList is read as the
                // new id at index 0 and a data-changed flag at index 1.
                object[] param = new object[] { _choosed_id, _user_id };
                if(_topmost_handler != null) _topmost_handler();
                object[] res = FormPlugin.ShowModule(_moduleName, param).resultList;

                if (res == null)
                {
                    MessageBox.Show(global::PluginInterface.Properties.Resources.Tidak_bisa_mengambil_type_maintenance + ":\n" + _moduleName, global::PluginInterface.Properties.Resources.Peringatan, MessageBoxButtons.OK, MessageBoxIcon.Information); 
                    return;
                }

                int old = _choosed_id;
                // A true flag reloads the rows before the id is set, so a row the module added can
                // be found.
                if (res.Length > 1 && !FormPlugin.NULL.Contains(res[1]) && Convert.ToBoolean(res[1]))
                {
                    LoadData();
                    if (_dbchange_handler != null) _dbchange_handler();
                }

                // An id above -1 selects that row. Otherwise the old id is set again, which reruns
                // the lookup and becomes -1 if the reload removed its row.
                if (res.Length > 0 && !FormPlugin.NULL.Contains(res[0]) && Convert.ToInt32(res[0]) > -1)
                {
                    _choosed_id = Convert.ToInt32(res[0]);
                }
                else
                {
                    _choosed_id = old;
                }
            }
        }

        /// <summary>
        /// Handles EditValue changes not made by this class's code. A numeric value that
        /// FormPlugin.NULL does not contain becomes the chosen id; anything else clears it.
        /// </summary>
        void _btnEdit_EditValueChanged(object sender, EventArgs e)
        {
            if (!canChange) return;
            if (!FormPlugin.NULL.Contains(this.EditValue) && FormPlugin.MiniFunc.IsNumeric(this.EditValue.ToString()))
            {
                _choosed_id = Convert.ToInt32(this.EditValue);
            }
            else
            {
                _choosed_id = -1;
            }
        }

        /// <summary>
        /// Reads one field of the chosen row; returns null when no row matches the id or the field
        /// is not a column.
        /// </summary>
        public object _GetColumnValue(string field_name)
        {
            object obj = null;
            DataRow[] rows = Data.Tables[DS_NAME].Select("id = " + _choosed_ids.ToString());
            if (rows.Length > 0 && Data.Tables[DS_NAME].Columns.IndexOf(field_name) >= 0)
            {
                obj = rows[0][field_name];
            }
            return obj;
        }

        /// <summary>
        /// Clears the binding and all tables first, so an empty query or a failed fill leaves no
        /// rows; the chosen id is not changed here.
        /// </summary>
        public void LoadData()
        {
            Properties.DataSource = null;
            Data.Tables.Clear();
            if (_sSQLs != null && _sSQLs != string.Empty)
            {
                if (FormPlugin.DBRes.Fill(Data, _sSQLs, DS_NAME))
                {
                    Properties.DataSource = Data.Tables[DS_NAME];

                }
            }
        }
        /// <summary>
        /// Binds a copy of otherTable as DT_LOOKUP and stores sql_str without running it, because
        /// the field is set instead of the _sSQL property.
        /// </summary>
        public void SetWithoutLoad(DataTable otherTable, string sql_str)
        {
            int _undo = _choosed_ids;
            Properties.DataSource = null;
            Data.Tables.Clear();
            Data.Tables.Add(otherTable.Copy());
            Data.Tables[0].TableName = DS_NAME;
            Properties.DataSource = Data.Tables[DS_NAME];
            _sSQLs = sql_str;
            // A kept id is reapplied to the new rows, or cleared if its row is gone; canChange is
            // false, so _valuechanged is not raised either way.
            if (_undo != -1)
            {
                canChange = false;
                if (Data.Tables[DS_NAME].Select("id = " + _undo.ToString()).Length > 0)
                {
                    this.EditValue = _undo;
                }
                else
                {
                    this.EditValue = DBNull.Value;
                    _choosed_ids = -1;
                    this.ToolTip = string.Empty;
                }
                canChange = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.repositoryItemLookUpEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemLookUpEdit1)).BeginInit();
            this.SuspendLayout();
            this.repositoryItemLookUpEdit1.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            this.repositoryItemLookUpEdit1.Name = "repositoryItem1";
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemLookUpEdit1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
