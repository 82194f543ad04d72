/*
 * Registers the server manager's Ninject bindings: the configuration type behind three
 * configuration interfaces, the views configuration, an auto-save configuration service and the
 * database wizard pieces. Load adds nothing when this assembly is not the process entry assembly,
 * so hosting it from another executable leaves those services unbound.
 */
using System.Reflection;
using Ninject.Core;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Client.Mvc.Configuration;
using Allalio.Bf.ServerManager.Configuration;
using Allalio.Bf.ServerManager.DatabaseWizard;
using Allalio.Bf.ServerManager.DatabaseWizard.Form;
using Allalio.Bf.ServerManager.DatabaseWizard.ServersEnumerator;
using Allalio.Bf.ServerManager.Forms;

namespace Allalio.Bf.ServerManager
{
    public class ServerManagerModule : StandardModule
    {
        #region IModule Members

        public override void Load()
        {
            if(GetType().Assembly != Assembly.GetEntryAssembly())
                return;
            Bind<BfcQueryServerAddress>().ToSelf();
            // BfcServerManagerConfiguration serves all three configuration interfaces, so each
            // resolves to that type.
            Bind<IBfcServerManagerConfiguration>().To<BfcServerManagerConfiguration>();
            Bind<IBfcLocalApplicationSettingsProvider>().To<BfcServerManagerConfiguration>() ;
            Bind<IMvcLocalApplicationConfiguration>().To<BfcServerManagerConfiguration>();
            Bind<BfcServerManagerViewsConfiguration>().ToSelf();
            
            Bind<IMvcAutoSaveConfigurationService>().To<MvcAutoSaveConfigurationServiceNull>();

            //new database wizard
            Bind<IBfcDatabaseServersEnumerator>().To<BfcDatabaseServersEnumerator>();
            // These bind the wizard's server enumerator, form, controller and wizard, so the
            // wizard can be resolved from the kernel.
            Bind<IBfcDatabaseWizardForm>().To <BfcDatabaseWizardForm>();
            Bind<IBfcDatabaseWizardFormController>().To <BfcDatabaseWizardFormController>();
            Bind<IBfcDatabaseWizard>().To<BfcDatabaseWizard>();
        }
        #endregion
    }
}
