// Stand-in for the maker's application server: entities and their records (edit sessions, selects, history, search).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Entity;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Bf.Dtl.Expressions.MemberInfo;
using Allalio.Components.Controls.HightlightEdit;
using Allalio.Components.Data;
using Allalio.Components.DataObject;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Client.Connection
{
	/// <summary>
	/// Records live in the database content as &lt;Record Entity Id EntityId Revision Stamp (ModifiedStamp) ...&gt;&lt;Value Name=".."&gt;text&lt;/Value&gt;&lt;/Record&gt;,
	/// typed by the &lt;Entity&gt;&lt;Field Name Type/&gt; configuration. An edit session locks the entity for the session and keeps a
	/// copy of its records, so that cancelling restores them; ending the session writes a history session.
	/// </summary>
	internal sealed partial class BfcServerStandIn
	{
		readonly Dictionary<Guid, BfcConnectionSession> entityLocks = new Dictionary<Guid, BfcConnectionSession>();
		readonly Dictionary<Guid, XElement[]> editCopies = new Dictionary<Guid, XElement[]>();
		readonly Dictionary<Guid, Dictionary<Guid, XElement[]>> unsaved = new Dictionary<Guid, Dictionary<Guid, XElement[]>>();
		Guid selectDatabaseId;

		static readonly HashSet<string> entityCommands = new HashSet<string>
		{
			"BfdCommandSelectQuery", "BfdCommandStorageRegistrySelectQuery", "BfdCommandDirectSelect", "BfdCommandQueryInfo",
			"BfdCommandSetupEditEntity", "BfdCommandEditEntityItem", "BfdCommandEndEditEntity", "BfdCommandCancelEditEntity",
			"BfdCommandCreateEntity", "BfdCommandCreateEntityItem", "BfdCommandDeleteEntity", "BfdCommandDeleteEntityItem",
			"BfdCommandLockEntity", "BfdCommandGetEntityInfo", "BfdCommandGetEntityInfoByCode", "BfdCommandValidateEntitiesId",
			"BfdCommandCreateEntityLink", "BfdCommandSubEntityItemSetReference", "BfdCommandEntityItemMoveToDate",
			"BfdCommandGetEntityHystoryData", "BfdCommandGetFile", "BfdCommandSearchByQuery", "BfdCommandMarkNotificationAsRead",
			"BfdCommandChangeNotifications", "BfdCommandTestFillEntity", "BfCommandGetNextFollowValue", "BfCommandSetEntityItemParentValue",
			"BfCommandSortingEntityItemTreeLevelAlphabatically", "BfdCommandSubscriptionDeliveryMethodsUpdate",
			"BfdSelectTreeKeysByCriteriaPackageData", "BfdSelectDataByCriteriaPackageData`1"
		};

		static bool IsEntityCommand(IDtlCommand command)
		{
			return entityCommands.Contains(command.GetType().Name);
		}

		object ExecuteEntityCommand(BfcConnectionSession session, Guid databaseId, IDtlCommand command)
		{
			var user = session.AuthInfoFor(databaseId);
			if (user == null) throw new BfdAuthenticationException("UserIsNotAuthenticated");
			GetDatabase(databaseId);
			var content = LoadContent(databaseId);
			if (content.Element("Records") == null) content.Add(new XElement("Records"));
			selectDatabaseId = databaseId;
			commandUser = user;
			// the session's unsaved edits are its own: the stored content keeps the saved records
			Dictionary<Guid, XElement[]> own;
			if (unsaved.TryGetValue(databaseId, out own))
				foreach (var pair in own.Where(p => entityLocks.ContainsKey(p.Key) && entityLocks[p.Key] == session)) ReplaceRecords(content, pair.Key, pair.Value);
			CountTemplateItems(content);
			// a refused command leaves the edits as they were before it (its content is not saved)
			var locks = entityLocks.ToList();
			var copies = editCopies.ToList();
			object result;
			try
			{
				result = ExecuteEntityCommand(session, user, content, command);
				StoreCreatedUsers(databaseId, content, user);
			}
			catch (BfdServerException)
			{
				entityLocks.Clear();
				editCopies.Clear();
				locks.ForEach(l => entityLocks.Add(l.Key, l.Value));
				copies.ForEach(c => editCopies.Add(c.Key, c.Value));
				throw;
			}
			unsaved[databaseId] = editCopies.Keys.Where(entityLocks.ContainsKey).ToDictionary(id => id, id => EntityRecords(content, id).Select(r => new XElement(r)).ToArray());
			SaveContent(databaseId, SavedContent(content));
			return result;
		}

		object ExecuteEntityCommand(BfcConnectionSession session, BfcAuthUserInfo user, XElement content, IDtlCommand command)
		{
			var select = command as BfdCommandSelectQuery;
			var builder = select == null ? null : select.Tag as BfdQueryBuilder;
			if (builder != null)
			{
				var table = SourceName(builder.Source);
				return Select(content, table, builder.ResultItems.Items.ToArray(), CombineCriteria(table, builder.Conditions.ToArray(), null), null, select.Distinct, select.StartRecordIndex, select.TopReturnedRecords);
			}
			if (select is BfdCommandStorageRegistrySelectQuery) return SelectStorageRegistry(content, (BfdCommandStorageRegistrySelectQuery)select);
			if (select != null)
				return Select(content, select.TableMetaName, select.Fields.Cast<object>().ToArray(), select.Filter, select.Fields, select.Distinct, select.StartRecordIndex, select.TopReturnedRecords);
			var direct = command as BfdCommandDirectSelect;
			if (direct != null && direct.Query.TableName == typeof(Allalio.Bf.Server.EntityManager.Configuration.IDBfEntityRegistryRecord).Name) return SelectEntityRegistry(content, direct.Query);
			if (direct != null && IsEntityItemCount(direct.Query)) return CountEntityItems(content, direct.Query);
			if (direct != null && direct.Query.TableName == typeof(Allalio.Bf.Configuration.Cm.Entities.IDBfSubsciptionDeliveryMethod).Name) return SelectDeliveryMethods(content, direct.Query);
			if (direct != null)
				return Select(content, direct.Query.TableName, direct.Query.Columns.ToArray(), CombineCriteria(direct.Query.TableName, direct.Query.Criteria, direct.Query.Filters), null, false, 0, direct.Query.Range > 0 ? direct.Query.Range : -1);
			var queryInfo = command as BfdCommandQueryInfo;
			if (queryInfo != null)
			{
				var recordType = queryInfo.Query.RecordType;
				if (recordType == null) throw new BfdServerException("QueryIsNotSupportedByServer", queryInfo.Query.GetType().Name);
				return Select(SavedContent(content), recordType.Name, queryInfo.Query.Columns, CombineCriteria(recordType.Name, queryInfo.Query.ClientFilter, null), null, false, 0, -1);
			}
			if (command is BfdSelectTreeKeysByCriteriaPackageData) return Guid.NewGuid();
			if (command.GetType().Name == "BfdSelectDataByCriteriaPackageData`1")
			{
				var recordType = command.GetType().GetGenericArguments()[0];
				var criteria = command.GetType().GetProperty("Criteria").GetValue(command, null);
				return SelectTemplateItems(content, criteria) ?? Select(content, recordType.Name, new object[] { "Id" }, CombineCriteria(recordType.Name, criteria, null), null, false, 0, -1);
			}
			var create = command as BfdCommandCreateEntity;
			if (create != null) return CreateEntity(session, user, content, create);
			var createItem = command as BfdCommandCreateEntityItem;
			if (createItem != null)
			{
				var parent = FindRecord(content, createItem.ParentEntityItemId);
				if (parent == null) throw new BfdServerException("EntityItemNotFound", createItem.ParentEntityItemId);
				var record = NewRecord(content, createItem.EntityItemName, (Guid)parent.Attribute("EntityId"), Guid.NewGuid());
				record.SetAttributeValue("Parent", createItem.ParentEntityItemId);
				return Info(session, content, (Guid)parent.Attribute("EntityId"), BfdEntityEditMode.Self);
			}
			var setup = command as BfdCommandSetupEditEntity;
			if (setup != null) return SetupEdit(session, content, setup);
			var edit = command as BfdCommandEditEntityItem;
			if (edit != null) { EditItems(session, user, content, edit); return null; }
			var end = command as BfdCommandEndEditEntity;
			if (end != null) { EndEdit(session, user, content, end.EntityIds, false); return null; }
			var cancel = command as BfdCommandCancelEditEntity;
			if (cancel != null) { EndEdit(session, user, content, cancel.EntityIds, true); return null; }
			var delete = command as BfdCommandDeleteEntity;
			if (delete != null)
			{
				foreach (var id in delete.EntityIds)
				{
					CheckNotLockedByOther(session, content, id);
					if (!Info(session, content, id, BfdEntityEditMode.Browse).AllowDelete) throw new BfdEntitySystemLockException("ObjectIsLockedBySystem");
					foreach (var record in EntityRecords(content, id).ToList()) NoteDeleted(content, record);
					AddHistory(content, user, id, BfdHystoryActionKind.Delete, null, new Dictionary<string, string>());
					Records(content).Where(r => (Guid)r.Attribute("EntityId") == id).Remove();
					entityLocks.Remove(id);
					editCopies.Remove(id);
				}
				return null;
			}
			var deleteItem = command as BfdCommandDeleteEntityItem;
			if (deleteItem != null)
			{
				foreach (var record in Records(content).Where(r => deleteItem.EntityItemIds.Contains((Guid)r.Attribute("Id"))).ToList()) NoteDeleted(content, record);
				Records(content).Where(r => deleteItem.EntityItemIds.Contains((Guid)r.Attribute("Id"))).Remove();
				return null;
			}
			var lockEntity = command as BfdCommandLockEntity;
			if (lockEntity != null)
			{
				// a locked entity has the editing priority of its editor (up to 100)
				foreach (var record in EntityRecords(content, lockEntity.EntityId)) record.SetAttributeValue("EditPriority", lockEntity.Lock ? (object)100 : null);
				return null;
			}
			var info = command as BfdCommandGetEntityInfo;
			if (info != null) return Info(session, content, info.EntityId, BfdEntityEditMode.Browse);
			var byCode = command as BfdCommandGetEntityInfoByCode;
			if (byCode != null)
			{
				var record = Records(content).FirstOrDefault(r => string.Equals(Value(r, "Code") as string, byCode.Code, StringComparison.OrdinalIgnoreCase));
				// no entity has the code: an info without an entity id
				if (record == null) return new BfdEntityInfo();
				return Info(session, content, (Guid)record.Attribute("EntityId"), BfdEntityEditMode.Browse);
			}
			var validate = command as BfdCommandValidateEntitiesId;
			if (validate != null)
				return validate.EntityIds.Select(id =>
				{
					var entityInfo = Info(session, content, id, BfdEntityEditMode.Browse);
					// a revision below 0 asks for no revision check
					if (entityInfo.EditMode != BfdEntityEditMode.Removed && validate.Revision != null && Convert.ToInt64(validate.Revision, CultureInfo.InvariantCulture) >= 0
						&& Convert.ToInt64(validate.Revision, CultureInfo.InvariantCulture) != Revision(content, id))
						entityInfo.EditMode = BfdEntityEditMode.Change;
					return entityInfo;
				}).ToArray();
			var link = command as BfdCommandCreateEntityLink;
			if (link != null)
			{
				var record = NewRecord(content, "EntityLink", Guid.NewGuid(), Guid.NewGuid());
				SetValue(record, "Entity", link.EntityId);
				SetValue(record, "LinkedEntity", link.LinkedEntityId);
				SetValue(record, "LinkValue", link.LinkValue);
				SetValue(record, "Notes", link.Notes);
				TouchLinked(content, link.EntityId, link.LinkedEntityId);
				return null;
			}
			var reference = command as BfdCommandSubEntityItemSetReference;
			if (reference != null)
			{
				foreach (var id in reference.EntityIds)
				{
					CheckNotLockedByOther(session, content, id);
					var existing = EntityRecords(content, id).Where(r => string.Equals((string)r.Attribute("Entity"), reference.MetaName, StringComparison.OrdinalIgnoreCase)
						&& Equals(Value(r, reference.PropertyName), reference.ReferenceId)).ToList();
					if (reference.Set && existing.Count == 0)
						SetValue(NewRecord(content, reference.MetaName, id, Guid.NewGuid()), reference.PropertyName, reference.ReferenceId);
					if (!reference.Set) existing.ForEach(r => r.Remove());
				}
				return null;
			}
			var move = command as BfdCommandEntityItemMoveToDate;
			if (move != null)
			{
				var date = Convert.ToDateTime(move.Date is DateTimeOffset ? ((DateTimeOffset)move.Date).DateTime : move.Date, CultureInfo.InvariantCulture);
				foreach (var record in Records(content).Where(r => move.EntityItemIds.Contains((Guid)r.Attribute("Id"))).ToList())
				{
					var start = Value(record, move.StartPropertyName);
					var shift = start == null ? TimeSpan.Zero : date - ToDateTime(start);
					var values = new Hashtable { { move.StartPropertyName, date } };
					var finish = Value(record, move.FinishPropertyName);
					if (!string.IsNullOrEmpty(move.FinishPropertyName) && finish != null) values[move.FinishPropertyName] = ToDateTime(finish) + shift;
					// a move is an edit of the record: checked and saved as one
					EditItems(session, user, content, new BfdCommandEditEntityItem(move.MetaName, values, false, (Guid)record.Attribute("Id")));
				}
				return null;
			}
			var history = command as BfdCommandGetEntityHystoryData;
			if (history != null) return ReadHistory(content, history.EntityId).ToByteArray();
			var file = command as BfdCommandGetFile;
			if (file != null)
			{
				var record = EntityRecords(content, file.EntityId).FirstOrDefault(r => Value(r, "Data") != null);
				if (record == null) throw new BfdServerException("FileNotFound", file.EntityId);
				return new BfdFileData(Value(record, "Name") as string, (byte[])Value(record, "Data"));
			}
			var search = command as BfdCommandSearchByQuery;
			if (search != null) return Search(content, search);
			var read = command as BfdCommandMarkNotificationAsRead;
			if (read != null)
			{
				foreach (var record in Records(content).Where(r => read.NotificationIds.Contains((Guid)r.Attribute("Id")))) SetValue(record, "IsRead", true);
				return null;
			}
			var notifications = command as BfdCommandChangeNotifications;
			if (notifications != null) { ChangeNotifications(content, user, notifications.IsRead, notifications.NotificationIds); return null; }
			var fill = command as BfdCommandTestFillEntity;
			if (fill != null) { TestFill(session, user, content, fill); return null; }
			var next = command as BfCommandGetNextFollowValue;
			if (next != null) return NextFollow(content, next.TargetId, next.Direction);
			var parentValue = command as BfCommandSetEntityItemParentValue;
			if (parentValue != null) { SetParent(content, parentValue); return null; }
			var sort = command as BfCommandSortingEntityItemTreeLevelAlphabatically;
			if (sort != null)
			{
				// the client names a record of the level (its focused row): that record's siblings are sorted
				var item = FindRecord(content, sort.ParentId);
				var children = (item == null ? Records(content).Where(r => (Guid?)r.Attribute("Parent") == sort.ParentId) : Siblings(content, item))
					.OrderBy(r => Convert.ToString(Value(r, "Name")), StringComparer.CurrentCultureIgnoreCase).ToList();
				for (var i = 0; i < children.Count; i++) SetValue(children[i], "Follow", i + 1);
				return null;
			}
			var delivery = command as BfdCommandSubscriptionDeliveryMethodsUpdate;
			if (delivery != null) { UpdateDeliveryMethods(content, delivery); return null; }
			throw new BfdServerException("CommandIsNotSupportedByServer", command.GetType().Name);
		}

		#region Records

		static IEnumerable<XElement> Records(XElement content)
		{
			return content.Element("Records").Elements("Record");
		}

		static IEnumerable<XElement> EntityRecords(XElement content, Guid entityId)
		{
			return Records(content).Where(r => (Guid)r.Attribute("EntityId") == entityId);
		}

		/// <summary>True when the record's content (Data) is saved: an edit not saved yet (a new record's) does not count.</summary>
		bool IsDataStored(XElement record)
		{
			XElement[] copy;
			if (editCopies.TryGetValue((Guid)record.Attribute("EntityId"), out copy)) record = copy.FirstOrDefault(r => (string)r.Attribute("Id") == (string)record.Attribute("Id"));
			return record != null && Value(record, "Data") != null;
		}

		static XElement FindRecord(XElement content, Guid id)
		{
			return Records(content).FirstOrDefault(r => (Guid)r.Attribute("Id") == id);
		}

		static XElement EntityConfig(XElement content, string name)
		{
			var entities = content.Element("Entities");
			if (entities == null || string.IsNullOrEmpty(name)) return null;
			return entities.Elements("Entity").FirstOrDefault(e => NameCandidates(name).Contains((string)e.Attribute("Name"), StringComparer.OrdinalIgnoreCase));
		}

		/// <summary>A table or record type name and the same without the usual interface prefixes (IDBfArea gives Area too).</summary>
		static IEnumerable<string> NameCandidates(string name)
		{
			var last = name.Split('.').Last();
			yield return name;
			yield return last;
			foreach (var prefix in new[] { "IDBf", "IBf", "DBf", "Bf", "I" })
				if (last.StartsWith(prefix, StringComparison.Ordinal) && last.Length > prefix.Length) yield return last.Substring(prefix.Length);
		}

		static bool IsOfTable(XElement record, string tableName)
		{
			// a select of the code interface reads the records of every entity with codes
			if (tableName == typeof(Allalio.Bf.Server.EntityManager.Configuration.IBfEntityCodeSupport).Name) return record.Elements("Value").Any(v => (string)v.Attribute("Name") == "Code");
			return !string.IsNullOrEmpty(tableName) && NameCandidates(tableName).Contains((string)record.Attribute("Entity"), StringComparer.OrdinalIgnoreCase);
		}

		static Type FieldType(XElement content, XElement record, string name)
		{
			var entity = EntityConfig(content, (string)record.Attribute("Entity"));
			var field = entity == null ? null : entity.Elements("Field").FirstOrDefault(f => string.Equals((string)f.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
			return field == null ? null : Allalio.Dtl.Parts.TypeCache.GetType((string)field.Attribute("Type"));
		}

		static object Value(XElement record, string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			switch (name)
			{
				case "Id": return (Guid)record.Attribute("Id");
				case "EntityId": return (Guid)record.Attribute("EntityId");
				case "EntityRevision": return (int?)record.Attribute("Revision") ?? 0;
				case "Follow": return (double?)record.Attribute("Follow");
				case "Parent": return (Guid?)record.Attribute("Parent");
				case "ModifiedStamp": return (DateTimeOffset?)record.Attribute("Stamp");
				case "EditPriority": return (int?)record.Attribute("EditPriority") ?? 1000;
				case "IsOriginal": case "IsMarkedAsDeleted": return false;
				case "Archive": return (bool?)record.Attribute("Archive") ?? false;
			}
			var element = record.Elements("Value").FirstOrDefault(v => string.Equals((string)v.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
			if (element == null && name == "EntityItemTitle") return Value(record, "Name") ?? Value(record, "Code");
			if (element == null || (bool?)element.Attribute("Null") == true) return null;
			var type = Allalio.Dtl.Parts.TypeCache.GetType((string)element.Attribute("Type") ?? "System.String") ?? typeof(string);
			return Parse(element.Value, type);
		}

		static object Parse(string text, Type type)
		{
			if (type == typeof(string)) return text;
			if (type == typeof(byte[])) return Convert.FromBase64String(text);
			if (type == typeof(AllalioImageValue)) return new AllalioImageValue(System.Drawing.Image.FromStream(new System.IO.MemoryStream(Convert.FromBase64String(text))));
			if (type == typeof(Guid)) return Guid.Parse(text);
			if (type == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			if (type == typeof(DateTimeOffset)) return DateTimeOffset.Parse(text, CultureInfo.InvariantCulture);
			if (type == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
			if (type.IsEnum) return System.Enum.Parse(type, text);
			if (type == typeof(AllalioCriteriaValue)) return string.IsNullOrEmpty(text) ? AllalioCriteriaValue.Empty : new AllalioCriteriaValue(CriteriaOperator.Parse(text), text);
			if (IsKeptAsOwnText(type)) return FromOwnText(text, type);
			return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
		}

		static void SetValue(XElement record, string name, object value)
		{
			if (string.IsNullOrEmpty(name)) return;
			if (name == "Id" || name == "EntityId" || name == "EntityRevision" || name == "ModifiedStamp" || name == "EditPriority") return;
			record.SetAttributeValue("Stamp", DateTimeOffset.Now.ToString("o", CultureInfo.InvariantCulture));
			if (name == "Follow") { record.SetAttributeValue("Follow", value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture)); return; }
			if (name == "Parent") { record.SetAttributeValue("Parent", value is AllalioLookupValue ? ((AllalioLookupValue)value).Id : value); return; }
			// a save that brings no new content keeps the stored content
			if (value == null && record.Parent != null && FieldType(record.Parent.Parent, record, name) == typeof(byte[])) return;
			record.Elements("Value").Where(v => string.Equals((string)v.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase)).Remove();
			if (value is AllalioLookupValue) value = ((AllalioLookupValue)value).Id;
			if (value is AllalioEnumValue) value = ((AllalioEnumValue)value).Value;
			if (value is AllalioImageValue && ((AllalioImageValue)value).IsEmpty) value = null;
			// a filter is kept as a filter in a filter field, else as its text; a subscription's data is kept in its own fields (EntityInfo, Filter) and whole
			if (value is AllalioCriteriaValue) value = ((AllalioCriteriaValue)value).IsEmpty ? null
				: FieldType(record.Parent.Parent, record, name) == typeof(AllalioCriteriaValue) ? value : value.ToString();
			if (value == null) return;
			string text;
			if (value is DateTime) text = ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			else if (value is DateTimeOffset) text = ((DateTimeOffset)value).ToString("o", CultureInfo.InvariantCulture);
			else if (value is byte[]) text = Convert.ToBase64String((byte[])value);
			else if (IsKeptAsOwnText(value.GetType())) text = OwnText(value);
			else if (value is AllalioImageValue) { var png = new System.IO.MemoryStream(); ((AllalioImageValue)value).Image.Save(png, System.Drawing.Imaging.ImageFormat.Png); text = Convert.ToBase64String(png.ToArray()); }
			else text = Convert.ToString(value, CultureInfo.InvariantCulture);
			record.Add(new XElement("Value", new XAttribute("Name", name), new XAttribute("Type", value.GetType().FullName), text));
		}

		static DateTime ToDateTime(object value)
		{
			return value is DateTimeOffset ? ((DateTimeOffset)value).DateTime : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
		}

		static string FieldName(object key)
		{
			var field = key as BfdQueryField;
			return field != null ? field.Name : Convert.ToString(key, CultureInfo.InvariantCulture);
		}

		XElement NewRecord(XElement content, string entity, Guid entityId, Guid id)
		{
			var record = new XElement("Record", new XAttribute("Entity", entity ?? string.Empty), new XAttribute("Id", id), new XAttribute("EntityId", entityId), new XAttribute("Revision", 1),
				new XAttribute("Stamp", DateTimeOffset.Now.ToString("o", CultureInfo.InvariantCulture)));
			content.Element("Records").Add(record);
			var config = EntityConfig(content, entity);
			// a record of an entity in manual order comes after the others
			if (config != null && config.Elements("Field").Any(f => (string)f.Attribute("Name") == "Follow"))
				record.SetAttributeValue("Follow", Records(content).Where(r => (string)r.Attribute("Entity") == entity && r.Attribute("Follow") != null).Select(r => (double)r.Attribute("Follow")).DefaultIfEmpty(0).Max() + 1);
			SetDefaults(config, record);
			return record;
		}

		/// <summary>Gives the record's fields without a value the default of their entity's field.</summary>
		static void SetDefaults(XElement config, XElement record)
		{
			if (config != null)
				foreach (var field in config.Elements("Field").Where(f => f.Attribute("Default") != null && Value(record, (string)f.Attribute("Name")) == null))
					SetValue(record, (string)field.Attribute("Name"), Parse((string)field.Attribute("Default"), Allalio.Dtl.Parts.TypeCache.GetType((string)field.Attribute("Type"))));
		}

		/// <summary>Keeps a note of a deleted record (its table, id and time) for the lists that refresh only what changed.</summary>
		void NoteDeleted(XElement content, XElement record)
		{
			var note = NewRecord(content, AllalioMetaNameAttribute.GetMetaName(typeof(IDAllalioDeletedRecordHandle)), Guid.NewGuid(), Guid.NewGuid());
			var entity = (string)record.Attribute("Entity");
			var config = EntityConfig(content, entity);
			SetValue(note, "TableName", (config == null ? null : (string)config.Attribute("Table")) ?? entity);
			SetValue(note, "RecordId", (Guid)record.Attribute("Id"));
			SetValue(note, "DeletedStamp", DateTimeOffset.Now);
		}

		/// <summary>The system lock flags of a record (its SystemLock field).</summary>
		static BfSytemLockFlags SystemLock(XElement record)
		{
			var value = Value(record, "SystemLock");
			return value == null ? BfSytemLockFlags.None : (BfSytemLockFlags)Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		const BfSytemLockFlags EditLocks = BfSytemLockFlags.EditRecord | BfSytemLockFlags.EditEntity | BfSytemLockFlags.System | BfSytemLockFlags.Administrative;
		const BfSytemLockFlags DeleteLocks = BfSytemLockFlags.DeleteRecord | BfSytemLockFlags.DeleteEntity | BfSytemLockFlags.System | BfSytemLockFlags.Administrative;

		/// <summary>Puts copies of the records in the place of the entity's records (where the first of them stood).</summary>
		static void ReplaceRecords(XElement content, Guid entityId, IEnumerable<XElement> records)
		{
			var old = EntityRecords(content, entityId).ToList();
			var copies = records.Select(r => new XElement(r)).ToList();
			if (old.Count > 0) old[0].AddBeforeSelf(copies); else content.Element("Records").Add(copies);
			old.ForEach(r => r.Remove());
		}

		static int Revision(XElement content, Guid entityId)
		{
			return EntityRecords(content, entityId).Select(r => (int?)r.Attribute("Revision") ?? 0).DefaultIfEmpty(0).Max();
		}

		#endregion

		#region Edit sessions

		BfdEntityInfo Info(BfcConnectionSession session, XElement content, Guid entityId, BfdEntityEditMode mode)
		{
			var records = EntityRecords(content, entityId).ToList();
			if (records.Count == 0) records = UserRecords(selectDatabaseId).Where(u => (Guid)u.Attribute("Id") == entityId).ToList();
			if (records.Count == 0)
				return new BfdEntityInfo { EntityId = entityId, EditMode = BfdEntityEditMode.Removed, Exception = new BfdServerException("ObjectHasBeenRemoved") };
			var root = records.FirstOrDefault(r => r.Attribute("Parent") == null || EntityConfig(content, (string)r.Attribute("Entity")) != null) ?? records[0];
			BfcConnectionSession owner;
			var locked = entityLocks.TryGetValue(entityId, out owner) && owner != session;
			var systemLock = records.Any(r => (SystemLock(r) & EditLocks) != 0);
			var info = new BfdEntityInfo
			{
				EntityId = entityId,
				OriginalEntityItemId = (Guid)root.Attribute("Id"),
				EditableEntityItemId = (Guid)root.Attribute("Id"),
				EditMode = locked ? BfdEntityEditMode.NoSelf : mode,
				Code = Value(root, "Code") as string,
				Title = Convert.ToString(Value(root, "Name") ?? Value(root, "Code")),
				MetaName = (string)root.Attribute("Entity"),
				IsEntityEditable = !systemLock && !locked && MayWrite(content, root),
				AllowDelete = !records.Any(r => (SystemLock(r) & DeleteLocks) != 0) && MayWrite(content, root),
				SystemLockEdit = systemLock,
				Archive = (bool?)root.Attribute("Archive") ?? false
			};
			if (locked)
			{
				var other = owner.AuthenticatedUserInfos.FirstOrDefault();
				info.EditingByUserId = other == null ? Guid.Empty : other.UserId;
				info.EditingByUserTitle = other == null ? null : other.UserDisplayName;
				info.Exception = new BfdServerException("ObjectIsEditedByUser", info.EditingByUserTitle);
			}
			else if (systemLock && mode == BfdEntityEditMode.Self)
			{
				info.EditMode = BfdEntityEditMode.NoEdit;
				info.Exception = new BfdEntitySystemLockException("ObjectIsLockedBySystem");
			}
			else if (!info.IsEntityEditable && mode == BfdEntityEditMode.Self)
				info.EditMode = BfdEntityEditMode.NoEdit;
			return info;
		}

		void CheckNotLockedByOther(BfcConnectionSession session, XElement content, Guid entityId)
		{
			BfcConnectionSession owner;
			if (entityLocks.TryGetValue(entityId, out owner) && owner != session)
				throw new BfdServerException("ObjectIsEditedByAnotherUser");
		}

		BfdEntityInfo[] SetupEdit(BfcConnectionSession session, XElement content, BfdCommandSetupEditEntity setup)
		{
			// ActiveOnly only reads the edit state, NewOnly tells which entities may be edited (Edit) without starting; the
			// other modes start editing (locked for the session) where they may
			var readOnly = setup.Mode == BfdEntityEditViewMode.ActiveOnly || setup.Mode == BfdEntityEditViewMode.NewOnly;
			var infos = new List<BfdEntityInfo>();
			foreach (var entityId in setup.EntityIds)
			{
				var info = Info(session, content, entityId, readOnly ? BfdEntityEditMode.Browse : BfdEntityEditMode.Self);
				if (setup.Mode == BfdEntityEditViewMode.NewOnly && info.EditMode == BfdEntityEditMode.Browse && info.IsEntityEditable) info.EditMode = BfdEntityEditMode.Edit;
				if (!readOnly && info.EditMode == BfdEntityEditMode.Self)
				{
					if (!entityLocks.ContainsKey(entityId))
					{
						entityLocks[entityId] = session;
						editCopies[entityId] = EntityRecords(content, entityId).Select(r => new XElement(r)).ToArray();
						// a user of users.xml is edited as a record until its editing ends (StoreCreatedUsers writes it back)
						if (editCopies[entityId].Length == 0)
							content.Element("Records").Add(UserRecords(selectDatabaseId).Where(u => (Guid)u.Attribute("Id") == entityId));
					}
				}
				infos.Add(info);
			}
			return infos.ToArray();
		}

		void EditItems(BfcConnectionSession session, BfcAuthUserInfo user, XElement content, BfdCommandEditEntityItem edit)
		{
			var values = edit.Values ?? new Hashtable();
			foreach (var id in edit.EntityItemIds)
			{
				var record = FindRecord(content, id) ?? Records(content).FirstOrDefault(r => (Guid)r.Attribute("EntityId") == id);
				if (record == null) throw new BfdServerException("EntityItemNotFound", id);
				var entityId = (Guid)record.Attribute("EntityId");
				CheckNotLockedByOther(session, content, entityId);
				// an edit outside this session's edit session (a list's) is saved at once: checked and recorded as a saved edit session is
				var saved = !entityLocks.ContainsKey(entityId);
				if ((edit.WithValidating || saved) && (SystemLock(record) & EditLocks) != 0) throw new BfdEntitySystemLockException("ObjectIsLockedBySystem");
				// a validating edit (a multiple edit's) is checked as a saved one, before it changes the record
				var config = EntityConfig(content, (string)record.Attribute("Entity"));
				foreach (DictionaryEntry pair in values)
					if ((edit.WithValidating || saved) && config != null && config.Elements("Field").Any(f => (bool?)f.Attribute("Required") == true && string.Equals((string)f.Attribute("Name"), FieldName(pair.Key), StringComparison.OrdinalIgnoreCase))
						&& string.IsNullOrWhiteSpace(Convert.ToString(pair.Value, CultureInfo.InvariantCulture)))
						throw new BfdServerException("{0}: PropertyShouldBeNotEmpty", FieldName(pair.Key));
				var before = new XElement(record);
				foreach (DictionaryEntry pair in values) SetValue(record, FieldName(pair.Key), pair.Value);
				if (!saved) continue;
				CheckWorkflow(content, record, before);
				record.SetAttributeValue("Revision", ((int?)record.Attribute("Revision") ?? 0) + 1);
				var changes = record.Elements("Value").Where(v => before.Elements("Value").All(o => (string)o.Attribute("Name") != (string)v.Attribute("Name") || o.Value != v.Value))
					.ToDictionary(v => (string)v.Attribute("Name"), v => v.Value);
				if (changes.Count == 0) continue;
				AddHistory(content, user, entityId, BfdHystoryActionKind.Edit, null, changes);
				NotifySubscribers(content, user, entityId, changes, BfdHystoryActionKind.Edit);
			}
		}

		void EndEdit(BfcConnectionSession session, BfcAuthUserInfo user, XElement content, IEnumerable<Guid> entityIds, bool cancel)
		{
			foreach (var entityId in entityIds)
			{
				BfcConnectionSession owner;
				if (entityLocks.TryGetValue(entityId, out owner) && owner != session) continue;
				XElement[] copy;
				editCopies.TryGetValue(entityId, out copy);
				if (cancel && copy != null) ReplaceRecords(content, entityId, copy);
				else if (!cancel)
				{
					var changes = new Dictionary<string, string>();
					foreach (var record in EntityRecords(content, entityId))
					{
						var before = copy == null ? null : copy.FirstOrDefault(r => (string)r.Attribute("Id") == (string)record.Attribute("Id"));
						CheckWorkflow(content, record, before);
						foreach (var value in record.Elements("Value"))
						{
							var old = before == null ? null : before.Elements("Value").FirstOrDefault(v => (string)v.Attribute("Name") == (string)value.Attribute("Name"));
							if (old == null || old.Value != value.Value) changes[(string)value.Attribute("Name")] = value.Value;
						}
						record.SetAttributeValue("Revision", ((int?)record.Attribute("Revision") ?? 0) + 1);
					}
					if (changes.Count > 0) AddHistory(content, user, entityId, copy == null || copy.Length == 0 ? BfdHystoryActionKind.Create : BfdHystoryActionKind.Edit, null, changes);
					NotifySubscribers(content, user, entityId, changes, copy == null || copy.Length == 0 ? BfdHystoryActionKind.Create : BfdHystoryActionKind.Edit);
				}
				entityLocks.Remove(entityId);
				editCopies.Remove(entityId);
			}
		}

		BfdEntityInfo CreateEntity(BfcConnectionSession session, BfcAuthUserInfo user, XElement content, BfdCommandCreateEntity create)
		{
			var entity = EntityConfig(content, create.EntityName);
			var name = entity == null ? create.EntityName : (string)entity.Attribute("Name");
			var entityId = create.EntityId == Guid.Empty ? Guid.NewGuid() : create.EntityId;
			if (EntityRecords(content, entityId).Any()) throw new BfdServerException("ObjectAlreadyExists", entityId);
			// the root item of an entity has the entity's id
			var record = NewRecord(content, name, entityId, entityId);
			if (create.SourceId != Guid.Empty)
			{
				var source = EntityRecords(content, create.SourceId).FirstOrDefault();
				if (source == null) throw new BfdServerException("EntityNotFound", create.SourceId);
				record.Add(source.Elements("Value").Where(v => (string)v.Attribute("Name") != "Code" && (string)v.Attribute("Name") != "Template").Select(v => new XElement(v)));
			}
			if (create.InitialValues != null)
				foreach (DictionaryEntry pair in create.InitialValues) SetValue(record, FieldName(pair.Key), pair.Value);
			OwnSubscription(record, user);
			if (Value(record, "Code") == null) SetValue(record, "Code", NextCode(content, entity, name));
			entityLocks[entityId] = session;
			editCopies[entityId] = new XElement[0];
			return Info(session, content, entityId, BfdEntityEditMode.Self);
		}

		static string NextCode(XElement content, XElement entity, string name)
		{
			var prefix = entity == null ? name.ToUpperInvariant() : ((string)entity.Attribute("CodePrefix") ?? name.ToUpperInvariant());
			// codes are the prefix and a number (the form the entity urls take)
			var numbers = Records(content).Select(r => Value(r, "Code") as string).Where(c => c != null && c.StartsWith(prefix, StringComparison.Ordinal))
				.Select(c => { int n; return int.TryParse(c.Substring(prefix.Length), out n) ? n : 0; });
			return prefix + (numbers.DefaultIfEmpty(0).Max() + 1);
		}

		void AddHistory(XElement content, BfcAuthUserInfo user, Guid entityId, BfdHystoryActionKind kind, string comment, Dictionary<string, string> changes)
		{
			var history = content.Element("History");
			if (history == null) content.Add(history = new XElement("History"));
			history.Add(new XElement("Session",
				new XAttribute("EntityId", entityId),
				new XAttribute("UserId", user.UserId),
				new XAttribute("UserName", user.UserDisplayName ?? user.UserName ?? string.Empty),
				new XAttribute("TimeStamp", DateTime.Now.ToString("o")),
				new XAttribute("ActionKind", kind),
				new XAttribute("Comment", comment ?? string.Empty),
				changes.Select(c => new XElement("Item", new XAttribute("FieldName", c.Key), new XAttribute("Text", c.Value ?? string.Empty)))));
		}

		static BfdEntityHystoryData ReadHistory(XElement content, Guid entityId)
		{
			var data = new BfdEntityHystoryData();
			var history = content.Element("History");
			if (history == null) return data;
			foreach (var element in history.Elements("Session").Where(s => (Guid)s.Attribute("EntityId") == entityId))
			{
				var session = new BfdHystorySession
				{
					UserId = (Guid)element.Attribute("UserId"),
					UserName = (string)element.Attribute("UserName"),
					SessionTimeStamp = (DateTime)element.Attribute("TimeStamp"),
					ActionKind = (BfdHystoryActionKind)System.Enum.Parse(typeof(BfdHystoryActionKind), (string)element.Attribute("ActionKind")),
					Comment = (string)element.Attribute("Comment")
				};
				foreach (var item in element.Elements("Item"))
					session.Items.Add(new BfdHystorySessionItem { Session = session, FieldName = (string)item.Attribute("FieldName"), Text = (string)item.Attribute("Text") });
				data.Sessions.Add(session);
			}
			return data;
		}

		void TestFill(BfcConnectionSession session, BfcAuthUserInfo user, XElement content, BfdCommandTestFillEntity fill)
		{
			var entity = EntityConfig(content, fill.MetaName);
			if (entity == null) throw new BfdServerException("EntityNotFound", fill.MetaName);
			var random = new Random();
			var number = 0;
			for (var i = 0; i < fill.Count; i++)
			{
				var entityId = Guid.NewGuid();
				var record = NewRecord(content, (string)entity.Attribute("Name"), entityId, entityId);
				// a test user is a user of the database (its record made as one whose editing has ended), under a login not taken
				var isUser = IsOfTable(record, "DBfUser");
				do number++; while (isUser && UserRecords(selectDatabaseId).Any(u => (string)Value(u, "Login") == "Test Login " + number));
				if (isUser) record.SetAttributeValue("Revision", 2);
				foreach (var field in entity.Elements("Field").Where(f => f.Attribute("Reference") == null))
				{
					var name = (string)field.Attribute("Name");
					var type = Type.GetType((string)field.Attribute("Type"), false) ?? typeof(string);
					if (name == "Code" || name == "Follow") continue;
					if (type == typeof(string)) SetValue(record, name, "Test " + name + " " + number);
					else if (type == typeof(DateTime)) SetValue(record, name, DateTime.Today.AddDays(random.Next(-30, 30)));
					else if (type == typeof(int) || type == typeof(double) || type == typeof(decimal)) SetValue(record, name, Convert.ChangeType(random.Next(1, 1000), type));
					else if (type == typeof(bool)) SetValue(record, name, random.Next(2) == 1);
				}
				SetValue(record, "Code", NextCode(content, entity, (string)entity.Attribute("Name")));
				AddHistory(content, user, entityId, BfdHystoryActionKind.Create, "Test", new Dictionary<string, string>());
			}
		}

		/// <summary>The records of the record's entity table under the same parent (the record too).</summary>
		static IEnumerable<XElement> Siblings(XElement content, XElement record)
		{
			return Records(content).Where(r => (string)r.Attribute("Entity") == (string)record.Attribute("Entity") && (Guid?)r.Attribute("Parent") == (Guid?)record.Attribute("Parent"));
		}

		static double? NextFollow(XElement content, Guid targetId, BfdEntiyTreeInsertDirection direction)
		{
			var target = FindRecord(content, targetId);
			if (target == null) return null;
			var follow = (double?)target.Attribute("Follow") ?? 0;
			var siblings = Siblings(content, target).Where(r => r.Attribute("Follow") != null)
				.Select(r => (double)r.Attribute("Follow"));
			var before = direction == BfdEntiyTreeInsertDirection.Before || direction == BfdEntiyTreeInsertDirection.AfterNode || direction == BfdEntiyTreeInsertDirection.Over;
			var next = before ? siblings.Where(f => f < follow).DefaultIfEmpty(double.NaN).Max() : siblings.Where(f => f > follow).DefaultIfEmpty(double.NaN).Min();
			return double.IsNaN(next) ? (double?)null : next;
		}

		static void SetParent(XElement content, BfCommandSetEntityItemParentValue command)
		{
			var record = FindRecord(content, command.EntityId) ?? EntityRecords(content, command.EntityId).FirstOrDefault();
			if (record == null) throw new BfdServerException("EntityItemNotFound", command.EntityId);
			if (command.Follow.HasValue)
			{
				SetValue(record, "Parent", command.ParentId == Guid.Empty ? null : (object)command.ParentId);
				SetValue(record, "Follow", command.Follow.Value);
				return;
			}
			var target = FindRecord(content, command.TargetId);
			if (target == null) throw new BfdServerException("EntityItemNotFound", command.TargetId);
			var direction = command.Direction.GetValueOrDefault();
			if (direction == BfdEntiyTreeInsertDirection.InChildBegin)
			{
				SetValue(record, "Parent", command.TargetId);
				var first = Records(content).Where(r => (Guid?)r.Attribute("Parent") == command.TargetId && r != record && r.Attribute("Follow") != null)
					.Select(r => (double)r.Attribute("Follow")).DefaultIfEmpty(1).Min();
				SetValue(record, "Follow", (first - 1));
				return;
			}
			SetValue(record, "Parent", (Guid?)target.Attribute("Parent"));
			var follow = (double?)target.Attribute("Follow") ?? 0;
			var next = NextFollow(content, command.TargetId, direction);
			var step = direction == BfdEntiyTreeInsertDirection.Before || direction == BfdEntiyTreeInsertDirection.AfterNode || direction == BfdEntiyTreeInsertDirection.Over ? -1 : 1;
			var value = next.HasValue ? (follow + next.Value) / 2 : follow + step;
			SetValue(record, "Follow", value);
		}

		static BfdFullTextSearchResult Search(XElement content, BfdCommandSearchByQuery search)
		{
			if (string.IsNullOrWhiteSpace(search.SearchText)) return new BfdFullTextSearchResult(new object[0], 0, "SearchTextIsEmpty");
			// words, and phrases in double quotes; a quote left open cannot be parsed
			var parts = search.SearchText.Split('"');
			if (parts.Length % 2 == 0) return new BfdFullTextSearchResult(new object[0], 0, "SearchQueryCannotBeParsed: " + search.SearchText);
			var words = parts.SelectMany((p, i) => i % 2 == 1 ? new[] { p.Trim() } : p.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(w => w.Length > 0).ToArray();
			var found = Records(content).Where(r => EntityConfig(content, (string)r.Attribute("Entity")) != null)
				.Where(r => words.All(w => r.Elements("Value").Any(v => v.Value.IndexOf(w, StringComparison.CurrentCultureIgnoreCase) >= 0)))
				.ToList();
			var page = found.Skip(Math.Max(0, search.StartRecord)).Take(search.Count > 0 ? search.Count : int.MaxValue).ToList();
			var rows = page.Select(r => (object)new BfdViewSearchResultRow
			{
				Id = (Guid)r.Attribute("Id"),
				EntityId = (Guid)r.Attribute("EntityId"),
				Code = Value(r, "Code") as string,
				Title = Convert.ToString(Value(r, "Name")),
				EntityName = (string)r.Attribute("Entity"),
				ViewContent = Preview(r, words, search.Highlight)
			}).ToArray();
			return new BfdFullTextSearchResult(rows, page.Count, null);
		}

		/// <summary>The record's text values, the found words in highlighted pieces.</summary>
		static AllalioStringChunk[] Preview(XElement record, string[] words, bool highlight)
		{
			var text = string.Join("; ", record.Elements("Value").Where(v => ((string)v.Attribute("Type") ?? "System.String") == "System.String").Select(v => (string)v.Attribute("Name") + ": " + v.Value));
			var chunks = new List<AllalioStringChunk>();
			var start = 0;
			while (start < text.Length)
			{
				var hits = words.Select(w => new { w, at = text.IndexOf(w, start, StringComparison.CurrentCultureIgnoreCase) }).Where(h => h.at >= 0).OrderBy(h => h.at).FirstOrDefault();
				if (hits == null || !highlight) { chunks.Add(new AllalioStringChunk(text.Substring(start), false)); break; }
				if (hits.at > start) chunks.Add(new AllalioStringChunk(text.Substring(start, hits.at - start), false));
				chunks.Add(new AllalioStringChunk(text.Substring(hits.at, hits.w.Length), true));
				start = hits.at + hits.w.Length;
			}
			return chunks.ToArray();
		}

		#endregion

		#region Select

		/// <summary>Turns the criteria of a query into one operator: operators are used as they are, lambdas over a criteria provider are run on one.</summary>
		static CriteriaOperator CombineCriteria(string tableName, object criteria, IEnumerable<object> filters)
		{
			var parts = new List<CriteriaOperator>();
			foreach (var item in Flatten(criteria).Concat(filters == null ? Enumerable.Empty<object>() : filters.SelectMany(Flatten)))
			{
				var op = item as CriteriaOperator ?? BfcCriteriaBridge.ToOperator(item);
				if (ReferenceEquals(op, null)) throw new BfdServerException("CriteriaIsNotSupportedByServer", tableName);
				parts.Add(op);
			}
			return parts.Count == 0 ? null : CriteriaOperator.And(parts);
		}

		static IEnumerable<object> Flatten(object item)
		{
			if (item == null) yield break;
			var many = item as IEnumerable;
			if (many != null && !(item is string))
			{
				foreach (var inner in many) foreach (var x in Flatten(inner)) yield return x;
			}
			else yield return item;
		}

		/// <summary>The table name of a query source: its MetaName or Name property, else its text.</summary>
		static string SourceName(object source)
		{
			if (source == null) return null;
			if (source is string) return (string)source;
			var property = source.GetType().GetProperty("MetaName") ?? source.GetType().GetProperty("Name");
			return property != null && property.PropertyType == typeof(string) ? (string)property.GetValue(source, null) : source.ToString();
		}

		static string ColumnName(object column)
		{
			var field = column as BfdQueryField;
			if (field != null) return field.Name;
			var name = column as string;
			if (name != null) return name;
			var lambda = column as LambdaExpression;
			if (lambda != null)
			{
				try { return BfdQueryField.MemberOf(lambda.Body).Name; }
				catch (ArgumentException) { return null; }
			}
			var op = column as OperandProperty ?? BfcCriteriaBridge.ToOperator(column) as OperandProperty;
			return op == null ? null : op.PropertyName;
		}

		BfdSelectQueryResult Select(XElement content, string tableName, object[] columns, CriteriaOperator filter, IEnumerable<BfdQueryField> fields,
			bool distinct, int start, int top)
		{
			RaiseTimeEvents(content, tableName);
			var records = Records(content).Where(r => IsOfTable(r, tableName)).ToList();
			if (NameCandidates(tableName ?? string.Empty).Contains("User", StringComparer.OrdinalIgnoreCase)) records.AddRange(UserRecords(selectDatabaseId).Where(u => FindRecord(content, (Guid)u.Attribute("Id")) == null));
			if (NameCandidates(tableName ?? string.Empty).Contains("Role", StringComparer.OrdinalIgnoreCase)) records.AddRange(UserRoleRecords(selectDatabaseId));
			records = OwnNotifications(records, tableName);
			records = ReadableRecords(content, records, tableName);
			var names = records.SelectMany(r => r.Elements("Value").Select(v => (string)v.Attribute("Name")))
				.Concat(new[] { "Id", "EntityId", "EntityRevision", "Follow", "Parent", "ModifiedStamp", "EntityItemTitle", "EditPriority", "IsOriginal", "IsMarkedAsDeleted", "Archive" })
				.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
			var entity = EntityConfig(content, tableName);
			if (entity != null) names = names.Union(entity.Elements("Field").Select(f => (string)f.Attribute("Name")), StringComparer.OrdinalIgnoreCase).ToList();
			var full = new AllalioDataTable(names.Select(n => new AllalioColumnDescriptor(n, typeof(object), false)).ToArray());
			foreach (var record in records) full.AddRow(names.Select(n => n == "LinkItems" ? LinkItems(content, record) : n == "IsDataExists" ? IsDataStored(record) : Value(record, n)).ToArray());
			var evaluator = new DevExpress.Data.Filtering.ExpressionEvaluator(((ITypedList)full).GetItemProperties(null), filter, false);
			var rows = full.Cast<AllalioDataRow>().Where(evaluator.Fit).ToList();

			var fieldList = (fields ?? Enumerable.Empty<BfdQueryField>()).ToList();
			var aggregate = fieldList.Count > 0 && fieldList.Any(f => IsAggregate(f));
			var columnNames = columns.Select(ColumnName).ToList();
			var result = new AllalioDataTable(columns.Select((c, i) => new AllalioColumnDescriptor(columnNames[i] ?? ("Column" + i),
				c is BfdQueryField ? ((BfdQueryField)c).ValueType : typeof(object), false)).ToArray());
			if (aggregate)
			{
				result.AddRow(fieldList.Select(f => Aggregate(f, rows)).ToArray());
				return new BfdSelectQueryResult(result);
			}
			foreach (var sortField in fieldList.Where(f => f.SortDirection.ToString() != "Unknown").Reverse())
			{
				var index = names.FindIndex(n => string.Equals(n, sortField.Name, StringComparison.OrdinalIgnoreCase));
				if (index < 0) continue;
				var descending = sortField.SortDirection.ToString().StartsWith("Desc", StringComparison.OrdinalIgnoreCase);
				rows = (descending ? rows.OrderByDescending(r => r[index], Comparer<object>.Create(CompareValues)) : rows.OrderBy(r => r[index], Comparer<object>.Create(CompareValues))).ToList();
			}
			// A field may read another property than its name (a column given a result name of its own).
			var sourceNames = columns.Select((c, i) => c is BfdQueryField && ((BfdQueryField)c).ValueDataRequest is OperandProperty
				? ((OperandProperty)((BfdQueryField)c).ValueDataRequest).PropertyName : columnNames[i]).ToList();
			// the titles of the records a reference may refer to, read once
			var titles = new Lazy<Dictionary<object, string>>(() => Records(content).Concat(UserRecords(selectDatabaseId))
				.GroupBy(r => (object)(Guid)r.Attribute("Id")).ToDictionary(g => g.Key, g => Convert.ToString(Value(g.First(), "EntityItemTitle"))));
			var projected = rows.Select(r => sourceNames.Select(n => n == null ? null : ClientValue(entity, n, IndexValue(r, names, n), titles)).ToArray());
			if (distinct) projected = projected.Distinct(new ArrayComparer());
			var list = projected.ToList();
			var page = list.Skip(Math.Max(0, start));
			if (top >= 0) page = page.Take(top);
			foreach (var values in page) result.AddRow(values);
			return new BfdSelectQueryResult(result, top >= 0 && list.Count - Math.Max(0, start) > top);
		}

		/// <summary>A value as the client reads it: a reference gives the referred record's id and title, an enum field its enum value.</summary>
		static object ClientValue(XElement entity, string name, object value, Lazy<Dictionary<object, string>> titles)
		{
			var field = entity == null || value == null ? null : entity.Elements("Field").FirstOrDefault(f => string.Equals((string)f.Attribute("Name"), name, StringComparison.OrdinalIgnoreCase));
			if (field == null) return value;
			if (field.Attribute("Reference") == null) return value is System.Enum ? (object)new AllalioEnumValue((System.Enum)value) : value;
			string title;
			return new AllalioLookupValue(value, titles.Value.TryGetValue(value, out title) ? title : null);
		}

		/// <summary>The users of a database (users.xml) as records of the User table.</summary>
		IEnumerable<XElement> UserRecords(Guid databaseId)
		{
			foreach (var user in users.Root.Elements("User").Where(u => (Guid)u.Attribute("Database") == databaseId))
			{
				var record = new XElement("Record", new XAttribute("Entity", "User"), new XAttribute("Id", (Guid)user.Attribute("Id")), new XAttribute("EntityId", (Guid)user.Attribute("Id")));
				SetValue(record, "Name", (string)user.Attribute("Name"));
				SetValue(record, "Login", (string)user.Attribute("Name"));
				SetValue(record, "DisplayName", (string)user.Attribute("DisplayName") ?? (string)user.Attribute("Name"));
				SetValue(record, "EntityItemTitle", (string)user.Attribute("DisplayName") ?? (string)user.Attribute("Name"));
				SetValue(record, "UserKind", (Allalio.Bf.Dtl.Data.AdminUserListView.ActiveDirectoryUserKind)System.Enum.Parse(typeof(Allalio.Bf.Dtl.Data.AdminUserListView.ActiveDirectoryUserKind), (string)user.Attribute("Kind") ?? "LocalSystemUser"));
				SetValue(record, "IsAdministrator", (bool?)user.Attribute("Administrator") ?? false);
				SetValue(record, "Mail", (string)user.Attribute("Email"));
				SetValue(record, "Active", true);
				SetValue(record, "Deleted", (bool?)user.Attribute("Deleted") ?? false);
				yield return record;
			}
		}

		static object IndexValue(AllalioDataRow row, List<string> names, string name)
		{
			var index = names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
			return index < 0 ? null : row[index];
		}

		static bool IsAggregate(BfdQueryField field)
		{
			var request = Convert.ToString(field.ValueDataRequest);
			return request == "Count" || new[] { "Sum(", "Avg(", "Min(", "Max(" }.Any(a => request.StartsWith(a, StringComparison.Ordinal));
		}

		static object Aggregate(BfdQueryField field, List<AllalioDataRow> rows)
		{
			var request = Convert.ToString(field.ValueDataRequest);
			if (request == "Count" || !IsAggregate(field)) return rows.Count;
			var inner = request.Substring(4, request.Length - 5);
			var values = rows.Select(r => ((ITypedList)r.DataTable).GetItemProperties(null).Find(inner, true)).Take(1).ToList();
			var descriptor = values.FirstOrDefault();
			var numbers = descriptor == null ? new List<object>() : rows.Select(r => descriptor.GetValue(r)).Where(v => v != null).ToList();
			switch (request.Substring(0, 3))
			{
				case "Sum": return numbers.Sum(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
				case "Avg": return numbers.Count == 0 ? (object)null : numbers.Average(v => Convert.ToDecimal(v, CultureInfo.InvariantCulture));
				case "Min": return numbers.OrderBy(v => v, Comparer<object>.Create(CompareValues)).FirstOrDefault();
				default: return numbers.OrderByDescending(v => v, Comparer<object>.Create(CompareValues)).FirstOrDefault();
			}
		}

		static int CompareValues(object a, object b)
		{
			if (a == null) return b == null ? 0 : -1;
			if (b == null) return 1;
			var comparable = a as IComparable;
			if (comparable != null && a.GetType() == b.GetType()) return comparable.CompareTo(b);
			return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.CurrentCulture);
		}

		sealed class ArrayComparer : IEqualityComparer<object[]>
		{
			public bool Equals(object[] x, object[] y) { return x.Length == y.Length && x.Zip(y, (a, b) => Equals(a, b)).All(e => e); }
			public int GetHashCode(object[] obj) { return obj.Aggregate(17, (h, v) => h * 31 + (v == null ? 0 : v.GetHashCode())); }
		}

		#endregion
	}

	/// <summary>Runs criteria lambdas (written against the criteria provider of a record type) to get a criteria operator.</summary>
	internal static class BfcCriteriaBridge
	{
		/// <summary>The operator a criteria lambda builds, or null when no criteria provider for its record type is available.</summary>
		public static CriteriaOperator ToOperator(object item)
		{
			var lambda = item as Delegate;
			if (lambda == null) return null;
			var parameters = lambda.Method.GetParameters();
			if (parameters.Length != 1) return null;
			var providerType = parameters[0].ParameterType;
			var provider = CreateProvider(providerType);
			if (provider == null) return null;
			return lambda.DynamicInvoke(provider) as CriteriaOperator;
		}

		// the provider class found for each provider type (the search over all loaded types is slow)
		static readonly Dictionary<Type, Type> providers = new Dictionary<Type, Type>();

		public static object CreateProvider(Type providerType)
		{
			Type found;
			lock (providers)
				if (!providers.TryGetValue(providerType, out found) && (found = FindProvider(providerType)) != null) providers[providerType] = found;
			return found == null ? null : Activator.CreateInstance(found);
		}

		static Type FindProvider(Type providerType)
		{
			if (!providerType.IsGenericType) return null;
			var recordType = providerType.GetGenericArguments()[0];
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = assembly.GetTypes(); }
				catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var type in types)
				{
					if (!type.IsClass || type.IsAbstract || !type.IsGenericTypeDefinition || type.GetGenericArguments().Length != 1) continue;
					Type closed;
					try { closed = type.MakeGenericType(recordType); }
					catch (ArgumentException) { continue; }
					if (providerType.IsAssignableFrom(closed) && closed.GetConstructor(Type.EmptyTypes) != null) return closed;
				}
			}
			return null;
		}
	}
}
