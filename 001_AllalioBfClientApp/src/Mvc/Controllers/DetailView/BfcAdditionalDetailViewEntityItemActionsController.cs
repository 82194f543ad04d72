/*
 * Limits the base additional detail-view actions controller to views that have an entity item
 * defined. The checker applies that test to the view being attached, and IsOwnerViewValid applies
 * it to the owner view, each on top of the base check.
 */
#region Using Directives

using Ninject.Core;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Controllers.DetailView;
using Allalio.Bf.Configuration;

#endregion Using Directives

namespace Allalio.Bf.Client.App.Mvc.Controllers.DetailView
{
    [MvcControllerAttribute]
    public class BfcAdditionalDetailViewEntityItemActionsController : MvcBaseAdditionalDetailViewActionsController
    {
        #region Nested Types

        private class Checker : IChecker
        {
            #region IChecker Members

            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                return IsBaseAttachableToView(view) && view.ViewInfo.IsEntityItemDefined();
            }

            #endregion IChecker Members
        }

        #endregion Nested Types

        #region Methods

        /// <summary>
        /// The base validity check runs first; because &amp;&amp; short-circuits, the entity-item
        /// test runs only when the base check passes.
        /// </summary>
        protected override bool IsOwnerViewValid(IMvcBaseView ownerView)
        {
            return base.IsOwnerViewValid(ownerView) && ownerView.ViewInfo.IsEntityItemDefined();
        }

        #endregion Methods
    }
}
