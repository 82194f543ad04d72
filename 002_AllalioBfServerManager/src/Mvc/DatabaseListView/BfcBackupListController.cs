/*
 * Shows the backups available for restore in a grid and lets the user pick one for the database
 * named in ForDatabase. On DataRefreshing a command's callback stores the server's backup metadata
 * in Backups. DataUpdateDirect then syncs the grid rows to that array by Id, and clears the grid
 * if Backups is still null, so DataRefreshing has to run first. When DatabaseProviderName is set,
 * rows of a different provider kind are grayed and cannot be accepted. OK or a left double-click
 * asks for confirmation, puts the chosen metadata in ResultBackupInfo and closes the view; Cancel
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using Allalio.Components.ServiceProvider;
using Allalio.TableManager.Providers;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Columns;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    [MvcController]
    public class BfcBackupListController : MvcBaseDataSourceController, IBfcBackupListController
    {
        #region Checker
        /// <summary>
        /// Attaches this controller only to grid views whose rows are IBfcBackupListView.
        /// </summary>
        class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewGrid<IBfcBackupListView>();
            }

            #endregion
        }
        #endregion

        #region Injections

        [Ninject.Core.Inject]
        public MvcDetailTemplateActionsController BottomActionsController { get; set; }

        [Ninject.Core.Inject]
        public IMvcMessagingService MessagingService { get; set; }

        [Ninject.Core.Inject]
        public IBfcConnection Connection { get; set; }
        #endregion

        #region Properties
        public IMvcViewFocuseSupport ViewFocuseSupport
        {
            get
            {
                return View as IMvcViewFocuseSupport;
            }
        }

        /// <summary>
        /// The accepted backup; set in DoAccept and reset to null on activation, on Cancel and when
        /// the user declines the confirmation.
        /// </summary>
        public BfdBackupMetaData ResultBackupInfo { get; set; }

        /// <summary>
        /// Raw metadata from the last refresh; row data is copied from it, and DoAccept returns an
        /// element of it rather than the grid row.
        /// </summary>
        protected BfdBackupMetaData[] Backups { get; set; }

        /// <summary>
        /// Provider the chosen backup must match; when null or empty every row counts as
        /// compatible.
        /// </summary>
        public string DatabaseProviderName { get; set; }

        /// <summary>
        /// Key is the id of the database to restore into, Value its display name; a Guid.Empty key
        /// keeps the default caption and disables DoAccept.
        /// </summary>
        public KeyValuePair<Guid, string> ForDatabase { get; set; }
        #endregion

        #region Utility Properties
        private IMvcGridView GridView
        {
            get
            {
                return (IMvcGridView)View;
            }
        }

        /// <summary>
        /// Null when no row is focused or the focused object is not a backup row.
        /// </summary>
        private IBfcBackupListView CurrentRow
        {
            get
            {
                return ViewFocuseSupport.GetFocusedDataObject() as IBfcBackupListView;
            }
        }

        #endregion

        #region Initialize
        public override void Initialize()
        {
            base.Initialize();

            // DevExpress raises CustomColumnSort only for columns whose SortMode is Custom, which
            // DoViewSettingsLoaded sets for the database name column.
            GridView.ControlGridView.CustomColumnSort += new CustomColumnSortEventHandler(ControlGridView_CustomColumnSort);
            GridView.ControlGridView.OptionsBehavior.AutoExpandAllGroups = true;
        }
        #endregion

        #region Event handlers

        [Subscribe((MvcEventKeys)MvcEventKeys.Activate)]
        void DoView_Activate(object sender, EventArgs ea)
        {
            // Clears any earlier result on each activation so a previous pick does not carry over.
            ResultBackupInfo = null;
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.GridView_RowCellStyle)]
        void DoGridView_RowCellStyle(object sender, RowCellStyleEventArgs e)
        {
            // Without a required provider the default appearance is kept for all rows.
            if (DatabaseProviderName.IsNullOrEmpty())
            {
                return;
            }

            var dataObject = GridView.GetDataObject(e.RowHandle) as IBfcBackupListView;

            if (dataObject == null)
            {
                return;
            }

            // Compatible rows keep their normal color; only the others fall through to the gray
            // text below.
            if (IsValidProvider(dataObject.DatabaseType))
            {
                return;
            }

            e.Appearance.ForeColor = AllalioColors.GrayedTextColor;
        }

        public bool IsValidProvider(string providerName)
        {
            if (DatabaseProviderName.IsNullOrEmpty())
            {
                return true;
            }

            // Both names reduce to one of two kinds, so two different non-MSSQL names still
            // compare equal; for example "SQLite" and "PostgreSQL" both map to SqLite.
            var  providerKind = GetProviderKind(DatabaseProviderName);
            var dataObjectProviderKind = GetProviderKind(providerName);

            var ss = providerKind == dataObjectProviderKind;
            return ss;
        }

        private AllalioDatabaseProviderKind GetProviderKind(string databaseType)
        {
            // Case-insensitive: "MsSql2008" and "MSSQL" both map to MsSql.
            if (!databaseType.ToUpperInvariant().Contains("MSSQL"))
            {
                return AllalioDatabaseProviderKind.SqLite;
            }
            
            return AllalioDatabaseProviderKind.MsSql;
        }

        void ControlGridView_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            if (e.Column.FieldName == databaseNameField)
            {
                var o1 = (IBfcBackupListView)e.RowObject1;
                var o2 = (IBfcBackupListView)e.RowObject2;

                // In ascending order: rows with the same database name go newest first, because
                // the date comparison is negated. This test comes before the id tests, so equal
                // names are grouped by date even when their ids differ.
                if (o1.DatabaseName == o2.DatabaseName)
                {
                    e.Result = -(o1.Date.CompareTo(o2.Date));
                }
                else if (o1.DatabaseId == ForDatabase.Key)
                {
                    e.Result = -1;
                }
                else if (o2.DatabaseId == ForDatabase.Key)
                {
                    e.Result = +1;
                }
                else
                {
                    // All other databases use a culture-sensitive string comparison of their
                    // names.
                    e.Result = o1.DatabaseName.CompareTo(o2.DatabaseName);
                }

                // Marks the result as final so the grid does not apply its default comparison for
                // this column.
                e.Handled = true;
            }
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.GetCaption)]
        void DoViewGetCaption(object o, GetCaptionEventArgs ea)
        {
            // With no target database the framework's default caption stays.
            if (ForDatabase.Key == Guid.Empty)
            {
                return;
            }

            // Fills the localized "SelectBackup" format with the target database's name.
            ea.TemplateCaption = GetString("SelectBackup").FormatEx(ForDatabase.Value);
            ea.HandledTemplateCaption = true;
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.SettingsLoaded)]
        void DoViewSettingsLoaded(object o, EventArgs ea)
        {
            // Shows the caption and turns on custom sorting for the database name column, which
            // routes its sorting through ControlGridView_CustomColumnSort.
            GridView.Template.Services.Service<IMvcViewCaptionInfo>().With(i => i.CaptionVisible = true);
            ((IMvcGridView)View).ControlGridView.Columns.ColumnByFieldName(databaseNameField).With(i => i.SortMode = ColumnSortMode.Custom);
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.MouseDoubleClick)]
        void DoViewMouseDoubleClick(object o, System.Windows.Forms.MouseEventArgs ea)
        {
            // Only a left-button double-click accepts; other buttons are ignored.
            if (ea.Button != System.Windows.Forms.MouseButtons.Left)
            {
                return;
            }

            DoAccept();
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.DataRefreshing)]
        void DoView_DataRefreshing(object sender, EventArgs ea)
        {
            // Resets first, so if the callback does not run, Backups stays null and the next
            // direct update clears the grid.
            Backups = null;

            // The callback casts the response to an array of backup metadata.
            Connection.AddCommand(new BfdCommandDatabaseGetBackupsForRestore(Guid.Empty), r =>
            {
                Backups = (BfdBackupMetaData[])r;
            });
       }

        [Subscribe((MvcEventKeys)MvcEventKeys.DataUpdateDirect)]
        void DoViewDataUpdateDirect(object o, EventArgs ea)
        {
            if (Backups == null)
            {
                DataSource.Clear();
                return;
            }

            // Removes rows whose Id is no longer in Backups; ToArray takes a snapshot first,
            // because removing items from DataSource while enumerating it would change the
            // collection being enumerated.
            DataSource.Cast<IBfcBackupListView>().Where(i => Backups.All(k => k.Id != i.Id)).ToArray().ForEach(i => DataSource.Remove(i));

            foreach (var backupInfo in Backups)
            {
                // Rows are matched by Id, so an existing row is updated in place and only unknown
                // backups get a new row.
                var backup = DataSource.Cast<IBfcBackupListView>().FirstOrDefault(i => i.Id == backupInfo.Id);

                if (backup == null)
                {
                    backup = (IBfcBackupListView)DataSource.AddNew();
                }

                backup.Id = backupInfo.Id;
                backup.Date = backupInfo.CreatedDate;
                backup.Name = backupInfo.Name;
                backup.DatabaseId = backupInfo.DatabaseId;
                backup.DatabaseName = backupInfo.DatabaseName;
                backup.Comment = backupInfo.Comment;
                // Appends "*" for a customized database, so version 5.2 marked customized shows as
                // "5.2*".
                backup.Version = backupInfo.DatabaseVersion.ToStringSafe() + (backupInfo.DatabaseCustomized ? "*" : "");
                backup.DatabaseType = backupInfo.DatabaseProviderName;
                backup.Solutions = BfdAdditionalDatabaseInfo.ToSolutions(backupInfo.SolutionMask).ToEnumValue();
                // Converts bytes to mebibytes: 5,242,880 bytes gives 5.0.
                backup.Length = backupInfo.FileSize / 1024.0 / 1024.0;
            }
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.Actions_Cancel_Execute)]
        void actionCancel_Execute(object o, EventArgs ea)
        {
            // A cancelled dialog leaves no result.
            ResultBackupInfo = null;
            this.View.Close(true);
        }

        /// <summary>
        /// True when a row is focused and, if a provider is required, the row's provider kind
        /// matches it.
        /// </summary>
        bool AllowOk
        {
            get
            {
                return
                    CurrentRow != null
                 && (DatabaseProviderName.IsNullOrEmpty() || CurrentRow.With(i => IsValidProvider(i.DatabaseType)));
            }
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.Actions_OK_Update)]
        void actionOk_Update(object o, EventArgs ea)
        {
            UpdateActionEnable(o, AllowOk);
        }

        /// <summary>
        /// Property name of DatabaseName, read from the expression; used to find the column and to
        /// recognise it in the sort handler.
        /// </summary>
        static readonly string databaseNameField = ReflectOn<IBfcBackupListView>.GetPropertyName(i => i.DatabaseName);

        [Subscribe((MvcEventKeys)MvcEventKeys.Actions_OK_Execute)]
        void actionOk_Execute(object o, EventArgs ea)
        {
            DoAccept();
        }
        #endregion


        void DoAccept()
        {
            // Does nothing unless AllowOk holds and a target database is set.
            if (AllowOk && ForDatabase.Key != Guid.Empty)
            {
                var result = true;
                // Backups made from another database get a warning; backups of the target itself
                // get an ordinary confirmation.
                if (CurrentRow.DatabaseId != ForDatabase.Key)
                {
                    result = MessagingService.ShowLocalizedWarningQuery("BackupYouHaveChosenIsNotMadeFromTheDatabaseYouWouldLikeToRestore", ForDatabase.Value, CurrentRow.DatabaseName);
                }
                else
                {
                    result = MessagingService.ShowLocalizedQuery("DatabaseWillBeRestoredFromBackupContinue", ForDatabase.Value, CurrentRow.Name);
                }
                    
                if (result)
                {
                    ResultBackupInfo = Backups.First(i => i.Id == CurrentRow.Id);
                    View.Close(true);
                }
                else
                {
                    // A declined confirmation leaves the view open with no result.
                    ResultBackupInfo = null;
                }
            }
        }
    }
}
