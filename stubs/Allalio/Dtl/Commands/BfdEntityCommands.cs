// Stand-in for the maker's framework: commands on entities and their items (edit sessions, queries, links, files, history).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Dtl.Data;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Dtl.Commands
{
	/// <summary>How an edit session on an entity is opened.</summary>
	public enum BfdEntityEditViewMode
	{
		None,
		Default,
		Add,
		ActiveOnly,
		ActiveOrReadonly,
		NewOnly,
		EditOnly,
		PreviousViewSetupMode
	}

	/// <summary>Edit state of an entity for the current user, as the server reports it.</summary>
	public enum BfdEntityEditMode
	{
		Browse,
		Self,
		NoSelf,
		NoNoSelf,
		Edit,
		ReEdit,
		NoEdit,
		Change,
		Removed,
		ViewPermission,
		PartialArchive
	}

	/// <summary>Where items are put in a tree or a manually ordered list.</summary>
	public enum BfdEntiyTreeInsertDirection
	{
		Over,
		Next,
		Before,
		After,
		BeforeNode,
		AfterNode,
		InChildBegin
	}

	public enum BfdEntityRelatedSubViewKind
	{
		None,
		Link,
		Arrayed
	}

	/// <summary>Server answer about one entity: ids, edit state, title and the error that prevents editing.</summary>
	[Serializable]
	public struct BfdEntityInfo
	{
		public BfdEntityInfo(Guid entityId, Guid editableEntityItemId, Guid originalEntityItemId, BfdEntityEditMode editMode,
			Guid editingByUserId, string code, string title, Exception exception, bool systemLockEdit, string editingByUserTitle,
			bool isEntityEditable, bool allowDelete, bool archive, bool archiveManual, string metaName) : this()
		{
			EntityId = entityId;
			EditableEntityItemId = editableEntityItemId;
			OriginalEntityItemId = originalEntityItemId;
			EditMode = editMode;
			EditingByUserId = editingByUserId;
			Code = code;
			Title = title;
			Exception = exception;
			SystemLockEdit = systemLockEdit;
			EditingByUserTitle = editingByUserTitle;
			IsEntityEditable = isEntityEditable;
			AllowDelete = allowDelete;
			Archive = archive;
			ArchiveManual = archiveManual;
			MetaName = metaName;
		}

		public Guid EntityId { get; set; }
		public Guid EditableEntityItemId { get; set; }
		public Guid OriginalEntityItemId { get; set; }
		public BfdEntityEditMode EditMode { get; set; }
		public Guid EditingByUserId { get; set; }
		public string EditingByUserTitle { get; set; }
		public Exception Exception { get; set; }
		public string Title { get; set; }
		public bool SystemLockEdit { get; set; }
		public string Code { get; set; }
		public bool IsEntityEditable { get; set; }
		public bool AllowDelete { get; set; }
		public bool Archive { get; set; }
		public bool ArchiveManual { get; set; }
		public string MetaName { get; set; }
	}

	/// <summary>A stored file (result of BfdCommandGetFile).</summary>
	[Serializable]
	public class BfdFileData
	{
		public BfdFileData(string fileName, byte[] data)
		{
			FileName = fileName;
			Data = data;
		}

		public string FileName { get; private set; }
		public byte[] Data { get; private set; }
	}

	/// <summary>Select of records of a table: columns, criteria, paging.</summary>
	[Serializable]
	public class BfdCommandSelectQuery : IDtlCommand
	{
		public BfdCommandSelectQuery(string tableMetaName)
			: this(tableMetaName, null, null) { }

		public BfdCommandSelectQuery(string tableMetaName, IEnumerable<BfdQueryField> fields, CriteriaOperator criteria)
		{
			TableMetaName = tableMetaName;
			Fields = new BfdQueryFieldCollection(fields ?? Enumerable.Empty<BfdQueryField>());
			Filter = criteria;
			TopReturnedRecords = -1;
		}

		public string TableMetaName { get; private set; }
		public BfdQueryFieldCollection Fields { get; private set; }
		public CriteriaOperator Filter { get; set; }
		public bool Distinct { get; set; }
		public object Tag { get; set; }
		/// <summary>Maximum number of rows; negative for all.</summary>
		public int TopReturnedRecords { get; set; }
		public int StartRecordIndex { get; set; }

		/// <summary>Builds a select with the fluent query builder.</summary>
		public static BfdQueryBuilder Build(Func<BfdQueryBuilder, BfdQueryBuilder> build)
		{
			return build(new BfdQueryBuilder());
		}
	}

	/// <summary>Fluent description of a select: source entity, conditions, result columns.</summary>
	public class BfdQueryBuilder
	{
		readonly List<object> conditions = new List<object>();
		readonly BfdQueryResultItems resultItems = new BfdQueryResultItems();

		public object Source { get; private set; }
		public IEnumerable<object> Conditions { get { return conditions; } }
		public BfdQueryResultItems ResultItems { get { return resultItems; } }

		public BfdQueryBuilder In(object source)
		{
			Source = source;
			return this;
		}

		public BfdQueryBuilder Where<T>(Func<Allalio.Components.MessageBroker.IAllalioCriteriaProvider<T>, object> condition)
		{
			conditions.Add(condition);
			return this;
		}

		public BfdQueryBuilder AddResultItem(Action<BfdQueryResultItems> add)
		{
			add(resultItems);
			return this;
		}

		/// <summary>The select command; the server reads source, conditions and result items from the builder (its Tag).</summary>
		public BfdCommandSelectQuery ToCommand()
		{
			return new BfdCommandSelectQuery(Source == null ? null : Source.ToString()) { Tag = this };
		}
	}

	public class BfdQueryResultItems
	{
		readonly List<object> items = new List<object>();

		public IEnumerable<object> Items { get { return items; } }

		public BfdQueryResultItems Add<T>(Func<Allalio.Components.MessageBroker.IAllalioCriteriaProvider<T>, object> item)
		{
			items.Add(item);
			return this;
		}
	}

	[Serializable]
	public class BfdCommandSetupEditEntity : IDtlCommand
	{
		public BfdCommandSetupEditEntity(Guid entityId, BfdEntityEditViewMode mode)
			: this(new[] { entityId }, new Guid[0], null, mode) { }

		public BfdCommandSetupEditEntity(Guid entityId, Guid entityItemId, string metaName, BfdEntityEditViewMode mode)
			: this(new[] { entityId }, new[] { entityItemId }, metaName, mode) { }

		public BfdCommandSetupEditEntity(IEnumerable<Guid> entityIds, IEnumerable<Guid> entityItemIds, string metaName, BfdEntityEditViewMode mode)
		{
			EntityIds = (entityIds ?? new Guid[0]).ToArray();
			EntityItemIds = (entityItemIds ?? new Guid[0]).ToArray();
			MetaName = metaName;
			Mode = mode;
		}

		public Guid[] EntityIds { get; private set; }
		public Guid[] EntityItemIds { get; private set; }
		public string MetaName { get; private set; }
		public BfdEntityEditViewMode Mode { get; private set; }
	}

	[Serializable]
	public class BfdCommandEditEntityItem : IDtlCommand
	{
		public BfdCommandEditEntityItem(string metaName, IDictionary values, bool withValidating, params Guid[] entityItemIds)
		{
			MetaName = metaName;
			Values = values;
			WithValidating = withValidating;
			EntityItemIds = entityItemIds ?? new Guid[0];
		}

		public string MetaName { get; private set; }
		public IDictionary Values { get; private set; }
		public bool WithValidating { get; private set; }
		public Guid[] EntityItemIds { get; private set; }
		public object EntityRevision { get; set; }
	}

	[Serializable]
	public class BfdCommandEndEditEntity : IDtlCommand
	{
		public BfdCommandEndEditEntity(params Guid[] entityIds) { EntityIds = entityIds ?? new Guid[0]; }
		public BfdCommandEndEditEntity(IEnumerable<Guid> entityIds) : this((entityIds ?? new Guid[0]).ToArray()) { }
		public Guid[] EntityIds { get; private set; }
	}

	[Serializable]
	public class BfdCommandCancelEditEntity : IDtlCommand
	{
		public BfdCommandCancelEditEntity(params Guid[] entityIds) { EntityIds = entityIds ?? new Guid[0]; }
		public BfdCommandCancelEditEntity(IEnumerable<Guid> entityIds) : this((entityIds ?? new Guid[0]).ToArray()) { }
		public Guid[] EntityIds { get; private set; }
	}

	[Serializable]
	public class BfdCommandCreateEntity : IDtlCommand
	{
		public BfdCommandCreateEntity(string entityName, IDictionary initialValues, Guid? entityId = null)
		{
			EntityName = entityName;
			InitialValues = initialValues;
			EntityId = entityId ?? Guid.Empty;
		}

		public string EntityName { get; private set; }
		public IDictionary InitialValues { get; private set; }
		public Guid EntityId { get; private set; }
		/// <summary>Entity whose values the new one is copied from.</summary>
		public Guid SourceId { get; set; }
	}

	[Serializable]
	public class BfdCommandCreateEntityItem : IDtlCommand
	{
		public BfdCommandCreateEntityItem(string entityItemName, Guid parentEntityItemId)
		{
			EntityItemName = entityItemName;
			ParentEntityItemId = parentEntityItemId;
		}

		public string EntityItemName { get; private set; }
		public Guid ParentEntityItemId { get; private set; }
	}

	[Serializable]
	public class BfdCommandDeleteEntity : IDtlCommand
	{
		public BfdCommandDeleteEntity(params Guid[] entityIds) { EntityIds = entityIds ?? new Guid[0]; }
		public BfdCommandDeleteEntity(IEnumerable<Guid> entityIds) : this((entityIds ?? new Guid[0]).ToArray()) { }
		public Guid[] EntityIds { get; private set; }
	}

	[Serializable]
	public class BfdCommandDeleteEntityItem : IDtlCommand
	{
		public BfdCommandDeleteEntityItem(string metaName, IEnumerable<Guid> entityItemIds)
		{
			MetaName = metaName;
			EntityItemIds = (entityItemIds ?? new Guid[0]).ToArray();
		}

		public string MetaName { get; private set; }
		public Guid[] EntityItemIds { get; private set; }
	}

	[Serializable]
	public class BfdCommandLockEntity : IDtlCommand
	{
		public BfdCommandLockEntity(Guid entityId, bool lockEntity)
		{
			EntityId = entityId;
			Lock = lockEntity;
		}

		public Guid EntityId { get; private set; }
		/// <summary>True locks the entity for its editor, false unlocks it.</summary>
		public bool Lock { get; private set; }
	}

	/// <summary>Result: BfdEntityInfo.</summary>
	[Serializable]
	public class BfdCommandGetEntityInfo : IDtlCommand
	{
		public BfdCommandGetEntityInfo(Guid entityId) { EntityId = entityId; }
		public Guid EntityId { get; private set; }
	}

	/// <summary>Result: BfdEntityInfo of the entity with that code.</summary>
	[Serializable]
	public class BfdCommandGetEntityInfoByCode : IDtlCommand
	{
		public BfdCommandGetEntityInfoByCode(string code) { Code = code; }
		public string Code { get; private set; }
	}

	/// <summary>Checks that the entities are unchanged since a revision (result: BfdEntityInfo[]).</summary>
	[Serializable]
	public class BfdCommandValidateEntitiesId : IDtlCommand
	{
		public BfdCommandValidateEntitiesId(IEnumerable<Guid> entityIds, object revision)
		{
			EntityIds = (entityIds ?? new Guid[0]).ToArray();
			Revision = revision;
			CommandId = Guid.NewGuid();
		}

		public Guid[] EntityIds { get; private set; }
		public object Revision { get; private set; }
		public Guid CommandId { get; private set; }
	}

	[Serializable]
	public class BfdCommandCreateEntityLink : IDtlCommand
	{
		public BfdCommandCreateEntityLink(Guid entityId, Guid linkedEntityId, string linkValue, string notes = null)
		{
			EntityId = entityId;
			LinkedEntityId = linkedEntityId;
			LinkValue = linkValue;
			Notes = notes;
		}

		public Guid EntityId { get; private set; }
		public Guid LinkedEntityId { get; private set; }
		public string LinkValue { get; private set; }
		public string Notes { get; private set; }
	}

	/// <summary>Sets or clears a reference of sub-items (check lists, drag onto navigators).</summary>
	[Serializable]
	public class BfdCommandSubEntityItemSetReference : IDtlCommand
	{
		public BfdCommandSubEntityItemSetReference(IEnumerable<Guid> entityIds, string metaName, string propertyName, Guid referenceId, bool set)
		{
			EntityIds = (entityIds ?? new Guid[0]).ToArray();
			MetaName = metaName;
			PropertyName = propertyName;
			ReferenceId = referenceId;
			Set = set;
		}

		public Guid[] EntityIds { get; private set; }
		public string MetaName { get; private set; }
		public string PropertyName { get; private set; }
		public Guid ReferenceId { get; private set; }
		public bool Set { get; private set; }
	}

	/// <summary>Moves items to a date (start and finish properties are shifted together).</summary>
	[Serializable]
	public class BfdCommandEntityItemMoveToDate : IDtlCommand
	{
		public BfdCommandEntityItemMoveToDate(IEnumerable<Guid> entityItemIds, string metaName, string startPropertyName, string finishPropertyName, object date)
		{
			EntityItemIds = (entityItemIds ?? new Guid[0]).ToArray();
			MetaName = metaName;
			StartPropertyName = startPropertyName;
			FinishPropertyName = finishPropertyName;
			Date = date;
		}

		public Guid[] EntityItemIds { get; private set; }
		public string MetaName { get; private set; }
		public string StartPropertyName { get; private set; }
		public string FinishPropertyName { get; private set; }
		public object Date { get; private set; }
	}

	/// <summary>Result: the history of an entity serialized to bytes (see BfdEntityHystoryData.FromByteArray).</summary>
	[Serializable]
	public class BfdCommandGetEntityHystoryData : IDtlCommand
	{
		public BfdCommandGetEntityHystoryData(Guid entityId) { EntityId = entityId; }
		public Guid EntityId { get; private set; }
	}

	/// <summary>Result: BfdFileData.</summary>
	[Serializable]
	public class BfdCommandGetFile : IDtlCommand
	{
		public BfdCommandGetFile(Guid entityId) { EntityId = entityId; }
		public Guid EntityId { get; private set; }
	}

	/// <summary>Full-text search (result: BfdFullTextSearchResult).</summary>
	[Serializable]
	public class BfdCommandSearchByQuery : IDtlCommand
	{
		public BfdCommandSearchByQuery(string searchText, int startRecord, int count, bool highlight)
		{
			SearchText = searchText;
			StartRecord = startRecord;
			Count = count;
			Highlight = highlight;
		}

		public string SearchText { get; private set; }
		public int StartRecord { get; private set; }
		public int Count { get; private set; }
		public bool Highlight { get; private set; }
	}

	[Serializable]
	public class BfdCommandMarkNotificationAsRead : IDtlCommand
	{
		public BfdCommandMarkNotificationAsRead(IEnumerable<Guid> notificationIds) { NotificationIds = (notificationIds ?? new Guid[0]).ToArray(); }
		public Guid[] NotificationIds { get; private set; }
	}

	/// <summary>Marks the notifications of the user as read (or unread): the given ones, else all.</summary>
	[Serializable]
	public class BfdCommandChangeNotifications : IDtlCommand
	{
		public BfdCommandChangeNotifications(bool isRead, IEnumerable<Guid> notificationIds = null)
		{
			IsRead = isRead;
			NotificationIds = notificationIds == null ? null : notificationIds.ToArray();
		}
		public bool IsRead { get; private set; }
		/// <summary>The notifications changed; null: all of the user's.</summary>
		public Guid[] NotificationIds { get; private set; }
	}

	/// <summary>Creates test entities (with sub-items) in an entity.</summary>
	[Serializable]
	public class BfdCommandTestFillEntity : IDtlCommand
	{
		public BfdCommandTestFillEntity(string metaName, int count)
		{
			MetaName = metaName;
			Count = count;
		}

		public string MetaName { get; private set; }
		public int Count { get; private set; }
	}

	/// <summary>Result: the follow (order) value after the target item in the direction, or null.</summary>
	[Serializable]
	public class BfCommandGetNextFollowValue : IDtlCommand
	{
		public BfCommandGetNextFollowValue(Guid targetId, BfdEntiyTreeInsertDirection direction)
		{
			TargetId = targetId;
			Direction = direction;
		}

		public Guid TargetId { get; private set; }
		public BfdEntiyTreeInsertDirection Direction { get; private set; }
	}

	/// <summary>Moves an item under a parent with a follow value, or next to a target in a direction.</summary>
	[Serializable]
	public class BfCommandSetEntityItemParentValue : IDtlCommand
	{
		public BfCommandSetEntityItemParentValue(Guid entityId, Guid parentId, double follow)
		{
			EntityId = entityId;
			ParentId = parentId;
			Follow = follow;
		}

		public BfCommandSetEntityItemParentValue(Guid entityId, Guid targetId, BfdEntiyTreeInsertDirection direction)
		{
			EntityId = entityId;
			TargetId = targetId;
			Direction = direction;
		}

		public Guid EntityId { get; private set; }
		public Guid ParentId { get; private set; }
		public double? Follow { get; private set; }
		public Guid TargetId { get; private set; }
		public BfdEntiyTreeInsertDirection? Direction { get; private set; }
	}

	/// <summary>Sorts the children of a tree node by title.</summary>
	[Serializable]
	public class BfCommandSortingEntityItemTreeLevelAlphabatically : IDtlCommand
	{
		public BfCommandSortingEntityItemTreeLevelAlphabatically(Guid parentId) { ParentId = parentId; }
		public Guid ParentId { get; private set; }
	}
}
