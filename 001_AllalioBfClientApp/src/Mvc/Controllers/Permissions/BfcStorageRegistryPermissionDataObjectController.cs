/*
 * Reports BfcStorageRegistryPermissionDataObject as the data object type for storage registry
 * permission views, attaching only to views of IDBfPermissionStorageRegistry.
 */
using System;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Permissions2;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Permissions
{
    [MvcController]
    public class BfcStorageRegistryPermissionDataObjectController : MvcBaseController, IMvcDataObjectTypeProvider
    {
        #region Private Classes

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewOf<IDBfPermissionStorageRegistry>();
            }
        }

        #endregion

        #region IMvcDataObjectTypeProvider Members

        public Type BaseDataObjectType
        {
            get
            {
                // The controller supplies only this type and adds no other behavior to the view.
                return typeof(BfcStorageRegistryPermissionDataObject);
            }
        }

        #endregion
    }
}
