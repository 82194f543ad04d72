/*
 * Keeps a dashboard view's data source from being empty: just before its data updates, one new
 * record is added when the source holds none.
 */
#region Using Directives

using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Dashboard;
using Allalio.Components;
using Allalio.Components.MessageBroker;

#endregion Using Directives

namespace Allalio.Bf.Client.App.Mvc.Controllers.Dashboard
{
    [MvcControllerAttribute(MvcControllerFlags.NotSerializable)]
    class BfcDashboardDataSourceController : MvcBaseDataSourceController
    {
        #region Nested Types

        /// <summary>
        /// Attaches only when the view's info is a dashboard view.
        /// </summary>
        private class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewOf<IDBfDashboardView>();
            }

            #endregion IChecker Members
        }

        #endregion Nested Types

        #region Methods

        #region Handling Events

        [Subscribe(MvcEventKeys.DataUpdating)]
        private void DoView_DataUpdating(object o, EventArgs ea)
        {
            // Once a record exists the count is nonzero, so later updates add nothing more.
            if (DataSource.Count == 0)
            {
                DataSource.AddNew();
            }
        }

        #endregion Handling Events

        #endregion Methods
    }
}
