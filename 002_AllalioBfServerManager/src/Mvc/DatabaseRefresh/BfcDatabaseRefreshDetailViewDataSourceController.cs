/*
 * Seeds the refresh-options detail view with a single row when its data source is empty. The row
 * gets a new Id, and all three update options start switched on.
 */
using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DatabaseDataRefresh;
using Allalio.Components;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseRefresh
{
	[MvcControllerAttribute]
	public class BfcDatabaseRefreshDetailViewDataSourceController : MvcBaseDataSourceController
    {
        #region Checker

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewDetail<IDBfDatabaseRefreshDetailView>();
            }
        }

        #endregion

        #region Event handlers

        [Subscribe(MvcEventKeys.ViewDataUpdateDirect)]
        private void DoView_DataUpdateDirect(object sender, EventArgs ea)
        {
            // An existing row is kept, so options the user has already changed survive later
            // direct updates.
            if (DataSource.Count != 0) return;
            var newRow = (IDBfDatabaseRefreshDetailView)DataSource.AddNew();
			newRow.Id = Guid.NewGuid();
			// With all options on, the form starts in a state that passes the "at least one
			// option" save check.
			newRow.UpdateCalculatedProperties = true;
			newRow.UpdateFullTextSearchIndex = true;
			newRow.UpdateOlapData = true;
        }

        #endregion
    }
}
