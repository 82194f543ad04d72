// Stand-in for the maker's application server: server jobs (archive, duplicate, reprocess data), run to completion at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Exceptions;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>Runs a job on a database for a session; the job's record (id, name, state, data) is kept with the records.</summary>
		public bool RunJob(BfcConnectionSession session, Guid databaseId, string jobName, Guid jobId, object jobData)
		{
			return OnSharedFolder(() =>
			{
				var user = session.AuthInfoFor(databaseId);
				if (user == null) throw new BfdAuthenticationException("UserIsNotAuthenticated");
				GetDatabase(databaseId);
				var content = LoadContent(databaseId);
				if (content.Element("Records") == null) content.Add(new XElement("Records"));
				var ids = JobEntityIds(jobData);
				var description = jobName;
				switch (jobName)
				{
					case "PutToArchEntities":
					case "ExtractFromArchEntities":
						foreach (var id in ids)
						{
							CheckNotLockedByOther(session, content, id);
							foreach (var record in EntityRecords(content, id))
							{
								record.SetAttributeValue("Archive", jobName == "PutToArchEntities");
								record.SetAttributeValue("Stamp", DateTimeOffset.Now.ToString("o", CultureInfo.InvariantCulture));
							}
							AddHistory(content, user, id, jobName == "PutToArchEntities" ? BfdHystoryActionKind.Archive : BfdHystoryActionKind.Restore, null, new Dictionary<string, string>());
						}
						break;
					case "DuplicateEntities":
						CopySourceTemplate(content, user, ids, jobData as Allalio.Bf.Configuration.DuplicateEntity.BfDuplicateEntitiesJobData);
						var newIds = ids.Select(id => Duplicate(content, user, id, jobData as Allalio.Bf.Configuration.DuplicateEntity.BfDuplicateEntitiesJobData)).ToArray();
						SetNewIds(jobData, newIds);
						break;
					case "DatabaseDataRefresh":
						var refresh = (Allalio.Bf.Configuration.DatabaseDataRefresh.BfdDatabaseRefreshJobData)jobData;
						Retype(content, refresh.EntityMetaNames);
						description = jobName + ": " + string.Join(", ", refresh.EntityMetaNames);
						break;
					case "TimeEventSubscriptionUpdater":
						var subscription = jobData as BfdTimeEventSubscriptionUpdaterJobData;
						if (subscription != null)
							ResetTimeEvents(content, subscription.SubscriptionId);
						break;
					default:
						throw new BfdServerException("JobIsNotSupportedByServer", jobName);
				}
				var job = NewRecord(content, JobTableName(), jobId, jobId);
				SetValue(job, "Name", jobName);
				SetValue(job, JobStateColumn(), SerializeJobData(jobData));
				SaveContent(databaseId, content);
				Log("Info", "JobCompleted", databaseId, user.UserName, description);
				return true;
			});
		}

		/// <summary>The entity ids of a job's data: its first property holding Guids.</summary>
		static Guid[] JobEntityIds(object jobData)
		{
			if (jobData == null) return new Guid[0];
			foreach (var property in jobData.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.GetIndexParameters().Length > 0 || property.Name == "NewIds") continue;
				if (typeof(IEnumerable<Guid>).IsAssignableFrom(property.PropertyType))
					return ((IEnumerable<Guid>)property.GetValue(jobData, null) ?? new Guid[0]).ToArray();
			}
			return new Guid[0];
		}

		static void SetNewIds(object jobData, Guid[] newIds)
		{
			if (jobData == null) return;
			var property = jobData.GetType().GetProperty("NewIds");
			if (property == null) return;
			if (property.CanWrite && property.PropertyType.IsAssignableFrom(typeof(Guid[]))) property.SetValue(jobData, newIds, null);
			else if (property.CanWrite && property.PropertyType.IsAssignableFrom(typeof(List<Guid>))) property.SetValue(jobData, newIds.ToList(), null);
			else
			{
				var list = property.GetValue(jobData, null) as IList;
				if (list != null && !list.IsFixedSize) foreach (var id in newIds) list.Add(id);
			}
		}

		/// <summary>A copy of the entity; given job data, of the fields it names only (sub items when it asks for them), in its
		/// folder, with its comment in the history.</summary>
		Guid Duplicate(XElement content, BfcAuthUserInfo user, Guid entityId, Allalio.Bf.Configuration.DuplicateEntity.BfDuplicateEntitiesJobData options)
		{
			var records = EntityRecords(content, entityId).ToList();
			if (records.Count == 0) throw new BfdServerException("EntityNotFound", entityId);
			var newEntityId = Guid.NewGuid();
			if (options != null && !options.DuplicateSubItems) records = records.Where(r => (Guid)r.Attribute("Id") == entityId).ToList();
			foreach (var record in records)
			{
				var copy = new XElement(record);
				if (options != null && (Guid)record.Attribute("Id") == entityId)
				{
					copy.Elements("Value").Where(v => (string)v.Attribute("Name") != "Code" && !(options.DuplicatedFields ?? new string[0]).Contains((string)v.Attribute("Name"))).Remove();
					// a field not copied has its default, as in a new record; a required one left empty is refused, as in a save
					var config = EntityConfig(content, (string)copy.Attribute("Entity"));
					SetDefaults(config, copy);
					var empty = config == null ? null : config.Elements("Field").FirstOrDefault(f => (bool?)f.Attribute("Required") == true && string.IsNullOrWhiteSpace(Convert.ToString(Value(copy, (string)f.Attribute("Name")), CultureInfo.InvariantCulture)));
					if (empty != null) throw new BfdServerException("{0}: PropertyShouldBeNotEmpty", (string)empty.Attribute("Name"));
					copy.SetAttributeValue("Id", newEntityId);
					if (options.FolderId != Guid.Empty) SetValue(copy, "Folder", options.FolderId);
					if (options.TemplateId != Guid.Empty) SetValue(copy, "Template", options.TemplateId);
				}
				else
					copy.SetAttributeValue("Id", Guid.NewGuid());
				copy.SetAttributeValue("EntityId", newEntityId);
				copy.SetAttributeValue("Revision", 1);
				copy.SetAttributeValue("SystemLock", null);
				content.Element("Records").Add(copy);
				if (Value(copy, "Code") != null)
				{
					var entity = EntityConfig(content, (string)copy.Attribute("Entity"));
					SetValue(copy, "Code", NextCode(content, entity, (string)copy.Attribute("Entity")));
				}
			}
			AddHistory(content, user, newEntityId, BfdHystoryActionKind.Create, options != null && !string.IsNullOrEmpty(options.Comment) ? options.Comment : "Duplicate of " + entityId, new Dictionary<string, string>());
			return newEntityId;
		}

		/// <summary>Converts every stored value of the entities' records to the type its entity field is configured with (values
		/// that do not convert are dropped).</summary>
		static void Retype(XElement content, string[] entities)
		{
			foreach (var record in Records(content).Where(r => entities.Contains((string)r.Attribute("Entity"))).ToList())
			{
				foreach (var value in record.Elements("Value").ToList())
				{
					var type = FieldType(content, record, (string)value.Attribute("Name"));
					if (type == null || (string)value.Attribute("Type") == type.FullName) continue;
					try
					{
						var current = Value(record, (string)value.Attribute("Name"));
						var converted = current == null ? null : (type == typeof(Guid) ? Guid.Parse(Convert.ToString(current, CultureInfo.InvariantCulture)) : Convert.ChangeType(current, type, CultureInfo.InvariantCulture));
						SetValue(record, (string)value.Attribute("Name"), converted);
					}
					catch (Exception ex)
					{
						if (!(ex is FormatException || ex is InvalidCastException || ex is OverflowException)) throw;
						value.Remove();
					}
				}
			}
		}

		static string JobTableName()
		{
			return StaticString("BfJobRecordTableViewRelations", "TableName") ?? "JobRecord";
		}

		static string JobStateColumn()
		{
			return StaticString("BfJobRecordTableViewRelations", "State") ?? "State";
		}

		/// <summary>A static string (or the name of a static query field) of a configuration type, looked up by type name.</summary>
		static string StaticString(string typeName, string memberName)
		{
			var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
				.FirstOrDefault(t => t.Name == typeName);
			if (type == null) return null;
			var member = (object)type.GetField(memberName, BindingFlags.Public | BindingFlags.Static) ?? type.GetProperty(memberName, BindingFlags.Public | BindingFlags.Static);
			var value = member is FieldInfo ? ((FieldInfo)member).GetValue(null) : member is PropertyInfo ? ((PropertyInfo)member).GetValue(null, null) : null;
			var field = value as Allalio.Bf.Dtl.Data.BfdQueryField;
			return field != null ? field.Name : value as string;
		}

		static byte[] SerializeJobData(object jobData)
		{
			if (jobData == null) return null;
			using (var stream = new MemoryStream())
			{
				try
				{
					ProtoBuf.Serializer.NonGeneric.Serialize(stream, jobData);
				}
				catch (InvalidOperationException)
				{
					return null;
				}
				return stream.ToArray();
			}
		}
	}
}
