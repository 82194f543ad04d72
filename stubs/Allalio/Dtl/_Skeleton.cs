// Stand-in for the maker's framework: type skeleton generated from the measured surface; the owner of this folder
// moves each type into a real file with its members and removes it from here.
namespace Allalio.Bf.Client
{
    public class ClientConnectionModule { }
}
namespace Allalio.Bf.Client.Connection
{
    public static class BfcClientConnectionExtensions { }
    public class BfcConnectionSingletone { }
    public interface IBfcConnection { }
    public interface IBfcPacketContext { }
}
namespace Allalio.Bf.Dtl
{
    public class ActiveDirectoryUserKind { }
    public class BfDatabaseFilesMetaData { }
    public class BfdEntityHystoryData { }
    public class BfdHystorySessionItem { }
    public class BfdServerSettingsConst { }
    public class BfdSettingsConst { }
}
namespace Allalio.Bf.Dtl.BasicTypes
{
    public class BfdConfigurationValidateItem { }
    public class BfdDatabases { }
}
namespace Allalio.Bf.Dtl.Commands
{
    public class BfCommandGetNextFollowValue { }
    public class BfCommandSetEntityItemParentValue { }
    public class BfCommandSortingEntityItemTreeLevelAlphabatically { }
    public class BfDatabaseSolutionFlags { }
    public class BfdAdditionalDatabaseInfo { }
    public class BfdCommandCancelEditEntity { }
    public class BfdCommandChangeNotifications { }
    public class BfdCommandCheckMail { }
    public class BfdCommandCommitConfiguration { }
    public class BfdCommandCreateEntity { }
    public class BfdCommandCreateEntityItem { }
    public class BfdCommandCreateEntityLink { }
    public class BfdCommandDatabaseBackup { }
    public class BfdCommandDatabaseCreate { }
    public class BfdCommandDatabaseDelete { }
    public class BfdCommandDatabaseEditProperties { }
    public class BfdCommandDatabaseGetBackupsForRestore { }
    public class BfdCommandDatabaseMigrationToAnotherDatabase { }
    public class BfdCommandDatabaseRestore { }
    public class BfdCommandDatabaseUpdate { }
    public class BfdCommandDeleteBackup { }
    public class BfdCommandDeleteEntity { }
    public class BfdCommandDeleteEntityItem { }
    public class BfdCommandDownloadBackup { }
    public class BfdCommandEditEntityItem { }
    public class BfdCommandEndEditEntity { }
    public class BfdCommandEntityItemMoveToDate { }
    public class BfdCommandGetAccessibleDatabases { }
    public class BfdCommandGetAdditionalDatabasesInfo { }
    public class BfdCommandGetBackupRestoreSharedBufferFolder { }
    public class BfdCommandGetDatabaseBlocking { }
    public class BfdCommandGetDatabases { }
    public class BfdCommandGetEntityHystoryData { }
    public class BfdCommandGetEntityInfo { }
    public class BfdCommandGetEntityInfoByCode { }
    public class BfdCommandGetFile { }
    public class BfdCommandGetTrialInforrmation { }
    public class BfdCommandLicenseKeyAdd { }
    public class BfdCommandLicenseKeyGetList { }
    public class BfdCommandLicenseKeyGetListAsString { }
    public class BfdCommandLicenseKeyRemove { }
    public class BfdCommandLockEntity { }
    public class BfdCommandMailSettingsGet { }
    public class BfdCommandMailSettingsSendTestMail { }
    public class BfdCommandMailSettingsUpdate { }
    public class BfdCommandMarkNotificationAsRead { }
    public class BfdCommandSearchByQuery { }
    public class BfdCommandSelectQuery { }
    public class BfdCommandSetBackupRestoreSharedBufferFolder { }
    public class BfdCommandSetDatabaseActiveState { }
    public class BfdCommandSetDatabaseBlocking { }
    public class BfdCommandSetupEditEntity { }
    public class BfdCommandSubEntityItemSetReference { }
    public class BfdCommandTestFillEntity { }
    public class BfdCommandUploadBackupFinish { }
    public class BfdCommandUploadBackupStart { }
    public class BfdCommandUserDomainAdd { }
    public class BfdCommandUserRemove { }
    public class BfdCommandUserSetPassword { }
    public class BfdCommandValidateEntitiesId { }
    public class BfdCommand_GetMailServiceEvents { }
    public class BfdCommand_GetServerEvents { }
    public class BfdDatabaseProviderKind { }
    public class BfdEntityEditMode { }
    public class BfdEntityEditViewMode { }
    public class BfdEntityInfo { }
    public class BfdEntityRelatedSubViewKind { }
    public class BfdEntiyTreeInsertDirection { }
    public class BfdFileData { }
    public class BfdFullTextSearchResult { }
    public class BfdQueryInfo { }
    public class BfdSubscriptionQueryInfo { }
    public class BfdTimeEventSubscriptionUpdaterJobData { }
    public class BfdViewSearchResultRow { }
    public class GetCaptionEventArgs { }
    public interface IBfdBaseViewSearchResultRow { }
    public interface IDtlCommand { }
}
namespace Allalio.Bf.Dtl.Data
{
    public class BfdBackupMetaData { }
    public class BfdBindingCustomAttribute : System.Attribute { }
    public class BfdBindingEnabledAttribute : System.Attribute { }
    public class BfdBindingReadOnlyAttribute : System.Attribute { }
    public class BfdBindingVisibleAttribute : System.Attribute { }
    public class BfdCommandStorageRegistrySelectQuery { }
    public class BfdDalStorageFactory { }
    public class BfdDeliveryMethodItem { }
    public class BfdEntityItemState { }
    public class BfdEnumTypeAttribute : System.Attribute { }
    public class BfdExecuteOptions { }
    public class BfdQueryField { }
    public class BfdQueryField<T> { }
    public class BfdQueryFieldCollection { }
    public class BfdRangeValuesAttribute : System.Attribute { }
    public class BfdSelectDataByCriteriaPackageData<T> { }
    public class BfdSelectQuery { }
    public class BfdSelectQuery<T> { }
    public class BfdSelectQueryResult { }
    public class BfdSelectTreeKeysByCriteriaPackageData { }
    public class BfdSubsciptionEntityChangedData { }
    public class BfdSubsciptionEntityTimeEventData { }
    public interface IBfdSubscriptionData { }
}
namespace Allalio.Bf.Dtl.Data.AdminDurationSettings
{
    public interface IBfdGeneralDatabaseOptions { }
}
namespace Allalio.Bf.Dtl.Data.AdminLicenseKeyView
{
    public interface IBfdAdminLicenseKeyViewDataRow { }
}
namespace Allalio.Bf.Dtl.Data.AdminMailSettings
{
    public class BfdAdminMailSettingsViewDataRow { }
    public interface IBfdAdminMailSettingsViewDataRow { }
}
namespace Allalio.Bf.Dtl.Data.AdminUserListView
{
    public class BfdAdminUserAddFromDomainDetailViewDataRow { }
    public class BfdAdminUserResetPasswordDetailViewDataRow { }
    public interface IBfdAdminUserAddFromDomainDetailViewDataRow { }
    public interface IBfdAdminUserResetPasswordDetailViewDataRow { }
}
namespace Allalio.Bf.Dtl.Data.Filters
{
    public interface IDBfRoleGridView { }
}
namespace Allalio.Bf.Dtl.Entity
{
    public class BfdEntitySystemLockException { }
}
namespace Allalio.Bf.Dtl.Exceptions
{
    public class BfdAuthenticationException { }
    public class BfdConfigurationInvalidException { }
    public class BfdExchangeServerCertificateInvlaidException { }
    public class BfdInvalidLicenseKeyException { }
    public class BfdLicenseException { }
    public class BfdModulePermissionException { }
    public class BfdPermissionException { }
    public class BfdServerException { }
    public class BfdTrialInformation { }
    public class SaveExceptionResult { }
}
namespace Allalio.Bf.Dtl.Expressions.MemberInfo
{
    public class BfdCommandSubscriptionDeliveryMethodsUpdate { }
}
namespace Allalio.Bf.Dtl.FullTextSearch.Commands
{
    public interface IBfdSearchResultRow { }
}
namespace Allalio.Bf.Dtl.Linq
{
    public class BfdPermissionActionKind { }
}
namespace Allalio.Dtl
{
    public class AllalioServerGreaterVersionException { }
}
namespace Allalio.Dtl.Parts
{
    public class ObjectCreatorEx { }
    public class TypeCache { }
}
