// Stand-in for DevExpress.XtraGrid: GridControl is a DataGridView; GridView is the component
// that describes its columns, focus, filter and drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.Utils.Drawing;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        private BaseView mainView;

        public GridControl()
        {
            ViewCollection = new ViewRepositoryCollection();
        }

        public BaseView MainView
        {
            get { return mainView; }
            set { mainView = value; }
        }

        public ViewRepositoryCollection ViewCollection { get; }
    }

    public class ViewRepositoryCollection
    {
        private readonly List<BaseView> views = new List<BaseView>();

        public void AddRange(BaseView[] items) { views.AddRange(items); }
    }
}

namespace DevExpress.XtraGrid.Columns
{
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
    }

    public class GridColumnCollection : IEnumerable<GridColumn>
    {
        private readonly List<GridColumn> items = new List<GridColumn>();

        public int Count { get { return items.Count; } }
        public GridColumn this[int index] { get { return items[index]; } }
        public void Add(GridColumn column) { items.Add(column); }
        public void AddRange(GridColumn[] columns) { items.AddRange(columns); }
        public void Clear() { items.Clear(); }

        public GridColumn ColumnByFieldName(string fieldName)
        {
            return items.Find(c => c.FieldName == fieldName);
        }

        public IEnumerator<GridColumn> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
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

        public event MouseEventHandler MouseMove;

        protected void RaiseMouseMove(MouseEventArgs e)
        {
            MouseMove?.Invoke(this, e);
        }

        public void BeginInit() { }
        public void EndInit() { }
    }

    public class ColumnView : BaseView
    {
        private string activeFilterString = string.Empty;

        public ColumnView()
        {
            ActiveFilter = new ViewFilter(this);
        }

        public GridColumnCollection Columns { get; } = new GridColumnCollection();
        public OptionsBehavior OptionsBehavior { get; } = new OptionsBehavior();
        public OptionsFilter OptionsFilter { get; } = new OptionsFilter();
        public ViewFilter ActiveFilter { get; }

        public event RowCellCustomDrawEventHandler CustomDrawCell;

        public int FocusedRowHandle { get; set; }

        public int RowCount { get { return 0; } }

        public string ActiveFilterString
        {
            get { return activeFilterString; }
            set { activeFilterString = value ?? string.Empty; }
        }

        public void ClearColumnsFilter()
        {
            ActiveFilterString = string.Empty;
        }

        public int GetRowHandle(int dataSourceIndex)
        {
            return dataSourceIndex;
        }

        public bool IsDataRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < RowCount;
        }

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            return null;
        }

        public DataRow GetFocusedDataRow()
        {
            return null;
        }

        public void RefreshRow(int rowHandle)
        {
        }

        protected void RaiseCustomDrawCell(RowCellCustomDrawEventArgs e)
        {
            CustomDrawCell?.Invoke(this, e);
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

        public GridHitInfo CalcHitInfo(Point point)
        {
            return new GridHitInfo();
        }

        public object GetViewInfo()
        {
            return new GridViewInfo();
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public class GridHitInfo
    {
        public bool InRow { get; set; }
        public bool InRowCell { get; set; }
        public int RowHandle { get; set; } = int.MinValue;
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
