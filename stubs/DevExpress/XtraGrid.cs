// Stand-in for DevExpress XtraGrid: GridControl is a virtual-mode DataGridView; its MainView (GridView, BandedGridView,
// AdvBandedGridView) owns the columns, reads rows from the DataSource, sorts (with CustomColumnSort for custom columns),
// groups by GroupIndex, filters by ActiveFilterCriteria, and raises the styling / drawing events of the project.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }

    public class GridSummaryItem
    {
        public GridSummaryItem() { FieldName = string.Empty; DisplayFormat = string.Empty; SummaryType = SummaryItemType.None; }
        public GridSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat)
        {
            SummaryType = summaryType; FieldName = fieldName; DisplayFormat = displayFormat;
        }
        public SummaryItemType SummaryType { get; set; }
        public string FieldName { get; set; }
        public string DisplayFormat { get; set; }
        public IFormatProvider Format { get; set; }
        public object Tag { get; set; }
        /// <summary>
        /// SummaryValue is a plain stored value here that nothing fills in, while DevExpress
        /// computes it from the column's rows according to SummaryType.
        /// </summary>
        public object SummaryValue { get; set; }

        public string GetDisplayText(object value)
        {
            if (value == null) return string.Empty;
            var fmt = string.IsNullOrEmpty(DisplayFormat) ? "{0}" : DisplayFormat;
            return fmt.Contains("{0") ? string.Format(Format, fmt, value) : ((value as IFormattable) != null ? ((IFormattable)value).ToString(fmt, Format) : value.ToString());
        }
    }

    public class GridColumnSummaryItem : GridSummaryItem
    {
        public GridColumnSummaryItem() { }
        public GridColumnSummaryItem(SummaryItemType summaryType, string fieldName, string displayFormat) : base(summaryType, fieldName, displayFormat) { }
    }

    /// <summary>The grid control: a DataGridView in virtual mode whose rows, cells and events come from its MainView.</summary>
    public class GridControl : DataGridView, ISupportInitialize
    {
        public const int InvalidRowHandle = int.MinValue;
        BaseView mainView;
        object dataSource;
        string dataMember = string.Empty;
        readonly List<BaseView> viewCollection = new List<BaseView>();

        /// <summary>How far the rows are scrolled: the height of the rows above the first one shown (Mono's grid shows the rows
        /// from the one its bar's value falls in when the bar is scrolled, not when the value is set). A value set stays asked
        /// for until the rows are painted or scrolled: a list read row by row is laid again for each row, and its first rows do
        /// not reach it.</summary>
        internal int ScrollValue
        {
            get { return kept ?? (firstRow == null ? VerticalScrollBar.Value : Enumerable.Range(0, Math.Min((int)firstRow.GetValue(this), RowCount)).Sum(i => Rows.SharedRow(i).Height)); }
            set
            {
                var bar = VerticalScrollBar;
                bar.Value = Math.Max(bar.Minimum, Math.Min(value, bar.Maximum));
                if (scrollRows != null) scrollRows.Invoke(this, new object[] { bar, new ScrollEventArgs(ScrollEventType.ThumbPosition, bar.Value) });
                kept = value;
            }
        }

        /// <summary>Lays the scroll bars of a grid on the screen as they will be painted, so that rows laid again are scrolled as far
        /// as they fill the grid above its horizontal bar (Mono lays its bars when it paints, the horizontal one by whether the
        /// vertical one showed before). A bar made visible paints the grid at once: the grid paints when the program is idle, not
        /// while its list is being filled. A grid not shown lays its bars when it is painted (Mono places only bars it sees).</summary>
        internal void LayBars()
        {
            if (layBars == null || !Visible) return;
            laying = true;
            try { layBars.Invoke(this, null); layBars.Invoke(this, null); }
            finally { laying = false; }
        }

        /// <summary>Puts the vertical bar's thumb where the rows are shown from (rows laid again from their top, or scrolled to the
        /// focused row, leave Mono's bar where it was).</summary>
        internal void SyncBar()
        {
            kept = null;
            var bar = VerticalScrollBar;
            bar.Value = Math.Max(bar.Minimum, Math.Min(ScrollValue, bar.Maximum));
        }

        int? kept;
        bool laying;
        protected override void OnPaint(PaintEventArgs e) { if (laying) return; base.OnPaint(e); kept = null; }
        protected override void OnScroll(ScrollEventArgs e) { kept = null; base.OnScroll(e); }

        static readonly System.Reflection.MethodInfo scrollRows = typeof(DataGridView).GetMethod("OnVScrollBarScroll", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        static readonly System.Reflection.FieldInfo firstRow = typeof(DataGridView).GetField("first_row_index", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        static readonly System.Reflection.MethodInfo layBars = typeof(DataGridView).GetMethod("RefreshScrollBars", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        public GridControl()
        {
            VirtualMode = true;
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            AllowUserToResizeRows = false;
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            RowHeadersWidth = 24;
            BackgroundColor = SystemColors.Window;
            // Mono's fill mode gives a column the user sizes its old width back at once: a column the user sizes (the mouse is
            // down on a column header's right edge, as Mono takes it; Mono sizes it when the button is released) ends the filling,
            // the others keep their widths; a click on a header sorts and the columns go on filling the grid
            MouseDown += (o, e) => { var hit = HitTest(e.X, e.Y); userSizing = hit.Type == DataGridViewHitTestType.ColumnHeader && e.X >= GetColumnDisplayRectangle(hit.ColumnIndex, false).Right - 4; };
            MouseUp += (o, e) => BeginInvoke((MethodInvoker)(() => userSizing = false));
            ColumnWidthChanged += (o, e) =>
            {
                if (!userSizing || AutoSizeColumnsMode != DataGridViewAutoSizeColumnsMode.Fill) return;
                userSizing = false;
                var width = e.Column.Width;
                foreach (DataGridViewColumn column in Columns) column.Width = column.Width;
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                e.Column.Width = width;
            };
            // Mono's grid shows whole columns from the one its scroll bar's value falls in, but the bar's range can end inside
            // the first column (one the user widened): the value's share of the range is taken of the width before the columns
            // that show the last one, and the column whose start is nearest is shown first (Mono's FirstDisplayedScrollingColumnIndex
            // and HorizontalScrollingOffset do nothing)
            HorizontalScrollBar.Scroll += (o, e) =>
            {
                var widths = Columns.Cast<DataGridViewColumn>().OrderBy(c => c.DisplayIndex).Select(c => c.Width).ToList();
                int space = ClientSize.Width - (RowHeadersVisible ? RowHeadersWidth : 0) - (VerticalScrollBar.Visible ? VerticalScrollBar.Width : 0), last = widths.Count - 1, first = 0;
                while (last > 0 && widths.Skip(last - 1).Sum() <= space) last--;
                var offset = widths.Take(last).Sum() * e.NewValue / Math.Max(1, HorizontalScrollBar.Maximum - HorizontalScrollBar.LargeChange + 1);
                while (first < last && widths.Take(first + 1).Sum() - widths[first] / 2 <= offset) first++;
                if (firstColumn == null || (int)firstColumn.GetValue(this) == first) return;
                firstColumn.SetValue(this, first);
                Invalidate();
                OnScroll(e);
            };
        }

        static readonly System.Reflection.FieldInfo firstColumn = typeof(DataGridView).GetField("first_col_index", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        bool userSizing;

        public BaseView MainView
        {
            get { return mainView; }
            set
            {
                if (mainView == value) return;
                mainView = value;
                if (value != null)
                {
                    if (!viewCollection.Contains(value)) viewCollection.Add(value);
                    value.AttachTo(this);
                }
            }
        }

        public IList<BaseView> ViewCollection { get { return viewCollection; } }
        public BaseView DefaultView { get { return mainView; } }
        public BaseView FocusedView { get { return mainView; } }
        internal GridView View { get { return mainView as GridView; } }

        public new object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                // Until a DataSource is set, MainView stays null here unless one is assigned;
                // DevExpress's GridControl gives itself a default GridView as soon as it is
                // created.
                if (mainView == null) MainView = new GridView(this);
                mainView.OnDataSourceChanged();
            }
        }

        public new string DataMember
        {
            get { return dataMember; }
            set { dataMember = value ?? string.Empty; if (mainView != null) mainView.OnDataSourceChanged(); }
        }

        public void RefreshDataSource() { if (mainView != null) mainView.RefreshData(); }
        public void BeginUpdate() { if (View != null) View.BeginUpdate(); }
        public void EndUpdate() { if (View != null) View.EndUpdate(); }
        /// <summary>
        /// BeginInit and EndInit do nothing in this stub, while DevExpress's GridControl holds back
        /// its layout and data updates between the two calls.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }

        protected override void OnCellValueNeeded(DataGridViewCellValueEventArgs e) { base.OnCellValueNeeded(e); if (View != null) View.OnCellValueNeeded(e); }
        protected override void OnCellValuePushed(DataGridViewCellValueEventArgs e) { base.OnCellValuePushed(e); if (View != null) View.OnCellValuePushed(e); }
        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e) { base.OnCellFormatting(e); if (View != null) View.OnCellFormatting(e); }
        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e) { if (View != null) View.OnCellPainting(e); if (!e.Handled) base.OnCellPainting(e); }
        protected override void OnRowPrePaint(DataGridViewRowPrePaintEventArgs e) { if (View != null) View.OnRowPrePaint(e); if (!e.Handled) base.OnRowPrePaint(e); }
        protected override void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e) { base.OnRowPostPaint(e); if (View != null) View.OnRowPostPaint(e); }
        protected override void OnColumnHeaderMouseClick(DataGridViewCellMouseEventArgs e) { base.OnColumnHeaderMouseClick(e); if (View != null) View.OnColumnHeaderClick(e); }
        protected override void OnCellMouseClick(DataGridViewCellMouseEventArgs e) { base.OnCellMouseClick(e); if (View != null) View.OnCellMouseClick(e); }
        /// <summary>A right click on a selected row keeps the selection (the popup menu is for the selected rows).</summary>
        protected override void OnMouseDown(MouseEventArgs e) { var hit = HitTest(e.X, e.Y); if (e.Button != MouseButtons.Right || hit.RowIndex < 0 || !Rows[hit.RowIndex].Selected) base.OnMouseDown(e); }
        /// <summary>Set by a MouseClick handler that took the click (a check-box controller changed the clicked value): the
        /// clicked cell does not take it too (an editable check box would toggle itself back on the screen).</summary>
        public bool ClickHandled { get; set; }
        protected override void OnMouseClick(MouseEventArgs e) { ClickHandled = false; base.OnMouseClick(e); }
        protected override void OnCellContentClick(DataGridViewCellEventArgs e) { if (!ClickHandled) base.OnCellContentClick(e); }
        protected override void OnCurrentCellChanged(EventArgs e) { base.OnCurrentCellChanged(e); if (View != null) View.OnCurrentCellChanged(); }
        protected override void OnSelectionChanged(EventArgs e) { base.OnSelectionChanged(e); if (View != null) View.OnGridSelectionChanged(); }
        protected override void OnCellBeginEdit(DataGridViewCellCancelEventArgs e) { base.OnCellBeginEdit(e); if (View != null) View.OnCellBeginEdit(e); }
        protected override void OnColumnWidthChanged(DataGridViewColumnEventArgs e) { base.OnColumnWidthChanged(e); if (View != null) View.OnGridColumnWidthChanged(e.Column); }
        protected override void OnColumnDisplayIndexChanged(DataGridViewColumnEventArgs e) { base.OnColumnDisplayIndexChanged(e); if (View != null) View.OnGridColumnMoved(); }
        protected override void OnDataError(bool displayErrorDialogIfNoHandler, DataGridViewDataErrorEventArgs e) { e.ThrowException = false; base.OnDataError(false, e); }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        bool allowEdit = true, readOnly;
        internal event EventHandler Changed;
        public OptionsColumn() { AllowSort = DefaultBoolean.Default; AllowMove = true; AllowSize = true; AllowGroup = DefaultBoolean.Default; ShowCaption = true; AllowFocus = true; }
        public bool AllowEdit { get { return allowEdit; } set { allowEdit = value; if (Changed != null) Changed(this, EventArgs.Empty); } }
        public bool ReadOnly { get { return readOnly; } set { readOnly = value; if (Changed != null) Changed(this, EventArgs.Empty); } }
        public DefaultBoolean AllowSort { get; set; }
        public DefaultBoolean AllowGroup { get; set; }
        public bool AllowMove { get; set; }
        public bool AllowSize { get; set; }
        public bool AllowFocus { get; set; }
        public bool ShowCaption { get; set; }
        public bool FixedWidth { get; set; }
    }

    /// <summary>A grid column bound to a field; it is visible while VisibleIndex is not negative.</summary>
    public class GridColumn : Component
    {
        string fieldName = string.Empty, caption;
        int visibleIndex = -1, width = 75, sortIndex = -1, groupIndex = -1;
        ColumnSortOrder sortOrder;
        ColumnSortMode sortMode;
        readonly GridColumnSummaryItem summaryItem = new GridColumnSummaryItem();
        readonly FormatInfo displayFormat = new FormatInfo();
        readonly OptionsColumn optionsColumn = new OptionsColumn();
        readonly AppearanceObject appearanceCell = new AppearanceObject();
        readonly AppearanceObject appearanceHeader = new AppearanceObject();
        RepositoryItem columnEdit;

        public GridColumn() { optionsColumn.Changed += (s, e) => Changed(false); }

        public ColumnView View { get; internal set; }
        public string Name { get; set; }
        public string FieldName { get { return fieldName; } set { fieldName = value ?? string.Empty; Changed(true); } }
        public string Caption { get { return caption ?? fieldName; } set { caption = value; Changed(false); } }
        public string CustomizationCaption { get; set; }
        /// <summary>
        /// ToolTip and CustomizationCaption are only stored in this stub: no tooltip appears over
        /// the column header, unlike DevExpress, which shows ToolTip there.
        /// </summary>
        public string ToolTip { get; set; }
        public int VisibleIndex { get { return visibleIndex; } set { visibleIndex = value; if (View != null) View.OnColumnVisibilityChanged(this); } }
        public bool Visible
        {
            get { return visibleIndex >= 0; }
            set
            {
                if (value == Visible) return;
                VisibleIndex = value ? (View != null ? View.Columns.Count(c => c.Visible) : 0) : -1;
            }
        }
        public int Width { get { return width; } set { width = value; Changed(false); } }
        public int AbsoluteIndex { get { return View == null ? -1 : View.Columns.IndexOf(this); } }
        public ColumnSortOrder SortOrder
        {
            get { return sortOrder; }
            set
            {
                if (sortOrder == value) return;
                sortOrder = value;
                if (value == ColumnSortOrder.None) sortIndex = -1;
                else if (sortIndex < 0) sortIndex = View == null ? 0 : View.Columns.Count(c => c != this && c.SortOrder != ColumnSortOrder.None);
                Changed(true);
            }
        }
        public int SortIndex
        {
            get { return sortIndex; }
            set { sortIndex = value; if (value < 0) sortOrder = ColumnSortOrder.None; else if (sortOrder == ColumnSortOrder.None) sortOrder = ColumnSortOrder.Ascending; Changed(true); }
        }
        public ColumnSortMode SortMode { get { return sortMode; } set { sortMode = value; Changed(true); } }
        public int GroupIndex { get { return groupIndex; } set { groupIndex = value; if (value >= 0 && sortOrder == ColumnSortOrder.None) sortOrder = ColumnSortOrder.Ascending; Changed(true); } }
        public GridColumnSummaryItem SummaryItem { get { return summaryItem; } }
        public FormatInfo DisplayFormat { get { return displayFormat; } }
        public OptionsColumn OptionsColumn { get { return optionsColumn; } }
        public AppearanceObject AppearanceCell { get { return appearanceCell; } }
        public AppearanceObject AppearanceHeader { get { return appearanceHeader; } }
        public RepositoryItem ColumnEdit { get { return columnEdit; } set { columnEdit = value; Changed(false); } }
        public UnboundColumnType UnboundType { get; set; }
        public object Tag { get; set; }

        void Changed(bool data) { if (View != null) View.OnColumnChanged(this, data); }

        public override string ToString() { return Caption; }
    }

    public class GridColumnCollection : IEnumerable<GridColumn>, IList
    {
        readonly List<GridColumn> columns = new List<GridColumn>();
        internal GridColumnCollection(ColumnView view) { View = view; }

        public ColumnView View { get; private set; }
        public int Count { get { return columns.Count; } }
        public GridColumn this[int index] { get { return columns[index]; } }
        public GridColumn this[string fieldName] { get { return ColumnByFieldName(fieldName); } }

        public GridColumn ColumnByFieldName(string fieldName) { return columns.FirstOrDefault(c => c.FieldName == fieldName); }
        public GridColumn ColumnByName(string name) { return columns.FirstOrDefault(c => c.Name == name); }

        public GridColumn Add() { return Add(View.CreateColumn()); }
        public GridColumn Add(GridColumn column)
        {
            if (column == null || columns.Contains(column)) return column;
            column.View = View;
            columns.Add(column);
            View.OnColumnsChanged();
            return column;
        }
        public void AddRange(GridColumn[] columns) { foreach (var c in columns) Add(c); }
        public GridColumn AddField(string fieldName) { var c = View.CreateColumn(); c.FieldName = fieldName; return Add(c); }
        public GridColumn AddVisible(string fieldName) { return AddVisible(fieldName, null); }
        public GridColumn AddVisible(string fieldName, string caption)
        {
            var c = AddField(fieldName);
            if (caption != null) c.Caption = caption;
            c.Visible = true;
            return c;
        }
        public void Remove(GridColumn column) { if (columns.Remove(column)) { column.View = null; View.OnColumnsChanged(); } }
        public void Clear() { foreach (var c in columns) c.View = null; columns.Clear(); View.OnColumnsChanged(); }
        public bool Contains(GridColumn column) { return columns.Contains(column); }
        public int IndexOf(GridColumn column) { return columns.IndexOf(column); }

        public IEnumerator<GridColumn> GetEnumerator() { return columns.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return columns.GetEnumerator(); }

        int IList.Add(object value) { Add((GridColumn)value); return columns.Count - 1; }
        bool IList.Contains(object value) { return columns.Contains(value as GridColumn); }
        int IList.IndexOf(object value) { return columns.IndexOf(value as GridColumn); }
        void IList.Insert(int index, object value) { var c = (GridColumn)value; c.View = View; columns.Insert(index, c); View.OnColumnsChanged(); }
        void IList.Remove(object value) { Remove(value as GridColumn); }
        void IList.RemoveAt(int index) { Remove(columns[index]); }
        bool IList.IsFixedSize { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }
        object IList.this[int index] { get { return columns[index]; } set { throw new NotSupportedException(); } }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)columns).CopyTo(array, index); }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return columns; } }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    using DevExpress.Utils.Drawing;

    public abstract class BaseView : Component
    {
        public GridControl GridControl { get; private set; }
        public string Name { get; set; }
        public string ViewCaption { get; set; }
        internal virtual void AttachTo(GridControl grid) { GridControl = grid; }
        internal virtual void OnDataSourceChanged() { }
        public virtual void RefreshData() { }
        public virtual void LayoutChanged() { }
        public virtual bool IsDisposing { get { return GridControl == null || GridControl.IsDisposed; } }
    }

    public abstract class ColumnView : BaseView
    {
        readonly GridColumnCollection columns;
        protected ColumnView() { columns = CreateColumnCollection(); }
        protected virtual GridColumnCollection CreateColumnCollection() { return new GridColumnCollection(this); }
        public GridColumnCollection Columns { get { return columns; } }
        protected internal virtual GridColumn CreateColumn() { return new GridColumn(); }

        public event CustomColumnSortEventHandler CustomColumnSort;
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event SelectionChangedEventHandler SelectionChanged;
        public event CellValueChangedEventHandler CellValueChanged;
        public event EventHandler ColumnFilterChanged;

        internal bool HasCustomColumnSort { get { return CustomColumnSort != null; } }
        protected internal void RaiseCustomColumnSort(CustomColumnSortEventArgs e) { if (CustomColumnSort != null) CustomColumnSort(this, e); }
        protected void RaiseFocusedRowChanged(FocusedRowChangedEventArgs e) { if (FocusedRowChanged != null) FocusedRowChanged(this, e); }
        protected void RaiseSelectionChanged(SelectionChangedEventArgs e) { if (SelectionChanged != null) SelectionChanged(this, e); }
        protected void RaiseCellValueChanged(CellValueChangedEventArgs e) { if (CellValueChanged != null) CellValueChanged(this, e); }
        protected void RaiseColumnFilterChanged() { if (ColumnFilterChanged != null) ColumnFilterChanged(this, EventArgs.Empty); }

        internal virtual void OnColumnsChanged() { }
        internal virtual void OnColumnChanged(GridColumn column, bool affectsData) { }
        internal virtual void OnColumnVisibilityChanged(GridColumn column) { OnColumnsChanged(); }
    }

    public class CustomColumnSortEventArgs : EventArgs
    {
        public CustomColumnSortEventArgs(GridColumn column, int listSourceRowIndex1, int listSourceRowIndex2, object value1, object value2, object rowObject1, object rowObject2, ColumnSortOrder sortOrder)
        {
            Column = column; ListSourceRowIndex1 = listSourceRowIndex1; ListSourceRowIndex2 = listSourceRowIndex2;
            Value1 = value1; Value2 = value2; RowObject1 = rowObject1; RowObject2 = rowObject2; SortOrder = sortOrder;
        }
        public GridColumn Column { get; private set; }
        public int ListSourceRowIndex1 { get; private set; }
        public int ListSourceRowIndex2 { get; private set; }
        public object Value1 { get; private set; }
        public object Value2 { get; private set; }
        public object RowObject1 { get; private set; }
        public object RowObject2 { get; private set; }
        public ColumnSortOrder SortOrder { get; private set; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }
    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);

    /// <summary>Drawing of one element: a handler may paint into Graphics within Bounds and set Handled to skip the default painting.</summary>
    public class CustomDrawEventArgs : EventArgs
    {
        public CustomDrawEventArgs(Graphics graphics, Rectangle bounds, AppearanceObject appearance) { Graphics = graphics; Bounds = bounds; Appearance = appearance; }
        public Graphics Graphics { get; private set; }
        public Rectangle Bounds { get; private set; }
        public AppearanceObject Appearance { get; private set; }
        public bool Handled { get; set; }
    }

    public class RowCellCustomDrawEventArgs : CustomDrawEventArgs
    {
        public RowCellCustomDrawEventArgs(Graphics graphics, Rectangle bounds, AppearanceObject appearance, int rowHandle, GridColumn column, object cellValue, string displayText)
            : base(graphics, bounds, appearance) { RowHandle = rowHandle; Column = column; CellValue = cellValue; DisplayText = displayText; }
        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public object CellValue { get; private set; }
        public string DisplayText { get; set; }
    }
    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);

    public class RowObjectCustomDrawEventArgs : CustomDrawEventArgs
    {
        public RowObjectCustomDrawEventArgs(Graphics graphics, Rectangle bounds, AppearanceObject appearance, int rowHandle, ObjectInfoArgs info)
            : base(graphics, bounds, appearance) { RowHandle = rowHandle; Info = info; }
        public int RowHandle { get; private set; }
        public ObjectInfoArgs Info { get; private set; }
    }
    public delegate void RowObjectCustomDrawEventHandler(object sender, RowObjectCustomDrawEventArgs e);

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle) { PrevFocusedRowHandle = prevFocusedRowHandle; FocusedRowHandle = focusedRowHandle; }
        public int PrevFocusedRowHandle { get; private set; }
        public int FocusedRowHandle { get; private set; }
    }
    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value) { RowHandle = rowHandle; Column = column; Value = value; }
        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public object Value { get; private set; }
    }
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
}

