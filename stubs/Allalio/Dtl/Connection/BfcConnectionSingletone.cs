// Stand-in for the maker's framework: helpers of the client connection (error classification, connection requests, direct queries).
using System;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Exceptions;
using Ninject.Core.Parameters;

namespace Allalio.Bf.Client.Connection
{
	/// <summary>Classifies the exceptions a connection raises.</summary>
	public static class BfcConnectionSingletone
	{
		/// <summary>True when the server could not be reached or the connection was lost.</summary>
		public static bool IsConnectionException(this Exception exception)
		{
			for (var e = exception; e != null; e = e.InnerException)
				if (e is SocketException || e is System.IO.IOException && e.InnerException is SocketException) return true;
			return false;
		}

		/// <summary>True for a failure of the server itself (not a refused request).</summary>
		public static bool IsServerCriticalException(this Exception exception)
		{
			for (var e = exception; e != null; e = e.InnerException)
				if (e is BfdServerCriticalException) return true;
			return false;
		}
	}

	/// <summary>The server failed while executing a command.</summary>
	[Serializable]
	public class BfdServerCriticalException : BfdServerException
	{
		public BfdServerCriticalException(string message, Exception inner) : base(message, inner) { }
	}

	public static class BfcClientConnectionExtensions
	{
		/// <summary>Parameters that make the kernel create a connection with a session of its own (not the shared one).</summary>
		public static IParameterCollection CreateNew(ParameterCollection parameters)
		{
			return (parameters ?? new ParameterCollection()).ConstructorArgument("session", new BfcConnectionSession());
		}

		/// <summary>The database id of a database configuration (its CurrentDatabaseId or DatabaseId).</summary>
		public static Guid DatabaseId(this IBfcConnection connection, object configuration)
		{
			if (configuration == null) return Guid.Empty;
			var type = configuration.GetType();
			var property = type.GetProperty("CurrentDatabaseId") ?? type.GetProperty("DatabaseId")
				?? type.GetInterfaces().Select(i => i.GetProperty("CurrentDatabaseId") ?? i.GetProperty("DatabaseId")).FirstOrDefault(p => p != null);
			return property == null ? Guid.Empty : (Guid)property.GetValue(configuration, null);
		}

		/// <summary>Executes a select at once on the database of the packet (without permission checks of views).</summary>
		public static BfdSelectQueryResult GetDirectDataAdmin(this IBfcPacketContext context, BfdSelectQuery query)
		{
			var packet = context as BfcPacketContext;
			if (packet == null) throw new ArgumentException("The packet does not belong to a connection of this client.", "context");
			return (BfdSelectQueryResult)packet.Connection.ExecuteNow(packet.DatabaseId, new BfdCommandDirectSelect(query));
		}

		/// <summary>Executes a select over the records of <typeparamref name="TRecord"/> at once and returns its result.</summary>
		public static TResult Query<TRecord, TResult>(this IBfcPacketContext context, BfdSelectQuery query) where TResult : class
		{
			return GetDirectDataAdmin(context, query) as TResult;
		}
	}
}
