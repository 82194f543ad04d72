// Stand-in for the maker's framework: commands of the server administration (databases, backups, licences, users, mail, events).
using System;
using System.Collections.Generic;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Data.AdminMailSettings;
using Allalio.Components.Controls;

namespace Allalio.Bf.Dtl.Commands
{
	/// <summary>A command the client sends to the application server; its result goes to the callback given with it.</summary>
	public interface IDtlCommand { }

	/// <summary>Lists the databases of the server (result: BfdDatabases).</summary>
	[Serializable] public class BfdCommandGetDatabases : IDtlCommand { }

	/// <summary>Ids of the databases a client may open (result: Guid[]).</summary>
	[Serializable] public class BfdCommandGetAccessibleDatabases : IDtlCommand { }

	/// <summary>Active state, size and server version of every database (result: BfdAdditionalDatabaseInfo[]).</summary>
	[Serializable] public class BfdCommandGetAdditionalDatabasesInfo : IDtlCommand { }

	/// <summary>Creates a database, blank, from a backup or as a copy (result: the new id).</summary>
	[Serializable]
	public class BfdCommandDatabaseCreate : IDtlCommand
	{
		public BfdCommandDatabaseCreate(string connectionString, string databaseName, BfSolutionKind solutions, Guid? backupId,
			Guid? sourceDatabaseId, BfdDatabaseProviderKind? providerKind, bool copyStructureOnly)
		{
			ConnectionString = connectionString;
			DatabaseName = databaseName;
			Solutions = solutions;
			BackupId = backupId;
			SourceDatabaseId = sourceDatabaseId;
			ProviderKind = providerKind;
			CopyStructureOnly = copyStructureOnly;
		}

		public string ConnectionString { get; private set; }
		public string DatabaseName { get; private set; }
		public BfSolutionKind Solutions { get; private set; }
		public Guid? BackupId { get; private set; }
		public Guid? SourceDatabaseId { get; private set; }
		public BfdDatabaseProviderKind? ProviderKind { get; private set; }
		public bool CopyStructureOnly { get; private set; }
	}

	[Serializable]
	public class BfdCommandDatabaseDelete : IDtlCommand
	{
		public BfdCommandDatabaseDelete(Guid databaseId) { DatabaseId = databaseId; }
		public Guid DatabaseId { get; private set; }
	}

	/// <summary>Saves name, blocking, auto start and the backup schedule of a database.</summary>
	[Serializable]
	public class BfdCommandDatabaseEditProperties : IDtlCommand
	{
		public BfdCommandDatabaseEditProperties(Guid databaseId, string name, bool blocked, bool autoStart, bool autoBackup,
			AllalioRecurrenceInfo recurrenceInfo, string backupNamePrefix, bool restrictBackupsCount, int maxBackupsCount,
			bool sendReportToEmail, string email)
		{
			DatabaseId = databaseId;
			Name = name;
			Blocked = blocked;
			AutoStart = autoStart;
			AutoBackup = autoBackup;
			RecurrenceInfo = recurrenceInfo;
			BackupNamePrefix = backupNamePrefix;
			RestrictBackupsCount = restrictBackupsCount;
			MaxBackupsCount = maxBackupsCount;
			SendReportToEmail = sendReportToEmail;
			Email = email;
		}

		public Guid DatabaseId { get; private set; }
		public string Name { get; private set; }
		public bool Blocked { get; private set; }
		public bool AutoStart { get; private set; }
		public bool AutoBackup { get; private set; }
		public AllalioRecurrenceInfo RecurrenceInfo { get; private set; }
		public string BackupNamePrefix { get; private set; }
		public bool RestrictBackupsCount { get; private set; }
		public int MaxBackupsCount { get; private set; }
		public bool SendReportToEmail { get; private set; }
		public string Email { get; private set; }
	}

	/// <summary>Activates or deactivates a database (the state is the configuration's active-state enum value).</summary>
	[Serializable]
	public class BfdCommandSetDatabaseActiveState : IDtlCommand
	{
		public BfdCommandSetDatabaseActiveState(Guid databaseId, object state)
		{
			DatabaseId = databaseId;
			State = state;
		}

		public Guid DatabaseId { get; private set; }
		public object State { get; private set; }
	}

