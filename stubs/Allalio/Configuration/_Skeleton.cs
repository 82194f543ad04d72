// Stand-in for the maker's framework: type skeleton generated from the measured surface; the owner of this folder
// moves each type into a real file with its members and removes it from here.
namespace Allalio.Bf
{
    public class BfSolutionKind { }
    public interface IBfcBackupListView { }
}
namespace Allalio.Bf.Client.Configuration
{
    public class BfcBaseLocalConfiguration { }
    public class BfcConfigurationHelper { }
    public interface IBfcLocalApplicationSettingsProvider { }
    public interface ICfgLocalApplicationSettings { }
    public class MvcSkinChoiceController { }
}
namespace Allalio.Bf.Configuration
{
    public class BfSytemLockFlags { }
    public static class CfgCustomObjectViewConfigurationExtensions { }
    public interface IBfFollowSorting { }
    public interface IBfSystemLock { }
    public interface ICfgRepositoryItem { }
    public interface ICfgTableView { }
    public interface ICfgTableViewItem { }
    public interface ICfgView { }
    public interface IDBfArchivationRule { }
    public interface IDBfEntityArchSupport { }
    public interface IDBfSubEntityItemCheckListView { }
    public interface IDBfSubscription { }
}
namespace Allalio.Bf.Configuration.Cm.Entities
{
    public interface IDBfSubsciptionDeliveryMethod { }
}
namespace Allalio.Bf.Configuration.Controllers
{
    public class BfDatabaseIdSystemAttribute : System.Attribute { }
}
namespace Allalio.Bf.Configuration.Dashboard
{
    public interface IDBfDashboardView { }
}
namespace Allalio.Bf.Configuration.DataModel
{
    public interface IDBFileEditDetailView { }
    public interface IDBfArea { }
    public interface IDBfAreaFieldSupport { }
    public interface IDBfBaseName { }
    public interface IDBfEntityHistoryGridView { }
    public interface IDBfEntityLinkDetailView { }
    public interface IDBfEntityLinkGridView { }
    public interface IDBfFile { }
    public interface IDBfNotificationRecord { }
    public interface IDBfUser { }
    public interface IDBfUserDetailView { }
}
namespace Allalio.Bf.Configuration.Database
{
    public class BfDatabaseActiveState { }
    public class BfDatabaseOperationState { }
    public interface IBfcSelectDatabaseView { }
    public interface ICfgDatabaseSettings { }
    public interface IDBfBaseDatabaseView { }
    public interface IDBfDatabaseDetailView { }
    public interface IDBfDatabaseGridView { }
}
namespace Allalio.Bf.Configuration.DatabaseDataRefresh
{
    public class BfdDatabaseRefreshJobData { }
    public interface IDBfDatabaseRefreshDetailView { }
    public interface IDBfDatabaseRefreshEntityCheckListView { }
}
namespace Allalio.Bf.Configuration.DefaultBarLayout
{
    public class BfcDefaultBarManagerLayoutKind { }
}
namespace Allalio.Bf.Configuration.DuplicateEntity
{
    public class BfDuplicateEntitiesJobData { }
    public class BfJobRecordTableViewRelations { }
    public interface ICfgDuplicateOptionsViewData { }
    public interface IDBfDuplicateEntityOptionGridView { }
    public interface IDBfDuplicateEntityOptionsDetailView { }
    public interface IDBfJobRecord { }
}
namespace Allalio.Bf.Configuration.EntityRelatedSubViews
{
    public interface ICfgEntityRelatedSubView { }
}
namespace Allalio.Bf.Configuration.EntityTemplates
{
    public interface ICfgNamingNode { }
    public interface IDBfEntityTemplate { }
    public interface IDBfEntityTemplateSupport { }
}
namespace Allalio.Bf.Configuration.EntityWorkflow
{
    public class BfWorkflowCustomization { }
    public interface ICfgBaseEntityWorkflowNode { }
    public interface ICfgEntityWorkflowReason { }
    public interface ICfgEntityWorkflowState { }
    public interface IDBfEntityWorkflow { }
}
namespace Allalio.Bf.Configuration.Filter
{
    public class BfClauseChangedMask { }
    public class BfTimeEventOffsetKind { }
    public interface ICfgFilterItem { }
}
namespace Allalio.Bf.Configuration.FullTextSearch
{
    public interface IBfdViewSearchResultRow { }
    public interface ICfgViewEntityNavigationSupport { }
}
namespace Allalio.Bf.Configuration.LoggerView
{
    public class BfConfigurationMode { }
    public class BfRightViewInfo { }
    public class BfViewNameBuilder { }
    public interface IDBfMailServiceLogging { }
    public interface IDBfServerLogging { }
}
namespace Allalio.Bf.Configuration.Notifications
{
    public class BfDeliveryMethodKind { }
    public class BfDeliveryMethodTextFormat { }
    public interface IDBfBaseSubscription { }
    public interface IDBfBaseSubscriptionDetailView { }
    public interface IDBfSubscriptionEntityTimeEventDetailView { }
    public interface IDBfSubscriptionGridView { }
    public interface IDBfTimeEventSubscriptionSupport { }
}
namespace Allalio.Bf.Configuration.OptionsViews
{
    public class BfOptionsSubviewInitializerAttribute : System.Attribute { }
    public class BfUserOptionsAttribute : System.Attribute { }
    public interface IBfDatabaseOptionsView { }
    public interface IBfUserOptionsView { }
    public interface ICfgGeneralUserOptions { }
}
namespace Allalio.Bf.Configuration.Permissions
{
    public interface IDBfRole { }
}
namespace Allalio.Bf.Configuration.Permissions2
{
    public class BfPermissionEntityKind { }
    public class BfRoleKind { }
    public class BfcPermissionsChangedEventArgs { }
    public class BfdPermissionEntityOperationFlags { }
    public interface IDBfPermissionEntityDetailView { }
    public interface IDBfPermissionStorageRegistry { }
}
namespace Allalio.Bf.Configuration.Reports.Templates
{
    public interface IBfEntityTemplateItem { }
}
namespace Allalio.Bf.Configuration.RibbonBar
{
    public class BfFavoriteViewItem { }
    public class BfMainViewCategory { }
    public interface IBfRibbonBarBuilder { }
}
namespace Allalio.Bf.Configuration.Server
{
    public class BfConfigurationUpdaterKind { }
    public interface IBfViewBuilder<T0,T1,T2,T3> { }
}
namespace Allalio.Bf.Configuration.Source.Queries
{
    public interface ICfgFieldInfo { }
}
namespace Allalio.Bf.Configuration.TreeView
{
    public interface ICfgTreeViewContext { }
}
namespace Allalio.Bf.Configuration.ValidationResultsView
{
    public interface IBfcValidationResultsView { }
}
namespace Allalio.Bf.Configuration.Views
{
    public class BfViewFlags { }
    public class BfViewKind { }
    public interface ICfgAdditionalViewInfo { }
}
namespace Allalio.Bf.Configuration.Views.AdminView
{
    public class AdminModule { }
    public interface ICfgAdminView { }
}
namespace Allalio.Bf.Configuration.Views.ChartView
{
    public interface ICfgChartViewAnalyticsItem { }
    public interface ICfgEnum { }
}
namespace Allalio.Bf.Configuration.Views.DetailView
{
    public interface ICfgDetailView { }
    public interface ICfgDetailViewItem { }
}
namespace Allalio.Bf.Configuration.Views.GridView
{
    public interface IBfViewsBuilder { }
    public interface ICfgGridView { }
    public interface ICfgGridViewColumn { }
    public interface ICfgGridViewLayout { }
    public interface ICfgTableViewColumn { }
}
namespace Allalio.Bf.Configuration.Views.PivotGridView
{
    public class BfdAnalyticsDataSettings { }
    public interface ICfgPivotGridView { }
    public interface ICfgPivotGridViewItem { }
}
namespace Allalio.Bf.Server.EntityManager.Configuration
{
    public class BfEntityReferenceResult { }
    public class BfExtractFromArchEntitiesJobData { }
    public class BfPutToArchEntitiesJobData { }
    public class BfdEntityLinkItem { }
    public class BfdEntityLinkSourceKind { }
    public static class CfgEntitiesExtensions { }
    public interface IBfBaseEntityItem { }
    public interface IBfEntityCodeSupport { }
    public interface ICfgEntityInfo { }
    public interface ICfgEntityItemInfo { }
    public interface ICfgEntityItemPropertyInfo { }
    public interface IDBfActiveFlagSupport { }
    public interface IDBfBaseEntityLinkView { }
    public interface IDBfEntityComments { }
    public interface IDBfEntityHyperLink { }
    public interface IDBfEntityLink { }
    public interface IDBfEntityLinks { }
    public interface IDBfEntityLinks<T> { }
    public interface IDBfEntityRegistryRecord { }
    public interface IDBfSubEntityItemCheckListMultipleEditView { }
    public interface IDBfSubscriptionEntityChangedDetailView { }
    public interface IDBfTitleSupport { }
}
namespace Allalio.Bf.Server.EntityManager.Configuration.Extensions
{
    public interface ICfgEntityLoggingField { }
    public interface IDBfEntityHistoryGridViewFilterItems { }
}
namespace Allalio.Bf.Server.EntityManager.Dtl
{
    public interface IBfDeleted { }
    public interface IDBfBaseWorkflowDimensionRecord { }
}
namespace Allalio.Bf.StorageRegistry.Configuration
{
    public class BfStorageRegistryFieldKind { }
    public interface ICfgStorageRegistry { }
    public interface ICfgStorageRegistryField { }
}
namespace Allalio.Configuration
{
    public class AllalioConfigurationNodeAttribute : System.Attribute { }
    public class AllalioConfigurationSchema { }
    public class AllalioConfigurationUpdaterAttribute : System.Attribute { }
    public class AllalioPath { }
    public interface IAllalioConfiguration { }
    public interface IAllalioConfigurationNode { }
    public interface IAllalioConfigurationUpdater { }
    public interface ICfgClientApplicationProperty { }
    public interface ICfgConnectionSettings { }
    public interface ICfgHostHistory { }
    public interface ICfgSiteUrls { }
}
namespace Allalio.Configuration.Common
{
    public interface ICfgStringItem { }
    public interface ICfgStrings { }
}
namespace Allalio.Configuration.Images
{
    public interface ICfgDefaultImageHolder { }
    public interface ICfgImage { }
    public interface ICfgImageHolder { }
    public interface ICfgImages { }
}
namespace Allalio.Configuration.Locale
{
    public interface ICfgSubscriptionEventKind { }
}
namespace Allalio.Configuration.Validation
{
    public class AllalioValidationResult { }
    public class AllalioValidationResultKind { }
    public interface IAllalioException { }
}
namespace Allalio.TableManager.Configuration
{
    public interface IAllalioFormatableValue { }
    public interface ICfgTable { }
    public interface ICfgTableInfo { }
    public interface ICfgTableViewLayout { }
}
namespace Allalio.TableManager.Providers
{
    public class AllalioDatabaseProviderKind { }
}
namespace Vqs.Configuration
{
    public interface IVqsConfiguration { }
    public interface IVqsConfigurationHolder { }
    public class VqsEnumValue { }
}
namespace Vqs.TableManager.Configuration
{
    public interface IVqsBaseRecord { }
}
