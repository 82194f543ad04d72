/*
 * Lets the user pick a target database to which FromDatabase's configuration will be copied. On a
 * direct data update it adds one row for each database in the owner view's database grid, except
 * the source and the system database. FromDatabase therefore has to be set before the caption and
 * data are requested, since both read it. OK or a left double-click asks for confirmation, stores
 * the chosen id and name in ToDatabase and closes the view. Cancel or a declined confirmation sets
 * ToDatabase back to its default, with a Guid.Empty key and a null name.
 */
using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Components.MessageBroker;
using Allalio.Components.ServiceProvider;
using Allalio.Bf.Configuration.Database;
using Allalio.Bf.Client.Mvc.Communicating.Commands;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Validators.Common;
using Allalio.Bf.Dtl.BasicTypes;
using DevExpress.XtraGrid.Views.Grid;
using Allalio.Components;
using System.Collections.Generic;
using System.Linq;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    [MvcController]
    public class BfcSelectDatabaseController : MvcBaseDataSourceController, IBfcSelectDatabaseController
    {
        #region Checker
        /// <summary>
        /// Attaches this controller only to grid views whose rows are IBfcSelectDatabaseView.
        /// </summary>
        class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewGrid<IBfcSelectDatabaseView>();
            }

            #endregion
        }
        #endregion

        #region Injections

        [Ninject.Core.Inject]
        public MvcDetailTemplateActionsController BottomActionsController { get; set; }

        [Ninject.Core.Inject]
        public IMvcMessagingService MessagingService { get; set; }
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
        /// The chosen target; a Guid.Empty key means no database was chosen.
        /// </summary>
        public KeyValuePair<Guid, string> ToDatabase { get; set; }

        /// <summary>
        /// Source database: left out of the list and named in the caption and in the confirmation.
        /// </summary>
        public KeyValuePair<Guid, string> FromDatabase { get; set; }
        #endregion

        #region Utility Properties
        private IMvcGridView GridView
        {
            get
            {
                return (IMvcGridView)View;
            }
        }

        private IBfcSelectDatabaseView CurrentRow
        {
            get
            {
                return ViewFocuseSupport.GetFocusedDataObject() as IBfcSelectDatabaseView;
            }
        }

        #endregion

        #region Initialize
        public override void Initialize()
        {
            base.Initialize();

            GridView.ControlGridView.OptionsBehavior.AutoExpandAllGroups = true;
        }
        #endregion

        #region Event handlers

        [Subscribe((MvcEventKeys)MvcEventKeys.GetCaption)]
        void DoViewGetCaption(object o, GetCaptionEventArgs ea)
        {
            // Sets the view caption, not the template caption, from the localized "ChooseDatabase"
            // format and the source name.
            ea.ViewCaption = GetString("ChooseDatabase").FormatEx(FromDatabase.Value);
            ea.HandledViewCaption = true;
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.SettingsLoaded)]
        void DoViewSettingsLoaded(object o, EventArgs ea)
        {
            // Makes the caption set in DoViewGetCaption visible.
            GridView.Template.Services.Service<IMvcViewCaptionInfo>().With(i => i.CaptionVisible = true);
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.MouseDoubleClick)]
        void DoViewMouseDoubleClick(object o, System.Windows.Forms.MouseEventArgs ea)
        {
            // Only a left-button double-click accepts.
            if (ea.Button != System.Windows.Forms.MouseButtons.Left)
            {
                return;
            }

            DoAccept();
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.DataUpdateDirect)]
        void DoViewDataUpdateDirect(object o, EventArgs ea)
        {
            // The rows come from the owner view's data source, so that owner has to be the
            // database grid; any other owner raises InvalidOperationException.
            var databaseGridView = View.OwnerView.With(i => (i.ViewInfo.IsViewGrid<IDBfDatabaseGridView>()));

            if (!databaseGridView)
            {
                throw new InvalidOperationException("Invalid owner view");
            }

            (View.OwnerView.DataSource as System.Collections.IList).OfType<IDBfDatabaseGridView>()
                .Where(i => i.Id != FromDatabase.Key && i.Id != BfdDatabases.SystemDatabaseId)
                .ForEach(i =>
                {
                    // Each remaining database gets a new row with its id and name.
                    var dataOjbect = (IBfcSelectDatabaseView)DataSource.AddNew();

                    dataOjbect.Id = i.Id;
                    dataOjbect.Name = i.Name;
                    // The provider name is derived from the database's connection string.
                    dataOjbect.DatabaseProvider = AllalioDatabaseProviders.GetProviderName(i.ConnectionString);
                }
            );
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.Actions_Cancel_Execute)]
        void actionCancel_Execute(object o, EventArgs ea)
        {
            // Cancelling leaves the default key, meaning no target.
            ToDatabase = new KeyValuePair<Guid, string>();
            this.View.Close(true);
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.Actions_OK_Update)]
        void actionOk_Update(object o, EventArgs ea)
        {
            // OK is enabled only while a row is focused.
            UpdateActionEnable(o, CurrentRow != null);
        }

        [Subscribe((MvcEventKeys)MvcEventKeys.Actions_OK_Execute)]
        void actionOk_Execute(object o, EventArgs ea)
        {
            DoAccept();
        }
        #endregion

        void DoAccept()
        {
            // Nothing to accept without a focused row.
            if (CurrentRow == null)
            {
                return;
            }

            // Yes stores the focused database and closes the view; no clears the choice and leaves
            // the view open.
            if (MessagingService.ShowLocalizedQuery("ConfigurationOfDatabaseWillBeCopiedToDatabase", FromDatabase.Value, CurrentRow.Name))
            {
                ToDatabase = new KeyValuePair<Guid, string>(CurrentRow.Id, CurrentRow.Name);
                View.Close(true);
            }
            else
            {
                ToDatabase = new KeyValuePair<Guid, string>();
            }
        }
    }
}
