/*
 * Event arguments for a detail-view caption and whether a button is visible. Both properties can
 * be set, so a handler can change the caption text and the button's visibility before the raiser
 * reads them back.
 */
using System;
using Ninject.Core;
using Allalio.Common;
using Allalio.Common.OS;
using Allalio.Common.Templates;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Actions;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Member;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Configuration;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Data.EntityObjects;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Bf.Server.EntityManager.Data.EntityObjects;
using Allalio.Bf.Server.PdfService;
using Allalio.Components;
using Allalio.Components.Data;
using Allalio.Components.Data.DataRowExt;
using Allalio.Components.E3Dig;
using Allalio.Components.MessageBroker;
using Allalio.Components.SysData.Configuration;
using Allalio.Configuration;
using Allalio.Configuration.Legacy;
using Allalio.Dtl;
using Allalio.Dtl.Commands.Tables;
using Allalio.Dtl.ValueHandling;
using Allalio.Components.Annotations;

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
  public class MvcDetailViewCaptionEventArgs : EventArgs
  {
    /// <summary>
    /// Starts with the caption and button visibility supplied by the raiser, which handlers may
    /// then override.
    /// </summary>
    public MvcDetailViewCaptionEventArgs(String caption, Boolean buttonVisible)
    {
      Caption = caption;
      ButtonVisible = buttonVisible;
    }

    /// <summary>
    /// Settable so that handlers can replace the text.
    /// </summary>
    public String Caption { get; set; }
    /// <summary>
    /// Settable, so the last handler to assign it decides the value.
    /// </summary>
    public Boolean ButtonVisible { get; set; }
  }
}