namespace DevExpress.Data
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs() : this(CollectionChangeAction.Refresh, -1) { }
        public SelectionChangedEventArgs(CollectionChangeAction action, int controllerRow) { Action = action; ControllerRow = controllerRow; }
        public CollectionChangeAction Action { get; private set; }
        public int ControllerRow { get; private set; }
    }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    using DevExpress.Utils.Drawing;

    public enum GridHitTest { None, Column, ColumnEdge, ColumnButton, RowCell, Row, RowIndicator, GroupPanel, EmptyRow, RowEdge, Footer, RowPreview }

    public class GridHitInfo
    {
        public GridHitInfo() { RowHandle = GridControl.InvalidRowHandle; }
        public GridHitTest HitTest { get; set; }
        public GridColumn Column { get; set; }
        public int RowHandle { get; set; }
        public Point HitPoint { get; set; }
        public bool InColumn { get { return HitTest == GridHitTest.Column || HitTest == GridHitTest.ColumnEdge; } }
        public bool InColumnPanel { get { return InColumn; } }
        public bool InRow { get { return HitTest == GridHitTest.Row || HitTest == GridHitTest.RowCell || HitTest == GridHitTest.RowIndicator || HitTest == GridHitTest.RowPreview; } }
        public bool InRowCell { get { return HitTest == GridHitTest.RowCell; } }
        public bool InGroupRow { get { return InRow && RowHandle < 0 && RowHandle != GridControl.InvalidRowHandle; } }
        public bool IsValid { get { return HitTest != GridHitTest.None; } }
    }

    public class GridRowInfo : ObjectInfoArgs
    {
        public int RowHandle { get; set; }
        public int Level { get; set; }
    }

    /// <summary>A group row being drawn: GroupText may be replaced by a CustomDrawGroupRow handler.</summary>
    public class GridGroupRowInfo : GridRowInfo
    {
        public GridColumn Column { get; set; }
        public object EditValue { get; set; }
        public string GroupText { get; set; }
        public string GroupValueText { get; set; }
        public bool IsExpanded { get; set; }
        public int ChildCount { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;

    public abstract class ViewOptionsBase
    {
        internal event EventHandler Changed;
        protected void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            if (Changed != null) Changed(this, EventArgs.Empty);
        }
    }

    public class GridOptionsView : ViewOptionsBase
    {
        bool showColumnHeaders = true, showHorzLines = true, showVertLines = true, showIndicator = true, showGroupPanel = true, showPreview, columnAutoWidth = true, rowAutoHeight, showFooter;
        public bool ShowColumnHeaders { get { return showColumnHeaders; } set { Set(ref showColumnHeaders, value); } }
        public bool ShowHorzLines { get { return showHorzLines; } set { Set(ref showHorzLines, value); } }
        public bool ShowVertLines { get { return showVertLines; } set { Set(ref showVertLines, value); } }
        public bool ShowIndicator { get { return showIndicator; } set { Set(ref showIndicator, value); } }
        /// <summary>
        /// ShowGroupPanel only applies the options again here. No group panel is drawn and headers
        /// cannot be dragged into one, unlike DevExpress, which shows the panel while this is true.
        /// </summary>
        public bool ShowGroupPanel { get { return showGroupPanel; } set { Set(ref showGroupPanel, value); } }
        public bool ShowPreview { get { return showPreview; } set { Set(ref showPreview, value); } }
        public bool ColumnAutoWidth { get { return columnAutoWidth; } set { Set(ref columnAutoWidth, value); } }
        public bool RowAutoHeight { get { return rowAutoHeight; } set { Set(ref rowAutoHeight, value); } }
        /// <summary>
        /// Setting ShowFooter only applies the options again: no footer and no column summaries are
        /// drawn in this stub, unlike DevExpress.
        /// </summary>
        public bool ShowFooter { get { return showFooter; } set { Set(ref showFooter, value); } }
        /// <summary>
        /// AutoCalcPreviewLineCount is only stored. Here a preview is the font's height plus 4, or
        /// what MeasurePreviewHeight gives, while DevExpress sizes it from the preview text when
        /// this is true.
        /// </summary>
        public bool AutoCalcPreviewLineCount { get; set; }
        /// <summary>
        /// EnableAppearanceEvenRow and EnableAppearanceOddRow are only stored: the EvenRow and
        /// OddRow appearances are never applied in this stub, as DevExpress applies them when these
        /// are true.
        /// </summary>
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }
        /// <summary>
        /// ShowAutoFilterRow is only stored; DevExpress shows an editable filter row above the data
        /// rows when it is true.
        /// </summary>
        public bool ShowAutoFilterRow { get; set; }
    }

    public class GridOptionsBehavior : ViewOptionsBase
    {
        readonly BaseGridController controller;
        bool editable = true, readOnly;
        internal GridOptionsBehavior(BaseGridController controller) { this.controller = controller; }
        public bool Editable { get { return editable; } set { Set(ref editable, value); } }
        public bool ReadOnly { get { return readOnly; } set { Set(ref readOnly, value); } }
        public bool AutoExpandAllGroups { get { return controller.AutoExpandAllGroups; } set { controller.AutoExpandAllGroups = value; } }
        /// <summary>
        /// AllowIncrementalSearch is only stored; in DevExpress, typing in a focused column moves
        /// the focus to the next row whose text starts with what was typed.
        /// </summary>
        public bool AllowIncrementalSearch { get; set; }
    }

    public class GridOptionsCustomization : ViewOptionsBase
    {
        bool allowSort = true, allowColumnMoving = true, allowColumnResizing = true;
        public bool AllowSort { get { return allowSort; } set { Set(ref allowSort, value); } }
        public bool AllowColumnMoving { get { return allowColumnMoving; } set { Set(ref allowColumnMoving, value); } }
        public bool AllowColumnResizing { get { return allowColumnResizing; } set { Set(ref allowColumnResizing, value); } }
        /// <summary>
        /// AllowFilter and AllowGroup start false and nothing here reads them; in DevExpress both
        /// start true and enable the column filter menus and grouping by dragging headers.
        /// </summary>
        public bool AllowFilter { get; set; }
        public bool AllowGroup { get; set; }
        public bool AllowRowSizing { get; set; }
    }

    public class GridOptionsSelection : ViewOptionsBase
    {
        bool multiSelect;
        public bool MultiSelect { get { return multiSelect; } set { Set(ref multiSelect, value); } }
        /// <summary>
        /// EnableAppearanceFocusedRow and EnableAppearanceFocusedCell start false and nothing here
        /// reads them; in DevExpress both start true, and the focused row and cell are drawn with
        /// their own appearances.
        /// </summary>
        public bool EnableAppearanceFocusedRow { get; set; }
        public bool EnableAppearanceFocusedCell { get; set; }
    }

    public class GridViewAppearances
    {
        readonly AppearanceObject row = new AppearanceObject(), focusedRow = new AppearanceObject(), selectedRow = new AppearanceObject(),
            headerPanel = new AppearanceObject(), groupRow = new AppearanceObject(), preview = new AppearanceObject(),
            evenRow = new AppearanceObject(), oddRow = new AppearanceObject(), empty = new AppearanceObject();
        internal event EventHandler Changed;
        public GridViewAppearances()
        {
            foreach (var a in new[] { row, focusedRow, selectedRow, headerPanel, groupRow, preview, evenRow, oddRow, empty })
                a.Changed += (s, e) => { if (Changed != null) Changed(this, EventArgs.Empty); };
        }
        public AppearanceObject Row { get { return row; } }
        public AppearanceObject FocusedRow { get { return focusedRow; } }
        public AppearanceObject SelectedRow { get { return selectedRow; } }
        public AppearanceObject HeaderPanel { get { return headerPanel; } }
        public AppearanceObject GroupRow { get { return groupRow; } }
        public AppearanceObject Preview { get { return preview; } }
        public AppearanceObject EvenRow { get { return evenRow; } }
        public AppearanceObject OddRow { get { return oddRow; } }
        public AppearanceObject Empty { get { return empty; } }
    }

    public class RowCellStyleEventArgs : EventArgs
    {
        public RowCellStyleEventArgs(int rowHandle, GridColumn column, AppearanceObject appearance, object cellValue)
        {
            RowHandle = rowHandle; Column = column; Appearance = appearance; CellValue = cellValue;
        }
        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public AppearanceObject Appearance { get; private set; }
        public object CellValue { get; private set; }
    }
    public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);

    public class RowHeightEventArgs : EventArgs
    {
        public RowHeightEventArgs(int rowHandle, int rowHeight) { RowHandle = rowHandle; RowHeight = rowHeight; }
        public int RowHandle { get; private set; }
        public int RowHeight { get; set; }
    }
    public delegate void RowHeightEventHandler(object sender, RowHeightEventArgs e);

    public class CustomRowCellEditEventArgs : EventArgs
    {
        public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem repositoryItem, object cellValue)
        {
            RowHandle = rowHandle; Column = column; RepositoryItem = repositoryItem; CellValue = cellValue;
        }
        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public object CellValue { get; private set; }
        public RepositoryItem RepositoryItem { get; set; }
    }
    public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);

    /// <summary>
    /// A table view of the grid's data source. Row handles are indexes into the data source; group rows get negative
    /// handles. RowCount counts the rows shown (group rows included), in display order.
    /// </summary>
    public class GridView : ColumnView
    {
        struct RowEntry { public int Handle; public int Level; public object Record; }
        sealed class GroupData { public GridColumn Column; public object Value; public int Level; public string Key; public int ChildCount; }

        readonly GridOptionsView optionsView = new GridOptionsView();
        readonly GridOptionsBehavior optionsBehavior;
        readonly GridOptionsCustomization optionsCustomization = new GridOptionsCustomization();
        readonly GridOptionsSelection optionsSelection = new GridOptionsSelection();
        readonly GridViewAppearances appearance = new GridViewAppearances();
        readonly BaseGridController dataController = new BaseGridController();
        readonly List<RowEntry> rows = new List<RowEntry>();
        readonly Dictionary<int, GroupData> groups = new Dictionary<int, GroupData>();
        readonly Dictionary<string, bool> expanded = new Dictionary<string, bool>();
        readonly Dictionary<GridColumn, RepositoryItem> editorOverrides = new Dictionary<GridColumn, RepositoryItem>();
        IList list;
        IBindingList bindingList;
        PropertyDescriptorCollection properties;
        CriteriaOperator activeFilter;
        int updates, rowHeight = -1, lastFocused = GridControl.InvalidRowHandle;
        object lastFocusedRow;
        bool syncingColumns, refreshPending, rebuilding, sorted;

        public GridView() : this(null) { }
        public GridView(GridControl grid)
        {
            optionsBehavior = new GridOptionsBehavior(dataController);
            optionsView.Changed += (s, e) => ApplyOptions();
            optionsBehavior.Changed += (s, e) => SyncColumns();
            optionsCustomization.Changed += (s, e) => ApplyOptions();
            optionsSelection.Changed += (s, e) => ApplyOptions();
            appearance.Changed += (s, e) => ApplyOptions();
            dataController.Changed += (s, e) => { if (dataController.AutoExpandAllGroups) expanded.Clear(); RefreshData(); };
            if (grid != null) grid.MainView = this;
        }

        public GridOptionsView OptionsView { get { return optionsView; } }
        public GridOptionsBehavior OptionsBehavior { get { return optionsBehavior; } }
        public GridOptionsCustomization OptionsCustomization { get { return optionsCustomization; } }
        public GridOptionsSelection OptionsSelection { get { return optionsSelection; } }
        public GridViewAppearances Appearance { get { return appearance; } }
        public BaseGridController DataController { get { return dataController; } }
        public string PreviewFieldName { get; set; }
        public int RowHeight { get { return rowHeight; } set { rowHeight = value; ApplyOptions(); } }

        public event RowCellStyleEventHandler RowCellStyle;
        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event RowObjectCustomDrawEventHandler CustomDrawRowPreview;
        public event RowObjectCustomDrawEventHandler CustomDrawGroupRow;
        public event RowHeightEventHandler MeasurePreviewHeight;
        public event CustomRowCellEditEventHandler CustomRowCellEdit;

        GridControl Grid { get { return GridControl; } }

        internal override void AttachTo(GridControl grid)
        {
            base.AttachTo(grid);
            ApplyOptions();
            OnDataSourceChanged();
        }

        #region data
        internal override void OnDataSourceChanged()
        {
            if (bindingList != null) bindingList.ListChanged -= OnListChanged;
            list = null; bindingList = null; properties = null;
            var grid = Grid;
            if (grid != null && grid.DataSource != null)
            {
                list = DevExpress.Data.DataListHelper.GetList(grid.DataSource, grid.DataMember) as IList;
                properties = DevExpress.Data.DataListHelper.GetProperties(grid.DataSource, grid.DataMember);
                bindingList = list as IBindingList;
                if (bindingList != null) bindingList.ListChanged += OnListChanged;
                if (Columns.Count == 0) PopulateColumns();
            }
            SyncColumns();
            RefreshData();
        }

        void OnListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged && e.PropertyDescriptor != null && !IsSortOrFilterField(e.PropertyDescriptor.Name))
            {
                int vi = GetVisibleIndex(e.NewIndex);
                if (vi >= 0 && Grid != null && vi < Grid.RowCount) Grid.InvalidateRow(vi);
                return;
            }
            if (e.ListChangedType == ListChangedType.PropertyDescriptorAdded || e.ListChangedType == ListChangedType.PropertyDescriptorDeleted || e.ListChangedType == ListChangedType.PropertyDescriptorChanged)
                properties = Grid != null ? DevExpress.Data.DataListHelper.GetProperties(Grid.DataSource, Grid.DataMember) : null;
            RefreshData();
        }

        bool IsSortOrFilterField(string name)
        {
            return Columns.Any(c => c.FieldName == name && (c.SortOrder != ColumnSortOrder.None || c.GroupIndex >= 0)) || (!ReferenceEquals(activeFilter, null) && activeFilter.ToString().Contains("[" + name + "]"));
        }

        /// <summary>Adds a visible column for every property of the data source rows.</summary>
        public void PopulateColumns()
        {
            if (properties == null) return;
            BeginUpdate();
            try
            {
                foreach (PropertyDescriptor pd in properties)
                {
                    if (!pd.IsBrowsable || Columns.ColumnByFieldName(pd.Name) != null) continue;
                    var c = CreateColumn();
                    c.FieldName = pd.Name;
                    c.Caption = string.IsNullOrEmpty(pd.DisplayName) ? pd.Name : pd.DisplayName;
                    c.Name = "col" + pd.Name;
                    Columns.Add(c);
                    c.Visible = true;
                }
            }
            finally { EndUpdate(); }
        }

        public CriteriaOperator ActiveFilterCriteria
        {
            get { return activeFilter; }
            set { activeFilter = value; RaiseColumnFilterChanged(); RefreshData(); }
        }
        public string ActiveFilterString { get { return CriteriaOperator.ToString(activeFilter); } set { ActiveFilterCriteria = CriteriaOperator.Parse(value); } }
        /// <summary>
        /// ActiveFilterEnabled starts false and is never read: BuildRows applies
        /// ActiveFilterCriteria whenever it is set. In DevExpress it starts true, and setting it
        /// false shows every row while keeping the filter.
        /// </summary>
        public bool ActiveFilterEnabled { get; set; }
        public void ClearColumnsFilter() { ActiveFilterCriteria = null; }

        public void BeginUpdate() { updates++; }
        public void EndUpdate() { if (--updates <= 0) { updates = 0; SyncColumns(); RefreshData(); } }
        public void BeginDataUpdate() { BeginUpdate(); }
        public void EndDataUpdate() { EndUpdate(); }
        public void BeginSort() { BeginUpdate(); }
        public void EndSort() { EndUpdate(); }

        public override void RefreshData()
        {
            if (updates > 0) { refreshPending = true; return; }
            refreshPending = false;
            var grid = Grid;
            int focused = FocusedRowHandle;
            // the rows are laid again as far scrolled as they were; after a sort the grid shows the focused row where it is now
            int scrolled = grid != null && !sorted ? grid.ScrollValue : 0;
            sorted = false;
            // the selected records as they were laid (by now the list may hold other records at their handles)
            var selected = grid != null ? GetSelectedRows().Select(h => rows[GetVisibleIndex(h)].Record).ToList() : new List<object>();
            BuildRows();
            if (grid == null) return;
            // the rows are laid again under the focus: only a focused row that is not the one before is a change
            rebuilding = true;
            grid.RowCount = 0;
            if (grid.ColumnCount > 0) grid.RowCount = rows.Count;
            if (optionsView.ShowPreview) ApplyPreviewHeights();
            grid.LayBars();
            foreach (DataGridViewColumn dc in grid.Columns)
            {
                var gc = dc.Tag as GridColumn;
                dc.HeaderCell.SortGlyphDirection = gc == null || gc.SortOrder == ColumnSortOrder.None ? SortOrder.None : gc.SortOrder == ColumnSortOrder.Ascending ? SortOrder.Ascending : SortOrder.Descending;
            }
            if (focused != GridControl.InvalidRowHandle && GetVisibleIndex(focused) >= 0) FocusedRowHandle = focused;
            if (scrolled > 0) grid.ScrollValue = scrolled;
            else grid.SyncBar();
            rebuilding = false;
            OnCurrentCellChanged();
            // the selected records stay selected where they are laid now, none of the rows that took their places
            if (selected.Count > 1)
            {
                grid.ClearSelection();
                foreach (var r in rows.Where(r => r.Handle >= 0 && selected.Contains(r.Record))) SelectRow(r.Handle);
                if (grid.SelectedRows.Count == 0) SelectRow(FocusedRowHandle);
            }
            grid.Invalidate();
        }

        List<GridColumn> SortColumns()
        {
            var grouped = Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).ToList();
            var sorted = Columns.Where(c => c.GroupIndex < 0 && c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex < 0 ? int.MaxValue : c.SortIndex).ToList();
            return grouped.Concat(sorted).ToList();
        }

        void BuildRows()
        {
            rows.Clear();
            groups.Clear();
            if (list == null) return;
            var handles = new List<int>(list.Count);
            ExpressionEvaluator evaluator = ReferenceEquals(activeFilter, null) ? null : new ExpressionEvaluator(properties, activeFilter, false);
            for (int i = 0; i < list.Count; i++)
                if (evaluator == null || evaluator.Fit(list[i])) handles.Add(i);
            var keys = SortColumns();
            if (keys.Count > 0)
            {
                var order = handles.Select((h, i) => new { h, i }).ToList();
                order.Sort((a, b) =>
                {
                    foreach (var c in keys)
                    {
                        int r = CompareRows(c, a.h, b.h);
                        if (r != 0) return c.SortOrder == ColumnSortOrder.Descending ? -r : r;
                    }
                    return a.i.CompareTo(b.i);
                });
                handles = order.Select(o => o.h).ToList();
            }
            var groupColumns = keys.Where(c => c.GroupIndex >= 0).ToList();
            if (groupColumns.Count == 0)
            {
                foreach (var h in handles) rows.Add(new RowEntry { Handle = h, Level = 0, Record = list[h] });
                return;
            }
            int nextGroup = -1;
            var current = new object[groupColumns.Count];
            var open = new GroupData[groupColumns.Count];
            bool first = true;
            foreach (var h in handles)
            {
                int level = 0;
                if (!first)
                    while (level < groupColumns.Count && CompareRows(groupColumns[level], h, current[level]) == 0) level++;
                for (int l = first ? 0 : level; l < groupColumns.Count; l++)
                {
                    var value = GetRowCellValue(h, groupColumns[l]);
                    string key = (l > 0 ? open[l - 1].Key + "\u0001" : string.Empty) + groupColumns[l].FieldName + "=" + Convert.ToString(value);
                    var g = new GroupData { Column = groupColumns[l], Value = value, Level = l, Key = key };
                    open[l] = g;
                    current[l] = h;
                    groups[nextGroup] = g;
                    if (IsVisibleLevel(open, l)) rows.Add(new RowEntry { Handle = nextGroup, Level = l });
                    nextGroup--;
                }
                first = false;
                foreach (var g in open) g.ChildCount++;
                if (IsVisibleLevel(open, groupColumns.Count)) rows.Add(new RowEntry { Handle = h, Level = groupColumns.Count, Record = list[h] });
            }
        }

        int CompareRows(GridColumn c, int h1, object h2Boxed) { return CompareRows(c, h1, (int)h2Boxed); }

        bool IsVisibleLevel(GroupData[] open, int level)
        {
            for (int i = 0; i < level; i++) if (!IsExpanded(open[i].Key)) return false;
            return true;
        }

        bool IsExpanded(string key)
        {
            bool e;
            return expanded.TryGetValue(key, out e) ? e : dataController.AutoExpandAllGroups;
        }

        int CompareRows(GridColumn column, int h1, int h2)
        {
            object v1 = GetRowCellValue(h1, column), v2 = GetRowCellValue(h2, column);
            if (column.SortMode == ColumnSortMode.Custom && HasCustomColumnSort)
            {
                var args = new CustomColumnSortEventArgs(column, h1, h2, v1, v2, GetRow(h1), GetRow(h2), column.SortOrder == ColumnSortOrder.None ? ColumnSortOrder.Ascending : column.SortOrder);
                RaiseCustomColumnSort(args);
                if (args.Handled) return args.Result;
            }
            if (column.SortMode == ColumnSortMode.DisplayText) return string.Compare(GetDisplayText(column, v1), GetDisplayText(column, v2), StringComparison.CurrentCulture);
            return CompareValues(v1, v2);
        }

        static int CompareValues(object a, object b)
        {
            if (a is DBNull) a = null;
            if (b is DBNull) b = null;
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            if (a.GetType() == b.GetType() && a is IComparable) return ((IComparable)a).CompareTo(b);
            try { return Comparer.Default.Compare(a, b); }
            catch (ArgumentException) { return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture); }
        }
        #endregion

        #region rows and values
        public int RowCount { get { return rows.Count; } }
        /// <summary>
        /// Only data rows laid in rows are counted here, so rows inside collapsed groups are left
        /// out. DevExpress's DataRowCount counts every data row that passes the filter, whether its
        /// group is collapsed or not.
        /// </summary>
        public int DataRowCount { get { return rows.Count(r => r.Handle >= 0); } }
        public bool IsGroupRow(int rowHandle) { return rowHandle < 0 && groups.ContainsKey(rowHandle); }
        public bool IsDataRow(int rowHandle) { return rowHandle >= 0 && list != null && rowHandle < list.Count; }
        public bool IsValidRowHandle(int rowHandle) { return IsDataRow(rowHandle) || IsGroupRow(rowHandle); }
        public int GetVisibleIndex(int rowHandle) { return rows.FindIndex(r => r.Handle == rowHandle); }
        public int GetVisibleRowHandle(int rowVisibleIndex) { return rowVisibleIndex >= 0 && rowVisibleIndex < rows.Count ? rows[rowVisibleIndex].Handle : GridControl.InvalidRowHandle; }
        /// <summary>
        /// In this stub a data row's handle is its index in the data source, so sorting and
        /// filtering never change it, and these two methods only check the range. In DevExpress,
        /// data row handles follow the shown order, with 0 for the first row after sorting, and
        /// these methods map between the two numberings.
        /// </summary>
        public int GetDataSourceRowIndex(int rowHandle) { return IsDataRow(rowHandle) ? rowHandle : -1; }
        public int GetRowHandle(int dataSourceIndex) { return dataSourceIndex >= 0 && list != null && dataSourceIndex < list.Count ? dataSourceIndex : GridControl.InvalidRowHandle; }
        public int GetRowLevel(int rowHandle) { int i = GetVisibleIndex(rowHandle); return i >= 0 ? rows[i].Level : 0; }

        public object GetRow(int rowHandle) { return IsDataRow(rowHandle) ? list[rowHandle] : null; }
        public DataRow GetDataRow(int rowHandle) { var v = GetRow(rowHandle) as DataRowView; return v != null ? v.Row : null; }
        public object GetFocusedRow() { return GetRow(FocusedRowHandle); }
        public DataRow GetFocusedDataRow() { return GetDataRow(FocusedRowHandle); }

        PropertyDescriptor FindProperty(string fieldName)
        {
            return properties == null || string.IsNullOrEmpty(fieldName) ? null : properties.Find(fieldName, false) ?? properties.Find(fieldName, true);
        }

        public object GetRowCellValue(int rowHandle, GridColumn column) { return column == null ? null : GetRowCellValue(rowHandle, column.FieldName); }
        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            if (IsGroupRow(rowHandle))
            {
                var g = groups[rowHandle];
                return g.Column.FieldName == fieldName ? g.Value : null;
            }
            var row = GetRow(rowHandle);
            if (row == null) return null;
            var pd = FindProperty(fieldName);
            if (pd != null) return pd.GetValue(row);
            return new ExpressionEvaluator(properties, new OperandProperty(fieldName)).Evaluate(row);
        }
        public object GetFocusedRowCellValue(GridColumn column) { return GetRowCellValue(FocusedRowHandle, column); }
        public object GetFocusedRowCellValue(string fieldName) { return GetRowCellValue(FocusedRowHandle, fieldName); }
        public string GetRowCellDisplayText(int rowHandle, GridColumn column) { return GetDisplayText(column, GetRowCellValue(rowHandle, column)); }
        public string GetRowCellDisplayText(int rowHandle, string fieldName) { return GetRowCellDisplayText(rowHandle, Columns.ColumnByFieldName(fieldName)); }

        public void SetRowCellValue(int rowHandle, string fieldName, object value) { SetRowCellValue(rowHandle, Columns.ColumnByFieldName(fieldName), fieldName, value); }
        public void SetRowCellValue(int rowHandle, GridColumn column, object value) { if (column != null) SetRowCellValue(rowHandle, column, column.FieldName, value); }
        public void SetFocusedRowCellValue(string fieldName, object value) { SetRowCellValue(FocusedRowHandle, fieldName, value); }

        void SetRowCellValue(int rowHandle, GridColumn column, string fieldName, object value)
        {
            var row = GetRow(rowHandle);
            var pd = FindProperty(fieldName);
            if (row == null || pd == null || pd.IsReadOnly) return;
            if (value != null && !pd.PropertyType.IsInstanceOfType(value))
            {
                var target = Nullable.GetUnderlyingType(pd.PropertyType) ?? pd.PropertyType;
                try
                {
                    var conv = TypeDescriptor.GetConverter(target);
                    value = value is string && conv.CanConvertFrom(typeof(string)) ? conv.ConvertFromString((string)value) : Convert.ChangeType(value, target);
                }
                catch (Exception) { return; }
            }
            if (Equals(pd.GetValue(row), value)) return;
            pd.SetValue(row, value);
            RaiseCellValueChanged(new CellValueChangedEventArgs(rowHandle, column, value));
            RefreshRow(rowHandle);
        }

        internal string GetDisplayText(GridColumn column, object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            if (column != null && !column.DisplayFormat.IsEmpty) return column.DisplayFormat.GetDisplayText(value);
            if (column != null && column.ColumnEdit != null) return column.ColumnEdit.GetDisplayText(value);
            return Convert.ToString(value);
        }

        public void RefreshRow(int rowHandle)
        {
            int vi = GetVisibleIndex(rowHandle);
            if (vi >= 0 && Grid != null && vi < Grid.RowCount) Grid.InvalidateRow(vi);
        }
        public void InvalidateRow(int rowHandle) { RefreshRow(rowHandle); }
        public override void LayoutChanged() { SyncColumns(); RefreshData(); }

        public void ExpandAllGroups() { foreach (var g in groups.Values) expanded[g.Key] = true; RefreshData(); }
        public void CollapseAllGroups() { foreach (var g in groups.Values) expanded[g.Key] = false; RefreshData(); }
        public bool GetRowExpanded(int rowHandle) { GroupData g; return groups.TryGetValue(rowHandle, out g) && IsExpanded(g.Key); }
        public void SetRowExpanded(int rowHandle, bool expand) { GroupData g; if (groups.TryGetValue(rowHandle, out g)) { expanded[g.Key] = expand; RefreshData(); } }
        public void ExpandGroupRow(int rowHandle) { SetRowExpanded(rowHandle, true); }
        public void CollapseGroupRow(int rowHandle) { SetRowExpanded(rowHandle, false); }
        public int GetChildRowCount(int rowHandle) { GroupData g; return groups.TryGetValue(rowHandle, out g) ? g.ChildCount : 0; }
        #endregion

        #region focus and selection
        public int FocusedRowHandle
        {
            get
            {
                var grid = Grid;
                if (grid == null || grid.CurrentCell == null) return GridControl.InvalidRowHandle;
                return GetVisibleRowHandle(grid.CurrentCell.RowIndex);
            }
            set
            {
                var grid = Grid;
                int vi = GetVisibleIndex(value);
                if (grid == null || vi < 0 || vi >= grid.RowCount) return;
                var col = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).FirstOrDefault();
                if (col == null) return;
                grid.CurrentCell = grid[col.Index, vi];
            }
        }

        public GridColumn FocusedColumn
        {
            get { var grid = Grid; return grid != null && grid.CurrentCell != null ? grid.Columns[grid.CurrentCell.ColumnIndex].Tag as GridColumn : null; }
            set
            {
                var grid = Grid;
                if (grid == null || value == null) return;
                var dc = grid.Columns.Cast<DataGridViewColumn>().FirstOrDefault(c => c.Tag == value);
                int vi = grid.CurrentCell != null ? grid.CurrentCell.RowIndex : 0;
                if (dc != null && vi < grid.RowCount) grid.CurrentCell = grid[dc.Index, vi];
            }
        }

        public int[] GetSelectedRows()
        {
            var grid = Grid;
            if (grid == null) return new int[0];
            var indexes = grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).ToList();
            if (indexes.Count == 0) indexes.AddRange(grid.SelectedCells.Cast<DataGridViewCell>().Select(c => c.RowIndex).Distinct());
            if (indexes.Count == 0 && grid.CurrentCell != null) indexes.Add(grid.CurrentCell.RowIndex);
            return indexes.OrderBy(i => i).Select(GetVisibleRowHandle).Where(h => h != GridControl.InvalidRowHandle).ToArray();
        }

        public int SelectedRowsCount { get { return GetSelectedRows().Length; } }
        public bool IsRowSelected(int rowHandle) { return GetSelectedRows().Contains(rowHandle); }
        public void SelectRow(int rowHandle) { SetRowSelected(rowHandle, true); }
        public void UnselectRow(int rowHandle) { SetRowSelected(rowHandle, false); }
        public void ClearSelection() { if (Grid != null) Grid.ClearSelection(); }
        public void SelectAll() { if (Grid != null) Grid.SelectAll(); }

        void SetRowSelected(int rowHandle, bool selected)
        {
            var grid = Grid;
            int vi = GetVisibleIndex(rowHandle);
            if (grid == null || vi < 0 || vi >= grid.RowCount) return;
            grid.Rows[vi].Selected = selected;
        }

        internal void OnCurrentCellChanged()
        {
            int now = FocusedRowHandle;
            if (rebuilding || now == lastFocused && GetRow(now) == lastFocusedRow) return;
            int prev = lastFocused;
            lastFocused = now;
            lastFocusedRow = GetRow(now);
            RaiseFocusedRowChanged(new FocusedRowChangedEventArgs(prev, now));
        }

        /// <summary>
        /// Every selection change is reported here as Refresh with ControllerRow -1. When one row's
        /// selection changes, DevExpress reports Add or Remove together with that row.
        /// </summary>
        internal void OnGridSelectionChanged() { RaiseSelectionChanged(new SelectionChangedEventArgs()); }
        #endregion

        #region hit test
        public GridHitInfo CalcHitInfo(Point pt) { return CalcHitInfo(pt.X, pt.Y); }
        public GridHitInfo CalcHitInfo(int x, int y) { var info = CreateHitInfo(); FillHitInfo(info, x, y); return info; }
        protected virtual GridHitInfo CreateHitInfo() { return new GridHitInfo(); }

        protected void FillHitInfo(GridHitInfo info, int x, int y)
        {
            info.HitPoint = new Point(x, y);
            var grid = Grid;
            if (grid == null) return;
            var hit = grid.HitTest(x, y);
            info.Column = hit.ColumnIndex >= 0 && hit.ColumnIndex < grid.Columns.Count ? grid.Columns[hit.ColumnIndex].Tag as GridColumn : null;
            info.RowHandle = hit.RowIndex >= 0 ? GetVisibleRowHandle(hit.RowIndex) : GridControl.InvalidRowHandle;
            switch (hit.Type)
            {
                // Any hit on a column header is reported as Column here. DevExpress gives
                // ColumnEdge near the header's right border, and it also reports GroupPanel and
                // Footer hits, which this stub never produces.
                case DataGridViewHitTestType.ColumnHeader: info.HitTest = GridHitTest.Column; break;
                case DataGridViewHitTestType.Cell: info.HitTest = IsGroupRow(info.RowHandle) ? GridHitTest.Row : GridHitTest.RowCell; break;
                case DataGridViewHitTestType.RowHeader: info.HitTest = GridHitTest.RowIndicator; break;
                case DataGridViewHitTestType.TopLeftHeader: info.HitTest = GridHitTest.ColumnButton; break;
                default: info.HitTest = grid.DisplayRectangle.Contains(x, y) ? GridHitTest.EmptyRow : GridHitTest.None; break;
            }
        }
        #endregion

        #region columns and options applied to the DataGridView
        internal override void OnColumnsChanged() { SyncColumns(); RefreshData(); }
        internal override void OnColumnVisibilityChanged(GridColumn column)
        {
            if (syncingColumns) return;
            SyncColumns();
            if (Grid != null && Grid.RowCount != rows.Count) RefreshData();
        }
        internal override void OnColumnChanged(GridColumn column, bool affectsData)
        {
            if (syncingColumns) return;
            SyncColumns();
            if (affectsData) RefreshData(); else if (Grid != null) Grid.Invalidate();
        }

        internal void SyncColumns()
        {
            var grid = Grid;
            if (grid == null || syncingColumns || updates > 0) return;
            syncingColumns = true;
            try
            {
                var visible = Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
                var existing = grid.Columns.Cast<DataGridViewColumn>().ToList();
                bool same = existing.Count == visible.Count && existing.Zip(visible, (d, g) => d.Tag == g && KindMatches(d, g)).All(b => b);
                if (!same)
                {
                    grid.Columns.Clear();
                    foreach (var gc in visible) grid.Columns.Add(CreateGridColumn(gc));
                }
                int display = 0;
                foreach (DataGridViewColumn dc in grid.Columns)
                {
                    var gc = (GridColumn)dc.Tag;
                    dc.HeaderText = gc.Caption;
                    dc.Name = string.IsNullOrEmpty(gc.Name) ? gc.FieldName : gc.Name;
                    if (!optionsView.ColumnAutoWidth) dc.Width = Math.Max(dc.MinimumWidth, gc.Width);
                    dc.DisplayIndex = display++;
                    var pd = FindProperty(gc.FieldName);
                    dc.ReadOnly = !optionsBehavior.Editable || optionsBehavior.ReadOnly || !gc.OptionsColumn.AllowEdit || gc.OptionsColumn.ReadOnly || pd == null || pd.IsReadOnly;
                    dc.SortMode = DataGridViewColumnSortMode.Programmatic;
                    dc.Resizable = optionsCustomization.AllowColumnResizing && gc.OptionsColumn.AllowSize ? DataGridViewTriState.True : DataGridViewTriState.False;
                    if (gc.AppearanceHeader.HasFont) dc.HeaderCell.Style.Font = gc.AppearanceHeader.Font;
                    if (gc.AppearanceCell.HasFont) dc.DefaultCellStyle.Font = gc.AppearanceCell.Font;
                    // Only the font and fore color of AppearanceCell reach the column here; its
                    // BackColor is ignored, while DevExpress paints the column's cells with it.
                    if (!gc.AppearanceCell.ForeColor.IsEmpty) dc.DefaultCellStyle.ForeColor = gc.AppearanceCell.ForeColor;
                }
            }
            finally { syncingColumns = false; }
        }

        bool KindMatches(DataGridViewColumn dc, GridColumn gc) { return dc.GetType() == ColumnKind(gc); }

        Type ColumnKind(GridColumn gc)
        {
            var pd = FindProperty(gc.FieldName);
            var type = pd == null ? typeof(object) : Nullable.GetUnderlyingType(pd.PropertyType) ?? pd.PropertyType;
            if (type == typeof(bool)) return typeof(DataGridViewCheckBoxColumn);
            if (typeof(Image).IsAssignableFrom(type)) return typeof(DataGridViewImageColumn);
            return typeof(DataGridViewTextBoxColumn);
        }

        DataGridViewColumn CreateGridColumn(GridColumn gc)
        {
            var kind = ColumnKind(gc);
            DataGridViewColumn dc;
            if (kind == typeof(DataGridViewCheckBoxColumn))
            {
                var pd = FindProperty(gc.FieldName);
                dc = new DataGridViewCheckBoxColumn { ThreeState = pd != null && Nullable.GetUnderlyingType(pd.PropertyType) != null };
            }
            else if (kind == typeof(DataGridViewImageColumn)) dc = new DataGridViewImageColumn { ImageLayout = DataGridViewImageCellLayout.Zoom };
            else dc = new DataGridViewTextBoxColumn();
            dc.Tag = gc;
            dc.Width = Math.Max(dc.MinimumWidth, gc.Width);
            return dc;
        }

        void ApplyOptions()
        {
            var grid = Grid;
            if (grid == null) return;
            grid.ColumnHeadersVisible = optionsView.ShowColumnHeaders;
            grid.RowHeadersVisible = optionsView.ShowIndicator;
            grid.CellBorderStyle = optionsView.ShowHorzLines && optionsView.ShowVertLines ? DataGridViewCellBorderStyle.Single
                : optionsView.ShowHorzLines ? DataGridViewCellBorderStyle.SingleHorizontal
                : optionsView.ShowVertLines ? DataGridViewCellBorderStyle.SingleVertical : DataGridViewCellBorderStyle.None;
            grid.AutoSizeColumnsMode = optionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            grid.AllowUserToOrderColumns = optionsCustomization.AllowColumnMoving;
            grid.AllowUserToResizeColumns = optionsCustomization.AllowColumnResizing;
            grid.MultiSelect = optionsSelection.MultiSelect;
            if (appearance.Row.HasFont) grid.DefaultCellStyle.Font = appearance.Row.Font;
            if (!appearance.Row.ForeColor.IsEmpty) grid.DefaultCellStyle.ForeColor = appearance.Row.ForeColor;
            if (!appearance.Row.BackColor.IsEmpty) grid.DefaultCellStyle.BackColor = appearance.Row.BackColor;
            if (!appearance.FocusedRow.BackColor.IsEmpty) grid.DefaultCellStyle.SelectionBackColor = appearance.FocusedRow.BackColor;
            if (!appearance.FocusedRow.ForeColor.IsEmpty) grid.DefaultCellStyle.SelectionForeColor = appearance.FocusedRow.ForeColor;
            if (appearance.HeaderPanel.HasFont) grid.ColumnHeadersDefaultCellStyle.Font = appearance.HeaderPanel.Font;
            // a row is never lower than its font's line with the cell's borders and margins (else Mono draws no text in it)
            if (rowHeight > 0) grid.RowTemplate.Height = Math.Max((grid.DefaultCellStyle.Font ?? grid.Font).Height + 6, rowHeight);
            else grid.RowTemplate.Height = grid.DefaultCellStyle.Font != null ? grid.DefaultCellStyle.Font.Height + 9 : 22;
            grid.DefaultCellStyle.Alignment = optionsView.ShowPreview ? DataGridViewContentAlignment.TopLeft : DataGridViewContentAlignment.MiddleLeft;
            SyncColumns();
            if (!refreshPending && list != null) RefreshData();
        }

        void ApplyPreviewHeights()
        {
            var grid = Grid;
            int baseHeight = grid.RowTemplate.Height;
            for (int i = 0; i < rows.Count; i++)
            {
                if (rows[i].Handle < 0) continue;
                grid.Rows[i].Height = Math.Max(2, baseHeight + PreviewHeight(rows[i].Handle));
            }
        }

        int PreviewHeight(int rowHandle)
        {
            int h = Grid.DefaultCellStyle.Font.Height + 4;
            if (MeasurePreviewHeight == null) return h;
            var args = new RowHeightEventArgs(rowHandle, h);
            MeasurePreviewHeight(this, args);
            return Math.Max(0, args.RowHeight);
        }

        internal void OnGridColumnWidthChanged(DataGridViewColumn dc)
        {
            var gc = dc.Tag as GridColumn;
            if (gc != null && !syncingColumns) { syncingColumns = true; gc.Width = dc.Width; syncingColumns = false; }
        }

        internal void OnGridColumnMoved()
        {
            if (syncingColumns || Grid == null) return;
            syncingColumns = true;
            try
            {
                foreach (DataGridViewColumn dc in Grid.Columns) { var gc = dc.Tag as GridColumn; if (gc != null) gc.VisibleIndex = dc.DisplayIndex; }
            }
            finally { syncingColumns = false; }
        }
        #endregion

        #region grid events
        GridColumn ColumnAt(int columnIndex) { var grid = Grid; return grid != null && columnIndex >= 0 && columnIndex < grid.Columns.Count ? grid.Columns[columnIndex].Tag as GridColumn : null; }

        internal void OnCellValueNeeded(DataGridViewCellValueEventArgs e)
        {
            int handle = GetVisibleRowHandle(e.RowIndex);
            e.Value = handle >= 0 ? GetRowCellValue(handle, ColumnAt(e.ColumnIndex)) : null;
        }

        internal void OnCellValuePushed(DataGridViewCellValueEventArgs e)
        {
            int handle = GetVisibleRowHandle(e.RowIndex);
            if (handle >= 0) SetRowCellValue(handle, ColumnAt(e.ColumnIndex), e.Value);
        }

        internal void OnCellBeginEdit(DataGridViewCellCancelEventArgs e)
        {
            var column = ColumnAt(e.ColumnIndex);
            int handle = GetVisibleRowHandle(e.RowIndex);
            if (handle < 0) { e.Cancel = true; return; }
            if (CustomRowCellEdit == null) return;
            var args = new CustomRowCellEditEventArgs(handle, column, column != null ? column.ColumnEdit : null, GetRowCellValue(handle, column));
            CustomRowCellEdit(this, args);
            if (args.RepositoryItem != null && args.RepositoryItem.ReadOnly) e.Cancel = true;
        }

        internal void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            int handle = GetVisibleRowHandle(e.RowIndex);
            var column = ColumnAt(e.ColumnIndex);
            if (handle < 0 || column == null) return;
            if (!(Grid.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) && !(Grid.Columns[e.ColumnIndex] is DataGridViewImageColumn))
            {
                e.Value = GetDisplayText(column, e.Value);
                e.FormattingApplied = true;
            }
            if (RowCellStyle == null) return;
            var baseFont = e.CellStyle.Font ?? Grid.Font;
            var ap = new AppearanceObject();
            ap.Font = baseFont;
            RowCellStyle(this, new RowCellStyleEventArgs(handle, column, ap, GetRowCellValue(handle, column)));
            if (ap.Font != baseFont) e.CellStyle.Font = ap.Font;
            if (!ap.ForeColor.IsEmpty) { e.CellStyle.ForeColor = ap.ForeColor; e.CellStyle.SelectionForeColor = ap.ForeColor; }
            if (!ap.BackColor.IsEmpty) e.CellStyle.BackColor = ap.BackColor;
        }

        internal void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && IsGroupRow(GetVisibleRowHandle(e.RowIndex))) { e.Handled = true; return; }
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || CustomDrawCell == null) return;
            int handle = GetVisibleRowHandle(e.RowIndex);
            if (handle < 0) return;
            var column = ColumnAt(e.ColumnIndex);
            var baseFont = e.CellStyle.Font ?? Grid.Font;
            var ap = new AppearanceObject();
            ap.Font = baseFont;
            ap.ForeColor = e.CellStyle.ForeColor;
            bool selected = (e.State & DataGridViewElementStates.Selected) != 0;
            e.PaintBackground(e.CellBounds, selected);
            var args = new RowCellCustomDrawEventArgs(e.Graphics, e.CellBounds, ap, handle, column, GetRowCellValue(handle, column), Convert.ToString(e.FormattedValue));
            CustomDrawCell(this, args);
            if (args.Handled) { e.Handled = true; return; }
            if (ap.Font != baseFont) e.CellStyle.Font = ap.Font;
            if (ap.ForeColor != e.CellStyle.ForeColor) e.CellStyle.ForeColor = ap.ForeColor;
        }

        internal void OnRowPrePaint(DataGridViewRowPrePaintEventArgs e) { }

        static int VisibleColumnsWidth(DataGridView grid) { return grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).Sum(c => c.Width); }

        /// <summary>Group rows are drawn over the whole row after the (skipped) cells, raising CustomDrawGroupRow first.</summary>
        void PaintGroupRow(Graphics graphics, int rowIndex, Rectangle rowBounds, DataGridViewElementStates state)
        {
            int handle = GetVisibleRowHandle(rowIndex);
            GroupData g;
            if (!groups.TryGetValue(handle, out g)) return;
            var grid = Grid;
            int left = rowBounds.Left + (grid.RowHeadersVisible ? grid.RowHeadersWidth : 0);
            var bounds = new Rectangle(left, rowBounds.Top, Math.Max(1, VisibleColumnsWidth(grid) - grid.HorizontalScrollingOffset), rowBounds.Height - 1);
            var valueText = GetDisplayText(g.Column, g.Value);
            var info = new GridGroupRowInfo
            {
                Bounds = bounds, Graphics = graphics, RowHandle = handle, Level = g.Level, Column = g.Column, EditValue = g.Value,
                GroupValueText = valueText, GroupText = g.Column.Caption + ": " + valueText, IsExpanded = IsExpanded(g.Key), ChildCount = g.ChildCount
            };
            var ap = new AppearanceObject();
            ap.Assign(appearance.GroupRow);
            var args = new RowObjectCustomDrawEventArgs(graphics, bounds, ap, handle, info);
            if (CustomDrawGroupRow != null) CustomDrawGroupRow(this, args);
            if (args.Handled) return;
            bool selected = (state & DataGridViewElementStates.Selected) != 0;
            using (var back = new SolidBrush(selected ? SystemColors.Highlight : ap.BackColor.IsEmpty ? SystemColors.ControlLight : ap.BackColor))
                graphics.FillRectangle(back, bounds);
            int indent = bounds.Left + 4 + g.Level * 16;
            var font = ap.HasFont ? ap.Font : new Font(grid.DefaultCellStyle.Font ?? grid.Font, FontStyle.Bold);
            var fore = selected ? SystemColors.HighlightText : ap.ForeColor.IsEmpty ? SystemColors.ControlText : ap.ForeColor;
            TextRenderer.DrawText(graphics, (info.IsExpanded ? "[-] " : "[+] ") + info.GroupText, font, new Rectangle(indent, bounds.Top, Math.Max(1, bounds.Right - indent), bounds.Height), fore, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
        }

        internal void OnRowPostPaint(DataGridViewRowPostPaintEventArgs e)
        {
            if (IsGroupRow(GetVisibleRowHandle(e.RowIndex))) { PaintGroupRow(e.Graphics, e.RowIndex, e.RowBounds, e.State); return; }
            if (!optionsView.ShowPreview) return;
            int handle = GetVisibleRowHandle(e.RowIndex);
            if (handle < 0) return;
            var grid = Grid;
            int h = e.RowBounds.Height - grid.RowTemplate.Height;
            if (h <= 0) return;
            int left = e.RowBounds.Left + (grid.RowHeadersVisible ? grid.RowHeadersWidth : 0);
            var bounds = new Rectangle(left, e.RowBounds.Bottom - h, Math.Max(1, VisibleColumnsWidth(grid) - grid.HorizontalScrollingOffset), h - 1);
            var ap = new AppearanceObject();
            ap.Assign(appearance.Preview);
            bool selected = (e.State & DataGridViewElementStates.Selected) != 0;
            using (var back = new SolidBrush(selected ? grid.DefaultCellStyle.SelectionBackColor : grid.DefaultCellStyle.BackColor))
                e.Graphics.FillRectangle(back, bounds);
            var args = new RowObjectCustomDrawEventArgs(e.Graphics, bounds, ap, handle, new GridRowInfo { Bounds = bounds, Graphics = e.Graphics, RowHandle = handle });
            if (CustomDrawRowPreview != null) CustomDrawRowPreview(this, args);
            if (args.Handled || string.IsNullOrEmpty(PreviewFieldName)) return;
            TextRenderer.DrawText(e.Graphics, Convert.ToString(GetRowCellValue(handle, PreviewFieldName)), ap.HasFont ? ap.Font : grid.Font, bounds,
                selected ? grid.DefaultCellStyle.SelectionForeColor : SystemColors.GrayText, TextFormatFlags.WordBreak | TextFormatFlags.Left);
        }

        internal void OnColumnHeaderClick(DataGridViewCellMouseEventArgs e)
        {
            var column = ColumnAt(e.ColumnIndex);
            if (column == null || e.Button != MouseButtons.Left || !optionsCustomization.AllowSort || column.OptionsColumn.AllowSort == DefaultBoolean.False) return;
            BeginUpdate();
            try
            {
                var next = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
                if ((Control.ModifierKeys & Keys.Shift) == 0)
                    foreach (var c in Columns) if (c != column && c.GroupIndex < 0) c.SortOrder = ColumnSortOrder.None;
                column.SortOrder = next;
                sorted = true;
            }
            finally { EndUpdate(); }
        }

        internal void OnCellMouseClick(DataGridViewCellMouseEventArgs e)
        {
            int handle = GetVisibleRowHandle(e.RowIndex);
            if (IsGroupRow(handle) && e.Button == MouseButtons.Left) SetRowExpanded(handle, !GetRowExpanded(handle));
        }
        #endregion
    }
}

