/*
 * Each time a comments detail view is activated, finds the first RtfEdit among its controls named
 * after the Comment property and sets it to disable formats and hide its toolbars. The settings
 * are reapplied on every activation.
 */
using System.Linq;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration;
using Allalio.Components;
using Allalio.Components.Controls.RtfEditor;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.Mvc.Controllers.History
{
  [MvcController]
  internal class BfcCommentsDetailViewFormatsDisableController : MvcBaseDetailViewController
  {
    private static readonly string property_Comment =
      ReflectOn<IDBfEntityComments>.GetPropertyName(i => i.Comment);

    [Subscribe(MvcEventKeys.DoView_Activate)]
    private void DoView_Activate(object sender, System.EventArgs ea)
    {
      // Matching is by control name, so the editor must be named exactly like the Comment
      // property.
      View.Controls.OfType<RtfEdit>().FirstOrDefault(i => i.Name == property_Comment)
        .With(i =>
        {
          i.Properties.DisableFormats = true;
          i.Properties.ShowToolbars = false;
        });
    }

    #region Nested type: Checker

    private class Checker : IChecker
    {
      #region IChecker Members

      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        // Attaches to detail views of the entity comments type only.
        return view.IsDetailView() && view.ViewInfo.IsViewOf<IDBfEntityComments>();
      }

      #endregion
    }

    #endregion
  }
}
