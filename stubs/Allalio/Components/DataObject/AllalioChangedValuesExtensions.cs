// Stand-in for the maker's framework: the changed values of a tracked object narrowed to the data fields of a view
// (the view's items that are not read-only), as sent to the server when saving.
using System.Collections.Generic;
using System.Linq;
using Allalio.Bf;
using Allalio.Bf.Configuration;
using Allalio.Components.DataObjectTracker;

namespace Allalio
{
	public static class AllalioChangedValuesExtensions
	{
		/// <summary>The changes of the view's writable items.</summary>
		public static Dictionary<string, object> OnlyDataChanges(this Dictionary<string, object> changes, ICfgTableView view)
		{
			return Filter(changes, view);
		}

		/// <summary>The object's changes limited to the view's writable items; null when there is no object.</summary>
		public static Dictionary<string, object> OnlyDataChangesSafe(this IAllalioChangedObjectItem item, ICfgView view)
		{
			return item == null ? null : Filter(new Dictionary<string, object>(item.ChangedValues), view);
		}

		private static Dictionary<string, object> Filter(Dictionary<string, object> changes, ICfgView view)
		{
			var names = new HashSet<string>();
			foreach (var viewItem in view.Items().Items())
				if (!viewItem.ReadOnly)
					names.Add(viewItem.Name);
			return changes.Where(i => names.Contains(i.Key)).ToDictionary(i => i.Key, i => i.Value);
		}
	}
}