	/// <summary>Upgrades a database to the server's version.</summary>
	[Serializable]
	public class BfdCommandDatabaseUpdate : IDtlCommand
	{
		public BfdCommandDatabaseUpdate(Guid databaseId) { DatabaseId = databaseId; }
		public Guid DatabaseId { get; private set; }
	}

	/// <summary>Result: bool, whether the database is blocked.</summary>
	[Serializable]
	public class BfdCommandGetDatabaseBlocking : IDtlCommand
	{
		public BfdCommandGetDatabaseBlocking(Guid databaseId) { DatabaseId = databaseId; }
		public Guid DatabaseId { get; private set; }
	}

	[Serializable]
	public class BfdCommandSetDatabaseBlocking : IDtlCommand
	{
		public BfdCommandSetDatabaseBlocking(Guid databaseId, bool blocked)
		{
			DatabaseId = databaseId;
			Blocked = blocked;
		}

		public Guid DatabaseId { get; private set; }
		public bool Blocked { get; private set; }
	}

	/// <summary>Writes a backup file of the database (result: its BfdBackupMetaData).</summary>
	[Serializable]
	public class BfdCommandDatabaseBackup : IDtlCommand
	{
		public BfdCommandDatabaseBackup(Guid databaseId, string name, string comment)
		{
			DatabaseId = databaseId;
			Name = name;
			Comment = comment;
		}

		public Guid DatabaseId { get; private set; }
		public string Name { get; private set; }
		public string Comment { get; private set; }
	}

	/// <summary>Backups of one database, or of all when the id is empty (result: BfdBackupMetaData[]).</summary>
	[Serializable]
	public class BfdCommandDatabaseGetBackupsForRestore : IDtlCommand
	{
		public BfdCommandDatabaseGetBackupsForRestore(Guid databaseId) { DatabaseId = databaseId; }
		public Guid DatabaseId { get; private set; }
	}

	/// <summary>Replaces the content of a database by a backup.</summary>
	[Serializable]
	public class BfdCommandDatabaseRestore : IDtlCommand
	{
		public BfdCommandDatabaseRestore(BfdBackupMetaData backup, Guid databaseId)
		{
			Backup = backup;
			DatabaseId = databaseId;
		}

		public BfdBackupMetaData Backup { get; private set; }
		public Guid DatabaseId { get; private set; }
	}

	[Serializable]
	public class BfdCommandDeleteBackup : IDtlCommand
	{
		public BfdCommandDeleteBackup(Guid backupId) { BackupId = backupId; }
		public Guid BackupId { get; private set; }
	}

	/// <summary>Prepares a backup file for download (result: AllalioDataItemHandle).</summary>
	[Serializable]
	public class BfdCommandDownloadBackup : IDtlCommand
	{
		public BfdCommandDownloadBackup(Guid backupId) { BackupId = backupId; }
		public Guid BackupId { get; private set; }
	}

	/// <summary>Starts an upload of a backup file (result: the Guid of the upload stream).</summary>
	[Serializable]
	public class BfdCommandUploadBackupStart : IDtlCommand
	{
		public BfdCommandUploadBackupStart(string fileName, BfdBackupMetaData metaData)
		{
			FileName = fileName;
			MetaData = metaData;
		}

		public string FileName { get; private set; }
		public BfdBackupMetaData MetaData { get; private set; }
	}

	[Serializable]
	public class BfdCommandUploadBackupFinish : IDtlCommand
	{
		public BfdCommandUploadBackupFinish(Guid dataId) { DataId = dataId; }
		public Guid DataId { get; private set; }
	}

	/// <summary>Result: the folder path (string) both server and client use to exchange backups.</summary>
	[Serializable] public class BfdCommandGetBackupRestoreSharedBufferFolder : IDtlCommand { }

	[Serializable]
	public class BfdCommandSetBackupRestoreSharedBufferFolder : IDtlCommand
	{
		public BfdCommandSetBackupRestoreSharedBufferFolder(string path) { Path = path; }
		public string Path { get; private set; }
	}

	/// <summary>Copies the configuration (and the data when asked) of a database into another one.</summary>
	[Serializable]
	public class BfdCommandDatabaseMigrationToAnotherDatabase : IDtlCommand
	{
		public BfdCommandDatabaseMigrationToAnotherDatabase(Guid fromDatabaseId, Guid toDatabaseId, bool copyData)
		{
			FromDatabaseId = fromDatabaseId;
			ToDatabaseId = toDatabaseId;
			CopyData = copyData;
		}

