/*
 * A configuration updater registered as "DefaultBarManagerLayoutUpdater" with 100 as its second
 * argument. It builds two bar layouts. The first is for the main form: an empty main menu, a
 * status bar, an "Actions" toolbar and a general popup menu for the database list. The second is
 * for the backup list grid view: a toolbar and a popup menu. Each group names a controller type
 * and picks that controller's actions with lambdas.
 */
using Allalio.Bf.Configuration.Controllers;
using Allalio.Bf.Configuration.DefaultBarLayout;
using Allalio.Bf.Server;
using Allalio.Components;
using Allalio.Configuration;
using Ninject.Core;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Client.Mvc.DefaultBarLayout;
using Allalio.Bf.Client.Mvc.Controllers.LayoutSupport2;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Configuration.DefaultBarLayout;
using Allalio.Bf.Client.Configuration.Controllers;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.ServerManager.Mvc.DatabaseListView;
using Allalio.Bf.ServerManager.Mvc.MailSettingsView.Events;

namespace Allalio.Bf.ServerManager.Mvc.Controllers
{
    [BfDatabaseIdSystem]
    [AllalioConfigurationUpdater("DefaultBarManagerLayoutUpdater", 100)]
    public class BfcServerManagerDefaultBarManagerLayoutUpdater : IAllalioConfigurationUpdater
    {   
        public void UpdateConfiguration(IAllalioConfiguration configuration)
        {
            // The main menu lambda adds nothing, so the form's main menu is declared with no
            // actions.
            configuration.BarManagerBuilder(BfcDefaultBarManagerLayoutKind.Form)
                .MainMenu(mi =>
                {
                })
                .StatusBar(i =>
                {
                    // The status bar shows the connection info text, the wait presenter's marquee
                    // bar, progress bar and wait text, and the skin chooser. The skin chooser uses
                    // the overload without the leading bool.
                    i.AddActions<BfcMainFormTitleController>(true
                        , c => c.ActionConnectionInfoText
                        )
                    .AddActions<MvcWaitPresenterRxController>(true
                        , c => c.ActionMarqueeProgressBar
                        , c => c.ActionProgressBar
                        , c => c.ActionWaitText
                        )
                    .AddActions<MvcSkinChoiceController>(
                        c => c.ActionSkins
                        );
                })
                .Toolbar("Actions", tb =>
                {
                    // The first three groups use the two-controller overload. Each pairs
                    // MvcViewDataRefreshingActionController.ActionRefresh with one action of a
                    // second controller (wizard, edit properties, delete) and passes false. The
                    // single-controller groups below pass true.
                    tb.AddActions<MvcViewDataRefreshingActionController, BfcServerDatabaseWizardActionController>(c => c.ActionRefresh, false
                            , c => c.DatabaseWizardAction)

                    .AddActions<MvcViewDataRefreshingActionController, BfcDatabaseListActionsController>(c => c.ActionRefresh, false
                            , c => c.ActionEditDatabaseProperties)

                    .AddActions<MvcViewDataRefreshingActionController, BfcServerDatabaseDeleteActionController>(c => c.ActionRefresh, false
                            , c => c.ActionDeleteDatabase)

                    .AddActions<BfcDatabaseListActionsController>(true
                            , c => c.ActionBackup
                            , c => c.ActionRestore
                            , c => c.ActionUpdateDatabase
                            )

                    .AddActions<BfcSetupSharedBackupFolderActionController>(true, i => i.ActionSetBufferFolder)

                    .AddActions<BfcDatabaseListActionsController>(true, c => c.ActionMigrationToAnotherDatabase, c => c.ActionCopyConfigToDatabase);
                })
                .PopupMenu("GeneralPopupMenu", pm =>
                {
                    // The popup menu repeats most toolbar database actions through
                    // single-controller overloads, with refresh left out and delete passing false.
                    // It adds copy-to-clipboard, activate and deactivate, and the import action,
                    // none of which are on the toolbar.
                    pm.AddActions<BfcMailServiceEventsViewActionController>(true
                                , c => c.ActionCopyToClipboard
                                )
                    .AddActions<BfcDatabaseListActionsController>(true
                            , c => c.ActionBackup
                            , c => c.ActionRestore
                            , c => c.ActionUpdateDatabase
                            )

                    .AddActions<BfcDatabaseListActionsController>(true, v => v.ActionEditDatabaseProperties)

                    .AddActions<BfcServerDatabaseDeleteActionController>(false, v => v.ActionDeleteDatabase)

                    .AddActions<BfcDatabaseListActionsController>(true, c => c.ActionMigrationToAnotherDatabase, c => c.ActionCopyConfigToDatabase)

                    .AddActions<BfcDatabaseGridViewAdditionalInfoSupportController>(true, i => i.ActionActivate, i => i.ActionDeactivate)

                    .AddActions<BfcImportTmCfActionController>(true, c => c.ActionImportCfFromTm);
                });

            // The second builder targets the backup list view as a grid. Delete uses the overload
            // without the bool, while download and upload pass true.
            configuration.BarManagerBuilder<IBfcBackupListView>(BfViewKind.Grid)
                .Toolbar("Actions", tb =>
                {
                    tb.AddActions<BfcBackupListActionController>(
                        c => c.ActionBackupDelete
                        )
                    .AddActions<BfcBackupListActionController>(true
                        , c => c.ActionBackupDownload
                        , c => c.ActionBackupUpload)
                    .AddActions<BfcSetupSharedBackupFolderActionController>(true, i => i.ActionSetBufferFolder)
                    ;

                })
                .PopupMenu("GeneralPopupMenu", pm =>
                {
                    // The popup mirrors the toolbar's backup actions but leaves out the shared
                    // backup folder action.
                    pm.AddActions<BfcBackupListActionController>(
                        i => i.ActionBackupDelete)
                    .AddActions<BfcBackupListActionController>(true
                        , i => i.ActionBackupDownload
                        , i => i.ActionBackupUpload);
                }
                );
        }
    }
}
