// Stand-in for the maker's framework: row interfaces of the views (the data objects a view shows). Rows are made by the
// data source of a view (the Mvc/Dtl owners); AllalioConfigurationNodeFactory.GetImplementation(rowInterface, baseType)
// can emit a class implementing a row interface over any base class with GetPropertyValue/SetPropertyValue.
using System;
using Allalio.Components.Data;
using Allalio.Components.Controls;

namespace Allalio.Bf
{
	/// <summary>A row of the list of backups.</summary>
	public interface IBfcBackupListView
	{
		Guid Id { get; set; }
		string Name { get; set; }
		Guid DatabaseId { get; set; }
		string DatabaseName { get; set; }
		string DatabaseType { get; set; }
		AllalioEnumValue Solutions { get; set; }
		DateTime Date { get; set; }
		string Comment { get; set; }
		string Version { get; set; }
		/// <summary>Size in megabytes.</summary>
		double Length { get; set; }
	}
}

namespace Allalio.Bf.Server.EntityManager.Dtl
{
	public interface IBfDeleted
	{
		bool Deleted { get; set; }
	}

	/// <summary>A record of the workflow dimension (analytics over workflow states).</summary>
	public interface IDBfBaseWorkflowDimensionRecord
	{
		string WorkflowName { get; set; }
	}
}

namespace Allalio.Bf.Server.EntityManager.Configuration
{
	/// <summary>A row of an entity item.</summary>
	public interface IBfBaseEntityItem : Allalio.Components.DataObject.IAllalioModifiedStampSupport
	{
		Guid Id { get; set; }
		Guid EntityId { get; set; }
		string EntityItemTitle { get; set; }
		long EntityRevision { get; set; }
		bool EntityModified { get; set; }
		/// <summary>Who may edit the entity now (up to 100: the current user may edit).</summary>
		int EditPriority { get; set; }
		/// <summary>True while the row is not saved yet.</summary>
		bool IsNew { get; set; }
	}

	public interface IBfEntityCodeSupport
	{
		string Code { get; set; }
	}

	public interface IDBfActiveFlagSupport
	{
		bool Active { get; set; }
	}

	public interface IDBfTitleSupport
	{
		string EntityItemTitle { get; set; }
	}

	public interface IDBfEntityHyperLink
	{
		string HyperLink { get; set; }
	}

	public interface IDBfEntityComments
	{
		string Comment { get; set; }
	}
	public interface IDBfEntityLink
	{
		AllalioLookupValue Entity { get; set; }
		string HyperLink { get; set; }
	}
	public interface IDBfEntityLinks
	{
		BfdEntityLinkItem[] LinkItems { get; set; }
		/// <summary>The codes of the linked entities (for filtering by a linked entity).</summary>
		string LinksEntityCodes { get; set; }
	}
	public interface IDBfEntityLinks<T> : IDBfEntityLinks
	{
		/// <summary>The links (the sub items of the entity's links collection).</summary>
		T[] Links { get; set; }
	}

	/// <summary>A record of the entity registry: the code of an entity of a database.</summary>
	public interface IDBfEntityRegistryRecord
	{
		/// <summary>The entity's code (first, so that a query of all columns gives it as column 0).</summary>
		string Code { get; set; }
		/// <summary>The database the record belongs to (its id; queries compare it with the server parameter
		/// BfdSettingsConst.DatabaseId).</summary>
		object Database { get; set; }
		Guid Entity { get; set; }
	}
	/// <summary>Implemented by the programs' entity link data objects.</summary>
	public interface IDBfBaseEntityLinkView
	{
		AllalioLookupValue EntityType { get; set; }
	}

	public interface IDBfSubEntityItemCheckListMultipleEditView
	{
		Guid Id { get; set; }
		/// <summary>Null when the edited entities differ.</summary>
		bool? Check { get; set; }
	}

	/// <summary>A subscription to changes of entities of a kind that match a filter.</summary>
	public interface IDBfSubscriptionEntityChangedDetailView : Allalio.Bf.Configuration.Notifications.IDBfBaseSubscriptionDetailView
	{
		/// <summary>The entity kind (key: the entity meta name).</summary>
		AllalioLookupValue EntityInfo { get; set; }
		AllalioCriteriaValue Filter { get; set; }
	}
}

namespace Allalio.Bf.Configuration
{
	public interface IBfFollowSorting
	{
		double Follow { get; set; }
	}

	public interface IBfSystemLock
	{
		AllalioEnumValue SystemLock { get; set; }
	}

	public interface IDBfArchivationRule
	{
		string EntityMetaName { get; set; }
		/// <summary>The entities the rule archives.</summary>
		AllalioCriteriaValue Filter { get; set; }
	}

