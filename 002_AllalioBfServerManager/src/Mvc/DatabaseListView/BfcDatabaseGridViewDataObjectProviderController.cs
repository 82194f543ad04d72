/*
 * Tells the MVC framework which base class to use for data objects of database grid views. The
 * Checker attaches it only to grids of IDBfDatabaseGridView, and BaseDataObjectType reports
 * BfcBaseDatabaseViewDataObject. It holds no state and handles no events.
 */
using System;
using DevExpress.XtraGrid.Views.Base;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Views.GridView;
using Allalio.Bf.Configuration.Database;
using Allalio.Components.MessageBroker;
using Allalio.Components.Data;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Dtl.Commands;
using Allalio.Configuration;
using Allalio.Bf.Client.Mvc.Communicating.Commands;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    [MvcController]
    class BfcDatabaseGridViewDataObjectProviderController : MvcBaseController, IMvcDataObjectTypeProvider
    {
        #region Checker
        class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewGrid<IDBfDatabaseGridView>();
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// Reports the fixed base type for this view's data objects.
        /// </summary>
        public Type BaseDataObjectType
        {
            get
            {
                return typeof(BfcBaseDatabaseViewDataObject);
            }
        }
    }
}
