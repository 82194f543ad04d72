/*
 * Attaches the edit actions inherited from BfcBaseEntityItemEditActionsController to plain
 * entity-item table views. The class adds nothing beyond its attach rule.
 */
using Allalio.Bf.Client.Mvc;
using DevExpress.XtraGrid.Views.Grid;
using Allalio.Bf.Client.Mvc.Controllers.DataOperations;
using Allalio.Bf.Client.Mvc.Controllers.NewDataSource;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Server.EntityManager.StorageProvider;
using Allalio.Components.Data;
using Allalio.Components.MessageBroker;
using Allalio.TableManager.Configuration;
using Allalio.Bf.Client.Mvc.Views;

namespace Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource
{
    [MvcController]
    public class BfcEntityItemEditActionsController : BfcBaseEntityItemEditActionsController
    {
        private class Checker : IChecker
        {
            public bool IsAttachableToView(Client.Mvc.IMvcBaseView view, Client.Mvc.IMvcTemplate template)
            {
                // All six conditions must hold. Detail views, lookup views, views in layout edit
                // mode and views whose configuration sets CustomEditActionsController do not get
                // this controller.
                return view.ViewInfo.IsEntityItemDefined() &&
                       view.IsNotInLayoutEditMode() && 
                       view.IsTableView() &&
                       !view.IsDetailView() && 
                       !view.IsLookupView() &&
                       !view.ViewInfo.CustomEditActionsController;
            }
        }
        
    }
}
