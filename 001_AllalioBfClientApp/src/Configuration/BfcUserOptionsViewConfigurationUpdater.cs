using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Configuration.OptionsViews;
using Allalio.Bf.Configuration.Views;
using Allalio.Configuration;
using Ninject.Core;

namespace Allalio.Bf.Client.App.Configuration
{
	/// <summary>
	/// Registers the user options view (the Options dialog) of the client under the "UserOptions" key.
	/// </summary>
	[AllalioConfigurationUpdater("UserOptions", 0)]
	public class BfcUserOptionsViewConfigurationUpdater : IAllalioConfigurationUpdater
	{
		[Inject]
		public IMvcModuleManager ModuleManager { get; set; }

		public void UpdateConfiguration(IAllalioConfiguration configuration)
		{
			configuration.SetupOptionsView<IBfUserOptionsView>(ModuleManager, "UserOptionsView");
		}
	}
}
