/*
 * A singleton controller that attaches to every view, because its Checker always returns true. It
 * holds an entity-info array and an optional detail-view state that other code sets and reads.
 * Both are cleared on the first MVC event and again on deactivation, so values do not carry over
 * from one view activation to the next.
 */
using System;
using Ninject.Core;
using Allalio.Common;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Member;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Configuration;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Data.EntityObjects;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.PdfService;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.E3Dig;
using Allalio.Components.MessageBroker;
using Allalio.Components.SysData.Configuration;
using Allalio.Configuration;
using Allalio.Configuration.Legacy;
using Allalio.Dtl;
using Allalio.Dtl.Commands.Tables;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Dtl.Commands;
using Allalio.Components.Services;
using Allalio.Configuration.XtraEditors;
using Allalio.Components.Commands;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Components.Annotations;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
  [MvcController(MvcControllerFlags.Singleton)]
  public class BfcViewInputEntityItemInfoParameterController : MvcBaseController, 
                                                               IBfcViewInputEntityItemInfoParameterController
  {
    public BfdEntityInfo[] EntityInfos { get; set; }
    /// <summary>
    /// Nullable, so null means no state has been supplied, as distinct from any real
    /// MvcDetailViewState value.
    /// </summary>
    public MvcDetailViewState? State { get; set; }

    /// <summary>
    /// Clears both values together, so there is never an array left with a stale state, or the
    /// reverse.
    /// </summary>
    private void Reset()
    {
      EntityInfos = null;
      State = null;
    }

    /// <summary>
    /// Runs on the first MVC event, subscribed with Int32.MinValue as its second argument.
    /// </summary>
    [Subscribe(MvcEventKeys.MVC_FIRST_EVENT, Int32.MinValue)]
    private void DoView_Activate(Object o, MvcFirstEventEventArgs e)
    {
      Reset();
    }

    [Subscribe(MvcEventKeys.MVC_ON_DEACTIVATE)]
    private void DoView_Deactivate(Object o, EventArgs e)
    {
      Reset();
    }

    private class Checker : IChecker
    {
      public Boolean IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        // Attaches unconditionally, so every view gets this controller.
        return true;
      }
    }
  }
}
