/*
 * Lists the SQL Server instances visible on the network and wraps each usable row of the
 * enumerator's table in a read-only item. Rows without a server name are dropped. SQLEXPRESS
 * instances are kept only when they run on this machine. Any failure other than running out of
 * memory is logged and yields an empty array.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Linq;
using log4net;

namespace Allalio.Bf.ServerManager.DatabaseWizard.ServersEnumerator
{
	public class BfcDatabaseServersEnumerator : IBfcDatabaseServersEnumerator
	{
		private static ILog logger;

		private static ILog Logger
		{
			get
			{
				if( logger == null )
				{
					logger = LogManager.GetLogger( typeof( BfcDatabaseServersEnumerator ) );
				}
				return logger;
			}
		}

		public BfcDatabaseServerItem[] EnumerateDatabaseServers()
		{
			try
			{
				DataTable sources = SqlDataSourceEnumerator.Instance.GetDataSources();
				// Example: a row from another host with instance SQLEXPRESS fails the second
				// filter, while the same instance under this machine's name passes.
				return sources.Rows.OfType< DataRow >()
					.Where( i => i[ "ServerName" ] != null && i[ "ServerName" ] != DBNull.Value )
					.Where( i => Object.Equals( i[ "ServerName" ].ToStringSafe(), Environment.MachineName )
					             || !string.Equals( i[ "InstanceName" ] as string, "SQLEXPRESS", StringComparison.InvariantCultureIgnoreCase ) )
					.Select( i => new BfcDatabaseServerItem( ( string )i[ "ServerName" ], i[ "InstanceName" ] as string, i[ "Version" ] as string ) )
				  .ToArray();
			}
			catch( Exception ex )
			{
				if( ex is OutOfMemoryException )
					throw;
				Logger.Error( ex.Message, ex );
				return new BfcDatabaseServerItem[ 0 ];
			}
		}
	}

	public class BfcDatabaseServerItem
	{
		public BfcDatabaseServerItem( string serverName, string instanceName, string version)
		{
			Version = version;
			InstanceName = instanceName;
			ServerName = serverName;
			// Case is ignored when matching the machine name.
			IsLocal = String.Equals( Environment.MachineName, ServerName, StringComparison.InvariantCultureIgnoreCase );
		}

		public string ServerName { get; private set; }

		public string InstanceName { get; private set; }

		public string Version { get; private set; }

		public bool IsLocal { get; private set; }

		public bool IsVersionExist
		{
			get { return Version.IsNotEmpty(); }
		}
	}
}
