/*
 * Adds a Database Creation Wizard action, shown as a toolbar icon, to the database grid. Running
 * it resolves the wizard from the controller's scope and shows it. It then asks the injected
 * updating strategy to refresh the view.
 */
namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    using System;
    using Bf.Client.Connection;
    using Bf.Client.Mvc;
    using Bf.Client.Mvc.Actions;
    using Bf.Client.Mvc.Controllers.GridView;
    using Bf.Configuration;
    using Ninject.Core;
    using DatabaseWizard;
    using Bf.Configuration.Database;
    using Components.Data;

    [MvcController]
    public class BfcServerDatabaseWizardActionController : MvcBaseController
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
        public IBfcConnection Connection { get; set; }

        [Inject]
        public IMvcViewUpdatingStrategy ViewUpdatingStrategy { get; set; }
        
        [Inject]
        [AllalioImage("AddAction")]
        [MvcAction("Admin view", "Database Creation Wizard", Flags = MvcActionFlags.ToolbarIcon)]
        public MvcSimpleAction DatabaseWizardAction { get; set; }

        public override void Initialize()
        {
            base.Initialize();
            // Only an execute handler is passed and no update handler, so this controller sets no
            // selection-based enabled state.
            SetupSimpleAction(DatabaseWizardAction, databaseWizard_Execute);
        }

        private void databaseWizard_Execute(object o, EventArgs ea)
        {
            // The wizard is requested from Scope on every run instead of being injected as a
            // property.
            Scope.Get<IBfcDatabaseWizard>().Show();
            // The view is refreshed after Show returns, so databases created in the wizard can
            // appear in the grid.
            ViewUpdatingStrategy.Update(View);
        }
    }
}
