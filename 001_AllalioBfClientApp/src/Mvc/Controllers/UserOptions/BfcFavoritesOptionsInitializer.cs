/*
 * Builds two grid view definitions over the same favorites data objects, one listing entries whose
 * Check flag is false and one listing entries whose flag is true. Both share the toolbar layout
 * name, local filtering, disabled customization and hidden headers and summary. They differ in
 * filter value, visible columns and sort order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Views.GridView;

namespace Allalio.Bf.Client.App.Mvc.Controllers.UserOptions
{
  public class BfcFavoritesOptionsInitializer : IMvcOptionsSubViewInitializer
  {
    /// <summary>
    /// Init is an iterator, so each view is built only when the caller enumerates it, and
    /// enumerating the result twice builds both views again.
    /// </summary>
    public IEnumerable<ICfgView> Init(IBfViewsBuilder viewsBuilder)
    {
      // The parameterized criteria with false keeps rows whose Check is false, shows only
      // ViewName, and sorts ascending by name.
      yield return viewsBuilder.CreateGridView<IBfcFavoritesDataObject>("FavoritesAll")
        .Set(i => { i.Caption = "Available views"; })
        .Set(i => { i.LocalFilteringEnabled = true; })
        .Set(i => { i.DisableFiltering = true; })
        .Set(i => { i.DisableQuickFiltering = true; })
        .Set(i => { i.SetDefaultBarManagerLayoutName(BfViewFlags.None, "FavoritesEditViews"); })
        .SetVisibleColumns(i => i.ViewName)
        .SetContextProp(i => { i.DisableCustomizeView = true; }, i => { i.DisableToolbarCustomize = AllalioDefBool.True; })
        .SetupCurrentLayout(
          l => { l.HideColumnsHeader = true; }, l => { l.SummaryVisible = false; },
          l => { l.GetViewFilter().SetViewUserFilter(CriteriaOperator.Parse("[Check] = ?", false), true); }
        )
        .SetGroupSort(gs => { gs.AddSortAsc(i => i.ViewName); })
        .LoadDefaultLayout().ViewInfo;

      // Same setup with true as the filter value, plus a LargeIcon column fixed at width 30,
      // sorted ascending by Index instead of name.
      yield return viewsBuilder.CreateGridView<IBfcFavoritesDataObject>("FavoritesChecked")
        .Set(i => { i.Caption = "Favorite views"; })
        .Set(i => { i.LocalFilteringEnabled = true; })
        .Set(i => { i.DisableFiltering = true; })
        .Set(i => { i.DisableQuickFiltering = true; })
        .Set(i => { i.SetDefaultBarManagerLayoutName(BfViewFlags.None, "FavoritesEditViews"); })
        .SetItemProperties(i => i.LargeIcon, i => { i.FixedWidth = 30; })
        .SetVisibleColumns(i => i.ViewName, i => i.LargeIcon)
        .SetContextProp(i => { i.DisableCustomizeView = true; }, i => { i.DisableToolbarCustomize = AllalioDefBool.True; })
        .SetupCurrentLayout(
          l => { l.HideColumnsHeader = true; }, l => { l.SummaryVisible = false; },
          l => { l.GetViewFilter().SetViewUserFilter(CriteriaOperator.Parse("[Check] = ?", true), true); }
        ).SetGroupSort(gs => { gs.AddSortAsc(i => i.Index); })
        .LoadDefaultLayout().ViewInfo;
    }

  }
}
