/*
 * Adds a Delete Database action to the database grid, shown as a toolbar icon and bound to the
 * Delete key. The update handler enables the action while rows are selected. On execution the
 * action asks the user to confirm a warning and checks that every selected database may be
 * deactivated. It then queues one delete command per selected key, wrapped in the injected
 * view-updating strategy.
 */
namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    using System;
    using System.Linq;
    using System.Windows.Forms;
    using Bf.Client.Connection;
    using Bf.Client.Mvc;
    using Bf.Client.Mvc.Actions;
    using Bf.Client.Mvc.Controllers.GridView;
    using Bf.Client.Mvc.Services;
    using Bf.Client.Mvc.Views;
    using Bf.Configuration;
    using Bf.Configuration.Database;
    using Bf.Dtl.Commands;
    using Ninject.Core;
    using Components.Data;

    [MvcController]
    public class BfcServerDatabaseDeleteActionController : MvcBaseGridViewController
    {
        #region Checker

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewGrid<IDBfDatabaseGridView>();
            }
        }

        #endregion

        [Inject]
        public IMvcMessagingService MessagingService { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Inject]
        [AllalioImage("DelAction")]
        [MvcAction("General view commands", "Delete Database", ShortCut = Keys.Delete, Flags = MvcActionFlags.ToolbarIcon)]
        public MvcSimpleAction ActionDeleteDatabase { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            SetupSimpleAction(
                ActionDeleteDatabase,
                DoActionDeleteDatabaseExecute, 
                DoActionDeleteDatabaseUpdate
            );
        }

        /// <summary>
        /// This is the single condition shared by the enable-state handler and the execute handler.
        /// </summary>
        public bool CanActionDeleteDatabase
        {
            get { return View.HasSelectedValues(); }
        }

        /// <summary>
        /// Stores this controller's enabled value under its own class id, so the action follows the
        /// current selection.
        /// </summary>
        private void DoActionDeleteDatabaseUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionDeleteDatabase);
        }

        private void DoActionDeleteDatabaseExecute(object sender, EventArgs ea)
        {
            // The selection is checked again at execution time. Declining the localized warning
            // ends the action with nothing deleted.
            if (!CanActionDeleteDatabase || !MessagingService.ShowLocalizedWarningQuery("AllDataForSelectedDatabasesWillBeDelete"))
            {
                return;
            }

            var selectedValues = View.GetSelectedKeyValues<Guid>().ToArray();
            // A single database that may not be deactivated cancels the whole batch, and none of
            // the others is deleted. ToArray captures the keys once for this check.
            if (selectedValues.Any(i => !BfcDatabaseGridViewAdditionalInfoSupportController.IsAllowDeactivate(i, View)))
            {
                return;
            }

            // The keys are read again inside the callback, and each one becomes its own delete
            // command on the connection. With three rows selected, three commands are added.
            ViewUpdatingStrategy.Update(
                () => View.GetSelectedKeyValues<Guid>().ForEach(
                    i => Connection.AddCommand(new BfdCommandDatabaseDelete(i))
                )
            );
        }
    }
}
