// Stand-in for the maker's framework: type skeleton generated from the measured surface; the owner of this folder
// moves each type into a real file with its members and removes it from here.
namespace Allalio.Bf.Client.Mvc
{
    public class BfcApplication { }
    public class BfcMainFormKind { }
    public interface IBfcCommandsSupport { }
    public interface IBfcDatabaseClientViewsConfiguration { }
    public interface IBfcSystemDatabaseClientViewsConfiguration { }
    public interface IChecker { }
    public interface IMvcBaseView { }
    public interface IMvcDataSourceProvider { }
    public interface IMvcModuleManager { }
    public interface IMvcTemplate { }
    public interface IMvcViewCreatingStrategy { }
    public interface IMvcViewSpaceManager { }
    public interface IMvcViewUpdatingStrategy { }
    public class MvcBaseBindingsController { }
    public class MvcBaseController { }
    public class MvcBaseUrlHandler { }
    public class MvcControllerAttribute : System.Attribute { }
    public class MvcControllerFlags { }
    public class MvcEventKeys { }
    public class MvcFirstEventEventArgs { }
    public class MvcUrlHandlerAttribute : System.Attribute { }
    public class MvcViewServiceAttribute : System.Attribute { }
}
namespace Allalio.Bf.Client.Mvc.Actions
{
    public interface IMvcUpdateActionsController { }
    public class MvcActionAttribute : System.Attribute { }
    public class MvcActionConfigurationUpdater { }
    public class MvcActionFlags { }
    public class MvcActionUpdateEventArgs { }
    public class MvcAddEditActionInitializeViewEventArgs { }
    public class MvcBaseAction { }
    public class MvcChoiceAction { }
    public class MvcChoiceActionHandledEventArgs { }
    public class MvcChoiceActionItem { }
    public class MvcChoiceActionItemEventArgs { }
    public class MvcDetailTemplateActionsController { }
    public class MvcGetViewActionCaptionEventArgs { }
    public class MvcSimpleAction { }
    public class MvcTextButtonAction { }
}
namespace Allalio.Bf.Client.Mvc.Actions.Pools
{
    public class MvcWindowClosingEventArgs { }
}
namespace Allalio.Bf.Client.Mvc.Adapters
{
    public interface IMvcCreatingStrategyUpdateKindProvider { }
}
namespace Allalio.Bf.Client.Mvc.Common
{
    public interface IBfcPermissionsUpdateRequestActionConttroller { }
    public interface IMvcDataRefreshingStrategy { }
    public class MvcCheckTopViewIsMainView { }
    public class MvcRibbonForm { }
    public class MvcSplashForm { }
}
namespace Allalio.Bf.Client.Mvc.Configuration
{
    public class BfcNotificationsAlertService { }
    public class BfcWizardForm { }
    public interface ICfgPrintSettings { }
    public interface ICfgViewPrintSettings { }
    public interface IMvcAutoSaveConfigurationService { }
    public interface IMvcEditorProvider { }
    public interface IMvcLocalApplicationConfiguration { }
    public interface IMvcOptionsSubViewInitializer { }
    public class MvcAutoSaveConfigurationServiceNull { }
    public class MvcBaseFilterColumnInfosDataSourceController { }
    public class MvcEditorProvider { }
    public class MvcQueryUpdateAfterCreateEventArgs { }
}
namespace Allalio.Bf.Client.Mvc.Controls
{
    public class BfqRef { }
    public interface IMvcLookupViewNameFinder { }
    public interface IMvcPopupMenuProvider { }
    public interface IMvcViewItemsSupport { }
    public class MvcLookupDialogEdit { }
    public class MvcPopupMenuItem { }
    public class MvcRepositoryItemForInplaceEditInitializationEventArgs { }
}
namespace Allalio.Bf.Client.Mvc.DataSource
{
    public interface ICfgViewFilter { }
    public interface IMvcListServerDataSource { }
    public interface IMvcViewLayoutSupport { }
    public class ListServerEventArgs { }
    public class MvcViewLayoutChangingFlags { }
}
namespace Allalio.Bf.Client.Mvc.MvcUtils
{
    public class MvcBaseDragDropController { }
}
namespace Allalio.Bf.Client.Mvc.Services
{
    public interface IMvcMessagingService { }
    public interface IMvcNotifyIconService { }
    public interface IMvcTimerManager { }
    public interface IMvcViewSpace { }
    public class MvcAlertForm { }
    public class MvcBaseUserFilterTransformationController { }
    public class MvcNotifyIconService { }
    public class MvcWaitFormRx { }
}
namespace Allalio.Bf.Client.Mvc.Services.Reports.Model
{
    public interface IMvcPresetsCounterInfoProvider { }
}
namespace Allalio.Bf.Client.Mvc.Templates
{
    public interface IMvcAdditionalViewChecker { }
    public interface IMvcAdditionalViewSupport { }
    public interface IMvcDockPanelSupport { }
    public interface IMvcFormService { }
    public class MvcBaseCustomObjectDetailViewController<T0,T1> { }
    public class MvcCreatedViews { }
    public class MvcCreatingStrategyUpdateKind { }
    public class MvcFormService { }
    public class MvcGeneralTemplateComponents { }
    public class MvcViewCreatingStrategy { }
    public static class MvcViewExtensions { }
}
namespace Allalio.Bf.Client.Mvc.Views
{
    public class BfcSetupEntityViewPermissionFlagsEventArgs { }
    public class BfdUrlBuilder { }
    public interface IMvcAdditionalView { }
    public interface IMvcAdditionalViewService { }
    public interface IMvcPopupMenuService { }
    public interface IMvcTableView { }
    public interface IMvcUnderControlTextService { }
    public interface IMvcViewFocuseSupport { }
    public interface IMvcViewHitTestSupport { }
    public interface IMvcViewSelectSupport { }
    public class MvcCanActionEventArgs { }
}
namespace Allalio.Bf.Client.Mvc.Views.CalendarView
{
    public interface IMvcCalendarView { }
}
namespace Allalio.Bf.Client.Mvc.Views.ChartView
{
    public interface IBfcChartViewEmptyInterface { }
    public interface IMvcChartView { }
}
namespace Allalio.Bf.Client.Mvc.Views.DateNavigatorView
{
    public interface ICfgNavigatorInfo { }
    public interface IMvcDateNavigatorView { }
}
namespace Allalio.Bf.Client.Mvc.Views.DetailView
{
    public interface IMvcAdditionalDetailViewController { }
    public interface IMvcDataObjectTrackingService { }
    public interface IMvcDetailView { }
}
namespace Allalio.Bf.Client.Mvc.Views.GridView
{
    public interface IMvcGridView { }
    public interface IMvcViewCaptionInfo { }
    public class MvcGetDetailViewInfoEventArgs { }
    public class MvcGridView { }
    public static class MvcInputBoxExtensions { }
    public class MvcToolTipEventArgs { }
}
namespace Allalio.Bf.Client.Mvc.Views.PivotGridView
{
    public interface ICfgPivotGridViewLayout { }
    public interface IMvcPivotGridView { }
}
namespace Allalio.Bf.Client.Mvc.Views.QuickFilters
{
    public interface IMvcFilterRepositoryItemsProvider { }
    public class MvcFilterRepositoryItemCreatedEventArgs { }
    public class MvcGetQuickFilterItemsEventArgs { }
    public class MvcQuickFilterCheckListItemKind { }
}
namespace Allalio.Bf.Client.Mvc.Views.Templates.MessageBroker
{
    public interface IMvcSubViewSupport { }
}
namespace Allalio.Bf.Client.Mvc.Views.TreeView
{
    public interface IMvcLookupViewController { }
    public interface IMvcRepositoryItemView { }
    public interface IMvcTreeView { }
    public class MvcBaseViewEditActionsController { }
    public class MvcGetParentKeyValueEventArgs { }
    public class MvcGetSelectedObjectsForDeleteEventArgs { }
}
