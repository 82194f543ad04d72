/*
 * Tells the framework to use BfHistoryGridViewDataObject as the row type for entity history grids.
 * It attaches only to views whose ViewInfo is a grid of IDBfEntityHistoryGridView.
 */
using System;
using System.Linq.Expressions;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Extensions;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration.Extensions;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Client.Connection;
using Allalio.Components.Data;

namespace Allalio.Bf.Client.App.Mvc.Controllers.History
{
    [MvcController(MvcControllerFlags.RoleViewAtach)]
    class BfHistoryGridViewDataObjectController : MvcBaseController, IMvcDataObjectTypeProvider
    {

        /// <summary>
        /// BfHistoryGridViewRefreshingController casts new rows to this type, so the two must stay
        /// in step.
        /// </summary>
        public Type BaseDataObjectType
        {
            get { return typeof(BfHistoryGridViewDataObject); }
        }

        private class Checker : IChecker
        {

            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return view.ViewInfo.IsViewGrid<IDBfEntityHistoryGridView>();
            }

            #endregion
        }

    }
}
