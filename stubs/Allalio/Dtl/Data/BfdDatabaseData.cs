// Stand-in for the maker's framework: database descriptions exchanged with the application server (stand-in).
using System;
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf.Dtl.Commands;
using Allalio.Components.Controls;
using Allalio.Configuration.Validation;
using ProtoBuf;

namespace Allalio.Bf.Dtl
{
	/// <summary>Current state of a database on the server (the values of BfDatabaseOperationState): not running, or running idle.</summary>
	public enum BfdDatabaseFileState
	{
		NoOperation,
		Idle
	}

	/// <summary>One database registered on the server.</summary>
	[Serializable]
	public class BfDatabaseFilesMetaData
	{
		public Guid Id { get; set; }
		public string DatabaseName { get; set; }
		public Version DatabaseVersion { get; set; }
		public string ConnectionString { get; set; }
		public string ProviderName { get; set; }
		public bool AutoStart { get; set; }
		public bool Blocked { get; set; }
		public bool Customized { get; set; }
		public BfSolutionKind SolutionMask { get; set; }
		public BfdDatabaseFileState State { get; set; }
		public bool AutoBackup { get; set; }
		public AllalioRecurrenceInfo BackupRecurrenceInfo { get; set; }
		public string BackupNamePrefix { get; set; }
		public int MaxBackupsCount { get; set; }
		public bool RestrictBackupsCount { get; set; }
		public bool BackupSendReportToEmail { get; set; }
		public string BackupReportEmail { get; set; }

		public BfDatabaseFilesMetaData Clone()
		{
			return (BfDatabaseFilesMetaData)MemberwiseClone();
		}

		public override string ToString()
		{
			return DatabaseName;
		}
	}

	/// <summary>Ids of the users and roles every database has.</summary>
	public static class BfdServerSettingsConst
	{
		public static readonly Guid SystemUserId = new Guid("5a0c6a41-93f4-4d71-9c55-0b1e1c000001");
		public static readonly Guid AdminUserId = new Guid("5a0c6a41-93f4-4d71-9c55-0b1e1c000002");
		public static readonly Guid UnassignedUserId = new Guid("5a0c6a41-93f4-4d71-9c55-0b1e1c000003");
		public static readonly Guid SystemUserPersonalRoleId = new Guid("5a0c6a41-93f4-4d71-9c55-0b1e1c000011");
		public static readonly Guid UnassignedRoleId = new Guid("5a0c6a41-93f4-4d71-9c55-0b1e1c000013");
	}

	/// <summary>Names of the query parameters the server fills itself.</summary>
	public static class BfdSettingsConst
	{
		public const string DatabaseId = "DatabaseId";
	}

}

namespace Allalio.Bf.Dtl.BasicTypes
{
	/// <summary>Answer of BfdCommandGetDatabases.</summary>
	[Serializable]
	public class BfdDatabases
	{
		/// <summary>The server's own database (users, licences, settings).</summary>
		public static readonly Guid SystemDatabaseId = new Guid("00000000-0000-0000-0000-000000000001");

		public BfdDatabases(IEnumerable<BfDatabaseFilesMetaData> items)
		{
			Items = (items ?? Enumerable.Empty<BfDatabaseFilesMetaData>()).ToArray();
		}

		public BfDatabaseFilesMetaData[] Items { get; private set; }
	}

	/// <summary>One result line of a configuration validation done by the server.</summary>
	[Serializable]
	public class BfdConfigurationValidateItem
	{
		public AllalioValidationResultKind Kind { get; set; }
		public string Path { get; set; }
		public string Message { get; set; }

		public override string ToString()
		{
			return Message;
		}
	}
}

namespace Allalio.Bf.Dtl.Commands
{
	/// <summary>Solutions (modules) a database is created with.</summary>
	[Flags]
	public enum BfDatabaseSolutionFlags
	{
		None = 0,
		Cm = 1,
		Mb = 2
	}

	public enum BfdDatabaseProviderKind
	{
		Firebird,
		MsSqlServer
	}

	/// <summary>Run-time information about a database: active state, size, server version.</summary>
	[Serializable]
	public class BfdAdditionalDatabaseInfo
	{
		public Guid Id { get; set; }
		public bool IsActive { get; set; }
		public long Length { get; set; }
		public Version ServerVersion { get; set; }

		public static BfDatabaseSolutionFlags ToSolutions(BfSolutionKind mask)
		{
			return (BfDatabaseSolutionFlags)(Convert.ToInt32(mask) >> 1 & (int)(BfDatabaseSolutionFlags.Cm | BfDatabaseSolutionFlags.Mb));
		}

		public static BfSolutionKind ToSolutionMask(BfDatabaseSolutionFlags solutions)
		{
			// the mask keeps its first bit for Invalid: a solution flag is one bit higher, no flag is None
			return (BfSolutionKind)System.Enum.ToObject(typeof(BfSolutionKind), (int)solutions << 1);
		}
	}
}

namespace Allalio.Bf.Dtl.Data
{
	/// <summary>Header of a backup file (*.dbk): a protobuf message with a fixed 32-bit length prefix.</summary>
	[Serializable, ProtoContract]
	public class BfdBackupMetaData
	{
		[ProtoMember(1)] public Guid Id { get; set; }
		[ProtoMember(2)] public string Name { get; set; }
		[ProtoMember(3)] public string Comment { get; set; }
		[ProtoMember(4)] public DateTime CreatedDate { get; set; }
		[ProtoMember(5)] public Guid DatabaseId { get; set; }
		[ProtoMember(6)] public string DatabaseName { get; set; }
		[ProtoMember(7)] public string DatabaseProviderName { get; set; }
		[ProtoMember(8)] public string DatabaseVersionText { get; set; }
		[ProtoMember(9)] public bool DatabaseCustomized { get; set; }
		[ProtoMember(10)] public int SolutionMaskValue { get; set; }
		[ProtoMember(11)] public long FileSize { get; set; }

		public Version DatabaseVersion
		{
			get { return string.IsNullOrEmpty(DatabaseVersionText) ? null : new Version(DatabaseVersionText); }
			set { DatabaseVersionText = value == null ? null : value.ToString(); }
		}

		public BfSolutionKind SolutionMask
		{
			get { return (BfSolutionKind)System.Enum.ToObject(typeof(BfSolutionKind), SolutionMaskValue); }
			set { SolutionMaskValue = Convert.ToInt32(value); }
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
