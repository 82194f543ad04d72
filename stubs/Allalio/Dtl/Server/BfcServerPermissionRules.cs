// Stand-in for the maker's application server: the permission rules of the roles (Permission records: Role,
// EntityMetaName, IsRead with ReadFilter, IsWrite with WriteFilter) applied to the users who are members of the roles
// and, of a user's own role, to the user; rules on an entity of which none lets read or write forbid reading it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Allalio.Components.Data;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>Set while a rule's filter is evaluated (that select is not restricted itself).</summary>
		bool applyingRules;

		/// <summary>The rules on the entity of the roles the user executing the command is a member of, and of the user's
		/// own role (a user is a row of the Role list, its id the user's) (none for an administrator).</summary>
		List<XElement> PermissionRules(XElement content, string entityName)
		{
			if (applyingRules || commandUser == null || commandUser.IsAdministrator) return new List<XElement>();
			var roles = Records(content).Where(r => (string)r.Attribute("Entity") == "RoleMember" && Equals(Value(r, "User"), commandUser.UserId))
				.Select(r => (Guid)r.Attribute("EntityId")).Concat(new[] { commandUser.UserId }).ToList();
			return Records(content).Where(r => (string)r.Attribute("Entity") == "Permission" && Value(r, "Role") is Guid && roles.Contains((Guid)Value(r, "Role"))
				&& string.Equals(Convert.ToString(Value(r, "EntityMetaName")), entityName, StringComparison.OrdinalIgnoreCase)).ToList();
		}

		/// <summary>The ids of the entity's records the rule's filter (ReadFilter or WriteFilter) lets through; an empty
		/// filter lets all through.</summary>
		HashSet<object> RuleIds(XElement content, string entityName, XElement rule, string filterName)
		{
			var filter = Value(rule, filterName) is AllalioCriteriaValue ? ((AllalioCriteriaValue)Value(rule, filterName)).Criteria : null;
			applyingRules = true;
			try
			{
				return new HashSet<object>(Select(content, entityName, new object[] { "Id" }, filter, null, false, 0, -1).Table
					.Cast<AllalioDataRow>().Select(r => r[0]));
			}
			finally { applyingRules = false; }
		}

		/// <summary>The records a select reads: where the user's roles have Read rules on the entity, only the records
		/// one of their filters lets through.</summary>
		List<XElement> ReadableRecords(XElement content, List<XElement> records, string tableName)
		{
			var entity = EntityConfig(content, tableName);
			if (entity == null) return records;
			var name = (string)entity.Attribute("Name");
			var rules = PermissionRules(content, name);
			var reads = rules.Where(r => true.Equals(Value(r, "IsRead"))).ToList();
			if (reads.Count == 0 && MayRead(rules)) return records;
			var allowed = new HashSet<object>(reads.SelectMany(r => RuleIds(content, name, r, "ReadFilter")));
			return records.Where(r => (string)r.Attribute("Entity") != name || allowed.Contains((Guid)r.Attribute("Id"))).ToList();
		}

		/// <summary>False when the user's roles have rules on the entity and none lets them read or write it.</summary>
		static bool MayRead(List<XElement> rules)
		{
			return rules.Count == 0 || rules.Any(r => true.Equals(Value(r, "IsRead")) || true.Equals(Value(r, "IsWrite")));
		}

		/// <summary>The entities of the database the user may not read (the client offers no views of them).</summary>
		internal List<string> UnreadableEntities(Guid databaseId, BfcAuthUserInfo user)
		{
			lock (sync)
			{
				var content = LoadContent(databaseId);
				var executing = commandUser;
				commandUser = user;
				try { return content.Elements("Entities").Elements("Entity").Select(e => (string)e.Attribute("Name")).Where(i => !MayRead(PermissionRules(content, i))).ToList(); }
				finally { commandUser = executing; }
			}
		}

		/// <summary>False when the user's roles have rules on the record's entity but no Write rule whose filter lets the
		/// record through (its detail view opens read-only).</summary>
		bool MayWrite(XElement content, XElement record)
		{
			var name = (string)record.Attribute("Entity");
			var rules = PermissionRules(content, name);
			return rules.Count == 0 || rules.Where(r => true.Equals(Value(r, "IsWrite"))).Any(r => RuleIds(content, name, r, "WriteFilter").Contains((Guid)record.Attribute("Id")));
		}
	}
}
