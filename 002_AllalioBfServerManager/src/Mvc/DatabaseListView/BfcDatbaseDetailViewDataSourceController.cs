/*
 * Fills an empty database detail view with one row copied from the row focused in the database
 * grid view. The handler runs on direct data updates and does nothing once the data source already
 * holds a row. Identity, name and state fields are copied through the base interfaces, and the
 * backup and email settings are copied directly. The modified state is then reset, so the copied
 * values do not count as user edits.
 */
using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Database;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
	[MvcControllerAttribute]
	public class BfcDatbaseDetailViewDataSourceController : MvcBaseDataSourceController
    {
        #region Checker

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewDetail<IDBfDatabaseDetailView>();
            }
        }

        #endregion

        #region Injectors

        /// <summary>
        /// Gets or sets IMvcViewInputFocusedSelectedParameter.
        /// </summary>
        /// <value>The view input focused selected parameter.</value>
        [Ninject.Core.Inject]
		public IMvcViewInputFocusedSelectedParameter ViewInputFocusedSelectedParameter { get; set; }

        #endregion

        #region Event handlers

        [Subscribe(MvcEventKeys.ViewDataUpdateDirect)]
        private void DoView_DataUpdateDirect(object sender, EventArgs ea)
        {
            // Keeps an existing row, including any unsaved edits, from being replaced by a later
            // update.
            if (DataSource.Count != 0) return;
            // The row is added before the focused object is checked, so with no focused database
            // the view keeps a row that has default values.
            var newRow = (BfcBaseDatabaseViewDataObject)DataSource.AddNew();

            var srcRow = ViewInputFocusedSelectedParameter.FocusedObject as BfcBaseDatabaseViewDataObject;
            if (srcRow == null) return;
            ((IDBfBaseDatabaseView)(IDBfDatabaseDetailView)newRow).Id = ((IDBfBaseDatabaseView)(IDBfDatabaseGridView)srcRow).Id;
            ((IDBfBaseName)(IDBfDatabaseDetailView)newRow).Name = ((IDBfBaseName)(IDBfDatabaseGridView)srcRow).Name;
            ((IDBfBaseDatabaseView)(IDBfDatabaseDetailView)newRow).AutoActivate = ((IDBfBaseDatabaseView)(IDBfDatabaseGridView)srcRow).AutoActivate;
            ((IDBfBaseDatabaseView)(IDBfDatabaseDetailView)newRow).Blocked = ((IDBfBaseDatabaseView)(IDBfDatabaseGridView)srcRow).Blocked;
            newRow.AutoBackup = srcRow.AutoBackup;
            newRow.RecurrenceInfo = srcRow.RecurrenceInfo;
            newRow.BackupNamePrefix = srcRow.BackupNamePrefix;
            newRow.MaxBackupsCount = srcRow.MaxBackupsCount;
            newRow.RestrictBackupsCount = srcRow.RestrictBackupsCount;
            newRow.SendReportToEmail = srcRow.SendReportToEmail;
            newRow.Email = srcRow.Email;
			// Without this reset, the detail view would treat a freshly opened, unchanged copy as
			// modified.
			newRow.ResetModified();
        }

        #endregion
    }
}
