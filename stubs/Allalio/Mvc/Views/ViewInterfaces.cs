// Stand-in for the maker's framework: the kinds of views (table, grid, tree, detail) and the view services the
// controllers reach through them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace Allalio.Bf.Client.Mvc.Views
{
    public interface IMvcViewFocuseSupport
    {
        object GetFocusedDataObject();
        bool HasFocusedValue();
        T GetFocusedKeyValue<T>();
        void SetFocus(object keyValue);
        void MakeFocusedVisible();
    }

    public interface IMvcViewSelectSupport
    {
        object[] GetSelectedDataObjects();
        int GetSelectedCount();
        /// <summary>Selects the rows with the given keys.</summary>
        void SetSelection(System.Collections.IEnumerable keys);
    }

    public interface IMvcViewHitTestSupport
    {
        bool IsItem(int x, int y);
    }

    /// <summary>A view that lists data objects (grid or tree).</summary>
    public interface IMvcTableView : IMvcBaseView, IMvcViewFocuseSupport, IMvcViewSelectSupport
    {
        PropertyDescriptorCollection PropertyDescriptors { get; }
        /// <summary>Sets the user's filter of the view (a criteria on the data objects' properties).</summary>
        void SetViewUserFilter(DevExpress.Data.Filtering.CriteriaOperator filter, bool addToHistory = false);
        void SetViewUserFilterWithHystoryUpdate(DevExpress.Data.Filtering.CriteriaOperator filter, bool refresh);
        /// <summary>The user's filter of the view (null when none).</summary>
        DevExpress.Data.Filtering.CriteriaOperator CalcViewUserFilter();
        /// <summary>The property (column) under the point; null when none.</summary>
        string FindHitItemName(int x, int y);
        object GetDataObject(int rowHandle);
        /// <summary>The data object at the point of the view's control; null when none.</summary>
        object GetDataObject(int x, int y);
        object GetDataObjectByKey(object keyValue);
        T GetFocusedValue<T>(string propertyName);
        bool HasSelectedValues();
        IEnumerable<T> GetSelectedKeyValues<T>();
        IEnumerable<T> GetSelectedValues<T>(string propertyName);
        /// <summary>Focuses the row with the key and makes it the only selected one.</summary>
        void SetFocuseWithSelect(object keyValue);
    }

    public interface IMvcUnderControlTextService
    {
        void SetControlVisibleItem(string key, bool controlVisible, int priority = 0, string text = null);
    }

    /// <summary>The popup menu of a view.</summary>
    public interface IMvcPopupMenuService
    {
        bool PopupMenuVisble { get; }
        System.Drawing.Point PopupMenuLocation { get; }
        /// <summary>Opens the popup menu at the screen point; closed runs when it closes.</summary>
        void ShowPopupMenu(object tag, int x, int y, Action<object, EventArgs> closed);
    }

    /// <summary>A view shown beside the main view of a window (for example a results pane).</summary>
    public interface IMvcAdditionalView
    {
        Allalio.Bf.Configuration.ICfgView ViewInfo { get; }
        IMvcBaseView View { get; }
        bool AdditionalViewVisible { get; set; }
    }

    /// <summary>The additional views of a window.</summary>
    public interface IMvcAdditionalViewService
    {
        IEnumerable<IMvcAdditionalView> Views { get; }
        /// <summary>The additional view over rows of T (created on first use); null when the configuration has none.</summary>
        IMvcAdditionalView FindView<T>();
        void ActivateAdditionalView(string viewName);
    }

    public class MvcCanActionEventArgs : EventArgs
    {
        /// <summary>Null while no subscriber decided; false vetoes the action.</summary>
        public bool? CanAction { get; set; }
    }

    public class BfcSetupEntityViewPermissionFlagsEventArgs : EventArgs
    {
        public bool AllowCreate { get; set; }
        public bool AllowEdit { get; set; }
        public bool AllowDelete { get; set; }
        public bool AllowView { get; set; }
    }
}

namespace Allalio.Bf.Client.Mvc.Views.GridView
{
    using Allalio.Bf.Client.Mvc.Views;

    public interface IMvcGridView : IMvcTableView, Allalio.Bf.Client.Mvc.Controllers.Common.IMvcTableNextPrevSupport
    {
        int GetGridRowHandle(object keyValue);
        event EventHandler FocusChanged;
        bool IsEmptySpace(int x, int y);
        bool CanPrev(object dataObject);
        bool CanNext(object dataObject);
        /// <summary>Applies the grouping and sorting of the view's current layout to the grid.</summary>
        void LoadControlLayout();
        void ProcessCheckBox_MouseClick<T>(MouseEventArgs e, Expression<Func<T, bool>> property, Action<T, T[]> check) where T : class;
        /// <summary>As above; true when the click hit the check box (handled); onlyFocused: toggle only the clicked row.</summary>
        bool ProcessCheckBox_MouseClick<T>(MouseEventArgs e, Expression<Func<T, bool>> property, Action<T, T[]> check, bool onlyFocused, bool handled, Action<T> after) where T : class;
        void ProcessCheckBox_ProcessKey<T>(KeyEventArgs e, Action<T, T[]> check) where T : class;
        /// <summary>A click at (x, y) on the check-box column named propertyName runs check for the row and the selected rows.</summary>
        void ProcessCheckBoxClick<T>(int x, int y, string propertyName, Action<T, T[]> check, bool handled) where T : class;
        void ProcessCheckBox_ProcessKey<T>(KeyEventArgs e, Action<T, T[]> check, bool handled) where T : class;
    }

