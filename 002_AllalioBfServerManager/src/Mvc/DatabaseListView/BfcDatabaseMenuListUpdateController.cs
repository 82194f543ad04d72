/*
 * Turns the database grid's data-source update event into a request for a fresh database list. The
 * request goes to the actions controller obtained from the owning view.
 */
namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    using System;
    using Bf.Client.Mvc;
    using Bf.Configuration;
    using Bf.Configuration.Database;
    using Components.MessageBroker;
    using Controllers;

    [MvcController]
    public class BfcDatabaseMenuListUpdateController : MvcBaseController
    {
        #region Checker

        /// <summary>
        /// Accepts only views whose grid is the database grid view.
        /// </summary>
        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewGrid<IDBfDatabaseGridView>();
            }
        }

        #endregion

        [Subscribe(MvcEventKeys.UpdateDataSource)]
        private void DoViewDataRefreshingController_UpdateDataSource(object sender, EventArgs ea)
        {
            // A view without an owner has no actions controller to ask, so the refresh request is
            // dropped without any error.
            if (View.OwnerView == null)
            {
                return;
            }

            View.OwnerView.GetService<IBfcServerManagerActionsController>()
                .RequestUpdatingDatabaseList();
        }
    }
}
