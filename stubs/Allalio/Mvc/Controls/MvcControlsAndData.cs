// Stand-in for the maker's framework: editor-related contracts (lookup editors, popup menus, repository items),
// event arguments of bindings and lookups, the server-mode list contract and small configuration helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Allalio.Bf.Configuration;
using Allalio.Configuration;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace Allalio.Bf.Client.Mvc.Controls
{
    /// <summary>Finds the view that adds a new object for a lookup editor.</summary>
    public interface IMvcLookupViewNameFinder
    {
        string GetAddNewObjectDeatilViewName(ICfgRepositoryItem itemInfo, IAllalioConfiguration configuration);
    }

    /// <summary>A controller that adds items to the view's popup menu.</summary>
    public interface IMvcPopupMenuProvider
    {
        IEnumerable<MvcPopupMenuItem> PopupMenus { get; }
    }

    public class MvcPopupMenuItem
    {
        public MvcPopupMenuItem(object tag) { Tag = tag; }
        public object Tag { get; private set; }
    }

    /// <summary>A view that can find the editor settings made for a configuration item.</summary>
    public interface IMvcViewItemsSupport
    {
        RepositoryItem FindRepositoryItem(ICfgRepositoryItem itemInfo);
    }

    /// <summary>An editor that picks a value from a lookup view.</summary>
    public class MvcLookupDialogEdit : ButtonEdit
    {
        protected override RepositoryItem CreateRepositoryItem() { return new RepositoryItemMvcLookupDialogEdit(); }
        public new RepositoryItemMvcLookupDialogEdit Properties { get { return (RepositoryItemMvcLookupDialogEdit)base.Properties; } }
        public string LookupViewName { get { return Properties.LookupViewName; } set { Properties.LookupViewName = value; } }
    }

    /// <summary>Settings of a lookup dialog editor: the view it picks from.</summary>
    public class RepositoryItemMvcLookupDialogEdit : RepositoryItemButtonEdit
    {
        public string LookupViewName { get; set; }
        public ICfgView ViewInfo { get; set; }
    }

    public class MvcRepositoryItemForInplaceEditInitializationEventArgs : EventArgs
    {
        public MvcRepositoryItemForInplaceEditInitializationEventArgs(RepositoryItem item, ICfgTableViewItem itemInfo) { Item = item; ItemInfo = itemInfo; }
        public RepositoryItem Item { get; private set; }
        public ICfgTableViewItem ItemInfo { get; private set; }
    }

    /// <summary>Marks a value as a parameter inside a query expression.</summary>
    public static class BfqRef
    {
        public static T Param<T>(T value) { return value; }
    }
}

namespace Allalio.Bf.Client.Mvc.Configuration
{
    /// <summary>Makes the editor settings of a configuration item.</summary>
    public interface IMvcEditorProvider
    {
        RepositoryItem CreateRepositoryItem(ICfgRepositoryItem itemInfo, IAllalioConfiguration configuration);
    }

    /// <summary>The default editor provider: a text editor for every item.</summary>
    public class MvcDefaultEditorProvider : IMvcEditorProvider
    {
        public RepositoryItem CreateRepositoryItem(ICfgRepositoryItem itemInfo, IAllalioConfiguration configuration)
        {
            return new RepositoryItemTextEdit();
        }
    }

    /// <summary>Asks whether a lookup list must be reloaded after an object was added from it.</summary>
    public class MvcQueryUpdateAfterCreateEventArgs : EventArgs
    {
        public long ItemsCount { get; set; }
        public bool LoadAllRecords { get; set; }
    }
}

namespace Allalio.Bf.Client.Mvc.DataSource
{
    /// <summary>The filter of a view layout.</summary>
    public interface ICfgViewFilter
    {
        CriteriaOperator Filter { get; }
    }

    [Flags]
    public enum MvcViewLayoutChangingFlags { None = 0, Columns = 1, Sorting = 2, Grouping = 4, Filter = 8, All = Columns | Sorting | Grouping | Filter }

    public interface IMvcViewLayoutSupport
    {
        void RaiseLayoutChangingEvent(MvcViewLayoutChangingFlags flags);
    }

    /// <summary>One sort of a server-mode request.</summary>
    public class MvcSortDescription
    {
        public MvcSortDescription(CriteriaOperator sortExpression, bool isDesc) { SortExpression = sortExpression; IsDesc = isDesc; }
        public CriteriaOperator SortExpression { get; private set; }
        public bool IsDesc { get; private set; }
    }

    /// <summary>A server-mode request of the grid: sorting, grouping and the group to load.</summary>
    public class ListServerEventArgs : EventArgs
    {
        public ListServerEventArgs(IList<MvcSortDescription> sortDescriptions, IList<MvcSortDescription> groupDescriptions, string groupPropertyName, object groupValue)
        {
            SortDescriptions = sortDescriptions ?? new List<MvcSortDescription>();
            GroupDescriptions = groupDescriptions ?? new List<MvcSortDescription>();
            GroupPropertyName = groupPropertyName;
            GroupValue = groupValue;
        }

        public IList<MvcSortDescription> SortDescriptions { get; private set; }
        public IList<MvcSortDescription> GroupDescriptions { get; private set; }
        public string GroupPropertyName { get; private set; }
        public object GroupValue { get; private set; }
    }

    /// <summary>The list of a server-mode grid: rows are requested from the controllers through the events.</summary>
    public interface IMvcListServerDataSource : IList
    {
        string PrimaryKeyFieldName { get; set; }
        bool InProcessing { get; set; }
        bool FetchedLessThanExpected { get; set; }
        event EventHandler LoadDataSummeries;
        event EventHandler<ListServerEventArgs> LoadGroupChildren;
        event EventHandler<ListServerEventArgs> PreloadData;
        event EventHandler<ListServerEventArgs> SortData;
        event EventHandler<ListServerEventArgs> GroupData;
        event EventHandler OnGetGroupInfo;
        event EventHandler<ListServerEventArgs> SendUpdateCache;
        void ResetCache();
        void SetData(ITypedList table);
        object AddNew();
        void SetTotalSummaryCache(IDictionary<ServerModeSummaryDescriptor, object> summaries);
    }
}
