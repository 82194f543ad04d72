/*
 * Registers the application's dependency bindings with the Ninject kernel: a permission provider,
 * the startup strategy, the URL protocol server, the notification service, configuration, the
 * wizard and view helpers. Several interfaces are mapped to one class; for example, the three
 * configuration interfaces all resolve through BfcClientApplicationConfiguration. Registration is
 * skipped entirely unless this module's assembly is the process's entry assembly.
 */
namespace Allalio.Bf.Client.App {
	using Ninject.Core;
	using Allalio.Bf.Client.App.Configuration;
	using Allalio.Bf.Client.App.Mvc;
	using Allalio.Bf.Client.App.UrlHandlers;
	using Allalio.Bf.Client.App.Wizard;
	using Allalio.Bf.Client.Configuration;
	using Allalio.Bf.Client.Mvc;
	using Allalio.Bf.Client.Mvc.Configuration;
	using Allalio.Bf.Client.Mvc.Controllers;

	public class AppModule : StandardModule {
		public override void Load() {
			// When this assembly was loaded by another executable rather than started directly,
			// Load returns before binding anything, so the kernel gets none of these mappings from
			// this module.
			if (GetType().Assembly != System.Reflection.Assembly.GetEntryAssembly()) {
				return;
			}
			// Custom MVC permission provider
			this.Bind<IMvcPermissionsProvider>().To<BfcPermissionsProvider>();
			// Application strategies
			this.Bind<BfcApplicationStartupStrategy>()
				.ToSelf();
			// Url handlers		
			this.Bind<BfcUrlPrtocolServer>()
				.ToSelf();
			// Notification service (service window) 
			this.Bind<BfcNotificationsAlertService>()
				.ToSelf();
			// Both the concrete class above and this interface are bound to the same notification
			// class, so consumers can ask for either.
			this.Bind<IBfcNotificationsService>()
				.To<BfcNotificationsAlertService>();
			// Auto-save requests go to the startup strategy, which owns the save timer.
			this.Bind<IMvcAutoSaveConfigurationService>()
				.To<BfcApplicationStartupStrategy>();
			this.Bind<IBfcClientApplicationConfiguration>()
				.To<BfcClientApplicationConfiguration>();
			this.Bind<IBfcLocalApplicationSettingsProvider>()
				.To<BfcClientApplicationConfiguration>();
			this.Bind<IMvcLocalApplicationConfiguration>()
				.To<BfcClientApplicationConfiguration>();
			this.Bind<IBfcWizard>()
				.To<BfcWizard>();
			this.Bind<IBfcWizardFormController>()
				.To<BfcWizardFormController>();
			this.Bind<IBfcServerAutoSearchService>()
				.To<BfcServerAutoSearchService>();
			this.Bind<IBfcWizardForm>()
				.To<BfcWizardForm>();
			this.Bind<IBfcViewsInitializationHelper>()
				.To<BfcViewsInitializationHelper>();
		}
	}
}
