/*
 * Data-source controller for entity-item views outside grid server mode. All loading behaviour is
 * inherited from MvcBaseDataSourceController.
 */
using Allalio.Bf.Client.Mvc;
using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource
{
    [MvcController(MvcControllerFlags.AttachForced)]
    public class BfcEntityItemDataSourceController : MvcBaseDataSourceController
    {
        private class Checker : IChecker
        {
            public bool IsAttachableToView(Client.Mvc.IMvcBaseView view, Client.Mvc.IMvcTemplate template)
            {
                // Complements the table data-source controller, whose Checker requires that no
                // entity item is defined.
                return view.ViewInfo.IsEntityItemDefined() &&
                       !view.ViewInfo.IsGridViewServerMode();
            }
        }
    }
}
