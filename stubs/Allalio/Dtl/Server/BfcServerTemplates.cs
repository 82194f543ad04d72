// Stand-in for the maker's application server: entity templates (how many records each template holds).
using System;
using System.Linq;
using System.Xml.Linq;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>Sets the ItemsCount of every EntityTemplate record: the records whose Template field refers to it.</summary>
		static void CountTemplateItems(XElement content)
		{
			var records = Records(content).ToList();
			foreach (var template in records.Where(r => (string)r.Attribute("Entity") == "EntityTemplate"))
			{
				var id = (Guid)template.Attribute("Id");
				var count = records.Count(r => (string)r.Attribute("Entity") != "EntityTemplate" && Equals(Value(r, "Template"), id));
				if (!Equals(Value(template, "ItemsCount"), count)) SetValue(template, "ItemsCount", count);
			}
		}
	}
}
