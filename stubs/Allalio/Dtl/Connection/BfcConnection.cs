// Stand-in for the maker's framework: the connection of the client to the in-process application server stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Commands;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Exceptions;
using Allalio.Components.Controls.RtfEditor;
using Allalio.Components.Data;
using Ninject.Core;

namespace Allalio.Bf.Client.Connection
{
	/// <summary>
	/// State of one connection: address, log-ons and open packets. The kernel shares one session ([Singleton]) between all
	/// connection objects it creates; BfcClientConnectionExtensions.CreateNew asks for a connection with a session of its own.
	/// </summary>
	[Singleton]
	public sealed class BfcConnectionSession
	{
		readonly Dictionary<Guid, BfcAuthUserInfo> logOns = new Dictionary<Guid, BfcAuthUserInfo>();
		readonly System.Threading.ThreadLocal<Stack<BfcPacketContext>> packets = new System.Threading.ThreadLocal<Stack<BfcPacketContext>>(() => new Stack<BfcPacketContext>());

		/// <summary>The packets being filled on the calling thread (each thread fills its own).</summary>
		internal Stack<BfcPacketContext> Packets { get { return packets.Value; } }

		public string Host { get; internal set; }
		public int Port { get; internal set; }
		public bool Connected { get { return Server != null; } }
		internal BfcServerStandIn Server { get; set; }
		internal Guid CurrentDatabaseId { get; set; }
		internal EventHandler Disconnected;
		internal EventHandler<BfcErrorProcessingEventArgs> ErrorProcessing;

		public IEnumerable<BfcAuthUserInfo> AuthenticatedUserInfos
		{
			get { lock (logOns) return logOns.Values.ToArray(); }
		}

		internal BfcAuthUserInfo AuthInfoFor(Guid databaseId)
		{
			lock (logOns)
			{
				BfcAuthUserInfo info;
				return logOns.TryGetValue(databaseId, out info) ? info : null;
			}
		}

		internal void SetLogOn(Guid databaseId, BfcAuthUserInfo info)
		{
			lock (logOns)
			{
				if (info == null) logOns.Remove(databaseId);
				else logOns[databaseId] = info;
			}
		}

		internal void ClearLogOns()
		{
			lock (logOns) logOns.Clear();
		}
	}

	/// <summary>The connection bound to IBfcConnection; every instance works on the session it was created with.</summary>
	public class BfcConnection : IBfcConnection
	{
		readonly BfcConnectionSession session;

		public BfcConnection(BfcConnectionSession session)
		{
			this.session = session;
		}

		[Inject, Optional]
		public IMvcMessagingService MessagingService { get; set; }

		public string Host { get { return session.Host; } }
		public int Port { get { return session.Port; } }
		public bool Connected { get { return session.Connected; } }
		public bool ExitOnSocketOrServerCriticalException { get; set; }

		public event EventHandler Disconnected
		{
			add { session.Disconnected += value; }
			remove { session.Disconnected -= value; }
		}

		public event EventHandler<BfcErrorProcessingEventArgs> ErrorProcessing
		{
			add { session.ErrorProcessing += value; }
			remove { session.ErrorProcessing -= value; }
		}

		BfcServerStandIn Server
		{
			get
			{
				if (session.Server == null) throw new SocketException((int)SocketError.NotConnected);
				return session.Server;
			}
		}

		#region Connect

		public void Connect(string host, int port, string serverClassName)
		{
			if (session.Connected && string.Equals(session.Host, host, StringComparison.OrdinalIgnoreCase) && session.Port == port) return;
			if (session.Connected) Disconnect();
			var server = BfcServerStandIn.Current;
			server.Accept(session, host, port);
			session.Server = server;
			session.Host = host;
			session.Port = port;
		}

		public void ConnectUINonBlocked(string host, int port, string serverClassName)
		{
			Connect(host, port, serverClassName);
		}

