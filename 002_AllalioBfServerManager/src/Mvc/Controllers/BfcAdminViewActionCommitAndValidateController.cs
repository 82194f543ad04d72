/*
 * Adds Commit and Validate actions to admin views and keeps the object-data and views-data edit
 * configurations from losing unsaved changes. Before a window closes, the mode switches or the
 * server or database disconnects, it consults the right-hand detail view and may ask the user to
 * confirm. A commit runs in this order: the detail view is checked, the user picks a button, both
 * configurations are validated locally, an optional backup command is sent, then the commit
 * command is sent and the configurations are reloaded. Validation results from local checks or
 * from the server go to the optional validation results view. A connect routine also signs in to a
 * local server, moves the configurations onto a database and rebuilds the tree.
 */
#undef LOG_MVC_METHODS
#define LOG_MVC_METHODS
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using Ninject.Core;
using Allalio.Bf.Client;
using Allalio.Bf.Client.AdminView;
using Allalio.Bf.Client.AdminView.Configuration;
using Allalio.Bf.Client.AdminView.Controllers;
using Allalio.Bf.Client.AdminView.Controllers.Actions;
using Allalio.Bf.Client.AdminView.Controllers.AdminView;
using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.AdminView.Controllers.ValidationResultsView;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Actions.Pools;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.TreeView;
using Allalio.Bf.Configuration.Views.AdminView;
using Allalio.Bf.Configuration.ValidationResultsView;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Bf.ServerManager.Configuration;
using Allalio.Bf.ServerManager.Mvc.Controllers;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using Allalio.Components.MessageDialog;
using Allalio.Components.ServiceProvider;
using Allalio.Configuration;
using Allalio.Configuration.Validation;
using Allalio.Dtl;
using Allalio.Bf.Client.Mvc.Templates;

namespace Allalio.Bf.ServerManager.Mvc.Controllers {
    [MvcController]
    public class BfcAdminViewActionCommitAndValidateController : MvcBaseController {
        /// <summary>
        /// Lets the controller attach only to views whose ViewInfo reports an admin view.
        /// </summary>
        private class Checker : IChecker {
            #region IChecker Members
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template) {
                return view.ViewInfo.IsAdminView();
            }
            #endregion
        }

