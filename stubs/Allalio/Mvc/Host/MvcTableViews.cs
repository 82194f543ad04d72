// Stand-in for the maker's framework: grid views (DataGridView), tree views (TreeView), the admin view (tree on
// the left, the selected node's view on the right) and detail views (a panel of labelled editors).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Host
{
    /// <summary>Common part of grid and tree views: focus, selection and key lookup over the rows.</summary>
    public abstract class MvcTableViewBase : MvcBaseView, IMvcTableView, IMvcViewHitTestSupport, IMvcDataObjectTrackingService,
        Allalio.Bf.Client.Mvc.Controllers.IMvcViewNextFocusAndSelectValueProvider
    {
        private Allalio.Components.DataObjectTracker.AllalioDataObjectTracker tracker;

        /// <summary>Tracks the changes of the rows edited in the table.</summary>
        public Allalio.Components.DataObjectTracker.AllalioDataObjectTracker Tracker
        {
            get
            {
                return tracker ?? (tracker = NewTracker());
            }
        }

        protected MvcTableViewBase(ICfgView viewInfo, IKernel kernel, MvcViewKind kind) : base(viewInfo, kernel, kind) { }

        public event EventHandler FocusChanged;

        protected void RaiseFocusChanged()
        {
            if (FocusChanged != null) FocusChanged(this, EventArgs.Empty);
            Publish(MvcEventKeys.DataObjectFocused, EventArgs.Empty);
        }

        // the row focused and the rows selected once the data is read again
        private readonly List<object> nextSelection = new List<object>();
        public object NextFocusId { get; set; }
        public void SelectionClear() { nextSelection.Clear(); }
        public void SelectionAddValue(object value) { nextSelection.Add(value); }
        public void FocuseTo(object id) { NextFocusId = id; SetFocus(id); }

        /// <summary>A refresh keeps the focused row focused (unless a row to focus next is given).</summary>
        public override void RefreshData(bool first = false)
        {
            if (NextFocusId == null && !first) NextFocusId = KeyOf(GetFocusedDataObject());
            base.RefreshData(first);
        }

        protected override void OnDataRefreshed()
        {
            // a row focused already stays where it is shown (focused again, the grid would scroll it into sight)
            if (NextFocusId != null && !Equals(KeyOf(GetFocusedDataObject()), NextFocusId)) SetFocus(NextFocusId);
            if (nextSelection.Count > 0) SetSelection(nextSelection.ToList());
            NextFocusId = null;
            nextSelection.Clear();
        }

        public abstract object GetFocusedDataObject();
        public abstract object[] GetSelectedDataObjects();
        public abstract void SetFocus(object keyValue);
        public abstract bool IsItem(int x, int y);
        public abstract object GetDataObject(int x, int y);

        public PropertyDescriptorCollection PropertyDescriptors
        {
            get
            {
                var list = Rows as ITypedList;
                if (list != null) return list.GetItemProperties(null);
                var first = Rows.Cast<object>().FirstOrDefault();
                return first == null ? new PropertyDescriptorCollection(new PropertyDescriptor[0]) : TypeDescriptor.GetProperties(first);
            }
        }

        public bool HasFocusedValue() { return GetFocusedDataObject() != null; }
        public T GetFocusedKeyValue<T>() { return Convert<T>(KeyOf(GetFocusedDataObject())); }
        public T GetFocusedValue<T>(string propertyName) { return Convert<T>(ValueOf(GetFocusedDataObject(), propertyName)); }
        public int GetSelectedCount() { return GetSelectedDataObjects().Length; }
        public bool HasSelectedValues() { return GetSelectedDataObjects().Length > 0; }
        public IEnumerable<T> GetSelectedKeyValues<T>() { return GetSelectedDataObjects().Select(r => Convert<T>(KeyOf(r))).ToList(); }
        public IEnumerable<T> GetSelectedValues<T>(string propertyName) { return GetSelectedDataObjects().Select(r => Convert<T>(ValueOf(r, propertyName))).ToList(); }

        public object GetDataObject(int rowHandle)
        {
            var rows = Rows;
            return rowHandle >= 0 && rowHandle < rows.Count ? rows[rowHandle] : null;
        }

        public object GetDataObjectByKey(object keyValue)
        {
            return Rows.Cast<object>().FirstOrDefault(r => Equals(KeyOf(r), keyValue));
        }

        public virtual void MakeFocusedVisible() { }

        public void SetFocuseWithSelect(object keyValue)
        {
            SetFocus(keyValue);
            SetSelection(new[] { keyValue });
        }

        /// <summary>The user's filter of the view (applied by the data source controllers).</summary>
        public DevExpress.Data.Filtering.CriteriaOperator ViewUserFilter { get; private set; }

        public void SetViewUserFilter(DevExpress.Data.Filtering.CriteriaOperator filter, bool addToHistory = false)
        {
            ViewUserFilter = filter;
            ReplaceNavigatorFilters(filter);
            RefreshData();
        }

        /// <summary>A user's filter of a field a navigator filters by (a related list opened for a folder) replaces the navigator's choice.</summary>
        private void ReplaceNavigatorFilters(DevExpress.Data.Filtering.CriteriaOperator filter)
        {
            var layout = this.CurrentLayout();
            var navigators = layout == null || ReferenceEquals(filter, null) ? null : layout.ChildNodes.OfType<Allalio.Bf.Configuration.Views.ICfgTableViewFilter>().FirstOrDefault();
            Func<object, string[]> fields = f => System.Text.RegularExpressions.Regex.Matches(System.Convert.ToString(f), @"\[([^\]]+)\]").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value).ToArray();
            foreach (var item in navigators == null ? Enumerable.Empty<Allalio.Bf.Configuration.Views.ICfgTableViewFilterItem>() : navigators.Items().Where(i => i.Active && fields(i.Filter).Intersect(fields(filter)).Any()))
                item.Active = false;
        }

        public virtual string FindHitItemName(int x, int y) { return null; }

        public void SetViewUserFilterWithHystoryUpdate(DevExpress.Data.Filtering.CriteriaOperator filter, bool refresh)
        {
            ViewUserFilter = filter;
            ReplaceNavigatorFilters(filter);
            if (refresh) RefreshData();
        }

        /// <summary>The user's filter and the active filters of the navigators.</summary>
        public DevExpress.Data.Filtering.CriteriaOperator CalcViewUserFilter()
        {
            var layout = this.CurrentLayout();
            var filter = layout == null ? null : layout.ChildNodes.OfType<Allalio.Bf.Configuration.Views.ICfgTableViewFilter>().FirstOrDefault();
            return filter == null ? ViewUserFilter : ViewUserFilter & DevExpress.Data.Filtering.CriteriaOperator.And(filter.Items().Where(i => i.Active).Select(i => i.Filter));
        }

        /// <summary>Focuses the given data object.</summary>
        public void SetFocusObject(object dataObject) { SetFocus(KeyOf(dataObject)); }

        /// <summary>Selects the given data objects.</summary>
        public void SetSelectionObjects(IEnumerable<object> dataObjects)
        {
            SetSelection((dataObjects ?? new object[0]).Select(KeyOf).ToList());
        }

        public abstract void SetSelection(IEnumerable keys);
    }

    /// <summary>A grid view shown by a GridControl (a DataGridView) with its GridView.</summary>
    public class MvcGridViewBase : MvcTableViewBase
    {
        private GridControl grid;
        private DevExpress.XtraGrid.Views.BandedGrid.AdvBandedGridView gridView;

        public MvcGridViewBase(ICfgView viewInfo, IKernel kernel) : base(viewInfo, kernel, MvcViewKind.Grid) { }

        public GridControl Grid { get { var c = Control; return grid; } }
        public override DevExpress.XtraGrid.Views.BandedGrid.AdvBandedGridView ControlGridView { get { var c = Control; return gridView; } }

        protected override Control CreateControl()
        {
            grid = new GridControl { Dock = DockStyle.Fill };
            gridView = new DevExpress.XtraGrid.Views.BandedGrid.AdvBandedGridView(grid);
            grid.MainView = gridView;
            gridView.OptionsBehavior.Editable = false;
            gridView.OptionsSelection.MultiSelect = true;
            gridView.FocusedRowChanged += (o, e) => RaiseFocusChanged();
            gridView.RowCellStyle += (o, e) => Publish(MvcEventKeys.RowCellStyle, e);
            gridView.CellValueChanged += (o, e) => EditCell(e);
            // a server-mode list reads its next rows when the grid scrolls to its end, and sorts on the server
            grid.Scroll += (o, e) =>
            {
                var list = DataSource as Allalio.Bf.Client.Mvc.DataSource.MvcListServerDataSource;
                // (Mono keeps no first displayed row while scrolling: the end is where the scrolled rows' height reaches)
                if (list != null && (grid.FirstDisplayedScrollingRowIndex + grid.DisplayedRowCount(true) >= list.Count
                    || grid.VerticalScrollingOffset + grid.ClientSize.Height - grid.ColumnHeadersHeight >= grid.Rows.GetRowsHeight(DataGridViewElementStates.Visible))) list.LoadMore();
            };
            grid.ColumnHeaderMouseClick += (o, e) =>
            {
                var list = DataSource as Allalio.Bf.Client.Mvc.DataSource.MvcListServerDataSource;
                var column = grid.Columns[e.ColumnIndex].Tag as DevExpress.XtraGrid.Columns.GridColumn;
                if (list == null || column == null) return;
                var sorted = list.Sorting == null ? null : list.Sorting.FirstOrDefault(i => ((DevExpress.Data.Filtering.OperandProperty)i.SortExpression).PropertyName == column.FieldName);
                var focused = KeyOf(GetFocusedDataObject());
                list.Sort(column.FieldName, sorted != null && !sorted.IsDesc);
                // the focused row stays focused where the sorted rows have it
                if (focused != null) SetFocus(focused);
            };
            grid.CellValuePushed += (o, e) => edited = gridView.GetRowCellValue(gridView.GetVisibleRowHandle(e.RowIndex), grid.Columns[e.ColumnIndex].Tag as DevExpress.XtraGrid.Columns.GridColumn);
            grid.SelectionChanged += (o, e) => Publish(MvcEventKeys.ViewSelectionChanged, EventArgs.Empty);
            grid.ColumnAdded += (o, e) => e.Column.HeaderCell.ContextMenuStrip = QuickFilterMenu(e.Column);
            // a right click on a column header opens the column's menu (its quick filters), not the rows' popup menu
            Bus.Subscribe(MvcEventKeys.View_PopupMenuShowing, (o, e) =>
            {
                var args = (Allalio.Bf.Client.Mvc.Controllers.EntityListController.MvcPopupMenuShowingEventArgs)e;
                var hit = grid.HitTest(args.Location.X, args.Location.Y);
                if (hit.Type != DataGridViewHitTestType.ColumnHeader || hit.ColumnIndex < 0) return;
                args.Cancel = true;
                var menu = grid.Columns[hit.ColumnIndex].HeaderCell.ContextMenuStrip;
                if (menu != null) grid.BeginInvoke((Action)(() => menu.Show(grid, args.Location)));
            });
            grid.MouseClick += (o, e) => { Publish(MvcEventKeys.MouseClick, e); ClickHyperLink(e); };
            // a links cell shows the titles of its links
            grid.CellFormatting += (o, e) => { var links = e.Value as Allalio.Bf.Server.EntityManager.Configuration.BfdEntityLinkItem[]; if (links != null) { e.Value = string.Join(", ", links.Select(i => i.Title)); e.FormattingApplied = true; } };
            // a rich text cell shows its text
            grid.CellFormatting += (o, e) => { var text = e.Value as string; if (text != null && text.StartsWith(@"{\rtf", StringComparison.Ordinal)) { e.Value = Allalio.Components.Controls.RtfEditor.RtfEdit.PlainText(text); e.FormattingApplied = true; } };
            // a search result's content cell shows its text (the found words with the text around them)
            grid.CellFormatting += (o, e) => { var chunks = e.Value as Allalio.Components.Controls.HightlightEdit.AllalioStringChunk[]; if (chunks != null) { e.Value = string.Concat(chunks.Select(i => i.Text)); e.FormattingApplied = true; } };
            grid.MouseMove += (o, e) => Publish(MvcEventKeys.MouseMove, e);
            // rows dragged with the left button (past the drag size) carry the view's focused and selected keys
            var down = Point.Empty;
            grid.MouseDown += (o, e) => down = e.Location;
            grid.MouseMove += (o, e) =>
            {
                if (e.Button == MouseButtons.Left && IsItem(down.X, down.Y) && (Math.Abs(e.X - down.X) > SystemInformation.DragSize.Width || Math.Abs(e.Y - down.Y) > SystemInformation.DragSize.Height))
                    grid.DoDragDrop(DragData(), DragDropEffects.Move | DragDropEffects.Copy);
            };
            grid.MouseDoubleClick += (o, e) => { if (IsItem(e.X, e.Y)) Publish(MvcEventKeys.MouseDoubleClick, e); };
            grid.KeyDown += (o, e) => Publish(MvcEventKeys.ProcessKey, e);
            return grid;
        }

        /// <summary>What a drag of the view's rows carries: the view and the keys of its focused and selected rows.</summary>
        public DataObject DragData()
        {
            return new DataObject(new Allalio.Bf.Client.Mvc.Controllers.Common.MvcDragDropContext(this, KeyOf(GetFocusedDataObject()), GetSelectedDataObjects().Select(KeyOf).ToArray()));
        }

        /// <summary>The quick filter of a column: its menu lists the check items the controllers offer; a click filters the view by one.</summary>
        private ContextMenuStrip QuickFilterMenu(DataGridViewColumn column)
        {
            var menu = new ContextMenuStrip();
            menu.Opened += MvcTemplate.KeepOnScreen;
            menu.Opening += (o, e) =>
            {
                var field = column.Tag as DevExpress.XtraGrid.Columns.GridColumn;
                var args = new Allalio.Bf.Client.Mvc.Views.QuickFilters.MvcGetQuickFilterItemsEventArgs(field == null ? column.DataPropertyName : field.FieldName);
                // the request goes out under both keys the controllers take it by (a grid's ViewUpdating is the values' request)
                Publish(MvcEventKeys.ViewUpdating, args);
                Publish(MvcEventKeys.QuickFilterItems, args);
                menu.Items.Clear();
                foreach (var item in args.Items.OfType<Allalio.Bf.Client.Mvc.Views.QuickFilters.MvcQuickFilterCheckItem>())
                {
                    var criteria = item.Criteria;
                    menu.Items.Add(item.Caption, null, (s, a) => SetViewUserFilterWithHystoryUpdate(criteria, true));
                }
                e.Cancel = menu.Items.Count == 0;
            };
            return menu;
        }

        /// <summary>A click on a filled cell of a hyperlink column (the expression editor's) publishes HyperLinkClick with its url.</summary>
        private void ClickHyperLink(MouseEventArgs e)
        {
            var hit = grid.HitTest(e.X, e.Y);
            var column = hit.Type == DataGridViewHitTestType.Cell ? grid.Columns[hit.ColumnIndex].Tag as DevExpress.XtraGrid.Columns.GridColumn : null;
            var items = ViewInfo is ICfgTableView ? ((ICfgTableView)ViewInfo).Items().Items() : Enumerable.Empty<ICfgTableViewItem>();
            var item = column == null ? null : items.FirstOrDefault(i => i.Name == column.FieldName && i.EditorName == Allalio.Components.AllalioEditorKind.ExpressionEditor.ToString());
            var url = item == null ? null : grid[hit.ColumnIndex, hit.RowIndex].Value as string;
            if (string.IsNullOrEmpty(url)) return;
            Publish(MvcEventKeys.HyperLinkClick, new Allalio.Bf.Client.Mvc.Controllers.MvcHyperLinkClickEventArgs(gridView.GetRow(gridView.GetVisibleRowHandle(hit.RowIndex)), item.Name, url));
        }

        protected override void OnDataSourceChanged()
        {
            var c = Control;
            if (!ReferenceEquals(grid.DataSource, DataSource)) { grid.DataSource = DataSource; ApplyLayoutColumns(); }
            else gridView.RefreshData();
        }

        private object edited;

        /// <summary>A value edited in a cell is written by the view's data edit service; a refused one is taken back.</summary>
        private void EditCell(DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            var service = Controllers.OfType<Allalio.Bf.Client.Mvc.Controllers.NewDataSource.IMvcDataEditService>().FirstOrDefault();
            if (service == null || e.Column == null) return;
            var row = gridView.GetRow(e.RowHandle);
            Action cancel = () => TypeDescriptor.GetProperties(row)[e.Column.FieldName].SetValue(row, edited);
            try { service.DoEdit(row, new Dictionary<string, object> { { e.Column.FieldName, e.Value } }, cancel); }
            catch (Exception ex)
            {
                ReportError(ex);
                cancel();
            }
        }

        public override object GetFocusedDataObject()
        {
            var c = Control;
            return gridView.GetRow(gridView.FocusedRowHandle);
        }

        public override object[] GetSelectedDataObjects()
        {
            var c = Control;
            return gridView.GetSelectedRows().Select(h => gridView.GetRow(h)).Where(r => r != null).ToArray();
        }

        private int HandleOf(object keyValue)
        {
            var rows = Rows;
            for (int i = 0; i < rows.Count; i++)
                if (Equals(KeyOf(rows[i]), keyValue)) return i;
            return GridControl.InvalidRowHandle;
        }

        public override void SetFocus(object keyValue)
        {
            var c = Control;
            var handle = HandleOf(keyValue);
            // a server-mode list reads its next pages until it holds the row
            var list = DataSource as Allalio.Bf.Client.Mvc.DataSource.MvcListServerDataSource;
            for (var count = -1; handle == GridControl.InvalidRowHandle && list != null && list.Count > count; handle = HandleOf(keyValue)) { count = list.Count; list.LoadMore(); }
            if (handle == GridControl.InvalidRowHandle) return;
            gridView.ClearSelection();
            gridView.FocusedRowHandle = handle;
            gridView.SelectRow(handle);
        }

        public override void SetSelection(IEnumerable keys)
        {
            var c = Control;
            gridView.ClearSelection();
            foreach (var key in (keys ?? new object[0]).Cast<object>())
            {
                var handle = HandleOf(key);
                if (handle != GridControl.InvalidRowHandle) gridView.SelectRow(handle);
            }
        }

        public override void MakeFocusedVisible()
        {
            var c = Control;
            if (grid.CurrentCell != null) grid.FirstDisplayedScrollingRowIndex = grid.CurrentCell.RowIndex;
        }

        public int RowHandleAt(int x, int y)
        {
            var c = Control;
            var hit = gridView.CalcHitInfo(x, y);
            return hit.InRow ? hit.RowHandle : GridControl.InvalidRowHandle;
        }

        public override bool IsItem(int x, int y) { return RowHandleAt(x, y) >= 0; }

        /// <summary>The item of a list cell (a links cell) at the point: the cell's width is shared by its items in their order.</summary>
        public override Allalio.Bf.Client.Mvc.Views.MvcListItemViewInfo FindListItemViewInfo(int x, int y)
        {
            var c = Control;
            var hit = grid.HitTest(x, y);
            var items = hit.Type == DataGridViewHitTestType.Cell ? grid[hit.ColumnIndex, hit.RowIndex].Value as Array : null;
            if (items == null || items.Length == 0 || items is byte[]) return null;
            var cell = grid.GetCellDisplayRectangle(hit.ColumnIndex, hit.RowIndex, false);
            return new Allalio.Bf.Client.Mvc.Views.MvcListItemViewInfo(items.GetValue(Math.Min(items.Length - 1, Math.Max(0, (x - cell.X) * items.Length / Math.Max(1, cell.Width)))));
        }

        public override string FindHitItemName(int x, int y)
        {
            var c = Control;
            var hit = gridView.CalcHitInfo(x, y);
            return hit.Column == null ? null : hit.Column.FieldName;
        }

        public int GetGridRowHandle(object keyValue) { return HandleOf(keyValue); }


        public override object GetDataObject(int x, int y) { var h = RowHandleAt(x, y); return h >= 0 ? gridView.GetRow(h) : null; }
        public bool IsEmptySpace(int x, int y) { return RowHandleAt(x, y) == GridControl.InvalidRowHandle; }

        public bool CanPrev(object dataObject) { return GetPrevObject(dataObject) != null; }
        public bool CanNext(object dataObject) { return GetNextObject(dataObject) != null; }
        public object GetPrevObject(object dataObject) { return Beside(dataObject, -1); }
        public object GetNextObject(object dataObject) { return Beside(dataObject, 1); }

        // the row shown above (step -1) or below (1) the data object's row, as the grid filters and sorts them, else null
        private object Beside(object dataObject, int step)
        {
            var c = Control;
            var handle = Rows.IndexOf(dataObject);
            var shown = handle < 0 ? -1 : gridView.GetVisibleIndex(handle);
            return shown < 0 ? null : gridView.GetRow(gridView.GetVisibleRowHandle(shown + step));
        }

        /// <summary>Applies the grouping and sorting of the current layout's columns to the grid's columns.</summary>
        public void LoadControlLayout()
        {
            ApplyLayoutColumns();
            Publish(MvcEventKeys.ViewSettingsLoaded, EventArgs.Empty);
        }

        /// <summary>Shows the grid's columns as the current layout has them (hidden when the layout hides them or has no
        /// such column, or the view's item is hidden), with their grouping and sorting.</summary>
        private void ApplyLayoutColumns()
        {
            var layout = this.CurrentLayout();
            // a grid that filters its rows itself shows the rows its layout's filter accepts
            var localFilter = layout != null && ViewInfo is Allalio.Bf.Configuration.Views.GridView.ICfgGridView && ((Allalio.Bf.Configuration.Views.GridView.ICfgGridView)ViewInfo).LocalFilteringEnabled ? Allalio.Bf.CfgViewModel.GetViewFilter(layout).Filter : null;
            if (!ReferenceEquals(localFilter, null)) ControlGridView.ActiveFilterCriteria = localFilter;
            var items = layout == null ? new List<Allalio.Bf.Configuration.Views.GridView.ICfgTableViewColumn>() : Allalio.Bf.CfgViewModel.Columns(layout).ToList();
            var hidden = ViewInfo == null ? new List<string>() : ViewInfo.Items().Items().Where(i => i.Hidden).Select(i => i.Name).ToList();
            if (items.Count == 0 && hidden.Count == 0) return;
            ControlGridView.BeginUpdate();
            foreach (var column in ControlGridView.Columns.ToList())
            {
                var item = items.FirstOrDefault(i => i.ItemName == column.FieldName);
                column.VisibleIndex = hidden.Contains(column.FieldName) || (item == null && items.Count > 0) ? -1 : item == null ? column.VisibleIndex : item.VisibleIndex;
                if (item == null) continue;
                column.GroupIndex = item.GroupIndex;
                column.SortIndex = item.SortIndex;
                if (item.SortIndex >= 0 && item.SortOrder != DevExpress.Data.ColumnSortOrder.None) column.SortOrder = item.SortOrder;
            }
            ControlGridView.EndUpdate();
        }

        /// <summary>A click on the check-box column of the property toggles it for the focused / selected rows.</summary>
        public void ProcessCheckBox_MouseClick<T>(MouseEventArgs e, Expression<Func<T, bool>> property, Action<T, T[]> check) where T : class
        {
            ProcessCheckBox_MouseClick(e, property, check, false, true, null);
        }

        public bool ProcessCheckBox_MouseClick<T>(MouseEventArgs e, Expression<Func<T, bool>> property, Action<T, T[]> check, bool onlyFocused, bool handled, Action<T> after) where T : class
        {
            var c = Control;
            var hit = gridView.CalcHitInfo(e.X, e.Y);
            var member = (property.Body as UnaryExpression == null ? property.Body : ((UnaryExpression)property.Body).Operand) as MemberExpression;
            if (!hit.InRow || hit.Column == null || member == null || hit.Column.FieldName != member.Member.Name) return false;
            var row = gridView.GetRow(hit.RowHandle) as T;
            if (row == null) return false;
            // taken before the check, which may be refused: the clicked cell keeps the stored value
            grid.ClickHandled = handled;
            check(row, onlyFocused ? new[] { row } : GetSelectedDataObjects().OfType<T>().ToArray());
            if (after != null) after(row);
            gridView.RefreshData();
            return handled;
        }

        public void ProcessCheckBox_ProcessKey<T>(KeyEventArgs e, Action<T, T[]> check) where T : class { ProcessCheckBox_ProcessKey(e, check, true); }

        public void ProcessCheckBoxClick<T>(int x, int y, string propertyName, Action<T, T[]> check, bool handled) where T : class
        {
            var c = Control;
            var hit = gridView.CalcHitInfo(x, y);
            if (!hit.InRow || hit.Column == null || hit.Column.FieldName != propertyName) return;
            var row = gridView.GetRow(hit.RowHandle) as T;
            if (row != null) check(row, GetSelectedDataObjects().OfType<T>().ToArray());
            gridView.RefreshData();
            grid.ClickHandled = handled;
        }

        /// <summary>Space toggles the focused row.</summary>
        public void ProcessCheckBox_ProcessKey<T>(KeyEventArgs e, Action<T, T[]> check, bool handled) where T : class
        {
            if (e.KeyCode != Keys.Space || e.Modifiers != Keys.None) return;
            var row = GetFocusedDataObject() as T;
            if (row == null) return;
            check(row, GetSelectedDataObjects().OfType<T>().ToArray());
            e.Handled = handled;
            ControlGridView.RefreshData();
        }

        protected override void OnDataRefreshed() { if (gridView != null) gridView.RefreshData(); base.OnDataRefreshed(); }
    }

    /// <summary>A tree view shown by a TreeList (a TreeView); rows are linked by key and parent key properties.</summary>
    public class MvcTreeViewBase : MvcTableViewBase, IMvcTreeView
    {
        private TreeList tree;

        public MvcTreeViewBase(ICfgView viewInfo, IKernel kernel, MvcViewKind kind = MvcViewKind.Tree) : base(viewInfo, kernel, kind) { }

        public bool HideSortMarker { get; set; }
        public TreeList TreeListControl { get { var c = Control; return tree; } }

        protected override Control CreateControl()
        {
            tree = new ViewTreeList(this) { Dock = DockStyle.Fill, KeyFieldName = "Id", ParentFieldName = "ParentId", AllowDrop = true };
            tree.OptionsBehavior.Editable = false;
            // nodes dragged onto a node: its middle puts them below it, its top or bottom edge before or after it; a node pressed
            // outside the selection is focused and dragged alone (under Mono it is selected only when the mouse is let go)
            tree.ItemDrag += (o, e) =>
            {
                if (!tree.Selection.Contains((TreeListNode)e.Item)) tree.FocusedNode = (TreeListNode)e.Item;
                tree.DoDragDrop(tree.Selection.ToArray(), DragDropEffects.Move);
            };
            tree.DragOver += (o, e) => e.Effect = e.Data.GetDataPresent(typeof(TreeListNode[])) ? DragDropEffects.Move : DragDropEffects.None;
            tree.DragDrop += (o, e) =>
            {
                var nodes = e.Data.GetData(typeof(TreeListNode[])) as TreeListNode[];
                var point = tree.PointToClient(new System.Drawing.Point(e.X, e.Y));
                var target = tree.GetNodeAt(point) as TreeListNode;
                if (nodes == null || target == null || nodes.Contains(target)) return;
                var quarter = target.Bounds.Height / 4;
                var direction = point.Y < target.Bounds.Top + quarter ? DragInsertDirection.Before
                    : point.Y >= target.Bounds.Bottom - quarter ? DragInsertDirection.After : DragInsertDirection.Add;
                Publish(MvcEventKeys.TreeViewAfterDragNodes, new Allalio.Bf.Client.Mvc.Controllers.TreeView.MvcTreeViewAfterDragNodes(nodes, target, direction));
            };
            tree.FocusedNodeChanged += (o, e) => { RaiseFocusChanged(); Publish(MvcEventKeys.ViewSelectionChanged, EventArgs.Empty); };
            tree.MouseClick += (o, e) => Publish(MvcEventKeys.MouseClick, e);
            tree.MouseDoubleClick += (o, e) => Publish(MvcEventKeys.MouseDoubleClick, e);
            tree.KeyDown += (o, e) => Publish(MvcEventKeys.ProcessKey, e);
            return tree;
        }

        protected override void OnDataSourceChanged()
        {
            var c = Control;
            if (!ReferenceEquals(tree.DataSource, DataSource)) { tree.DataSource = DataSource; ApplyLayoutColumns(); }
            else tree.RefreshDataSource();
            if (tree.FocusedNode == null && tree.Nodes.Count > 0)
            {
                foreach (var node in tree.AllNodes().ToList())
                {
                    var expanded = TypeDescriptor.GetProperties(tree.GetDataRecordByNode(node) ?? new object())["Expanded"];
                    if (expanded == null || Equals(expanded.GetValue(tree.GetDataRecordByNode(node)), true)) node.Expanded = true;
                }
                tree.FocusedNode = tree.Nodes.First();
            }
        }

        /// <summary>Shows the tree's columns as the current layout has them (hidden items and columns it lacks are hidden).</summary>
        private void ApplyLayoutColumns()
        {
            var layout = this.CurrentLayout();
            var items = layout == null ? new List<Allalio.Bf.Configuration.Views.GridView.ICfgTableViewColumn>() : Allalio.Bf.CfgViewModel.Columns(layout).ToList();
            var hidden = ViewInfo == null ? new List<string>() : ViewInfo.Items().Items().Where(i => i.Hidden).Select(i => i.Name).ToList();
            tree.BeginUpdate();
            foreach (var column in tree.Columns.ToList())
            {
                var item = items.FirstOrDefault(i => i.ItemName == column.FieldName);
                column.VisibleIndex = hidden.Contains(column.FieldName) || (item == null && items.Count > 0) ? -1 : item == null ? column.VisibleIndex : item.VisibleIndex;
            }
            tree.EndUpdate();
        }

        public TreeListNode GetNodeByKey(object key) { var c = Control; return key == null ? null : tree.FindNodeByKeyID(key); }
        public object GetDataRowByNode(TreeListNode node) { var c = Control; return tree.GetDataRecordByNode(node); }
        public object GetDataObject(TreeListNode node) { return GetDataRowByNode(node); }
        public object GetKeyValueForNode(TreeListNode node) { return KeyOf(GetDataRowByNode(node)); }

        public object[] FilterDuplicateChilds(object[] keys)
        {
            var set = new HashSet<object>(keys ?? new object[0]);
            return (keys ?? new object[0]).Where(k =>
            {
                var node = GetNodeByKey(k);
                for (var p = node == null ? null : node.ParentNode; p != null; p = p.ParentNode)
                    if (set.Contains(GetKeyValueForNode(p))) return false;
                return true;
            }).ToArray();
        }

        public override object GetFocusedDataObject() { var c = Control; return tree.GetDataRecordByNode(tree.FocusedNode); }

        public override object[] GetSelectedDataObjects()
        {
            var c = Control;
            var selected = tree.Selection.Select(n => tree.GetDataRecordByNode(n)).Where(r => r != null).ToArray();
            if (selected.Length > 0) return selected;
            var f = GetFocusedDataObject();
            return f == null ? new object[0] : new[] { f };
        }

        public override void SetFocus(object keyValue)
        {
            var node = GetNodeByKey(keyValue);
            if (node != null) tree.FocusedNode = node;
        }

        public override void SetSelection(IEnumerable keys)
        {
            var c = Control;
            tree.Selection.Clear();
            foreach (var key in (keys ?? new object[0]).Cast<object>())
            {
                var node = GetNodeByKey(key);
                if (node != null) tree.Selection.Add(node);
            }
        }

        public override void MakeFocusedVisible() { var c = Control; if (tree.FocusedNode != null) tree.FocusedNode.EnsureVisible(); }

        public override bool IsItem(int x, int y) { var c = Control; return tree.GetNodeAt(x, y) != null; }

        public override object GetDataObject(int x, int y) { var c = Control; return tree.GetDataRecordByNode(tree.GetNodeAt(x, y) as TreeListNode); }

        public bool IsQuickFilterButton(int x, int y) { return false; }

        public bool SupportDragDropFollowSorting { get; set; }

        /// <summary>A tree list whose controllers give each row's parent key (TreeView_GettingParentKeyValue).</summary>
        sealed class ViewTreeList : TreeList
        {
            readonly MvcTreeViewBase view;
            public ViewTreeList(MvcTreeViewBase view) { this.view = view; }

            protected override object GetParentKey(object record, PropertyDescriptor parentProperty)
            {
                var args = new MvcGetParentKeyValueEventArgs(record);
                view.Publish(MvcEventKeys.TreeView_GettingParentKeyValue, args);
                return args.Handled ? args.ParentKeyValue : base.GetParentKey(record, parentProperty);
            }
        }
    }

    /// <summary>The admin view: the tree on the left, the view of the selected node on the right.</summary>
    public class MvcAdminViewBase : MvcTreeViewBase, Allalio.Bf.Client.AdminView.Controllers.AdminView.IBfcAdminRightViewHost
    {
        private SplitContainer split;
        private Panel rightPanel;
        private Label rightText;

        public MvcAdminViewBase(ICfgView viewInfo, IKernel kernel) : base(viewInfo, kernel, MvcViewKind.Admin) { }

        /// <summary>The right-hand area; the view of the selected node is placed here.</summary>
        public Panel RightPanel { get { var c = Control; return rightPanel; } }

        /// <summary>The view currently shown on the right.</summary>
        public IMvcBaseView RightView { get; private set; }

        protected override IEnumerable<IMvcBaseView> ChildViews { get { return RightView == null ? new IMvcBaseView[0] : new[] { RightView }; } }

        protected override Control CreateControl()
        {
            var treeControl = base.CreateControl();
            split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            var sized = false;
            split.SizeChanged += (o, e) =>
            {
                if (sized || split.Width < 400) return;
                sized = true;
                split.SplitterDistance = 280;
            };
            split.Panel1.Controls.Add(treeControl);
            rightPanel = new Panel { Dock = DockStyle.Fill };
            rightText = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Visible = false };
            split.Panel2.Controls.Add(rightPanel);
            split.Panel2.Controls.Add(rightText);
            return split;
        }

        /// <summary>Shows a text instead of the right-hand view (null shows the view again).</summary>
        public void ShowRightText(string text)
        {
            var c = Control;
            rightText.Text = text ?? string.Empty;
            rightText.Visible = text != null;
            rightPanel.Visible = text == null;
            if (text != null) rightText.BringToFront();
        }

        /// <summary>Creates and shows on the right the view of info (or the view named viewName); both null clears the area.</summary>
        public IMvcBaseView ShowRightView(Allalio.Bf.Configuration.LoggerView.BfRightViewInfo info, string viewName)
        {
            var viewInfo = ViewInfoOf(info) ?? FindViewByName(viewName);
            if (viewInfo == null) { ShowRightView((IMvcBaseView)null); return null; }
            var strategy = Kernel.Get<IMvcViewCreatingStrategy>() as Allalio.Bf.Client.Mvc.Templates.MvcViewCreatingStrategy;
            if (strategy == null) return null;
            var view = strategy.Build(viewInfo, Allalio.Bf.Client.Mvc.Templates.MvcGeneralTemplateComponents.Control, this, string.Empty, null);
            view.ParentView = this;
            ShowRightView(view);
            return view;
        }

        private static ICfgView ViewInfoOf(object info)
        {
            if (info == null) return null;
            var direct = info as ICfgView;
            if (direct != null) return direct;
            foreach (var p in info.GetType().GetProperties())
                if (typeof(ICfgView).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0)
                    return p.GetValue(info, null) as ICfgView;
            return null;
        }

        /// <summary>A view by name: in this view's configuration, else in the database configurations of the kernel.</summary>
        private ICfgView FindViewByName(string viewName)
        {
            if (string.IsNullOrEmpty(viewName)) return null;
            var found = Allalio.Bf.Client.Mvc.Templates.MvcViewCreatingStrategy.FindView(ViewInfo, viewName);
            if (found != null) return found;
            foreach (var type in new[] { typeof(IBfcSystemDatabaseClientViewsConfiguration), typeof(IBfcDatabaseClientViewsConfiguration) })
            {
                if (!Kernel.HasBinding(type)) continue;
                var configuration = Kernel.Get(type) as Allalio.Configuration.IAllalioConfiguration;
                found = MvcConfigurationSearch.FindNode<ICfgView>(configuration, v => v.ViewName == viewName);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>Shows a view (its template control) in the right-hand area, closing the previous one.</summary>
        public void ShowRightView(IMvcBaseView view)
        {
            var c = Control;
            if (ReferenceEquals(RightView, view)) return;
            var old = RightView as MvcBaseView;
            RightView = view;
            var shown = rightPanel.Controls.Cast<Control>().ToArray();
            rightPanel.Controls.Clear();
            if (old != null && !old.IsDisposed) old.Close(true);
            // the closed view's controls (its editors' windows) go with it
            foreach (var control in shown) control.Dispose();
            var template = view == null ? null : view.Template as MvcTemplate;
            if (template == null) return;
            template.TemplateControl.Dock = DockStyle.Fill;
            rightPanel.Controls.Add(template.TemplateControl);
            ((MvcBaseView)view).Activate();
        }
    }

    /// <summary>A detail view: one data object edited by labelled editors (the editors of the stand-in controls).</summary>
    public class MvcDetailViewBase : MvcBaseView, IMvcDetailView, IMvcDataObjectTrackingService,
        Allalio.Bf.Client.Mvc.Views.Templates.MessageBroker.IMvcSubViewSupport, Allalio.Bf.Client.Mvc.Controls.IMvcViewItemsSupport
    {
        private Panel panel;
        private DevExpress.XtraLayout.LayoutControl layout;
        private bool readOnly;
        private Allalio.Components.DataObjectTracker.AllalioDataObjectTracker tracker;
        private readonly List<IMvcBaseView> subViews = new List<IMvcBaseView>();
        private readonly Dictionary<string, BaseEdit> editors = new Dictionary<string, BaseEdit>();
        private readonly List<Tuple<ICfgRepositoryItem, EditorButton, Action<BaseEdit, ICfgRepositoryItem>>> buttons = new List<Tuple<ICfgRepositoryItem, EditorButton, Action<BaseEdit, ICfgRepositoryItem>>>();

        public MvcDetailViewBase(ICfgView viewInfo, IKernel kernel) : base(viewInfo, kernel, MvcViewKind.Detail) { }

        /// <summary>Tracks the changes of the edited data row.</summary>
        public Allalio.Components.DataObjectTracker.AllalioDataObjectTracker Tracker
        {
            get
            {
                if (tracker != null) return tracker;
                tracker = NewTracker();
                if (Row != null) tracker.Add(Row);
                return tracker;
            }
        }

        private BindingSource binding;

        public dynamic DataRow { get { return Row; } }

        /// <summary>The controllers learn the row's values when its first read is done (DataUpdated): the view is read once more
        /// then, so that lists built while reading (a lookup offering a deleted user only when the row has it) know them.</summary>
        public override void RefreshData(bool first = false)
        {
            base.RefreshData(first);
            if (first) base.RefreshData();
        }

        /// <summary>A list given as the data source is shown through a binding source (its current row is the edited one).</summary>
        public override void SetDataSource(object value)
        {
            var list = value as IList;
            if (list != null && !(list is BindingSource))
            {
                if (binding == null || binding.DataSource != list) binding = new BindingSource { DataSource = list };
                value = binding;
            }
            base.SetDataSource(value);
        }
        /// <summary>Until the data comes, the editors edit a blank data object of the view's class, so that they are there
        /// when the controllers first see the view active.</summary>
        protected override void BeforeFirstActivate()
        {
            var source = Controllers.OfType<Allalio.Bf.Client.Mvc.Controllers.NewDataSource.MvcBaseDataSourceController>().FirstOrDefault();
            if (Row != null || source == null) return;
            blank = source.CreateNewDataObject();
            BuildEditors();
        }

        private object blank;

        /// <summary>The edited data object.</summary>
        public object Row { get { var raw = RawDataSource; var list = raw as IList; return list != null ? (list.Count > 0 ? list[0] : null) : raw; } }
        public IEnumerable<IMvcBaseView> SubViews { get { return subViews; } }
        public IList<IMvcBaseView> SubViewList { get { return subViews; } }
        protected override IEnumerable<IMvcBaseView> ChildViews { get { return subViews; } }

        /// <summary>While set, the editors do not change the data row.</summary>
        public bool ReadOnly
        {
            get { return readOnly; }
            set { readOnly = value; foreach (var e in editors.Values) e.Properties.ReadOnly = value; }
        }

        protected override Control CreateControl()
        {
            panel = new Panel { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(8) };
            layout = new DevExpress.XtraLayout.LayoutControl { Dock = DockStyle.Fill };
            panel.Controls.Add(layout);
            var subInfos = ViewInfo == null ? new List<ICfgView>() : ViewInfo.ChildNodes.OfType<ICfgView>().ToList();
            if (subInfos.Count == 0) return panel;
            // the sub views the configuration declares below the view, under its editors
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(panel);
            var strategy = (Allalio.Bf.Client.Mvc.Templates.MvcViewCreatingStrategy)Kernel.Get<IMvcViewCreatingStrategy>();
            // several sub views: one page each, one shown at a time (SubViews of the status bar switches them too)
            subPages = subInfos.Count > 1 ? new TabControl { Dock = DockStyle.Fill } : null;
            if (subPages != null) split.Panel2.Controls.Add(subPages);
            // a toolbar laid out while its page was hidden is laid out again when it shows (Mono overlaps its items)
            if (subPages != null) subPages.SelectedIndexChanged += (o, e) =>
            {
                foreach (var strip in subViews.Select(i => ((MvcTemplate)i.Template).Toolbar.Strip).Where(i => i.Parent != null && i.Parent.Parent == subPages.SelectedTab)) { strip.PerformLayout(); strip.Invalidate(); }
            };
            foreach (var info in subInfos)
            {
                var view = strategy.Build(info, Allalio.Bf.Client.Mvc.Templates.MvcGeneralTemplateComponents.Control, this, string.Empty, null, this);
                // the template control is named after its view (the detail view's item of the sub view has that name)
                ((MvcTemplate)view.Template).TemplateControl.Name = info.ViewName;
                subViews.Add(view);
                var page = subPages == null ? (Control)split.Panel2 : new TabPage(info.Caption ?? info.ViewName);
                page.Controls.Add(((MvcTemplate)view.Template).TemplateControl);
                if (subPages != null) subPages.TabPages.Add((TabPage)page);
            }
            return split;
        }

        private TabControl subPages;

        /// <summary>True when the sub view is the one shown under the editors.</summary>
        public bool IsSubViewShown(IMvcBaseView view)
        {
            var c = Control;
            return subViews.Contains(view) && (subPages == null || subPages.SelectedTab == ((MvcTemplate)view.Template).TemplateControl.Parent);
        }

        /// <summary>Shows the sub view under the editors (its page) and focuses it.</summary>
        public void ShowSubView(IMvcBaseView view)
        {
            if (!subViews.Contains(view)) return;
            if (subPages != null) subPages.SelectedTab = (TabPage)((MvcTemplate)view.Template).TemplateControl.Parent;
            ((MvcBaseView)view).MakeViewFocused();
        }

        /// <summary>The sub views (made with the view's control) are read again with the view.</summary>
        protected override void OnDataRefreshed()
        {
            var c = Control;
            foreach (MvcBaseView view in subViews) view.RefreshData();
        }

        public DevExpress.XtraLayout.LayoutControl LayoutControl { get { var c = Control; return layout; } }

        public bool IsCustomizationFormOpen() { return false; }

        protected override void OnDataSourceChanged()
        {
            // the view tracks its row from the start: its controllers hear of each change of a value
            Tracker.Clear();
            if (Row != null) tracker.Add(Row);
            BuildEditors();
            // the window shows the state of the new row at once (its caption)
            var template = Template as MvcTemplate;
            if (template != null) template.Toolbar.UpdateState();
        }

        /// <summary>The editor of a property of the data row (null when none).</summary>
        public BaseEdit FindEditor(string propertyName)
        {
            BaseEdit e;
            return propertyName != null && editors.TryGetValue(propertyName, out e) ? e : null;
        }

        public RepositoryItem FindRepositoryItem(ICfgRepositoryItem itemInfo)
        {
            var e = itemInfo == null ? null : FindEditor(itemInfo.Name);
            return e == null ? null : e.Properties;
        }

        /// <summary>Adds a button tagged tag to the item's editor (once; the button defined before is returned again).</summary>
        public EditorButton DefineEditorButton(ICfgRepositoryItem item, string tag, ButtonPredefines kind, Action<EditorButton> init, Action<BaseEdit, ICfgRepositoryItem> click)
        {
            var defined = buttons.FirstOrDefault(b => b.Item1 != null && item != null && b.Item1.Name == item.Name && Equals(b.Item2.Tag, tag));
            if (defined != null) return defined.Item2;
            var button = new EditorButton(kind) { Tag = tag };
            if (init != null) init(button);
            buttons.Add(Tuple.Create(item, button, click));
            // an editor with buttons gets it at once; another one is made again (once more when the editors are being announced)
            var buttonEdit = FindEditor(item == null ? null : item.Name) as ButtonEdit;
            if (buttonEdit != null) AddButton(buttonEdit, buttons.Last());
            else if (announcing) rebuild = true;
            else if (Row != null) BuildEditors();
            return button;
        }

        private bool announcing, rebuild;

        /// <summary>One label and one editor per browsable property of the data row, bound to it.</summary>
        public void BuildEditors()
        {
            var c = Control;
            panel.SuspendLayout();
            panel.Controls.Clear();
            var old = layout;
            var scrolled = old == null ? Point.Empty : old.AutoScrollPosition;
            layout = new DevExpress.XtraLayout.LayoutControl { Dock = DockStyle.Fill };
            // an editor (with no buttons) is kept for the new row: controllers hold the editors they looked up
            var previous = editors.Values.Where(i => !(i is ButtonEdit)).ToDictionary(i => i.Name);
            editors.Clear();
            var row = Row ?? blank;
            if (row != null)
            {
                layout.BeginUpdate();
                // the editors of the view's items that are not hidden (of every browsable property when the view has no items)
                var properties = TypeDescriptor.GetProperties(row);
                var items = ViewInfo == null ? new List<Allalio.Bf.Configuration.Views.DetailView.ICfgDetailViewItem>() : ViewInfo.Items().Items().ToList();
                foreach (var p in items.Count == 0 ? properties.Cast<PropertyDescriptor>() : items.Where(i => !i.Hidden).Select(i => properties.Find(i.Name, false)).Where(i => i != null))
                {
                    if (!p.IsBrowsable) continue;
                    // a text shown as a label (AllalioEditorKind.TextEditor): a label named after the property
                    var kind = row.GetType().GetInterfaces().Select(i => i.GetProperty(p.Name)).Where(i => i != null)
                        .SelectMany(i => i.GetCustomAttributes(typeof(Allalio.Components.AllalioEditorAttribute), true)).Cast<Allalio.Components.AllalioEditorAttribute>().FirstOrDefault();
                    if (kind != null && kind.Kind == Allalio.Components.AllalioEditorKind.TextEditor)
                    {
                        var label = new Allalio.Components.Controls.AllalioLabelEx { Name = p.Name, Text = System.Convert.ToString(p.GetValue(row)) };
                        layout.Controls.Add(label);
                        layout.Root.AddItem(p.DisplayName, label);
                        continue;
                    }
                    BaseEdit kept;
                    previous.TryGetValue(p.Name, out kept);
                    var editor = CreateEditor(p, row, buttons.Where(b => b.Item1 != null && b.Item1.Name == p.Name).ToList(), items.Where(i => i.Name == p.Name).Select(i => i.EditorName).FirstOrDefault() ?? (kind == null ? null : kind.Kind.ToString()), kept);
                    if (editor == null) continue;
                    // a lookup of an entity in a view of no entity (no lookup bindings attach there) lists the entity's lookup view
                    var lookupSource = items.Where(i => i.Name == p.Name).Select(i => i.DataSourceName).FirstOrDefault();
                    if (editor is MvcLookupComboEdit && !string.IsNullOrEmpty(lookupSource) && !Allalio.Bf.CfgEntityModel.IsEntityItemDefined(ViewInfo))
                        ((MvcLookupComboEdit)editor).LookupViewName = Allalio.Bf.CfgEntityModel.FindLookupView(ViewInfo.Configuration.FindEntityItemInfoByMetaName(lookupSource, false));
                    editor.Name = p.Name;
                    if (readOnly) editor.Properties.ReadOnly = true;
                    editors[p.Name] = editor;
                    layout.Controls.Add(editor);
                    layout.Root.AddItem(p.DisplayName, editor);
                }
                layout.EndUpdate();
            }
            panel.Controls.Add(layout);
            panel.ResumeLayout();
            // the new editors show as far scrolled as the former ones
            layout.AutoScrollPosition = new Point(-scrolled.X, -scrolled.Y);
            // the former layout goes with its labels and the editors not kept
            if (old != null) old.Dispose();
            // a row value set by code (a controller) shows in its editor
            if (watchedRow != null) watchedRow.PropertyChanged -= RowPropertyChanged;
            watchedRow = row as INotifyPropertyChanged;
            if (watchedRow != null) watchedRow.PropertyChanged += RowPropertyChanged;
            // an editor property the row's class binds to a row property (the list a lookup offers); a property the editor's
            // settings lack is the editor's own
            if (row != null)
                foreach (Allalio.Bf.Dtl.Data.BfdBindingCustomAttribute b in row.GetType().GetCustomAttributes(typeof(Allalio.Bf.Dtl.Data.BfdBindingCustomAttribute), true))
                {
                    object target = FindEditor(b.TargetPropertyName);
                    var path = b.EditorPropertyPath.Split('.');
                    for (var i = 0; i < path.Length - 1 && target != null && PropertyOf(target, path[i]) != null && PropertyOf(PropertyOf(target, path[i]).GetValue(target, null), path.Last()) != null; i++)
                        target = PropertyOf(target, path[i]).GetValue(target, null);
                    var property = target == null ? null : PropertyOf(target, path.Last());
                    if (property != null) property.SetValue(target, TypeDescriptor.GetProperties(row).Find(b.PropertyName, false).GetValue(row), null);
                }
            ApplyControlBindings();
            ApplyEnabledSwitches();
            announcing = true;
            try
            {
                Publish(MvcEventKeys.View_ControlsCreated, EventArgs.Empty);
                // the editors are laid out as the view's settings have them: controllers set up their editors now
                Publish(MvcEventKeys.ViewSettingsLoaded, EventArgs.Empty);
            }
            finally { announcing = false; }
            if (!rebuild) return;
            rebuild = false;
            BuildEditors();
        }

        private INotifyPropertyChanged watchedRow;
        private readonly HashSet<INotifyPropertyChanged> watchedSources = new HashSet<INotifyPropertyChanged>();
        private bool reapplying;

        private void RowPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // bindings to the row's own properties (through its list) follow it too
            if (!reapplying && layout != null && layout.IsHandleCreated) { reapplying = true; layout.BeginInvoke((MethodInvoker)ApplyControlBindings); }
            ApplyEnabledSwitches();
            var editor = FindEditor(e.PropertyName);
            if (editor == null || !editor.IsHandleCreated) return;
            var property = TypeDescriptor.GetProperties(sender).Find(e.PropertyName, false);
            if (property == null || Equals(editor.EditValue, property.GetValue(sender))) return;
            editor.BeginInvoke((MethodInvoker)(() => { foreach (Binding b in editor.DataBindings) b.ReadValue(); }));
        }

        /// <summary>The editor of a property marked [BfdBindingEnabled(name)] (on the row's class or its interfaces) is enabled
        /// only while every such named boolean property of the row is true.</summary>
        private void ApplyEnabledSwitches()
        {
            var row = Row ?? blank;
            if (row == null) return;
            var properties = TypeDescriptor.GetProperties(row);
            var types = new[] { row.GetType() }.Concat(row.GetType().GetInterfaces()).ToList();
            foreach (var pair in editors)
            {
                var switches = types.SelectMany(t => t.GetProperties().Where(i => i.Name == pair.Key))
                    .SelectMany(i => i.GetCustomAttributes(typeof(Allalio.Bf.Dtl.Data.BfdBindingEnabledAttribute), true))
                    .Cast<Allalio.Bf.Dtl.Data.BfdBindingEnabledAttribute>().Select(i => properties.Find(i.PropertyName, false)).Where(i => i != null).ToList();
                if (switches.Count > 0) pair.Value.Enabled = switches.All(i => Equals(i.GetValue(row), true));
            }
        }

        /// <summary>Sets the editor properties the controllers' control bindings name (ReadOnly, PasswordChar, Visible, DataSource ...);
        /// they are set again when a bound source object tells of a change.</summary>
        public void ApplyControlBindings()
        {
            reapplying = false;
            // an editor the row's class shows only while a row property is true (BfdBindingVisible)
            var row = Row;
            foreach (var editor in row == null ? Enumerable.Empty<BaseEdit>() : editors.Values)
            {
                var property = TypeDescriptor.GetProperties(row).Find(editor.Name, false);
                var visible = property == null ? null : property.Attributes.OfType<Allalio.Bf.Dtl.Data.BfdBindingVisibleAttribute>().FirstOrDefault();
                var bound = visible == null ? null : TypeDescriptor.GetProperties(row).Find(visible.PropertyName, false);
                var item = bound == null ? null : layout.GetItemByControl(editor);
                if (item == null) continue;
                // the layout hides the control of a hidden item as it arranges: the item is set first
                var shown = !Equals(bound.GetValue(row), false);
                item.Visibility = shown ? DevExpress.XtraLayout.Utils.LayoutVisibility.Always : DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                editor.Visible = shown;
            }
            foreach (var provider in Controllers.OfType<Allalio.Bf.Client.Mvc.Controllers.IMvcControlBindingsProvider>())
            {
                IEnumerable<Allalio.Bf.Client.Mvc.Controllers.MvcViewControlBinding> bindings;
                try { bindings = provider.ControlBindings.ToList(); }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.ToString()); continue; }
                foreach (var b in bindings)
                {
                    var editor = FindEditor(b.ControlName);
                    if (editor == null) continue;
                    var source = b.DataSource as INotifyPropertyChanged;
                    if (source != null && source != watchedRow && watchedSources.Add(source))
                        source.PropertyChanged += (o, e) => { if (reapplying || !layout.IsHandleCreated) return; reapplying = true; layout.BeginInvoke((MethodInvoker)ApplyControlBindings); };
                    object target = editor;
                    // a property path (Properties.NullText) is followed from the editor
                    var path = (b.ControlProperty ?? string.Empty).Split('.');
                    for (var i = 0; i < path.Length - 1 && target != null; i++)
                        target = PropertyOf(target, path[i]) == null ? null : PropertyOf(target, path[i]).GetValue(target, null);
                    if (target == null) continue;
                    var property = PropertyOf(target, path.Last());
                    if ((property == null || !property.CanWrite) && path.Length == 1)
                    {
                        target = editor.Properties;
                        property = editor.Properties.GetType().GetProperty(b.ControlProperty ?? string.Empty);
                    }
                    if (property == null || !property.CanWrite) continue;
                    try
                    {
                        var value = b.GetValue();
                        if (value != null && !property.PropertyType.IsInstanceOfType(value))
                            value = System.Convert.ChangeType(value, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
                        property.SetValue(target, value, null);
                    }
                    catch (Exception ex) { System.Diagnostics.Trace.WriteLine(ex.Message); }
                }
            }
        }

        private static void AddButton(ButtonEdit editor, Tuple<ICfgRepositoryItem, EditorButton, Action<BaseEdit, ICfgRepositoryItem>> button)
        {
            if (editor == null) return;
            editor.Properties.Buttons.Add(button.Item2);
            editor.ButtonClick += (o, e) => { if (e.Button == button.Item2 && button.Item3 != null) button.Item3(editor, button.Item1); };
        }

        /// <summary>The public property of the name, the most derived one (editors hide their Properties with their own kind).</summary>
        private static System.Reflection.PropertyInfo PropertyOf(object target, string name)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                if (property != null) return property;
            }
            return null;
        }

        private static BaseEdit CreateEditor(PropertyDescriptor p, object row, List<Tuple<ICfgRepositoryItem, EditorButton, Action<BaseEdit, ICfgRepositoryItem>>> extraButtons, string editorName, BaseEdit kept)
        {
            var type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
            BaseEdit editor;
            if (type == typeof(Allalio.Components.Data.AllalioLookupValue)) editor = new MvcLookupComboEdit();
            // a text field edited by a lookup combo keeps the key of the chosen item
            else if (type == typeof(string) && editorName == "ImageComboLookupEditor") editor = new MvcLookupComboEdit { KeyValues = true };
            else if (type == typeof(string) && editorName == "RtfEdit") editor = new Allalio.Components.Controls.RtfEditor.RtfEdit();
            // a filter is edited as its criteria text (and by the value editors of its columns)
            else if (type == typeof(Allalio.Components.Data.AllalioCriteriaValue)) editor = new MvcFilterEdit();
            // an enum value chosen from the values of its enum; a duration typed as "amount unit" (2 Day)
            else if (type == typeof(Allalio.Components.Data.AllalioEnumValue) && editorName == "Combo")
            {
                var combo = new ComboBoxEdit();
                var value = (Allalio.Components.Data.AllalioEnumValue)p.GetValue(row);
                if (!value.IsNull) foreach (Enum v in Enum.GetValues(value.Value.GetType())) combo.Properties.Items.Add(new Allalio.Components.Data.AllalioEnumValue(v));
                editor = combo;
            }
            else if (type == typeof(Allalio.Components.Duration.AllalioDuration)) editor = new TextEdit();
            else if (type == typeof(Allalio.Components.Controls.AllalioRecurrenceInfo)) editor = new Allalio.Components.Controls.AllalioRecurrenceEdit();
            else if (type == typeof(bool)) editor = new CheckEdit();
            else if (type == typeof(int) || type == typeof(long) || type == typeof(decimal) || type == typeof(short) || type == typeof(double)) editor = new SpinEdit();
            else if (type.IsEnum)
            {
                var combo = new ComboBoxEdit();
                foreach (var v in Enum.GetValues(type)) combo.Properties.Items.Add(v);
                editor = combo;
            }
            else if (type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type.IsPrimitive)
            {
                if (extraButtons.Count > 0 || editorName == "ButtonEdit")
                {
                    editor = new ButtonEdit();
                    ((ButtonEdit)editor).Properties.Buttons.Clear();
                }
                else editor = new TextEdit();
            }
            else return null;
            if (kept != null && kept.GetType() == editor.GetType())
            {
                editor.Dispose();
                editor = kept;
                editor.DataBindings.Clear();
            }
            foreach (var b in extraButtons) AddButton(editor as ButtonEdit, b);
            editor.Properties.ReadOnly = p.IsReadOnly;
            try
            {
                // an emptied editor gives the property no value; a date, time or duration typed is read when the editor is left
                // (not at every key; one that does not parse keeps the editor), one given by code at once; it is shown in the format of its property
                var time = type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(Allalio.Components.Duration.AllalioDuration);
                var binding = editor.DataBindings.Add("EditValue", row, p.Name, true,
                    p.IsReadOnly ? DataSourceUpdateMode.Never : time ? DataSourceUpdateMode.OnValidation : DataSourceUpdateMode.OnPropertyChanged);
                binding.DataSourceNullValue = null;
                if (time && !p.IsReadOnly) editor.EditValueChanged += (o, e) => { if (!editor.ContainsFocus) binding.WriteValue(); };
                var format = time ? row.GetType().GetInterfaces().Select(i => i.GetProperty(p.Name)).Where(i => i != null)
                    .SelectMany(i => i.GetCustomAttributes(typeof(Allalio.Components.ObjectFormatter.AllalioFormatStringAttribute), true)).Cast<Allalio.Components.ObjectFormatter.AllalioFormatStringAttribute>().FirstOrDefault() : null;
                if (format != null) editor.Properties.DisplayFormat.FormatString = format.FormatString;
                if (type == typeof(Allalio.Components.Data.AllalioCriteriaValue))
                {
                    binding.Format += (o, e) => e.Value = System.Convert.ToString(e.Value);
                    binding.Parse += (o, e) => e.Value = string.IsNullOrWhiteSpace(e.Value as string) ? Allalio.Components.Data.AllalioCriteriaValue.Empty
                        : new Allalio.Components.Data.AllalioCriteriaValue(DevExpress.Data.Filtering.CriteriaOperator.Parse((string)e.Value), (string)e.Value);
                }
                if (type == typeof(Allalio.Components.Duration.AllalioDuration))
                    binding.Parse += (o, e) =>
                    {
                        var parts = System.Convert.ToString(e.Value).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        double amount = 0;
                        var unit = default(Allalio.Components.Duration.AllalioDurationValueKind);
                        // a text that is no amount and unit is refused, an emptied one keeps the value
                        var parsed = parts.Length == 2 && double.TryParse(parts[0], out amount) && Enum.TryParse(parts[1], true, out unit);
                        if (!parsed && parts.Length > 0) throw new FormatException(System.Convert.ToString(e.Value));
                        e.Value = parsed ? new Allalio.Components.Duration.AllalioDuration(amount, unit) : p.GetValue(row);
                    };
            }
            catch (ArgumentException) { }
            return editor;
        }
    }

    /// <summary>The editor of a filter: its criteria text, and below it a choice of the columns the filter offers (FilterColumnInfos,
    /// a filter columns data source), of the comparison "=" or a clause of the column (a change of it: Changed, ChangeTo), and the
    /// chosen column's own value editor; the choices make the filter [column] = value, Changed([column]) or ChangeTo([column], value).</summary>
    public class MvcFilterEdit : TextEdit
    {
        private readonly Panel row = new Panel { Dock = DockStyle.Bottom, Height = 22 };
        private readonly ComboBoxEdit columns = new ComboBoxEdit { Name = "FilterColumn", Dock = DockStyle.Left, Width = 120 };
        private readonly ComboBoxEdit clauses = new ComboBoxEdit { Name = "FilterClause", Dock = DockStyle.Left, Width = 110 };
        private BaseEdit valueEditor;
        private object columnInfos;

        public MvcFilterEdit()
        {
            // (the control added last is docked first: the columns stand left of the clauses)
            row.Controls.Add(clauses);
            row.Controls.Add(columns);
            Controls.Add(row);
            columns.EditValueChanged += (o, e) => ShowClauses();
            clauses.EditValueChanged += (o, e) => ShowValueEditor();
        }

        private Allalio.Components.Controls.FilterControl.AllalioFilterClauseInfo Clause { get { return clauses.EditValue as Allalio.Components.Controls.FilterControl.AllalioFilterClauseInfo; } }

        /// <summary>The comparison and the clauses of the chosen column.</summary>
        private void ShowClauses()
        {
            clauses.Properties.Items.Clear();
            var column = columns.EditValue as Allalio.Components.Controls.FilterControl.AllalioFilterColumnInfo;
            if (column != null) { clauses.Properties.Items.Add("="); foreach (var clause in column.Clauses) clauses.Properties.Items.Add(clause); }
            if (Equals(clauses.EditValue, "=")) ShowValueEditor(); else clauses.EditValue = column == null ? null : "=";
        }

        protected override Size DefaultSize { get { return new Size(100, 44); } }

        /// <summary>The data source of the columns the filter offers (a filter columns data source controller).</summary>
        public object FilterColumnInfos
        {
            get { return columnInfos; }
            set
            {
                if (columnInfos == value) return;
                if (Columns != null) Columns.ListChanged -= ColumnsChanged;
                columnInfos = value;
                if (Columns != null) Columns.ListChanged += ColumnsChanged;
                ColumnsChanged(null, null);
            }
        }

        private BindingList<Allalio.Components.Controls.FilterControl.AllalioFilterColumnInfo> Columns
        {
            get { var source = columnInfos as Allalio.Bf.Client.Mvc.Configuration.MvcBaseFilterColumnInfosDataSourceController; return source == null ? null : source.DataSource; }
        }

        private void ColumnsChanged(object sender, ListChangedEventArgs e)
        {
            columns.EditValue = null;
            columns.Properties.Items.Clear();
            if (Columns != null) foreach (var column in Columns) columns.Properties.Items.Add(column);
        }

        /// <summary>The value editor of the chosen column, made from the column's editor settings.</summary>
        private void ShowValueEditor()
        {
            if (valueEditor != null) { row.Controls.Remove(valueEditor); valueEditor.Dispose(); valueEditor = null; }
            var column = columns.EditValue as Allalio.Components.Controls.FilterControl.AllalioFilterColumnInfo;
            if (column == null || clauses.EditValue == null) return;
            var clause = Clause;
            // a clause without values (Changed) is the filter at once
            if (clause != null && clause.OperandCount == 0) { EditValue = new DevExpress.Data.Filtering.FunctionOperator(clause.Name, new DevExpress.Data.Filtering.OperandProperty(column.FieldName)).ToString(); return; }
            valueEditor = column.Editor == null ? new TextEdit() : column.Editor.CreateEditor();
            valueEditor.Name = "FilterValue";
            valueEditor.Dock = DockStyle.Fill;
            valueEditor.EditValueChanged += (o, e) =>
            {
                var value = valueEditor.EditValue is Allalio.Components.Data.AllalioLookupValue ? ((Allalio.Components.Data.AllalioLookupValue)valueEditor.EditValue).Id : valueEditor.EditValue;
                if (value != null) EditValue = (clause == null ? new DevExpress.Data.Filtering.BinaryOperator(column.FieldName, value)
                    : (DevExpress.Data.Filtering.CriteriaOperator)new DevExpress.Data.Filtering.FunctionOperator(clause.Name, new DevExpress.Data.Filtering.OperandProperty(column.FieldName), new DevExpress.Data.Filtering.OperandValue(value))).ToString();
            };
            row.Controls.Add(valueEditor);
            valueEditor.BringToFront();
        }
    }

    /// <summary>The lookup combo of a reference field: it lists the lookup values of DataSource (a binding source its controllers fill).</summary>
    public class MvcLookupComboEdit : ImageComboBoxEdit
    {
        private IBindingList source;

        protected override RepositoryItem CreateRepositoryItem() { return new ViewRepositoryItem(); }

        /// <summary>The combo's settings; a view given to them (IMvcRepositoryItemView) is the lookup view the combo lists.</summary>
        public class ViewRepositoryItem : RepositoryItemImageComboBox, Allalio.Bf.Client.Mvc.Controls.IMvcRepositoryItemView
        {
            private ICfgView view;
            public ICfgView ViewInfo { get { return view; } set { view = value; var combo = OwnerEdit as MvcLookupComboEdit; if (combo != null) combo.LookupViewName = value; } }
        }

        /// <summary>The edited value is the key (Id) of the chosen lookup value.</summary>
        public bool KeyValues { get; set; }

        private object lookupView;

        /// <summary>The lookup view (of an entity) whose records the combo lists by their titles, read from the server.</summary>
        public object LookupViewName
        {
            get { return lookupView; }
            set
            {
                if (lookupView == value) return;
                lookupView = value;
                var view = value as ICfgView;
                var list = new BindingList<Allalio.Components.Data.AllalioLookupValue>();
                var table = view == null ? null : view.TableMetaName();
                if (!string.IsNullOrEmpty(table))
                {
                    var connection = Allalio.Components.AllalioAppKernel.Kernel.Get<Allalio.Bf.Client.Connection.IBfcConnection>();
                    var fields = new[] { new Allalio.Bf.Dtl.Data.BfdQueryField("Id", typeof(Guid)), new Allalio.Bf.Dtl.Data.BfdQueryField("EntityItemTitle", typeof(string)) };
                    // archived records are offered only in the user's archive mode, as the entity's own lookups do
                    var filter = view.Configuration.UserOptions().GeneralUserOptions().ArchMode ? null : new DevExpress.Data.Filtering.BinaryOperator("Archive", false);
                    connection.WrapSendCommand(view.Configuration.DatabaseId(), ctx => connection.AddCommand(new Allalio.Bf.Dtl.Commands.BfdCommandSelectQuery(table, fields, filter),
                        r => { foreach (Allalio.Components.Data.AllalioDataRow row in ((Allalio.Bf.Dtl.Data.BfdSelectQueryResult)r).Table) list.Add(new Allalio.Components.Data.AllalioLookupValue(row[0], Convert.ToString(row[1]))); }));
                }
                DataSource = list;
            }
        }

        public object DataSource
        {
            get { return source; }
            set
            {
                if (source == value) return;
                if (source != null) source.ListChanged -= Fill;
                source = value as IBindingList;
                if (source != null) source.ListChanged += Fill;
                Fill(null, null);
            }
        }

        private void Fill(object sender, ListChangedEventArgs e)
        {
            Properties.Items.Clear();
            if (source == null) return;
            foreach (var item in source)
            {
                // an image combo item (a description and a lookup value) or a lookup value
                var described = item as Allalio.Components.Controls.ImageComboLookupEditor.IAllalioImageComboBoxItem;
                var value = described != null ? described.Value : item;
                Properties.Items.Add(new ImageComboBoxItem(described != null ? described.Description : Convert.ToString(value),
                    KeyValues && value is Allalio.Components.Data.AllalioLookupValue ? ((Allalio.Components.Data.AllalioLookupValue)value).Id : value));
            }
        }
    }
}
