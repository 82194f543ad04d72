 
/*
 * Supplies the client application's local configuration. It registers the configuration object
 * types the schema can hold and loads default support and purchase site URLs plus connection
 * defaults. It exposes the client settings node, found by a fixed path under the local application
 * settings. Changing the language also sets the thread's language.
 */
using Ninject.Core;
 
using Allalio.Configuration;
using Allalio.Bf.Client.Configuration;
 
namespace Allalio.Bf.Client.App.Configuration {
	/// <summary>
	/// The Ninject attribute makes the container share a single instance.
	/// </summary>
	[Singleton]
	public class BfcClientApplicationConfiguration : BfcBaseLocalConfiguration, IBfcClientApplicationConfiguration {
 
		/// <summary>
		/// Built once as a static path from the local application settings node to the client
		/// application settings node, and reused by every lookup.
		/// </summary>
		static readonly AllalioPath appSettingsPath = AllalioPath.Begin<ICfgLocalApplicationSettings>().Add<ICfgClientApplicationSettings>();
 
		protected override void RegisterObjects(AllalioConfigurationSchema schema) {
			schema.RegisterObjects( 
				typeof(ICfgLocalApplicationSettings), 
				typeof(ICfgClientApplicationProperty),
				typeof(ICfgClientApplicationSettings),
				typeof(ICfgConnectionSettings),
				typeof(Allalio.Configuration.Common.ICfgStrings),
				typeof(Allalio.Configuration.Common.ICfgStringItem),
				typeof(Allalio.Configuration.Images.ICfgImages),
				typeof(Allalio.Configuration.Images.ICfgImage),
				typeof(Allalio.Configuration.Images.ICfgImageHolder),
				typeof(Allalio.Configuration.Images.ICfgDefaultImageHolder),
				typeof(ICfgSiteUrls),
				typeof(Bf.Client.Mvc.Configuration.ICfgPrintSettings),
				typeof(Bf.Client.Mvc.Configuration.ICfgViewPrintSettings)
			);
		}
 
		protected override void LoadDefaultSettings() {
			base.Data.Root.GetChild<ICfgSiteUrls>(false).Support = 
				"http://www.product-site.example/support/";
			base.Data.Root.GetChild<ICfgSiteUrls>(false).Purchase = 
				"http://www.product-site.example/buy/";
			// Connection defaults are filled in by the base class after both URLs are set.
			base.SetupConnectionDefaultParameters();
		}
 
		protected override void Initialized() {
			base.Initialized();
		}
 
		public ICfgClientApplicationSettings ClientApplicationSettings {
			// The node is looked up again on each access rather than cached, so it follows the
			// current data root.
			get { return base.Data.Root.GetNodeByPath<ICfgClientApplicationSettings>(appSettingsPath, false); }
		}
 
		ICfgLocalApplicationSettings IBfcLocalApplicationSettingsProvider.LocalApplicationSettings {
			get { return base.LocalApplicationSettings; }
		}
 
		public override void SetLanguage(string cultureInfoName) {
			base.SetLanguage(cultureInfoName);
			// After the base handling, the same culture name is also applied to the current
			// thread.
			BfcConfigurationHelper.SetThreadLanguage(cultureInfoName);
		}
 
	}
}
