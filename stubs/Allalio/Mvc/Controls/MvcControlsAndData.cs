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

    /// <summary>The detail view of the entity a lookup item lists (its DataSourceName) adds its new objects.</summary>
    public class MvcLookupViewNameFinder : IMvcLookupViewNameFinder
    {
        public string GetAddNewObjectDeatilViewName(ICfgRepositoryItem itemInfo, IAllalioConfiguration configuration)
        {
            var name = itemInfo == null ? null : itemInfo.DataSourceName;
            var entityItem = string.IsNullOrEmpty(name) ? null : configuration.FindEntityItemInfoByMetaName(name, false) ?? configuration.FindEntityItemInfo(name);
            var view = entityItem == null ? null : entityItem.EntityInfo().FindDetailViewInfo();
            return view == null ? null : view.ViewName;
        }
    }

    /// <summary>A controller that shows popup menus of its own (each named by its tag, the name of its popup menu bar).</summary>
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

    /// <summary>The default editor provider: a button editor for a lookup editor kind (UserLookUpEdit ...), a text editor for every other item.</summary>
    public class MvcDefaultEditorProvider : IMvcEditorProvider
    {
        public RepositoryItem CreateRepositoryItem(ICfgRepositoryItem itemInfo, IAllalioConfiguration configuration)
        {
            var name = itemInfo == null ? null : itemInfo.EditorName;
            if (name != null && (name.EndsWith("LookUpEdit") || name.EndsWith("ComboBox"))) return new RepositoryItemButtonEdit();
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

    /// <summary>
    /// The list of a server-mode grid over the rows read so far (Data): it asks its controllers for the first rows when
    /// its cache is reset and for the next ones (LoadMore, as the grid scrolls to the end) until fewer than asked came;
    /// a sort of the grid asks for its cache again (SortData, SendUpdateCache).
    /// </summary>
    public class MvcListServerDataSource : IMvcListServerDataSource, IBindingList, ITypedList, Allalio.Components.DataObject.IAllalioBindingListWrapper
    {
        IBindingList data = new BindingList<object>();

        public IBindingList Data
        {
            set
            {
                data.ListChanged -= OnListChanged;
                data = value;
                data.ListChanged += OnListChanged;
            }
        }

        void OnListChanged(object sender, ListChangedEventArgs e) { if (ListChanged != null) ListChanged(this, e); }

        public string PrimaryKeyFieldName { get; set; }
        public bool InProcessing { get; set; }
        public bool FetchedLessThanExpected { get; set; }
        public IDictionary<ServerModeSummaryDescriptor, object> TotalSummary { get; private set; }
        public IList<MvcSortDescription> Sorting { get; private set; }
        public event EventHandler LoadDataSummeries;
        public event EventHandler<ListServerEventArgs> LoadGroupChildren;
        public event EventHandler<ListServerEventArgs> PreloadData;
        public event EventHandler<ListServerEventArgs> SortData;
        public event EventHandler<ListServerEventArgs> GroupData;
        public event EventHandler OnGetGroupInfo;
        public event EventHandler<ListServerEventArgs> SendUpdateCache;
        public event ListChangedEventHandler ListChanged;

        ListServerEventArgs Request { get { return new ListServerEventArgs(Sorting, null, null, null); } }

        /// <summary>Forgets the rows read and asks for the first ones.</summary>
        public void ResetCache()
        {
            data.Clear();
            FetchedLessThanExpected = false;
            InProcessing = false;
            LoadMore();
        }

        /// <summary>Asks for the rows after those read, unless a request runs or the last rows came.</summary>
        public void LoadMore()
        {
            if (InProcessing || FetchedLessThanExpected || PreloadData == null) return;
            InProcessing = true;
            PreloadData(this, Request);
        }

        /// <summary>Sorts by the property (descending when desc): the rows are asked for again in that order.</summary>
        public void Sort(string propertyName, bool desc)
        {
            Sorting = new List<MvcSortDescription> { new MvcSortDescription(new OperandProperty(propertyName), desc) };
            if (SortData != null) SortData(this, Request);
            if (SendUpdateCache != null) SendUpdateCache(this, Request);
        }

        public void SetData(ITypedList table)
        {
            data.Clear();
            foreach (var row in (IEnumerable)table) ((Allalio.Components.DataObject.AllalioBaseDataObject)data.AddNew()).CopyFrom(row);
        }

        public void SetTotalSummaryCache(IDictionary<ServerModeSummaryDescriptor, object> summaries) { TotalSummary = summaries; }

        public object AddNew() { return data.AddNew(); }
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) { return ((ITypedList)data).GetItemProperties(listAccessors); }
        public string GetListName(PropertyDescriptor[] listAccessors) { return ((ITypedList)data).GetListName(listAccessors); }
        public object this[int index] { get { return data[index]; } set { data[index] = value; } }
        public int Count { get { return data.Count; } }
        public bool IsReadOnly { get { return data.IsReadOnly; } }
        public bool IsFixedSize { get { return data.IsFixedSize; } }
        public object SyncRoot { get { return data.SyncRoot; } }
        public bool IsSynchronized { get { return false; } }
        public bool AllowNew { get { return data.AllowNew; } }
        public bool AllowEdit { get { return data.AllowEdit; } }
        public bool AllowRemove { get { return data.AllowRemove; } }
        public bool SupportsChangeNotification { get { return true; } }
        public bool SupportsSearching { get { return false; } }
        public bool SupportsSorting { get { return false; } }
        public bool IsSorted { get { return false; } }
        public PropertyDescriptor SortProperty { get { return null; } }
        public ListSortDirection SortDirection { get { return ListSortDirection.Ascending; } }
        public int Add(object value) { return data.Add(value); }
        public bool Contains(object value) { return data.Contains(value); }
        public void Clear() { data.Clear(); }
        public int IndexOf(object value) { return data.IndexOf(value); }
        public void Insert(int index, object value) { data.Insert(index, value); }
        public void Remove(object value) { data.Remove(value); }
        public void RemoveAt(int index) { data.RemoveAt(index); }
        public void CopyTo(Array array, int index) { data.CopyTo(array, index); }
        public IEnumerator GetEnumerator() { return data.GetEnumerator(); }
        public void AddIndex(PropertyDescriptor property) { }
        public void ApplySort(PropertyDescriptor property, ListSortDirection direction) { throw new NotSupportedException(); }
        public int Find(PropertyDescriptor property, object key) { return -1; }
        public void RemoveIndex(PropertyDescriptor property) { }
        public void RemoveSort() { }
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
