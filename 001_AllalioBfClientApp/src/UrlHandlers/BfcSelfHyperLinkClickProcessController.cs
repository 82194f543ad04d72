/*
 * Routes hyperlink clicks in views to the kernel's URL handling. The subscriber at priority 10000
 * skips clicks already handled, and otherwise marks a click handled according to what HandleUrl
 * returns. The nested Checker attaches the controller only to grid or tree views whose table
 * configuration has an item using the expression editor.
 */
using System.Linq;
using Ninject.Core;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Bf.Client.Mvc.Controllers;
using Allalio.Bf.Configuration;
using Allalio.Components;
using Allalio.Components.MessageBroker;

namespace Allalio.Bf.Client.App.UrlHandlers
{
    [MvcController]
    public class BfcSelfHyperLinkClickProcessController : MvcBaseController
    {
        [Inject]
        public IKernel Kernel { get; set; }

        [Subscribe(MvcEventKeys.HyperLinkClick, 10000)]
        private void DoView_HyperLinkClick(object sender, MvcHyperLinkClickEventArgs ea)
        {
            if (ea.Handle)
            {
                return;
            }

            ea.Handle = Kernel.HandleUrl(ea.Url, true);
        }

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                if (view.IsGridView() || view.IsTreeView())
				{
					return (view.ViewInfo as ICfgTableView).With
						(i => i.Items().Items())
						.Any(i => i.EditorName == AllalioEditorKind.ExpressionEditor.ToString());
				}

                return false;
            }
        }
    }
}
