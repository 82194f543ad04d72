/*
 * Keeps a view's data source in step with a server table, either by reloading everything or by a
 * lighter refresh that fetches only records whose modified stamp is newer than the last one seen
 * and drops records that were deleted or no longer match the filter. When the data source is
 * refreshing, the controller decides whether the light mode is used and adds the record id and
 * modified stamp to the requested fields. When it is updating, the controller queues a general
 * select and then either two top-one queries that seed the stamps or two queries that find ids to
 * remove. The callbacks queued on Connection merge results into DataSource and move
 * LastModifiedStamp and LastDeletedStamp forward, and these stamps drive the next refresh.
 * Permission updates, filter changes and layout changes push the next update back to a full
 * reload.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Dashboard;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Configuration.Views.PivotGridView;
using Allalio.Bf.Configuration.Views.Services;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource {

    /// <summary>
    /// Base refreshing controller for record views; subclasses may switch the light refresh off
    /// only inside Initialize.
    /// </summary>
    public class BfcBaseRecordLiteDataRefreshingController : BfcBaseDataRefreshingController, IBfcLiteDataRefreshingSupport, IBfcBaseDataRefreshingController {

        /// <summary>
        /// Query fields and the meta name for the deleted-record handle table, built once by the
        /// static constructor; the Desc variants sort descending so a top-one query returns the
        /// largest stamp.
        /// </summary>
        protected static readonly BfdQueryField QF_RecordId;
        protected static readonly BfdQueryField QF_ModifiedStamp;
        protected static readonly BfdQueryField QF_ModifiedStampDesc;
        protected static readonly string STR_DeletedRecordsHandleTableMetaName;
        protected static readonly BfdQueryField QF_DeletedRecordId;
        protected static readonly BfdQueryField QF_DeletedStamp;
        protected static readonly BfdQueryField QF_DeletedStampDesc;

        static BfcBaseRecordLiteDataRefreshingController() {
            QF_RecordId = BfdQueryField.Create<IAllalioBaseRecord>(i => i.Id);
            QF_ModifiedStamp = BfdQueryField.Create<IAllalioModifiedStampSupport>(i => i.ModifiedStamp);
            QF_ModifiedStampDesc = BfdQueryField.Create<IAllalioModifiedStampSupport>(i => i.ModifiedStamp, AllalioSortDirection.Descending);

            STR_DeletedRecordsHandleTableMetaName = AllalioMetaNameAttribute.GetMetaName(typeof(IDAllalioDeletedRecordHandle));
            QF_DeletedRecordId = BfdQueryField.Create<IDAllalioDeletedRecordHandle>(i => i.RecordId);
            QF_DeletedStamp = BfdQueryField.Create<IDAllalioDeletedRecordHandle>(i => i.DeletedStamp);
            QF_DeletedStampDesc = BfdQueryField.Create<IDAllalioDeletedRecordHandle>(i => i.DeletedStamp, AllalioSortDirection.Descending);
        }

        [Inject]
        public IMvcRefreshingFieldsParameters FieldsParameters { get; set; }

        [Inject]
        public IMvcRefreshingFilterParameters FilterParameters { get; set; }

        [Inject]
        public IMvcRefreshingTableMetaNameParameters TableMetaNameParameters { get; set; }

        [Inject]
        public IMvcRefreshingLiteModeParameters LiteRefreshingModeParameters { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject, Optional]
        public IBfcRecordLiteRefreshingCustomCommandsController CustomCommandsController { get; set; }

        [Inject, Optional]
        public IMvcViewDataRefreshingActionController ViewDataRefreshingActionController { get; set; }

        /// <summary>
        /// Null when the view is not a table view, which also rules out light refreshing in
        /// Initialize.
        /// </summary>
        private ICfgTableView TableView { get { return View.ViewInfo as ICfgTableView; } }

        /// <summary>
        /// DateTimeOffset.MinValue in both stamps means no stamp is known yet, and the next update
        /// then does a full reload.
        /// </summary>
        protected DateTimeOffset LastDeletedStamp { get; private set; }

        protected DateTimeOffset LastModifiedStamp { get; private set; }

        private bool isSupportLiteRefreshingModeInitialized = false;

        private bool supportLiteRefreshingMode;
        /// <summary>
        /// The setter can only switch the mode off: with the stored value true, the given value is
        /// kept, and with it false, the result stays false. Once the first data source refresh has
        /// run, any set throws.
        /// </summary>
        public bool SupportLiteRefreshingMode {
            get { return supportLiteRefreshingMode; }
            set {
                if(isSupportLiteRefreshingModeInitialized) {
                    throw new InvalidOperationException("SupportLiteRefreshingMode it is possible to initialize only in <Controller>.Initialize()");
                }
                supportLiteRefreshingMode = supportLiteRefreshingMode ? value : false;
            }
        }

        /// <summary>
        /// Set while the view's refresh action is executing, so an explicit refresh always reloads
        /// fully.
        /// </summary>
        public bool SuspendLiteRefresh { get; set; }
        public override void Initialize() {
            base.Initialize();
            // Light refreshing needs a table view that has a ModifiedStamp column, shown either as
            // a top-level view or inside a dashboard.
            supportLiteRefreshingMode = TableView != null && TableView.Item(QF_ModifiedStamp.Name) != null && (View.ParentView == null || View.ParentView.ViewInfo.IsViewOf<IDBfDashboardView>());
        }

        [Subscribe(BfcPermissionUpdateEventKind.AppPermissionsUpdated)]
        void DoPermissionsChanged(object sender, EventArgs ea) {
            // Zeroed stamps make the next update a full reload, since permissions may change which
            // records are visible.
            ResetStamps();
        }

        [Subscribe(MvcEventKeys.ControllerActionExecuting)]
        void DoActionExecuting(object sender, CancelEventArgs ea) {
            // Only the refresh action of the optional refresh action controller suspends light
            // refreshing; actions from other controllers are ignored.
            if(ViewDataRefreshingActionController == null || ViewDataRefreshingActionController.ActionRefresh != sender)
                return;
            SuspendLiteRefresh = true;
        }

        [Subscribe(MvcEventKeys.ControllerActionExecuted)]
        void DoActionExecuted(object sender, EventArgs ea) {
            if(ViewDataRefreshingActionController == null || ViewDataRefreshingActionController.ActionRefresh != sender)
                return;
            SuspendLiteRefresh = false;
        }

        [Subscribe(MvcEventKeys.ViewDataSourceRefreshing)]
        protected virtual void DoRefreshingDataSource(object o, EventArgs ea) {
            if(DisableRefreshInternal)
                return;

            // From here on the SupportLiteRefreshingMode setter throws.
            isSupportLiteRefreshingModeInitialized = true;
            // Holding Shift while the refresh runs forces a full reload.
            LiteRefreshingModeParameters.UseLiteRefreshingMode = SupportLiteRefreshingMode && !SuspendLiteRefresh && !Control.ModifierKeys.Contains(Keys.Shift);
            if(TableView != null) {
                TableMetaNameParameters.TableMetaName = TableView.TableMetaName();
            }
            // Pivot grids do not request the record id column.
            if(!(View.ViewInfo is ICfgPivotGridView))
                FieldsParameters.Add(QF_RecordId);
            if(SupportLiteRefreshingMode)
                FieldsParameters.Add(QF_ModifiedStamp);
        }

        [Subscribe(MvcEventKeys.ViewDataSourceUpdating)]
        protected virtual void DoUpdateDataSource(object o, EventArgs ea) {
            if(DisableRefreshInternal) {
                return;
            }

            // A full reload is chosen when light mode is off or not requested, when both stamps
            // are still unset, when the filter differs from the one stored after the last merge,
            // or when the layout is changing.
            var fullReloading = !SupportLiteRefreshingMode || !LiteRefreshingModeParameters.UseLiteRefreshingMode || (LastDeletedStamp == DateTimeOffset.MinValue && LastModifiedStamp == DateTimeOffset.MinValue) || IsFilterChanged(FullFilterCriteria) || IsLayoutChanging;
            if(fullReloading) {
                ResetStamps();
            }
            // The general select is queued before the stamp or id queries, and it is also the only
            // command when light mode is unsupported.
            CreateGeneralSelectCommand(fullReloading);
            if(!SupportLiteRefreshingMode) {
                return;
            }

            if(fullReloading) {
                // After a full reload, the newest modified stamp of the table and the newest
                // deletion stamp are fetched to serve as the starting points.
                CreateRequestMaxStampCommand(TableMetaNameParameters.TableMetaName, QF_ModifiedStampDesc);
                CreateRequestMaxStampCommand(STR_DeletedRecordsHandleTableMetaName, QF_DeletedStampDesc);
            } else {
                // An incremental update removes ids that were deleted since LastDeletedStamp,
                // along with records that changed but now fall outside the filter.
                CreateRequestForDeletedRecordIds();
                CreateRequestForLastTimeFilteredRecordIds();
            }
        }

        [Subscribe(MvcEventKeys.ViewLayoutChanging)]
        void DoViewLayoutChanging(object sender, EventArgs ea) {
            IsLayoutChanging = true;
        }

        public bool IsLayoutChanging { get; private set; }

        protected void ResetStamps() {
            LastModifiedStamp = DateTimeOffset.MinValue;
            LastDeletedStamp = DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Adding 1 ms and using GreaterOrEqual selects stamps strictly after the last seen one at
        /// millisecond precision; a last stamp of 10:00:00.000 gives the condition ModifiedStamp
        /// &gt;= 10:00:00.001.
        /// </summary>
        CriteriaOperator GetModifiedStampCriteria(string fieldName) { return new BinaryOperator(fieldName, LastModifiedStamp.AddMilliseconds(1), BinaryOperatorType.GreaterOrEqual); }
        CriteriaOperator BaseModifiedStampCriteria { get { return GetModifiedStampCriteria(QF_ModifiedStamp.Name); } }
        /// <summary>
        /// The criterion is ORed with the ModifiedStamp of every referenced table, so a record is
        /// fetched again when a record it refers to changes. A self-reference named OriginalRecord
        /// is the only reference skipped.
        /// </summary>
        CriteriaOperator ModifiedStampCriteria {
            get {
                var res = BaseModifiedStampCriteria;
                var tInfo = Configuration.GetTableInfo(TableMetaNameParameters.TableMetaName, false);
                foreach(var fInfo in tInfo.Fields().Where(i => i.Reference() != null && i.Reference().ReferenceTableInfo != null)) {
                    if(fInfo.Reference().ReferenceTableInfo != tInfo || fInfo.Name != "OriginalRecord") 
                        res = CriteriaOperator.Or(res, GetModifiedStampCriteria(AllalioStringExtensions.FormatEx("{0}.{1}", fInfo.Name, QF_ModifiedStamp.Name)));
                }
                return res;
            }
        }

        public void ResetLastStoredFilter() { LastFilter = null; }
        /// <summary>
        /// The static Equals handles null on either side, so a null filter compared with a null
        /// stored filter counts as unchanged.
        /// </summary>
        protected bool IsFilterChanged(CriteriaOperator inputFilter) { return !Equals(LastFilter, inputFilter); }
        protected CriteriaOperator LastFilter { get; private set; }


        readonly IList<BfdQueryField> lastFields = new List<BfdQueryField>();
        /// <summary>
        /// Stores the fields without duplicates, and a null array leaves the list empty.
        /// </summary>
        private void SetLastFields(BfdQueryField[] fields) {
            lastFields.Clear();
            if(fields != null)
                fields.Distinct().ToArray().ForEach(i => lastFields.Add(i));
        }
        /// <summary>
        /// Returns a copy, so callers cannot change the stored list.
        /// </summary>
        protected IList<BfdQueryField> LastFields { get { return lastFields.ToList(); } }

        protected void CreateGeneralSelectCommand(bool reloading) {
            var fields = new BfdQueryFieldCollection();
            fields.Setup(FieldsParameters.Fields);
            // An incremental merge needs ModifiedStamp in the result to work out the newest stamp,
            // so the field is added if the parameters left it out.
            if(SupportLiteRefreshingMode && !reloading) {
                if(!fields.Any(field => field.Name == QF_ModifiedStamp.Name))
                    fields.AddField(QF_ModifiedStamp);
            }
            // With no fields at all, no command is queued and the stamps and stored filter stay as
            // they were.
            if(fields.Count() == 0) return;

            var command = CreateGeneralSelectCommandInternal(reloading, fields);
            command.Tag = View.ViewName;
            Connection.AddCommand(command, result => {
                var r = (BfdSelectQueryResult)result;
                // The merge is incremental only for a light refresh, and the date it returns
                // advances LastModifiedStamp but never moves it back.
                var date = DataSource.MergeFromDataTable(r.Table, !reloading && SupportLiteRefreshingMode, false);
                if(LastModifiedStamp < date)
                    LastModifiedStamp = date;
                // Storing the filter after the merge is what lets IsFilterChanged detect a change
                // on the next update.
                StoreLastFieldsAndFilters();
                if(r.TooManyRecordsInResults) {
                    ShowTooManyRecordsMessage();
                }
            }, 0, null);
        }
        BfdCommandSelectQuery CreateGeneralSelectCommandInternal(bool reloading, BfdQueryFieldCollection queryFields) {
            // A full reload uses the view's whole filter; an incremental one ANDs it with the
            // modified-stamp criterion, so only newer matching records come back.
            var filter = reloading ? FullFilterCriteria : (FullFilterCriteria & ModifiedStampCriteria);
            BfdCommandSelectQuery res = null;
            // A custom commands controller may build the command itself, and a null result falls
            // back to a plain select.
            if(CustomCommandsController != null) {
                res = CustomCommandsController.CreateGeneralSelectCommand(TableMetaNameParameters.TableMetaName, queryFields, filter, reloading, ModifiedStampCriteria, HardFilter, UserFilter);
            }
            if(res == null) {
                // An empty meta name is only logged, and the select is still built with it.
                if(AllalioStringExtensions.IsNullOrEmpty(TableMetaNameParameters.TableMetaName))
                    Logger.Error("TableMetaName is empty. View: {0} / {1}", View.ViewName, View.ContextName);
                res = new BfdCommandSelectQuery(TableMetaNameParameters.TableMetaName, queryFields, filter);
            }
            return res;
        }

        void CreateRequestForLastTimeFilteredRecordIds() {
            // Without a filter no record can fall outside it, so there is nothing to query.
            if(ReferenceEquals(FullFilterCriteria, null))
                return;
            var fields = new BfdQueryFieldCollection();
            fields.AddField(QF_RecordId);
            fields.AddField(QF_ModifiedStamp);

            BfdCommandSelectQuery res = null;
            if(CustomCommandsController != null) {
                res = CustomCommandsController.CreateRequestForLastTimeFilteredRecordIds(TableMetaNameParameters.TableMetaName, fields, BaseModifiedStampCriteria, HardFilter, UserFilter, LastDeletedStamp);
            }
            if(res == null) {
                // Selects records modified since the last stamp that do not satisfy the current
                // filter; their ids are then removed from the data source.
                res = new BfdCommandSelectQuery(TableMetaNameParameters.TableMetaName, fields, BaseModifiedStampCriteria & !FullFilterCriteria);
            }
            res.Tag = View.ViewName;
            Connection.AddCommand(res, result => {
                // Each returned stamp can also advance LastModifiedStamp.
                ProcessDeletedRecords(result, QF_RecordId.Name, QF_ModifiedStamp.Name, CheckLastModifiedStamp);
            }, 0, null);
        }

        void CreateRequestForDeletedRecordIds() {
            var fields = new BfdQueryFieldCollection();
            fields.AddField(QF_DeletedRecordId);
            fields.AddField(QF_DeletedStamp);
            // Handles of this view's table whose deletion stamp is strictly later than
            // LastDeletedStamp.
            CriteriaOperator filter = CriteriaOperator.Parse(string.Format("TableName = ? and {0} > ?", QF_DeletedStamp.ValueDataRequest.ToString()), TableMetaNameParameters.TableMetaName, LastDeletedStamp);

            BfdCommandSelectQuery res = null;
            if(CustomCommandsController != null) {
                res = CustomCommandsController.CreateRequestForDeletedRecordIds(STR_DeletedRecordsHandleTableMetaName, fields, filter, HardFilter, UserFilter, false);
            }
            if(res == null) {
                res = new BfdCommandSelectQuery(STR_DeletedRecordsHandleTableMetaName, fields, filter);
            }
            res.Tag = View.ViewName;
            Connection.AddCommand(res, result => {
                ProcessDeletedRecords(result, QF_DeletedRecordId.Name, QF_DeletedStamp.Name, CheckLastDeletedStamp);
            }, 0, null);
        }

        void CreateRequestMaxStampCommand(string tableName, BfdQueryField field) {
            var fields = new BfdQueryFieldCollection();
            fields.AddField(field);
            var command = new BfdCommandSelectQuery(tableName, fields, null) { Tag = View.ViewName };
            // Combined with the descending sort of the given field, one row returns the maximum
            // stamp.
            command.TopReturnedRecords = 1;
            Connection.AddCommand(command, result => {
                var dataTable = ((BfdSelectQueryResult)result).Table;
                // With no rows (an empty table), the current time is used as the stamp, so the
                // next incremental query starts from now.
                if(dataTable.Count == 1)
                    SetStampValue(field.Name, dataTable[0][0]);
                else
                    SetStampValue(field.Name, DateTimeOffset.Now);
            }, 0, null);
        }
        /// <summary>
        /// Routes the value by field name; any other name is ignored, and the value must be a boxed
        /// DateTimeOffset.
        /// </summary>
        void SetStampValue(string fieldName, object stampValue) {
            if(fieldName == QF_ModifiedStamp.Name)
                LastModifiedStamp = (DateTimeOffset)stampValue;
            else if(fieldName == QF_DeletedStamp.Name)
                LastDeletedStamp = (DateTimeOffset)stampValue;
        }
        void CheckLastModifiedStamp(DateTimeOffset stamp) {
            if(LastModifiedStamp < stamp)
                LastModifiedStamp = stamp;
        }
        void CheckLastDeletedStamp(DateTimeOffset stamp) {
            if(LastDeletedStamp < stamp)
                LastDeletedStamp = stamp;
        }
        /// <summary>
        /// Gathers the ids in the result into a set, advances the stamp through stampProcess for
        /// every row, then removes matching records from DataSource. Because the comparison uses
        /// QF_RecordId, the deleted-record ids must match the view's record ids.
        /// </summary>
        void ProcessDeletedRecords(object result, string idFieldName, string stampFieldName, Action<DateTimeOffset> stampProcess) {
            AllalioDataTable dataTable = ((BfdSelectQueryResult)result).Table;
            var deletedRecords = new HashSet<object>();
            int idIndex = dataTable.Columns.IndexByName(idFieldName);
            int stampIndex = dataTable.Columns.IndexByName(stampFieldName);
            foreach(var row in dataTable) {
                deletedRecords.Add(row[idIndex]);
                var stamp = (DateTimeOffset)row[stampIndex];
                stampProcess(stamp);
            }
            // Going from the end keeps the indices of unvisited items valid while RemoveAt shifts
            // the list.
            for(int i = DataSource.Count - 1; i >= 0; i--) {
                if(deletedRecords.Contains(GetValue(DataSource[i], QF_RecordId.Name)))
                    DataSource.RemoveAt(i);
            }
        }
        static object GetValue(object dataObject, string propertyName) { return ((AllalioBaseDataObject)dataObject).Get(propertyName, false); }
        static T GetValue<T>(object dataObject, string propertyName) { return ((AllalioBaseDataObject)dataObject).Get<T>(propertyName); }
        /// <summary>
        /// Records the fields and filter this merge used and clears the layout-changing flag, so
        /// the next update can be incremental.
        /// </summary>
        private void StoreLastFieldsAndFilters() {
            DataRefreshingStrategy.ProcessParameter<IMvcRefreshingFieldsParameters>(i => SetLastFields(i.Fields));
            LastFilter = FullFilterCriteria;
            IsLayoutChanging = false;
        }

    }
    
    /// <summary>
    /// Refreshing controller for single-record detail views that always reloads fully.
    /// </summary>
    [MvcController]
    public class BfcDetailViewRecordDataRefreshingController : BfcBaseRecordLiteDataRefreshingController {
        private class Checker : IChecker {
            /// <summary>
            /// Attaches only outside layout edit mode, to a single-edit detail view that has a
            /// table meta name.
            /// </summary>
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) { return view.IsNotInLayoutEditMode() && view.ViewInfo.IsDetailViewSingleEdit() && !string.IsNullOrEmpty(((ICfgDetailView)view.ViewInfo).TableMetaName()); }
        }

        [Inject]
        public IMvcDetailViewGeneralController DetailViewGeneralController { get; set; }

        public override void Initialize() {
            base.Initialize();
            // Called in Initialize before any refresh runs, so the setter does not throw; this
            // turns light refreshing off for the detail view.
            SupportLiteRefreshingMode = false;
        }
    }
}
