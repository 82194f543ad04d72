/*
 * Data-source controller for plain table views. Its loading behaviour is inherited from
 * MvcBaseDataSourceController.
 */
using Allalio.Bf.Client.Mvc;
using DevExpress.Data.Filtering;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource
{
    [MvcController(MvcControllerFlags.AttachForced)]
    public class BfcTableDataSourceController : MvcBaseDataSourceController
    {
        private class Checker : IChecker
        {
            public bool IsAttachableToView(Client.Mvc.IMvcBaseView view, Client.Mvc.IMvcTemplate template)
            {
                // Requires table info and excludes entity-item views and grid server mode. A view
                // therefore matches at most one of this controller and the entity item data-source
                // controller.
                return !view.ViewInfo.IsEntityItemDefined() &&
                       !view.ViewInfo.IsGridViewServerMode() && 
                       view.ViewInfo.IsTableInfoDefined();
            }
        }
    }
}
