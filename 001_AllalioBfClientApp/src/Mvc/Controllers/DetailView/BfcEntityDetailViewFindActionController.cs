/*
 * Adds a "find" action to detail views that are normal views with an entity item defined; the
 * nested Checker makes that decision. Initialize wires the execute and update handlers, hides the
 * action when the entity has no general list view, and takes the caption from that list view. The
 * update handler sets both Enabled and Visible from CanActionFindEntity. The execute handler
 * checks that rule again, blocks the action while there are unsaved edits, and then hands the
 * row's code to the kernel as a find-entity URL.
 */
using System;
using Ninject.Core;
using Allalio.Common;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Configuration.Member;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Permissions;
using Allalio.Components.OS;
using Allalio.Components.Annotations;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
  [MvcController]
  internal class BfcEntityDetailViewFindActionController : MvcBaseDetailViewController
  {
    private class Checker : IChecker
    {
      public Boolean IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        return view.IsDetailView() &&
               view.IsNormalView() &&
               view.ViewInfo.IsEntityItemDefined();
      }
    }

    /// <summary>
    /// Optional injection, so this can be null; CanActionFindEntity checks for that before any use.
    /// </summary>
    [Inject, Optional]
    public IMvcDetailViewGeneralController DetailViewGeneralController { get; set; }

    [Inject]
    public IMvcMessagingService MessagingService { get; set; }

    [MvcAction("General view commands", "Find It"), AllalioImage("entity_find"), Inject]
    public MvcSimpleAction ActionFindEntity { get; set; }

    public override void Initialize()
    {
      base.Initialize();

      // Must run after base.Initialize so the action is wired before the caption and visibility
      // are set below.
      SetupSimpleAction(ActionFindEntity,
                             DoActionFindEntityExecute,
                             DoActionFindEntityUpdate);
                             
      var cfgView = View.ViewInfo.EntityItemInfo().EntityInfo().FindGeneralListView();
      if (cfgView == null)
      {
        // Uses its own key, separate from the ThisClassId key set in DoActionFindEntityUpdate, so
        // the two visibility reasons don't overwrite each other.
        ActionFindEntity.Visible.SetItemValue("NoGeneralView", false);
      }
      var caption = cfgView.With(i => i.Caption);
      // With no caption, the action keeps its default "Find It" caption and hint.
      if (caption.IsNullOrEmpty()) return;
      ActionFindEntity.Caption = GetString("STR_FindItIn").FormatEx(caption);
      ActionFindEntity.Hint = ActionFindEntity.Caption;
    }

    public Boolean CanActionFindEntity
    {
      get
      {
        if (DetailViewGeneralController == null) return false;
        // A record that is still new cannot be found, so the action is disabled for it.
        if (DetailViewGeneralController.IsNew) return false;
        if (View.IsMainView()) return false;
        if (View.OwnerView != null &&
            View.OwnerView.ViewInfo.IsEntityItemDefined())
        {
          // Hidden when the view shows the same entity item as its owner, since finding it would
          // lead back to the owner.
          if (View.OwnerView.ViewInfo.EntityItemInfo() == View.ViewInfo.EntityItemInfo())
            return false;
          // Also hidden for a user item inside a role owner view.
          if (View.OwnerView.ViewInfo.EntityItemInfo().Is<IDBfRole>() &&
                View.ViewInfo.EntityItemInfo().Is<IDBfUser>())
            return false;
        }
        return true;
      }
    }

    private void DoActionFindEntityUpdate(Object sender, EventArgs ea)
    {
      // The same value drives both Enabled and Visible, so the action is never shown while it is
      // disabled.
      var canBeVisible = CanActionFindEntity;
      ((MvcBaseAction)sender).Enabled.SetItemValue(ThisClassId, canBeVisible);
      ((MvcBaseAction)sender).Visible.SetItemValue(ThisClassId, canBeVisible);
    }

    private void DoActionFindEntityExecute(Object sender, EventArgs ea)
    {
      // Checked again because execution may be triggered without a fresh update pass.
      if (!CanActionFindEntity) return;
      // Blocks only when the view has changes and is in Edit state; changes in any other state do
      // not block.
      if (DetailViewGeneralController.Modified &&
          DetailViewGeneralController.State == MvcDetailViewState.Edit)
      {
        MessagingService.ShowLocalizedWarning("STR_YouHaveUnsavedChangingsYouNeedToSaveItsBeforeUse");
        return;
      }
      // The as-cast gives null when the row does not implement IBfEntityCodeSupport; an empty or
      // missing code then ends the action without navigating.
      var code = (View.DataRow as IBfEntityCodeSupport).With(i => i.Code);
      if (code.IsNullOrEmpty()) return;
      AllalioAppKernel.Kernel.HandleUrl(BfdUrlBuilder.FindEntity(code), false);
    }
  }
}
