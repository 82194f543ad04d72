/*
 * Fills the admin tree with server-manager nodes and, when a database is selected, with database
 * nodes, and ties some node kinds to right-hand views. Initialize registers view names for the
 * license-key, mail-settings and server-logging kinds with the right-view switcher. The
 * refresh-data handler appends rows to the event's data source, each naming its parent node kind.
 * It stops early when there is no connection, no current database, or no application-server
 * configuration mode. Grid-backed rows get an id made of node kind and database id, plus a
 * right-view info built from that configuration's grid view.
 */
using System;
using Ninject.Core;
using Allalio.Bf.Client.AdminView;
using Allalio.Bf.Client.AdminView.Configuration;
using Allalio.Bf.Client.AdminView.Controllers.AdminView;
using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Database;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.LoggerView;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Views.AdminView;
using Allalio.Bf.Configuration.Views.DetailView;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Data.AdminMailSettings;
using Allalio.Bf.Dtl.Data.AdminLicenseKeyView;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.ServerManager.Mvc.Controllers
{

    [MvcController]
    public class BfcAdminViewServerPropertiesDataController : MvcBaseController
    {
        #region .ctor
        public BfcAdminViewServerPropertiesDataController()
        {
        }
        #endregion

        #region DI

        /// <summary>
        /// Ninject sets these properties by property injection after construction, so they are
        /// still null inside the constructor.
        /// </summary>
        [Inject]
        public IBfcObjectDataEditDatabaseConfiguration ObjectDatabaseConfiguration { get; set; }

        [Inject]
        public IBfcDatabaseClientViewsConfiguration DatabaseClientViewsConfiguration { get; set; }

        [Inject]
        public IBfcSystemDatabaseClientViewsConfiguration SystemDatabaseClientViewsConfiguration { get; set; }

        [Inject]
        public IMvcDataSourceProvider DataSourceProvider { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Inject]
        public IBfcAdminRightViewSwitcher RightViewSwitcher { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IKernel Kernel { get; set; }
        #endregion

        #region Checker

        /// <summary>
        /// Accepts a view only when its view info reports an admin view.
        /// </summary>
        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsAdminView();
            }
        }
        #endregion

        #region Initialization & finalization
        public override void Initialize()
        {
            base.Initialize();

            // Two of these kinds get grid view names and mail settings gets a detail view name;
            // the refresh handler adds rows for all three with null view info.
            RightViewSwitcher.RegisterRightView(BfcAdminViewServerManagerNodesKind.LicenseKeys, BfViewNameBuilder.ViewNameGrid<IBfdAdminLicenseKeyViewDataRow>());
            RightViewSwitcher.RegisterRightView(BfcAdminViewServerManagerNodesKind.MailSettings, BfViewNameBuilder.ViewNameDetail<IBfdAdminMailSettingsViewDataRow>());
            RightViewSwitcher.RegisterRightView(BfcAdminViewServerManagerNodesKind.ServerLogging, BfViewNameBuilder.ViewNameGrid<IDBfServerLogging>());
        }
        #endregion

        string GS(string stringId)
        {
            return GetString(stringId);
        }
        /// <summary>
        /// Adds rows parent-first: the server root, then its children, then the optional database
        /// root and its option node.
        /// </summary>
        [Subscribe(BfcAdminEventKeys.RefreshData)]
        void AdminViewRefreshData(object sender, BfcAdminViewRefreshDataEventArgs e)
        {
            // With no connection no rows at all are added, not even the server root.
            if (!Connection.Connected)
                return;

            // The root caption is the localized text followed by " ({0})" filled with the
            // system-database user's display name, e.g. "Server Manager Properties (Admin)".
            var systemDbUserInfo = Connection.AuthUserInfoForDb(BfdDatabases.SystemDatabaseId);

            // A null parent makes this a top-level node; the node kind serves as both row id and
            // kind.
            e.DataSource.Add(new BfcAdminViewDataRow(
                BfcAdminViewServerManagerNodesKind.ServerManagerProperties,
                null,
                GS("ServerManagerProperties") + " ({0})".FormatEx(systemDbUserInfo.With(i => i.UserDisplayName)),
                BfcAdminViewServerManagerNodesKind.ServerManagerProperties,
                null,
                false));
            e.DataSource.Add(new BfcAdminViewDataRow(
                BfcAdminViewServerManagerNodesKind.LicenseKeys,
                BfcAdminViewServerManagerNodesKind.ServerManagerProperties,
                GS("LicenseKeys"),
                BfcAdminViewServerManagerNodesKind.LicenseKeys,
                null,
                false));
            // Administrators and databases come from the system-database configuration, so their
            // ids carry the system database id.
            e.DataSource.Add(CreateDataRowForView<IDBfUser>(SystemDatabaseClientViewsConfiguration,
                BfcAdminViewServerManagerNodesKind.ServerAdministrators, BfcAdminViewServerManagerNodesKind.ServerManagerProperties,
                GS("ServerManagerAdministrators")));
            e.DataSource.Add(CreateDataRowForView<IDBfDatabaseGridView>(SystemDatabaseClientViewsConfiguration,
                BfcAdminViewServerManagerNodesKind.Databases, BfcAdminViewServerManagerNodesKind.ServerManagerProperties,
                GS("Databases")));
            e.DataSource.Add(new BfcAdminViewDataRow(
                BfcAdminViewServerManagerNodesKind.MailSettings,
                BfcAdminViewServerManagerNodesKind.ServerManagerProperties,
                GS("MailSettings"),
                BfcAdminViewServerManagerNodesKind.MailSettings,
                null,
                false));
            e.DataSource.Add(new BfcAdminViewDataRow(
                BfcAdminViewServerManagerNodesKind.ServerLogging,
                BfcAdminViewServerManagerNodesKind.ServerManagerProperties,
                GS("STR_ServerEvents"),
                BfcAdminViewServerManagerNodesKind.ServerLogging,
                null,
                false));

            // An empty current database id or an uninitialized configuration leaves only the
            // server-side nodes.
            if ((DatabaseClientViewsConfiguration.CurrentDatabaseId == Guid.Empty) ||
                (!DatabaseClientViewsConfiguration.IsInitialized))
                return;

            // The caption fills the "DatabasePrefix" format with the database name and the display
            // name of the user signed in to that database.
            e.DataSource.Add(new BfcAdminViewDataRow(
                BfcAdminViewServerManagerNodesKind.DatabaseProperties,
                null,
                GetString("DatabasePrefix").FormatEx(
                    DatabaseClientViewsConfiguration.DatabaseInfo.With(i => i.DatabaseName),
                    Connection.AuthUserInfoForDb(DatabaseClientViewsConfiguration.CurrentDatabaseId).With(i => i.UserDisplayName)), 
                BfcAdminViewServerManagerNodesKind.DatabaseProperties,
                null,
                false));
            // ParentId is set only once the database-properties row exists, and only on this path.
            e.ParentId = BfcAdminViewServerManagerNodesKind.DatabaseProperties;

            // The options node is added only in application-server configuration mode, and only
            // once the object database configuration is initialized.
            if ((View.ViewInfo.ConfigurationMode != BfConfigurationMode.ApplicationServerConfiguration) ||
                !ObjectDatabaseConfiguration.IsInitialized)
                return;

            if (DatabaseClientViewsConfiguration.IsInitialized)
            {
                // Both the caption and the right-view info come from the options detail view.
                var option = DatabaseClientViewsConfiguration.GetDetailView<IBfDatabaseOptionsView>();
                e.DataSource.Add(new BfcAdminViewDataRow(BfcAdminViewNodesKind.DatabaseOptions, BfcAdminViewServerManagerNodesKind.DatabaseProperties,
                                                         option.Caption, BfcAdminViewNodesKind.DatabaseOptions,
                                                         new BfRightViewInfo(option)));
            }
        }

        /// <summary>
        /// The row id joins node kind and database id with an underscore, e.g. "Databases_" plus
        /// that configuration's id, so the same kind under another database gets a distinct id.
        /// </summary>
        BfcAdminViewDataRow CreateDataRowForView<T>(IBfcDatabaseClientViewsConfiguration configuration, object nodeKind, object parentNodeKind, string title)
        {
            return new BfcAdminViewDataRow("{0}_{1}".FormatEx(nodeKind, configuration.DatabaseId()),
                parentNodeKind, GS(title), nodeKind, CreateViewData<T>(configuration));
        }

        /// <summary>
        /// Wraps the configuration's grid view for T as the row's right-view info.
        /// </summary>
        private static BfRightViewInfo CreateViewData<T>(IBfcDatabaseClientViewsConfiguration configuration)
        {
            return new BfRightViewInfo(configuration.GetView<T>(BfViewKind.Grid));
        }
    }
}
