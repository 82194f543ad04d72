// Stand-in for the maker's application server: copies of entity templates (a template's items, the copy a duplicate job is made under).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Allalio.Bf.Dtl;
using Allalio.Bf.Dtl.Data;
using Allalio.Components.Data;
using Allalio.Components.DataObject;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>The data of a template view by criteria over every entity item: the ids of the records the criteria selects (a
		/// template's items, whose Template refers to it); null when it selects none.</summary>
		BfdSelectQueryResult SelectTemplateItems(XElement content, object criteria)
		{
			var filter = CombineCriteria("EntityTemplate", criteria, null);
			var ids = Records(content).Select(r => (string)r.Attribute("Entity")).Distinct()
				.SelectMany(entity => Select(content, entity, new object[] { "EntityId" }, filter, null, false, 0, -1).Table.Select(i => i[0])).Distinct().ToList();
			if (ids.Count == 0) return null;
			var result = new AllalioDataTable(new[] { new AllalioColumnDescriptor("Id", typeof(Guid), false) });
			foreach (var id in ids) result.AddRow(new object[] { id });
			return new BfdSelectQueryResult(result);
		}

		/// <summary>A duplicate job's template that is no record yet is made as a copy of the template the job's records are held
		/// by (its name and entity), under the job's template id.</summary>
		void CopySourceTemplate(XElement content, BfcAuthUserInfo user, Guid[] ids, Allalio.Bf.Configuration.DuplicateEntity.BfDuplicateEntitiesJobData options)
		{
			if (options == null || options.TemplateId == Guid.Empty || FindRecord(content, options.TemplateId) != null) return;
			var source = ids.SelectMany(id => EntityRecords(content, id)).Select(r => Value(r, "Template")).OfType<Guid>()
				.Select(id => FindRecord(content, id)).FirstOrDefault(r => r != null && (string)r.Attribute("Entity") == "EntityTemplate");
			if (source == null) return;
			var copy = NewRecord(content, "EntityTemplate", options.TemplateId, options.TemplateId);
			foreach (var value in source.Elements("Value").Where(v => (string)v.Attribute("Name") != "ItemsCount" && (string)v.Attribute("Name") != "Code")) copy.Add(new XElement(value));
			// the copy has a code of its own
			if (Value(source, "Code") != null) SetValue(copy, "Code", NextCode(content, EntityConfig(content, "EntityTemplate"), "EntityTemplate"));
			AddHistory(content, user, options.TemplateId, BfdHystoryActionKind.Create, "Duplicate of " + (Guid)source.Attribute("Id"), new Dictionary<string, string>());
		}
	}
}
