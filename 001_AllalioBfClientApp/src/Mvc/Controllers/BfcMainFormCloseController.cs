/*
 * Disposes the injected URL protocol server when the main view's action-disposing-before-delete
 * event fires, and attaches only to the main view of the client application.
 */
namespace Allalio.Bf.Client.App.Mvc.Controllers
{
    using System;
    using Ninject.Core;
    using Allalio.Bf.Client.App.UrlHandlers;
    using Allalio.Bf.Client.Mvc;
    using Allalio.Components.MessageBroker;

    [MvcController]
    public class BfcMainFormCloseController : MvcBaseController
    {
        [Inject]
        public BfcUrlPrtocolServer UrlPrtocolServer { get; set; }

        [Subscribe(MvcEventKeys.View_ActionDispostingBeforeDelete)]
        private void DoTemplate_WindowClosed(object sender, EventArgs ea)
        {
            UrlPrtocolServer.With(i => i.Dispose());
        }

        private class Checker : IChecker
        {
            public bool IsAttachableToView(IMvcBaseView view, IMvcTemplate template)
            {
                // Both conditions must hold, so the controller attaches to no other view or
                // template.
                return view.IsMainView() && BfcApplication.IsClientApp(template);
            }
        }
    }
}
