/*
 * Base for controllers that add switch-to-view actions. RegisterAction caches each target view's
 * visibility in a dictionary keyed by configured view. The action's update handler reads that
 * cache, and a permissions-updated event recomputes it. Subclasses call RegisterAction for each
 * target view type.
 */
using System.Linq;
using Allalio.Dtl.Shell.Controllers;
using Allalio.TableManager.Configuration;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Permissions2;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers;
using System;
using Ninject.Core;
using Allalio.Components.MessageBroker;
using Allalio.Bf.Client.Mvc.Templates;
using System.Collections.Generic;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration.Views.PivotGridView;
using Allalio.Bf.Server.EntityManager.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
  public class BfcBaseGeneralActionController : MvcBaseController
  {
    [Inject]
    public IBfcConnection Connection { get; set; }

    protected void RegisterAction<TView>(MvcSimpleAction action) where TView : class
    {
      // Evaluated once at registration: the action is disabled while its target view is the
      // current one.
      bool isActive = View.ViewInfo.IsViewOf<TView>();
      ICfgView viewInfo = View.ViewInfo.Configuration.FindViewOf<TView>();
      viewVisibleFlags[viewInfo] = GetIsVisible(viewInfo);
      SetupSimpleAction(action,
        (o, e) => MvcViewExtensions.SwitchToView<TView>(View, i => i.AvailableForMainForm),
        (o, e) =>
        {
          ((MvcBaseAction)o).Enabled.SetItemValue(ThisClassId, !isActive);
          ((MvcBaseAction)o).Visible.SetItemValue(ThisClassId, viewVisibleFlags[viewInfo]);
        });
    }

    bool GetIsVisible(ICfgView viewInfo)
    {
      // Null, hence no check, when the view has no entity item.
      string entityItem = viewInfo.With(i => i.IsEntityItemDefined() ? i.EntityItemInfo() : null).With(i => i.EntityInfo().MetaName);
      string srMetaName = (viewInfo as ICfgPivotGridView).With(i => i.StorageRegistry.MetaName);
      bool isEnabled = true;
      if(entityItem.IsNotEmpty())
        isEnabled = Configuration.IsAllowEntityOperation(Connection, BfdPermissionEntityOperationFlags.Reading, entityItem);
      // For a pivot grid view the storage-registry check runs last and overrides the entity
      // result. With neither name, the view stays visible.
      if(srMetaName.IsNotEmpty())
        isEnabled = Configuration.Permissions().With(i => i.Allow(BfdPermissionEntityOperationFlags.Reading, srMetaName));
      return isEnabled;
    }

    [Subscribe(BfcPermissionUpdateEventKind.PermissionsUpdated)]
    void DoPermissionsChanged(object sender, EventArgs ea)
    {
      // Keys are copied to an array first, so values are reassigned without enumerating the live
      // key collection.
      viewVisibleFlags.Keys.ToArray().ForEach(i => viewVisibleFlags[i] = GetIsVisible(i));
    }

    readonly Dictionary<ICfgView, bool> viewVisibleFlags = new Dictionary<ICfgView, bool>();
  }

}
