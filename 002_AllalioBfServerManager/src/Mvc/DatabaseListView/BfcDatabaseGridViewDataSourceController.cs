/*
 * Builds the rows of the database grid from two server queries. When a refresh begins, both cached
 * results are cleared and two commands are queued; their callbacks store the results in the
 * fields. On a direct data update, the data source is rebuilt from those fields, skipping the
 * system database. Each database is paired by Id with its additional info. FillRow copies the base
 * fields, then fills grid-only columns, version markers and backup settings.
 */
namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView {
    using System.Linq;
    using Ninject.Core;
    using Allalio.Bf.Client.Connection;
    using Allalio.Bf.Client.Mvc;
    using Allalio.Bf.Client.Mvc.Actions;
    using Allalio.Bf.Client.Mvc.Controllers;
    using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
    using Allalio.Bf.Configuration.Database;
    using Allalio.Bf.Dtl;
    using Allalio.Bf.Dtl.BasicTypes;
    using Allalio.Components;
    using Allalio.Components.MessageBroker;
    using Allalio.Bf.Configuration.DataModel;
    using Allalio.Bf.Dtl.Commands;
    using Allalio.TableManager;
    using Allalio.TableManager.Configuration;
    using System;

    [MvcController]
    public class BfcDatabaseGridViewDataSourceController : MvcBaseDataSourceController {

        [Inject]
        public IBfcConnection Connection { get; set; }

        /// <summary>
        /// Null from the start of a refresh until the GetDatabases callback runs; additionalInfos
        /// follows the same pattern.
        /// </summary>
        BfdDatabases databases;
        BfdAdditionalDatabaseInfo[] additionalInfos;

        [Subscribe(MvcEventKeys.ViewDataRefreshingController_UpdateDataSource)]
        void DoViewDataRefreshingController_UpdateDataSource(object sender, EventArgs ea) {
            // Cleared first so results from an earlier refresh are not reused.
            databases = null;
            additionalInfos = null;
            Connection.AddCommand(new BfdCommandGetDatabases(), r => databases = (BfdDatabases)r);
            Connection.AddCommand(new BfdCommandGetAdditionalDatabasesInfo(), i => additionalInfos = (BfdAdditionalDatabaseInfo[])i);
        }

        [Subscribe(MvcEventKeys.View_DataUpdateDirect)]
        void DoView_DataUpdateDirect(object sender, EventArgs ea) {
            DataSource.Clear();
            // The system database is never listed. FirstOrDefault gives null info when no entry
            // has a matching Id.
            databases.Items.Where(i => i.Id != BfdDatabases.SystemDatabaseId).ForEach(i =>
                FillRow((IDBfBaseDatabaseView)DataSource.AddNew(), i,
                    additionalInfos.FirstOrDefault(k => k.Id == i.Id)
                ));
        }

        void FillRow(IDBfBaseDatabaseView row, BfDatabaseFilesMetaData data, BfdAdditionalDatabaseInfo info) {
            row.Id = data.Id;
            row.Name = data.DatabaseName;
            row.AutoActivate = data.AutoStart;
            row.Blocked = data.Blocked;

            // Rows that are not grid rows receive only the four base fields above.
            if (!(row is IDBfDatabaseGridView))
                return;
            IDBfDatabaseGridView r = (IDBfDatabaseGridView)row;

            r.ConnectionString = data.ConnectionString;
            // The provider name is set only when the connection string is not empty.
            if (data.ConnectionString.IsNotEmpty())
                r.ProviderName = AllalioDatabaseProviders.GetProviderName(data.ConnectionString);
            r.ActiveFlag = (info.With(i => i.IsActive) ? BfDatabaseActiveState.Active : BfDatabaseActiveState.NotActive).ToEnumValue();
            r.Version = data.DatabaseVersion.ToStringSafe();
            r.DatabaseVersion = data.DatabaseVersion.ToStringSafe();
            r.ServerVersion = info.With(i => i.ServerVersion).ToStringSafe();
            // A customized database gets a trailing star, so "3.2" becomes "3.2*".
            if (data.Customized) {
                r.Version = "{0}*".FormatEx(r.Version);
            }
            // Both versions must be non-null. A database newer than the server gets the localized
            // HighestVersion text added, such as "3.2* (…)". The HighestVersion flag is what greys
            // the row in the support controller.
            if (info.With(i => i.ServerVersion) !=null && data.DatabaseVersion != null && data.DatabaseVersion > info.ServerVersion) {
                r.Version = "{0} ({1})".FormatEx(r.Version, GetString("HighestVersion"));
                r.HighestVersion = true;
            }
            // An older database is marked NeedUpdate instead. Equal versions get neither marker.
            if (info.With(i => i.ServerVersion) != null && data.DatabaseVersion != null && data.DatabaseVersion < info.ServerVersion) {
                r.Version = "{0} ({1})".FormatEx(r.Version, GetString("NeedUpdate"));
                r.NeedUpdate = true;
            }


            r.Solutions = BfdAdditionalDatabaseInfo.ToSolutions(data.SolutionMask).ToEnumValue();
            r.State = data.State.ToEnumValue();

            // Divides by 1024*1024, so a Length of 5,242,880 is shown as 5.0.
            r.Length = Convert.ToDouble(info.With(i => i.Length))/(1024*1024);

            // The backup settings are kept on the shared data-object base type rather than the
            // grid interface.
            BfcBaseDatabaseViewDataObject dataObject = (BfcBaseDatabaseViewDataObject)row;
            dataObject.AutoBackup = data.AutoBackup;
            dataObject.RecurrenceInfo = data.BackupRecurrenceInfo;
            dataObject.BackupNamePrefix = data.BackupNamePrefix;
            dataObject.MaxBackupsCount = data.MaxBackupsCount;
            dataObject.RestrictBackupsCount = data.RestrictBackupsCount;
            dataObject.SendReportToEmail = data.BackupSendReportToEmail;
            dataObject.Email = data.BackupReportEmail;
        }

        /// <summary>
        /// Attaches only to grid views of IDBfDatabaseGridView.
        /// </summary>
        class Checker : IChecker {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
                return view.ViewInfo.IsViewGrid<IDBfDatabaseGridView>();
            }
        }
    }

}
