/*
 * Wraps a host history entry for a combo box. It is displayed as host:port, so host srv with port
 * 8080 shows as srv:8080.
 */
using Allalio.Bf.ServerManager.Configuration;

namespace Allalio.Bf.ServerManager.Forms
{
	public class BfcServerHistoryListItem
	{
		public BfcServerHistoryListItem(ICfgHostHistoryItem historyItem)
		{
			HistoryItem = historyItem;
		}

		public ICfgHostHistoryItem HistoryItem { get; set; }

		public override string ToString()
		{
			return string.Format( "{0}:{1}", HistoryItem.Host, HistoryItem.Port );
		}
	}
}
