/*
 * Adds a "Set shared buffer folder..." action to backup-list grids and database grids. Executing
 * it first reads the current shared backup/restore buffer folder from the server for the view's
 * database. It then shows that path in an input box and, if the user confirms, sends the edited
 * path back with a set command. The action is always enabled, because CanActionSetBufferFolder
 * returns true.
 */
using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Components.Data;
using DevExpress.XtraGrid.Views.Grid;
using Allalio.Components.ServiceProvider;
using Allalio.Components.MessageBroker;
using Allalio.Configuration;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Dtl.Commands;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    [MvcController]
    public class BfcSetupSharedBackupFolderActionController : MvcBaseController
    {
        #region Checker
        class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Attaches to either of the two grid kinds, so the action is shown in both lists.
                return view.ViewInfo.IsViewGrid<IBfcBackupListView>()
                    || view.ViewInfo.IsViewGrid<Allalio.Bf.Configuration.Database.IDBfDatabaseGridView>();
            }

            #endregion
        }
        #endregion

        #region Injections
        [Ninject.Core.Inject]
        public IBfcConnection Connection { get; set; }
        #endregion

        #region Actions
        /// <summary>
        /// The action instance is injected and marked as a single-record command; Initialize
        /// connects its handlers.
        /// </summary>
        [MvcAction("General view commands", "Set shared buffer folder...", Flags = MvcActionFlags.SingleRecordItem)]
        [AllalioImage("Set_shared_folder")]
        [Ninject.Core.Inject]
        public MvcSimpleAction ActionSetBufferFolder { get; set; }
        #endregion

        #region Initialize
        public override void Initialize()
        {
            base.Initialize();

            // Connects the execute and update handlers to the injected action.
            SetupSimpleAction(ActionSetBufferFolder, DoActionSetBufferFolderExecute, DoActionSetBufferFolderUpdate);
        }
        #endregion

        #region Properties
        public bool CanActionSetBufferFolder
        {
            get
            {
                return true;
            }
        }
        #endregion

        /// <summary>
        /// Sets the action's enabled state under this controller's id from
        /// CanActionSetBufferFolder.
        /// </summary>
        private void DoActionSetBufferFolderUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionSetBufferFolder);
        }

        private void DoActionSetBufferFolderExecute(object sender, EventArgs ea)
        {
            if (!CanActionSetBufferFolder)
            {
                return;
            }

            // Starts as null and stays null if the get command's callback does not run; the input
            // box then opens empty.
            string path = null;

            // Sends the command for the database of this view's configuration; the callback casts
            // the response to the folder path.
            Connection.WrapSendCommand(View.ViewInfo.Configuration.DatabaseId(), i => i.AddCommand(new BfdCommandGetBackupRestoreSharedBufferFolder(), r =>
            {
                path = (string)r;
            }));

            // The input box edits path through ref; a false return, such as a cancel, stops before
            // anything is sent.
            if (!MvcInputBoxExtensions.InputBox(Scope.Kernel, View.ViewInfo.Configuration, ref path, "STR_SharedFolder", "SelectSharedFolderForUsingAsBackuprestoreBuffer"))
            {
                return;
            }

            // Stores the edited path on the server for the same database.
            Connection.WrapSendCommand(View.ViewInfo.Configuration.DatabaseId(), i => i.AddCommand(new BfdCommandSetBackupRestoreSharedBufferFolder(path)));
        }
    }
}
