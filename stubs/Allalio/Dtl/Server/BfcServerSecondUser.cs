// Stand-in for the maker's application server: programs on one data folder (a second start with /multiple) take turns at its database files.
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		int turns;
		string written;

		/// <summary>
		/// Runs a command while no other program on the same data folder runs one: each reads a database's content file,
		/// changes it and writes it back, so the next command of the other program reads this one's changes (and a read
		/// never meets a half-written file). server.xml, databases.xml, users.xml and events.xml are read again first when
		/// another program has written them since this one last did.
		/// </summary>
		T OnSharedFolder<T>(Func<T> command)
		{
			lock (sync)
			using (var turn = new Mutex(false, "Allalio.ServerData." + Hash(null, DataFolder)))
			{
				try { turn.WaitOne(); }
				catch (AbandonedMutexException) { }
				try
				{
					if (turns++ == 0) { if (WriteTimes() != written) Load(); ReadSharedLocks(); }
					return command();
				}
				finally
				{
					if (--turns == 0) { WriteSharedLocks(); written = WriteTimes(); }
					turn.ReleaseMutex();
				}
			}
		}

		void OnSharedFolder(Action command)
		{
			OnSharedFolder<object>(() => { command(); return null; });
		}

		string WriteTimes()
		{
			return string.Join(" ", new[] { "server.xml", "databases.xml", "users.xml", "events.xml" }.Select(n => File.GetLastWriteTimeUtc(FilePath(n)).Ticks));
		}
	}
}
