/*
 * Decides, for an entity-item view, whether its rows should come from the original records or from
 * the editable working copies. It compares the view with its root detail view and asks that root's
 * general entity item controller. The refreshing controller turns the answer into a filter. A null
 * result means no state could be determined.
 */
using DevExpress.Data.Filtering;
using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.Settings;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.StorageProvider;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Components;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    public static class BfcDetailViewExtensions
    {
        public static BfdEntityItemState? EntityItemState(this IMvcBaseView view)
        {
            // The root detail view may be absent (null). That case is handled below, after the
            // checks that do not depend on its state.
            var dv = view.FindRootDetailView();
            if (dv != null &&
                !dv.ViewInfo.IsEntityItemDefined() &&
                view.ViewInfo.IsEntityItemDefined()
                )
                return BfdEntityItemState.Original;
            // Both views define entity items, but for different entities. The root's editing
            // session is not about this view's entity, so the original rows are shown.
            if (dv != null && dv.ViewInfo.IsEntityItemDefined() &&
                view.ViewInfo.IsEntityItemDefined() &&
                view.ViewInfo.EntityItemInfo().EntityInfo() !=
                dv.ViewInfo.EntityItemInfo().EntityInfo()
                )
                return BfdEntityItemState.Original;

            // Sub-entity checklist views under a detail view always show original rows.
            // Multiple-edit checklist views do so even with no detail view.
            if (dv != null && view.ViewInfo.IsViewOf<IDBfSubEntityItemCheckListView>())
                return BfdEntityItemState.Original;

            if (view.ViewInfo.IsViewOf<IDBfSubEntityItemCheckListMultipleEditView>())
                return BfdEntityItemState.Original;

            // With no detail view: Original if the view has an entity item, otherwise null.
            if (dv == null)
            {
                return view.ViewInfo.IsEntityItemDefined() ? BfdEntityItemState.Original
                    : (BfdEntityItemState?)null;
            }
            // The root's general entity item controller decides the state. If it is missing, the
            // result is null. Editable is returned only while that controller's
            // RefreshByEditableData is set.
            var di = dv.FindService<IBfcDetailViewGeneralEntityItemController>();
            if (di == null) return null;
            return di.RefreshByEditableData
                ? BfdEntityItemState.Editable
                : BfdEntityItemState.Original;
        }
    }
}
