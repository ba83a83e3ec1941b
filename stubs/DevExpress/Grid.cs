// Stand-in for DevExpress.XtraGrid: GridControl is a DataGridView in virtual mode; GridView is
// the component that holds its columns, the rows it shows (a DataView over the DataSource, with
// the active filter), the focused row, and raises the drawing and mouse events.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraPrinting;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView, IPrintable
    {
        public const int InvalidRowHandle = int.MinValue;

        private object dataSource;
        private BaseView mainView;

        public GridControl()
        {
            VirtualMode = true;
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            // The grid is always read-only in this stub, whatever OptionsBehavior.Editable holds;
            // a DevExpress view is editable by default.
            ReadOnly = true;
            MultiSelect = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            BackgroundColor = SystemColors.Window;
            ViewCollection = new ViewRepositoryCollection();
        }

        /// <summary>A DataTable or DataView whose rows the main view shows.</summary>
        public new object DataSource
        {
            get { return dataSource; }
            set
            {
                // Only a DataTable, or a DataView taken as its whole table without its own filter
                // or sort, shows rows here; DevExpress also binds lists and other IList sources.
                dataSource = value;
                (mainView as ColumnView)?.Bind();
            }
        }

        public BaseView MainView
        {
            get { return mainView; }
            set
            {
                mainView = value;
                if (value != null) value.GridControl = this;
            }
        }

        public ViewRepositoryCollection ViewCollection { get; }

        private ColumnView View { get { return mainView as ColumnView; } }

        /// <summary>The main view's visible columns and the rows it shows, as values and as texts.</summary>
        public void CreateDetail(Document document)
        {
            View?.CreateDetail(document);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            View?.Bind();
        }

        protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            base.OnCellValueNeeded(e);
            if (View != null) e.Value = View.GetDisplayText(e.RowIndex, (GridColumn)Columns[e.ColumnIndex].Tag);
        }

        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && View != null) View.PaintCell(e, (GridColumn)Columns[e.ColumnIndex].Tag);
        }

        protected override void OnCurrentCellChanged(EventArgs e)
        {
            base.OnCurrentCellChanged(e);
            if (CurrentCell != null && View != null) View.FocusFromGrid(CurrentCell.RowIndex);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            mainView?.RaiseMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            mainView?.RaiseMouseMove(e);
        }

        /// <summary>Enter reaches KeyDown instead of moving to the next row.</summary>
        protected override bool ProcessDialogKey(Keys keyData)
        {
            if ((keyData & Keys.KeyCode) == Keys.Enter)
            {
                OnKeyDown(new KeyEventArgs(keyData));
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }

        /// <summary>OnKeyDown has raised KeyDown for Enter already; the grid does not move on.</summary>
        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            return e.KeyCode == Keys.Enter || base.ProcessDataGridViewKey(e);
        }
    }

    public class ViewRepositoryCollection
    {
        private readonly List<BaseView> views = new List<BaseView>();

        public void AddRange(BaseView[] items) { views.AddRange(items); }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>
    /// These column and filter options are only stored; nothing in this stub applies them.
    /// </summary>
    public class OptionsColumn
    {
        public DefaultBoolean AllowMerge { get; set; } = DefaultBoolean.Default;
        public bool AllowMove { get; set; } = true;
        public bool AllowShowHide { get; set; } = true;
    }

    public class OptionsColumnFilter
    {
        public bool AllowAutoFilter { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
    }

    public class GridColumn
    {
        public string Name { get; set; } = string.Empty;
        public string FieldName { get; set; } = string.Empty;
        public string Caption { get; set; } = string.Empty;
        public int Width { get; set; } = 75;
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; } = -1;
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject();
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();

        /// <summary>The header text: the caption, or the field name when there is none.</summary>
        public string GetCaption()
        {
            return Caption.Length > 0 ? Caption : FieldName;
        }
    }

    public class GridColumnCollection : ChangeNotifyingCollection<GridColumn>
    {
        public GridColumn ColumnByFieldName(string fieldName)
        {
            return this.FirstOrDefault(c => c.FieldName == fieldName);
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowFilterPanelMode { Default, ShowAlways, Never }

    public class RowCellCustomDrawEventArgs : EventArgs
    {
        public RowCellCustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, int rowHandle, GridColumn column, string displayText)
        {
            Cache = cache;
            Bounds = bounds;
            Appearance = appearance;
            RowHandle = rowHandle;
            Column = column;
            DisplayText = displayText;
        }

        public GraphicsCache Cache { get; }
        public Rectangle Bounds { get; }
        public AppearanceObject Appearance { get; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public string DisplayText { get; }
        public bool Handled { get; set; }
    }

    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

    public class ViewFilter
    {
        private readonly ColumnView view;

        internal ViewFilter(ColumnView view)
        {
            this.view = view;
        }

        public void Clear()
        {
            view.ActiveFilterString = string.Empty;
        }
    }

    public class OptionsBehavior
    {
        public bool AutoPopulateColumns { get; set; } = true;
        public bool Editable { get; set; } = true;
    }

    public class OptionsFilter
    {
        public bool AllowColumnMRUFilterList { get; set; } = true;
        public bool AllowFilterEditor { get; set; } = true;
        public bool AllowFilterIncrementalSearch { get; set; } = true;
        public bool AllowMRUFilterList { get; set; } = true;
        public bool AllowMultiSelectInCheckedFilterPopup { get; set; } = true;
    }

    public class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; } = string.Empty;
        public GridControl GridControl { get; set; }

        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseMove;

        internal void RaiseMouseDown(MouseEventArgs e)
        {
            MouseDown?.Invoke(this, e);
        }

        internal void RaiseMouseMove(MouseEventArgs e)
        {
            MouseMove?.Invoke(this, e);
        }

        public void BeginInit() { }
        public virtual void EndInit() { }
    }

    public class ColumnView : BaseView
    {
        private string activeFilterString = string.Empty;
        private DataView rows;
        private int focusedRowHandle = GridControl.InvalidRowHandle;
        private bool focusing;

        public ColumnView()
        {
            ActiveFilter = new ViewFilter(this);
            Columns.CollectionChanged += (s, e) => Bind();
        }

        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public OptionsBehavior OptionsBehavior { get; } = new OptionsBehavior();
        public OptionsFilter OptionsFilter { get; } = new OptionsFilter();
        public ViewFilter ActiveFilter { get; }

        public event RowCellCustomDrawEventHandler CustomDrawCell;

        /// <summary>The visible columns in their VisibleIndex order.</summary>
        public List<GridColumn> VisibleColumns
        {
            get { return Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList(); }
        }

        public override void EndInit()
        {
            Bind();
        }

        /// <summary>Rebuilds the rows from the grid's DataSource and the grid's columns from Columns.</summary>
        internal virtual void Bind()
        {
            DataTable table = GridControl?.DataSource as DataTable ?? (GridControl?.DataSource as DataView)?.Table;
            rows = table == null ? null : new DataView(table);
            ApplyFilter(null);
            if (GridControl == null) return;
            GridControl.Columns.Clear();
            // Grid columns come only from Columns, so a view with none shows no rows at all,
            // whereas DevExpress creates a column for each field when AutoPopulateColumns is on.
            foreach (GridColumn column in VisibleColumns)
            {
                // Headers never sort rows in this stub; a DevExpress grid sorts when a header is
                // clicked.
                DataGridViewTextBoxColumn gridColumn = new DataGridViewTextBoxColumn
                {
                    Name = column.FieldName,
                    HeaderText = column.GetCaption(),
                    Width = Math.Max(column.Width, 5),
                    Tag = column,
                    SortMode = DataGridViewColumnSortMode.NotSortable
                };
                if (column.AppearanceHeader.TextOptions.HAlignment == HorzAlignment.Center) gridColumn.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                if (column.AppearanceHeader.TextOptions.WordWrap == WordWrap.Wrap) gridColumn.HeaderCell.Style.WrapMode = DataGridViewTriState.True;
                GridControl.Columns.Add(gridColumn);
            }
            ShowRows();
        }

        internal virtual void ShowRows()
        {
            if (GridControl == null || GridControl.Columns.Count == 0) return;
            GridControl.RowCount = RowCount;
            GridControl.Invalidate();
            ShowFocus();
        }

        /// <summary>Applies the filter; the focus stays on its row when that row still shows, else goes to the first row.</summary>
        private void ApplyFilter(DataRow keepFocusOn)
        {
            if (rows == null)
            {
                focusedRowHandle = GridControl.InvalidRowHandle;
                return;
            }
            // The criteria become a DataView RowFilter, so only what RowFilter syntax accepts once
            // '+'-joined literals are merged will filter rows, while DevExpress parses its own
            // criteria language. For example, name like '%'+'ab'+'%' is read literal by literal
            // into %ab% and comes out as name like '%ab%'.
            rows.RowFilter = FilterCriteria.ToRowFilter(activeFilterString);
            int handle = keepFocusOn == null ? -1 : IndexOf(keepFocusOn);
            focusedRowHandle = handle >= 0 ? handle : (rows.Count > 0 ? 0 : GridControl.InvalidRowHandle);
        }

        private int IndexOf(DataRow row)
        {
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i].Row == row) return i;
            }
            return GridControl.InvalidRowHandle;
        }

        public int FocusedRowHandle
        {
            get { return focusedRowHandle; }
            set
            {
                if (!IsDataRow(value)) return;
                focusedRowHandle = value;
                ShowFocus();
            }
        }

        private void ShowFocus()
        {
            GridControl grid = GridControl;
            if (grid == null || !grid.IsHandleCreated || focusing || grid.Columns.Count == 0) return;
            focusing = true;
            try
            {
                if (IsDataRow(focusedRowHandle) && focusedRowHandle < grid.RowCount) grid.CurrentCell = grid.Rows[focusedRowHandle].Cells[0];
                grid.Invalidate();
            }
            finally
            {
                focusing = false;
            }
        }

        internal void FocusFromGrid(int rowIndex)
        {
            if (focusing || !IsDataRow(rowIndex)) return;
            focusedRowHandle = rowIndex;
            GridControl?.Invalidate();
        }

        public int RowCount { get { return rows == null ? 0 : rows.Count; } }

        /// <summary>
        /// The criteria the rows are filtered by, in the form "field like '%'+'text'+'%'" with
        /// conditions joined by "or"; empty shows every row.
        /// </summary>
        public string ActiveFilterString
        {
            get { return activeFilterString; }
            set
            {
                activeFilterString = value ?? string.Empty;
                ApplyFilter(GetFocusedDataRow());
                ShowRows();
            }
        }

        public void ClearColumnsFilter()
        {
            ActiveFilterString = string.Empty;
        }

        /// <summary>The handle of the row at dataSourceIndex in the table, or InvalidRowHandle when it does not show.</summary>
        public int GetRowHandle(int dataSourceIndex)
        {
            if (rows == null || dataSourceIndex < 0 || dataSourceIndex >= rows.Table.Rows.Count) return GridControl.InvalidRowHandle;
            return IndexOf(rows.Table.Rows[dataSourceIndex]);
        }

        public bool IsDataRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < RowCount;
        }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            if (!IsDataRow(rowHandle) || !rows.Table.Columns.Contains(fieldName)) return null;
            return rows[rowHandle][fieldName];
        }

        public DataRow GetFocusedDataRow()
        {
            return IsDataRow(focusedRowHandle) ? rows[focusedRowHandle].Row : null;
        }

        internal string GetDisplayText(int rowHandle, GridColumn column)
        {
            return column == null ? string.Empty : column.DisplayFormat.GetDisplayText(GetRowCellValue(rowHandle, column.FieldName));
        }

        internal void CreateDetail(Document document)
        {
            List<GridColumn> columns = VisibleColumns;
            document.Columns.AddRange(columns.Select(c => c.GetCaption()));
            for (int handle = 0; handle < RowCount; handle++)
            {
                document.Rows.Add(columns.Select(c => GetRowCellValue(handle, c.FieldName)).ToArray());
                document.RowTexts.Add(columns.Select(c => GetDisplayText(handle, c)).ToArray());
            }
        }

        public void RefreshRow(int rowHandle)
        {
            if (GridControl != null && rowHandle >= 0 && rowHandle < GridControl.RowCount) GridControl.InvalidateRow(rowHandle);
        }

        /// <summary>
        /// Paints a cell: the focused row in the selection colours, then RowStyle and CustomDrawCell
        /// may change the appearance or draw the cell themselves.
        /// </summary>
        internal void PaintCell(DataGridViewCellPaintingEventArgs e, GridColumn column)
        {
            bool focused = e.RowIndex == focusedRowHandle;
            AppearanceObject appearance = new AppearanceObject
            {
                BackColor = focused ? SystemColors.Highlight : SystemColors.Window,
                ForeColor = focused ? SystemColors.HighlightText : SystemColors.WindowText,
                Font = e.CellStyle.Font
            };
            OnRowStyle(e.RowIndex, appearance);
            GraphicsCache cache = new GraphicsCache(e.Graphics);
            string text = Convert.ToString(e.FormattedValue);
            RowCellCustomDrawEventArgs args = new RowCellCustomDrawEventArgs(cache, e.CellBounds, appearance, e.RowIndex, column, text);
            CustomDrawCell?.Invoke(this, args);
            if (!args.Handled)
            {
                appearance.FillRectangle(cache, e.CellBounds);
                TextRenderer.DrawText(e.Graphics, text, appearance.Font ?? SystemFonts.DefaultFont, e.CellBounds, appearance.ForeColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine);
            }
            using (Pen pen = new Pen(SystemColors.ControlLight))
            {
                e.Graphics.DrawLine(pen, e.CellBounds.Left, e.CellBounds.Bottom - 1, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
                e.Graphics.DrawLine(pen, e.CellBounds.Right - 1, e.CellBounds.Top, e.CellBounds.Right - 1, e.CellBounds.Bottom - 1);
            }
            e.Handled = true;
        }

        protected virtual void OnRowStyle(int rowHandle, AppearanceObject appearance)
        {
        }
    }

    /// <summary>
    /// Reads the criteria a view is filtered by into a DataView RowFilter: string literals joined
    /// with '+' are one literal there.
    /// </summary>
    internal static class FilterCriteria
    {
        public static string ToRowFilter(string criteria)
        {
            StringBuilder result = new StringBuilder();
            int i = 0;
            while (i < criteria.Length)
            {
                if (criteria[i] != '\'')
                {
                    result.Append(criteria[i++]);
                    continue;
                }
                StringBuilder literal = new StringBuilder();
                while (true)
                {
                    i = ReadLiteral(criteria, i, literal);
                    int next = i;
                    while (next < criteria.Length && char.IsWhiteSpace(criteria[next])) next++;
                    if (next >= criteria.Length || criteria[next] != '+') break;
                    next++;
                    while (next < criteria.Length && char.IsWhiteSpace(criteria[next])) next++;
                    if (next >= criteria.Length || criteria[next] != '\'') break;
                    i = next;
                }
                result.Append('\'').Append(literal.ToString().Replace("'", "''")).Append('\'');
            }
            return result.ToString();
        }

        /// <summary>Reads the quoted literal starting at start into literal; returns the index after it.</summary>
        private static int ReadLiteral(string text, int start, StringBuilder literal)
        {
            int i = start + 1;
            while (i < text.Length)
            {
                if (text[i] == '\'')
                {
                    if (i + 1 < text.Length && text[i + 1] == '\'')
                    {
                        literal.Append('\'');
                        i += 2;
                        continue;
                    }
                    return i + 1;
                }
                literal.Append(text[i++]);
            }
            return i;
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class OptionsView
    {
        public bool ColumnAutoWidth { get; set; } = true;
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
        public bool ShowGroupPanel { get; set; } = true;
        public bool ShowIndicator { get; set; } = true;
        public bool ShowColumnHeaders { get; set; } = true;
    }

    public class RowStyleEventArgs : EventArgs
    {
        public RowStyleEventArgs(int rowHandle, AppearanceObject appearance)
        {
            RowHandle = rowHandle;
            Appearance = appearance;
        }

        public int RowHandle { get; }
        public AppearanceObject Appearance { get; }
    }

    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);

    public class GridView : ColumnView
    {
        public OptionsView OptionsView { get; } = new OptionsView();

        public event RowStyleEventHandler RowStyle;

        internal override void ShowRows()
        {
            if (GridControl != null)
            {
                // ShowGroupPanel and ShowFilterPanelMode are not applied: this stub never draws a
                // group or filter panel, while DevExpress shows the group panel by default.
                GridControl.ColumnHeadersVisible = OptionsView.ShowColumnHeaders;
                GridControl.RowHeadersVisible = OptionsView.ShowIndicator;
                GridControl.AutoSizeColumnsMode = OptionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            }
            base.ShowRows();
        }

        protected override void OnRowStyle(int rowHandle, AppearanceObject appearance)
        {
            RowStyle?.Invoke(this, new RowStyleEventArgs(rowHandle, appearance));
        }

        /// <summary>Where a point of the grid falls: on a row, on one of its cells, and which row.</summary>
        public GridHitInfo CalcHitInfo(Point point)
        {
            GridHitInfo info = new GridHitInfo();
            if (GridControl == null) return info;
            // Only RowHandle, InRow and InRowCell are filled; a hit on a header or on empty space
            // keeps the invalid handle, unlike DevExpress's hit info, which also reports columns
            // and other areas.
            DataGridView.HitTestInfo hit = GridControl.HitTest(point.X, point.Y);
            if (hit.RowIndex >= 0 && IsDataRow(hit.RowIndex))
            {
                info.RowHandle = hit.RowIndex;
                info.InRow = hit.Type == DataGridViewHitTestType.Cell || hit.Type == DataGridViewHitTestType.RowHeader;
                info.InRowCell = hit.Type == DataGridViewHitTestType.Cell;
            }
            return info;
        }

        /// <summary>The bounds of the rows on screen; none before the grid is laid out.</summary>
        public object GetViewInfo()
        {
            // Only RowsInfo is filled, with the bounds of the rows on screen, and it stays empty
            // with no handle or no rows; DevExpress's view info carries far more layout data.
            GridViewInfo info = new GridViewInfo();
            GridControl grid = GridControl;
            if (grid == null || !grid.IsHandleCreated || grid.RowCount == 0) return info;
            int first = Math.Max(grid.FirstDisplayedScrollingRowIndex, 0);
            int count = Math.Max(grid.DisplayedRowCount(true), 1);
            for (int i = first; i < Math.Min(first + count, grid.RowCount); i++)
            {
                info.RowsInfo.Add(new GridRowInfo { Bounds = grid.GetRowDisplayRectangle(i, false) });
            }
            return info;
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        public bool InRow { get; set; }
        public bool InRowCell { get; set; }
        public int RowHandle { get; set; } = GridControl.InvalidRowHandle;
    }

    public class GridRowInfo
    {
        public Rectangle Bounds { get; set; }
    }

    public class GridViewInfo
    {
        public List<GridRowInfo> RowsInfo { get; } = new List<GridRowInfo>();
    }
}
