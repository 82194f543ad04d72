/*
 * Lets an additional view of a multiple-edit detail view activate only when more than one existing
 * object is selected.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    using Allalio.Bf.Client.Mvc;
    using Allalio.Bf.Client.Mvc.Controllers.DetailView;
    using Allalio.Bf.Configuration;
    using Allalio.Components.MessageBroker;

    [MvcController]
    public class BfcAdditionalDetailViewCanAttachMultipleEditController : MvcBaseController
    {
        [Subscribe(MvcEventKeys.DetailView_AdditionalView_CanActivate_And_ChangeMultipleValues)]
        private void DoAdditionalView_CanActivate(object o, MvcAdditionalViewCanActivateEventArgs ea)
        {
            // The vote is stored under this controller's id; for example, three selected existing
            // objects give true, while one selected object or a new object gives false.
            ea.CanActivate.SetItemValue(ThisClassId, ea.SelectedDataObjects.With(i => i.Length) > 1 && !ea.IsNew);
        }

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Attaches only to additional multiple-edit detail views with a defined entity
                // item.
                return view.IsDetailViewMultipleEdit() && view.IsAdditionalView() && view.ViewInfo.IsEntityItemDefined();
            }
        }
    }
}
