// Stand-in for the maker's application server: programs on one data folder (a second start with /multiple) take turns at its database files.
using System;
using System.Threading;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>
		/// Runs an entity command while no other program on the same data folder runs one: each reads a database's content
		/// file, changes it and writes it back, so the next command of the other program reads this one's changes (and a
		/// read never meets a half-written file).
		/// </summary>
		T OnSharedFolder<T>(Func<T> command)
		{
			using (var turn = new Mutex(false, "Allalio.ServerData." + Hash(null, DataFolder)))
			{
				try { turn.WaitOne(); }
				catch (AbandonedMutexException) { }
				try { return command(); }
				finally { turn.ReleaseMutex(); }
			}
		}
	}
}
