/*
 * Replaces the standard delete confirmation text with the entity item's configured custom message.
 * The message is formatted with the number of selected rows. The checker attaches it only where
 * the entity item defines such a message.
 */
using Ninject.Core;
using Allalio.Components.MessageBroker;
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
  public class BfcCustomDeleteMessageController: MvcBaseController
  {
    [Subscribe(MvcEventKeys.DoCustomDeleteMessage)]
    void DoCustomDeleteMessage(object sender, MvcCustomDeleteMessageEventArgs ea)
    {
      // Marks the text as supplied here.
      ea.Handled = true;
      // Assumes the view is a table view with selection support.
      int selectedCount = ((IMvcViewSelectSupport)(IMvcTableView)View).GetSelectedCount();
      // The selected count is the message's format argument.
      ea.Text = View.ViewInfo.EntityItemInfo().CustomDeleteMessage().Message.FormatEx(selectedCount);
    }
    
    class Checker : IChecker
    {
      public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
      {
        return view.ViewInfo.IsEntityItemDefined() && view.ViewInfo.EntityItemInfo().IsDefinedCustomDeleteMessage();
      }
    }
  }
}
