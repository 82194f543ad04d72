/*
 * Fills the entity check-list grid with one checked row per configured entity, in display-name
 * order. The rows are added only once per activation. The activated flag is set on the first
 * direct data update and cleared on deactivate, so the list is rebuilt after the view is shown
 * again. After settings load, every column is switched to custom sort mode. The custom sort
 * handler then orders the entity meta-name column by each entity's display name instead of by the
 * stored meta name.
 */
using System;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.BandedGrid;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DatabaseDataRefresh;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseRefresh
{
	[MvcControllerAttribute]
	public class BfcDatabaseRefreshEntityCheckListDataSourceController : MvcBaseDataSourceController
    {
        #region Checker

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
				return view.ViewInfo.IsViewGrid<IDBfDatabaseRefreshEntityCheckListView>();
            }
        }

        #endregion

        #region MetaNames

        /// <summary>
        /// The property name is read from the lambda, so it follows renames of EntityMetaName; the
        /// sort handler compares column field names against it.
        /// </summary>
        static readonly string pMetaName = ReflectOn<IDBfDatabaseRefreshEntityCheckListView>.GetPropertyName(j => j.EntityMetaName);

        #endregion

        #region Override members

        public override void Initialize()
        {
            base.Initialize();
            ((IMvcGridView)View).ControlGridView.CustomColumnSort += ControlGridView_CustomColumnSort;
        }

        /// <summary>
        /// Looks up the entity by meta name in the configuration and returns its root item's
        /// display name.
        /// </summary>
        string GetDisplayName(IDBfDatabaseRefreshEntityCheckListView row)
        {
            return Configuration.GetEntityInfoByMetaName(row.EntityMetaName).RootEntityItemInfo().DisplayName;
        }

        void ControlGridView_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            // Other columns are left unhandled, so the grid applies its own ordering to them.
            if (e.Column.With(i => i.FieldName) != pMetaName) return;
            var i1 = e.RowObject1 as IDBfDatabaseRefreshEntityCheckListView;
            var i2 = e.RowObject2 as IDBfDatabaseRefreshEntityCheckListView;
            // If either row is not a check-list row, e.Handled stays false and the grid falls back
            // to its default comparison.
            if (i1 == null || i2 == null) return;
            GetDisplayName(i1);
            e.Handled = true;
            // For descending order the operands are swapped instead of negating the result. For
            // example, "Orders" against "Customers" gives a positive value ascending and a
            // negative one descending.
            if (e.SortOrder == DevExpress.Data.ColumnSortOrder.Ascending)
            {
                e.Result = Comparer.Default.Compare(GetDisplayName(i1), GetDisplayName(i2));
            }
            else
            {
                e.Result = Comparer.Default.Compare(GetDisplayName(i2), GetDisplayName(i1));
            }
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Sort modes are applied after settings load, so restored layout settings do not leave
        /// columns in a non-custom mode.
        /// </summary>
        [Subscribe(MvcEventKeys.ViewSettingsLoaded)]
        private void DoView_SettingsLoaded(object sender, EventArgs ea)
        {
            ((BandedGridView)(((IMvcGridView)View).ControlGridView)).Columns
                .Cast<BandedGridColumn>()
                .ForEach(i => i.SortMode = ColumnSortMode.Custom);
        }

        /// <summary>
        /// True while the list has been filled for the current activation.
        /// </summary>
        private bool activated;

        [Subscribe(MvcEventKeys.ViewDeactivate)]
        private void DoView_Deactivate(object sender, EventArgs ea)
        {
            activated = false;
        }

        [Subscribe(MvcEventKeys.ViewDataUpdateDirect)]
        private void DoView_DataUpdateDirect(object sender, EventArgs ea)
        {
            if (activated) return;
            activated = true;
            // Entities are added pre-sorted by display name, which matches the custom column
            // order.
            foreach (var item in Configuration.EntityInfos().OrderBy(i => i.RootEntityItemInfo().DisplayName))
            {
                var row = (IDBfDatabaseRefreshEntityCheckListView)DataSource.AddNew();
                row.Check = true;
                row.EntityMetaName = item.MetaName;
            }
        }
        #endregion
	}
}
