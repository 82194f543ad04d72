// Stand-in for the maker's framework: merging a result table of the server into a bound list of data objects.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Allalio.Components.DataObject;

namespace Allalio.Components.Data
{
	public static class AllalioBindingListMergeExtensions
	{
		/// <summary>
		/// Merges the rows into the list, matching them to items by the id property: an item whose stamp differs from the
		/// row's (or that has no stamp column) takes the row's values, a row with a new id becomes a new item (AddNew).
		/// Outside the lite mode the table holds every row, so items whose id is not in it are removed and the others take
		/// the table's order, unless notClearDataSource. Returns the newest stamp of the rows (DateTimeOffset.MinValue when
		/// there is none).
		/// </summary>
		public static DateTimeOffset MergeFromDataTable(this IBindingList dataSource, AllalioDataTable table, string idPropertyName,
			string stampPropertyName, bool liteRefreshingMode, bool notClearDataSource)
		{
			if (dataSource == null) throw new ArgumentNullException("dataSource");
			var newest = DateTimeOffset.MinValue;
			if (table == null) return newest;
			// a binding list tells its viewers once, at the end
			var binding = dataSource as BindingList<object>;
			if (binding == null || !binding.RaiseListChangedEvents) return Merge(dataSource, table, idPropertyName, stampPropertyName, liteRefreshingMode, notClearDataSource);
			binding.RaiseListChangedEvents = false;
			try { return Merge(dataSource, table, idPropertyName, stampPropertyName, liteRefreshingMode, notClearDataSource); }
			finally
			{
				binding.RaiseListChangedEvents = true;
				binding.ResetBindings();
			}
		}

		static DateTimeOffset Merge(IBindingList dataSource, AllalioDataTable table, string idPropertyName, string stampPropertyName, bool liteRefreshingMode, bool notClearDataSource)
		{
			var newest = DateTimeOffset.MinValue;
			var columns = table.Columns.Select(c => c.Name).ToArray();
			int idIndex = table.Columns.IndexOf(idPropertyName), stampIndex = table.Columns.IndexOf(stampPropertyName);
			var items = new Dictionary<object, object>();
			if (idIndex >= 0)
				foreach (var item in dataSource)
				{
					var id = GetValue(item, idPropertyName);
					if (id != null && !items.ContainsKey(id)) items.Add(id, item);
				}
			else if (!notClearDataSource)
				dataSource.Clear();
			var seen = new HashSet<object>();
			var order = new List<object>();
			foreach (var row in table)
			{
				if (stampIndex >= 0 && row[stampIndex] is DateTimeOffset && (DateTimeOffset)row[stampIndex] > newest)
					newest = (DateTimeOffset)row[stampIndex];
				var id = idIndex >= 0 ? row[idIndex] : null;
				if (id != null) seen.Add(id);
				object existing;
				if (id != null && items.TryGetValue(id, out existing))
				{
					if (stampIndex < 0 || !Equals(GetValue(existing, stampPropertyName), row[stampIndex]))
						Fill(existing, columns, row);
					order.Add(existing);
					continue;
				}
				var added = dataSource.AddNew();
				Fill(added, columns, row);
				var cancelAddNew = dataSource as ICancelAddNew;
				if (cancelAddNew != null) cancelAddNew.EndNew(dataSource.IndexOf(added));
				if (id != null) { items[id] = added; order.Add(added); }
			}
			if (!liteRefreshingMode && !notClearDataSource && idIndex >= 0)
			{
				for (int i = dataSource.Count - 1; i >= 0; i--)
				{
					var id = GetValue(dataSource[i], idPropertyName);
					if (id == null || !seen.Contains(id)) dataSource.RemoveAt(i);
				}
				// the rows a filter hid come back in their own places: the list takes the table's order
				for (int i = 0; i < order.Count && i < dataSource.Count; i++)
					if (!ReferenceEquals(dataSource[i], order[i]))
					{
						dataSource.Remove(order[i]);
						dataSource.Insert(i, order[i]);
					}
			}
			return newest;
		}

		private static object GetValue(object item, string propertyName)
		{
			var dataObject = item as AllalioBaseDataObject;
			if (dataObject != null) return dataObject.Get(propertyName, false);
			var property = TypeDescriptor.GetProperties(item)[propertyName];
			return property == null ? null : property.GetValue(item);
		}

		/// <summary>Copies the row's values into the item's same-named properties (as loaded values: not a modification).</summary>
		private static void Fill(object item, string[] columns, AllalioDataRow row)
		{
			var dataObject = item as AllalioBaseDataObject;
			if (dataObject != null)
			{
				dataObject.BeginInit();
				try
				{
					for (int i = 0; i < columns.Length; i++) dataObject.Set(columns[i], row[i] is DBNull ? null : row[i]);
				}
				finally
				{
					dataObject.EndInit();
				}
				dataObject.ResetModified();
				return;
			}
			var properties = TypeDescriptor.GetProperties(item);
			for (int i = 0; i < columns.Length; i++)
			{
				var property = properties[columns[i]];
				if (property != null && !property.IsReadOnly) property.SetValue(item, row[i] is DBNull ? null : row[i]);
			}
		}
	}
}
