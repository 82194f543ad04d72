/*
 * Narrows each data refresh of an entity-item view to the right rows. On the DataSourceRefreshing
 * event it requests the EntityId field and intersects the view context's hard filter. It then
 * chooses original or working-copy rows from the state given by EntityItemState. For a child of an
 * entity detail view, it keeps only the rows of the parent's entity. Every condition is combined
 * with &= onto RefreshingFilterParameters.HardFilter, so each one narrows whatever filter the
 * parameters already hold.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Data.Filtering;
using Ninject.Core;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.StorageProvider;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource
{
    [MvcController]
    public class BfcEntityItemDataRefreshingController : MvcBaseController
    {
        private class Checker : IChecker
        {
            public bool IsAttachableToView(Client.Mvc.IMvcBaseView view, Client.Mvc.IMvcTemplate template)
            {
                // Views in layout edit mode and multiple-edit detail views get no refresh
                // filtering from this controller.
                return view.IsNotInLayoutEditMode() &&
                       view.ViewInfo.IsEntityItemDefined() &&
                       !(view.ViewInfo.IsDetailViewMultipleEdit());
            }
        }
        /// <summary>
        /// A single static query field shared by all instances and added to the requested fields on
        /// every refresh.
        /// </summary>
        protected static readonly BfdQueryField QF_EntityId = BfdQueryField.Create<IBfBaseEntityItem>(i => i.EntityId);

        [Inject]
        public IMvcRefreshingFieldsParameters RefreshingFieldsParameters { get; set; }
        [Inject]
        public IMvcRefreshingFilterParameters RefreshingFilterParameters { get; set; }

        [Subscribe(MvcEventKeys.DataSourceRefreshing)]
        protected virtual void DoRefreshingDataSource(object o, EventArgs ea)
        {           
            RefreshingFieldsParameters.Add(QF_EntityId);
            var state = View.EntityItemState();            
            RefreshingFilterParameters.HardFilter &= View.Context.HardFilter;
            // A null state falls into the else branch like Editable. For example, with no detail
            // view and no entity item, rows are filtered to IsOriginal = false, but deleted-marked
            // rows are not excluded.
            if (state == BfdEntityItemState.Original)
                RefreshingFilterParameters.HardFilter &=
                    Criteria.Build<IBfBaseEntityItem>(i => i.IsOriginal());
            else
                RefreshingFilterParameters.HardFilter &= new BinaryOperator("IsOriginal", false);
            // Only the editable state also hides working copies marked as deleted.
            if (state == BfdEntityItemState.Editable)
                RefreshingFilterParameters.HardFilter &= new BinaryOperator("IsMarkedAsDeleted", false);           
            
            // По родителю   
            if (View.ParentView != null &&
                View.ParentView is IMvcDetailView &&
                View.ParentView.ViewInfo.IsEntityItemDefined() &&
                View.ViewInfo.EntityItemInfo().ParentEntityItemInfo() ==                
                    View.ParentView.ViewInfo.EntityItemInfo())
            {
                // FirstOrDefault takes the parent's first editable entity id, or the type's
                // default when the list is empty. That value becomes the EntityRegistry match
                // below.
                var gi =  
                    View.ParentView.FindService
                        <IBfcDetailViewGeneralEntityItemController>().EditableEntityIds
                        .FirstOrDefault();
                RefreshingFilterParameters.HardFilter &= new BinaryOperator("EntityRegistry", gi);
            }
        }        
    }
}
