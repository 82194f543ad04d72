// Stand-in for the maker's framework: grid-view controllers (base, check-box column, group expand/collapse) and related services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Components.DataObject;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Controllers.GridView
{
    /// <summary>A configuration that can read itself again from its source.</summary>
    public interface IBfcConfigurationReloadSupport
    {
        void Reload();
    }

    /// <summary>Printing of a view.</summary>
    public interface IMvcViewPrintingController
    {
        /// <summary>True while the view is being printed.</summary>
        bool IsInPrint { get; }
    }

    /// <summary>Base of controllers that work on a grid view.</summary>
    public class MvcBaseGridViewController : MvcBaseController
    {
        public new IMvcGridView View
        {
            get { return base.View as IMvcGridView; }
        }

        /// <summary>The configuration of the view the controller edits.</summary>
        protected ICfgView EditView
        {
            get { return base.View == null ? null : base.View.ViewInfo; }
        }
    }

    public static class MvcGridViewConfigurationExtensions
    {
        /// <summary>The id the server knows the view by: its name.</summary>
        public static object GetConfiguredViewId(this ICfgView view)
        {
            return view == null ? null : view.ViewName;
        }
    }

    /// <summary>
    /// A check-box column of a grid view bound to the boolean property GetCheckPropertyName names: a click (or the
    /// space key) on it calls DoCheckClick with the clicked row and the selected rows, then updates the views.
    /// </summary>
    public class MvcBaseGridCheckBoxController<T> : MvcBaseGridViewController, IMvcCheckAllSupport where T : class
    {
        [Inject, Optional]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        public MvcBaseGridCheckBoxController()
        {
            ProcessCheckBoxClickWithoutViewUpdate = true;
        }

        /// <summary>When true, a click changes the rows without updating the views afterwards.</summary>
        protected bool ProcessCheckBoxClickWithoutViewUpdate { get; set; }

        protected virtual Expression<Func<T, bool>> GetCheckPropertyName()
        {
            return null;
        }

        protected virtual void DoCheckClick(T row, T[] selectedRows)
        {
            var expr = GetCheckPropertyName();
            var member = expr == null ? null : expr.Body as MemberExpression;
            var prop = member == null ? null : member.Member as System.Reflection.PropertyInfo;
            if (prop == null || !prop.CanWrite)
                return;
            var value = !(bool)prop.GetValue(row, null);
            foreach (var r in (selectedRows ?? new T[0]).Union(new[] { row }))
                prop.SetValue(r, value, null);
        }

        /// <summary>True when the check-box column cannot be changed.</summary>
        protected virtual bool IsCheckForViewReadOnly
        {
            get { return false; }
        }

        /// <summary>All rows the check-box column can check.</summary>
        protected virtual IEnumerable<AllalioBaseDataObject> AllAvailableItems
        {
            get
            {
                var data = View == null ? null : View.DataSource as System.Collections.IEnumerable;
                return data == null ? new AllalioBaseDataObject[0] : data.OfType<AllalioBaseDataObject>().ToArray();
            }
        }

        /// <summary>Views updated after a click.</summary>
        protected virtual void CollectViewsForUpdate(List<IMvcBaseView> viewsForUpdate)
        {
            viewsForUpdate.Add(View);
        }

        public override void Initialize()
        {
            base.Initialize();
            MvcControllerEvents.Subscribe<MouseEventArgs>(this, MvcEventKeys.GridView_MouseClick, DoView_MouseClick);
            MvcControllerEvents.Subscribe<KeyEventArgs>(this, MvcEventKeys.GridView_ProcessKey, DoView_ProcessKey);
        }

        /// <summary>Checks (or unchecks) every available row: one click on the first row to change, with all rows to
        /// change selected; the views are updated also when the click fails.</summary>
        public void CheckAll(bool value)
        {
            var expr = GetCheckPropertyName();
            var member = expr == null ? null : expr.Body as MemberExpression;
            var prop = member == null ? null : member.Member as System.Reflection.PropertyInfo;
            if (prop == null || IsCheckForViewReadOnly)
                return;
            var items = AllAvailableItems.OfType<T>().Where(i => (bool)prop.GetValue(i, null) != value).ToArray();
            try
            {
                if (items.Length > 0)
                    DoCheckClick(items[0], items);
            }
            finally
            {
                UpdateViews();
            }
        }

        /// <summary>Mouse click on the grid (event GridView_MouseClick).</summary>
        public void DoView_MouseClick(object sender, MouseEventArgs ea)
        {
            if (ea == null || IsCheckForViewReadOnly || View == null || GetCheckPropertyName() == null)
                return;
            View.ProcessCheckBox_MouseClick<T>(ea, GetCheckPropertyName(), Check);
        }

        /// <summary>Key pressed in the grid (event GridView_ProcessKey).</summary>
        public void DoView_ProcessKey(object sender, KeyEventArgs ea)
        {
            if (ea == null || IsCheckForViewReadOnly || View == null || GetCheckPropertyName() == null)
                return;
            View.ProcessCheckBox_ProcessKey<T>(ea, Check);
        }

        void Check(T row, T[] selectedRows)
        {
            DoCheckClick(row, selectedRows);
            if (!ProcessCheckBoxClickWithoutViewUpdate)
                UpdateViews();
        }

        void UpdateViews()
        {
            var views = new List<IMvcBaseView>();
            CollectViewsForUpdate(views);
            if (ViewUpdatingStrategy != null)
                foreach (var v in views.Where(i => i != null).Distinct())
                    ViewUpdatingStrategy.Update(v);
        }
    }

    /// <summary>A check-box column that can check or uncheck all its rows.</summary>
    interface IMvcCheckAllSupport
    {
        void CheckAll(bool value);
    }

    /// <summary>Expand and collapse of the groups of a grid view.</summary>
    [MvcController]
    public class MvcGridViewExpandCollapseGroupsController : MvcBaseGridViewController
    {
        [Inject, MvcAction("View", "ExpandAllGroups")]
        public MvcSimpleAction ActionExpandAllGroups { get; set; }

        [Inject, MvcAction("View", "CollapseAllGroups")]
        public MvcSimpleAction ActionCollapseAll { get; set; }

        [Inject, MvcAction("View", "AlwaysExpandAllGroups")]
        public MvcSimpleAction ActionAlwaysExpandAll { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            SetupSimpleAction(ActionExpandAllGroups, (s, e) => View.ControlGridView.ExpandAllGroups());
            SetupSimpleAction(ActionCollapseAll, (s, e) => View.ControlGridView.CollapseAllGroups());
            SetupSimpleAction(ActionAlwaysExpandAll, (s, e) => { UpdateActionCheck(s, !ActionAlwaysExpandAll.Checked); View.ControlGridView.DataController.AutoExpandAllGroups = ActionAlwaysExpandAll.Checked; });
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.IsGridView();
            }
        }
    }
}
