/*
 * Declares a view service whose only member refreshes its tokens.
 */
using Allalio.Bf.Client.Mvc;

namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    [MvcViewService]

    public interface IBfcSubscriptionDetailViewTokensController
    {
        void UpdateTokens();
    }
}
