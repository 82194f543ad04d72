// Stand-in for the maker's framework: base controllers of filter editors (the columns a filter offers) and of user
// filter transformations, the edit-actions base of table views, alert helpers and small event arguments.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views.QuickFilters;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Filter;
using Allalio.Components.Controls.FilterControl;
using Allalio.Components.Data.Filters;
using Allalio.Components.Data;
using DevExpress.XtraBars.Alerter;
using DevExpress.XtraEditors.Repository;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Configuration
{
    /// <summary>Keeps the list of columns a filter editor offers (GetData), with an editor for each.</summary>
    public abstract class MvcBaseFilterColumnInfosDataSourceController : MvcBaseController
    {
        private readonly BindingList<AllalioFilterColumnInfo> dataSource = new BindingList<AllalioFilterColumnInfo>();

        public BindingList<AllalioFilterColumnInfo> DataSource { get { return dataSource; } }

        protected virtual IEnumerable<AllalioFilterColumnInfo> GetData() { return new AllalioFilterColumnInfo[0]; }

        protected virtual RepositoryItem GetRepositoryItem(ICfgRepositoryItem repositoryItemInfo) { return new RepositoryItemTextEdit(); }

        protected AllalioFilterColumnInfo GetColumnInfo(ICfgFilterItem item)
        {
            return new AllalioFilterColumnInfo(item.Name, item.DisplayName, item.ValueType, GetRepositoryItem(item));
        }

        /// <summary>Refills the column list.</summary>
        protected void UpdateDataSource()
        {
            dataSource.RaiseListChangedEvents = false;
            dataSource.Clear();
            foreach (var info in GetData()) dataSource.Add(info);
            dataSource.RaiseListChangedEvents = true;
            dataSource.ResetBindings();
        }

        /// <summary>Tells the controllers of the view that the editor of a filter item was made.</summary>
        protected void RaiseFilterRepositoryItemCreatedEvent(ICfgRepositoryItem itemInfo, RepositoryItem repositoryItem)
        {
            var view = View as MvcBaseView;
            if (view != null) view.Publish("FilterRepositoryItemCreated", new MvcFilterRepositoryItemCreatedEventArgs(itemInfo as ICfgFilterItem, repositoryItem));
        }

        public override void Initialize()
        {
            base.Initialize();
            UpdateDataSource();
        }

        [Allalio.Components.MessageBroker.Subscribe("ViewDeactivate")]
        protected virtual void DoViewDeactivate(object sender, EventArgs ea) { }
    }
}

namespace Allalio.Bf.Client.Mvc.Services
{
    /// <summary>Rewrites the user's filter of a view (for example replacing "me" by the current user).</summary>
    public abstract class MvcBaseUserFilterTransformationController : MvcBaseController
    {
        protected abstract AllalioBaseCriteriaTransformationVisitor GetTransformator();

        /// <summary>The visitor that rewrites a filter of this view.</summary>
        public AllalioBaseCriteriaTransformationVisitor Transformator { get { return GetTransformator(); } }
    }

    /// <summary>The alert window the user works with.</summary>
    public static class MvcAlertForm
    {
        private static AlertForm Current
        {
            get
            {
                var active = Form.ActiveForm as AlertForm;
                if (active != null) return active;
                var messaging = MvcServicesLocator.Messaging;
                // the alert whose menu was opened last
                var menu = messaging == null ? null : messaging.AlertControl.PopupMenu;
                var opened = menu == null || menu.SourceControl == null ? null : menu.SourceControl as AlertForm ?? menu.SourceControl.FindForm() as AlertForm;
                if (opened != null && !opened.IsDisposed) return opened;
                return messaging == null ? null : messaging.AlertControl.AlertFormList.LastOrDefault(f => !f.IsDisposed);
            }
        }

        /// <summary>Keeps the current alert open.</summary>
        public static void PinAlertForm()
        {
            var form = Current;
            if (form != null) form.Pinned = true;
        }

        /// <summary>The data (AlertInfo.Tag) of the current alert, when it is a T.</summary>
        public static T Data<T>() where T : class
        {
            var form = Current;
            return form == null || form.AlertInfo == null ? null : form.AlertInfo.Tag as T;
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Services.Reports.Model
{
    /// <summary>Gives the counters shown beside the view presets.</summary>
    public interface IMvcPresetsCounterInfoProvider
    {
        /// <summary>The number of records the preset's filter selects.</summary>
        long GetCount(string presetName);
    }
}

namespace Allalio.Bf.Client.Mvc.Adapters
{
    /// <summary>A controller that tells how its view is updated when the creating strategy reuses it.</summary>
    public interface IMvcCreatingStrategyUpdateKindProvider { }
}

namespace Allalio.Bf.Client.Mvc.Actions
{
    public class MvcAddEditActionInitializeViewEventArgs : EventArgs
    {
        public MvcAddEditActionInitializeViewEventArgs(IMvcBaseView detailView) { DetailView = detailView; }
        public IMvcBaseView DetailView { get; private set; }
    }
}
