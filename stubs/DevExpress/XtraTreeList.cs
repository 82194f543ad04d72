// Stand-in for DevExpress XtraTreeList: TreeList is a TreeView whose nodes (TreeListNode) carry column values, built
// with AppendNode or bound to a DataSource by KeyFieldName / ParentFieldName. Columns with a SortIndex sort the nodes
// (CompareNodeValues may override a comparison); GetSelectImage picks node images; NodeCellStyle styles nodes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    /// <summary>
    /// Imitates the DevExpress TreeList on a WinForms TreeView. Each TreeListNode keeps its own
    /// column values, or reads them from a bound record through the data source's property
    /// descriptors. TreeList turns these values into node text, images and colours. Column,
    /// selection and data changes call back into TreeList (OnColumnsChanged, PaintSelection,
    /// RefreshDataSource). TreeList then sorts and repaints every node, unless a BeginUpdate count
    /// is still open.
    /// </summary>
    public enum DragInsertDirection { None, Add, Before, After }
    public enum TreeListState { Regular, ColumnDragging, ColumnMouseDown, ColumnSizing, NodeDragging, NodePressed, Editing, MultiSelection }
    public enum HitInfoType { None, Empty, Cell, Column, ColumnEdge, Button, StateImage, SelectImage, RowIndicator, Row, RowIndent, ColumnPanel, Band }

    public class TreeListHitInfo
    {
        public HitInfoType HitInfoType { get; set; }
        public TreeListNode Node { get; set; }
        public TreeListColumn Column { get; set; }
        public Point MousePoint { get; set; }
        public bool InRow { get { return Node != null; } }
    }

    public class CompareNodeValuesEventArgs : EventArgs
    {
        public CompareNodeValuesEventArgs(TreeListNode node1, TreeListNode node2, object nodeValue1, object nodeValue2, TreeListColumn column, SortOrder sortOrder, int result)
        {
            Node1 = node1; Node2 = node2; NodeValue1 = nodeValue1; NodeValue2 = nodeValue2; Column = column; SortOrder = sortOrder; Result = result;
        }
        public TreeListNode Node1 { get; private set; }
        public TreeListNode Node2 { get; private set; }
        public object NodeValue1 { get; private set; }
        public object NodeValue2 { get; private set; }
        public TreeListColumn Column { get; private set; }
        public SortOrder SortOrder { get; private set; }
        public int Result { get; set; }
    }
    public delegate void CompareNodeValuesEventHandler(object sender, CompareNodeValuesEventArgs e);

    public class GetSelectImageEventArgs : EventArgs
    {
        public GetSelectImageEventArgs(TreeListNode node, int nodeImageIndex, bool focusedNode) { Node = node; NodeImageIndex = nodeImageIndex; FocusedNode = focusedNode; }
        public TreeListNode Node { get; private set; }
        public bool FocusedNode { get; private set; }
        public int NodeImageIndex { get; set; }
    }
    public delegate void GetSelectImageEventHandler(object sender, GetSelectImageEventArgs e);

    public class GetCustomNodeCellStyleEventArgs : EventArgs
    {
        public GetCustomNodeCellStyleEventArgs(TreeListNode node, TreeListColumn column, AppearanceObject appearance) { Node = node; Column = column; Appearance = appearance; }
        public TreeListNode Node { get; private set; }
        public TreeListColumn Column { get; private set; }
        public AppearanceObject Appearance { get; private set; }
    }
    public delegate void GetCustomNodeCellStyleEventHandler(object sender, GetCustomNodeCellStyleEventArgs e);

    public class FocusedNodeChangedEventArgs : EventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) { OldNode = oldNode; Node = node; }
        public TreeListNode OldNode { get; private set; }
        public TreeListNode Node { get; private set; }
    }
    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

    public class TreeListOptionsView
    {
        internal event EventHandler Changed;
        bool showRoot = true, showButtons = true, showHorzLines = true;
        public bool ShowRoot { get { return showRoot; } set { showRoot = value; OnChanged(); } }
        public bool ShowButtons { get { return showButtons; } set { showButtons = value; OnChanged(); } }
        public bool ShowHorzLines { get { return showHorzLines; } set { showHorzLines = value; OnChanged(); } }
        /// <summary>
        /// ShowVertLines, ShowColumns and ShowIndicator are only stored in this stub and change
        /// nothing on screen, whereas DevExpress shows or hides vertical grid lines, the column
        /// header panel and the row indicator with them.
        /// </summary>
        public bool ShowVertLines { get; set; }
        public bool ShowColumns { get; set; }
        public bool ShowIndicator { get; set; }
        void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
    }

    /// <summary>
    /// These behaviour options are only stored here: this stub has no in-place editor, no node
    /// dragging and no automatic row height, while DevExpress turns editing, double-click
    /// expanding, node drag and drop and auto row height on or off with them.
    /// </summary>
    public class TreeListOptionsBehavior
    {
        public TreeListOptionsBehavior() { Editable = true; AllowExpandOnDblClick = true; }
        public bool Editable { get; set; }
        public bool AllowExpandOnDblClick { get; set; }
        public bool DragNodes { get; set; }
        public bool AutoNodeHeight { get; set; }
    }

    public class TreeListOptionsSelection
    {
        public bool MultiSelect { get; set; }
        /// <summary>
        /// EnableAppearanceFocusedCell is stored but never read in this stub, unlike DevExpress,
        /// where it decides whether the focused cell gets its own appearance.
        /// </summary>
        public bool EnableAppearanceFocusedCell { get; set; }
    }

    /// <summary>The selected nodes: the focused node, plus nodes added with Ctrl+click or Add when MultiSelect is on.</summary>
    public class TreeListMultiSelection : IEnumerable<TreeListNode>
    {
        readonly List<TreeListNode> nodes = new List<TreeListNode>();
        readonly TreeList owner;
        internal TreeListMultiSelection(TreeList owner) { this.owner = owner; }
        public int Count { get { return nodes.Count; } }
        public TreeListNode this[int index] { get { return nodes[index]; } }
        public bool Contains(TreeListNode node) { return nodes.Contains(node); }
        public void Add(TreeListNode node) { if (node != null && !nodes.Contains(node)) { nodes.Add(node); owner.PaintSelection(node); } }
        public void Remove(TreeListNode node) { if (nodes.Remove(node)) owner.PaintSelection(node); }
        public void Clear() { var old = nodes.ToList(); nodes.Clear(); foreach (var n in old) owner.PaintSelection(n); }
        internal void Set(TreeListNode node) { Clear(); Add(node); }
        public IEnumerator<TreeListNode> GetEnumerator() { return nodes.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>
    /// This stub derives from the WinForms TreeView and shows each node as one text label, while
    /// the DevExpress TreeList is its own control that draws column headers and one cell per
    /// column.
    /// </summary>
    public class TreeList : TreeView, ISupportInitialize
    {
        readonly TreeListColumnCollection columns;
        readonly TreeListNodes nodes;
        readonly TreeListMultiSelection selection;
        readonly TreeListOptionsView optionsView = new TreeListOptionsView();
        readonly TreeListOptionsBehavior optionsBehavior = new TreeListOptionsBehavior();
        readonly TreeListOptionsSelection optionsSelection = new TreeListOptionsSelection();
        object dataSource, selectImageList;
        IBindingList bindingList;
        PropertyDescriptorCollection properties;
        int updates, nextId;
        TreeListNode lastFocused;

        public TreeList()
        {
            columns = new TreeListColumnCollection(this);
            nodes = new TreeListNodes(this, null);
            selection = new TreeListMultiSelection(this);
            HideSelection = false;
            KeyFieldName = "ID";
            ParentFieldName = "ParentID";
            optionsView.Changed += (s, e) => { ShowRootLines = optionsView.ShowRoot; ShowPlusMinus = optionsView.ShowButtons; };
        }

        public TreeListColumnCollection Columns { get { return columns; } }
        public new TreeListNodes Nodes { get { return nodes; } }
        public TreeListMultiSelection Selection { get { return selection; } }
        public TreeListOptionsView OptionsView { get { return optionsView; } }
        public TreeListOptionsBehavior OptionsBehavior { get { return optionsBehavior; } }
        public TreeListOptionsSelection OptionsSelection { get { return optionsSelection; } }
        /// <summary>
        /// The stub always reports Regular, while DevExpress reports the control's current state,
        /// such as Editing, NodeDragging or ColumnSizing.
        /// </summary>
        public TreeListState State { get { return TreeListState.Regular; } }
        public string KeyFieldName { get; set; }
        public string ParentFieldName { get; set; }
        public object RootValue { get; set; }
        public string DataMember { get; set; }

        public event CompareNodeValuesEventHandler CompareNodeValues;
        public event GetSelectImageEventHandler GetSelectImage;
        public event GetCustomNodeCellStyleEventHandler NodeCellStyle;
        public event FocusedNodeChangedEventHandler FocusedNodeChanged;

        /// <summary>Node images: an ImageCollection or an ImageList.</summary>
        public object SelectImageList
        {
            get { return selectImageList; }
            set
            {
                selectImageList = value;
                var collection = value as ImageCollection;
                ImageList = collection != null ? collection.ToImageList() : value as ImageList;
                RefreshAllNodes();
            }
        }

        public TreeListNode FocusedNode
        {
            get { return SelectedNode as TreeListNode; }
            set
            {
                lostFocusKey = null;
                SelectedNode = value;
                if (value != lastFocused)
                {
                    // Without a window handle the tree raises no AfterSelect, so the focus change is reported here.
                    if (value == null) selection.Clear(); else selection.Set(value);
                    RaiseFocusedChanged();
                }
            }
        }

        #region data
        public object DataSource
        {
            get { return dataSource; }
            set
            {
                if (bindingList != null) bindingList.ListChanged -= OnListChanged;
                dataSource = value;
                bindingList = null;
                properties = null;
                if (value != null)
                {
                    bindingList = DevExpress.Data.DataListHelper.GetList(value, DataMember) as IBindingList;
                    if (bindingList != null) bindingList.ListChanged += OnListChanged;
                    properties = DevExpress.Data.DataListHelper.GetProperties(value, DataMember);
                    if (columns.Count == 0) PopulateColumns();
                }
                RefreshDataSource();
            }
        }

        void OnListChanged(object sender, ListChangedEventArgs e) { RefreshDataSource(); }

        public void PopulateColumns()
        {
            if (properties == null) return;
            foreach (PropertyDescriptor pd in properties)
                if (pd.IsBrowsable && columns.ColumnByFieldName(pd.Name) == null && pd.Name != KeyFieldName && pd.Name != ParentFieldName)
                    columns.AddVisible(pd.Name);
        }

        /// <summary>Rebuilds the nodes from the data source, keeping expanded, focused and first shown nodes by key; the focused node is brought into sight.</summary>
        object lostFocusKey;

        public void RefreshDataSource()
        {
            if (dataSource == null) return;
            var list = DevExpress.Data.DataListHelper.GetList(dataSource, DataMember) as IList;
            if (list == null) return;
            var keyProp = properties != null ? properties.Find(KeyFieldName ?? string.Empty, true) : null;
            var parentProp = properties != null ? properties.Find(ParentFieldName ?? string.Empty, true) : null;
            var expandedKeys = new HashSet<object>(AllNodes().Where(n => n.Expanded && n.DataRecord != null && keyProp != null).Select(n => keyProp.GetValue(n.DataRecord)));
            object focusedKey = FocusedNode != null && FocusedNode.DataRecord != null && keyProp != null ? keyProp.GetValue(FocusedNode.DataRecord) : lostFocusKey;
            var top = TopNode as TreeListNode;
            object topKey = top != null && top.DataRecord != null && keyProp != null ? keyProp.GetValue(top.DataRecord) : null;
            base.BeginUpdate();
            try
            {
                base.Nodes.Clear();
                var byKey = new Dictionary<object, TreeListNode>();
                var created = new List<Tuple<TreeListNode, object>>();
                foreach (var record in list)
                {
                    var node = new TreeListNode(nextId++) { DataRecord = record, Tag = record };
                    object key = keyProp != null ? keyProp.GetValue(record) : null;
                    if (key != null && !byKey.ContainsKey(key)) byKey[key] = node;
                    created.Add(Tuple.Create(node, GetParentKey(record, parentProp)));
                }
                foreach (var pair in created)
                {
                    TreeListNode parent;
                    if (pair.Item2 != null && !Equals(pair.Item2, RootValue) && byKey.TryGetValue(pair.Item2, out parent) && parent != pair.Item1)
                        parent.Nodes.AddNode(pair.Item1);
                    else nodes.AddNode(pair.Item1);
                }
                TreeListNode refocused = null;
                foreach (var node in AllNodes())
                {
                    if (keyProp != null && expandedKeys.Contains(keyProp.GetValue(node.DataRecord))) node.Expand();
                    if (focusedKey != null && Equals(keyProp.GetValue(node.DataRecord), focusedKey)) SelectedNode = refocused = node;
                }
                // a focused record that is gone leaves no focus (Mono's tree keeps a removed node selected); it is focused again
                // when it comes back before another node is focused (a list read again row by row)
                lostFocusKey = refocused == null ? focusedKey : null;
                if (refocused == null) SelectedNode = null;
            }
            finally { base.EndUpdate(); }
            ApplySort();
            RefreshAllNodes();
            top = topKey == null ? null : FindNodeByKeyID(topKey);
            if (top != null) TopNode = top;
            if (SelectedNode != null) SelectedNode.EnsureVisible();
        }

        /// <summary>The key of a record's parent record (its ParentFieldName value).</summary>
        protected virtual object GetParentKey(object record, PropertyDescriptor parentProperty)
        {
            return parentProperty != null ? parentProperty.GetValue(record) : null;
        }

        public object GetDataRecordByNode(TreeListNode node) { return node != null ? node.DataRecord : null; }

        internal object GetNodeValue(TreeListNode node, TreeListColumn column)
        {
            if (node.DataRecord != null && properties != null)
            {
                var pd = properties.Find(column.FieldName ?? string.Empty, true);
                if (pd != null) return pd.GetValue(node.DataRecord);
            }
            return node.GetStoredValue(column);
        }

        /// <summary>Adds a node whose column values come from nodeData (an array in column order, or a single value).</summary>
        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
        {
            var node = new TreeListNode(nextId++);
            var values = nodeData as object[];
            if (values != null) for (int i = 0; i < values.Length && i < columns.Count; i++) node.SetStoredValue(columns[i], values[i]);
            else if (nodeData != null && columns.Count > 0) node.SetStoredValue(columns[0], nodeData);
            (parentNode != null ? parentNode.Nodes : nodes).AddNode(node);
            return node;
        }
        public TreeListNode AppendNode(object nodeData, int parentNodeId) { return AppendNode(nodeData, FindNodeByID(parentNodeId)); }
        public void ClearNodes() { base.Nodes.Clear(); selection.Clear(); }

        public IEnumerable<TreeListNode> AllNodes()
        {
            var stack = new Stack<TreeListNode>(nodes.Reverse());
            while (stack.Count > 0)
            {
                var n = stack.Pop();
                yield return n;
                foreach (var c in n.Nodes.Reverse()) stack.Push(c);
            }
        }

        public TreeListNode FindNodeByID(int id) { return AllNodes().FirstOrDefault(n => n.Id == id); }
        public TreeListNode FindNodeByKeyID(object keyId)
        {
            var keyProp = properties != null ? properties.Find(KeyFieldName ?? string.Empty, true) : null;
            return keyProp == null ? null : AllNodes().FirstOrDefault(n => n.DataRecord != null && Equals(keyProp.GetValue(n.DataRecord), keyId));
        }
        public TreeListNode FindNodeByFieldValue(string fieldName, object cellValue)
        {
            var column = columns.ColumnByFieldName(fieldName);
            return column == null ? null : AllNodes().FirstOrDefault(n => Equals(n.GetValue(column), cellValue));
        }
        #endregion

        #region updating, sorting, styling
        public new void BeginUpdate() { updates++; base.BeginUpdate(); }
        public new void EndUpdate()
        {
            base.EndUpdate();
            if (--updates <= 0) { updates = 0; ApplySort(); RefreshAllNodes(); }
        }
        public void BeginInit() { BeginUpdate(); }
        public void EndInit() { EndUpdate(); }

        internal void OnColumnsChanged(bool sorting)
        {
            if (updates > 0) return;
            if (sorting) ApplySort();
            RefreshAllNodes();
        }

        /// <summary>Sorts sibling nodes by the columns with a SortIndex; with none, the order is left as it is.</summary>
        void ApplySort()
        {
            if (updates > 0) return;
            var keys = columns.Where(c => c.SortIndex >= 0).OrderBy(c => c.SortIndex).ToList();
            if (keys.Count == 0) { TreeViewNodeSorter = null; return; }
            var focused = SelectedNode;
            TreeViewNodeSorter = new NodeComparer(this, keys);
            Sort();
            if (focused != null && SelectedNode != focused) SelectedNode = focused;
        }

        sealed class NodeComparer : IComparer
        {
            readonly TreeList owner;
            readonly List<TreeListColumn> keys;
            public NodeComparer(TreeList owner, List<TreeListColumn> keys) { this.owner = owner; this.keys = keys; }
            public int Compare(object x, object y)
            {
                var a = x as TreeListNode; var b = y as TreeListNode;
                if (a == null || b == null) return 0;
                foreach (var column in keys)
                {
                    object v1 = a.GetValue(column), v2 = b.GetValue(column);
                    var args = new CompareNodeValuesEventArgs(a, b, v1, v2, column, column.SortOrder == ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.Ascending, CompareValues(v1, v2));
                    if (owner.CompareNodeValues != null) owner.CompareNodeValues(owner, args);
                    int r = column.SortOrder == ColumnSortOrder.Descending ? -args.Result : args.Result;
                    if (r != 0) return r;
                }
                return a.Id.CompareTo(b.Id);
            }
        }

        static int CompareValues(object a, object b)
        {
            if (a is DBNull) a = null;
            if (b is DBNull) b = null;
            if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
            try { return Comparer.Default.Compare(a, b); }
            catch (ArgumentException) { return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture); }
        }

        /// <summary>Updates the node's text, image (GetSelectImage) and style (NodeCellStyle).</summary>
        public void RefreshNode(TreeListNode node)
        {
            if (node == null || node.TreeList != this) return;
            var visible = columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
            // All visible column values are joined into a single node label, in VisibleIndex
            // order. DevExpress instead draws each column's display text in its own cell.
            node.Text = string.Join("  |  ", visible.Select(c => c.GetDisplayText(node.GetValue(c))));
            if (GetSelectImage != null)
            {
                var args = new GetSelectImageEventArgs(node, node.ImageIndex, node == SelectedNode);
                GetSelectImage(this, args);
                node.ImageIndex = node.SelectedImageIndex = args.NodeImageIndex;
            }
            Font font = null; Color fore = Color.Empty, back = Color.Empty;
            // Each column's NodeCellStyle appearance is merged onto the whole node: for font, fore
            // colour and back colour, the last non-empty value wins. DevExpress applies each
            // appearance only to its own cell.
            if (NodeCellStyle != null)
                foreach (var column in visible.DefaultIfEmpty(null))
                {
                    var ap = new AppearanceObject();
                    NodeCellStyle(this, new GetCustomNodeCellStyleEventArgs(node, column, ap));
                    if (ap.HasFont) font = ap.Font;
                    if (!ap.ForeColor.IsEmpty) fore = ap.ForeColor;
                    if (!ap.BackColor.IsEmpty) back = ap.BackColor;
                }
            bool selected = selection.Contains(node) && node != SelectedNode;
            node.NodeFont = font;
            node.ForeColor = selected ? SystemColors.HighlightText : fore;
            node.BackColor = selected ? SystemColors.Highlight : back;
        }

        internal void PaintSelection(TreeListNode node) { if (updates == 0) RefreshNode(node); }

        void RefreshAllNodes()
        {
            if (updates > 0) return;
            foreach (var n in AllNodes().ToList()) RefreshNode(n);
        }
        #endregion

        #region hit test and events
        public TreeListHitInfo CalcHitInfo(Point pt)
        {
            var hit = HitTest(pt);
            var info = new TreeListHitInfo { MousePoint = pt, Node = hit.Node as TreeListNode };
            switch (hit.Location)
            {
                // A hit on the label always reports the first visible column, whatever the
                // horizontal position. DevExpress reports the column actually under the point.
                case TreeViewHitTestLocations.Label: info.HitInfoType = HitInfoType.Cell; info.Column = columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).FirstOrDefault(); break;
                case TreeViewHitTestLocations.Image: info.HitInfoType = HitInfoType.SelectImage; break;
                case TreeViewHitTestLocations.StateImage: info.HitInfoType = HitInfoType.StateImage; break;
                case TreeViewHitTestLocations.PlusMinus: info.HitInfoType = HitInfoType.Button; break;
                case TreeViewHitTestLocations.Indent: info.HitInfoType = HitInfoType.RowIndent; break;
                case TreeViewHitTestLocations.RightOfLabel: info.HitInfoType = HitInfoType.Row; break;
                default: info.HitInfoType = hit.Node != null ? HitInfoType.Row : HitInfoType.Empty; break;
            }
            return info;
        }

        protected override void OnAfterSelect(TreeViewEventArgs e)
        {
            base.OnAfterSelect(e);
            var node = e.Node as TreeListNode;
            if (!(optionsSelection.MultiSelect && (ModifierKeys & Keys.Control) != 0)) selection.Set(node);
            else selection.Add(node);
            RaiseFocusedChanged();
        }

        void RaiseFocusedChanged()
        {
            var now = FocusedNode;
            if (now == lastFocused) return;
            var old = lastFocused;
            lastFocused = now;
            if (old != null) RefreshNode(old);
            if (now != null) RefreshNode(now);
            if (FocusedNodeChanged != null) FocusedNodeChanged(this, new FocusedNodeChangedEventArgs(old, now));
        }

        /// <summary>A right click focuses the node under the mouse, unless it is selected (the popup menu is for the selected nodes).</summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            var node = GetNodeAt(e.X, e.Y) as TreeListNode;
            if (e.Button == MouseButtons.Right && node != null && !selection.Contains(node)) FocusedNode = node;
        }

        protected override void OnAfterExpand(TreeViewEventArgs e) { base.OnAfterExpand(e); RefreshNode(e.Node as TreeListNode); }
        protected override void OnAfterCollapse(TreeViewEventArgs e) { base.OnAfterCollapse(e); RefreshNode(e.Node as TreeListNode); }
        #endregion
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>A tree node holding one value per column (or reading them from its data record in bound mode).</summary>
    public class TreeListNode : TreeNode
    {
        readonly Dictionary<TreeListColumn, object> values = new Dictionary<TreeListColumn, object>();
        TreeListNodes childNodes;

        public TreeListNode() : this(-1) { }
        internal TreeListNode(int id) { Id = id; }

        public int Id { get; private set; }
        internal object DataRecord { get; set; }
        public TreeList TreeList { get { return TreeView as TreeList; } }
        public TreeListNode ParentNode { get { return Parent as TreeListNode; } }
        public new TreeListNodes Nodes { get { return childNodes ?? (childNodes = new TreeListNodes(null, this)); } }
        public TreeListNode RootNode { get { var n = this; while (n.ParentNode != null) n = n.ParentNode; return n; } }
        public bool HasChildren { get { return base.Nodes.Count > 0; } }
        public bool Expanded { get { return IsExpanded; } set { if (value) Expand(); else Collapse(); } }
        public bool Selected { get { return TreeList != null && TreeList.Selection.Contains(this); } set { if (TreeList != null) { if (value) TreeList.Selection.Add(this); else TreeList.Selection.Remove(this); } } }
        public bool Focused { get { return TreeList != null && TreeList.FocusedNode == this; } set { if (value && TreeList != null) TreeList.FocusedNode = this; } }
        public int SelectImageIndex { get { return ImageIndex; } set { ImageIndex = SelectedImageIndex = value; } }

        public object GetValue(object columnId)
        {
            var column = ResolveColumn(columnId);
            if (column == null) return null;
            return TreeList != null ? TreeList.GetNodeValue(this, column) : GetStoredValue(column);
        }

        public void SetValue(object columnId, object value)
        {
            var column = ResolveColumn(columnId);
            if (column == null) return;
            SetStoredValue(column, value);
            if (TreeList != null) TreeList.RefreshNode(this);
        }

        public string GetDisplayText(object columnId) { var c = ResolveColumn(columnId); return c == null ? string.Empty : c.GetDisplayText(GetValue(c)); }

        public object this[object columnId] { get { return GetValue(columnId); } set { SetValue(columnId, value); } }

        internal object GetStoredValue(TreeListColumn column) { object v; return values.TryGetValue(column, out v) ? v : null; }
        internal void SetStoredValue(TreeListColumn column, object value) { values[column] = value; }

        TreeListColumn ResolveColumn(object columnId)
        {
            var column = columnId as TreeListColumn;
            if (column != null) return column;
            var list = TreeList;
            if (list == null) return values.Keys.FirstOrDefault(c => Equals(c.FieldName, columnId) || Equals(c.Name, columnId));
            if (columnId is int) { int i = (int)columnId; return i >= 0 && i < list.Columns.Count ? list.Columns[i] : null; }
            return list.Columns.ColumnByFieldName(columnId as string) ?? list.Columns.ColumnByName(columnId as string);
        }
    }

    /// <summary>The child nodes of a tree list or of a node.</summary>
    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        readonly TreeList treeList;
        readonly TreeListNode parent;
        internal TreeListNodes(TreeList treeList, TreeListNode parent) { this.treeList = treeList; this.parent = parent; }

        TreeNodeCollection Inner { get { return parent != null ? ((TreeNode)parent).Nodes : ((TreeView)treeList).Nodes; } }

        public TreeList TreeList { get { return treeList ?? (parent != null ? parent.TreeList : null); } }
        public TreeListNode ParentNode { get { return parent; } }
        public int Count { get { return Inner.Count; } }
        public TreeListNode this[int index] { get { return (TreeListNode)Inner[index]; } }
        public TreeListNode FirstNode { get { return Count > 0 ? this[0] : null; } }
        public TreeListNode LastNode { get { return Count > 0 ? this[Count - 1] : null; } }

        /// <summary>Adds a node with the given values (see TreeList.AppendNode).</summary>
        public TreeListNode Add(object nodeData)
        {
            var list = TreeList;
            if (list != null) return list.AppendNode(nodeData, parent);
            var node = new TreeListNode();
            AddNode(node);
            return node;
        }

        internal void AddNode(TreeListNode node) { Inner.Add(node); }
        public void Remove(TreeListNode node) { Inner.Remove(node); }
        public void Clear() { Inner.Clear(); }
        public int IndexOf(TreeListNode node) { return Inner.IndexOf(node); }
        public bool Contains(TreeListNode node) { return Inner.Contains(node); }

        public IEnumerator<TreeListNode> GetEnumerator() { return Inner.Cast<TreeNode>().OfType<TreeListNode>().ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListColumn
    {
        string fieldName = string.Empty, caption;
        int visibleIndex = -1, sortIndex = -1;
        ColumnSortOrder sortOrder;
        readonly FormatInfo format = new FormatInfo();

        public TreeList TreeList { get; internal set; }
        public string Name { get; set; }
        public string FieldName { get { return fieldName; } set { fieldName = value ?? string.Empty; Changed(false); } }
        public string Caption { get { return caption ?? fieldName; } set { caption = value; Changed(false); } }
        /// <summary>
        /// Width is only stored in this stub and sizes nothing, whereas in DevExpress it sets the
        /// column's width on screen.
        /// </summary>
        public int Width { get; set; }
        public int VisibleIndex { get { return visibleIndex; } set { visibleIndex = value; Changed(false); } }
        public bool Visible
        {
            get { return visibleIndex >= 0; }
            set { if (value != Visible) VisibleIndex = value ? (TreeList != null ? TreeList.Columns.Count(c => c.Visible) : 0) : -1; }
        }
        public int AbsoluteIndex { get { return TreeList == null ? -1 : TreeList.Columns.IndexOf(this); } }
        public int SortIndex
        {
            get { return sortIndex; }
            set
            {
                sortIndex = value;
                if (value < 0) sortOrder = ColumnSortOrder.None;
                else if (sortOrder == ColumnSortOrder.None) sortOrder = ColumnSortOrder.Ascending;
                Changed(true);
            }
        }
        public ColumnSortOrder SortOrder
        {
            get { return sortOrder; }
            set
            {
                sortOrder = value;
                if (value == ColumnSortOrder.None) sortIndex = -1;
                else if (sortIndex < 0) sortIndex = TreeList == null ? 0 : TreeList.Columns.Count(c => c != this && c.SortIndex >= 0);
                Changed(true);
            }
        }
        public FormatInfo Format { get { return format; } }
        public object Tag { get; set; }

        public string GetDisplayText(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            return format.IsEmpty ? Convert.ToString(value) : format.GetDisplayText(value);
        }

        void Changed(bool sorting) { if (TreeList != null) TreeList.OnColumnsChanged(sorting); }
        public override string ToString() { return Caption; }
    }

    public class TreeListColumnCollection : IEnumerable<TreeListColumn>
    {
        readonly List<TreeListColumn> columns = new List<TreeListColumn>();
        readonly TreeList owner;
        internal TreeListColumnCollection(TreeList owner) { this.owner = owner; }

        public int Count { get { return columns.Count; } }
        public TreeListColumn this[int index] { get { return columns[index]; } }
        public TreeListColumn this[string fieldName] { get { return ColumnByFieldName(fieldName); } }
        public TreeListColumn ColumnByFieldName(string fieldName) { return columns.FirstOrDefault(c => c.FieldName == fieldName); }
        public TreeListColumn ColumnByName(string name) { return columns.FirstOrDefault(c => c.Name == name); }
        public int IndexOf(TreeListColumn column) { return columns.IndexOf(column); }

        public TreeListColumn Add() { return Add(new TreeListColumn()); }
        public TreeListColumn Add(TreeListColumn column)
        {
            column.TreeList = owner;
            columns.Add(column);
            owner.OnColumnsChanged(column.SortIndex >= 0);
            return column;
        }
        public void AddRange(TreeListColumn[] columns) { foreach (var c in columns) Add(c); }
        public TreeListColumn AddField(string fieldName) { return Add(new TreeListColumn { FieldName = fieldName, Name = "col" + fieldName }); }
        public TreeListColumn AddVisible(string fieldName) { var c = AddField(fieldName); c.Visible = true; return c; }
        public void Remove(TreeListColumn column) { if (columns.Remove(column)) { column.TreeList = null; owner.OnColumnsChanged(true); } }
        public void Clear() { foreach (var c in columns) c.TreeList = null; columns.Clear(); owner.OnColumnsChanged(true); }

        public IEnumerator<TreeListColumn> GetEnumerator() { return columns.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return columns.GetEnumerator(); }
    }
}

namespace DevExpress.XtraTreeList.StyleFormatConditions
{
    // The project only imports this namespace; nothing in it is called.
    internal static class StyleFormatConditionsNamespaceMarker { }
}
