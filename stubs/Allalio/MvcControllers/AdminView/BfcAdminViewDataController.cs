// Stand-in for the maker's framework: the admin window's tree (rows collected from the controllers on each refresh) and the
// switching of the view shown on its right.
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.LoggerView;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.AdminView.Controllers.AdminView
{
    /// <summary>The part of the admin window that shows a view on the right of the tree (the window's template provides it).</summary>
    public interface IBfcAdminRightViewHost
    {
        /// <summary>Shows the view described by info (or, without info, the view named viewName); null hides the right pane.</summary>
        IMvcBaseView ShowRightView(BfRightViewInfo info, string viewName);
    }

    /// <summary>
    /// Data source of the admin tree: on each refresh it publishes BfcAdminEventKeys.RefreshData and shows the rows the
    /// subscribers add. It also switches the right view to the one of the focused row.
    /// </summary>
    [MvcController(MvcControllerFlags.DataSource)]
    public class BfcAdminViewDataController : MvcBaseCustomObjectDataSourceController<BfcAdminViewDataRow>, IBfcAdminRightViewSwitcher
    {
        readonly Dictionary<object, string> registeredViews = new Dictionary<object, string>();
        object shownKey;

        [Publish(BfcAdminEventKeys.RefreshData)]
        public event EventHandler<BfcAdminViewRefreshDataEventArgs> RefreshDataRequested;

        public IMvcBaseView RightView { get; private set; }
        public object Kind { get; private set; }
        public bool ManualFocusChanged { get; set; }

        protected override Type BaseDataObjectType
        {
            get { return typeof(BfcAdminViewDataRow); }
        }

        public override void Initialize()
        {
            base.Initialize();
            MvcControllerEvents.Subscribe<EventArgs>(this, MvcEventKeys.DataObjectFocused, DoFocusedRowChanged);
        }

        public void RegisterRightView(object nodeKind, string viewName)
        {
            registeredViews[nodeKind] = viewName;
        }

        /// <summary>Collects the rows of the tree from the subscribers of BfcAdminEventKeys.RefreshData.</summary>
        protected override void RefreshData()
        {
            var ea = new BfcAdminViewRefreshDataEventArgs();
            if (RefreshDataRequested != null)
                RefreshDataRequested(this, ea);
            foreach (var row in ea.DataSource)
                DataSource.Add(row);
        }

        /// <summary>The tree's focused row changed: switches the right view unless the change is made by a controller.</summary>
        public void DoFocusedRowChanged(object sender, EventArgs e)
        {
            if (!ManualFocusChanged)
                DoSwitchRightViewForFocusedItem();
        }

        public void DoSwitchRightViewForFocusedItem()
        {
            var focus = View as IMvcViewFocuseSupport;
            var row = focus == null ? null : focus.GetFocusedDataObject() as BfcAdminViewDataRow;
            Kind = row == null ? null : row.NodeKind;
            var key = row == null ? null : row.Id;
            if (RightView != null && !RightView.IsDisposed && Equals(key, shownKey))
                return;
            var host = View as IBfcAdminRightViewHost ?? (View == null || View.Template == null ? null : View.Template.Services.Service<IBfcAdminRightViewHost>());
            if (host == null)
                return;
            string viewName = null;
            if (row != null && row.RightViewInfo == null && row.NodeKind != null)
                registeredViews.TryGetValue(row.NodeKind, out viewName);
            shownKey = key;
            RightView = row == null || (row.RightViewInfo == null && viewName == null) ? host.ShowRightView(null, null) : host.ShowRightView(row.RightViewInfo, viewName);
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo is Allalio.Bf.Configuration.Views.AdminView.ICfgAdminView;
            }
        }
    }
}
