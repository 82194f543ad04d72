/*
 * Adds a grid action that, for the focused database row, loads a client module at run time and
 * calls its import entry point through reflection. Initialize ties the action to an update
 * handler, which enables it through CanActionImportCfFromTm, and to an execute handler. The
 * execute handler checks the same condition again and asks whether the database may be
 * deactivated. It then loads the module, applies the configuration strings once per controller
 * instance, calls Run with the row Id and this controller, and refreshes the view. The nested
 * Checker attaches the controller only to grids of IDBfDatabaseGridView rows.
 */
using System;
using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Database;
using Allalio.Bf.Configuration.Views.AdminView;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.ModuleSupport;
using Allalio.Configuration;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    [MvcController]
    class BfcImportTmCfActionController : MvcBaseGridViewController
    {
        /// <summary>
        /// Set the first time an import gets past loading the module, so later runs on the same
        /// controller skip the configuration update. It stays false when loading fails.
        /// </summary>
        bool stringsLoaded;

        [Inject]
        public IMvcMessagingService MessagingService { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }

        [Inject]
        public IBfcConnection Connection { get; set; }

        [Inject,
         MvcAction("General view commands", "Import data from VIP Task Manager database")]
        public MvcSimpleAction ActionImportCfFromTm { get; set; }

        public override void Initialize()
        {
            base.Initialize();

            // Links the injected action to the two handlers below: the update handler decides
            // whether it is enabled, and the execute handler performs the import.
            SetupSimpleAction(ActionImportCfFromTm, DoActionImportCfFromTmExecute, DoActionImportCfFromTmUpdate);
        }

        ICfgAdminView ViewInfo { get { return (ICfgAdminView)View.ViewInfo; } }

        private IDBfDatabaseGridView CurrentDatabaseRow
        {
            // Gives null when the focused object is not an IDBfDatabaseGridView. The hard cast
            // throws InvalidCastException if the view does not implement IMvcViewFocuseSupport.
            get { return ((IMvcViewFocuseSupport)View).GetFocusedDataObject() as IDBfDatabaseGridView; }
        }

        public bool CanActionImportCfFromTm
        {
            // True only for a row whose state converts to Idle and whose solution flags include
            // Mb. With is applied to the focused row, which may be null.
            get { return CurrentDatabaseRow.With(i => i.State.ToValue<BfDatabaseOperationState>() == BfDatabaseOperationState.Idle
                                                   && i.Solutions.ToValue<BfDatabaseSolutionFlags>().AnyOfFlags(BfDatabaseSolutionFlags.Mb));
            }
        }

        private void DoActionImportCfFromTmUpdate(object sender, EventArgs ea)
        {
            ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, CanActionImportCfFromTm);
        }

        private void DoActionImportCfFromTmExecute(object sender, EventArgs ea)
        {
            // Checked again because the focused row or its state may have changed since the last
            // update pass.
            if (!CanActionImportCfFromTm)
                return;

            // Stops when the view does not allow the focused database to be deactivated.
            if (!BfcDatabaseGridViewAdditionalInfoSupportController.IsAllowDeactivate(CurrentDatabaseRow.Id, View))
                return;

            // Takes the first module whose assembly name matches exactly. FirstOrDefault gives
            // null when none matches, and With then decides whether LoadModule runs.
            var moduleAss = AllalioModuleTools.FindModules().FirstOrDefault(i => i.AssemblyName == "Allalio.Tm.Client")
                                                        .With(i => AllalioModuleTools.LoadModule(i));
            if (moduleAss == null)
            {
                Logger.Error("Cant load module Allalio.Tm.Client.");
                return;
            }

            if (!stringsLoaded)
            {
                // Runs after the module has loaded and before its entry point is invoked.
                AllalioAppKernel.Kernel.UpdateConfiguration<AllalioConfigurationStringItemUpdater>(Configuration);
                stringsLoaded = true;
            }

            // The second argument false makes GetType return null instead of throwing. A missing
            // type or Run method ends the action without a log entry.
            var entryPoint = moduleAss.GetType("Allalio.Tm.Client.ImportFromTM.TmImportFromTmEnterPoint", false);
            if (entryPoint == null)
                return;

            var runMethod = entryPoint.GetMethod("Run");
            if (runMethod == null)
                return;

            // Requires a public parameterless constructor on the entry type.
            var handler = Activator.CreateInstance(entryPoint);

            // Exceptions thrown inside Run arrive wrapped in a TargetInvocationException and skip
            // the view update below.
            runMethod.Invoke(handler, new object[] { CurrentDatabaseRow.Id, this });

            ViewUpdatingStrategy.Update();
        }

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return CfgCustomObjectViewConfigurationExtensions.IsViewGrid<IDBfDatabaseGridView>(view.ViewInfo);
            }
        }
    }
}