namespace DevExpress.XtraGrid.Views.BandedGrid
{
    using DevExpress.XtraGrid.Views.BandedGrid.ViewInfo;
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;

    public class BandedGridColumn : GridColumn
    {
        /// <summary>
        /// RowIndex, ColVIndex and OwnerBand are only stored: banded views lay their columns in one
        /// row, as a GridView does, with no band headers. DevExpress arranges banded columns under
        /// their bands.
        /// </summary>
        public int RowIndex { get; set; }
        public int ColVIndex { get; set; }
        public object OwnerBand { get; set; }
    }

    public class BandedGridColumnCollection : GridColumnCollection
    {
        internal BandedGridColumnCollection(ColumnView view) : base(view) { }
        public new BandedGridColumn this[int index] { get { return (BandedGridColumn)base[index]; } }
        public new BandedGridColumn this[string fieldName] { get { return ColumnByFieldName(fieldName); } }
        public new BandedGridColumn ColumnByFieldName(string fieldName) { return base.ColumnByFieldName(fieldName) as BandedGridColumn; }
        public new BandedGridColumn ColumnByName(string name) { return base.ColumnByName(name) as BandedGridColumn; }
        public new BandedGridColumn Add() { return (BandedGridColumn)base.Add(); }
        public new BandedGridColumn AddField(string fieldName) { return (BandedGridColumn)base.AddField(fieldName); }
        public new BandedGridColumn AddVisible(string fieldName) { return (BandedGridColumn)base.AddVisible(fieldName); }
        public new BandedGridColumn AddVisible(string fieldName, string caption) { return (BandedGridColumn)base.AddVisible(fieldName, caption); }
    }

