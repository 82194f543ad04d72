/*
 * Adds Activate and Deactivate context-menu actions to the database grid and greys some rows.
 * Initialize pairs each action with an execute handler and an update handler. The update handlers
 * enable an action only when the focused row holds the opposite active state and is not the system
 * database. Both actions send BfdCommandSetDatabaseActiveState through the view-updating strategy.
 * Deactivate first asks the user to confirm and may disconnect from the current database. On
 * detail views, a caption is shown when the row is read-only.
 */
namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView {
    using System;
    using Allalio.Bf.Client.Mvc;
    using Allalio.Bf.Client.Mvc.Actions;
    using Allalio.Bf.Client.Mvc.Controllers.DetailView;
    using Allalio.Bf.Client.Mvc.Controllers;
    using Allalio.Bf.Dtl.Commands;
    using Allalio.Bf.Configuration.Database;

    using Ninject.Core;
    using Allalio.Bf.Client.Connection;
    using Allalio.Bf.Client.Mvc.Services;
    using Allalio.Bf.Client.Mvc.Views;
    using Allalio.Bf.Client.Mvc.Views.GridView;
    using Allalio.Bf.Client.Mvc.Views.DetailView;
    using Allalio.Bf.Dtl.BasicTypes;
    using Allalio.Bf.Configuration;
    using Allalio.Components;
    using Allalio.Components.MessageBroker;
    using Allalio.Bf.Dtl;
    using Allalio.Bf.ServerManager.Mvc.Controllers;

    [MvcController]
    internal class BfcDatabaseGridViewAdditionalInfoSupportController : MvcBaseController {


        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Inject]
        public IMvcMessagingService MessagingService { get; set; }

        [Inject]
        public IMvcModuleManager ModuleManager { get; set; }

        /// <summary>
        /// Listed in the grid's context menu under the "General view commands" group, as is
        /// ActionDeactivate.
        /// </summary>
        [Inject, MvcAction("General view commands", "Activate", Flags = MvcActionFlags.ContextMenu)]
        public MvcSimpleAction ActionActivate { get; set; }

        [Inject, MvcAction("General view commands", "Deactivate", Flags = MvcActionFlags.ContextMenu)]
        public MvcSimpleAction ActionDeactivate { get; set; }

        public override void Initialize() {
            base.Initialize();
            // Both actions must be set up here; without it their handlers never run.
            SetupSimpleAction(ActionActivate, DoActionActivateExecute, DoActionActivateUpdate);
            SetupSimpleAction(ActionDeactivate, DoActionDeactivateExecute, DoActionDeactivateUpdate);
        }

        [Subscribe(MvcEventKeys.GridView_RowCellStyle)]
        void DoGridView_RowCellStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e) {
            // Rows that are not IDBfDatabaseGridView objects give null and keep their default
            // look.
            var row = ((IMvcGridView)View).GetDataObject(e.RowHandle) as IDBfDatabaseGridView;
            if (row == null)
                return;
            // Rows newer than the server, or of a database that is not running, are drawn grey.
            if (row.HighestVersion || row.State.ToValue<BfDatabaseOperationState>() == BfDatabaseOperationState.NoOperation) {
                e.Appearance.ForeColor = AllalioColors.GrayedTextColor;
            }
        }

        #region DataRow
        /// <summary>
        /// The grid's focused row, or null when it is not a database grid row. Every caller checks
        /// View.IsGridView first.
        /// </summary>
        IDBfDatabaseGridView DataRow {
            get { return ((IMvcGridView)View).GetFocusedDataObject() as IDBfDatabaseGridView; }
        }
        #endregion DataRow

        #region Model

        void SetActiveFlag(bool flag) {
            // The lambda uses the row captured here and does not read DataRow again.
            var dbInfo = DataRow;
            ViewUpdatingStrategy.Update(
                             () => {
                                     Connection.AddCommand(
                                         new BfdCommandSetDatabaseActiveState(dbInfo.Id, flag));
                             });
        }

        bool CanChangeFrom(BfDatabaseActiveState flag) {
            // True only in a grid view whose focused row has the given ActiveFlag and is not the
            // system database. For example, Deactivate passes Active, so it is enabled for an
            // active, non-system row.
            return View.IsGridView() && DataRow.With<IDBfDatabaseGridView, bool>(i => i.ActiveFlag.ToValue<BfDatabaseActiveState>() == flag && i.Id != BfdDatabases.SystemDatabaseId);
        }

        #endregion Model

        #region ActionDeactivate

        public bool CanActionDeactivate {
            get { return CanChangeFrom(BfDatabaseActiveState.Active); }
        }

        /// <summary>
        /// Enabled is keyed by ThisClassId. The action stays visible on any grid view, even when it
        /// is disabled.
        /// </summary>
        void DoActionDeactivateUpdate(object sender, EventArgs ea) {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionDeactivate);
            ((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, View.IsGridView());
        }

        /// <summary>Makes an inactive database.</summary>
        void DoActionDeactivateExecute(object sender, EventArgs ea) {
            // The check is repeated because the action can be run without a fresh update pass.
            if (!CanActionDeactivate)
                return;

            // If the user declines the warning, nothing changes.
            if (!MessagingService.ShowLocalizedWarningQuery("DatabaseWillBeUnloaded"))
                return;

            var ok = IsAllowDeactivate(DataRow.Id, View);
            if (!ok)
                return;

            SetActiveFlag(false);
        }


        /// <summary>
        /// Returns false only when an actions controller can be found from the owner view and
        /// DisconnectFromDatabase returns false. That call is made only if the database is the
        /// current one, or if dbId is Guid.Empty. Example: while connected to X, deactivating X
        /// must disconnect first, but deactivating Y returns true at once.
        /// </summary>
        public static bool IsAllowDeactivate(Guid dbId, IMvcBaseView view) {
            bool ok = true;
            var actionsController =
                view.OwnerView
                .With(i => ((IBfcServerManagerActionsController)i.FindService<IBfcServerManagerActionsController>()));
            if (actionsController != null) {
                if (actionsController.CurrentDatabaseId == dbId || dbId == Guid.Empty)
                    if (!actionsController.DisconnectFromDatabase()) {
                        ok = false;
                    }
            }
            return ok;
        }

        #endregion ActionDeactivate

        #region ActionActivate

        public bool CanActionActivate {
            get { return CanChangeFrom(BfDatabaseActiveState.NotActive); }
        }

        void DoActionActivateUpdate(object sender, EventArgs ea) {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionActivate);
            ((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, View.IsGridView());
        }

        /// <summary>Makes an active database.</summary>
        void DoActionActivateExecute(object sender, EventArgs ea) {
            // No confirmation is asked for activation, unlike deactivation.
            if (!CanActionActivate)
                return;
            SetActiveFlag(true);
        }
        #endregion ActionActivate

        #region Overrides
        [Subscribe(MvcEventKeys.View_Updated)]
        void DoView_Updated(object sender, EventArgs ea) {
            // The caption logic applies only to detail views. On grid views this handler does
            // nothing.
            if (!View.IsDetailView())
                return;
            IMvcDetailViewCaptionInfo info = View.Template.Services.Service<IMvcDetailViewCaptionInfo>();
            // The caption is visible exactly when the row's ReadOnlyMode is set.
            info.CaptionVisible = (((IMvcDetailView)View).DataRow as BfcBaseDatabaseViewDataObject).With(i => i.ReadOnlyMode);
            if ((((IMvcDetailView)View).DataRow as BfcBaseDatabaseViewDataObject).With(i => i.ReadOnlyMode)) {
                // The text is set only in read-only mode; otherwise the earlier text stays but is
                // hidden.
                info.Caption = GetString("SomeDatabasePropertiesHaveReadOnlyState");
            }
        }
        #endregion Overrides

        /// <summary>
        /// The attach test uses IsViewOf, which is why DoView_Updated checks separately for a
        /// detail view.
        /// </summary>
        class Checker : IChecker {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
                return view.ViewInfo.IsViewOf<IDBfDatabaseGridView>();
            }
        }
    }
}