	public interface IDBfEntityArchSupport
	{
		bool Archive { get; set; }
		bool ArchiveManual { get; set; }
	}

	public interface IDBfSubEntityItemCheckListView
	{
		Guid Id { get; set; }
		bool Check { get; set; }
		/// <summary>The sub entity item the row stands for.</summary>
		Guid? SubEntityItemId { get; set; }
	}

	public interface IDBfSubscription
	{
		Guid Id { get; set; }
		Guid EntityId { get; set; }
		/// <summary>Name of the subscription event kind (ICfgSubscriptionEventKind.Name).</summary>
		string Kind { get; set; }
		/// <summary>The subscription's settings (an IBfdSubscriptionData).</summary>
		object Data { get; set; }
	}
}

namespace Allalio.Bf.Configuration.Cm.Entities
{
	public interface IDBfSubsciptionDeliveryMethod
	{
		Guid EntityId { get; set; }
		AllalioEnumValue DeliveryMethodKind { get; set; }
		bool DeliveryMethodActive { get; set; }
		AllalioEnumValue TextFormat { get; set; }
		string Subject { get; set; }
		string Body { get; set; }
	}
}

namespace Allalio.Bf.Configuration.Dashboard
{
	public interface IDBfDashboardView { }
}

namespace Allalio.Bf.Configuration.DataModel
{
	/// <summary>The detail view of a stored file (the row of an entity with a Data field).</summary>
	public interface IDBFileEditDetailView : IDBfFile { }

	public interface IDBfArea
	{
		Guid Id { get; set; }
		string Name { get; set; }
		string EntityItemTitle { get; set; }
		string Path { get; set; }
		int SubAreaCount { get; set; }
	}

	public interface IDBfAreaFieldSupport
	{
		AllalioLookupValue Folder { get; set; }
	}

	public interface IDBfBaseName
	{
		string Name { get; set; }
	}

	/// <summary>A row of an entity's history.</summary>
	public interface IDBfEntityHistoryGridView
	{
		Guid Id { get; set; }
		Guid EntityId { get; set; }
		DateTimeOffset SessionTimeStamp { get; set; }
		AllalioLookupValue User { get; set; }
		string SessionTitle { get; set; }
		string FieldName { get; set; }
		string Text { get; set; }
		string CommentEx { get; set; }
	}

	public interface IDBfEntityLinkDetailView : Allalio.Bf.Server.EntityManager.Configuration.IDBfBaseEntityLinkView
	{
		AllalioLookupValue Entity { get; set; }
		string HyperLink { get; set; }
		string Note { get; set; }
	}

	public interface IDBfEntityLinkGridView : Allalio.Bf.Server.EntityManager.Configuration.IDBfBaseEntityLinkView
	{
		string EntityMetaName { get; set; }
		Guid LinkedEntityId { get; set; }
		string EntityTitle { get; set; }
		string Code { get; set; }
		string Title { get; set; }
		AllalioEnumValue EntityLinkSourceKind { get; set; }
	}

	public interface IDBfFile
	{
		string Name { get; set; }
		Guid EntityId { get; set; }
		bool IsDataExists { get; set; }
		byte[] Data { get; set; }
		AllalioImageValue SmallImage { get; set; }
	}

	/// <summary>A notification of the user (a record with an id).</summary>
	public interface IDBfNotificationRecord : Vqs.TableManager.Configuration.IVqsBaseRecord
	{
		/// <summary>Name of the subscription event kind that raised the notification.</summary>
		string EventKind { get; set; }
		string Text { get; set; }
		/// <summary>The url of the entity the notification is about.</summary>
		string Url { get; set; }
		bool IsRead { get; set; }
	}

	/// <summary>The detail view of a notification.</summary>
	public interface IDBfNotificationDetailView : IDBfNotificationRecord { }

	public interface IDBfUser
	{
		Guid Id { get; set; }
		string Login { get; set; }
		string DisplayName { get; set; }
		string Mail { get; set; }
		Allalio.Bf.Dtl.Data.AdminUserListView.ActiveDirectoryUserKind UserKind { get; set; }
		bool Active { get; set; }
		bool Deleted { get; set; }
	}

	/// <summary>The detail view of a user: the user's fields.</summary>
	public interface IDBfUserDetailView : IDBfUser
	{
		string Password { get; set; }
		string ConfirmationPassword { get; set; }
	}
}

namespace Allalio.Bf.Configuration.Database
{
	/// <summary>A row of the database choice list.</summary>
	public interface IBfcSelectDatabaseView
	{
		Guid Id { get; set; }
		string Name { get; set; }
		string DatabaseProvider { get; set; }
	}