		public Guid FromDatabaseId { get; private set; }
		public Guid ToDatabaseId { get; private set; }
		public bool CopyData { get; private set; }
	}

	/// <summary>Stores a new configuration of a database (result: validation items, or null).</summary>
	[Serializable]
	public class BfdCommandCommitConfiguration : IDtlCommand
	{
		public BfdCommandCommitConfiguration(Guid databaseId, object objectConfigurationData, object viewsConfigurationData)
		{
			DatabaseId = databaseId;
			ObjectConfigurationData = objectConfigurationData;
			ViewsConfigurationData = viewsConfigurationData;
		}

		public Guid DatabaseId { get; private set; }
		public object ObjectConfigurationData { get; private set; }
		public object ViewsConfigurationData { get; private set; }
	}

	/// <summary>Adds a licence key; the stand-in server accepts none.</summary>
	[Serializable]
	public class BfdCommandLicenseKeyAdd : IDtlCommand
	{
		public BfdCommandLicenseKeyAdd(string licenseKey) { LicenseKey = licenseKey; }
		public string LicenseKey { get; private set; }
	}

	[Serializable]
	public class BfdCommandLicenseKeyRemove : IDtlCommand
	{
		public BfdCommandLicenseKeyRemove(Guid keyId) { KeyId = keyId; }
		public Guid KeyId { get; private set; }
	}

	/// <summary>Result: the licence key rows (IEnumerable).</summary>
	[Serializable] public class BfdCommandLicenseKeyGetList : IDtlCommand { }

	/// <summary>Result: the licence keys as one string (empty when there are none).</summary>
	[Serializable] public class BfdCommandLicenseKeyGetListAsString : IDtlCommand { }

	/// <summary>Result: BfdTrialInformation.</summary>
	[Serializable] public class BfdCommandGetTrialInforrmation : IDtlCommand { }

	/// <summary>Result: the server event log rows, newest first.</summary>
	[Serializable] public class BfdCommand_GetServerEvents : IDtlCommand { }

	/// <summary>Result: the mail service event rows, newest first.</summary>
	[Serializable] public class BfdCommand_GetMailServiceEvents : IDtlCommand { }

	/// <summary>Result: the stored mail settings (a BfdAdminMailSettingsViewDataRow).</summary>
	[Serializable] public class BfdCommandMailSettingsGet : IDtlCommand { }

	[Serializable]
	public class BfdCommandMailSettingsUpdate : IDtlCommand
	{
		public BfdCommandMailSettingsUpdate(IBfdAdminMailSettingsViewDataRow settings) { Settings = settings; }
		public IBfdAdminMailSettingsViewDataRow Settings { get; private set; }
	}

	/// <summary>Sends a test mail with the given settings (result: bool).</summary>
	[Serializable]
	public class BfdCommandMailSettingsSendTestMail : IDtlCommand
	{
		public BfdCommandMailSettingsSendTestMail(IBfdAdminMailSettingsViewDataRow settings) { Settings = settings; }
		public IBfdAdminMailSettingsViewDataRow Settings { get; private set; }
	}

	/// <summary>Checks that an e-mail address can receive mail.</summary>
	[Serializable]
	public class BfdCommandCheckMail : IDtlCommand
	{
		public BfdCommandCheckMail(string email) { Email = email; }
		public string Email { get; private set; }
	}

	[Serializable]
	public class BfdCommandUserSetPassword : IDtlCommand
	{
		public BfdCommandUserSetPassword(Guid userId, string password)
		{
			UserId = userId;
			Password = password;
		}

		public Guid UserId { get; private set; }
		public string Password { get; private set; }
	}

	[Serializable]
	public class BfdCommandUserDomainAdd : IDtlCommand
	{
		public BfdCommandUserDomainAdd(string name, string domainName)
		{
			Name = name;
			DomainName = domainName;
		}

		public string Name { get; private set; }
		public string DomainName { get; private set; }
	}

	/// <summary>Removes a user; in safe mode a user who is logged on is refused.</summary>
	[Serializable]
	public class BfdCommandUserRemove : IDtlCommand
	{
		public BfdCommandUserRemove(Guid userId) { UserId = userId; }
		public Guid UserId { get; private set; }
		public bool SafeMode { get; set; }
	}
}
