// Stand-in for the maker's framework: default configuration of the admin window's own views.
using Allalio.Bf.Client.AdminView.Controllers.DetailView.DataObjects;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.LoggerView;
using Allalio.Bf.Configuration.ValidationResultsView;
using Allalio.Bf.Configuration.Views;
using Allalio.Bf.Configuration.Views.AdminView;
using Allalio.Configuration;

namespace Allalio.Bf.Client.AdminView.Configuration
{
    /// <summary>
    /// Adds to a views configuration the admin window's view (a tree of IBfcAdminViewDataRow rows) and, below it, the
    /// grid of validation results.
    /// </summary>
    public class BfcAdminViewsUpdater : IAllalioConfigurationUpdater
    {
        public void UpdateConfiguration(IAllalioConfiguration configuration)
        {
            var adminView = configuration.ViewBuilder().CreateView<ICfgAdminView>(typeof(IBfcAdminViewDataRow), BfViewKind.DetailView,
                BfViewNameBuilder.ViewNameDetail<IBfcAdminViewDataRow>());
            // the server manager's admin window edits the configuration the application server keeps
            if (Allalio.Bf.Client.Mvc.BfcApplication.ApplicationKind == Allalio.Bf.Client.Mvc.BfcMainFormKind.ServerManager)
                adminView.ConfigurationMode = BfConfigurationMode.ApplicationServerConfiguration;
            adminView.ViewBuilder().CreateGridView<IBfcValidationResultsView>();
        }
    }
}