	public interface IDBfBaseDatabaseView : Allalio.Bf.Configuration.DataModel.IDBfBaseName
	{
		Guid Id { get; set; }
		bool AutoActivate { get; set; }
		bool Blocked { get; set; }
		new string Name { get; set; }
	}

	/// <summary>A row of the database list.</summary>
	public interface IDBfDatabaseGridView : IDBfBaseDatabaseView
	{
		string Version { get; set; }
		AllalioEnumValue Solutions { get; set; }
		bool HighestVersion { get; set; }
		AllalioEnumValue State { get; set; }
		AllalioEnumValue ActiveFlag { get; set; }
		string ConnectionString { get; set; }
		string DatabaseVersion { get; set; }
		string ServerVersion { get; set; }
		bool NeedUpdate { get; set; }
		string ProviderName { get; set; }
		/// <summary>Size in megabytes.</summary>
		double Length { get; set; }
	}

	/// <summary>The database properties form.</summary>
	public interface IDBfDatabaseDetailView : IDBfBaseDatabaseView
	{
		bool AutoBackup { get; set; }
		AllalioRecurrenceInfo RecurrenceInfo { get; set; }
		string BackupNamePrefix { get; set; }
		bool RestrictBackupsCount { get; set; }
		int MaxBackupsCount { get; set; }
		bool SendReportToEmail { get; set; }
		string Email { get; set; }
	}
}

namespace Allalio.Bf.Configuration.DatabaseDataRefresh
{
	public interface IDBfDatabaseRefreshDetailView
	{
		Guid Id { get; set; }
		bool UpdateCalculatedProperties { get; set; }
		bool UpdateFullTextSearchIndex { get; set; }
		bool UpdateOlapData { get; set; }
	}

	public interface IDBfDatabaseRefreshEntityCheckListView
	{
		bool Check { get; set; }
		string EntityMetaName { get; set; }
	}
}

namespace Allalio.Bf.Configuration.DuplicateEntity
{
	public interface IDBfDuplicateEntityOptionGridView
	{
		bool Check { get; set; }
		string Name { get; set; }
		string DisplayName { get; set; }
	}

	public interface IDBfDuplicateEntityOptionsDetailView
	{
		AllalioLookupValue Folder { get; set; }
		/// <summary>The item the copies are placed under (tree entities).</summary>
		AllalioLookupValue TargetParent { get; set; }
	}

	public interface IDBfJobRecord
	{
		Guid Id { get; set; }
	}
}

namespace Allalio.Bf.Configuration.EntityTemplates
{
	public interface IDBfEntityTemplate
	{
		Guid Id { get; set; }
		string EntityMetaName { get; set; }
		string Name { get; set; }
		int ItemsCount { get; set; }
		double Follow { get; set; }
	}

	public interface IDBfEntityTemplateSupport
	{
		AllalioLookupValue Template { get; set; }
	}
}

namespace Allalio.Bf.Configuration.EntityWorkflow
{
	public interface IDBfEntityWorkflow
	{
		string State { get; set; }
		string Reason { get; set; }
		BfWorkflowCustomization WorkflowCustomization { get; set; }
	}
}

namespace Allalio.Bf.Configuration.FullTextSearch
{
	public interface IBfdViewSearchResultRow { }
}

namespace Allalio.Bf.Configuration.LoggerView
{
	/// <summary>A record of the application server's log.</summary>
	public interface IDBfServerLogging
	{
		string Level { get; set; }
		DateTime TimeStamp { get; set; }
		string Message { get; set; }
		string Description { get; set; }
		string Database { get; set; }
		string ScopeName { get; set; }
		string DatabaseUser { get; set; }
	}

	/// <summary>A record of the mail service's log.</summary>
	public interface IDBfMailServiceLogging
	{
		string Level { get; set; }
		DateTime TimeStamp { get; set; }
		string Message { get; set; }
		string Description { get; set; }
	}
}

namespace Allalio.Bf.Configuration.Notifications
{
	public interface IDBfBaseSubscription
	{
		/// <summary>Name of the subscription event kind (ICfgSubscriptionEventKind.Name).</summary>
		string Kind { get; set; }
	}

