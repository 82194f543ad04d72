/*
 * Lets an additional view of a single-edit detail view activate when at most one object is
 * selected or the object is new.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    using Allalio.Bf.Client.Mvc;
    using Allalio.Bf.Client.Mvc.Controllers.DetailView;
    using Allalio.Bf.Configuration;
    using Allalio.Components.MessageBroker;

    [MvcController]
    public class BfcAdditionalDetailViewCanAttachSingleEditController : MvcBaseController
    {
        [Subscribe(MvcEventKeys.DetailView_AdditionalView_CanActivate_And_ChangeMultipleValues)]
        private void DoAdditionalView_CanActivate(object o, MvcAdditionalViewCanActivateEventArgs ea)
        {
            // This is the opposite of the multiple-edit rule: two selected existing objects give
            // false, while one object or a new object gives true.
            ea.CanActivate.SetItemValue(ThisClassId, ea.SelectedDataObjects.With(i => i.Length) <= 1 || ea.IsNew);
        }

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Attaches only to additional single-edit detail views with a defined entity item.
                return view.IsDetailViewSingleEdit() && view.IsAdditionalView() && view.ViewInfo.IsEntityItemDefined();
            }
        }
    }
}
