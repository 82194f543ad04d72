/*
 * Immutable description of one found server: its host name, a display name that falls back to the
 * host when empty, and a database count that is null when unknown.
 */
using System;

namespace Allalio.Bf.Client.App.Wizard
{
	public class BfcServerInfo
	{
		public BfcServerInfo (string host, string hostDisplayName, int? hostDbCount)
		{
			Host = host;
			HostDbCount = hostDbCount;
			HostDisplayName = hostDisplayName.IsNullOrEmpty() ? Host : hostDisplayName;
		}

		public string Host
		{
			get;
			private set;
		}

		public string HostDisplayName
		{
			get;
			private set;
		}

		public int? HostDbCount
		{
			get;
			private set;
		}

		public static readonly BfcServerInfo Empty = new BfcServerInfo (String.Empty, String.Empty, 0);
		/// <summary>
		/// Host followed by the database count in parentheses, as written to the search's debug
		/// log.
		/// </summary>
		public override string ToString ()
		{
			return "{0}({1})".FormatEx(Host, HostDbCount);
		}
	}
}
