/*
 * Supplies BfcBaseDatabaseDetailViewDataObject as the base data object type for database detail
 * views. Its nested Checker attaches the controller only to detail views of
 * IDBfDatabaseDetailView.
 */
using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Database;

namespace Allalio.Bf.ServerManager.Mvc.DatabaseListView
{
    [MvcController]
    class BfcDatabaseDetailViewDataObjectProviderController : MvcBaseController, IMvcDataObjectTypeProvider
    {
        public System.Type BaseDataObjectType
        {
            get
            {
                return typeof(BfcBaseDatabaseDetailViewDataObject);
            }
        }

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewDetail<IDBfDatabaseDetailView>();
            }
        }
    }
}
