/*
 * Searches the local network for reachable application servers and reports how many databases each
 * one holds. FindServers shows a wait message with a Stop button that sets a shared terminate
 * flag. It starts a task that lists network computers through the Win32 NetServerEnum API, then
 * probes each host in parallel with CheckServer. Meanwhile the calling thread pumps Windows
 * messages until the work ends or Stop is pressed. Results are gathered in a ConcurrentBag,
 * because the probes add to it from several threads, and copied into the returned list at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ninject.Core;
using Ninject.Core.Logging;
using Ninject.Core.Parameters;
using Allalio.Bf.Client.App.Configuration;
using Allalio.Bf.Client.Configuration;
using Allalio.Bf.Client.Connection;
using Allalio.Bf.Client.Mvc.Services;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.BasicTypes;
using Allalio.Bf.Dtl.Commands;
using Allalio.Configuration.ValueConverter.Contracts;

namespace Allalio.Bf.Client.App.Wizard
{
	/// <summary>
	/// Provides service for browsing network.
	/// </summary>
	public class BfcServerAutoSearchService : IBfcServerAutoSearchService
	{
		/// <summary>
		/// Gets or sets the logger.
		/// </summary>
		/// <value>The logger.</value>
		[Inject]
		public ILogger Logger
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the kernel.
		/// </summary>
		/// <value>The kernel.</value>
		[Inject]
		public IKernel Kernel
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets an user interaction service.
		/// </summary>
		/// <value>An user interaction service.</value>
		[Inject]
		public IMvcMessagingService MessagingService
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the configuration.
		/// </summary>
		/// <value>The configuration.</value>
		[Inject]
		public IBfcClientApplicationConfiguration Configuration
		{
			get;
			set;
		}

		/// <summary>
		/// Replaced by a new list on every FindServers call, so a list returned earlier is not
		/// changed by a later search.
		/// </summary>
		private List <BfcServerInfo> serverInfos;

		/// <summary>
		/// Searches the network for available servers.
		/// </summary>
		/// <returns>The found servers.</returns>
		public IEnumerable <BfcServerInfo> FindServers ()
		{
			serverInfos = new List <BfcServerInfo> ();

			var terminate = false;
			// The Stop button's callback sets terminate. The enumeration filter, the continuation,
			// each probe and the UI loop all poll this flag to stop early.
			Action build = () => terminate = true;

			using (MvcWaitFormRx.Instance.SetStartInterval (TimeSpan.FromMilliseconds (100), () => Application.UseWaitCursor = false))
			using (MessagingService.BeginWaitWithButton ("Stop", build, "WaitWhileSearching"))
			using (MessagingService.BeginWait ("WaitWhileSearchingComputersInNetwork1"))
			{
				Logger.Debug ("Start searching");

				var result = new ConcurrentBag <BfcServerInfo> ();
				// The own machine name is dropped and "localhost" is added, so the local computer
				// is probed once, under the name localhost.
				var task = Task.Factory.StartNew
				(() =>
						BfcNetworkBrowser.GetNetworkComputers ()
						.Where (i => i != Environment.MachineName && !terminate)
						.Union (new[] {"localhost"})
						.Distinct ()
						.ToArray ()
				)
				.ContinueWith (r =>
				{
					if (terminate)
						return;

					Logger.Debug ("Found computers ({0}): {1}", r.Result.Length, r.Result.JoinStrings(","));

					// The count starts at the number of hosts and drops by one per probe that
					// completes, so the hosts done so far are the total minus the count.
					var count = r.Result.Length;
					Parallel.ForEach (r.Result, host =>
					{
						if (terminate)
							return;

						try
						{
							// Suppress and Restore are paired through try/finally, so the wait
							// state is restored even when CheckServer throws.
							MessagingService.SuppressWaitForThread();

							Logger.Debug ("Check: {0}", host);

							int? DatabasesCount;
							var watcher = Stopwatch.StartNew ();
							if (CheckServer (host, out DatabasesCount))
							{
								if (!terminate)
								{
									// The local host is shown with the machine name, for example
									// "localhost (PC1)".
									var displayName = host.ToLower (Thread.CurrentThread.CurrentCulture) == "localhost"
									                  	? "{0} ({1})".FormatEx (host, Environment.MachineName)
									                  	: host;

									result.Add (new BfcServerInfo (host, displayName, DatabasesCount));
								}
							}
							Interlocked.Decrement (ref count);

							Logger.Debug ("Checked end ({3} ms): {0}/{1} -> {2}", r.Result.Length - count, r.Result.Length, host, watcher.ElapsedMilliseconds);
						}
						
						finally
						{
							MessagingService.RestoreWaitForThread();
						}
						
						if(! terminate)
						{
							// With 4 hosts and 1 finished, count1 is 1 and the progress is 1 * 100
							// / 4 = 25 percent.
							var count1 = r.Result.Length - count;
							MessagingService.UpdateWait(count1 * 100d / r.Result.Length, "WaitWhileSearchingComputersInNetwork2", count1, r.Result.Length, result.Count);
						}
					}
					);
				}
				);

				// The wait polls every 50 ms and calls DoEvents between polls, so the Stop button
				// stays responsive. A Stop press ends the loop without waiting for probes still
				// running.
				while (!task.Wait (50) && !terminate)
					Application.DoEvents ();

				Logger.Debug ("End: {0}", result.ToArray().Select(i  => i.ToString()).JoinStrings(", "));

				serverInfos.AddRange (result);
			}

			return serverInfos;
		}

		/// <summary>
		/// Returns true when the host answered as a server: either it returned its database list,
		/// or it raised a server-critical or newer-version error, in which case databasesCount is
		/// null. Returns false on a plain connection error or when no database list arrives. Other
		/// exceptions are logged and rethrown. Note the inverted flag: result means "not a server"
		/// and is negated on return.
		/// </summary>
		bool CheckServer (string host, out int? databasesCount)
		{
			var result = true;
			databasesCount = 0;

			var connection = Kernel.Get <IBfcConnection> (BfcClientConnectionExtensions.CreateNew (With.Parameters));
			try
			{
				try
				{
					BfdDatabases databases = null;
					
					connection.Connect (host, Configuration.ConnectionSettings ().Port, Configuration.ConnectionSettings ().ServerClassName);
					
					connection.WrapSendCommand (Guid.Empty, ctx => ctx.AddCommand (new BfdCommandGetDatabases (), r => databases = (BfdDatabases)r));
					
					if (databases != null)
					{
						result = false;
						// The system database is excluded, so a server holding only it reports 0.
						databasesCount = databases.Items.Count(i => i.Id != BfdDatabases.SystemDatabaseId);
					}
				}
				catch (Exception ex)
				{
					if (BfcConnectionSingletone.IsServerCriticalException (ex) || ex is Allalio.Dtl.AllalioServerGreaterVersionException)
					{
						databasesCount = null;
						result = false;
					}
					else if (BfcConnectionSingletone.IsConnectionException (ex))
					{
						result = true;
					}
					else
					{
						Logger.Debug (ex, "BfcServerAutoSearchService: host connection failed due to \r\n{0}", ex.Message);
						throw;
					}
				}
			}
			finally
			{
				// The connection is disconnected and released back to the kernel on every path,
				// including a rethrown exception.
				connection.DisconnectSafe ();
				Kernel.Release (connection);
			}

			return !result;
		}

		#region Nested

		/// <summary>
		/// Wraps NetServerEnum to list the computers visible in the local domain.
		/// </summary>
		internal sealed class BfcNetworkBrowser
		{
			#region Interop

			/// <summary>
			/// Mirrors the Win32 SERVER_INFO_100 layout, so the field order and types must not
			/// change.
			/// </summary>
			[StructLayout (LayoutKind.Sequential, CharSet = CharSet.Unicode)]
			public struct _SERVER_INFO_100
			{
				internal int sv100_platform_id;

				[MarshalAs (UnmanagedType.LPWStr)]
				internal string sv100_name;
			}

			[DllImport ("Netapi32", CharSet = CharSet.Auto, EntryPoint = "NetServerEnum", SetLastError = true)]
			[SuppressUnmanagedCodeSecurity]
			public static extern int NetServerEnum (string ServerNane, int dwLevel, ref IntPtr pBuf, int dwPrefMaxLen, out int dwEntriesRead, out int dwTotalEntries, int dwServerType, string domain, out int dwResumeHandle);

			[DllImport ("Netapi32", EntryPoint = "NetApiBufferFree", SetLastError = true)]
			[SuppressUnmanagedCodeSecurity]
			public static extern int NetApiBufferFree (IntPtr pBuf);

			#endregion

			public static IEnumerable <string> GetNetworkComputers ()
			{
				var computerNames = new List <string> ();

				const int SV_TYPE_WORKSTATION = 1;
				const int SV_TYPE_SERVER = 2;

				var servers = 0;
				var level = 0;
				var totalEntries = 0;
				var resumeHandle = 0;

				var pQueryBuf = IntPtr.Zero;
				var pBuf = IntPtr.Zero;

				var sizeOfServerInfo = Marshal.SizeOf (typeof (_SERVER_INFO_100));

				try
				{
					try
					{
						// Level 100 returns platform id and name. A null server name queries the
						// local computer and a null domain means the primary domain. A length of
						// -1 asks the API to allocate as much as needed. Both workstations and
						// servers are listed.
						var result = NetServerEnum (null, 100, ref pBuf, -1, out servers, out totalEntries, SV_TYPE_WORKSTATION | SV_TYPE_SERVER, null, out resumeHandle);

						if (result == 0)
						{
							for (var i = 0; i < totalEntries; i++)
							{
								// Entries lie back to back in the API buffer, so entry i starts i
								// structure sizes past the buffer start.
								pQueryBuf = new IntPtr (pBuf.ToInt64 () + i * sizeOfServerInfo);
								var infoItem = (_SERVER_INFO_100)Marshal.PtrToStructure (pQueryBuf, typeof (_SERVER_INFO_100));
								computerNames.Add (infoItem.sv100_name);
							}
						}
					}
					catch (ArgumentException)
					{
						return null;
					}
				}
				finally
				{
					// The buffer is freed in finally, so it is released even when the call fails
					// or an entry cannot be read.
					NetApiBufferFree (pBuf);
				}

				return computerNames;
			}
		}

		#endregion
	}
}
