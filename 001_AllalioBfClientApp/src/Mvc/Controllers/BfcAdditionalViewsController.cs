/*
 * Decides whether each additional view attached to a view may be shown, based on the connection's
 * view permissions. When a view is denied, it also switches off any active filter on the owning
 * table that this additional view drives. The nested checker attaches the controller to normal
 * views outside layout edit mode that have an additional view with a defined entity item.
 */
using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Views;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
  [MvcController]
  public class BfcAdditionalViewsController : MvcBaseController, IMvcAdditionalViewChecker
  {
    [Inject]
    public IBfcConnection Connection { get; set; }

    bool CheckEntityItemViewPermissions(ICfgView view)
    {
      return view.IsAllowShowView(Connection);
    }

    public bool IsAllowView(ICfgAdditionalViewInfo additionalViewInfo)
    {
      var additionalView = additionalViewInfo.AdditionalView;
      bool result = CheckEntityItemViewPermissions(additionalView);
      if(result)
        return result;

      // строго говоря, это не самое подходящее место для такой логики:
      var tableView = additionalViewInfo.OwnerView() as ICfgTableView;
      if(tableView != null)
      {
        // Only the default-context layout of the owning table is searched, for the first active
        // filter tied to this additional view.
        var nf = tableView.CurrentTableLayout("[default_context]").GetViewFilter().Items().FirstOrDefault(fi => fi.Active && fi.NavigatorView == additionalView);
        if(nf != null)
        {
          // Deactivating and clearing it stops the table from staying filtered by a view the user
          // cannot see.
          nf.Active = false;
          nf.Data = null;
          nf.Filter = null;
        }
      }
      return result;
    }

    public bool IsForceHidden(ICfgAdditionalViewInfo additionalViewInfo)
    {
      // Never hides a view that permissions allow.
      return false;
    }

    class Checker : IChecker
    {
      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        return view.IsNormalView() && view.IsNotInLayoutEditMode() &&
          view.ViewInfo.AdditionalViewInfos(true).Any(i => i.AdditionalView.IsEntityItemDefined());
      }
    }
  }
}
