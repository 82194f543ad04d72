/*
 * Feeds a DevExpress grid running in server mode. The list the base controller supplies is wrapped
 * in an injected list-server data source, and that source's events (preload, sort, group, group
 * children, summaries) are answered by building select-query commands. Each command targets the
 * current table meta name with the hard filter ANDed to the user filter, and its result is written
 * back into the source. Fields such as useGrouping, groupPropertyName and fromLoadChildren carry
 * state from the request handlers to SetResultData, which picks how to merge each result. The
 * handlers are attached in Initialize and detached in Dispose, and data pages hold 400 rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.BandedGrid;
using DevExpress.XtraGrid.Views.Base;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.DataSource;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.GridView;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Allalio.Dtl;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    [MvcController(MvcControllerFlags.DataSource)]
    public partial class BfcListServerDataSourceController : Allalio.Bf.Client.Mvc.Controllers.NewDataSource.MvcBaseDataSourceController
    {
        /// <summary>
        /// Set by DataSource_GroupData and cleared by DataSource_PreloadData once no grouping
        /// remains; while set, SetResultData treats a one-column result as a list of groups.
        /// </summary>
        private bool useGrouping;
        /// <summary>
        /// Name of the column the grid is currently grouped by; IsTableContains, SetResultData and
        /// AddValuesForAggregatedResult use it to match group rows.
        /// </summary>
        private string groupPropertyName = string.Empty;
        private Guid packet;
        private bool isPacketOpenedByMe;
        /// <summary>
        /// Makes DoViewUpdated raise the layout-changing event only once per data source;
        /// DoUpdateDataSource sets it back to false.
        /// </summary>
        private bool isUpdated;
        /// <summary>
        /// Raised by DataSource_LoadGroupChildren so the next SetResultData fills the empty group
        /// rows in place instead of appending; SetResultData lowers it again.
        /// </summary>
        private bool fromLoadChildren;

        [Inject]
        public IMvcListServerDataSource ListServerDataSource { get; set; }
        [Inject]
        public IBfcConnection Connection { get; set; }
        [Inject]
        public IMvcRefreshingFieldsParameters RefreshingFieldsParameters { get; set; }
        [Inject]
        public IMvcRefreshingTableMetaNameParameters RefreshingTableMetaNameParameters { get; set; }
        [Inject]
        public IMvcRefreshingFilterParameters RefreshingFilterParameters { get; set; }

        /// <summary>
        /// The incoming list becomes the wrapper's Data and the injected list-server source is
        /// returned, so the grid binds to the server-mode source. A dataSource that is not an
        /// IBindingList makes the cast throw.
        /// </summary>
        protected override object WrapDataSource(object dataSource)
        {
            ((IAllalioBindingListWrapper)this.ListServerDataSource).Data = (IBindingList)dataSource;
            return this.ListServerDataSource;
        }

        public override void Initialize()
        {
            base.Initialize();
            // The grid's key column comes from the table view configuration.
            this.ListServerDataSource.PrimaryKeyFieldName = TableViewInfo.KeyFieldName();
            // Every data request from the grid goes through these handlers. They are attached
            // here, not in the constructor, because they read the view, which is only available
            // after base.Initialize.
            this.ListServerDataSource.LoadDataSummeries += new EventHandler(DataSource_LoadDataSummeries);
            this.ListServerDataSource.LoadGroupChildren += new EventHandler<ListServerEventArgs>(DataSource_LoadGroupChildren);
            this.ListServerDataSource.PreloadData += new EventHandler<ListServerEventArgs>(DataSource_PreloadData);
            this.ListServerDataSource.SortData += new EventHandler<ListServerEventArgs>(DataSource_SortData);
            this.ListServerDataSource.GroupData += new EventHandler<ListServerEventArgs>(DataSource_GroupData);
            this.ListServerDataSource.OnGetGroupInfo += new EventHandler(DataSource_OnGetGroupInfo);
            this.ListServerDataSource.SendUpdateCache += new EventHandler<ListServerEventArgs>(DataSource_SendUpdateCache);
        }

        protected override void Dispose(bool disposing)
        {
            // Removing newly built delegates works because delegate equality compares target and
            // method, so each handler attached in Initialize is detached.
            this.ListServerDataSource.LoadDataSummeries -= new EventHandler(DataSource_LoadDataSummeries);
            this.ListServerDataSource.LoadGroupChildren -= new EventHandler<ListServerEventArgs>(DataSource_LoadGroupChildren);
            this.ListServerDataSource.PreloadData -= new EventHandler<ListServerEventArgs>(DataSource_PreloadData);
            this.ListServerDataSource.SortData -= new EventHandler<ListServerEventArgs>(DataSource_SortData);
            this.ListServerDataSource.GroupData -= new EventHandler<ListServerEventArgs>(DataSource_GroupData);
            this.ListServerDataSource.OnGetGroupInfo -= new EventHandler(DataSource_OnGetGroupInfo);
            this.ListServerDataSource.SendUpdateCache -= new EventHandler<ListServerEventArgs>(DataSource_SendUpdateCache);
            base.Dispose(disposing);
        }

        #region DataSource events handlers

        void DataSource_OnGetGroupInfo(object sender, EventArgs e)
        {
            // When the grid asks for group info, automatic expansion of all groups is switched
            // off. The property is written only when it is currently true.
            AdvBandedGridView gridView = ((IMvcGridView)View).ControlGridView;
            if (gridView.DataController.AutoExpandAllGroups)
                gridView.DataController.AutoExpandAllGroups = false;
        }

        [Inject]
        public IMvcDataRefreshingParameters DataRefreshingStrategy { get; set; }

        #endregion

        #region Message handlers

        [Subscribe(MvcEventKeys.DataSourceUpdated)]
        void DoViewUpdated(object sender, EventArgs e)
        {
            // The filter saved in the view configuration for the current layout context.
            ICfgViewFilter CfgViewFilter = ((ICfgGridView)View.ViewInfo).GetViewFilter(View.LayoutContext());
            // The layout-changing event is raised at most once per update, and only for a normal
            // view whose configured filter is non-null.
            if (View.IsNormalView() && !isUpdated && !object.ReferenceEquals(CfgViewFilter.Filter, null))
            {
                isUpdated = true;
                ((IMvcViewLayoutSupport)View).RaiseLayoutChangingEvent(MvcViewLayoutChangingFlags.All);
            }

        }

        [Subscribe(MvcEventKeys.DataSourceMethodUpdateDataSource)]
        void DoUpdateDataSource(object o, EventArgs e)
        {
            // Lowering isUpdated lets the next DataSourceUpdated raise the layout event again, and
            // ResetCache drops the rows already loaded.
            isUpdated = false;
            ListServerDataSource.ResetCache();
        }

        #endregion

        private IMvcTableView TableView
        {
            get
            {
                return (IMvcTableView)this.View;
            }
        }

        private ICfgTableView TableViewInfo
        {
            get
            {
                return (ICfgTableView)this.View.ViewInfo;
            }
        }

        private IEnumerable<BfdQueryField> Fields
        {
            get
            {
                return this.RefreshingFieldsParameters.Fields;
            }
        }

        private string TableMetaName
        {
            get
            {
                return this.RefreshingTableMetaNameParameters.TableMetaName;
            }
        }

        /// <summary>
        /// Built again on every read, so each query uses the user filter as it stands at that
        /// moment. The &amp; operator joins the hard filter and the user filter with AND.
        /// </summary>
        private CriteriaOperator FullFilterCriteria
        {
            get
            {
                return this.RefreshingFilterParameters.HardFilter & this.TableView.CalcViewUserFilter();
            }
        }

        private void DataSource_GroupData(object sender, ListServerEventArgs e)
        {
            // Every data handler returns at once until the view is initialized, so no command is
            // sent for a view that is not ready.
            if (!View.IsInitialized)
                return;

            useGrouping = true;
            groupPropertyName = e.GroupPropertyName;

            // Works on a copy of the configured fields, so changes here do not touch the shared
            // field list.
            BfdQueryFieldCollection Fields = new BfdQueryFieldCollection();
            Fields.Setup(this.Fields);

            // For each sort description that names a known field, the direction is taken from
            // IsDesc. When that field is the group column, the collection is cut down to just that
            // field, so the query returns one column and SetResultData recognises it as group
            // data. If the group column is not sorted, the full field list is queried.
            foreach (var sd in e.SortDescriptions)
            {
                var property = sd.SortExpression as OperandProperty;
                var field = Fields.SingleOrDefault(f => f.Name == property.PropertyName);
                AllalioSortDirection direction = AllalioSortDirection.Unknown;
                if (field != null)
                {
                    direction = sd.IsDesc ? AllalioSortDirection.Desc : AllalioSortDirection.Asc;
                    if (field.Name == groupPropertyName)
                    {
                        field = new BfdQueryField(field,true, direction);
                        Fields.Clear();
                        Fields.AddField(field);
                    }
                }
            }

            BfdCommandSelectQuery cmd = new BfdCommandSelectQuery(TableMetaName, Fields, FullFilterCriteria);
            // The query starts after the rows already held by the source; no row limit is set
            // here.
            cmd.StartRecordIndex = ListServerDataSource.Count;
            Logger.Debug("Grouping data, DataSource_GroupData, grouping property = {0}", groupPropertyName);
            AddCommand(cmd, SetResultData);
        }

        #region IMvcGridDataSourceController override

        private void DataSource_SortData(object sender, ListServerEventArgs e)
        {
            if (!View.IsInitialized)
                return;

            BfdQueryFieldCollection Fields = new BfdQueryFieldCollection();
            Fields.Setup(this.Fields);

            // Clears any sort direction on the copied fields before the directions from the grid
            // are applied.
            Fields.Where(field => field.SortDirection != AllalioSortDirection.Unknown).ForEach(field =>
            {
                field.SortDirection = AllalioSortDirection.Unknown;
                return;
            });

            // A field takes Asc or Desc from the sort description naming it and stays Unknown if
            // none does. SingleOrDefault throws if two descriptions name the same field.
            foreach (var @field in Fields)
            {
                var sd = e.SortDescriptions.SingleOrDefault(p => ((OperandProperty)p.SortExpression).PropertyName == @field.Name);

                if (sd != null)
                {
                    @field.SortDirection = sd.IsDesc ? AllalioSortDirection.Desc : AllalioSortDirection.Asc;
                }
            }
        }

        private void DataSource_PreloadData(object sender, ListServerEventArgs e)
        {
            if (!View.IsInitialized)
                return;

            BfdQueryFieldCollection Fields = new BfdQueryFieldCollection();
            Fields.Setup(this.Fields);

            // Grouping is turned off only when the grid sends no group descriptions and no group
            // property name.
            if (e.GroupDescriptions.Count() == 0 && useGrouping && string.IsNullOrEmpty(e.GroupPropertyName))
                useGrouping = false;

            // When the grid sends no sort order, the copied fields are queried unsorted.
            if (e.SortDescriptions == null || e.SortDescriptions.Count == 0)
            {
                Fields.Where(field => field.SortDirection != AllalioSortDirection.Unknown).ForEach(field =>
                {
                    field.SortDirection = AllalioSortDirection.Unknown;
                    return;
                });
            }

            BfdCommandSelectQuery cmd = new BfdCommandSelectQuery(TableMetaName, Fields, FullFilterCriteria);
            // Requests the next page. Example: with 800 rows loaded, rows 800 to 1199 are asked
            // for.
            cmd.StartRecordIndex = ListServerDataSource.Count;
            cmd.TopReturnedRecords = 400;
            Logger.Debug("Preloading data, DataSource_PreloadData skip {0} get {1}", cmd.StartRecordIndex, cmd.TopReturnedRecords);
            AddCommand(cmd, SetResultData);
        }

        private void DataSource_LoadGroupChildren(object sender, ListServerEventArgs e)
        {
            if (!View.IsInitialized)
                return;

            fromLoadChildren = true;
            // A two-argument BinaryOperator is an equality test, so the filter keeps the rows
            // whose group column equals the expanded group's value. First throws if the group
            // property is not among the fields.
            CriteriaOperator GroupFilter = new BinaryOperator(this.Fields.First(p => p.Name == e.GroupPropertyName).Name, e.GroupValue);
            CriteriaOperator AllFilter = FullFilterCriteria & GroupFilter;

            BfdQueryFieldCollection Fields = new BfdQueryFieldCollection();
            Fields.Setup(this.Fields);

            BfdCommandSelectQuery cmd = new BfdCommandSelectQuery(TableMetaName, Fields, AllFilter);
            // No StartRecordIndex is set, so the children are read from the first matching row, up
            // to 400 of them.
            cmd.TopReturnedRecords = 400;

            Logger.Debug("Preloading data, DataSource_PreloadData skip {0} get {1}");
            AddCommand(cmd, SetResultData);
        }

        private bool IsTableContains(AllalioDataTable table,AllalioBaseDataObject dataObject, string fieldName)
        {
            // Returns whether any row of the table holds the object's value in the named column,
            // using Object.Equals. It scans the table linearly for each object checked.
            object value = dataObject.Get(fieldName, false);
            int index = table.Columns.IndexByName(fieldName);
            return table.Any(i => Object.Equals(value, i[index]));
        }

        private void SetResultData(object r)
        {
            // Merges a query result into the source in one of three ways: it replaces the data
            // when nothing is loaded yet, fills empty group rows after a children load, or
            // otherwise appends the rows.
            BfdSelectQueryResult result = (BfdSelectQueryResult)r;

            Logger.Debug("Data arrived, SetResultData");

            // A one-column result while grouping is the group list. It is reshaped to the full
            // column set and expanded into placeholder rows.
            if (useGrouping && result.Table.Columns.Count == 1)
            {
                Logger.Debug("Data arrived, group infos, transformating storage");
                result.Table.Columns = GetColumnsForAggregatedResult();
                AddValuesForAggregatedResult(result);
            }

            if (ListServerDataSource.Count == 0)
            {
                Logger.Debug("Data arrived, first data, setting data");
                ListServerDataSource.SetData(result.Table);
            }
            else if (useGrouping && fromLoadChildren)
            {
                // Only rows whose group value appears in the result and that are still empty group
                // rows are filled, in order, from the result rows. Example: group "A" with 3
                // placeholders receives result rows 0, 1 and 2.
                Logger.Debug("Data arrived, loading groups children");
                fromLoadChildren = false;
                int index = 0;
                foreach (var item in ListServerDataSource.OfType<AllalioBaseDataObject>().Where(p => IsTableContains(result.Table,p, groupPropertyName)).Where(p=>((IAllalioServerListDataObject)p).IsEmptyGroupRow(groupPropertyName)))
                {
                    item.CopyFrom(result.Table[index]);
                    index++;
                }
            }
            else
            {
                Logger.Debug("Data arrived, adding data to dataSource");
                // Each row is copied into a new object added to the source.
                foreach (var row in result.Table)
                {
                    ((AllalioBaseDataObject)ListServerDataSource.AddNew()).CopyFrom(row);
                }
            }

            // A page shorter than the 400-row request means the data is exhausted. Example: 150
            // rows returned sets FetchedLessThanExpected.
            if (result.Table.Count < 400)
            {
                Logger.Debug("Data arrived, end of data, FetchedLessThanExpected = true");
                ListServerDataSource.FetchedLessThanExpected = true;
            }

            // Cleared after every result, whichever branch ran.
            ListServerDataSource.InProcessing = false;
        }

        
        /// <summary>
        /// One descriptor per configured field (name, type, read-only), so placeholder group rows
        /// have the same shape as ordinary rows.
        /// </summary>
        private AllalioColumnDescriptorCollection GetColumnsForAggregatedResult()
        {
            return new AllalioColumnDescriptorCollection(Fields.Select(i => new AllalioColumnDescriptor(i.Name, i.ValueType, i.ReadOnly)).ToArray());
        }

        private void AddValuesForAggregatedResult(BfdSelectQueryResult result)
        {
            // The rows are copied into an array here, before the table is cleared below. Each pair
            // holds the group value from column 0 and the row's GroupChildCount, read when
            // enumerated in the loop.
            var groupsInfo = result.Table.OfType<AllalioDataRow>().ToArray().Select(row => new KeyValuePair<object, int>(row[0], (int)row.GroupChildCount));

            List<object> defaultValues = new List<object>();
            // Builds one default per column: value types get their default instance (0, false),
            // reference types get null. A column without a matching property descriptor throws.
            foreach (var field in result.Table.Columns)
            {
                PropertyDescriptor descriptor = TableView.PropertyDescriptors.Find(field.Name, false);

                if (descriptor == null)
                    throw new InvalidOperationException(String.Format("not find PropertyDescriptor for column '{0}'", field.Name));

                if (descriptor.PropertyType.IsValueType)
                    defaultValues.Add(Activator.CreateInstance(descriptor.PropertyType));
                else
                    defaultValues.Add(null);
            }

            result.Table.Clear();
            // Each group gets one row plus count−1 more, all carrying the group value and the
            // count. Example: count 3 gives 3 rows, while count 0 or 1 gives a single row. These
            // are the rows LoadGroupChildren later fills.
            foreach (var groupInfo in groupsInfo)
            {
                AllalioDataRow row = AddRow(result.Table, defaultValues);
                row[groupPropertyName] = groupInfo.Key;
                row.GroupChildCount = groupInfo.Value;
                if (groupInfo.Value > 1)
                {
                    for (int i = 0; i < groupInfo.Value - 1; i++)
                    {
                        AllalioDataRow childRow = AddRow(result.Table, defaultValues);
                        childRow[groupPropertyName] = groupInfo.Key;
                        childRow.GroupChildCount = groupInfo.Value;
                    }
                }
            }
        }

        private static AllalioDataRow AddRow(AllalioDataTable table, List<object> defaultValues)
        {
            // Appends a row and writes the non-null defaults by column position; null entries keep
            // whatever AddNew set.
            AllalioDataRow row = table.AddNew();
            for (int i = 0; i < defaultValues.Count; i++)
            {
                object value = defaultValues[i];
                if (!Object.Equals(value, null))
                    row[i] = value;
            }
            return row;
        }

        private void DataSource_LoadDataSummeries(object sender, EventArgs e)
        {
            if (!View.IsInitialized)
                return;

            // Builds one aggregate query over distinct fields, skipping Guid, lookup and Boolean
            // fields. TypeCode values from SByte to Decimal cover the integer, Single, Double and
            // Decimal types, so only those get Sum and Avg, while every field that is not skipped
            // gets Count, Min and Max. Enums report their underlying type code and so count as
            // numeric. Example: decimal Price yields Price.Sum, Price.Avg, Price.Count, Price.Min
            // and Price.Max.
            IEnumerable<BfdQueryField> Fields = this.Fields.Distinct().ToArray();
            BfdQueryFieldCollection AggregativeFields = new BfdQueryFieldCollection();

            foreach (BfdQueryField field in Fields)
            {
                if (!field.ValueType.Is<Guid>() && !field.ValueType.Is<AllalioLookupValue>() && !field.ValueType.Is<Boolean>())
                {
                    if (Type.GetTypeCode(field.ValueType) >= TypeCode.SByte && Type.GetTypeCode(field.ValueType) <= TypeCode.Decimal)
                    {
                        AggregativeFields.AddField(new BfdQueryField(String.Format("{0}.Sum", field.Name), field.ValueType, String.Format("Sum({0})", field.ValueDataRequest.ToString()), field.KeyField, field.ReadOnly));
                        AggregativeFields.AddField(new BfdQueryField(String.Format("{0}.Avg", field.Name), field.ValueType, String.Format("Avg({0})", field.ValueDataRequest.ToString()), field.KeyField, field.ReadOnly));
                    }
                    AggregativeFields.AddField(new BfdQueryField(String.Format("{0}.Count", field.Name), typeof (Int32), "Count", false, false));
                    AggregativeFields.AddField(new BfdQueryField(String.Format("{0}.Min", field.Name), field.ValueType, String.Format("Min({0})", field.ValueDataRequest.ToString()), field.KeyField, field.ReadOnly));
                    AggregativeFields.AddField(new BfdQueryField(String.Format("{0}.Max", field.Name), field.ValueType, String.Format("Max({0})", field.ValueDataRequest.ToString()), field.KeyField, field.ReadOnly));
                }
            }

            // No paging is set, and SetSummaryResultData reads only the first row of the result.
            BfdCommandSelectQuery cmd = new BfdCommandSelectQuery(TableMetaName, AggregativeFields, FullFilterCriteria);
            AddCommand(cmd, SetSummaryResultData);
        }

        private void SetSummaryResultData(object obj)
        {
            BfdSelectQueryResult result = (BfdSelectQueryResult)obj;
            // First throws if the result has no rows.
            AllalioDataRow row = result.Table.First();
            var _summaries = new Dictionary<ServerModeSummaryDescriptor, object>();

            IEnumerable<PropertyDescriptor> descriptors = TableView.PropertyDescriptors.OfType<PropertyDescriptor>();

            foreach (AllalioColumnDescriptor column in result.Table.Columns)
            {
                object value = row[column.Name];
                // Splits each column name at its first dot. Example: "Price.Sum" gives property
                // "Price" and operation "Sum". A name without a dot yields the whole name for both
                // parts, which the converters reject if a descriptor matches it.
                var splitedColumnName = column.Name.Split(new []{'.'}, 2);
                var propertyName = splitedColumnName.First();
                string aggregateOpName = splitedColumnName.Last();
                
                PropertyDescriptor descriptor = descriptors.FirstOrDefault(p => p.Name == propertyName);

                if (descriptor != null)
                {
                    var summaryItemType = ToSummaryItemType(aggregateOpName);
                    var aggregateItemType = ToAggregateItemType(aggregateOpName);

                    var gridColumn = ((BandedGridView)((IMvcGridView)this.View).ControlGridView).Columns.ColumnByFieldName(propertyName);


                    // Columns that are missing from the grid or hidden get no summary entry.
                    if (gridColumn != null && gridColumn.Visible)
                    {
                        // Copies the format, field name and tag of the grid column's summary item
                        // but uses the summary type parsed from the column name.
                        var summaryItem =
                            (GridColumnSummaryItem)
                            (new GridColumnSummaryItem(summaryItemType, gridColumn.FieldName,
                                                       gridColumn.SummaryItem.DisplayFormat)
                                 {
                                     DisplayFormat = gridColumn.SummaryItem.DisplayFormat,
                                     FieldName = gridColumn.SummaryItem.FieldName,
                                     Format = gridColumn.SummaryItem.Format,
                                     SummaryType = summaryItemType,
                                     Tag = gridColumn.SummaryItem.Tag
                                 });

                        _summaries.Add(
                             new ServerModeSummaryDescriptor(
                                 summaryItem,
                                 new OperandProperty(descriptor.Name),//весь цимес в том что нужно найти дескриптор, но уже безкаких "."
                                 aggregateItemType), value);
                    }
                }
            }

            // Hands all totals to the source in one call, then clears the processing flag.
            ListServerDataSource.SetTotalSummaryCache(_summaries);
            ListServerDataSource.InProcessing = false;
        }

        /// <summary>
        /// Turns an operation suffix into a grid summary type, mapping "Avg" to Average. "None"
        /// maps to None, "Custom" throws NotSupportedException, and any other name throws
        /// InvalidOperationException.
        /// </summary>
        private static SummaryItemType ToSummaryItemType(string aggregateOpName)
        {
            if (string.IsNullOrEmpty(aggregateOpName))
                throw new ArgumentException("aggregateOpName is null or empty.","aggregateOpName");
            switch (aggregateOpName)
            {
                case "Sum": return SummaryItemType.Sum;
                case "Min": return SummaryItemType.Min;
                case "Max": return SummaryItemType.Max;
                case "Count": return SummaryItemType.Count;
                case "Avg": return SummaryItemType.Average;
                case "Custom": throw new NotSupportedException("Custom summaries aren't supported in server mode");
                case "None": return SummaryItemType.None;
                default: throw new InvalidOperationException("Unknown SummaryItemType string const received");
            }
        }

        /// <summary>
        /// The same names as ToSummaryItemType mapped to aggregates, except that "None" throws here
        /// instead of mapping.
        /// </summary>
        private static Aggregate ToAggregateItemType(string aggregateOpName)
        {
            if (string.IsNullOrEmpty(aggregateOpName))
                throw new ArgumentException("aggregateOpName is null or empty.", "aggregateOpName");

            switch (aggregateOpName)
            {
                case "Sum": return Aggregate.Sum;
                case "Min": return Aggregate.Min;
                case "Max": return Aggregate.Max;
                case "Count": return Aggregate.Count;
                case "Avg": return Aggregate.Avg;
                case "Custom": throw new NotSupportedException("Custom summaries aren't supported in server mode");
                case "None": throw new NotSupportedException("Not expected situation: 'None' as aggregateOpName");
                default: throw new InvalidOperationException("Unknown SummaryItemType string const received");
            }
        }

        #endregion

        #region Checker

        /// <summary>
        /// Attaches this controller only to views whose configuration reports grid server mode.
        /// </summary>
        protected class Checker : Allalio.Bf.Client.Mvc.IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsGridViewServerMode();
            }
        }

        #endregion
    }
}