    /// <summary>The caption shown above a view.</summary>
    public interface IMvcViewCaptionInfo
    {
        bool CaptionVisible { get; set; }
    }

    public class MvcToolTipEventArgs : EventArgs
    {
        public MvcToolTipEventArgs(string itemName, Allalio.Components.DataObject.AllalioBaseDataObject dataRow) { ItemName = itemName; DataRow = dataRow; }
        public string ItemName { get; private set; }
        public Allalio.Components.DataObject.AllalioBaseDataObject DataRow { get; private set; }
        public DevExpress.Utils.ToolTipControlInfo Info { get; set; }
    }
}

namespace Allalio.Bf.Client.Mvc.Views.TreeView
{
    using Allalio.Bf.Client.Mvc.Views;

    public interface IMvcTreeView : IMvcTableView
    {
        DevExpress.XtraTreeList.TreeList TreeListControl { get; }
        DevExpress.XtraTreeList.Nodes.TreeListNode GetNodeByKey(object key);
        object GetDataRowByNode(DevExpress.XtraTreeList.Nodes.TreeListNode node);
        object GetDataObject(DevExpress.XtraTreeList.Nodes.TreeListNode node);
        object GetKeyValueForNode(DevExpress.XtraTreeList.Nodes.TreeListNode node);
        /// <summary>The keys without those whose ancestor is among them.</summary>
        object[] FilterDuplicateChilds(object[] keys);
        bool HideSortMarker { get; set; }
        bool IsQuickFilterButton(int x, int y);
        /// <summary>While set, the rows follow the manual order and may be moved by dragging.</summary>
        bool SupportDragDropFollowSorting { get; set; }
    }

    public class MvcGetParentKeyValueEventArgs : EventArgs
    {
        public MvcGetParentKeyValueEventArgs(object dataRow) { this.dataRow = dataRow; }
        public readonly object dataRow;
        public object ParentKeyValue { get; set; }
        public bool Handled { get; set; }
    }

    public class MvcGetSelectedObjectsForDeleteEventArgs : EventArgs
    {
        public object[] SelectedIds { get; set; }
    }
}

namespace Allalio.Bf.Client.Mvc.Views.DetailView
{
    using Allalio.Bf.Client.Mvc.Views;

    /// <summary>A view that edits one data object with labelled editors.</summary>
    public interface IMvcDetailView : IMvcBaseView
    {
        /// <summary>The edited data object (dynamic: controllers call its own members, e.g. Set(name, value)).</summary>
        dynamic DataRow { get; }
        IEnumerable<IMvcBaseView> SubViews { get; }
        bool ReadOnly { get; set; }
        /// <summary>The layout control that arranges the captioned editors.</summary>
        DevExpress.XtraLayout.LayoutControl LayoutControl { get; }
        bool IsCustomizationFormOpen();
        /// <summary>Adds a button to the editor of the item; init sets it up, click runs when it is pressed.</summary>
        DevExpress.XtraEditors.Controls.EditorButton DefineEditorButton(Allalio.Bf.Configuration.ICfgRepositoryItem item, string tag,
            DevExpress.XtraEditors.Controls.ButtonPredefines kind, Action<DevExpress.XtraEditors.Controls.EditorButton> init,
            Action<DevExpress.XtraEditors.BaseEdit, Allalio.Bf.Configuration.ICfgRepositoryItem> click);
    }

    public interface IMvcAdditionalDetailViewController
    {
        bool SuspendFocuseChange { get; set; }
    }
}

namespace Allalio.Bf.Client.Mvc.Views.GridView
{
    /// <summary>The grid view of the host (a DataGridView).</summary>
    public class MvcGridView : Allalio.Bf.Client.Mvc.Host.MvcGridViewBase, IMvcGridView
    {
        public MvcGridView(Allalio.Bf.Configuration.ICfgView viewInfo, Ninject.Core.IKernel kernel) : base(viewInfo, kernel) { }
    }
}

namespace Allalio.Bf.Client.Mvc
{
    /// <summary>Tracks the changes of the data objects a view edits.</summary>
    public interface IMvcDataObjectTrackingService
    {
        Allalio.Components.DataObjectTracker.AllalioDataObjectTracker Tracker { get; }
    }
}
