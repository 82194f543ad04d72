// Stand-in for the maker's framework: the kernel bindings of the host services; modules loaded later may bind
// the same services again to replace them.
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Client.Mvc.Templates;
using Ninject.Core;

namespace Allalio.Bf.Client.Mvc.Host
{
    public class MvcHostModule : StandardModule
    {
        public override void Load()
        {
            MvcServicesLocator.CaptureUiThread();
            Bind<IMvcViewCreatingStrategy>().To<MvcViewCreatingStrategy>();
            Bind<IMvcViewUpdatingStrategy>().To<MvcViewUpdatingStrategy>();
            Bind<IMvcViewSpaceManager>().To<MvcViewSpaceManager>();
            Bind<IMvcModuleManager>().To<MvcModuleManager>();
            Bind<IMvcMessagingService>().To<MvcMessagingService>();
            Bind<IMvcTimerManager>().To<MvcTimerManager>();
            Bind<Allalio.Bf.Client.Ext.Utils.IBfcFileWatcher>().To<Allalio.Bf.Client.Ext.Utils.BfcFileWatcher>();
            Bind<IMvcDataRefreshingStrategy>().To<MvcDataRefreshingStrategy>();
            Bind<Allalio.Bf.Client.Mvc.DataSource.IMvcListServerDataSource>().To<Allalio.Bf.Client.Mvc.DataSource.MvcListServerDataSource>();
            Bind<IMvcNotifyIconService>().To<MvcNotifyIconService>();
            Bind<IMvcAutoSaveConfigurationService>().To<MvcAutoSaveConfigurationServiceNull>();
            Bind<IMvcEditorProvider>().To<MvcDefaultEditorProvider>();
            Bind<Allalio.Bf.Client.Mvc.Controls.IMvcLookupViewNameFinder>().To<Allalio.Bf.Client.Mvc.Controls.MvcLookupViewNameFinder>();
            Bind<IBfcDatabaseClientViewsConfiguration>().To<BfcDatabaseClientViewsConfiguration>();
            Bind<IBfcSystemDatabaseClientViewsConfiguration>().To<BfcSystemDatabaseClientViewsConfiguration>();
        }
    }
}
