/*
 * Sets up the client's default ribbon and bar layouts by placing controller actions into ribbon
 * pages and groups, menus, toolbars, a status bar and popup menus. One configuration updater does
 * this when handed an IAllalioConfiguration. UpdateConfiguration runs fourteen fluent builder
 * chains one after another: two ribbon builders, one additional sub-view ribbon layout and eleven
 * bar manager builders. Each chain is keyed by a layout kind, a string name or a view type. Every
 * action is named by a lambda over its controller type, so the compiler rejects any action member
 * that does not exist. The class keeps no state of its own.
 */
using System.Linq.Expressions;
using DevExpress.XtraBars.Ribbon;
using Allalio.Configuration;

namespace Allalio.Bf.Client.App.Configuration
{
    using Allalio.Bf.Client.App.Mvc.Controllers;
    using Allalio.Bf.Client.App.Mvc.Controllers.DetailView;
    using Allalio.Bf.Client.App.Mvc.Controllers.DuplicateEntity;
    using Allalio.Bf.Client.App.Mvc.Controllers.EntityArch;
    using Allalio.Bf.Client.App.Mvc.Controllers.EntityLinks;
    using Allalio.Bf.Client.App.Mvc.Controllers.EntityReferenceNavigation;
    using Allalio.Bf.Client.App.Mvc.Controllers.EntityTemplates;
    using Allalio.Bf.Client.App.Mvc.Controllers.Files;
    using Allalio.Bf.Client.App.Mvc.Controllers.FullTextSearch;
    using Allalio.Bf.Client.App.Mvc.Controllers.History;
    using Allalio.Bf.Client.App.Mvc.Controllers.NewDataSource;
    using Allalio.Bf.Client.App.Mvc.Controllers.NotificationView;
    using Allalio.Bf.Client.App.Mvc.Controllers.Permissions;
    using Allalio.Bf.Client.App.Mvc.Controllers.SubEntityItemCheckListView;
    using Allalio.Bf.Client.App.Mvc.Controllers.TreeView;
    using Allalio.Bf.Client.App.Mvc.Controllers.UserOptions;
    using Allalio.Bf.Client.App.UrlHandlers;
    using Allalio.Bf.Client.Configuration;
    using Allalio.Bf.Client.Mvc.Controllers;
    using Allalio.Bf.Client.Mvc.Controllers.AdditionalView;
    using Allalio.Bf.Client.Mvc.Controllers.CalendarView;
    using Allalio.Bf.Client.Mvc.Controllers.ChartView.LayoutEditor;
    using Allalio.Bf.Client.Mvc.Controllers.Common;
    using Allalio.Bf.Client.Mvc.Controllers.GridView;
    using Allalio.Bf.Client.Mvc.Controllers.LayoutSupport2;
    using Allalio.Bf.Client.Mvc.Controllers.PivotGridView;
    using Allalio.Bf.Client.Mvc.Controllers.QuickFilters;
    using Allalio.Bf.Client.Mvc.Controllers.TreeView;
    using Allalio.Bf.Client.Mvc.DefaultBarLayout;
    using Allalio.Bf.Configuration;
    using Allalio.Bf.Configuration.DefaultBarLayout;
    using Allalio.Bf.Configuration.RibbonBar;
    using Allalio.Bf.Configuration.Views;
    using Allalio.Configuration;
    using Allalio.Bf.ServerManager.Mvc.UserListView;
    using Allalio.Bf.Configuration.DataModel;

