/*
 * Ties an additional grid of entity templates to the entity type of its owner view. On each data
 * refresh it ANDs an equality condition on the template's meta-name property into the grid's hard
 * filter. When a new single-record detail view is opened from the grid, it pre-fills that property
 * with the owner's meta name. Both handlers return without effect unless IsValidOwnerView passes,
 * and MetaName must only be read after that check because it dereferences the owner view.
 */
using System.Linq;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Controllers.GridView;
using Allalio.Bf.Client.Mvc.Controllers.Parameters;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.EntityTemplates;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using Ninject.Core;

namespace Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates
{
  [MvcController]
  internal class BfcEntityTemplateInitialValuesController : MvcBaseGridViewController
  {
    /// <summary>
    /// Resolved once from the template interface and used both as the initial-value key and as the
    /// filter column name.
    /// </summary>
    private static readonly string pEntityMetaName =
      ReflectOn<IDBfEntityTemplate>.GetPropertyName(i => i.EntityMetaName);

    /// <summary>
    /// Requires an owner view whose view info has an entity item defined and views a
    /// template-supporting type; guards every read of MetaName.
    /// </summary>
    private bool IsValidOwnerView
    {
      get
      {
        return View.OwnerView != null && View.OwnerView.ViewInfo.IsEntityItemDefined() &&
               View.OwnerView.ViewInfo.IsViewOf<IDBfEntityTemplateSupport>();
      }
    }

    [Inject]
    public IMvcRefreshingFilterParameters FilterParameters { get; set; }
    private string MetaName { get { return View.OwnerView.ViewInfo.EntityItemInfo().EntityInfo().MetaName; } }

    [Subscribe(MvcEventKeys.DoEditActionsController_AddActionInitialValuesCustomization)]
    private void DoEditActionsController_AddActionInitialValuesCustomization(object sender, MvcAddActionInitialValuesCustomizationEventArgs ea)
    {
      if (!IsValidOwnerView) return;

      // Multiple-edit detail views and edits of existing records are skipped, so only a single new
      // record gets the value.
      if ((ea.DetailViewInfo.IsDetailViewMultipleEdit()) || !ea.IsNew) return;

      // The value is only supplied when the detail view actually shows a meta-name item.
      if (ea.DetailViewInfo.Items().Items().All(i => i.Name != pEntityMetaName)) return; // detail view items is not connected to 'EntityMetaName'
      // Keys may be plain property-name strings or query-field objects matched by their Name, so a
      // value already supplied in either form is never overwritten.
      if (ea.InitialFieldValues.Keys.Any(i => pEntityMetaName.Equals(i) || pEntityMetaName.Equals(i.As<BfdQueryField>().With(j => j.Name)))) return; //value already defined

      ea.InitialFieldValues[pEntityMetaName] = MetaName;
    }

    [Subscribe(MvcEventKeys.DoViewDataRefreshingController_PrepareUpdateDataSource)]
    private void DoViewDataRefreshingController_PrepareUpdateDataSource(object sender, System.EventArgs ea)
    {
      if (!IsValidOwnerView) return;

      // Combines with any hard filter already set: an existing condition X becomes X AND
      // EntityMetaName = owner meta name.
      FilterParameters.HardFilter &= new DevExpress.Data.Filtering.BinaryOperator(pEntityMetaName, MetaName, DevExpress.Data.Filtering.BinaryOperatorType.Equal);
    }

    private class Checker : IChecker
    {
      #region IChecker Members

      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        // Attaches only to grid views that are additional views over the entity template grid.
        return view.IsGridView() && view.IsAdditionalView() && view.ViewInfo.IsViewGrid<IDBfEntityTemplate>();
      }

      #endregion
    }
  }
}
