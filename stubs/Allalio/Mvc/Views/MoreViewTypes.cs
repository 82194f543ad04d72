// Stand-in for the maker's framework: the remaining view kinds (calendar, chart, pivot grid, date navigator), their
// event arguments and quick-filter types.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Filter;
using DevExpress.XtraEditors.Repository;

namespace Allalio.Bf.Client.Mvc.Views.CalendarView
{
    public interface IMvcCalendarView : IMvcBaseView
    {
        DevExpress.XtraScheduler.SchedulerControl SchedulerControl { get; }
    }
}

namespace Allalio.Bf.Client.Mvc.Views.ChartView
{
    public interface IMvcChartView : IMvcBaseView
    {
        DevExpress.XtraCharts.ChartControl ChartControl { get; }
    }

    /// <summary>Marks the data objects of chart views.</summary>
    public interface IBfcChartViewEmptyInterface { }
}

namespace Allalio.Bf.Client.Mvc.Views.PivotGridView
{
    public interface IMvcPivotGridView : IMvcBaseView
    {
        DevExpress.XtraPivotGrid.PivotGridControl ControlPivotGrid { get; }
        /// <summary>The pivot grid view's configuration item.</summary>
        new Allalio.Bf.Configuration.Views.PivotGridView.ICfgPivotGridView ViewInfo { get; }
    }

    /// <summary>The layout of a pivot grid view: a table layout with the settings the analytics data is read with.</summary>
    public interface ICfgPivotGridViewLayout : Allalio.TableManager.Configuration.ICfgTableViewLayout
    {
        Allalio.Bf.Configuration.Views.PivotGridView.BfdAnalyticsDataSettings DataSourceSettings { get; }
    }
}

namespace Allalio.Bf.Client.Mvc.Views.DateNavigatorView
{
    public interface IMvcDateNavigatorView : IMvcBaseView
    {
        DateTime VisibleStart { get; }
        DateTime VisibleEnd { get; }
        ICfgNavigatorInfo NavigatorInfo();
        DevExpress.XtraScheduler.DateNavigator ControlDateNavigator { get; }
    }

    /// <summary>The entity fields a date navigator shows.</summary>
    public interface ICfgNavigatorInfo
    {
        ICfgTableViewItem NavigatorItemStart { get; }
        ICfgTableViewItem NavigatorItemFinish { get; }
    }
}

namespace Allalio.Bf.Client.Mvc.Views.GridView
{
    /// <summary>Asks the controllers which detail view an edit action opens.</summary>
    public class MvcGetDetailViewInfoEventArgs : EventArgs
    {
        public MvcGetDetailViewInfoEventArgs(object actionKind, object focusedDataObject, object[] selectedDataObjects)
        {
            ActionKind = actionKind;
            FocusedDataObject = focusedDataObject;
            SelectedDataObjects = selectedDataObjects ?? new object[0];
        }

        public object ActionKind { get; private set; }
        public object FocusedDataObject { get; private set; }
        public object[] SelectedDataObjects { get; private set; }
        public ICfgView DetailViewInfo { get; set; }
        public bool Handled { get; set; }
    }
}

namespace Allalio.Bf.Client.Mvc.Views.QuickFilters
{
    public enum MvcQuickFilterCheckListItemKind { Slectable, UserDefined }

    /// <summary>Asks the controllers for the check items of a quick filter.</summary>
    public class MvcGetQuickFilterItemsEventArgs : EventArgs
    {
        public MvcGetQuickFilterItemsEventArgs(string itemName)
        {
            ItemName = itemName;
            Items = new List<object>();
        }

        public string ItemName { get; private set; }
        public IList<object> Items { get; private set; }
    }

    public class MvcFilterRepositoryItemCreatedEventArgs : EventArgs
    {
        public MvcFilterRepositoryItemCreatedEventArgs(ICfgFilterItem itemInfo, RepositoryItem repositoryItem)
        {
            ItemInfo = itemInfo;
            RepositoryItem = repositoryItem;
        }

        public ICfgFilterItem ItemInfo { get; private set; }
        public RepositoryItem RepositoryItem { get; private set; }
    }

    /// <summary>The editors of the view's filter items.</summary>
    public interface IMvcFilterRepositoryItemsProvider
    {
        IDictionary<ICfgFilterItem, RepositoryItem> Items { get; }
    }
}

namespace Allalio.Bf.Client.Mvc.Views.Templates.MessageBroker
{
    /// <summary>A view with sub views.</summary>
    public interface IMvcSubViewSupport
    {
        IEnumerable<IMvcBaseView> SubViews { get; }
    }
}

namespace Allalio.Bf.Client.Mvc.Views.TreeView
{
    /// <summary>The controller of a lookup view (a list shown to pick a value).</summary>
    public interface IMvcLookupViewController
    {
        ICfgRepositoryItem RepositoryItemInfo { get; }
    }
}

namespace Allalio.Bf.Client.Mvc.Controls
{
    /// <summary>A repository item whose editor shows a view.</summary>
    public interface IMvcRepositoryItemView
    {
        /// <summary>The view the editor shows.</summary>
        ICfgView ViewInfo { get; set; }
    }
}
