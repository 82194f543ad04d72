// Stand-in for the maker's framework: what controllers ask of any view (the grid, tree and detail parts reached
// through the base view contract), opening the view of a row type, and the check-list data source helper.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

namespace Allalio.Bf.Client.Mvc
{
    public static class MvcBaseViewExtensions
    {
        /// <summary>The selected data objects of a grid or tree view; none for the other views.</summary>
        public static object[] GetSelectedDataObjects(this IMvcBaseView view)
        {
            var select = view as IMvcViewSelectSupport;
            return select == null ? new object[0] : select.GetSelectedDataObjects();
        }

        /// <summary>The data object of the row handle of a grid or tree view; null for the other views.</summary>
        public static object GetDataObject(this IMvcBaseView view, int rowHandle)
        {
            var table = view as IMvcTableView;
            return table == null ? null : table.GetDataObject(rowHandle);
        }

        /// <summary>True when the data object has a row before it in the grid view.</summary>
        public static bool CanPrev(this IMvcBaseView view, object dataObject)
        {
            var grid = view as IMvcGridView;
            return grid != null && grid.CanPrev(dataObject);
        }

        /// <summary>True when the data object has a row after it in the grid view.</summary>
        public static bool CanNext(this IMvcBaseView view, object dataObject)
        {
            var grid = view as IMvcGridView;
            return grid != null && grid.CanNext(dataObject);
        }

        /// <summary>True when (x, y) is on a quick-filter button of the view (only tree views have them).</summary>
        public static bool IsQuickFilterButton(this IMvcBaseView view, int x, int y)
        {
            var tree = view as IMvcTreeView;
            return tree != null && tree.IsQuickFilterButton(x, y);
        }

        /// <summary>Adds a button to the editor of the item of a detail view; null for the other views.</summary>
        public static EditorButton DefineEditorButton(this IMvcBaseView view, ICfgRepositoryItem item, string tag, ButtonPredefines kind,
            Action<EditorButton> init, Action<BaseEdit, ICfgRepositoryItem> click)
        {
            var detail = view as IMvcDetailView;
            return detail == null ? null : detail.DefineEditorButton(item, tag, kind, init, click);
        }

        /// <summary>Opens the view over rows of TRow of the view's configuration (one offered in the main window first).</summary>
        public static IMvcBaseView SwitchToView<TRow>(this IMvcBaseView view)
        {
            return SwitchToView<TRow>(view, BfViewKind.Default, null);
        }

        /// <summary>
        /// Opens the view over rows of TRow shown as the kind (Default: any kind), one offered in the main window first;
        /// beforeShowing runs on the new view before it is shown. Null when the configuration has no such view.
        /// </summary>
        public static IMvcBaseView SwitchToView<TRow>(this IMvcBaseView view, BfViewKind kind, Action<IMvcBaseView> beforeShowing)
        {
            var configuration = view.ViewInfo == null ? null : view.ViewInfo.Configuration;
            if (configuration == null) return null;
            var candidates = configuration.Views().Where(v => v.IsViewOf<TRow>() && (kind == BfViewKind.Default || IsOfKind(v, kind))).ToList();
            var target = candidates.FirstOrDefault(v => v.AvailableForMainForm) ?? candidates.FirstOrDefault();
            return target == null ? null : view.SwitchToView(target, false, beforeShowing, MvcCreatingStrategyUpdateKind.None, null, string.Empty);
        }

        private static bool IsOfKind(ICfgView view, BfViewKind kind)
        {
            if (view.ViewKind() == kind) return true;
            switch (Allalio.Bf.Client.Mvc.Templates.MvcViewCreatingStrategy.KindOf(view))
            {
                case MvcViewKind.Grid: return kind == BfViewKind.GridView;
                case MvcViewKind.Detail: return kind == BfViewKind.DetailView;
                case MvcViewKind.Tree: return kind == BfViewKind.TreeView;
                case MvcViewKind.Pivot: return kind == BfViewKind.PivotGridView;
                case MvcViewKind.Chart: return kind == BfViewKind.ChartView;
                case MvcViewKind.Calendar: return kind == BfViewKind.CalendarView;
                default: return false;
            }
        }

        /// <summary>
        /// Removes from a check list of users the deleted users (IDBfUser.Deleted) that keep does not accept
        /// (for example those not checked); deleted users keep accepts stay in the list.
        /// </summary>
        public static void RemoveFilteredUsers(this IBindingList list, Func<object, bool> keep)
        {
            if (list == null) return;
            foreach (var row in list.Cast<object>().ToList())
            {
                var user = row as Allalio.Bf.Configuration.DataModel.IDBfUser;
                if (user != null && user.Deleted && (keep == null || !keep(row))) list.Remove(row);
            }
        }
    }
}
