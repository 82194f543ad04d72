// Stand-in for the maker's application server: how each command is carried out on the server's state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Data.AdminLicenseKeyView;
using Allalio.Bf.Dtl.Data.AdminMailSettings;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Bf.Dtl.Expressions.MemberInfo;
using Allalio.Components.ActiveDirectory;
using Allalio.Components.Controls;
using ProtoBuf;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>Carries out one command for a session on the database of its packet and returns the command's result; a
		/// refused command is recorded in the event log (failed log-ons and licence keys are recorded where they are refused).</summary>
		public object Execute(BfcConnectionSession session, Guid databaseId, IDtlCommand command)
		{
			try { return OnSharedFolder(() => ExecuteCommand(session, databaseId, command)); }
			catch (BfdServerException ex) when (!(ex is BfdAuthenticationException || ex is BfdLicenseException))
			{
				var user = session.AuthenticatedUserInfos.FirstOrDefault();
				Log("Error", ex.Message, databaseId == Guid.Empty ? (Guid?)null : databaseId, user == null ? null : user.UserName, command == null ? null : command.GetType().Name);
				throw;
			}
		}

		object ExecuteCommand(BfcConnectionSession session, Guid databaseId, IDtlCommand command)
		{
			if (command == null) throw new ArgumentNullException("command");
			lock (sync)
			{
				switch (command.GetType().Name)
				{
					case "BfdCommandGetDatabases": return new BfdDatabases(databases.Root.Elements("Database").Select(ToMetaData));
					case "BfdCommandGetAccessibleDatabases":
						return databases.Root.Elements("Database").Where(d => (bool)d.Attribute("Active") && (Guid)d.Attribute("Id") != BfdDatabases.SystemDatabaseId)
							.Select(d => (Guid)d.Attribute("Id")).ToArray();
					case "BfdCommandGetTrialInforrmation": return GetTrialInformation();
					case "BfdCommandLicenseKeyGetListAsString": return string.Join(";", LicenseKeys().Select(k => k.Key));
					case "BfdCommandGetDatabaseBlocking": return (bool?)GetDatabase(((BfdCommandGetDatabaseBlocking)command).DatabaseId).Attribute("Blocked") ?? false;
				}
				if (IsEntityCommand(command)) return ExecuteEntityCommand(session, ResolveDatabase(session, databaseId), command);
				if (IsDatabaseUserCommand(session, databaseId, command)) return ExecuteDatabaseUserCommand(session, databaseId, command);
				RequireAdministrator(session);
				return ExecuteAdministration(session, databaseId, command);
			}
		}

		void RequireAdministrator(BfcConnectionSession session)
		{
			var info = session.AuthInfoFor(BfdDatabases.SystemDatabaseId);
			if (info == null || !info.IsAdministrator) throw new BfdPermissionException("ServerAdministratorRightsRequired");
		}

		object ExecuteAdministration(BfcConnectionSession session, Guid databaseId, IDtlCommand command)
		{
			var user = session.AuthInfoFor(BfdDatabases.SystemDatabaseId).UserName;
			var create = command as BfdCommandDatabaseCreate;
			if (create != null) return CreateDatabase(create, user);
			var delete = command as BfdCommandDatabaseDelete;
			if (delete != null) { DeleteDatabase(delete.DatabaseId, user); return null; }
			var edit = command as BfdCommandDatabaseEditProperties;
			if (edit != null) { EditProperties(edit, user); return null; }
			var active = command as BfdCommandSetDatabaseActiveState;
			if (active != null)
			{
				if (active.DatabaseId == BfdDatabases.SystemDatabaseId) throw new BfdServerException("SystemDatabaseCannotBeDeactivated");
				var isActive = active.State is bool ? (bool)active.State : string.Equals(Convert.ToString(active.State), "Active", StringComparison.OrdinalIgnoreCase);
				GetDatabase(active.DatabaseId).SetAttributeValue("Active", isActive);
				SaveDatabases();
				Log("Info", isActive ? "DatabaseActivated" : "DatabaseDeactivated", active.DatabaseId, user, null);
				return null;
			}
			var update = command as BfdCommandDatabaseUpdate;
			if (update != null)
			{
				var database = GetDatabase(update.DatabaseId);
				var version = new Version((string)database.Attribute("Version"));
				if (version >= ServerVersion) throw new BfdServerException("DatabaseIsUpToDate", (string)database.Attribute("Name"));
				database.SetAttributeValue("Version", ServerVersion.ToString());
				SaveDatabases();
				Log("Info", "DatabaseUpdated", update.DatabaseId, user, version + " -> " + ServerVersion);
				return null;
			}
			var setBlocking = command as BfdCommandSetDatabaseBlocking;
			if (setBlocking != null)
			{
				GetDatabase(setBlocking.DatabaseId).SetAttributeValue("Blocked", setBlocking.Blocked);
				SaveDatabases();
				return null;
			}
			if (command is BfdCommandGetAdditionalDatabasesInfo)
				return databases.Root.Elements("Database").Select(d => new BfdAdditionalDatabaseInfo
				{
					Id = (Guid)d.Attribute("Id"),
					IsActive = (bool)d.Attribute("Active"),
					Length = File.Exists(ContentPath((Guid)d.Attribute("Id"))) ? new FileInfo(ContentPath((Guid)d.Attribute("Id"))).Length : 0,
					ServerVersion = ServerVersion
				}).ToArray();
			var backup = command as BfdCommandDatabaseBackup;
			if (backup != null) return Backup(backup.DatabaseId, backup.Name, backup.Comment, user);
			var backups = command as BfdCommandDatabaseGetBackupsForRestore;
			if (backups != null) return ListBackups().Where(b => backups.DatabaseId == Guid.Empty || b.DatabaseId == backups.DatabaseId).ToArray();
			var restore = command as BfdCommandDatabaseRestore;
			if (restore != null) { Restore(restore.Backup.Id, restore.DatabaseId, user); return null; }
			var deleteBackup = command as BfdCommandDeleteBackup;
			if (deleteBackup != null)
			{
				File.Delete(BackupPath(deleteBackup.BackupId));
				Log("Info", "BackupDeleted", null, user, deleteBackup.BackupId.ToString());
				return null;
			}
			var download = command as BfdCommandDownloadBackup;
			if (download != null)
			{
				if (!File.Exists(BackupPath(download.BackupId))) throw new BfdServerException("BackupNotFound", download.BackupId);
				return new Allalio.Components.Data.AllalioDataItemHandle(download.BackupId, new FileInfo(BackupPath(download.BackupId)).Length);
			}
			var uploadStart = command as BfdCommandUploadBackupStart;
			if (uploadStart != null)
			{
				var dataId = Guid.NewGuid();
				Directory.CreateDirectory(Path.Combine(DataFolder, "uploads"));
				File.WriteAllBytes(UploadPath(dataId), new byte[0]);
				return dataId;
			}
			var uploadFinish = command as BfdCommandUploadBackupFinish;
			if (uploadFinish != null) { FinishUpload(uploadFinish.DataId, user); return null; }
			if (command is BfdCommandGetBackupRestoreSharedBufferFolder) return (string)server.Root.Attribute("SharedBufferFolder") ?? BackupFolder;
			var setShared = command as BfdCommandSetBackupRestoreSharedBufferFolder;
			if (setShared != null)
			{
				if (string.IsNullOrEmpty(setShared.Path) || !Directory.Exists(setShared.Path)) throw new BfdServerException("FolderNotFound", setShared.Path);
				server.Root.SetAttributeValue("SharedBufferFolder", setShared.Path);
				SaveServer();
				return null;
			}
			var migrate = command as BfdCommandDatabaseMigrationToAnotherDatabase;
			if (migrate != null) { Migrate(migrate, user); return null; }
			var commit = command as BfdCommandCommitConfiguration;
			if (commit != null) { Commit(commit, user); return null; }
			var licenseAdd = command as BfdCommandLicenseKeyAdd;
			if (licenseAdd != null)
			{
				Log("Warning", "LicenseKeyRefused", null, user, licenseAdd.LicenseKey);
				throw new BfdInvalidLicenseKeyException("InvalidLicenseKey", licenseAdd.LicenseKey);
			}
			var licenseRemove = command as BfdCommandLicenseKeyRemove;
			if (licenseRemove != null)
			{
				var keys = server.Root.Element("LicenseKeys");
				if (keys != null) keys.Elements("Key").Where(k => (Guid)k.Attribute("Id") == licenseRemove.KeyId).Remove();
				SaveServer();
				return null;
			}
			if (command is BfdCommandLicenseKeyGetList) return LicenseKeys().ToArray();
			if (command is BfdCommand_GetServerEvents) return ReadEvents(events.Root);
			if (command is BfdCommand_GetMailServiceEvents) return ReadEvents(server.Root.Element("MailEvents"));
			if (command is BfdCommandMailSettingsGet) return ReadMailSettings();
			var mailUpdate = command as BfdCommandMailSettingsUpdate;
			if (mailUpdate != null) { WriteMailSettings(mailUpdate.Settings); return null; }
			var testMail = command as BfdCommandMailSettingsSendTestMail;
			if (testMail != null) return SendTestMail(testMail.Settings);
			var checkMail = command as BfdCommandCheckMail;
			if (checkMail != null)
			{
				try { new MailAddress(checkMail.Email ?? string.Empty); }
				catch (FormatException) { throw new BfdServerException("InvalidEmailAddress", checkMail.Email); }
				return true;
			}
			var password = command as BfdCommandUserSetPassword;
			if (password != null) { SetPassword(UsersDatabase(databaseId), password.UserId, password.Password, user); return null; }
			var domainAdd = command as BfdCommandUserDomainAdd;
			if (domainAdd != null) { AddDomainUser(UsersDatabase(databaseId), domainAdd.Name, domainAdd.DomainName, user); return null; }
			var remove = command as BfdCommandUserRemove;
			if (remove != null) { RemoveUser(UsersDatabase(databaseId), remove.UserId, remove.SafeMode, user); return null; }
			throw new BfdServerException("CommandIsNotSupportedByServer", command.GetType().Name);
		}

		/// <summary>The database of a packet: its own, else the session's current database, else the system database.</summary>
		internal static Guid ResolveDatabase(BfcConnectionSession session, Guid databaseId)
		{
			if (databaseId != Guid.Empty) return databaseId;
			return session.CurrentDatabaseId != Guid.Empty ? session.CurrentDatabaseId : BfdDatabases.SystemDatabaseId;
		}

		static Guid UsersDatabase(Guid databaseId)
		{
			return databaseId == Guid.Empty ? BfdDatabases.SystemDatabaseId : databaseId;
		}

		#region Databases

		BfDatabaseFilesMetaData ToMetaData(XElement d)
		{
			var id = (Guid)d.Attribute("Id");
			// the backup schedule: <Database BackupStart BackupEnd BackupKind BackupInterval BackupCount>
			var recurrence = d.Attribute("BackupStart") == null ? new AllalioRecurrenceInfo() : new AllalioRecurrenceInfo((DateTime)d.Attribute("BackupStart"),
				(DateTime)d.Attribute("BackupEnd"), (AllalioRecurrenceKind)Enum.Parse(typeof(AllalioRecurrenceKind), (string)d.Attribute("BackupKind")),
				(int)d.Attribute("BackupInterval"), (int)d.Attribute("BackupCount"));
			return new BfDatabaseFilesMetaData
			{
				Id = id,
				DatabaseName = (string)d.Attribute("Name"),
				DatabaseVersion = new Version((string)d.Attribute("Version")),
				ConnectionString = (string)d.Attribute("ConnectionString"),
				ProviderName = (string)d.Attribute("Provider"),
				AutoStart = (bool?)d.Attribute("AutoStart") ?? false,
				Blocked = (bool?)d.Attribute("Blocked") ?? false,
				Customized = (bool?)d.Attribute("Customized") ?? false,
				SolutionMask = BfdAdditionalDatabaseInfo.ToSolutionMask((BfDatabaseSolutionFlags)((int?)d.Attribute("Solutions") ?? 0)),
				State = (bool)d.Attribute("Active") ? BfdDatabaseFileState.Idle : BfdDatabaseFileState.NoOperation,
				AutoBackup = (bool?)d.Attribute("AutoBackup") ?? false,
				BackupRecurrenceInfo = recurrence,
				BackupNamePrefix = (string)d.Attribute("BackupNamePrefix"),
				MaxBackupsCount = (int?)d.Attribute("MaxBackupsCount") ?? 10,
				RestrictBackupsCount = (bool?)d.Attribute("RestrictBackupsCount") ?? false,
				BackupSendReportToEmail = (bool?)d.Attribute("SendReportToEmail") ?? false,
				BackupReportEmail = (string)d.Attribute("ReportEmail")
			};
		}

		void CheckNameIsFree(string name, Guid exceptId)
		{
			if (string.IsNullOrWhiteSpace(name)) throw new BfdServerException("DatabaseNameIsEmpty");
			if (databases.Root.Elements("Database").Any(d => (Guid)d.Attribute("Id") != exceptId
				&& string.Equals((string)d.Attribute("Name"), name.Trim(), StringComparison.OrdinalIgnoreCase)))
				throw new BfdServerException("DatabaseWithNameAlreadyExists", name);
		}

		Guid CreateDatabase(BfdCommandDatabaseCreate command, string user)
		{
			CheckNameIsFree(command.DatabaseName, Guid.Empty);
			XElement content;
			var customized = false;
			if (command.BackupId.HasValue)
			{
				BfdBackupMetaData meta;
				content = ReadBackup(command.BackupId.Value, out meta);
				customized = meta.DatabaseCustomized;
			}
			else if (command.SourceDatabaseId.HasValue)
			{
				var source = GetDatabase(command.SourceDatabaseId.Value);
				content = new XElement(LoadContent(command.SourceDatabaseId.Value));
				// the data (records and their history) stays behind
				if (command.CopyStructureOnly) content.Elements().Where(i => i.Name == "Records" || i.Name == "History").Remove();
				customized = (bool?)source.Attribute("Customized") ?? false;
			}
			else content = new XElement("Content", new XElement("Entities"));
			if (content.Element("Records") == null) content.Add(new XElement("Records"));
			var id = Guid.NewGuid();
			var provider = command.ProviderKind == BfdDatabaseProviderKind.MsSqlServer ? "MSSQL" : "Firebird";
			// a Firebird database gets its file here, named after the database (the wizard sends only the name)
			var connection = provider == "Firebird" && string.IsNullOrEmpty(command.ConnectionString)
				? "Provider=Firebird;Database=" + string.Join("_", command.DatabaseName.Trim().Split(Path.GetInvalidFileNameChars())) + ".fdb" : command.ConnectionString;
			databases.Root.Add(new XElement("Database",
				new XAttribute("Id", id),
				new XAttribute("Name", command.DatabaseName.Trim()),
				new XAttribute("Provider", provider),
				new XAttribute("Version", ServerVersion.ToString()),
				new XAttribute("Active", true),
				new XAttribute("AutoStart", true),
				new XAttribute("Customized", customized),
				new XAttribute("Solutions", (int)BfdAdditionalDatabaseInfo.ToSolutions(command.Solutions)),
				new XAttribute("ConnectionString", connection ?? string.Empty)));
			SaveContent(id, content);
			var admin = users.Root.Elements("User").First(u => (Guid)u.Attribute("Database") == BfdDatabases.SystemDatabaseId
				&& (Guid)u.Attribute("Id") == BfdServerSettingsConst.AdminUserId);
			var copy = new XElement(admin);
			copy.SetAttributeValue("Database", id);
			users.Root.Add(copy);
			SaveUsers();
			SaveDatabases();
			Log("Info", "DatabaseCreated", id, user, command.DatabaseName);
			return id;
		}

		void DeleteDatabase(Guid databaseId, string user)
		{
			if (databaseId == BfdDatabases.SystemDatabaseId) throw new BfdServerException("SystemDatabaseCannotBeDeleted");
			var database = GetDatabase(databaseId);
			Log("Info", "DatabaseDeleted", databaseId, user, (string)database.Attribute("Name"));
			database.Remove();
			users.Root.Elements("User").Where(u => (Guid)u.Attribute("Database") == databaseId).Remove();
			if (File.Exists(ContentPath(databaseId))) File.Delete(ContentPath(databaseId));
			SaveUsers();
			SaveDatabases();
		}

		void EditProperties(BfdCommandDatabaseEditProperties command, string user)
		{
			var database = GetDatabase(command.DatabaseId);
			CheckNameIsFree(command.Name, command.DatabaseId);
			if (command.RestrictBackupsCount && (command.MaxBackupsCount < 1 || command.MaxBackupsCount > 100))
				throw new BfdServerException("MaxBackupsCountMustBeFrom1To100");
			database.SetAttributeValue("Name", command.Name.Trim());
			database.SetAttributeValue("Blocked", command.Blocked);
			database.SetAttributeValue("AutoStart", command.AutoStart);
			database.SetAttributeValue("AutoBackup", command.AutoBackup);
			database.SetAttributeValue("BackupNamePrefix", command.BackupNamePrefix ?? string.Empty);
			database.SetAttributeValue("RestrictBackupsCount", command.RestrictBackupsCount);
			database.SetAttributeValue("MaxBackupsCount", command.MaxBackupsCount);
			database.SetAttributeValue("SendReportToEmail", command.SendReportToEmail);
			database.SetAttributeValue("ReportEmail", command.Email ?? string.Empty);
			var recurrence = command.RecurrenceInfo;
			database.SetAttributeValue("BackupStart", recurrence.IsNull ? (DateTime?)null : recurrence.FirstStart);
			database.SetAttributeValue("BackupEnd", recurrence.IsNull ? (DateTime?)null : recurrence.FirstEnd);
			database.SetAttributeValue("BackupKind", recurrence.IsNull ? null : recurrence.Kind.ToString());
			database.SetAttributeValue("BackupInterval", recurrence.IsNull ? (int?)null : recurrence.Interval);
			database.SetAttributeValue("BackupCount", recurrence.IsNull ? (int?)null : recurrence.OcurrenceCount);
			SaveDatabases();
			Log("Info", "DatabasePropertiesChanged", command.DatabaseId, user, null);
		}

		void Migrate(BfdCommandDatabaseMigrationToAnotherDatabase command, string user)
		{
			GetDatabase(command.FromDatabaseId);
			var target = GetDatabase(command.ToDatabaseId);
			var source = LoadContent(command.FromDatabaseId);
			var content = LoadContent(command.ToDatabaseId);
			// the whole configuration (every part but the data: records and their history) replaces the target's, as the
			// wizard's copy carries it; the data comes along when asked
			var data = new XName[] { "Records", "History" };
			content.Elements().Where(i => !data.Contains(i.Name)).Remove();
			content.Add(source.Elements().Where(i => !data.Contains(i.Name)).Select(i => new XElement(i)));
			if (command.CopyData)
			{
				content.Elements().Where(i => data.Contains(i.Name)).Remove();
				content.Add(source.Elements().Where(i => data.Contains(i.Name)).Select(i => new XElement(i)));
			}
			if (content.Element("Records") == null) content.Add(new XElement("Records"));
			target.SetAttributeValue("Customized", (bool?)GetDatabase(command.FromDatabaseId).Attribute("Customized") ?? false);
			SaveContent(command.ToDatabaseId, content);
			SaveDatabases();
			Log("Info", "DatabaseMigrated", command.ToDatabaseId, user, command.FromDatabaseId.ToString());
		}

		void Commit(BfdCommandCommitConfiguration command, string user)
		{
			var database = GetDatabase(command.DatabaseId);
			var content = LoadContent(command.DatabaseId);
			content.Elements("CommittedConfiguration").Remove();
			content.Add(new XElement("CommittedConfiguration",
				new XElement("Objects", Serialize(command.ObjectConfigurationData)),
				new XElement("Views", Serialize(command.ViewsConfigurationData))));
			// the committed database settings are the database's options (the client's configuration and the analytics read them)
			var objects = command.ObjectConfigurationData as string;
			var settings = objects == null ? null : XDocument.Parse(objects).Descendants("ICfgDatabaseSettings").FirstOrDefault();
			if (settings != null)
			{
				if (content.Element("Options") == null) content.Add(new XElement("Options"));
				foreach (var name in new[] { "MaxFileSize", "MaxResultsRecordsCount" })
					if (settings.Attribute(name) != null) content.Element("Options").SetAttributeValue(name, (string)settings.Attribute(name));
			}
			database.SetAttributeValue("Customized", true);
			SaveContent(command.DatabaseId, content);
			SaveDatabases();
			Log("Info", "ConfigurationCommitted", command.DatabaseId, user, null);
		}

		/// <summary>The configuration data last committed for a database (objects or views), as it was sent; null when none was committed.</summary>
		public object GetCommittedConfiguration(Guid databaseId, bool views)
		{
			lock (sync)
			{
				var committed = LoadContent(databaseId).Element("CommittedConfiguration");
				var part = committed == null ? null : committed.Element(views ? "Views" : "Objects");
				if (part == null) return null;
				if (part.Attribute("Text") != null) return (string)part.Attribute("Text");
				if (part.Attribute("Base64") != null)
				{
					var bytes = Convert.FromBase64String((string)part.Attribute("Base64"));
					if ((bool?)part.Attribute("Serialized") != true) return bytes;
					using (var stream = new MemoryStream(bytes)) return new BinaryFormatter().Deserialize(stream);
				}
				return part.Elements().FirstOrDefault();
			}
		}

		/// <summary>Configuration data as XML content: text as is, bytes and serializable objects as base64.</summary>
		static object Serialize(object data)
		{
			if (data == null) return null;
			if (data is string) return new XAttribute("Text", data);
			if (data is XElement) return data;
			var bytes = data as byte[];
			if (bytes != null) return new XAttribute("Base64", Convert.ToBase64String(bytes));
			using (var stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, data);
				return new object[] { new XAttribute("Base64", Convert.ToBase64String(stream.ToArray())), new XAttribute("Serialized", true) };
			}
		}

		#endregion

		#region Backups

		string BackupPath(Guid backupId) { return Path.Combine(BackupFolder, backupId.ToString("D") + ".dbk"); }
		string UploadPath(Guid dataId) { return Path.Combine(DataFolder, "uploads", dataId.ToString("D") + ".tmp"); }

		BfdBackupMetaData Backup(Guid databaseId, string name, string comment, string user)
		{
			var database = GetDatabase(databaseId);
			var meta = new BfdBackupMetaData
			{
				Id = Guid.NewGuid(),
				Name = string.IsNullOrWhiteSpace(name) ? ((string)database.Attribute("BackupNamePrefix") ?? string.Empty) + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss") : name,
				Comment = comment,
				CreatedDate = DateTime.Now,
				DatabaseId = databaseId,
				DatabaseName = (string)database.Attribute("Name"),
				DatabaseProviderName = (string)database.Attribute("Provider"),
				DatabaseVersion = new Version((string)database.Attribute("Version")),
				DatabaseCustomized = (bool?)database.Attribute("Customized") ?? false,
				SolutionMask = BfdAdditionalDatabaseInfo.ToSolutionMask((BfDatabaseSolutionFlags)((int?)database.Attribute("Solutions") ?? 0))
			};
			var data = System.Text.Encoding.UTF8.GetBytes(LoadContent(databaseId).ToString(SaveOptions.DisableFormatting));
			meta.FileSize = data.Length;
			Directory.CreateDirectory(BackupFolder);
			using (var file = new FileStream(BackupPath(meta.Id), FileMode.CreateNew))
			{
				Serializer.SerializeWithLengthPrefix(file, meta, PrefixStyle.Fixed32);
				file.Write(data, 0, data.Length);
			}
			meta.FileSize = new FileInfo(BackupPath(meta.Id)).Length;
			if ((bool?)database.Attribute("RestrictBackupsCount") == true)
			{
				var max = (int?)database.Attribute("MaxBackupsCount") ?? 10;
				foreach (var old in ListBackups().Where(b => b.DatabaseId == databaseId).OrderByDescending(b => b.CreatedDate).Skip(max))
					File.Delete(BackupPath(old.Id));
			}
			Log("Info", "BackupCreated", databaseId, user, meta.Name);
			return meta;
		}

		IEnumerable<BfdBackupMetaData> ListBackups()
		{
			if (!Directory.Exists(BackupFolder)) return Enumerable.Empty<BfdBackupMetaData>();
			var list = new List<BfdBackupMetaData>();
			foreach (var path in Directory.GetFiles(BackupFolder, "*.dbk"))
			{
				try
				{
					using (var file = File.OpenRead(path))
					{
						var meta = Serializer.DeserializeWithLengthPrefix<BfdBackupMetaData>(file, PrefixStyle.Fixed32);
						if (meta == null || meta.Id == Guid.Empty) continue;
						meta.FileSize = file.Length;
						list.Add(meta);
					}
				}
				catch (ProtoException) { }
				catch (EndOfStreamException) { }
			}
			return list.OrderByDescending(b => b.CreatedDate);
		}

		XElement ReadBackup(Guid backupId, out BfdBackupMetaData meta)
		{
			var path = BackupPath(backupId);
			if (!File.Exists(path)) throw new BfdServerException("BackupNotFound", backupId);
			using (var file = File.OpenRead(path))
			{
				meta = Serializer.DeserializeWithLengthPrefix<BfdBackupMetaData>(file, PrefixStyle.Fixed32);
				using (var reader = new StreamReader(file, System.Text.Encoding.UTF8))
					return XElement.Parse(reader.ReadToEnd());
			}
		}

		void Restore(Guid backupId, Guid databaseId, string user)
		{
			var database = GetDatabase(databaseId);
			BfdBackupMetaData meta;
			var content = ReadBackup(backupId, out meta);
			SaveContent(databaseId, content);
			if (meta.DatabaseVersion != null) database.SetAttributeValue("Version", meta.DatabaseVersion.ToString());
			database.SetAttributeValue("Customized", meta.DatabaseCustomized);
			SaveDatabases();
			Log("Info", "DatabaseRestored", databaseId, user, meta.Name);
		}

		/// <summary>Opens a downloadable item (a backup file, by its id) for reading.</summary>
		public Stream OpenDownload(Guid itemId)
		{
			lock (sync)
			{
				if (!File.Exists(BackupPath(itemId))) throw new BfdServerException("DataItemNotFound", itemId);
				return new FileStream(BackupPath(itemId), FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		}

		/// <summary>Appends a block of an upload (see IBfcConnection.UploadDataToServer).</summary>
		public void AppendUpload(Guid dataId, byte[] buffer, int count)
		{
			lock (sync)
			{
				if (!File.Exists(UploadPath(dataId))) throw new BfdServerException("UploadNotStarted", dataId);
				using (var file = new FileStream(UploadPath(dataId), FileMode.Append))
					file.Write(buffer, 0, count);
			}
		}

		void FinishUpload(Guid dataId, string user)
		{
			var path = UploadPath(dataId);
			if (!File.Exists(path)) throw new BfdServerException("UploadNotStarted", dataId);
			BfdBackupMetaData meta;
			using (var file = File.OpenRead(path))
				meta = Serializer.DeserializeWithLengthPrefix<BfdBackupMetaData>(file, PrefixStyle.Fixed32);
			if (meta == null || meta.Id == Guid.Empty) { File.Delete(path); throw new BfdServerException("InvalidBackupFileFormat"); }
			Directory.CreateDirectory(BackupFolder);
			if (File.Exists(BackupPath(meta.Id))) File.Delete(BackupPath(meta.Id));
			File.Move(path, BackupPath(meta.Id));
			Log("Info", "BackupUploaded", null, user, meta.Name);
		}

		#endregion

		#region Licences, trial, events, mail

		IEnumerable<BfdAdminLicenseKeyViewDataRow> LicenseKeys()
		{
			var keys = server.Root.Element("LicenseKeys");
			if (keys == null) return Enumerable.Empty<BfdAdminLicenseKeyViewDataRow>();
			return keys.Elements("Key").Select(k => new BfdAdminLicenseKeyViewDataRow
			{
				Id = (Guid)k.Attribute("Id"),
				Key = (string)k.Attribute("Value"),
				Kind = (string)k.Attribute("Kind"),
				ExpireDate = (DateTime?)k.Attribute("ExpireDate"),
				FullLicense = (bool?)k.Attribute("FullLicense") ?? false,
				Description = (string)k.Attribute("Description")
			}).ToList();
		}

		BfdTrialInformation GetTrialInformation()
		{
			var firstUse = (DateTime?)server.Root.Attribute("FirstUse") ?? DateTime.UtcNow;
			return new BfdTrialInformation
			{
				IsTrial = !LicenseKeys().Any(k => k.FullLicense),
				TrialExparationDate = firstUse.ToLocalTime().AddDays(TrialDays)
			};
		}

		static BfdServerEventRow[] ReadEvents(XElement list)
		{
			if (list == null) return new BfdServerEventRow[0];
			return list.Elements("Event").Select(e => new BfdServerEventRow
			{
				Id = (Guid)e.Attribute("Id"),
				TimeStamp = (DateTime)e.Attribute("TimeStamp"),
				Level = (string)e.Attribute("Level"),
				Message = (string)e.Attribute("Message"),
				Database = (string)e.Attribute("Database"),
				DatabaseUser = (string)e.Attribute("DatabaseUser"),
				ScopeName = (string)e.Attribute("ScopeName"),
				Description = (string)e.Attribute("Description")
			}).OrderByDescending(e => e.TimeStamp).ToArray();
		}

		BfdAdminMailSettingsViewDataRow ReadMailSettings()
		{
			var row = new BfdAdminMailSettingsViewDataRow();
			var mail = server.Root.Element("MailSettings");
			if (mail != null)
			{
				row.EmailServerTypeExchange = (bool?)mail.Attribute("Exchange") ?? false;
				row.EmailServerTypeSmtp = !row.EmailServerTypeExchange;
				row.SenderAddress = (string)mail.Attribute("SenderAddress");
				row.SmtpServer = (string)mail.Attribute("SmtpServer");
				row.SmtpPort = (int?)mail.Attribute("SmtpPort") ?? 25;
				row.SmtpUseSsl = (bool?)mail.Attribute("SmtpUseSsl") ?? false;
				row.SmtpUserName = (string)mail.Attribute("SmtpUserName");
				row.SmtpPassword = (string)mail.Attribute("SmtpPassword");
				row.ExchangeServiceUri = (string)mail.Attribute("ExchangeServiceUri");
				row.ExchangeUserName = (string)mail.Attribute("ExchangeUserName");
				row.ExchangePassword = (string)mail.Attribute("ExchangePassword");
				row.ExchangeIgnoreCertificate = (bool?)mail.Attribute("ExchangeIgnoreCertificate") ?? false;
			}
			row.ResetModified();
			return row;
		}

		void WriteMailSettings(IBfdAdminMailSettingsViewDataRow row)
		{
			server.Root.Elements("MailSettings").Remove();
			server.Root.Add(new XElement("MailSettings",
				new XAttribute("Exchange", row.EmailServerTypeExchange),
				new XAttribute("SenderAddress", row.SenderAddress ?? string.Empty),
				new XAttribute("SmtpServer", row.SmtpServer ?? string.Empty),
				new XAttribute("SmtpPort", row.SmtpPort),
				new XAttribute("SmtpUseSsl", row.SmtpUseSsl),
				new XAttribute("SmtpUserName", row.SmtpUserName ?? string.Empty),
				new XAttribute("SmtpPassword", row.SmtpPassword ?? string.Empty),
				new XAttribute("ExchangeServiceUri", row.ExchangeServiceUri ?? string.Empty),
				new XAttribute("ExchangeUserName", row.ExchangeUserName ?? string.Empty),
				new XAttribute("ExchangePassword", row.ExchangePassword ?? string.Empty),
				new XAttribute("ExchangeIgnoreCertificate", row.ExchangeIgnoreCertificate)));
			SaveServer();
		}

		/// <summary>Sends a test mail through the SMTP server of the settings; the outcome is logged as a mail service event.</summary>
		bool SendTestMail(IBfdAdminMailSettingsViewDataRow row)
		{
			try
			{
				if (row.EmailServerTypeExchange) throw new BfdServerException("ExchangeServerIsNotAvailable", row.ExchangeServiceUri);
				using (var client = new SmtpClient(row.SmtpServer, row.SmtpPort) { EnableSsl = row.SmtpUseSsl, Timeout = 10000 })
				{
					if (!string.IsNullOrEmpty(row.SmtpUserName)) client.Credentials = new System.Net.NetworkCredential(row.SmtpUserName, row.SmtpPassword);
					client.Send(row.SenderAddress, row.SenderAddress, "Test mail", "Test mail of the application server.");
				}
				MailEvent("Info", "TestMailSent", row.SenderAddress);
				return true;
			}
			catch (Exception ex)
			{
				MailEvent("Error", "TestMailNotSent", ex.Message);
				if (ex is BfdServerException) throw;
				throw new BfdServerException(ex.Message, ex);
			}
		}

		void MailEvent(string level, string message, string description)
		{
			var list = server.Root.Element("MailEvents");
			if (list == null) server.Root.Add(list = new XElement("MailEvents"));
			list.AddFirst(new XElement("Event", new XAttribute("Id", Guid.NewGuid()), new XAttribute("TimeStamp", DateTime.Now.ToString("o")),
				new XAttribute("Level", level), new XAttribute("Message", message), new XAttribute("ScopeName", "Mail"),
				new XAttribute("Description", description ?? string.Empty)));
			SaveServer();
		}

		#endregion

		#region Users

		XElement FindUser(Guid databaseId, Guid userId)
		{
			return users.Root.Elements("User").FirstOrDefault(u => (Guid)u.Attribute("Database") == databaseId && (Guid)u.Attribute("Id") == userId);
		}

		void SetPassword(Guid databaseId, Guid userId, string password, string user)
		{
			var target = FindUser(databaseId, userId);
			if (target == null) throw new BfdServerException("UserNotFound", userId);
			if ((string)target.Attribute("Kind") != "LocalSystemUser") throw new BfdServerException("PasswordOfDomainUserCannotBeChanged");
			var salt = Guid.NewGuid().ToString("N").Substring(0, 16);
			target.SetAttributeValue("Salt", salt);
			target.SetAttributeValue("Hash", Hash(salt, password));
			target.SetAttributeValue("PasswordHash", null);
			SaveUsers();
			Log("Info", "UserPasswordChanged", databaseId, user, (string)target.Attribute("Name"));
		}

		void AddDomainUser(Guid databaseId, string name, string domain, string user)
		{
			if (string.IsNullOrEmpty(name)) throw new BfdServerException("UserNameIsEmpty");
			var fullName = string.IsNullOrEmpty(domain) ? name : domain + "\\" + name;
			if (users.Root.Elements("User").Any(u => (Guid)u.Attribute("Database") == databaseId && string.Equals((string)u.Attribute("Name"), fullName, StringComparison.OrdinalIgnoreCase)))
				throw new BfdServerException("UserAlreadyExists", fullName);
			users.Root.Add(new XElement("User", new XAttribute("Id", Guid.NewGuid()), new XAttribute("Database", databaseId),
				new XAttribute("Name", fullName), new XAttribute("DisplayName", name), new XAttribute("Administrator", false),
				new XAttribute("Kind", AllalioActiveDirectoryHelper.GetGroupNames(domain).Contains(name, StringComparer.OrdinalIgnoreCase) ? "Group" : "User")));
			SaveUsers();
			Log("Info", "DomainUserAdded", databaseId, user, fullName);
		}

		void RemoveUser(Guid databaseId, Guid userId, bool safeMode, string user)
		{
			if (userId == BfdServerSettingsConst.AdminUserId || userId == BfdServerSettingsConst.SystemUserId) throw new BfdServerException("SystemUserCannotBeDeleted");
			var target = FindUser(databaseId, userId);
			if (target == null) throw new BfdServerException("UserNotFound", userId);
			if (safeMode && (sessions.Any(s => s.AuthenticatedUserInfos.Any(i => i.DatabaseId == databaseId && i.UserId == userId))
				|| otherLogOns.Any(l => (Guid)l.Attribute("Database") == databaseId && (Guid)l.Attribute("UserId") == userId)))
				throw new BfdServerException("UserIsLoggedOnAndCannotBeDeleted", (string)target.Attribute("Name"));
			target.Remove();
			SaveUsers();
			// the user's row of the Role list is deleted with it: a note tells the lists that refresh only what changed
			var content = LoadContent(databaseId);
			if (EntityConfig(content, "Role") != null) { NoteDeleted(content, new XElement("Record", new XAttribute("Entity", "Role"), new XAttribute("Id", userId))); SaveContent(databaseId, content); }
			Log("Info", "UserRemoved", databaseId, user, (string)target.Attribute("Name"));
		}

		#endregion
	}

	/// <summary>A row of the server (or mail service) event log.</summary>
	[Serializable]
	public class BfdServerEventRow
	{
		public Guid Id { get; set; }
		public DateTime TimeStamp { get; set; }
		public string Level { get; set; }
		public string Message { get; set; }
		public string Database { get; set; }
		public string DatabaseUser { get; set; }
		public string ScopeName { get; set; }
		public string Description { get; set; }
	}
}