        [Inject]
        public IBfcSystemDatabaseClientViewsConfiguration SystemDatabaseClientViewsConfiguration { get; set;}
        [Inject]
        public IBfcDatabaseClientViewsConfiguration DatabaseClientViewsConfiguration { get; set; }
        [Inject]
        public IBfcObjectDataEditDatabaseConfiguration ObjectDataEditDatabaseConfiguration { get; set;}
        [Inject]
        public IBfcViewsDataEditDatabaseConfiguration ViewsDataEditDatabaseConfiguration { get; set; }
        [Inject]
        public IBfcServerManagerConfiguration ServerManagerConfiguration { get; set; }
        [Inject]
        public IBfcConnection Connection { get; set; }
        [Inject]
        public IMvcMessagingService MessagingService { get; set; }
        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }
        [Inject]
        public IBfcAdminRightViewSwitcher RightViewSwitcher { get; set; }
        [Inject]
        public IMvcViewCreatingStrategy ViewCreatingStrategy { get; set; }
        /// <summary>
        /// Marked Optional, so this may be left unset; ShowValidateResultView reaches it only
        /// through With.
        /// </summary>
        [Inject, Optional]
        public IMvcAdditionalViewService AdditionalViewService { get; set; }
        [Inject]
        public IBfcServerManagerActionsController ServerManagerActions { get; set; }

        /// <summary>
        /// Both actions are injected, then wired to their Execute and Update handlers in
        /// Initialize.
        /// </summary>
        [Inject]
        [MvcAction("Admin view", "Commit")]
        public MvcSimpleAction ActionCommit { get; set; }
        [Inject]
        [MvcAction("Admin view", "Validate")]
        public MvcSimpleAction ActionValidate { get; set; }
        /// <summary>
        /// Starts at the default DateTimeOffset, which is DateTimeOffset.MinValue, so the first
        /// read of AdminConfigurationModified always recomputes.
        /// </summary>
        private DateTimeOffset lastModifiedChecked;
        private bool adminConfigurationModified;

        public override void Initialize() {
            base.Initialize();

            SetupSimpleAction(ActionCommit, actionCommit_Execute, actionCommit_Update);
            SetupSimpleAction(ActionValidate, actionValidate_Execute, actionValidate_Update);
        }

        /// <summary>
        /// The action Update handlers read this on every refresh, so the result is cached for 300
        /// ms. Reads at 0, 100 and 250 ms all reuse the value computed at 0; a read at 350 ms
        /// recomputes and restarts the window. The value can therefore lag the real state by up to
        /// 300 ms.
        /// </summary>
        protected bool AdminConfigurationModified {
            get {
                if (DateTimeOffset.Now - lastModifiedChecked > TimeSpan.FromMilliseconds(300)) {                    
                    // Because && binds tighter than ||, a configuration counts as modified only
                    // when it is initialized and its root is modified.
                    adminConfigurationModified =
                        ObjectDataEditDatabaseConfiguration.IsInitialized &&
                            ObjectDataEditDatabaseConfiguration.Root.IsModified ||
                        ViewsDataEditDatabaseConfiguration.IsInitialized &&
                            ViewsDataEditDatabaseConfiguration.Root.IsModified;
                    lastModifiedChecked = DateTimeOffset.Now;
                }
                return adminConfigurationModified;
            }
        }

        /// <summary>
        /// Visible when there are changes or the view is a ribbon; enabled only when there are
        /// changes, so a ribbon shows the button greyed out.
        /// </summary>
        private void actionCommit_Update(object sender, EventArgs e) {
            ((MvcSimpleAction) sender).Visible.SetItemValue(ThisClassId, AdminConfigurationModified || View.IsRibbon());
            ((MvcSimpleAction) sender).Enabled.SetItemValue(ThisClassId, AdminConfigurationModified);
        }

        private void actionCommit_Execute(object sender, EventArgs e) {
            Commit("CommitConfirmation");
        }

        /// <summary>
        /// Validate stops if the detail view refuses to give up its unsaved data, or if nothing is
        /// modified. Otherwise it validates and asks for a notification when no errors are found.
        /// </summary>
        private void actionValidate_Execute(object sender, EventArgs e) {
            if (ResetUnsavedDetailViewData()) {
                return;
            }
            if (!HasConfigurationsChangings) {
                return;
            }
            ValidateAdminConfiguration(true);
        }

        private void actionValidate_Update(object sender, EventArgs e) {
            ((MvcSimpleAction)sender).Visible.SetItemValue(ThisClassId, AdminConfigurationModified || View.IsRibbon());
            ((MvcSimpleAction)sender).Enabled.SetItemValue(ThisClassId, AdminConfigurationModified);
        }

        /// <summary>
        /// Holds the same expression as AdminConfigurationModified but without the cache, so commit
        /// and close decisions see the current state.
        /// </summary>
        private bool HasConfigurationsChangings {
            get {
                return
                    ObjectDataEditDatabaseConfiguration.IsInitialized &&
                        ObjectDataEditDatabaseConfiguration.Root.IsModified ||
                    ViewsDataEditDatabaseConfiguration.IsInitialized &&
                        ViewsDataEditDatabaseConfiguration.Root.IsModified;
            }
        }

        /// <summary>
        /// When nothing is modified, AllowClose is left as other handlers set it. Otherwise the
        /// window closes only if the user confirms.
        /// </summary>
        [Subscribe(MvcEventKeys.WindowClosing)]
        private void Template_WindowClosing(object sender, MvcWindowClosingEventArgs e) {
            if (!HasConfigurationsChangings) {
                return;
            }
            e.AllowClose = MessagingService.ShowLocalizedConfirmation("ExitCommitConfirmation");
        }

        [Subscribe(BfcAdminEventKeys.SavingConfigurationChanges)]
        private void DoSavingConfigurationChanges(object sender, CancelEventArgs ea) {
            // Switching mode is cancelled unless there were no changes or they were committed or discarded.
            ea.Cancel = !Commit("CommitConfirmationOnModeSwitch", true);
        }

        /// <summary>
        /// Shows the commit confirmation and, on success, sends the changes to the server. Returns
        /// true when nothing was modified or the changes were committed or discarded; false when
        /// the user cancelled, detail view data blocked it, validation failed or the commit
        /// threw.
        /// </summary>
        private bool Commit(string confirmationMessageKey, bool addDiscardOption = false) {
            // True means the detail view kept its unsaved data, so the commit is abandoned before
            // any dialog appears.
            if (ResetUnsavedDetailViewData()) {
                return false;
            }
            if (!HasConfigurationsChangings) {
                return true;
            }

            // Cancel is always the last button, so its index is buttons.Length - 1. That is 3 when
            // Discard is offered and 2 when it is not.
            string[] buttons = addDiscardOption
                ? new[] {GetString("Continue"), GetString("BackupContinue"), GetString("DiscardContinue"), GetString("Cancel")}
                : new[] {GetString("Continue"), GetString("BackupContinue"), GetString("Cancel")};

            // Index 0 (Continue) is the default button and the last index is the cancel result.
            var resultIndex = MessagingService.ShowMessage(GetString(confirmationMessageKey), 0, buttons.Length - 1, buttons, AllalioMessageBoxSymbol.Question);
            if (resultIndex == buttons.Length - 1) {
                return false;
            }
            // Index 2 means Discard only in the four-button layout. In the three-button layout,
            // index 2 is Cancel and was already handled above. Discarding reloads the
            // configurations and counts as success.
            if (addDiscardOption && resultIndex == 2) {
                ReloadConfigurations();
                return true;
            }
            // Continue and BackupContinue validate both configurations locally before anything is
            // sent to the server.
            if (resultIndex == 0 || resultIndex == 1) {
                if (!ValidateAdminConfiguration(false)) {
                    return false;
                }
            }

            // A separate send that carries a database backup command only when BackupContinue
            // (index 1) was chosen. For Continue, the callback adds no command.
            Connection.WrapSendCommand(Guid.Empty, ctx => {
                if (resultIndex == 1) {
                    ctx.AddCommand(new BfdCommandDatabaseBackup(DatabaseClientViewsConfiguration.CurrentDatabaseId, GetString("BeforeApply"), GetString("AutomaticBackupBeforeApplyingDatabaseConfigurationChanges")));
                }
            }, true);
            try {
                CommitInternal();
            } catch (Exception error) {
                // OutOfMemoryException is rethrown. Every other exception is reported or ignored
                // and turned into a false result.
                if (error is OutOfMemoryException) {
                    throw;
                }
                // CommitInternal has already put these validation items into the results view
                // before rethrowing, so no dialog is shown.
                if (error is BfdConfigurationInvalidException) {
                    // вывели информацию на вкладке
                    // no op
                } else {
                    // Exceptions from the Allalio hierarchy are shown as they are. Any other
                    // exception is logged and shown through a localized message that includes its
                    // text.
                    if (error is IAllalioException) {
                        MessagingService.ShowError(error);
                    } else {
                        Logger.Debug(error, "Error commit changes to server");
                        MessagingService.ShowLocalizedError("ErrorCommitChangesToServer", error.Message);
                    }
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps a cancellation set by an earlier handler. Otherwise the disconnect is cancelled
        /// only when the detail view keeps its unsaved data.
        /// </summary>
        [Subscribe(BfServerManagerEvents.ServerDisconnecting)]
        private void DoServerDisconnecting(object sender, CancelEventArgs ea) {
            if (ea.Cancel) {
                return;
            }
            ea.Cancel = ResetUnsavedDetailViewData();
        }

        /// <summary>
        /// Follows the same rule as DoServerDisconnecting, but for a database disconnect.
        /// </summary>
        [Subscribe(BfServerManagerEvents.DatabaseDisconnecting)]
        private void DoDatabaseDisconnecting(object sender, CancelEventArgs ea) {
            if (ea.Cancel) {
                return;
            }
            ea.Cancel = ResetUnsavedDetailViewData();
        }

        /// <summary>
        /// Returns true only when the detail view's CheckForUnsavedData returns false, meaning the
        /// caller must stop. In every other case it discards modified detail data, saves view
        /// settings and layout, and returns false.
        /// </summary>
        private bool ResetUnsavedDetailViewData() {
            // может еще не инициализирована
            if (RightViewSwitcher.RightView == null) {
                // If no right view exists yet, nothing is saved and nothing blocks the caller.
                return false;
            }

            var detailViewActionsController = RightViewSwitcher.RightView.FindService<IBfcAdminDetailViewActionsController>();
            // подпорка
            if (detailViewActionsController != null) {
                // A false result from CheckForUnsavedData blocks the operation, and the pending
                // detail data is left untouched.
                if (!detailViewActionsController.CheckForUnsavedData()) {
                    return true;
                }
                // Detail edits still marked modified after the check are reset, so they are not
                // carried into the commit or the switch.
                if (detailViewActionsController.Modified) {
                    detailViewActionsController.Reset();
                }
            }
            ViewCreatingStrategy.SaveCachedViewSettings();
            // In layout edit mode the full view settings are saved. Otherwise only the
            // object-properties and view-editing kinds save their control layout.
            if (RightViewSwitcher.RightView.IsInLayoutEditMode()) {
                RightViewSwitcher.RightView.SaveSettings();
            } else if (BfcAdminViewNodesKind.ObjectProperties.Equals(RightViewSwitcher.Kind) || BfcAdminViewNodesKind.ViewEditing.Equals(RightViewSwitcher.Kind)) {
                RightViewSwitcher.RightView.SaveControlLayout();
            }
            return false;
        }

        /// <summary>
        /// &amp;&amp; short-circuits, so the views configuration is not validated when the object
        /// configuration already has errors. The results view then shows only the first failing
        /// result.
        /// </summary>
        private bool ValidateAdminConfiguration(bool showMessageBoxWhenNoErrors) {
            return ValidateAdminConfiguration(ObjectDataEditDatabaseConfiguration, showMessageBoxWhenNoErrors) &&
                ValidateAdminConfiguration(ViewsDataEditDatabaseConfiguration, showMessageBoxWhenNoErrors);
        }

        /// <summary>
        /// An unmodified configuration passes without touching the results view.
        /// </summary>
        private bool ValidateAdminConfiguration(IBfcBaseDataEditDatabaseConfiguration configuration, bool showMessageBoxWhenNoErrors) {
            if (!configuration.Root.IsModified) {
                return true;
            }
            var validateResult = configuration.Validate(4);
            // Results are pushed to the results view even when they contain no errors, which
            // replaces any earlier content.
            ShowValidateResultView(validateResult, showMessageBoxWhenNoErrors);
            return !validateResult.HasError;
        }

        /// <summary>
        /// Accepts either a AllalioValidationResult from local validation or a
        /// BfdConfigurationValidateItem array from the server; any other type leaves
        /// errorOrWarningContain false.
        /// </summary>
        private void ShowValidateResultView(object validateResult, bool showMessageBoxWhenNoErrors) {
            // Stays false unless one of the two recognised result types carries an error or
            // warning. Server items of kind Info alone do not count.
            var errorOrWarningContain = false;
            (validateResult as AllalioValidationResult).With(i => errorOrWarningContain = i.HasError || i.HasWarning);
            (validateResult as BfdConfigurationValidateItem[]).With(i => errorOrWarningContain = i.Any(p => p.Kind != AllalioValidationResultKind.Info));
            var viewItem =
                AdditionalViewService.With(
                    i => i.FindView<IBfcValidationResultsView>());
            if (viewItem != null) {
                if (viewItem.View != null) {
                    // The new result is assigned to the results view's input parameters inside the
                    // updating strategy.
                    ViewUpdatingStrategy.Update(viewItem.View, () => viewItem.View.GetService<IBfcValidationResultsViewInputParameters>().ValidationResult = validateResult);
                    // The results panel is shown only for errors or warnings. A clean result hides
                    // it, and only the Validate action asks for the confirmation message.
                    viewItem.AdditionalViewVisible = errorOrWarningContain;
                    if (!viewItem.AdditionalViewVisible) {
                        if (showMessageBoxWhenNoErrors) {
                            MessagingService.ShowLocalizedNotification("ValidationCompleteThereAreNorErrorsHaveBeenFound");
                        }
                    }
                }
            }
        }

        private void CommitInternal() {
            // The view layout version is increased before the views data is gathered, so the
            // increase goes to the server as part of the commit.
            BfcConfigurationHelper.IncrementViewLayoutVersion(ViewsDataEditDatabaseConfiguration);
            var objectConfigurationData = ObjectDataEditDatabaseConfiguration.GetConfigurationData(true);
            var viewsConfigurationData = ViewsDataEditDatabaseConfiguration.GetConfigurationData(true);
            try {
                object result = null;
                // The command callback stores the server response in result. A non-null response
                // is treated as validation output and shown in the results view.
                Connection.WrapSendCommand(Guid.Empty, ctx =>
                    ctx.AddCommand(
                        new BfdCommandCommitConfiguration(
                            DatabaseClientViewsConfiguration.CurrentDatabaseId,
                            objectConfigurationData,
                            viewsConfigurationData), i => result = i), false);
                if (result != null) {
                    ShowValidateResultView(result, false);
                }
            } catch (BfdConfigurationInvalidException error) {
                // вывели информацию на вкладке
                ShowValidateResultView(error.Items, false);
                // Rethrown after the items are shown, so Commit recognises the exception type,
                // skips the error dialog and returns false.
                throw;
            }

            // Runs only after a successful send. Both edit configurations and the client views
            // configuration are reloaded inside one view update.
            ViewUpdatingStrategy.Update(View, () => {
                ReloadConfigurations();
                DatabaseClientViewsConfiguration.Reload();
            });
        }

        /// <summary>
        /// Used by both the discard path and the path after a commit. Only the views configuration
        /// also gets ResetModified.
        /// </summary>
        private void ReloadConfigurations() {
            ObjectDataEditDatabaseConfiguration.Reload();
            ViewsDataEditDatabaseConfiguration.Reload();
            ViewsDataEditDatabaseConfiguration.ResetModified();
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty temporary file and returns its path. The
        /// configuration's store path and file name are pointed at that file before SaveDifference
        /// writes to it.
        /// </summary>
        private static void SaveTempDiff(IAllalioConfiguration configuration) {
            var destName = Path.GetTempFileName();
            configuration.StorePath = Path.GetDirectoryName(destName);
            configuration.FileName = Path.GetFileName(destName);
            configuration.SaveDifference();
        }

        /// <summary>
        /// Enabled only while there is no connection.
        /// </summary>
        private void actionComplexConnect_Update(object sender, EventArgs e) {
            ((MvcSimpleAction)sender).Enabled.SetItemValue(ThisClassId, !Connection.Connected);
        }

        /// <summary>
        /// First signs in to the system database so that the system-level views can load. Then it
        /// moves the data configurations onto the target database and signs in again there.
        /// </summary>
        private void actionComplexConnect_Execute(object sender, EventArgs e) {
            const string hostName = "localhost";
            var port = ServerManagerConfiguration.ConnectionSettings().Port;
            Connection.Connect(hostName, port, ServerManagerConfiguration.ConnectionSettings().ServerClassName);
            Connection.UserAuthentication(BfdDatabases.SystemDatabaseId, "admin", "admin");

            var databaseConfigurableManagers = new IBfcBaseDatabaseConfiguration[] { ObjectDataEditDatabaseConfiguration, ViewsDataEditDatabaseConfiguration, DatabaseClientViewsConfiguration };
            // All database configurations are cleared to Guid.Empty before they are given the
            // system or target id.
            databaseConfigurableManagers.ForEach(i => i.CurrentDatabaseId = Guid.Empty);
            // Clearing to Guid.Empty first means the system database id is always assigned as a
            // change from Empty, even if it was already set.
            SystemDatabaseClientViewsConfiguration.CurrentDatabaseId = Guid.Empty;
            SystemDatabaseClientViewsConfiguration.CurrentDatabaseId = BfdDatabases.SystemDatabaseId;
            // Stores the port in the host history entry for the local host.
            ServerManagerConfiguration.ServerManagerSettings.HostHistory().GetChild<ICfgHostHistoryItem>(false, hostName).Port = port;
            UpdateView();
            // The configurations loaded for the system database are unloaded before they are
            // repointed at the target database.
            databaseConfigurableManagers.ForEach(i => i.Unload());
            var databaseId = GetDatabaseIdForComplexConnect();
            Connection.UserAuthentication(databaseId, "admin", "admin");
            databaseConfigurableManagers.ForEach(i => i.CurrentDatabaseId = databaseId);
            UpdateView();
            ExpandNode(BfcAdminViewServerManagerNodesKind.ServerManagerProperties);
            ExpandNode(BfcAdminViewServerManagerNodesKind.DatabaseProperties);
        }

        /// <summary>
        /// Returns the built-in Guid unless the fixed file exists and its first line parses as a
        /// Guid. A FormatException or OverflowException keeps the built-in value.
        /// </summary>
        private static Guid GetDatabaseIdForComplexConnect() {
            var result = new Guid("{EC5A34C2-7062-4BE7-ADE9-C15ACEFCDBB8}");
            if (File.Exists(@"c:\temp\complexconnectdb")) {
                var text = File.ReadAllLines(@"c:\temp\complexconnectdb").FirstOrDefault();
                try {
                    result = new Guid(text);
                } catch (FormatException) {
                } catch (OverflowException) {
                }
            }
            return result;
        }

        /// <summary>
        /// Casts View to IMvcTreeView, so this throws InvalidCastException when the view is not a
        /// tree view.
        /// </summary>
        private void ExpandNode(BfcAdminViewServerManagerNodesKind nodesKind) {
            ((IMvcTreeView)View).GetNodeByKey(nodesKind).With(i => i.Expanded = true);
        }

        /// <summary>
        /// ManualFocusChanged stays true while the view refreshes and the right view is switched
        /// for the focused node. The finally block clears it even when an exception occurs.
        /// </summary>
        private void UpdateView() {
            RightViewSwitcher.ManualFocusChanged = true;
            try {
                // Updates the "Not connected" text item using the current connection state.
                View.Template.Services.Service<IMvcUnderControlTextService>().SetControlVisibleItem("con_to_server", Connection.Connected, text: "<size=16>Not connected</size>");
                ViewUpdatingStrategy.Update(View);
                RightViewSwitcher.DoSwitchRightViewForFocusedItem();
            } finally {
                RightViewSwitcher.ManualFocusChanged = false;
            }
        }
    }
}
