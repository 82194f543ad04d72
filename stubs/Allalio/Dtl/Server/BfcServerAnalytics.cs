// Stand-in for the maker's application server: the analytics select of a storage registry (its records grouped by the
// queried dimensions, the date cut to the settings' scale, the measures summed), cut at the database's MaxResultsRecordsCount.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Allalio.Bf.Configuration.Views.PivotGridView;
using Allalio.Bf.Dtl.Data;
using Allalio.Components.Data;
using Allalio.Components.DataObject;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		BfdSelectQueryResult SelectStorageRegistry(XElement content, BfdCommandStorageRegistrySelectQuery query)
		{
			var registry = content.Elements("StorageRegistries").Elements("StorageRegistry").First(r => (string)r.Attribute("Name") == query.TableMetaName);
			var settings = query.Settings is BfdAnalyticsDataSettings && !((BfdAnalyticsDataSettings)query.Settings).IsNull ? (BfdAnalyticsDataSettings)query.Settings : BfdAnalyticsDataSettings.Default;
			var fields = registry.Elements("Field").ToList();
			var names = fields.Select(f => (string)f.Attribute("Name")).ToList();
			var kinds = fields.Select(f => (string)f.Attribute("Kind")).ToList();
			var types = fields.Select(f => Type.GetType((string)f.Attribute("Type"))).ToList();
			var records = new AllalioDataTable(names.Select((n, i) => new AllalioColumnDescriptor(n, types[i], false)).ToArray());
			foreach (var record in registry.Elements("Record"))
				records.AddRow(names.Select((n, i) => record.Attribute(n) == null ? null : Convert.ChangeType(record.Attribute(n).Value, types[i], CultureInfo.InvariantCulture)).ToArray());
			var evaluator = new DevExpress.Data.Filtering.ExpressionEvaluator(((ITypedList)records).GetItemProperties(null), query.Filter, false);
			var rows = records.Cast<AllalioDataRow>().Where(evaluator.Fit).ToList();
			// a field may read a registry field under another name
			var queried = query.Fields.Select(f => names.IndexOf(f.ValueDataRequest as string ?? f.Name)).ToList();
			Func<AllalioDataRow, int, object> value = (row, i) => kinds[i] == "Date" && row[i] != null ? ScaleDate((DateTime)row[i], settings.ScaleKind) : row[i];
			var dimensions = queried.Where(i => i >= 0 && kinds[i] != "Measure").ToList();
			var groups = rows.GroupBy(r => dimensions.Select(i => value(r, i)).ToArray(), new ArrayComparer()).ToList();
			var result = new AllalioDataTable(query.Fields.Select(f => new AllalioColumnDescriptor(f.Name, f.ValueType, false)).ToArray());
			var options = content.Element("Options");
			var max = options == null ? 0 : (int?)options.Attribute("MaxResultsRecordsCount") ?? 0;
			foreach (var group in max > 0 ? groups.Take(max) : groups)
				result.AddRow(queried.Select(i => i < 0 ? null : kinds[i] == "Measure" ? group.Sum(r => Convert.ToDecimal(r[i] ?? 0m)) : value(group.First(), i)).ToArray());
			return new BfdSelectQueryResult(result, max > 0 && groups.Count > max);
		}

		/// <summary>The first day of the scale's period the date is in (weeks start on Monday).</summary>
		static DateTime ScaleDate(DateTime date, BfdAnalyticsScaleKind scale)
		{
			switch (scale)
			{
				case BfdAnalyticsScaleKind.Week: return date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
				case BfdAnalyticsScaleKind.Month: return new DateTime(date.Year, date.Month, 1);
				case BfdAnalyticsScaleKind.Quarter: return new DateTime(date.Year, (date.Month - 1) / 3 * 3 + 1, 1);
				case BfdAnalyticsScaleKind.Year: return new DateTime(date.Year, 1, 1);
				default: return date.Date;
			}
		}
	}
}
