/*
 * Attaches to entity history grid views. It binds the LogItemFieldName filter to a lookup list of
 * the logged fields of the root detail view's entity. The list is built on first use and cached
 * for the life of the controller.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Extensions;
using Allalio.Components.Data;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration.Extensions;

namespace Allalio.Bf.Client.App.Mvc.Controllers.History
{
    [MvcController(MvcControllerFlags.RoleViewAtach)]
    class BfHistoryGridViewBindingsController : MvcBaseBindingsController
    {

        private MvcBindingSource<AllalioLookupValue> logItemFieldsDataSource;

        public MvcBindingSource<AllalioLookupValue> LogItemFieldsDataSource
        {

            get
            {
                // This is built once and cached even if it stays empty. That happens when there is
                // no root detail view or no entity item is defined, and the list is not rebuilt
                // later.
                if (logItemFieldsDataSource == null)
                {

                    logItemFieldsDataSource = new MvcBindingSource<AllalioLookupValue>();

                    IMvcDetailView mvcDetailView = View.FindRootDetailView();
                    if (mvcDetailView != null)
                    {
                        if (mvcDetailView.ViewInfo.IsEntityItemDefined())
                        {
                            // Each logging field becomes a lookup value with FieldName as the key
                            // and Title as the display text, sorted by that text.
                            logItemFieldsDataSource.SetupDataSource(

                                mvcDetailView.ViewInfo.EntityItemInfo()
                                    .EntityInfo()
                                    .LoggingFields()
                                    .Items()
                                    .Select<ICfgEntityLoggingField, AllalioLookupValue>(

                                    i => new AllalioLookupValue(i.FieldName, i.Title))
                                .OrderBy(i => i.DisplayText));

                        };

                    }

                }

                return logItemFieldsDataSource;
            }
        }

        /// <summary>
        /// The single binding connects the filter's LogItemFieldName property to the lazily built
        /// field list.
        /// </summary>
        public override IEnumerable<MvcViewControlBinding> ControlBindings
        {
            get
            {
                //set LogItemFieldName datasource

                yield return MvcViewControlBinding.CreateLookupDataSourceBinding<IDBfEntityHistoryGridViewFilterItems>(
                        i => i.LogItemFieldName,
                        LogItemFieldsDataSource);

            }

        }


        /// <summary>
        /// Found by the framework to decide attachment. It matches only views whose ViewInfo is a
        /// grid of IDBfEntityHistoryGridView.
        /// </summary>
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
