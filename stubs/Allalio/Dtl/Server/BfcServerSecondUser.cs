// Stand-in for the maker's application server: programs on one data folder (a second start with /multiple) take turns at its database files.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		int turns;
		string written;

		/// <summary>
		/// Runs a command while no other program on the same data folder runs one: each reads a database's content file,
		/// changes it and writes it back, so the next command of the other program reads this one's changes. Programs of one
		/// process take turns by a named mutex, processes by a lock on the file turn.lock (a named mutex is not shared between
		/// processes under Mono; the system frees the lock of a program that ends). server.xml, databases.xml, users.xml and
		/// events.xml are read again first when another program has written them since this one last did.
		/// </summary>
		T OnSharedFolder<T>(Func<T> command)
		{
			lock (sync)
			using (var turn = new Mutex(false, "Allalio.ServerData." + Hash(null, DataFolder)))
			{
				try { turn.WaitOne(); }
				catch (AbandonedMutexException) { }
				FileStream file = null;
				try
				{
					if (turns == 0) file = TakeTurn();
					if (turns++ == 0) { if (WriteTimes() != written) Load(); ReadSharedLocks(); }
					return command();
				}
				finally
				{
					if (--turns == 0) { WriteSharedLocks(); written = WriteTimes(); }
					if (file != null) file.Dispose();
					turn.ReleaseMutex();
				}
			}
		}

		FileStream TakeTurn()
		{
			Directory.CreateDirectory(DataFolder);
			for (var waited = 0; ; waited += 20)
			{
				var file = new FileStream(FilePath("turn.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
				try
				{
					file.Lock(0, 1);
					return file;
				}
				catch (IOException) when (waited < 60000)
				{
					file.Dispose();
					Thread.Sleep(20);
				}
			}
		}

		/// <summary>Writes a file of the data folder whole: the other programs read it either as it was or as it is now.</summary>
		void Save(XDocument document, string path)
		{
			var temporary = path + ".tmp";
			document.Save(temporary);
			if (File.Exists(path)) File.Replace(temporary, path, null);
			else File.Move(temporary, path);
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
