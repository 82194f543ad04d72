// Stand-in for the maker's framework: the usage monitor. It only records event packets as text files in its local
// folder; nothing is sent off this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Allalio.Components.UsageMonitor
{
	/// <summary>How an action was started (kept with the usage events of actions).</summary>
	public enum AllalioActionExecuteSource
	{
		Automatic,
		MouseClick,
		MouseDoubleClick,
		ShortKey
	}

	/// <summary>One usage event; its text is written to the packet file.</summary>
	public abstract class AllalioMonitorEvent
	{
		protected AllalioMonitorEvent()
		{
			Time = DateTime.Now;
		}

		public DateTime Time { get; private set; }

		public abstract string Describe();
	}

	/// <summary>The licence keys the session works with.</summary>
	public class AllalioMonitorEventSessionLicenseKeys : AllalioMonitorEvent
	{
		public string LicenseKeys { get; set; }

		public override string Describe()
		{
			return "SessionLicenseKeys: " + LicenseKeys;
		}
	}

	public class AllalioUsageMonitor
	{
		/// <summary>Base address of the statistics service (kept for the callers' address text; never contacted).</summary>
		public const string UrlAllalioStat = "http://stats.example";

		private static readonly AllalioUsageMonitor instance = new AllalioUsageMonitor();
		private readonly object sync = new object();
		private readonly List<string> pending = new List<string>();

		public static AllalioUsageMonitor Instance
		{
			get { return instance; }
		}

		private string PacketsFolder { get; set; }
		private string ServiceUrl { get; set; }
		private bool AllowDataSending { get; set; }
		private bool IsStarted { get; set; }

		/// <summary>Starts recording: events are kept until flushed into a packet file in the folder.</summary>
		public void Start(string packetsFolder, string serviceUrl, bool allowDataSending = true)
		{
			lock (sync)
			{
				PacketsFolder = packetsFolder;
				ServiceUrl = serviceUrl;
				AllowDataSending = allowDataSending;
				Directory.CreateDirectory(packetsFolder);
				IsStarted = true;
				pending.Add(Line("SessionStart", Environment.UserName + "@" + Environment.MachineName));
			}
		}

		/// <summary>Adds an event; with flush, the pending events are written at once.</summary>
		public void AddEvent(AllalioMonitorEvent monitorEvent, bool flush)
		{
			if (monitorEvent == null)
				return;
			lock (sync)
			{
				if (!IsStarted)
					return;
				pending.Add(Line(monitorEvent.GetType().Name, monitorEvent.Describe()));
				if (flush)
					Flush();
			}
		}

		/// <summary>Stops recording and writes the pending events into a packet file.</summary>
		public void Stop(bool waitForSending = true)
		{
			lock (sync)
			{
				if (!IsStarted)
					return;
				pending.Add(Line("SessionEnd", string.Empty));
				Flush();
				IsStarted = false;
			}
		}

		private static string Line(string kind, string text)
		{
			return string.Format(CultureInfo.InvariantCulture, "{0:o}\t{1}\t{2}", DateTime.Now, kind, text);
		}

		private void Flush()
		{
			if (pending.Count == 0)
				return;
			try
			{
				var file = Path.Combine(PacketsFolder, string.Format(CultureInfo.InvariantCulture, "packet_{0:yyyyMMdd_HHmmss_fff}_{1}.txt", DateTime.Now, Guid.NewGuid().ToString("N").Substring(0, 8)));
				File.WriteAllLines(file, pending.ToArray(), Encoding.UTF8);
				pending.Clear();
			}
			catch (IOException)
			{
				// The events stay pending and are written with the next flush.
			}
			catch (UnauthorizedAccessException)
			{
			}
		}
	}
}
