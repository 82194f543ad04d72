// Stand-in for the maker's framework: lets the framework's own controllers handle the events of their view scope.
using System;
using Allalio.Bf.Client.Mvc.Host;

namespace Allalio.Bf.Client.Mvc.Controllers
{
    static class MvcControllerEvents
    {
        /// <summary>Calls handler(sender, args) each time the controller's view publishes key.</summary>
        internal static void Subscribe<TArgs>(MvcBaseController controller, object key, Action<object, TArgs> handler) where TArgs : class
        {
            var view = controller.View as MvcBaseView;
            if (view == null)
                return;
            view.Bus.Subscribe(key, (sender, args) =>
            {
                if (controller.IsDisposed)
                    return;
                handler(sender, args as TArgs);
            });
        }
    }
}
