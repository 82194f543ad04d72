/*
 * Keeps a pivot grid and its storage-registry data query in step with the user's layout. The first
 * controller sorts enum-typed fields with a custom comparer. When fields move between areas, it
 * schedules a view update on a timer. Before a data refresh, it writes the table meta name, drops
 * hidden or invisible fields from the refresh field list, and passes the layout's analytics
 * settings to the second controller. The second controller turns the remaining fields into a
 * storage-registry select command, runs it on the connection, and merges the returned table into
 * the data source. It also warns when the result was cut short.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraPivotGrid;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers.ChartView;
using Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views.PivotGridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views.PivotGridView;
using Allalio.Bf.Dtl.Data;
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.PivotGridView
{
    [MvcController]
    public class BfcPivotGridDataRefreshingController : MvcBaseController
    {
        [Inject]
        public IMvcTimerManager TimerManager { get; set; }

        [Inject]
        public IMvcRefreshingFieldsParameters FieldsParameters { get; set; }

        [Inject]
        public IMvcRefreshingTableMetaNameParameters TableMetaNameParameters { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Inject]
        public IBfcStorageRegistryDataRefreshingController StorageRegistryDataRefreshingController { get; set; }

        /// <summary>
        /// Pivot items whose source field type resolves to an enum in the configuration. They are
        /// collected once in Initialize and reused before each data update.
        /// </summary>
        ICfgPivotGridViewItem[] enumItems;

        /// <summary>
        /// View items keyed by name. ToDictionary throws if two items share a name, so item names
        /// must be unique.
        /// </summary>
        Dictionary<string, ICfgTableViewItem> viewItems;

        public override void Initialize()
        {
            base.Initialize();

            var prView = View as IMvcPivotGridView;

            prView.With(i =>
            {
                i.ControlPivotGrid.FieldAreaChanged += ControlPivotGrid_FieldAreaChanged;
            });

            viewItems = prView
                .With(j =>
                    j.ViewInfo.Items().Items()
                    .ToDictionary(i => i.Name)
                );

            // Sorting is only routed to this handler for fields whose SortMode is Custom, which
            // SetupCustomSortingForEnums sets.
            prView.ControlPivotGrid.CustomFieldSort += ControlPivotGrid_CustomFieldSort;

            enumItems = ((IMvcPivotGridView)View).ViewInfo.Items().Items()
            .Cast<ICfgPivotGridViewItem>()
            .Where(i =>
                    i.Configuration.FindEnum(i.SourceRegistryField.NonNullableTypeName) != null
                    )
            .ToArray();
        }

        void ControlPivotGrid_CustomFieldSort(object sender, PivotGridCustomFieldSortEventArgs e)
        {
            // Fields with no matching item, or whose type is not an enum, keep the grid's default
            // ordering because Handled stays false.
            var itm = ((IMvcPivotGridView)View).ViewInfo.Items().Find<ICfgPivotGridViewItem>(e.Field.FieldName);
            if (itm == null)
                return;

            var refenum = itm.Configuration.FindEnum(itm.SourceRegistryField.NonNullableTypeName);

            if (refenum == null)
                return;

            e.Result = BfcChartAnalyticDataSourceController.CompareEnums(e.Value1, e.Value2, refenum);

            e.Handled = true;
        }

        void SetupCustomSortingForEnums()
        {
            // Runs on each DataUpdating so that grid fields get Custom sort mode before data
            // arrives.
            enumItems.ForEach(i =>
                    {
                        ((IMvcPivotGridView)View).ControlPivotGrid.Fields[i.FieldName].With(j => j.SortMode = PivotSortMode.Custom);
                    }
                );
        }

        [Subscribe(MvcEventKeys.DoView_DataUpdating)]
        void DoView_DataUpdating(object sender, EventArgs ea)
        {
            SetupCustomSortingForEnums();
        }

        void UpdateView()
        {
            // The update is deferred through a timer keyed by this controller's id rather than run
            // inside the grid's FieldAreaChanged event.
            TimerManager.SetTimer(ThisClassId, 1, data =>
            {
                // Skips the update if one is already running, so area changes made during an
                // update do not start a nested one.
                if (ViewUpdatingStrategy.IsInUpdate)
                    return;

                if (View.IsViewUpdating)
                    return;

                ViewUpdatingStrategy.Update();

            }, null);
        }

        void ControlPivotGrid_FieldAreaChanged(object sender, PivotFieldEventArgs e)
        {
            UpdateView();
        }

        string TableMetaName
        {
            get
            {
                return ((View as IMvcPivotGridView)
                        .With(i => i.ViewInfo.StorageRegistry.Table.MetaName)
                        );
            }
        }

        BfdAnalyticsDataSettings DataSettings
        {
            get
            {
                // Falls back to BfdAnalyticsDataSettings.Default when the current layout has no
                // settings, so the query always receives a settings value.
                var v = (View.CurrentLayout() as ICfgPivotGridViewLayout)
                 .With(i => i.DataSourceSettings);

                if (v.IsNull)
                    v = BfdAnalyticsDataSettings.Default;

                return v;
            }
        }

        private void RemoveNotVisiblePivotGridFields(IMvcPivotGridView view)
        {
            var fields = FieldsParameters.Fields;

            // Walks backwards so that RemoveAt does not shift the indices still to be visited. For
            // example, with fields A, B and C where B is hidden, C is checked at 2, B is removed
            // at 1, and A is still found at 0.
            for (int i = fields.Length - 1; i >= 0; i--)
            {
                var field = fields[i];

                ICfgTableViewItem viewItem;
                if (!viewItems.TryGetValue(field.Name, out viewItem))
                    viewItem = null;

                // Fields whose view item is marked Hidden are dropped from the refresh list.
                if (viewItem
                    .With(k =>
                          k.Hidden
                          ))
                {
                    FieldsParameters.RemoveAt(i);

                    continue;
                }

                var pivotField = view.ControlPivotGrid.Fields[field.Name];

                // A field known to neither the grid nor the view items is kept. Otherwise it is
                // dropped when the grid field is not visible.
                if ((pivotField != null) || (viewItem != null))
                {
                    if (pivotField
                        .With(k =>
                              k.Visible
                              ) == false
                        )
                    {
                        FieldsParameters.RemoveAt(i);

                        continue;
                    }
                }
            }
        }

        [Subscribe(MvcEventKeys.DoRefreshingDataSource)]
        protected virtual void DoRefreshingDataSource(object o, EventArgs ea)
        {
            // Prepares the shared refresh parameters in order: the table name, then the pruned
            // field list, then the analytics settings read by the storage-registry controller when
            // it builds its query.
            TableMetaNameParameters.TableMetaName = TableMetaName;

            (View as IMvcPivotGridView)
                .With(i =>
                {
                    RemoveNotVisiblePivotGridFields(i);
                });

            StorageRegistryDataRefreshingController.AnalyticsDataSettings = DataSettings;
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(
                 IMvcBaseView view,
                 IMvcTemplate template
                 )
            {
                return view.IsPivotGridView();
            }
        }
    }

    [MvcController]
    public class BfcStorageRegistryDataRefreshingController :
        NewDataSource.BfcBaseDataRefreshingController,
        IBfcStorageRegistryDataRefreshingController
    {
        [Inject]
        public Client.Connection.IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcRefreshingFieldsParameters FieldsParameters { get; set; }

        [Inject]
        public IMvcRefreshingTableMetaNameParameters TableMetaNameParameters { get; set; }

        public BfdAnalyticsDataSettings AnalyticsDataSettings { get; set; }

        [Subscribe(MvcEventKeys.DoUpdateDataSource)]
        protected virtual void DoUpdateDataSource(object o, EventArgs ea)
        {
            // When refresh is disabled, no command is built or sent.
            if (DisableRefreshInternal) return;

            CreateGeneralSelectCommand();
        }

        protected void CreateGeneralSelectCommand()
        {
            var queryFields = new BfdQueryFieldCollection();
            queryFields.Setup(FieldsParameters.Fields);

            // An empty field list sends no query, so the data source keeps its current rows.
            if (queryFields.Count() == 0)
                return;

            var command = this.CreateGeneralSelectCommandInternal(queryFields);

            Connection.AddCommand(
                        command,
                        r =>
                        {
                            var result = (BfdSelectQueryResult)r;

                            // The result table is merged into the existing data source rather than
                            // replacing it, and the two false flags are passed unchanged.
                            DataSource.MergeFromDataTable(
                                    result.Table,
                                    false,
                                    false
                                    );

                            // The rows are still merged first, and the user is warned that the
                            // result was limited.
                            if (result.TooManyRecordsInResults)
                            {
                                ShowTooManyRecordsMessage();
                            }
                        },
                        0
                        );
        }

        Dtl.Commands.BfdCommandSelectQuery CreateGeneralSelectCommandInternal(BfdQueryFieldCollection queryFields)
        {
            // Built from the table meta name, the pruned fields, the full filter and the analytics
            // settings set by the pivot controller. It is tagged with the view name.
            return new BfdCommandStorageRegistrySelectQuery(
                        TableMetaNameParameters.TableMetaName,
                        queryFields,
                        FullFilterCriteria,
                        AnalyticsDataSettings
                        )
                     {
                         Tag = View.ViewName
                     };
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(
                 IMvcBaseView view,
                 IMvcTemplate template
                 )
            {
                // Unlike the pivot controller, this one also attaches to analytics chart views.
                return view.IsPivotGridView() ||
                        view.ViewInfo.IsChartViewAnalytics();
            }
        }
    }
}