		public void Disconnect()
		{
			if (!session.Connected) return;
			var server = session.Server;
			session.Server = null;
			session.ClearLogOns();
			session.Packets.Clear();
			session.CurrentDatabaseId = Guid.Empty;
			server.Release(session);
			var handler = session.Disconnected;
			if (handler != null) handler(this, EventArgs.Empty);
		}

		public void DisconnectSafe()
		{
			try
			{
				Disconnect();
			}
			catch (Exception ex)
			{
				if (ex is OutOfMemoryException) throw;
			}
		}

		#endregion

		#region Errors

		public bool HandleException(Exception exception)
		{
			if (exception == null) return false;
			if (!BfcConnectionSingletone.IsConnectionException(exception) && !(exception is BfdServerException)
				&& !(exception is Allalio.Dtl.AllalioServerGreaterVersionException)) return false;
			var license = exception as BfdLicenseException;
			if (license != null) ShowLicenseErrorMessage(license);
			else ShowError(exception);
			return true;
		}

		public void ShowLicenseErrorMessage(BfdLicenseException exception)
		{
			ShowError(exception);
		}

		void ShowError(Exception exception)
		{
			if (MessagingService != null) MessagingService.ShowError(exception);
			else MessageBox.Show(exception.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		#endregion

		#region Authentication

		public void UserAuthentication(Guid databaseId, string userName, string password)
		{
			var info = Server.LogOn(databaseId, userName, password);
			session.SetLogOn(databaseId, info);
			if (databaseId != BfdDatabases.SystemDatabaseId) session.CurrentDatabaseId = databaseId;
		}

		public bool UserAuthenticationDialog(Guid databaseId, string databaseName, string userName = null, string password = null)
		{
			if (!string.IsNullOrEmpty(userName) && password != null)
			{
				try
				{
					UserAuthentication(databaseId, userName, password);
					return true;
				}
				catch (BfdAuthenticationException) { }
			}
			using (var form = new BfcLogOnForm(databaseName, userName))
			{
				while (form.ShowDialog() == DialogResult.OK)
				{
					try
					{
						UserAuthentication(databaseId, form.UserName, form.Password);
						return true;
					}
					catch (BfdAuthenticationException ex)
					{
						form.ErrorText = ex.Message;
					}
				}
			}
			return false;
		}

		public void UserLogout(Guid databaseId, Guid userId)
		{
			var info = session.AuthInfoFor(databaseId);
			if (info != null && info.UserId == userId) session.SetLogOn(databaseId, null);
			if (session.CurrentDatabaseId == databaseId) session.CurrentDatabaseId = Guid.Empty;
		}

		public bool IsAuthenticated(Guid databaseId)
		{
			return session.Connected && session.AuthInfoFor(databaseId) != null;
		}

		public BfcAuthUserInfo AuthUserInfoForDb(Guid databaseId)
		{
			return session.AuthInfoFor(databaseId);
		}

		public IEnumerable<BfcAuthUserInfo> AuthenticatedUserInfos
		{
			get { return session.AuthenticatedUserInfos; }
		}

		public bool CheckAccessToDatabase(Guid databaseId)
		{
			return IsAuthenticated(databaseId) && Server.IsDatabaseActive(databaseId);
		}

		#endregion

		#region Packets and commands

		public BfdDatabases GetDatabases()
		{
			return GetDatabases(null);
		}

		public BfdDatabases GetDatabases(Action<IBfcPacketContext> addCommands)
		{
			BfdDatabases result = null;
			WrapSendCommand(Guid.Empty, ctx =>
			{
				ctx.AddCommand(new BfdCommandGetDatabases(), r => result = (BfdDatabases)r);
				if (addCommands != null) addCommands(ctx);
			});
			return result;
		}

		/// <summary>Runs <paramref name="fill"/> on a new packet, then executes its commands in order and hands each result to its callback.</summary>
		public void WrapSendCommand(Guid databaseId, Action<IBfcPacketContext> fill, bool blocking = true)
		{
			var server = Server;
			var packet = new BfcPacketContext(this, databaseId);
			session.Packets.Push(packet);
			try
			{
				if (fill != null) fill(packet);
			}
			finally
			{
				session.Packets.Pop();
			}
			packet.Send(server);
		}

		public bool IsPacketExist
		{
			get { return session.Packets.Count > 0; }
		}

		public IBfcPacketContext TopPacketContext
		{
			get { return session.Packets.Count > 0 ? session.Packets.Peek() : new BfcPacketContext(this, Guid.Empty, true); }
		}

		public void AddCommand(IDtlCommand command, Action<object> onResult = null, int timeout = 0, Action<Exception> onError = null)
		{
			TopPacketContext.AddCommand(command, onResult, timeout, onError);
		}

		public void InsertCommand(int index, IDtlCommand command, Action<object> onResult = null)
		{
			var packet = TopPacketContext as BfcPacketContext;
			packet.Insert(index, command, onResult);
		}

		public void BeginNewGroup(AllalioCommandGroupMode mode)
		{
			((BfcPacketContext)TopPacketContext).BeginGroup();
		}

		/// <summary>Executes one command at once on the database of the packet.</summary>
		internal object ExecuteNow(Guid databaseId, IDtlCommand command)
		{
			try
			{
				try
				{
					return Server.Execute(session, databaseId, command);
				}
				catch (Exception ex)
				{
					if (ex is BfdServerException || ex is SocketException || ex is OutOfMemoryException) throw;
					throw new BfdServerCriticalException(ex.Message, ex);
				}
			}
			catch (Exception ex)
			{
				var handler = session.ErrorProcessing;
				var args = new BfcErrorProcessingEventArgs(ex);
				if (handler != null) handler(this, args);
				if (ExitOnSocketOrServerCriticalException && BfcConnectionSingletone.IsServerCriticalException(ex)) Application.Exit();
				throw;
			}
		}

		/// <summary>Runs a server job on the database to its end; true when it completed.</summary>
		public bool ExecuteJob(Guid databaseId, string jobName, string message, Guid jobId, object jobData, bool wait = true)
		{
			if (string.IsNullOrEmpty(jobName)) throw new ArgumentNullException("jobName");
			return Server.RunJob(session, BfcServerStandIn.ResolveDatabase(session, databaseId), jobName, jobId, jobData);
		}

		public BfdSelectQueryResults ExecuteSelectQuery(params BfdQueryInfo[] queries)
		{
			return new BfdSelectQueryResults((queries ?? new BfdQueryInfo[0]).Select(q => (BfdSelectQueryResult)ExecuteNow(Guid.Empty, new BfdCommandQueryInfo(q))));
		}

		public BfcDtlAccess Dtl
		{
			get { return new BfcDtlAccess(this); }
		}

		public void UploadDataToServer(Stream source, Guid dataId, long blockSize, Action<long> progress)
		{
			var server = Server;
			var buffer = new byte[Math.Max(1, Math.Min(blockSize, 1 << 20))];
			long total = 0;
			int read;
			while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
			{
				server.AppendUpload(dataId, buffer, read);
				total += read;
				if (progress != null) progress(total);
			}
		}

		public void DownloadDataFromServer(AllalioDataItemHandle handle, Stream target, Action<long> progress)
		{
			if (handle == null) throw new ArgumentNullException("handle");
			using (var file = Server.OpenDownload(handle.Id))
			{
				var buffer = new byte[32768];
				long total = 0;
				int read;
				while ((read = file.Read(buffer, 0, buffer.Length)) > 0)
				{
					target.Write(buffer, 0, read);
					total += read;
					if (progress != null) progress(total);
				}
			}
		}

		#endregion
	}

	/// <summary>Commands of one packet with their callbacks; sent when the packet is closed (or at once for an immediate context).</summary>
	internal sealed class BfcPacketContext : IBfcPacketContext
	{
		internal readonly BfcConnection Connection;
		readonly bool immediate;
		readonly List<Entry> entries = new List<Entry>();
		readonly List<object> filters = new List<object>();

		sealed class Entry
		{
			public IDtlCommand Command;
			public Action<object> OnResult;
			public Action<Exception> OnError;
		}

		public BfcPacketContext(BfcConnection connection, Guid databaseId, bool immediate = false)
		{
			Connection = connection;
			this.immediate = immediate;
			DatabaseId = databaseId;
		}

		public Guid DatabaseId { get; private set; }

		public void AddCommand(IDtlCommand command, Action<object> onResult = null, int timeout = 0, Action<Exception> onError = null)
		{
			if (command == null) throw new ArgumentNullException("command");
			var entry = new Entry { Command = command, OnResult = onResult, OnError = onError };
			if (immediate) Run(entry);
			else entries.Add(entry);
		}

		public T AddCommand<T>(T command) where T : IDtlCommand
		{
			AddCommand(command, null);
			return command;
		}

		internal void Insert(int index, IDtlCommand command, Action<object> onResult)
		{
			var entry = new Entry { Command = command, OnResult = onResult };
			if (immediate) Run(entry);
			else entries.Insert(Math.Max(0, Math.Min(index, entries.Count)), entry);
		}

		internal void BeginGroup() { }

		public Guid SendInfoAboutJobResult(Guid jobId)
		{
			return jobId;
		}

		public void PacketBeginBatch() { }

		public void PacketCommitBatch() { }

		public void SendAddCriteriaFilter<T>(Func<Allalio.Components.MessageBroker.IAllalioCriteriaProvider<T>, object> criteria)
		{
			filters.Add(criteria);
		}

		public IEnumerable<object> GetFilters()
		{
			return filters.ToArray();
		}

		public void SendSelectData(Guid commandId, BfdSelectQuery query, Action<BfdSelectQueryResult> onResult)
		{
			AddCommand(new BfdCommandDirectSelect(query), r => { if (onResult != null) onResult((BfdSelectQueryResult)r); });
		}

		/// <summary>Runs the select commands added so far at once; the callback gets the last result (an empty table when there is none).</summary>
		internal void SendCollectedSelects(Action<BfdSelectQueryResult> onResult)
		{
			BfdSelectQueryResult last = null;
			foreach (var entry in entries.Where(e => e.Command is BfdCommandDirectSelect || e.Command is BfdCommandSelectQuery).ToArray())
			{
				entries.Remove(entry);
				var result = (BfdSelectQueryResult)Connection.ExecuteNow(DatabaseId, entry.Command);
				if (entry.OnResult != null) entry.OnResult(result);
				last = result;
			}
			if (onResult != null) onResult(last ?? new BfdSelectQueryResult(new AllalioDataTable()));
		}

		internal void Send(BfcServerStandIn server)
		{
			foreach (var entry in entries.ToArray()) Run(entry);
			entries.Clear();
		}

		void Run(Entry entry)
		{
			object result;
			try
			{
				result = Connection.ExecuteNow(DatabaseId, entry.Command);
			}
			catch (Exception ex)
			{
				if (entry.OnError == null) throw;
				entry.OnError(ex);
				return;
			}
			if (entry.OnResult != null) entry.OnResult(result);
			var selectData = entry.Command as IBfdReadDataResult;
			if (selectData != null) selectData.ReadDataResult(result);
		}
	}

	/// <summary>A command whose result also goes to its own OnReadDataResult.</summary>
	internal interface IBfdReadDataResult
	{
		void ReadDataResult(object result);
	}

	/// <summary>Packet command carrying a select query (SendSelectData, GetDirectDataAdmin, Dtl.SelectQuery).</summary>
	[Serializable]
	internal sealed class BfdCommandDirectSelect : IDtlCommand
	{
		public BfdCommandDirectSelect(BfdSelectQuery query) { Query = query; }
		public BfdSelectQuery Query { get; private set; }
	}

	/// <summary>Packet command carrying one query of ExecuteSelectQuery.</summary>
	[Serializable]
	internal sealed class BfdCommandQueryInfo : IDtlCommand
	{
		public BfdCommandQueryInfo(BfdQueryInfo query) { Query = query; }
		public BfdQueryInfo Query { get; private set; }
	}
}
