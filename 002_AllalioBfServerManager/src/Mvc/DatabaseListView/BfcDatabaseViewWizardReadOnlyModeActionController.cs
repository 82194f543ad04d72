/*
 * Hides and disables every action flagged as a wizard action whenever a database grid view opened
 * in the "DbWizard" context is activated. The nested Checker limits attachment to database grid
 * views. The activation handler walks all actions known to the injected update-actions controller
 * and votes false for both Enabled and Visible.
 */
using System;
using System.Linq;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Database;
using Allalio.Components;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
	[MvcControllerAttribute]
	public class BfcDatabaseViewWizardReadOnlyModeActionController : MvcBaseController
    {
        #region Checker

        class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewGrid<IDBfDatabaseGridView>();
            }
        }

        #endregion

        #region Injectors

        /// <summary>
        /// Gets or sets IMvcUpdateActionsController.
        /// </summary>
        /// <value>The update actions controller.</value>
		[Ninject.Core.Inject]
		public IMvcUpdateActionsController UpdateActionsController { get; set; }

        #endregion

        #region Event handlers

        [Subscribe(MvcEventKeys.ViewActivate)]
        private void DoView_Activate(object sender, EventArgs ea)
        {
			// The same grid view may be shown in other contexts, where wizard actions must stay
			// usable, so only the "DbWizard" context is affected.
			if (View.ContextName != "DbWizard") return;
            UpdateActionsController.AllActions.Where(i => (i.Flags & ActionFlags.Wizard) != 0).ForEach(i =>
            {
                // Votes are keyed by ThisClassId, so this controller's false entries stay separate
                // from other controllers' entries for the same action.
                i.Enabled.SetItemValue(ThisClassId, false);
                i.Visible.SetItemValue(ThisClassId, false);
            });
        }

        #endregion
    }
}
