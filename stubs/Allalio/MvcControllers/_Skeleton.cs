// Stand-in for the maker's framework: type skeleton generated from the measured surface; the owner of this folder
// moves each type into a real file with its members and removes it from here.
namespace Allalio.Bf.Client.AdminView
{
    public interface IBfcBaseDataEditDatabaseConfiguration { }
    public interface IBfcObjectDataEditDatabaseConfiguration { }
    public interface IBfcViewsDataEditDatabaseConfiguration { }
}
namespace Allalio.Bf.Client.AdminView.Configuration
{
    public class BfcAdminViewsUpdater { }
}
namespace Allalio.Bf.Client.AdminView.Controllers.Actions
{
    public class BfcAdminDetailViewActionsController { }
    public class BfcAdminViewActionsOfDashboardsController { }
    public class BfcAdminViewActionsOfEntityController { }
    public class BfcAdminViewActionsOfEntityPropertyController { }
    public class BfcAdminViewActionsOfEntityTableController { }
    public class BfcAdminViewActionsOfEnumController { }
    public class BfcAdminViewActionsOfEnumValueController { }
    public class BfcAdminViewActionsOfRegistryFieldController { }
    public class BfcAdminViewActionsOfRegistryPostingController { }
    public class BfcAdminViewActionsOfStorageRegistryController { }
    public class BfcAdminViewActionsOfWorkflowActionController { }
    public class BfcAdminViewActionsOfWorkflowController { }
    public class BfcAdminViewActionsOfWorkflowReasonController { }
    public class BfcAdminViewActionsOfWorkflowStateController { }
    public class BfcAdminViewActionsOfWorkflowTransitionController { }
    public class BfcAdminViewEditDatabaseConfigurationModeActionController { }
    public interface IBfcAdminDetailViewActionsController { }
}
namespace Allalio.Bf.Client.AdminView.Controllers.AdminView
{
    public class BfcAdminEventKeys { }
    public class BfcAdminViewDataRow { }
    public class BfcAdminViewNodesKind { }
    public class BfcAdminViewRefreshDataEventArgs { }
    public interface IBfcAdminRightViewSwitcher { }
    public interface IBfcAdminViewDataRow { }
    public interface IBfcBaseDatabaseConfiguration { }
}
namespace Allalio.Bf.Client.AdminView.Controllers.DetailView
{
    public interface IBfcAdminDetailViewStoreService { }
}
namespace Allalio.Bf.Client.AdminView.Controllers.DetailView.DataObjects
{
    public interface ICfgDetailViewLayout { }
}
namespace Allalio.Bf.Client.AdminView.Controllers.ValidationResultsView
{
    public class BfcValidationResultsViewActionController { }
    public interface IBfcValidationResultsViewInputParameters { }
}
namespace Allalio.Bf.Client.Mvc.Controllers
{
    public class BfcDeletingEntityEventArgs { }
    public class BfcGetDeleteCommandsEventArgs { }
    public class BfcMainFormTitleController { }
    public class BfcPermissionUpdateEventKind { }
    public interface IBfcEntityViewPermissionController { }
    public interface IMvcBindingSource { }
    public interface IMvcControlBindingsProvider { }
    public interface IMvcPermissionsProvider { }
    public interface IMvcViewEditActionsController { }
    public interface IMvcViewNextFocusAndSelectValueProvider { }
    public class MvcAddActionInitialValuesCustomizationEventArgs { }
    public class MvcBaseCustomObjectDataSourceController<T> { }
    public class MvcBindingSource<T> { }
    public class MvcControlBindingsConst { }
    public class MvcCustomDeleteMessageEventArgs { }
    public class MvcEditActionKind { }
    public class MvcHyperLinkClickEventArgs { }
    public class MvcHyperLinkColumnsController { }
    public class MvcLanguageController { }
    public class MvcMainFormGeneralActionController { }
    public class MvcRepositoryItemFilePathEdit { }
    public class MvcViewControlBinding { }
    public class MvcViewControlBindingKind { }
    public class MvcViewDataRefreshingActionController { }
    public class MvcViewState { }
    public class MvcWaitPresenterRxController { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.AdditionalView
{
    public class BfcPermissionsUpdateRequestActionConttroller { }
    public class MvcAdditionalViewsController { }
    public class MvcChoiceMainViewController { }
    public class MvcTableViewExportController { }
    public class MvcViewPrintingController { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.BrowseView
{
    public class MvcUrlHandleException { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.CalendarView
{
    public class MvcCalendarViewActionController { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.ChartView.LayoutEditor
{
    public interface ICfgChartViewAnalyticsLayout { }
    public class MvcChartViewLayoutActionController { }
    public class MvcTableLayoutsActionsController { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.Common
{
    public interface IMvcCommonViewsConfiguration { }
    public interface IMvcTableNextPrevSupport { }
    public class MvcBaseGridDragDropController<T> { }
    public class MvcDragDropContext { }
    public class MvcDragOverEventArgs { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.DetailView
{
    public interface IMvcDetailViewCaptionInfo { }
    public interface IMvcDetailViewGeneralController { }
    public interface IMvcMultipleTemplateControlSocket { }
    public class MvcAdditionalViewCanActivateEventArgs { }
    public class MvcBaseAdditionalDetailViewActionsController { }
    public class MvcBaseDetailViewController { }
    public class MvcBaseDetailViewGeneralController { }
    public class MvcDetailViewState { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.EntityListController
{
    public class MvcPopupMenuShowingEventArgs { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.GenericListSelector
{
    public class MvcBaseBindingSourceController<T> { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.GridView
{
    public interface IBfcConfigurationReloadSupport { }
    public interface IMvcViewPrintingController { }
    public class MvcBaseGridCheckBoxController<T> { }
    public class MvcBaseGridViewController { }
    public class MvcGridViewExpandCollapseGroupsController { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.LayoutSupport2
{
    public interface IMvcConfiguration { }
    public class MvcBehaviorModule { }
    public class MvcCommonViewsConfigurationUpdater { }
    public class MvcLayoutSupportViewsConfigurationUpdater { }
    public class MvcModule { }
    public class MvcTableSettingsModule { }
    public class MvcTargetWindow { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.Navigator
{
    public interface IMvcDropProcessService { }
    public interface IMvcFilterItemWrapper { }
    public class MvcBaseDragDropMainViewController { }
    public class MvcNavigatorReferenceKind { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.NewDataSource
{
    public interface IMvcDataEditService { }
    public interface IMvcDataObjectOptionsProvider { }
    public interface IMvcDataObjectTypeProvider { }
    public interface IMvcDataRefreshingParameters { }
    public class MvcBaseDataSourceController { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.OptionsView
{
    public interface IMvcOptionsSubViewSaveLoadSupport { }
    public interface IMvcRibbonActionContainer { }
    public class MvcBaseOptionsViewController<T> { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.Parameters
{
    public interface IMvcImageSupport { }
    public interface IMvcRefreshingFieldsParameters { }
    public interface IMvcRefreshingFilterParameters { }
    public interface IMvcRefreshingFocuseSelectParameters { }
    public interface IMvcRefreshingLiteModeParameters { }
    public interface IMvcRefreshingTableMetaNameParameters { }
    public interface IMvcViewDataRefreshingActionController { }
    public interface IMvcViewInputDetailInitialStateParameter { }
    public interface IMvcViewInputFieldValuesParameter { }
    public interface IMvcViewInputFocusedSelectedParameter { }
    public interface IMvcViewInputParameters { }
    public class MvcAllowSingleDetailViewInplaceModeEventArgs { }
    public class MvcBreakCreateViewException { }
    public class MvcViewStateMask { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.PivotGridView
{
    public class BfcNotificationViewActionController { }
    public class MvcCheckListActionController { }
    public class MvcNavigatorActionController { }
    public class MvcNavigatorBarDockPanelController { }
    public class MvcNotifyIconAndMinimizeToTrayController { }
    public class MvcPivotChartAppearanceController { }
    public class MvcTableViewLookupActionsController { }
    public class MvcUserFilterController { }
    public class MvcViewInplaceEditActionController { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.QuickFilters
{
    public class MvcGettingFilterByValueCriteriaEventArgs { }
    public class MvcQuickFilterGeneralController { }
    public class MvcQuickFilterSupportViewsConfigurationUpdater { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.TableView
{
    public interface IMvcChoiceMainViewController { }
    public class MvcGetViewVisibleEventArgs { }
}
namespace Allalio.Bf.Client.Mvc.Controllers.TreeView
{
    public class MvcBaseTreeViewController { }
    public class MvcTableViewPreviewColumnActionController { }
    public class MvcTreeViewAfterDragNodes { }
    public class MvcTreeViewExpandAllActionController { }
}
