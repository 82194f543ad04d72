/*
 * Pre-fills the area (Folder) field of a newly created record with the area focused in the side
 * area view, so a new item opens already placed in the area the user is looking at. The handler
 * runs on the add-action event and exits early unless every condition holds. The nested checker
 * attaches it only to normal views whose template supports additional views and that have an area
 * view among them.
 */
using System;
using System.Linq;
using Ninject.Core;
using Allalio.Components;
using Allalio.Components.MessageBroker;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Client.Mvc.Templates;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using Allalio.Bf.Configuration.Views;
using Allalio.Dtl.Shell.Controllers;
using Allalio.Bf.Dtl.Data;

namespace Allalio.Bf.Client.App.Mvc.Controllers.Area
{
  [MvcController]
  public class BfcAreaFieldInitializationController : MvcBaseController
  {
    [Inject]
    [Optional]
    public IMvcAdditionalViewService AdditionalViewService { get; set; }

    [Subscribe(MvcEventKeys.DoEditActionsController_AddActionInitialValuesCustomization)]
    void DoEditActionsController_AddActionInitialValuesCustomization(object sender, MvcAddActionInitialValuesCustomizationEventArgs ea)
    {
      if(AdditionalViewService == null) return;
      if(ea.DetailViewInfo.IsDetailViewMultipleEdit() || !ea.IsNew) return;
      // Skip detail views that have no item for the Folder field.
      if(ea.DetailViewInfo.Items().Items().All(i => i.Name != pArea)) return;
      // Leave a value already supplied alone; keys may be the field name itself or a query field
      // with that name.
      if(ea.InitialFieldValues.Keys.Any(i => pArea.Equals(i) || pArea.Equals(i.As<BfdQueryField>().With(j => j.Name)))) return;
      IMvcAdditionalView av = AdditionalViewService.FindView<IDBfArea>();
      // Each With step yields null when its input is null, so a missing view, a non-table view or
      // a focused row that is not an area gives null.
      IDBfArea area = av.With(i => i.View as IMvcTableView).With(i => i.GetFocusedDataObject() as IDBfArea);
      // A hidden area view still has a focused row, so it is ignored.
      if(area == null || !av.AdditionalViewVisible) return;
      ea.InitialFieldValues[pArea] = new Allalio.Components.Data.AllalioLookupValue(area.Id, area.EntityItemTitle);
    }

    /// <summary>
    /// Field name taken from the Folder property of IDBfAreaFieldSupport.
    /// </summary>
    static readonly string pArea = ReflectOn<IDBfAreaFieldSupport>.GetPropertyName(i => i.Folder);

    class Checker : IChecker
    {
      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        return view.IsNormalView() && template.Services.Service<IMvcAdditionalViewSupport>() != null &&
            view.ViewInfo.AdditionalViewInfos(true).Any(i => i.AdditionalView.IsViewOf<IDBfArea>());
      }
    }
  }
}
