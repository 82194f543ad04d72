// Stand-in for the maker's framework: the framework's kernel modules, configuration updaters and window targets.
using Allalio.Configuration;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Controllers.LayoutSupport2
{
    /// <summary>Marks a views configuration the MVC host works with.</summary>
    public interface IMvcConfiguration
    {
    }

    /// <summary>Where a view is shown.</summary>
    public enum MvcTargetWindow
    {
        Main,
        NewWindow,
        Modal,
        Current,
    }

    /// <summary>The framework's MVC module: loads the bindings of the host services.</summary>
    public class MvcModule : StandardModule
    {
        public override void Load()
        {
            Kernel.Load(new Allalio.Bf.Client.Mvc.Host.MvcHostModule());
        }
    }

    /// <summary>Behaviour services of the views (kept in the host).</summary>
    public class MvcBehaviorModule : StandardModule
    {
        public override void Load()
        {
        }
    }

    /// <summary>Table settings services of the views (kept in the host).</summary>
    public class MvcTableSettingsModule : StandardModule
    {
        public override void Load()
        {
        }
    }

    /// <summary>Adds the layout-support defaults to a views configuration; the plain views need none.</summary>
    public class MvcLayoutSupportViewsConfigurationUpdater : IAllalioConfigurationUpdater
    {
        public void UpdateConfiguration(IAllalioConfiguration configuration)
        {
        }
    }

    /// <summary>Adds the defaults of the common views to a views configuration; the plain views need none.</summary>
    public class MvcCommonViewsConfigurationUpdater : IAllalioConfigurationUpdater
    {
        public void UpdateConfiguration(IAllalioConfiguration configuration)
        {
        }
    }
}

namespace Allalio.Bf.Client.Mvc.Controllers.QuickFilters
{
    /// <summary>Adds the quick-filter defaults to a views configuration; the plain views need none.</summary>
    public class MvcQuickFilterSupportViewsConfigurationUpdater : IAllalioConfigurationUpdater
    {
        public void UpdateConfiguration(IAllalioConfiguration configuration)
        {
        }
    }
}
