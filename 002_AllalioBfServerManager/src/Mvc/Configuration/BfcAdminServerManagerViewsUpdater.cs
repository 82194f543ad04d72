/*
 * Defines the server manager's admin views and the menus, toolbars, ribbon and status bar around
 * them, working through the fluent builders obtained from the configuration object. It builds
 * three views (a license key grid, a server logging grid, and a mail settings detail view with a
 * nested mail-service logging grid), then attaches bar layouts to those grids, the validation
 * results grid, the main admin detail view and MDI child views. All the work happens in one pass
 * of UpdateConfiguration. The private helpers wrap grid creation so that each grid they make is
 * edit-locked and locally filterable, and has LoadDefaultLayout called after any caller-supplied
 * settings.
 */
namespace Allalio.Bf.ServerManager.Mvc.Configuration
{
	using System;
	using System.Linq;
	using Allalio.Configuration;
	using DevExpress.Data;
	using Allalio.Bf.Dtl.Data.AdminMailSettings;
	using Allalio.Bf.Dtl.Data.AdminLicenseKeyView;
	using Allalio.Bf.Client.AdminView.Controllers.Actions;
	using Allalio.Bf.Client.AdminView.Controllers.AdminView;
	using Allalio.Bf.Client.AdminView.Controllers.DetailView.DataObjects;
	using Allalio.Bf.Client.AdminView.Controllers.EntityWorkflow;
	using Allalio.Bf.Client.AdminView.Controllers.ValidationResultsView;
	using Allalio.Bf.Client.Configuration;
	using Allalio.Bf.Client.Mvc.Controllers;
	using Allalio.Bf.Configuration;
	using Allalio.Bf.Configuration.DefaultBarLayout;
	using Allalio.Bf.Configuration.LoggerView;
	using Allalio.Bf.Configuration.RibbonBar;
	using Allalio.Bf.Configuration.Server;
	using Allalio.Bf.Configuration.ValidationResultsView;
	using Allalio.Bf.Configuration.Views;
	using Allalio.Bf.Configuration.Views.DetailView;
	using Allalio.Bf.Configuration.Views.GridView;
	using Allalio.Bf.ServerManager.Mvc.Controllers;
	using Allalio.Bf.ServerManager.Mvc.DatabaseRefresh;
	using Allalio.Bf.ServerManager.Mvc.LicenseKeyView;
	using Allalio.Bf.ServerManager.Mvc.MailSettingsView;
	using Allalio.Bf.ServerManager.Mvc.MailSettingsView.Events;
	using Allalio.Bf.Client.Mvc.Controllers.TreeView;
	using DevExpress.XtraBars.Ribbon;
	using Allalio.Bf.Client.Mvc.Controllers.QuickFilters;
	
	
	/// <summary>
	/// -2147483648 is int.MinValue, the smallest value an int argument can take; the kind and the
	/// trailing false are passed as they stand.
	/// </summary>
	[AllalioConfigurationUpdaterAttribute(BfConfigurationUpdaterKind.Server, -2147483648, false)]
	public class BfcAdminServerManagerViewsUpdater : IAllalioConfigurationUpdater
	{
		/// <summary>
		/// Takes view builders from configuration.ViewBuilder() and bar layouts from
		/// BarManagerBuilder and RibbonBarBuilder on the same configuration object, defining each
		/// view or layout in a single fluent chain.
		/// </summary>
		public void UpdateConfiguration(IAllalioConfiguration configuration)
		{
			// This one views builder is shared by the view definitions below, including the
			// CreateGridView helper call for the license grid.
			var viewsBuilder = configuration.ViewBuilder();

			// Uses the helper with a null action, so the grid gets LockEditMode and
			// LocalFilteringEnabled and has LoadDefaultLayout run once inside the helper. This
			// chain then sets columns and calls LoadDefaultLayout again at its end. Widths are Key
			// 200, Kind 80, ExpireDate 100 and FullLicense 50. Description is both visible and the
			// preview column and gets no width. Key carries a Count summary, which SummaryVisible
			// turns on in the current layout.
			var adminLicenseKeyViewBuilder = this.CreateGridView<IBfdAdminLicenseKeyViewDataRow>(viewsBuilder, null)
				.SetVisibleColumns(i => i.Key, i => i.Kind, i => i.ExpireDate, i => i.FullLicense, i => i.Description)
				.SetPreviewColumn(i => i.Description)
				.SetColumnProperties(i => i.Key, i => i.Width = 200)
				.SetColumnProperties(i => i.Kind, i => i.Width = 80)
				.SetColumnProperties(i => i.ExpireDate, i => i.Width = 100)
				.SetColumnProperties(i => i.FullLicense, i => i.Width = 50)
				.SetColumnProperties(i => i.Key, i => i.SummaryItemType = SummaryItemType.Count)
				.SetContextProp(
					i => i.ShowViewCaption = AllalioDefBool.True,
					i => i.DisableToolbarCustomize = AllalioDefBool.True)
				.SetupCurrentLayout(i => i.SummaryVisible = true)
				.LoadDefaultLayout();

			// Built straight from viewsBuilder rather than through CreateGridView, so only
			// LocalFilteringEnabled is set here and LockEditMode is not. Rows sort descending by
			// TimeStamp, so the latest entries come first; Level carries a Count summary;
			// Description is the preview column but is not in the visible column list.
			var adminLoggingViewBuilder = viewsBuilder.CreateGridView<IDBfServerLogging>()
				.Set(i => i.LocalFilteringEnabled = true)
				.SetContextProp(
					j => j.HideAllToolbars = AllalioDefBool.False)
				.SetContextProp( 
					j => j.ShowViewCaption = AllalioDefBool.True)
				.SetVisibleColumns(
					j => j.Level, 
					j => j.TimeStamp, 
					j => j.Message,
					j => j.Database,
					j => j.ScopeName,
					j => j.DatabaseUser)
				.SetPreviewColumn(j => j.Description)
				.SetGroupSort(i => i.AddSortDes(j => j.TimeStamp))
				.SetColumnProperties(j => j.Level, j => j.SummaryItemType = SummaryItemType.Count)
				.LoadDefaultLayout();

			// The mail-service logging grid is defined inside SetupSubViews and gets its own
			// LoadDefaultLayout before the outer detail view calls LoadDefaultLayout. It mirrors
			// the server logging grid with three visible columns (Level, TimeStamp, Message) and
			// the same descending TimeStamp sort and Level count.
			var adminMailSettingsViewBuilder = viewsBuilder.CreateDetailView<IBfdAdminMailSettingsViewDataRow>()
				.SetContextProp(
					i => i.ShowViewCaption = AllalioDefBool.True,
					i => i.DisableToolbarCustomize = AllalioDefBool.True)
				.SetupSubViews(i =>
					i.CreateGridView<IDBfMailServiceLogging>()
					.SetContextProp(j => j.HideAllToolbars = AllalioDefBool.False)
					.SetVisibleColumns(j => j.Level, j => j.TimeStamp, j => j.Message)
					.SetPreviewColumn(j => j.Description)
					.SetGroupSort(j => j.AddSortDes(k => k.TimeStamp))
					.SetColumnProperties(j => j.Level, j => j.SummaryItemType = SummaryItemType.Count)
					.LoadDefaultLayout())
				.LoadDefaultLayout();



			// Bar layout for the server logging grid. The popup menu takes copy-to-clipboard from
			// BfcMailServiceEventsViewActionController, plus refresh and preview-column selection;
			// the toolbar offers only refresh.
			configuration.BarManagerBuilder<IDBfServerLogging>(
					Allalio.Bf.Configuration.Views.BfViewKind.GridView)
				.PopupMenu("GeneralPopupMenu", pm =>
					pm.AddActions<BfcMailServiceEventsViewActionController>(
						true,
						c => c.ActionCopyToClipboard)
					.AddActions<MvcViewDataRefreshingActionController>(
						true,
						i => i.ActionRefresh)
					.AddActions<MvcTableViewPreviewColumnActionController>(
						false,
						i => i.ActionPreviewColumnSelect))
				.Toolbar("General", tb =>
					tb.AddActions<MvcViewDataRefreshingActionController>(
						true,
						i => i.ActionRefresh));

			// Same popup menu and toolbar as the server logging grid, applied to the mail-service
			// logging grid nested in the mail settings view; the two blocks are separate, so a
			// change to one does not reach the other.
			configuration.BarManagerBuilder<IDBfMailServiceLogging>(
					Allalio.Bf.Configuration.Views.BfViewKind.GridView)
				.PopupMenu("GeneralPopupMenu", pm =>
					pm.AddActions<BfcMailServiceEventsViewActionController>(
						true,
						c => c.ActionCopyToClipboard)
					.AddActions<MvcViewDataRefreshingActionController>(
						true,
						i => i.ActionRefresh)
					.AddActions<MvcTableViewPreviewColumnActionController>(
						false,
						i => i.ActionPreviewColumnSelect))
				.Toolbar("General", tb =>
					tb.AddActions<MvcViewDataRefreshingActionController>(
						true,
						i => i.ActionRefresh));


			// The flags are OR-ed together, so this layout is keyed on a grid view that can
			// delete, add, edit and copy entities at once; ActionFindNode is the only action,
			// placed in both the popup menu and the toolbar.
			configuration.BarManagerBuilder<IBfcValidationResultsView>(
					Allalio.Bf.Configuration.Views.BfViewKind.GridView,
					Allalio.Bf.Configuration.Views.BfViewFlags.CanDeleteEntities|Allalio.Bf.Configuration.Views.BfViewFlags.CanAddEntities|Allalio.Bf.Configuration.Views.BfViewFlags.CanEditEntities|Allalio.Bf.Configuration.Views.BfViewFlags.CanCopyEntities)
				.PopupMenu("GeneralPopupMenu", pm =>
					pm.AddActions<BfcValidationResultsViewActionController>(
						false,
						i => i.ActionFindNode))
				.Toolbar("General", tb =>
					tb.AddActions<BfcValidationResultsViewActionController>(
						false,
						i => i.ActionFindNode));


			// Bars Layout
			configuration.RibbonBarBuilder<IBfcAdminViewDataRow>(Allalio.Bf.Configuration.Views.BfViewKind.DetailView)
				.ApplicationMenu(m =>
					m.AddActions<MvcLanguageController>(
						true,
						c => c.ActionLanguageSelect)
					.AddActions<MvcMainFormGeneralActionController>(
						true,
						c => c.ActionExit))
				.PageHeaderItems(i => i.AddActions<BfcServerManagerActionsController>(
						c => c.ActionHelp)
					.AddActions<MvcMainFormGeneralActionController>(
						c => c.ActionAbout))
				.Page(
					"General",
					p => p.Group("Main", g =>
							g.AddActions<BfcServerManagerActionsController>(
									RibbonItemStyles.Large,
									c => c.ActionConnectToServer,
									c => c.ActionConnectToDatabase)
								.AddActions<BfcServerManagerActionsController>(
									c => c.ActionDisconnectFromServer,
									c => c.ActionDisconnectFromDatabase))
						.Group("Data", g =>
							g.AddActions<BfcAdminViewActionCommitAndValidateController>(
									true,
									RibbonItemStyles.Large,
									c => c.ActionCommit)
								.AddActions<BfcAdminViewEditDatabaseConfigurationModeActionController>(
									RibbonItemStyles.Large,
									c => c.ActionConfigurationMode)
								.AddActions<BfcAdminViewActionCommitAndValidateController>(
									c => c.ActionValidate)
							.AddActions<BfcDatabaseRefreshActionController>(
								true,
								c => c.ActionRefreshDatabaseData))
						.Group("Options", g =>
							g.AddActions<MvcLanguageController>(
								true,
								c => c.ActionLanguageSelect)));




			// Classic bar layout for the main admin detail view, flagged IsMainView; the ribbon
			// above is registered for the same data row type and view kind. The General menu lists
			// Validate before Commit, while the ribbon's Data group puts Commit first. The status
			// bar holds connection info, the wait presenter's progress bars and text, and skin
			// choice. The popup menu collects add, edit and remove actions from the dashboard,
			// workflow, entity, registry, enum and property controllers, with save, reset, license
			// keys, expand and collapse, refresh and configuration mode after them.
			configuration.BarManagerBuilder<IBfcAdminViewDataRow>(Allalio.Bf.Configuration.Views.BfViewKind.DetailView, Allalio.Bf.Configuration.Views.BfViewFlags.IsMainView)
				.MainMenu(i => i.SubItem("General", si =>
						si.AddActions<BfcServerManagerActionsController>(
									false,
									c => c.ActionConnectToServer,
									c => c.ActionDisconnectFromServer)
								.AddActions<BfcServerManagerActionsController>(
									false,
									c => c.ActionConnectToDatabase,
									c => c.ActionDisconnectFromDatabase)
							.AddActions<BfcAdminViewEditDatabaseConfigurationModeActionController>(false, c => c.ActionConfigurationMode)
							.AddActions<BfcAdminViewActionCommitAndValidateController>(
								true,
								c => c.ActionValidate,
								c => c.ActionCommit)
							.AddActions<BfcDatabaseRefreshActionController>(
								true,
								c => c.ActionRefreshDatabaseData)
							.AddActions<MvcLanguageController>(
								true,
								c => c.ActionLanguageSelect)
							.AddActions<MvcMainFormGeneralActionController>(
								true,
								c => c.ActionExit))
					.SubItem("Help", si =>
						si.AddActions<MvcMainFormGeneralActionController>(
							true,
							c => c.ActionAbout)))
				.StatusBar(i => i.AddActions<BfcMainFormTitleController>(
						true,
						c => c.ActionConnectionInfoText)
					.AddActions<MvcWaitPresenterRxController>(
						true,
						c => c.ActionMarqueeProgressBar,
						c => c.ActionProgressBar,
						c => c.ActionWaitText)
					.AddActions<MvcSkinChoiceController>(c => c.ActionSkins))
				.PopupMenu("GeneralPopupMenu", pm =>
					pm.AddActions<BfcAdminViewActionsOfDashboardsController>(
							false,
							c => c.ActionAdd,
							c => c.ActionEdit,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfWorkflowController>(
							false,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfWorkflowStateController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfWorkflowReasonController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfWorkflowTransitionController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfWorkflowActionController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfEntityController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfStorageRegistryController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfRegistryPostingController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfRegistryFieldController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfEnumValueController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfEnumController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfEntityTableController>(
							false, 
							c => c.ActionAdd, 
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfEntityPropertyController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminDetailViewActionsController>(
							false,
							c => c.ActionSave,
							c => c.ActionReset)
						.AddActions<BfcLicenseViewActionsController>(
							true,
							c => c.ActionAddKey,
							c => c.ActionRemoveKey)
						.AddActions<MvcTreeViewExpandAllActionController>(
							true,
							c => c.ActionExpand,
							c => c.ActionCollapse)
						.AddActions<MvcViewDataRefreshingActionController>(
							true,
							c => c.ActionRefresh)
						.AddActions<BfcAdminViewEditDatabaseConfigurationModeActionController>(
							false,
							c => c.ActionConfigurationMode));

			// Layout keyed by BfcDefaultBarManagerLayoutKind.MdiChildView instead of a data row
			// type. Its General menu matches the main view's except that it has no configuration
			// mode entry, and About is added with false instead of true. Its toolbar gathers save
			// and reset, test mail, license key add and remove, and refresh. Its popup menu drops
			// the dashboard and workflow controllers, as well as configuration mode, and adds the
			// quick filter actions for filtering by value and resetting a column filter.
			configuration.BarManagerBuilder(BfcDefaultBarManagerLayoutKind.MdiChildView)
				.MainMenu(i => i.SubItem("General", si =>
						si.AddActions<BfcServerManagerActionsController>(
									false,
									c => c.ActionConnectToServer,
									c => c.ActionDisconnectFromServer)
								.AddActions<BfcServerManagerActionsController>(
									false,
									c => c.ActionConnectToDatabase,
									c => c.ActionDisconnectFromDatabase)
							.AddActions<BfcAdminViewActionCommitAndValidateController>(
								true,
								c => c.ActionValidate,
								c => c.ActionCommit)
							.AddActions<BfcDatabaseRefreshActionController>(
								true,
								c => c.ActionRefreshDatabaseData)
							.AddActions<MvcLanguageController>(
								true,
								c => c.ActionLanguageSelect)
							.AddActions<MvcMainFormGeneralActionController>(
								true,
								c => c.ActionExit))
					.SubItem("Help", si =>
						si.AddActions<MvcMainFormGeneralActionController>(
							false,
							c => c.ActionAbout)))
				.Toolbar("General", tb =>
					tb.AddActions<BfcAdminDetailViewActionsController>(
							true,
							c => c.ActionSave,
							c => c.ActionReset)
					.AddActions<BfcAdminMailSettingsViewTestMailActionController>(
						true,
						c => c.TestMailAction)
					.AddActions<BfcLicenseViewActionsController>(
						true,
						c => c.ActionAddKey,
						c => c.ActionRemoveKey)                
					.AddActions<MvcViewDataRefreshingActionController>(
						true,
						c => c.ActionRefresh))
				.PopupMenu("GeneralPopupMenu", pm =>
					pm.AddActions<BfcAdminViewActionsOfEntityController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfStorageRegistryController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfRegistryPostingController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfRegistryFieldController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfEnumValueController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfEnumController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfEntityTableController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminViewActionsOfEntityPropertyController>(
							false,
							c => c.ActionAdd,
							c => c.ActionRemove)
						.AddActions<BfcAdminDetailViewActionsController>(
							false,
							c => c.ActionSave,
							c => c.ActionReset)
						.AddActions<BfcLicenseViewActionsController>(
							true,
							c => c.ActionAddKey,
							c => c.ActionRemoveKey)
						.AddActions<MvcTreeViewExpandAllActionController>(
							true,
							c => c.ActionExpand,
							c => c.ActionCollapse)
						.AddActions<MvcViewDataRefreshingActionController>(
							true,
							c => c.ActionRefresh)
						.AddActions<MvcQuickFilterGeneralController>(
							false,
							c => c.ActionFilterByValue,
							c => c.ActionResetColumnFilter));

		}

		/// <summary>
		/// Root variant: passes isRootGrid as true, so the grid ends with DisableExport and
		/// DisablePrinting set to false, and the caller can shape the paired detail view through
		/// detailViewBuilderAction.
		/// </summary>
		private IBfViewBuilder<ICfgGridView, TDataObject, TDataObject, ICfgGridViewLayout> CreateRootGridWithDetailView<TDataObject>(
			IBfViewsBuilder viewsBuilder,
			System.Action<
				IBfViewBuilder<
					ICfgDetailView,
					TDataObject,
					TDataObject,
					ICfgDetailViewLayout>> detailViewBuilderAction)
		{
			return this.CreateGridWithDetailView<TDataObject>(viewsBuilder, true, detailViewBuilderAction);
		}

		/// <summary>
		/// Sub-grid variant: isRootGrid is false, so export and printing are disabled, and the
		/// detail view is built with no customisation because the action is null.
		/// </summary>
		private IBfViewBuilder<ICfgGridView, TDataObject, TDataObject, ICfgGridViewLayout> CreateDetailSubGridWithDetailView<TDataObject>(
			IBfViewsBuilder viewsBuilder)
		{
			return this.CreateGridWithDetailView<TDataObject>(
				viewsBuilder,
				false,
				null);
		}

		/// <summary>
		/// Builds and finalises a detail view for the same data type first, then creates a grid
		/// through CreateGridView that links that detail view through SetupDetailView. For example,
		/// isRootGrid false gives DisableExport = true and DisablePrinting = true.
		/// </summary>
		private IBfViewBuilder<ICfgGridView, TDataObject, TDataObject, ICfgGridViewLayout> CreateGridWithDetailView<TDataObject>(
			IBfViewsBuilder viewsBuilder,
			bool isRootGrid,
			System.Action<
				IBfViewBuilder<
					ICfgDetailView,
					TDataObject,
					TDataObject,
					ICfgDetailViewLayout>> detailViewBuilderAction)
		{
			// The detail view must exist before the grid lambda runs, because SetupDetailView
			// returns this same builder instance.
			var detailViewBuilder = viewsBuilder.CreateDetailView<TDataObject>();
			// A null action, as passed by CreateDetailSubGridWithDetailView, leaves the detail
			// view with only its default settings.
			if (detailViewBuilderAction != null)
			{
				detailViewBuilderAction(detailViewBuilder);
			}
			// Called after the optional action, so the caller's settings are in place when the
			// default layout is loaded.
			detailViewBuilder.LoadDefaultLayout();

			// The grid settings are passed as an action, so CreateGridView applies them after its
			// own base settings and before its LoadDefaultLayout.
			return this.CreateGridView<TDataObject>(
				viewsBuilder,
				i => i
					.SetContextProp(
						j => j.DisableExport = !isRootGrid,
						j => j.DisablePrinting = !isRootGrid)
					.SetupDetailView(j => detailViewBuilder));
		}

		/// <summary>
		/// Shared grid factory: it applies LockEditMode and LocalFilteringEnabled, then the
		/// optional caller action, then LoadDefaultLayout. Because the caller's action runs second,
		/// it can override either base setting.
		/// </summary>
		private IBfViewBuilder<ICfgGridView, TDataObject, TDataObject, ICfgGridViewLayout> CreateGridView<TDataObject>(
			IBfViewsBuilder viewsBuilder,
			System.Action<IBfViewBuilder<ICfgGridView, TDataObject, TDataObject, ICfgGridViewLayout>> gridViewBuilderAction)
		{
			var gridViewBuilder = viewsBuilder.CreateGridView<TDataObject>()
				.Set(i => i.LockEditMode = true)
				.Set(i => i.LocalFilteringEnabled = true);
			// Null is allowed, as in the license key grid, and then only the base settings apply.
			if (gridViewBuilderAction != null)
			{
				gridViewBuilderAction(gridViewBuilder);
			}
			// The value returned by LoadDefaultLayout is handed back, and callers such as the
			// license key grid keep chaining builder methods on it.
			return gridViewBuilder.LoadDefaultLayout();
		}
	}
}