    public class BandedGridView : GridView
    {
        public BandedGridView() : this(null) { }
        public BandedGridView(GridControl grid) : base(grid) { }
        protected override GridColumnCollection CreateColumnCollection() { return new BandedGridColumnCollection(this); }
        protected internal override GridColumn CreateColumn() { return new BandedGridColumn(); }
        public new BandedGridColumnCollection Columns { get { return (BandedGridColumnCollection)base.Columns; } }
        protected override GridHitInfo CreateHitInfo() { return new BandedGridHitInfo(); }
        public new BandedGridHitInfo CalcHitInfo(Point pt) { return (BandedGridHitInfo)base.CalcHitInfo(pt); }
        public new BandedGridHitInfo CalcHitInfo(int x, int y) { return (BandedGridHitInfo)base.CalcHitInfo(x, y); }
    }

    public class AdvBandedGridView : BandedGridView
    {
        public AdvBandedGridView() : this(null) { }
        public AdvBandedGridView(GridControl grid) : base(grid) { }
    }
}

namespace DevExpress.XtraGrid.Views.BandedGrid.ViewInfo
{
    using DevExpress.XtraGrid.Views.Grid.ViewInfo;

    public enum BandedGridHitTest { None, Column, ColumnEdge, ColumnButton, RowCell, Row, RowIndicator, GroupPanel, EmptyRow, RowEdge, Footer, RowPreview, Band, BandEdge, BandPanel }

    /// <summary>A grid hit with the banded hit kinds.</summary>
    public class BandedGridHitInfo : GridHitInfo
    {
        public new BandedGridHitTest HitTest
        {
            get { return (BandedGridHitTest)Enum.Parse(typeof(BandedGridHitTest), base.HitTest.ToString()); }
            // Band, BandEdge and BandPanel are stored as Column, so reading HitTest back gives
            // Column for them, unlike DevExpress, which keeps the band kinds.
            set { base.HitTest = (GridHitTest)Enum.Parse(typeof(GridHitTest), value.ToString() == "Band" || value.ToString() == "BandEdge" || value.ToString() == "BandPanel" ? "Column" : value.ToString()); }
        }
        public object Band { get; set; }
        /// <summary>
        /// InBandPanel is always false in this stub; DevExpress gives true for a point over the
        /// band panel.
        /// </summary>
        public bool InBandPanel { get { return false; } }
    }
}

namespace DevExpress.XtraGrid.Views.Layout
{
    // The project only imports this namespace; nothing in it is called.
    internal static class LayoutViewNamespaceMarker { }
}
