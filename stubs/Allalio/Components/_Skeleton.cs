// Stand-in for the maker's framework: type skeleton generated from the measured surface; the owner of this folder
// moves each type into a real file with its members and removes it from here.
namespace Allalio
{
    public class AllalioDefBool { }
}
namespace Allalio.Bf.Client.Actions
{
    public static class CfgImagesExtensions { }
}
namespace Allalio.Bf.Client.Ext.Utils
{
    public interface IBfcFileWatcher { }
}
namespace Allalio.Bf.Client.Forms
{
    public class BfcBaseQueryForm { }
}
namespace Allalio.Cm.Shared
{
    public interface IDBfEmailTemplate { }
}
namespace Allalio.Components
{
    public class AllalioAppKernel { }
    public class AllalioDisplayNameAttribute : System.Attribute { }
    public class AllalioEditorAttribute : System.Attribute { }
    public class AllalioEditorKind { }
    public class AllalioPaths { }
    public static class AllalioStringExtensions { }
    public class ReflectOn<T> { }
    public class SW_ { }
}
namespace Allalio.Components.ActiveDirectory
{
    public class AllalioActiveDirectoryHelper { }
}
namespace Allalio.Components.Annotations
{
    public class UsedImplicitlyAttribute : System.Attribute { }
}
namespace Allalio.Components.AppEnv
{
    public class AllalioObjectPropertyEventArgs { }
}
namespace Allalio.Components.BindingList
{
    public class AllalioDataObjectBindingList<T> { }
}
namespace Allalio.Components.Controls
{
    public class AllalioIcons2 { }
    public class AllalioLabelEx { }
    public class AllalioRecurrenceInfo { }
}
namespace Allalio.Components.Controls.FilterControl
{
    public class AllalioFilterColumnInfo { }
    public static class CfgAdminExtensions { }
}
namespace Allalio.Components.Controls.HightlightEdit
{
    public class AllalioHightlightEditPainter { }
    public class AllalioStringChunk { }
}
namespace Allalio.Components.Controls.ImageComboLookupEditor
{
    public class AllalioImageComboBoxItem { }
    public interface IAllalioImageComboBoxItem { }
}
namespace Allalio.Components.Controls.RtfEditor
{
    public class AllalioCommandGroupMode { }
    public class AllalioRtfEditDocumentVariable { }
    public class RtfEdit { }
}
namespace Allalio.Components.Data
{
    public class AllalioCriteriaValue { }
    public class AllalioDataItemHandle { }
    public class AllalioDataObjectPropertyAttribute : System.Attribute { }
    public class AllalioDataRow { }
    public class AllalioDataTable { }
    public class AllalioDisplayPropertyAttribute : System.Attribute { }
    public class AllalioEntityLookupValue { }
    public class AllalioEnumValue { }
    public class AllalioErrorInfoContainer { }
    public class AllalioImageAttribute : System.Attribute { }
    public class AllalioImageValue { }
    public class AllalioKeyAttribute : System.Attribute { }
    public class AllalioLookupValue { }
    public class AllalioMetaNameAttribute : System.Attribute { }
    public class AllalioStringSizeAttribute : System.Attribute { }
    public interface IAllalioPropertyAccessor { }
}
namespace Allalio.Components.Data.Filters
{
    public class AllalioBaseCriteriaTransformationVisitor { }
    public class AllalioBaseCriteriaVisitor { }
}
namespace Allalio.Components.DataObject
{
    public class AllalioAllowNullAttribute : System.Attribute { }
    public class AllalioBaseDataObject { }
    public class AllalioColumnDescriptor { }
    public class AllalioColumnDescriptorCollection { }
    public class AllalioConfigurationCacheAttribute : System.Attribute { }
    public class AllalioDataObjectCanValidateFieldForNullEventArgs { }
    public class AllalioDataObjectInfo { }
    public class AllalioPropertyAccessorEx { }
    public class AllalioPropertyInfo { }
    public class AllalioSortDirection { }
    public interface IAllalioBaseRecord { }
    public interface IAllalioBindingListWrapper { }
    public interface IAllalioConfigurationHolder { }
    public interface IAllalioModifiedObject { }
    public interface IAllalioModifiedStampSupport { }
    public interface IAllalioModifiedSupport { }
    public interface IAllalioServerListDataObject { }
    public interface IDAllalioDeletedRecordHandle { }
    public class Reflect { }
}
namespace Allalio.Components.DataObjectTracker
{
    public class AllalioObjectListChangedEventArgs { }
    public class AllalioObjectPropertyChangedEventArgs { }
    public interface IAllalioChangedObjectItem { }
}
namespace Allalio.Components.Definition
{
    public class AllalioCriteriaCoder { }
}
namespace Allalio.Components.Duration
{
    public class AllalioDuration { }
    public class AllalioDurationDisplaySummaryKind { }
    public class AllalioDurationEditorMode { }
    public class AllalioDurationValueKind { }
    public class AllalioPropertyAccessor { }
    public class AllalioTimeEventDateItemFlags { }
    public interface ICfgDurationSettings { }
    public interface ICfgDurationUserOptions { }
}
namespace Allalio.Components.InterfaceParser
{
    public class AllalioInterfaceInfo { }
    public class AllalioInterfaceParser { }
}
namespace Allalio.Components.MessageBroker
{
    public class AllalioColors { }
    public class AllalioDatabaseProviders { }
    public class AllalioFontDictionary { }
    public interface IAllalioCriteriaProvider<T> { }
    public class PublishAttribute : System.Attribute { }
    public class SubscribeAttribute : System.Attribute { }
}
namespace Allalio.Components.MessageDialog
{
    public class AllalioMessageBoxSymbol { }
    public class AllalioMessageKind { }
}
namespace Allalio.Components.ModuleSupport
{
    public class AllalioConfigurationStringItemUpdater { }
    public class AllalioModuleTools { }
}
namespace Allalio.Components.ObjectFormatter
{
    public class AllalioFormatStringAttribute : System.Attribute { }
}
namespace Allalio.Components.ResourceTools
{
    public class AllalioResourceTools { }
}
namespace Allalio.Components.ServiceProvider
{
    public interface IAllalioServiceProviderHolder { }
}
namespace Allalio.Components.UsageMonitor
{
    public class AllalioActionExecuteSource { }
    public class AllalioLogFilePathKind { }
    public class AllalioMonitorEventSessionLicenseKeys { }
    public class AllalioNativeConstants { }
    public class AllalioNativeMethods { }
    public static class AllalioProtoBufExtensions { }
    public class AllalioUnhandledExceptionProcessor { }
    public class AllalioUsageMonitor { }
    public class AllalioVisualStylesConfigurator { }
}
namespace Allalio.Components.Utils
{
    public class AllalioFrequencyLimitCalling { }
    public class AllalioInvoker { }
    public class AllalioSpellChecker { }
    public class AllalioUpdateTransaction { }
}
namespace Allalio.Diagnostics
{
    public class AllalioInvalidConnectionStringException { }
}
namespace Vqs.Components.DataObject
{
    public class VqsBaseDataObject { }
}
namespace Vqs.Components.DataObjectTracker
{
    public class VqsObjectPropertyChangedEventArgs { }
}
namespace log4net.Config
{
    public class AllalioLoggerConfigurator { }
}
