// Stand-in for the maker's application server: users made in a user detail view kept in the users store, users as rows of the Role list, user commands of a database administrator.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Allalio.Bf.Configuration.Permissions2;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Exceptions;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>
		/// A User record whose editing has ended becomes a local user of the database in users.xml (an administrator in the
		/// system database, whose users are the server's administrators), or changes the user it was read from: its login,
		/// names and mail, and for a new user the hash the client code makes of its password (ComputeMD5HashSafe); the
		/// password itself is not kept.
		/// </summary>
		void StoreCreatedUsers(Guid databaseId, XElement content, BfcAuthUserInfo user)
		{
			// its saved revision tells so in every program on the data folder (a new record has revision 1 until its editing
			// ends, a user read from users.xml 0)
			var created = Records(content).Where(r => IsOfTable(r, "DBfUser")
				&& (int?)r.Attribute("Revision") > (FindUser(databaseId, (Guid)r.Attribute("EntityId")) == null ? 1 : 0)).ToList();
			foreach (var record in created)
			{
				var login = Convert.ToString(Value(record, "Login"));
				var stored = FindUser(databaseId, (Guid)record.Attribute("EntityId"));
				if (users.Root.Elements("User").Any(u => u != stored && (Guid)u.Attribute("Database") == databaseId && string.Equals((string)u.Attribute("Name"), login, StringComparison.OrdinalIgnoreCase)))
					throw new BfdServerException("UserAlreadyExists", login);
				var added = stored == null;
				if (added)
					users.Root.Add(stored = new XElement("User", new XAttribute("Id", (Guid)record.Attribute("EntityId")), new XAttribute("Database", databaseId),
						new XAttribute("Administrator", databaseId == BfdDatabases.SystemDatabaseId), new XAttribute("Kind", "LocalSystemUser"),
						new XAttribute("PasswordHash", Convert.ToString(Value(record, "Password")).ComputeMD5HashSafe())));
				stored.SetAttributeValue("Name", login);
				stored.SetAttributeValue("DisplayName", Convert.ToString(Value(record, "DisplayName") ?? login));
				stored.SetAttributeValue("Email", Convert.ToString(Value(record, "Mail")));
				record.Remove();
				Log("Info", added ? "UserAdded" : "UserChanged", databaseId, user.UserName, login);
			}
			if (created.Count > 0) SaveUsers();
		}

		/// <summary>The role kind of each user kind (local, domain user, domain group).</summary>
		static readonly BfRoleKind[] RoleKinds = { BfRoleKind.User, BfRoleKind.AdDomainUser, BfRoleKind.AdDomainGroup };

		/// <summary>The users of a database as rows of the Role table: the personal role (kind User, or the domain kinds) of each user not deleted, owned by the user.</summary>
		IEnumerable<XElement> UserRoleRecords(Guid databaseId)
		{
			foreach (var user in UserRecords(databaseId).Where(u => !(bool)Value(u, "Deleted")))
			{
				var record = new XElement("Record", new XAttribute("Entity", "Role"), new XAttribute("Id", (Guid)user.Attribute("Id")), new XAttribute("EntityId", (Guid)user.Attribute("Id")));
				SetValue(record, "Name", Value(user, "DisplayName"));
				SetValue(record, "RoleCode", Value(user, "Login"));
				SetValue(record, "RoleKind", RoleKinds[(int)Value(user, "UserKind")]);
				SetValue(record, "RoleOwner", (Guid)user.Attribute("Id"));
				SetValue(record, "EntityItemTitle", Value(user, "DisplayName"));
				yield return record;
			}
		}

		/// <summary>
		/// True for a password reset, user removal or domain user added sent by a client logged on only to a database (not to the
		/// server), as an administrator of that database: it acts on the users of that database.
		/// </summary>
		bool IsDatabaseUserCommand(BfcConnectionSession session, Guid databaseId, IDtlCommand command)
		{
			if (!(command is BfdCommandUserSetPassword || command is BfdCommandUserRemove || command is BfdCommandUserDomainAdd) || session.AuthInfoFor(BfdDatabases.SystemDatabaseId) != null) return false;
			var user = session.AuthInfoFor(ResolveDatabase(session, databaseId));
			if (user == null || !user.IsAdministrator) throw new BfdPermissionException("DatabaseAdministratorRightsRequired");
			return true;
		}

		object ExecuteDatabaseUserCommand(BfcConnectionSession session, Guid databaseId, IDtlCommand command)
		{
			var target = ResolveDatabase(session, databaseId);
			var user = session.AuthInfoFor(target).UserName;
			var password = command as BfdCommandUserSetPassword;
			if (password != null) SetPassword(target, password.UserId, password.Password, user);
			var remove = command as BfdCommandUserRemove;
			if (remove != null) RemoveUser(target, remove.UserId, remove.SafeMode, user);
			var domainAdd = command as BfdCommandUserDomainAdd;
			if (domainAdd != null) AddDomainUser(target, domainAdd.Name, domainAdd.DomainName, user);
			return null;
		}

		/// <summary>True when the user has a password hash made by the client code and the password gives it.</summary>
		static bool HasCodeHash(XElement user, string password)
		{
			return user.Attribute("PasswordHash") != null && (password ?? string.Empty).ComputeMD5HashSafe() == (string)user.Attribute("PasswordHash");
		}
	}
}
