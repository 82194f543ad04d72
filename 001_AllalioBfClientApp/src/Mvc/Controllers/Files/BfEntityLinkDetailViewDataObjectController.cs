/*
 * Tells the MVC framework which data object class serves detail views of IDBfEntityLinkDetailView.
 * Its Checker limits attachment to those views, and BaseDataObjectType names
 * BfEntityLinkDetailViewDataObject, whose entity and hyperlink logic drives the view.
 */
using System;

using Allalio.Bf.Client.Actions;
using Allalio.Bf.Dtl;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Client.Mvc;
using Allalio.Components.Data;
using PostSharp.Extensibility;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Components.Data.Parameters;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Files
{
    [MvcController]
    public class BfEntityLinkDetailViewDataObjectController : MvcBaseController, IMvcDataObjectTypeProvider
    {
        class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewOf<IDBfEntityLinkDetailView>();
            }

            #endregion
        }

        #region IMvcDataObjectTypeProvider Members

        /// <summary>
        /// Returns the concrete type, whose protected constructors are left to the framework to
        /// invoke.
        /// </summary>
        public Type BaseDataObjectType { get { return typeof(BfEntityLinkDetailViewDataObject); } }

        #endregion
    }
}