	/// <summary>The form of a subscription (its row is the kind's subscription data object).</summary>
	public interface IDBfBaseSubscriptionDetailView : IDBfBaseSubscription, Allalio.Bf.Configuration.IDBfSubscription, Allalio.Bf.Server.EntityManager.Configuration.IBfBaseEntityItem
	{
		AllalioEnumValue TextFormat { get; set; }
		string Subject { get; set; }
		string Body { get; set; }
		/// <summary>The delivery method (a BfDeliveryMethodKind) whose settings the form shows.</summary>
		[Allalio.Components.AllalioEditor(Allalio.Components.AllalioEditorKind.Combo)]
		AllalioEnumValue CurrentDeliveryMethod { get; set; }
		/// <summary>The form's current delivery method is used (kept with the subscription's delivery methods).</summary>
		bool DeliveryMethodActive { get; set; }
	}
	/// <summary>A subscription to a time event of entities (a date of the entity is reached).</summary>
	public interface IDBfSubscriptionEntityTimeEventDetailView : IDBfBaseSubscriptionDetailView
	{
		/// <summary>The entity kind (key: the entity meta name).</summary>
		AllalioLookupValue EntityInfo { get; set; }
		AllalioCriteriaValue Filter { get; set; }
		/// <summary>The entities whose event is reset (raised again later).</summary>
		AllalioCriteriaValue ResetFilter { get; set; }
		/// <summary>The entity's date field whose time raises the event (key: the field name).</summary>
		AllalioLookupValue DateItem { get; set; }
		/// <summary>How long after the date (before it when negative) the event comes.</summary>
		Allalio.Components.Duration.AllalioDuration Offset { get; set; }
		/// <summary>At that time, or at the end of its day (a BfTimeEventOffsetKind).</summary>
		[Allalio.Components.AllalioEditor(Allalio.Components.AllalioEditorKind.Combo)]
		AllalioEnumValue OffsetKind { get; set; }
		/// <summary>When what selects or times the event was last changed (kept with the subscription, not edited).</summary>
		DateTimeOffset VersionTime { get; set; }
	}

	public interface IDBfSubscriptionGridView : IDBfBaseSubscription, Allalio.Bf.Server.EntityManager.Configuration.IBfBaseEntityItem, Allalio.Bf.Server.EntityManager.Configuration.IDBfTitleSupport
	{
		/// <summary>The list tells its subscriptions apart by what they watch: the entity and its filter.</summary>
		string EntityInfo { get; set; }
		string Filter { get; set; }
	}

	/// <summary>Implemented by entity items that raise time events.</summary>
	public interface IDBfTimeEventSubscriptionSupport
	{
		/// <summary>Which time events the entity raises.</summary>
		AllalioEnumValue TimeEventSubscriptionFlags { get; set; }
	}
}

namespace Allalio.Bf.Configuration.OptionsViews
{
	/// <summary>The database options form of the server manager.</summary>
	public interface IBfDatabaseOptionsView { }

	/// <summary>The user options form of the client.</summary>
	public interface IBfUserOptionsView { }

	/// <summary>Marks a row interface shown in the user options.</summary>
	[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
	public class BfUserOptionsAttribute : Attribute { }

	/// <summary>Names the class (an options sub-view initializer) that creates the sub views of the row interface.</summary>
	[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
	public class BfOptionsSubviewInitializerAttribute : Attribute
	{
		public BfOptionsSubviewInitializerAttribute(Type initializerType) { InitializerType = initializerType; }
		public Type InitializerType { get; private set; }
	}
}

namespace Allalio.Bf.Configuration.Permissions
{
	public interface IDBfRole
	{
		Guid Id { get; set; }
		string Name { get; set; }
		string RoleCode { get; set; }
		AllalioEnumValue RoleKind { get; set; }
		/// <summary>For the personal role of a user: the user.</summary>
		AllalioLookupValue RoleOwner { get; set; }
	}
}

namespace Allalio.Bf.Configuration.Permissions2
{
	/// <summary>The permissions of a role on an entity.</summary>
	public interface IDBfPermissionEntityDetailView
	{
		string EntityMetaName { get; set; }
		/// <summary>The entities the role may read.</summary>
		AllalioCriteriaValue ReadFilter { get; set; }
		/// <summary>The entities the role may change.</summary>
		AllalioCriteriaValue WriteFilter { get; set; }
	}

	/// <summary>The permissions of a role on a storage registry.</summary>
	public interface IDBfPermissionStorageRegistry
	{
		string StorageRegistryMetaName { get; set; }
		AllalioCriteriaValue Filter { get; set; }
	}
}

namespace Allalio.Bf.Configuration.Reports.Templates
{
	public interface IBfEntityTemplateItem { }
}

namespace Allalio.Bf.Configuration.ValidationResultsView
{
	/// <summary>A row of the validation results view.</summary>
	public interface IBfcValidationResultsView { }
}

namespace Allalio.Bf.Server.EntityManager.Configuration.Extensions
{
	public interface IDBfEntityHistoryGridViewFilterItems
	{
		string LogItemFieldName { get; set; }
	}
}

namespace Vqs.TableManager.Configuration
{
	/// <summary>A record with an id.</summary>
	public interface IVqsBaseRecord
	{
		System.Guid Id { get; set; }
	}
}