    /// <summary>
    /// The attribute gives this updater the name "DefaultBarManagerLayoutUpdater" plus the
    /// arguments 0 and false. Their meaning belongs to the attribute type and to whatever reads it,
    /// not to this class. To satisfy the interface, the class only has to provide
    /// UpdateConfiguration.
    /// </summary>
    [AllalioConfigurationUpdater("DefaultBarManagerLayoutUpdater", 0, false)]
    public class BfcDefaultBarManagerLayoutUpdater : IAllalioConfigurationUpdater
    {
        /// <summary>
        /// Builds every default layout on the given configuration. It calls the configuration's
        /// builder methods directly, in the order written, and reads nothing back from them. Keys
        /// differ in kind: enum values, the string literals "DashboardLayout" and
        /// "FavoritesEditViews", and one view interface with a view kind and flags. The compiler
        /// checks enum and type keys but not string literals, so a typo in a string key goes
        /// unnoticed until run time. Controllers such as MvcViewDataRefreshingActionController
        /// appear in most chains, so changing or renaming one of their actions touches many places
        /// here.
        /// </summary>
        public void UpdateConfiguration(IAllalioConfiguration configuration)
        {
            // The main ribbon is built in three steps: it starts with
            // DefaultRibbonNotPageLayout(), adds a single "General" page, and ends with
            // DefaultRibbonAdministrativeAndAnaliticsPagesLayout(). The page has six groups:
            // "Navigation", "Data", "View", "SearchActions", "Extended" and "Scheduler". Only
            // "Navigation" passes true as the group's trailing flag, and only "SearchActions"
            // passes an extra "Search" string. Some AddActions calls give a RibbonItemStyles value
            // and others leave it out, taking whatever that overload uses. The leading bool also
            // varies from call to call. For example, the "Data" group adds ActionAdd as Large in
            // one call, then ActionAddSubItem, ActionEdit and ActionDelete with All in a second
            // call on the same controller.
            configuration.RibbonBarBuilder(BfcDefaultBarManagerLayoutKind.Main)
                .DefaultRibbonNotPageLayout()
                .Page("General", p => p
                    .Group("Navigation", g => g
                        .AddActions<MvcChoiceMainViewController>(RibbonItemStyles.All, c => c.ActionGoBack)
                        .AddViewCategoryAction(BfMainViewCategory.Alltime, false, RibbonItemStyles.All), true)
                    .Group("Data", g => g
                        .AddActions<BfcEntityItemEditActionsController>(RibbonItemStyles.Large, c => c.ActionAdd)
                        .AddActions<BfcEntityItemEditActionsController>(RibbonItemStyles.All, c => c.ActionAddSubItem, c => c.ActionEdit, c => c.ActionDelete)
                        .AddActions<BfcUserListActionsController>(true, RibbonItemStyles.All, c => c.ActionAddDomainUserOrGroup)
                        .AddActions<BfcFilesOpenSaveActionsController>(true, RibbonItemStyles.All, c => c.ActionOpenFile, c => c.ActionSaveFile)
                        .AddActions<BfcNotificationViewActionController>(true, RibbonItemStyles.Large, c => c.MarkAllReadAction, c => c.MarkCurrentReadAction)
                        .AddActions<BfcNotificationViewActionController>(RibbonItemStyles.All, c => c.ShowUnreadOnlyAction)
                        .AddActions<BfcDetailViewGeneralEntityItemController>(true, RibbonItemStyles.All, c => c.ActionEntitySave, c => c.ActionEntityCancel, c => c.ActionEntityCancelWithoutClose, c => c.ActionEntityLock, c => c.ActionEntityDelete)
                        .AddActions<BfcDetailViewGeneralEntityItemMultipleEditController>(RibbonItemStyles.All, c => c.ActionEntitySave)
                        .AddActions<MvcViewDataRefreshingActionController>(true, RibbonItemStyles.Large, c => c.ActionRefresh)
                        .AddActions<BfcEntityDetailViewFindActionController>(true, RibbonItemStyles.All, c => c.ActionFindEntity), false)
                    .Group("View", g => g
                        .AddActions<MvcUserFilterController>(true, RibbonItemStyles.Large, c => c.ActionFilter)
                        .AddActions<MvcChartViewLayoutActionController>(RibbonItemStyles.All, c => c.ActionChartWizard)
                        .AddActions<MvcTableLayoutsActionsController>(RibbonItemStyles.All, c => c.ActionCustomizeView, c => c.ActionChoicePresets, c => c.ActionSaveLayout)
                        .AddActions<MvcViewInplaceEditActionController>(true, RibbonItemStyles.Large, c => c.ActionInplaceEditMode)
                        .AddActions<MvcTableViewPreviewColumnActionController>(RibbonItemStyles.Large, c => c.ActionPreviewColumnSelect), false)
                    .Group("SearchActions", g => g
                       .AddActions<BfcSearchViewActionsController>(RibbonItemStyles.All, c => c.ActionSearchGetMore), false, "Search")
                    .Group("Extended", g => g
                        .AddActions<BfcDetailViewGeneralEntityItemController>(true, c => c.ActionPrev, c => c.ActionNext)
                        .AddActions<BfcArchActionsController>(true, RibbonItemStyles.SmallWithText, c => c.ActionPutToArch, c => c.ActionExtractFromArch)
                        .AddActions<BfcEntityItemTreeViewFollowSortingController>(true, c => c.ActionFollowSorting, c => c.ActionMoveUp, c => c.ActionMoveDown)
                        .AddActions<BfcEntityItemGridViewFollowSortingController>(true, c => c.ActionFollowSorting, c => c.ActionMoveUp, c => c.ActionMoveDown)
                        .AddActions<MvcTreeViewExpandAllActionController>(true, c => c.ActionExpandAll, c => c.ActionCollapseAll)
                        .AddActions<MvcGridViewExpandCollapseGroupsController>(true, c => c.ActionExpandAllGroups, c => c.ActionCollapseAll, c => c.ActionAlwaysExpandAll)
                        .AddActions<BfcEntityListTemplateModeController>(true, RibbonItemStyles.Large, c => c.ActionCloseTemplateMode), false)
                    .Group("Scheduler", g => g
                        .AddActions<MvcCalendarViewActionController>(true, RibbonItemStyles.Large, c => c.ActionToday)
                        .AddActions<MvcCalendarViewActionController>(RibbonItemStyles.SmallWithText, c => c.ActionBack, c => c.ActionNext)
                        .AddActions<MvcCalendarViewActionController>(true, RibbonItemStyles.SmallWithText, c => c.ActionZoomIn, c => c.ActionZoomOut)
                        .AddActions<MvcCalendarViewActionController>(true, RibbonItemStyles.Large, c => c.ActionResourceSelect)
                        .AddActions<MvcCalendarViewActionController>(true, c => c.ActionChoiceCalendarView, c => c.ActionGroupType, c => c.ActionDateNaviagtorPosition), false)
                )
                .DefaultRibbonAdministrativeAndAnaliticsPagesLayout();

            // The dashboard ribbon is keyed by the string "DashboardLayout" rather than a layout
            // kind. It uses the same opening and closing default calls as the main ribbon. Its
            // "Navigation" group matches the main ribbon's exactly. "Data" holds only refresh and
            // view customization, and "View" holds the dashboard edit and delete actions of
            // MvcChoiceMainViewController. Those two are added in separate calls, although a
            // single call with two lambdas is used elsewhere for sibling actions. None of these
            // calls pass the leading bool, so every item here uses the overload without it.
            configuration.RibbonBarBuilder("DashboardLayout")
                .DefaultRibbonNotPageLayout()
                .Page("General", p => p
                    .Group("Navigation", g => g
                        .AddActions<MvcChoiceMainViewController>(RibbonItemStyles.All, c => c.ActionGoBack)
                        .AddViewCategoryAction(BfMainViewCategory.Alltime, false, RibbonItemStyles.All), true)
                    .Group("Data", g => g
                        .AddActions<MvcViewDataRefreshingActionController>(RibbonItemStyles.All, c => c.ActionRefresh)
                        .AddActions<MvcTableLayoutsActionsController>(RibbonItemStyles.All, c => c.ActionCustomizeView), false)
                    .Group("View", g => g
                        .AddActions<MvcChoiceMainViewController>(RibbonItemStyles.All, c => c.ActionEditDashboard)
                        .AddActions<MvcChoiceMainViewController>(RibbonItemStyles.All, c => c.ActionDeleteDashboard), false)
                )
                .DefaultRibbonAdministrativeAndAnaliticsPagesLayout();

            // The ribbon for the additional sub-view is built by RibbonAdditionalSubViewLayout,
            // not RibbonBarBuilder, and wraps its page in a page category named "AdditionalView".
            // The category colour is FromArgb(192, 255, 192), an RGB light green with red and blue
            // at 192 and green at 255. Its single "General" page has a "Main" group and a "View"
            // group. These hold many of the main ribbon's actions in compact form: one item per
            // set is Large and the rest are SmallWithText. For instance, ActionEntitySave is Large
            // while cancel, lock and delete follow as SmallWithText.
            configuration.RibbonAdditionalSubViewLayout(BfcDefaultBarManagerLayoutKind.AdditionalView)
                .PageCategory("AdditionalView", System.Drawing.Color.FromArgb(192, 255, 192), pc => pc
                    .Page("General", p => p
                        .Group("Main", g => g
                            .AddActions<BfcEntityItemEditActionsController>(true, RibbonItemStyles.Large, c => c.ActionAdd)
                            .AddActions<BfcEntityItemEditActionsController>(RibbonItemStyles.SmallWithText, c => c.ActionAddSubItem, c => c.ActionEdit, c => c.ActionDelete)
                            .AddActions<BfcDetailViewGeneralEntityItemController>(true, RibbonItemStyles.Large, c => c.ActionEntitySave)
                            .AddActions<BfcDetailViewGeneralEntityItemController>(RibbonItemStyles.SmallWithText, c => c.ActionEntityCancel, c => c.ActionEntityLock, c => c.ActionEntityDelete)
                            .AddActions<BfcDetailViewGeneralEntityItemMultipleEditController>(RibbonItemStyles.Large, c => c.ActionEntitySave)
                            .AddActions<BfcDetailViewGeneralEntityItemController>(true, RibbonItemStyles.SmallWithText, c => c.ActionPrev, c => c.ActionNext)
                            .AddActions<MvcViewDataRefreshingActionController>(true, RibbonItemStyles.Large, c => c.ActionRefresh)
                            .AddActions<BfcNotificationViewActionController>(true, RibbonItemStyles.Large, c => c.MarkCurrentReadAction)
                            .AddActions<BfcNotificationViewActionController>(RibbonItemStyles.SmallWithText, c => c.MarkAllReadAction, c => c.ShowUnreadOnlyAction), false)
                        .Group("View", g => g
                            .AddActions<BfcArchActionsController>(true, RibbonItemStyles.SmallWithText, c => c.ActionPutToArch, c => c.ActionExtractFromArch)
                            .AddActions<BfcEntityItemTreeViewFollowSortingController>(true, RibbonItemStyles.SmallWithText, c => c.ActionFollowSorting, c => c.ActionMoveUp, c => c.ActionMoveDown)
                            .AddActions<BfcEntityItemGridViewFollowSortingController>(true, RibbonItemStyles.SmallWithText, c => c.ActionFollowSorting, c => c.ActionMoveUp, c => c.ActionMoveDown)
                            .AddActions<MvcTreeViewExpandAllActionController>(true, RibbonItemStyles.SmallWithText, c => c.ActionExpand, c => c.ActionCollapse)
                            .AddActions<MvcTableLayoutsActionsController>(true, RibbonItemStyles.SmallWithText, c => c.ActionChoicePresets, c => c.ActionSaveLayout, c => c.ActionCustomizeView), false)
                    )
                );

            // The main bar manager defines a status bar, a main menu, two toolbars and three popup
            // menus. The status bar shows the connection info text, the wait and progress
            // indicators and the sub-view switcher. The main menu has "File", "View" and "Help"
            // sub-items. After them comes BfcSearchButtonActionController's ActionSearch, added at
            // menu level rather than inside a sub-item. The "Actions" toolbar, "Search" toolbar
            // and "GeneralPopupMenu" repeat many ribbon actions. "SystemTrayPopupMenu" and
            // "AlertPopupMenu" hold only tray and notification alert actions.
            configuration.BarManagerBuilder(BfcDefaultBarManagerLayoutKind.Main)
                .StatusBar(i => i
                    .AddActions<BfcMainFormTitleController>(true, c => c.ActionConnectionInfoText)
                    .AddActions<MvcWaitPresenterRxController>(true, c => c.ActionMarqueeProgressBar, c => c.ActionProgressBar, c => c.ActionWaitText)
                    .AddActions<MvcAdditionalViewsController>(false, c => c.ActionSubViews)
                )
                .MainMenu(i => i
                    .SubItem("File", si => si
                        .AddActions<BfcPermissionsUpdateRequestActionConttroller>(true, c => c.ActionRefreshPermissions)
                        .AddActions<MvcViewPrintingController>(true, c => c.ActionPrintPageSettings, c => c.ActionPrintPreview, c => c.ActionPrint)
                        .AddActions<MvcTableViewExportController>(true, c => c.ActionExport)
                        .AddActions<MvcLanguageController>(c => c.ActionLanguageSelect)
                        .AddActions<MvcMainFormGeneralActionController>(true, c => c.ActionExit)
                    )
                    .SubItem("View", si => si
                        .AddActions<MvcNavigatorBarDockPanelController>(false, c => c.ActionViewNavigatorBar)
                        .AddActions<MvcGridViewExpandCollapseGroupsController>(true, c => c.ActionExpandAllGroups, c => c.ActionCollapseAll)
                        .AddActions<MvcGridViewExpandCollapseGroupsController>(false, c => c.ActionAlwaysExpandAll)
                        .AddActions<MvcTreeViewExpandAllActionController>(true, c => c.ActionExpandAll, c => c.ActionCollapseAll)
                        .AddActions<MvcViewInplaceEditActionController>(true, c => c.ActionInplaceEditMode)
                        .AddActions<BfcEntityItemGridViewFollowSortingController>(true, c => c.ActionMoveUp, c => c.ActionMoveDown)
                        .AddActions<BfcEntityItemGridViewFollowSortingController>(true, c => c.ActionFollowSorting)
                        .AddActions<BfcEntityItemTreeViewFollowSortingController>(true, c => c.ActionMoveUp, c => c.ActionMoveDown)
                        .AddActions<BfcEntityItemTreeViewFollowSortingController>(true, c => c.ActionFollowSorting)
                        .AddActions<MvcTableViewPreviewColumnActionController>(false, c => c.ActionPreviewColumnSelect)
                        .AddActions<MvcTableLayoutsActionsController>(false, c => c.ActionChoicePresets, c => c.ActionSaveLayout)
                        .AddActions<MvcTableLayoutsActionsController>(true, c => c.ActionCustomizeView)
                        .AddActions<BfcUserOptionsOpenViewController>(true, c => c.ActionOpenUserOptions)
                        .AddActions<MvcCalendarViewActionController>(true, c => c.ActionChoiceCalendarView)
                        .AddActions<MvcCalendarViewActionController>(true, c => c.ActionGroupType)
                        .AddActions<MvcCalendarViewActionController>(true, c => c.ActionResourceSelect)
                    )
                    .SubItem("Help", si => si
                        .AddActions<MvcMainFormGeneralActionController>(c => c.ActionAbout)
                    )
                    .AddActions<BfcSearchButtonActionController>(true, c => c.ActionSearch)
                )
                .Toolbar("Actions", i => i
                    .AddActions<MvcCheckListActionController>(true, c => c.ActionCheckAll, c => c.ActionUncheckAll)
                    .AddActions<BfcEntityItemEditActionsController>(true, c => c.ActionAdd, c => c.ActionAddSubItem, c => c.ActionEdit, c => c.ActionDelete)
                    .AddActions<BfcUserListActionsController>(true, c => c.ActionAddDomainUserOrGroup)
                    .AddActions<BfcFilesOpenSaveActionsController>(true, c => c.ActionOpenFile, c => c.ActionSaveFile)
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                    .AddActions<MvcUserFilterController>(true, c => c.ActionFilter)
                    .AddActions<BfcEntityItemGridViewFollowSortingController>(true, c => c.ActionMoveUp, c => c.ActionMoveDown)
                    .AddActions<BfcEntityItemGridViewFollowSortingController>(true, c => c.ActionFollowSorting)
                    .AddActions<BfcEntityItemTreeViewFollowSortingController>(true, c => c.ActionMoveUp, c => c.ActionMoveDown)
                    .AddActions<BfcEntityItemTreeViewFollowSortingController>(true, c => c.ActionFollowSorting)
                    .AddActions<BfcNotificationViewActionController>(true, c => c.MarkAllReadAction, c => c.MarkCurrentReadAction)
                    .AddActions<BfcNotificationViewActionController>(true, c => c.ShowUnreadOnlyAction)
                    .AddActions<MvcCalendarViewActionController>(true, c => c.ActionChoiceCalendarView)
                    .AddActions<MvcCalendarViewActionController>(true, c => c.ActionGroupType)
                    .AddActions<MvcCalendarViewActionController>(true, c => c.ActionResourceSelect)
                    .AddActions<MvcCalendarViewActionController>(true, c => c.ActionToday)
                    .AddActions<MvcCalendarViewActionController>(true, c => c.ActionBack, c => c.ActionNext)
                    .AddActions<MvcCalendarViewActionController>(true, c => c.ActionZoomIn, c => c.ActionZoomOut)
                    .AddActions<MvcCalendarViewActionController>(true, c => c.ActionDateNaviagtorPosition)
                    .AddActions<MvcTableViewPreviewColumnActionController>(false, c => c.ActionPreviewColumnSelect)
                    .AddActions<MvcTableLayoutsActionsController>(false, c => c.ActionChoicePresets, c => c.ActionSaveLayout)
                    .AddActions<MvcTableLayoutsActionsController>(true, c => c.ActionCustomizeView)
                )
                .Toolbar("Search", i => i
                    .AddActions<BfcSearchViewActionsController>(true, c => c.ActionSearchGetMore)
                )
                .PopupMenu("GeneralPopupMenu", i => i
                    .AddActions<MvcCheckListActionController>(true, c => c.ActionCheckAll, c => c.ActionUncheckAll)
                    .AddActions<BfcSubEntityItemGridCheckBoxMultipleEditController>(true, c => c.ActionReset, c => c.ActionResetAll)
                    .AddActions<BfcNotificationViewActionController>(true,
                            c => c.MarkAllReadAction, c => c.MarkCurrentReadAction, c => c.MarkCurrentUnreadAction)
                    .AddActions<BfcSearchViewActionsController>(true, c => c.ActionSearchGetMore)
                    .AddActions<BfcArchActionsController>(true, c => c.ActionPutToArch, c => c.ActionExtractFromArch)
                    .AddActions<BfcEntityItemEditActionsController>(true, c => c.ActionAdd, c => c.ActionAddSubItem, c => c.ActionEdit, c => c.ActionDelete)
                    .AddActions<BfcDuplicateEntityActionController>(false, c => c.ActionDuplicateEntity)
                    .AddActions<BfAddEntityLinkActionController>(false, c => c.ActionAddEntityLink)
                    .AddActions<BfcEditTemplateActionController>(true, c => c.ActionEditTemplateContent, c => c.ActionDuplicateTemplate)
                    .AddActions<BfcUserListActionsController>(true, c => c.ActionResetPassword, c => c.ActionAddDomainUserOrGroup)
                    .AddActions<BfcRoleListActionsController>(true, c => c.ActionResetPassword)
                    .AddActions<BfcFilesOpenSaveActionsController>(true, c => c.ActionOpenFile, c => c.ActionSaveFile)
                    .AddActions<BfcEntityFindViewActionsController>(true, c => c.ActionViewEntity, c => c.ActionFindEntity)
                    .AddActions<MvcTreeViewExpandAllActionController>(true, c => c.ActionExpand, c => c.ActionCollapse)
                    .AddActions<BfcEntityItemTreeViewFollowSortingController>(true, c => c.ActionSortAlphabatically)
                    .AddActions<BfcEntityItemGridViewFollowSortingController>(true, c => c.ActionSortAlphabatically)
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                    .AddActions<MvcUserFilterController>(true, c => c.ActionFilter)
                    .AddActions<MvcQuickFilterGeneralController>(false, c => c.ActionFilterByValue, c => c.ActionResetColumnFilter)
                    .AddActions<BfcEntityReferenceContextActionController>(false, c => c.ActionFindEntityByReference, c => c.ActionViewEntityByReference)
                    .AddActions<BfcGotoRelatedEntitiesActionController>(false, c => c.ActionGotoRelatedEntities)
                )
                .PopupMenu("SystemTrayPopupMenu", i => i
                    .AddActions<MvcNotifyIconAndMinimizeToTrayController>(false, c => c.ShowHideTrayMenuAction)
                    .AddActions<BfcGeneralActionController>(false, c => c.ActionEntityCreate)
                    .AddActions<MvcMainFormGeneralActionController>(false, c => c.ActionAbout)
                    .AddActions<MvcMainFormGeneralActionController>(false, c => c.ActionExitTray)
                )
                .PopupMenu("AlertPopupMenu", i => i
                    .AddActions<BfcNotificationsActionController>(true, c => c.ActionAlertMenuMarkAsRead)
                    .AddActions<BfcNotificationsActionController>(true, c => c.ActionAlertViewEntity, c => c.ActionAlertFindEntity)
                );

            // The DataModel layout passes an empty lambda to MainMenu, so a main menu is declared
            // with no items. The "EntityMenuButton" popup comes from
            // BfcEntityItemLookupFieldAddNewObjectButtonController: view and find entity in one
            // call, add entity in a second. The "General" toolbar mirrors the main ribbon's entity
            // detail actions: save, cancel, cancel without close, lock, delete, and prev/next. It
            // also carries refresh, find, go-to-related and the table layout actions.
            // ActionGotoRelatedEntities is the only call in this toolbar with false as the leading
            // bool.
            configuration.BarManagerBuilder(BfcDefaultBarManagerLayoutKind.DataModel)
                .MainMenu(i => { })
                .PopupMenu("EntityMenuButton", i => i
                    .AddActions<BfcEntityItemLookupFieldAddNewObjectButtonController>(true, c => c.ActionViewEntity, c => c.ActionFindEntity)
                    .AddActions<BfcEntityItemLookupFieldAddNewObjectButtonController>(true, c => c.ActionAddEntity)
                )
                .Toolbar("General", i => i
                    .AddActions<BfcDetailViewGeneralEntityItemController>(true, c => c.ActionEntitySave, c => c.ActionEntityCancel, c => c.ActionEntityCancelWithoutClose, c => c.ActionEntityLock, c => c.ActionEntityDelete)
                    .AddActions<BfcDetailViewGeneralEntityItemMultipleEditController>(true, c => c.ActionEntitySave)
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                    .AddActions<BfcDetailViewGeneralEntityItemController>(true, c => c.ActionPrev, c => c.ActionNext)
                    .AddActions<BfcEntityDetailViewFindActionController>(true, c => c.ActionFindEntity)
                    .AddActions<BfcGotoRelatedEntitiesActionController>(false, c => c.ActionGotoRelatedEntities)
                    .AddActions<MvcTableLayoutsActionsController>(true, c => c.ActionChoicePresets, c => c.ActionSaveLayout)
                    .AddActions<MvcTableLayoutsActionsController>(true, c => c.ActionCustomizeView)
                );

            // The Administrative layout also declares an empty main menu. Its toolbar holds
            // check/uncheck all plus add, edit and delete. ActionAddSubItem is left out of the
            // toolbar, but the popup menu includes it. The popup starts with the quick filter
            // actions and reference lookups, then archive, check-list, checkbox reset and edit
            // actions, and ends with duplicate, refresh and filter. Duplicate and the quick filter
            // actions are the two calls here that pass false.
            configuration.BarManagerBuilder(BfcDefaultBarManagerLayoutKind.Administrative)
                .MainMenu(i => { })
                .Toolbar("Actions", i => i
                    .AddActions<MvcCheckListActionController>(true, c => c.ActionCheckAll, c => c.ActionUncheckAll)
                    .AddActions<BfcEntityItemEditActionsController>(true, c => c.ActionAdd, c => c.ActionEdit, c => c.ActionDelete)
                )
                .PopupMenu("GeneralPopupMenu", i => i
                    .AddActions<MvcQuickFilterGeneralController>(false, c => c.ActionFilterByValue, c => c.ActionResetColumnFilter)
                    .AddActions<BfcEntityReferenceContextActionController>(true, c => c.ActionFindEntityByReference, c => c.ActionViewEntityByReference)
                    .AddActions<BfcArchActionsController>(true, c => c.ActionPutToArch, c => c.ActionExtractFromArch)
                    .AddActions<MvcCheckListActionController>(true, c => c.ActionCheckAll, c => c.ActionUncheckAll)
                    .AddActions<BfcSubEntityItemGridCheckBoxMultipleEditController>(true, c => c.ActionReset, c => c.ActionResetAll)
                    .AddActions<BfcEntityItemEditActionsController>(true, c => c.ActionAdd, c => c.ActionAddSubItem, c => c.ActionEdit, c => c.ActionDelete)
                    .AddActions<BfcDuplicateEntityActionController>(false, c => c.ActionDuplicateEntity)
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                    .AddActions<MvcUserFilterController>(true, c => c.ActionFilter)
                );

            // The UserLookup layout puts MvcTableViewLookupActionsController's ActionSelect first
            // in its toolbar, ahead of the edit actions. In the popup menu the order is reversed,
            // with edit actions first and ActionSelect second. The popup adds grid group
            // expand/collapse and the preview column choice, which the toolbar lacks.
            // ActionAlwaysExpandAll is added in its own call with false, apart from the other two
            // group actions, as in the main menu's "View" sub-item.
            configuration.BarManagerBuilder(BfcDefaultBarManagerLayoutKind.UserLookup)
                .Toolbar("Actions", i => i
                    .AddActions<MvcTableViewLookupActionsController>(true, c => c.ActionSelect)
                    .AddActions<BfcEntityItemEditActionsController>(true, c => c.ActionAdd, c => c.ActionAddSubItem, c => c.ActionEdit, c => c.ActionDelete)
                    .AddActions<MvcTreeViewExpandAllActionController>(true, c => c.ActionExpand, c => c.ActionCollapse)
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                )
                .PopupMenu("GeneralPopupMenu", i => i
                    .AddActions<BfcEntityItemEditActionsController>(true, c => c.ActionAdd, c => c.ActionAddSubItem, c => c.ActionEdit, c => c.ActionDelete)
                    .AddActions<MvcTableViewLookupActionsController>(true, c => c.ActionSelect)
                    .AddActions<MvcTreeViewExpandAllActionController>(true, c => c.ActionExpand, c => c.ActionCollapse)
                    .AddActions<MvcGridViewExpandCollapseGroupsController>(true, c => c.ActionExpandAllGroups, c => c.ActionCollapseAll)
                    .AddActions<MvcGridViewExpandCollapseGroupsController>(false, c => c.ActionAlwaysExpandAll)
                    .AddActions<MvcTableViewPreviewColumnActionController>(true, c => c.ActionPreviewColumnSelect)
                );

            // The Navigator toolbar carries MvcNavigatorActionController's four actions (set,
            // reset, include-nulls check and active check) plus refresh. Its popup menu is for
            // tree editing: edit actions, duplicate, move up/down, sort alphabetically,
            // expand/collapse and refresh. Within the same controller, ActionMoveUp/ActionMoveDown
            // pass true while ActionSortAlphabatically passes false, so the two are in separate
            // calls.
            configuration.BarManagerBuilder(BfcDefaultBarManagerLayoutKind.Navigator)
                .Toolbar("Actions", i => i
                    .AddActions<MvcNavigatorActionController>(true, c => c.ActionSet, c => c.ActionReset, c => c.ActionIncludeNullsCheck, c => c.ActionActiveCheck)
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                )
                .PopupMenu("GeneralPopupMenu", i => i
                    .AddActions<BfcEntityItemEditActionsController>(true, c => c.ActionAdd, c => c.ActionAddSubItem, c => c.ActionEdit, c => c.ActionDelete)
                    .AddActions<BfcDuplicateEntityActionController>(false, c => c.ActionDuplicateEntity)
                    .AddActions<BfcEntityItemTreeViewFollowSortingController>(true, c => c.ActionMoveUp, c => c.ActionMoveDown)
                    .AddActions<BfcEntityItemTreeViewFollowSortingController>(false, c => c.ActionSortAlphabatically)
                    .AddActions<MvcTreeViewExpandAllActionController>(true, c => c.ActionExpand, c => c.ActionCollapse)
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                );

            // This layout passes false as the leading bool for the edit actions in both its
            // toolbar and its popup menu. Every other layout in this method passes true for that
            // same set. Its popup also offers view/find entity, file open/save and grid group
            // expand/collapse. As in the user lookup layout, ActionAlwaysExpandAll sits in a
            // separate call with false.
            configuration.BarManagerBuilder(BfcDefaultBarManagerLayoutKind.EntityListSelectMultipleUsingDataSourceView)
                .Toolbar("Actions", i => i
                    .AddActions<BfcEntityItemEditActionsController>(false, c => c.ActionAdd, c => c.ActionAddSubItem, c => c.ActionEdit, c => c.ActionDelete)
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                )
                .PopupMenu("GeneralPopupMenu", i => i
                    .AddActions<BfcEntityItemEditActionsController>(false, c => c.ActionAdd, c => c.ActionAddSubItem, c => c.ActionEdit, c => c.ActionDelete)
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                    .AddActions<BfcEntityFindViewActionsController>(true, c => c.ActionViewEntity, c => c.ActionFindEntity)
                    .AddActions<BfcFilesOpenSaveActionsController>(true, c => c.ActionOpenFile, c => c.ActionSaveFile)
                    .AddActions<MvcGridViewExpandCollapseGroupsController>(true, c => c.ActionExpandAllGroups, c => c.ActionCollapseAll)
                    .AddActions<MvcGridViewExpandCollapseGroupsController>(false, c => c.ActionAlwaysExpandAll)
                );

            // The entity history grid's layout is the one chain keyed by a view type,
            // IDBfEntityHistoryGridView, together with BfViewKind.Grid and BfViewFlags.None,
            // rather than by a layout kind or a name. BfHistoryGridViewActionsController's
            // ActionSortDirection appears in both the toolbar and the popup menu, passing false
            // both times. The popup also brings together all three group expand/collapse actions
            // in one call, plus the print and export actions that the main bar manager keeps in
            // its "File" sub-item.
            configuration.BarManagerBuilder<IDBfEntityHistoryGridView>(BfViewKind.Grid, BfViewFlags.None)
                .Toolbar("Actions", i => i
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                    .AddActions<MvcUserFilterController>(true, c => c.ActionFilter)
                    .AddActions<BfHistoryGridViewActionsController>(false, c => c.ActionSortDirection)
                )
                .PopupMenu("GeneralPopupMenu", i => i
                    .AddActions<BfHistoryGridViewActionsController>(false, c => c.ActionSortDirection)
                    .AddActions<MvcGridViewExpandCollapseGroupsController>(true, c => c.ActionExpandAllGroups, c => c.ActionCollapseAll, c => c.ActionAlwaysExpandAll)
                    .AddActions<MvcViewPrintingController>(true, c => c.ActionPrintPageSettings, c => c.ActionPrintPreview, c => c.ActionPrint)
                    .AddActions<MvcTableViewExportController>(true, c => c.ActionExport)
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                );

            // This layout defines only a "GeneralPopupMenu", with no toolbar or main menu. The
            // menu holds view customization, refresh and filter. ActionCustomizeView is added
            // through the overload without the leading bool, while the other two pass true.
            configuration.BarManagerBuilder(BfcDefaultBarManagerLayoutKind.EntityListForUnevenGridColumnListPopupMenu)
                .PopupMenu("GeneralPopupMenu", i => i
                    .AddActions<MvcTableLayoutsActionsController>(c => c.ActionCustomizeView)
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                    .AddActions<MvcUserFilterController>(true, c => c.ActionFilter)
                );

            // The pivot chart layout editor has only a popup menu. It holds
            // MvcPivotChartAppearanceController's chart type choice plus the same print and export
            // actions used in the history grid popup.
            configuration.BarManagerBuilder(BfcDefaultBarManagerLayoutKind.PivotChartViewLayOutEditor)
                .PopupMenu("GeneralPopupMenu", i => i
                    .AddActions<MvcPivotChartAppearanceController>(true, c => c.ActionChoiceChartView)
                    .AddActions<MvcViewPrintingController>(true, c => c.ActionPrintPageSettings, c => c.ActionPrintPreview, c => c.ActionPrint)
                    .AddActions<MvcTableViewExportController>(true, c => c.ActionExport)
                );

            // The chart layout editor's popup menu adds ActionCustomizeView and ActionChartWizard
            // through the overload without the leading bool, then filter and refresh with true.
            // The chart wizard action also appears in the main ribbon's "View" group. Renaming it
            // in MvcChartViewLayoutActionController therefore affects both places.
            configuration.BarManagerBuilder(BfcDefaultBarManagerLayoutKind.ChartViewLayOutEditor)
                .PopupMenu("GeneralPopupMenu", i => i
                    .AddActions<MvcTableLayoutsActionsController>(c => c.ActionCustomizeView)
                    .AddActions<MvcChartViewLayoutActionController>(c => c.ActionChartWizard)
                    .AddActions<MvcUserFilterController>(true, c => c.ActionFilter)
                    .AddActions<MvcViewDataRefreshingActionController>(true, c => c.ActionRefresh)
                );

            // The favorites editor layout is keyed by the string "FavoritesEditViews". Its toolbar
            // and popup menu get the same four BfcFavoritesOptionsController actions in the same
            // order: move up, move down, add to favorite, remove from favorite. Neither call
            // passes the leading bool. Any action added or removed in one of them has to be
            // repeated in the other to keep the two identical.
            configuration.BarManagerBuilder("FavoritesEditViews")
                .Toolbar("Actions", i => i
                    .AddActions<BfcFavoritesOptionsController>(c => c.ActionMoveUp, c => c.ActionMoveDown, c => c.ActionAddToFavorite, c => c.ActionRemoveFromFavorite)
                )
                .PopupMenu("GeneralPopupMenu", i => i
                    .AddActions<BfcFavoritesOptionsController>(c => c.ActionMoveUp, c => c.ActionMoveDown, c => c.ActionAddToFavorite, c => c.ActionRemoveFromFavorite)
                );
        }
    }
}
