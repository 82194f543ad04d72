// Stand-in for the maker's framework: the client side of the client/server protocol (connection and command packets).
using System;
using System.Collections.Generic;
using System.IO;
using Allalio.Bf.Client.Mvc;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Components.Controls.RtfEditor;
using Allalio.Components.Data;

namespace Allalio.Bf.Client.Connection
{
	/// <summary>Connection of the client to an application server.</summary>
	public interface IBfcConnection
	{
		string Host { get; }
		int Port { get; }
		bool Connected { get; }
		/// <summary>When set, a lost connection or a critical server error ends the application.</summary>
		bool ExitOnSocketOrServerCriticalException { get; set; }

		event EventHandler Disconnected;
		event EventHandler<BfcErrorProcessingEventArgs> ErrorProcessing;

		void Connect(string host, int port, string serverClassName);
		/// <summary>Connects while keeping the user interface responsive.</summary>
		void ConnectUINonBlocked(string host, int port, string serverClassName);
		void Disconnect();
		/// <summary>Disconnects and ignores any error while doing so.</summary>
		void DisconnectSafe();

		/// <summary>Shows a connection, server, licence or authentication error; false for any other exception.</summary>
		bool HandleException(Exception exception);
		void ShowLicenseErrorMessage(BfdLicenseException exception);

		void UserAuthentication(Guid databaseId, string userName, string password);
		/// <summary>Logs on with the given credentials, else asks for them; false when the user cancels.</summary>
		bool UserAuthenticationDialog(Guid databaseId, string databaseName, string userName = null, string password = null);
		void UserLogout(Guid databaseId, Guid userId);
		bool IsAuthenticated(Guid databaseId);
		BfcAuthUserInfo AuthUserInfoForDb(Guid databaseId);
		IEnumerable<BfcAuthUserInfo> AuthenticatedUserInfos { get; }
		bool CheckAccessToDatabase(Guid databaseId);

		BfdDatabases GetDatabases();
		/// <summary>Gets the database list; <paramref name="addCommands"/> adds more commands to the same packet.</summary>
		BfdDatabases GetDatabases(Action<IBfcPacketContext> addCommands);

		/// <summary>Opens a packet for the database, lets <paramref name="fill"/> add commands, then sends it.</summary>
		void WrapSendCommand(Guid databaseId, Action<IBfcPacketContext> fill, bool blocking = true);
		bool IsPacketExist { get; }
		/// <summary>The innermost open packet; without one, commands added to it run at once.</summary>
		IBfcPacketContext TopPacketContext { get; }
		void AddCommand(IDtlCommand command, Action<object> onResult = null, int timeout = 0, Action<Exception> onError = null);
		void InsertCommand(int index, IDtlCommand command, Action<object> onResult = null);
		void BeginNewGroup(AllalioCommandGroupMode mode);

		bool ExecuteJob(Guid databaseId, string jobName, string message, Guid jobId, object jobData, bool wait = true);
		BfdSelectQueryResults ExecuteSelectQuery(params BfdQueryInfo[] queries);
		BfcDtlAccess Dtl { get; }

		void UploadDataToServer(Stream source, Guid dataId, long blockSize, Action<long> progress);
		void DownloadDataFromServer(AllalioDataItemHandle handle, Stream target, Action<long> progress);
	}

	/// <summary>A packet of commands sent together; results are handed to the callbacks after the send.</summary>
	public interface IBfcPacketContext : IBfcCommandsSupport
	{
		void AddCommand(IDtlCommand command, Action<object> onResult = null, int timeout = 0, Action<Exception> onError = null);
		T AddCommand<T>(T command) where T : IDtlCommand;
		Guid SendInfoAboutJobResult(Guid jobId);
		void PacketBeginBatch();
		void PacketCommitBatch();
		void SendAddCriteriaFilter<T>(Func<Allalio.Components.MessageBroker.IAllalioCriteriaProvider<T>, object> criteria);
		IEnumerable<object> GetFilters();
		void SendSelectData(Guid commandId, BfdSelectQuery query, Action<BfdSelectQueryResult> onResult);
	}

	/// <summary>A user logged on to one database through this connection.</summary>
	[Serializable]
	public class BfcAuthUserInfo
	{
		public Guid DatabaseId { get; set; }
		public Guid UserId { get; set; }
		public string UserName { get; set; }
		public string UserDisplayName { get; set; }
		public bool IsAdministrator { get; set; }
	}

	public class BfcErrorProcessingEventArgs : EventArgs
	{
		public BfcErrorProcessingEventArgs(Exception exception)
		{
			Exception = exception;
		}

		public Exception Exception { get; private set; }
		public bool Handled { get; set; }
	}
}
