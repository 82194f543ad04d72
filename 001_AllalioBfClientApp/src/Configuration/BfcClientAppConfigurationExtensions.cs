/*
 * Extension methods that reach the client application settings and build the default ribbon
 * layout. The settings can be read either from a local settings provider or from the local
 * settings themselves; both paths end in the same child lookup. DefaultRibbonNotPageLayout fills
 * the application menu, its bottom area, the status bar, page header items and quick items. It
 * does this by registering controller actions, each chosen by an expression that names a property
 * of that controller. Both layout methods return the builder so calls can be chained.
 */
namespace Allalio.Bf.Client.App.Configuration
{
	using System;
	using System.Linq.Expressions;
	using DevExpress.XtraBars.Ribbon;
	using Allalio.Bf.Client.App.Mvc.Controllers;
	using Allalio.Bf.Client.App.Mvc.Controllers.EntityArch;
	using Allalio.Bf.Client.App.Mvc.Controllers.FullTextSearch;
	using Allalio.Bf.Client.App.Mvc.Controllers.NotificationView;
	using Allalio.Bf.Client.App.Mvc.Controllers.UserOptions;
	using Allalio.Bf.Client.Configuration;
	using Allalio.Bf.Client.Mvc.Controllers;
	using Allalio.Bf.Client.Mvc.Controllers.AdditionalView;
	using Allalio.Bf.Configuration;
	using Allalio.Bf.Configuration.RibbonBar;

	/// <summary>
	/// Описывает методы и свойства объектов конфигурации пользовательского
	/// клиентского приложения.
	/// </summary>
	public static class BfcClientAppConfigurationExtensions
	{
		#region Extension methods

		public static ICfgClientApplicationSettings ClientApplicationSettings(this IBfcLocalApplicationSettingsProvider configuration)
		{
			// Goes through LocalApplicationSettings to the other overload, so both give the same
			// settings object.
			return configuration.LocalApplicationSettings.ClientApplicationSettings();
		}

		public static ICfgClientApplicationSettings ClientApplicationSettings(this ICfgLocalApplicationSettings configuration)
		{
			// Reads the client application settings as a typed child node of the local application
			// settings.
			return configuration.GetChild<ICfgClientApplicationSettings>(false);
		}

		#endregion Extension methods


		public static IBfRibbonBarBuilder DefaultRibbonNotPageLayout(this IBfRibbonBarBuilder ribbonBarBuilder)
		{
			// Menu items appear in the order added: permission refresh, page settings, preview,
			// print, export, create dashboard, arch mode, user options, then language and About,
			// the last two without the showText argument.
			return ribbonBarBuilder.ApplicationMenu(t => t
							.AddActions<BfcPermissionsUpdateRequestActionConttroller>(showText: true, actionNames: new Expression<Func<BfcPermissionsUpdateRequestActionConttroller, object>>[] { w => w.ActionRefreshPermissions })
							.AddActions<MvcViewPrintingController>(showText: true, actionNames: new Expression<Func<MvcViewPrintingController, object>>[] { c => c.ActionPrintPageSettings, c => c.ActionPrintPreview, c => c.ActionPrint })
							.AddActions<MvcTableViewExportController>(showText: true, actionNames: new Expression<Func<MvcTableViewExportController, object>>[] { c => c.ActionExport })
							.AddActions<MvcChoiceMainViewController>(showText: true, actionNames: new Expression<Func<MvcChoiceMainViewController, object>>[] { c => c.ActionCreateDashboard })
							.AddActions<BfcArchModeActionController>(showText: true, actionNames: new Expression<Func<BfcArchModeActionController, object>>[] { c => c.ActionArchMode })
							.AddActions<BfcUserOptionsOpenViewController>(showText: true, actionNames: new Expression<Func<BfcUserOptionsOpenViewController, object>>[] { c => c.ActionOpenUserOptions })
							.AddActions<MvcLanguageController>(actionNames: new Expression<Func<MvcLanguageController, object>>[] { c => c.ActionLanguageSelect })
							.AddActions<MvcMainFormGeneralActionController>(actionNames: new Expression<Func<MvcMainFormGeneralActionController, object>>[] { c => c.ActionAbout }))
			.ApplicationMenuBottom(t => t.AddActions<MvcMainFormGeneralActionController>(showText: true, actionNames: new Expression<Func<MvcMainFormGeneralActionController, object>>[] { c => c.ActionExit }))

			.StatusBar(t => t.AddActions<BfcNotificationsActionController>(actionNames: new Expression<Func<BfcNotificationsActionController, object>>[] { c => c.ActionStatusBarNotifications })
							.AddActions<BfcMainFormTitleController>(true, actionNames: new Expression<Func<BfcMainFormTitleController, object>>[] { c => c.ActionConnectionInfoText })
							.AddActions<MvcWaitPresenterRxController>(true, actionNames: new Expression<Func<MvcWaitPresenterRxController, object>>[] { c => c.ActionMarqueeProgressBar, c => c.ActionProgressBar, c => c.ActionWaitText })
							.AddActions<MvcAdditionalViewsController>(showText: true, itemStyles: RibbonItemStyles.Large, actionNames: new Expression<Func<MvcAdditionalViewsController, object>>[] { c => c.ActionSubViews }))
			.PageHeaderItems(t => t.AddActions<BfcSearchButtonActionController>(actionNames: new Expression<Func<BfcSearchButtonActionController, object>>[] { c => c.ActionSearch }))
			.QuickItems(t =>
				{
					// The go-back action is registered with all item styles and then placed into
					// the Details view category without text; entity creation follows as a second
					// quick item.
					t.AddViewCategoryAction(t.AddActions<MvcChoiceMainViewController>(RibbonItemStyles.All, actionNames: new Expression<Func<MvcChoiceMainViewController, object>>[] { c => c.ActionGoBack }), BfMainViewCategory.Details, showText: false, itemStyles: RibbonItemStyles.All)
						.AddActions<BfcGeneralActionController>(actionNames: new Expression<Func<BfcGeneralActionController, object>>[] { c => c.ActionEntityCreate });
				});
		}

		/// <summary>
		/// Adds no items and returns the builder as given, so it can sit in a chain without
		/// changing the layout.
		/// </summary>
		public static IBfRibbonBarBuilder DefaultRibbonAdministrativeAndAnaliticsPagesLayout(this IBfRibbonBarBuilder ribbonBarBuilder)
		{
			return ribbonBarBuilder;
		}
	}
}
