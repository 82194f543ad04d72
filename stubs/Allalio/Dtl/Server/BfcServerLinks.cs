// Stand-in for the maker's application server: the links of an entity (its own and those other entities made to it) as its links column reads them.
using System;
using System.Linq;
using System.Xml.Linq;
using Allalio.Bf.Configuration;
using Allalio.Bf.Server.EntityManager.Configuration;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>The linked entities' links changed: their records get a new Stamp, so lists reading changed rows read them again.</summary>
		static void TouchLinked(XElement content, params Guid[] entityIds)
		{
			foreach (var record in entityIds.SelectMany(id => EntityRecords(content, id)))
				record.SetAttributeValue("Stamp", DateTimeOffset.Now.ToString("o", System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>The links of the record's entity: the ones it made (Default) and the ones made to it (Related), a web address by its text.</summary>
		static BfdEntityLinkItem[] LinkItems(XElement content, XElement record)
		{
			var id = (Guid)record.Attribute("EntityId");
			return Records(content).Where(r => (string)r.Attribute("Entity") == "EntityLink").Select(link =>
			{
				var hyperLink = Value(link, "LinkValue") as string;
				var own = Equals(Value(link, "Entity"), id);
				if (own && !string.IsNullOrEmpty(hyperLink)) return new BfdEntityLinkItem(hyperLink, hyperLink);
				var other = own ? Value(link, "LinkedEntity") : Equals(Value(link, "LinkedEntity"), id) ? Value(link, "Entity") : null;
				var target = other == null ? null : EntityRecords(content, (Guid)other).FirstOrDefault();
				return target == null ? null : new BfdEntityLinkItem((string)target.Attribute("Entity"), (Guid)other, Value(target, "Code") as string,
					Convert.ToString(Value(target, "EntityItemTitle")), own ? BfdEntityLinkSourceKind.Default : BfdEntityLinkSourceKind.Related);
			}).Where(i => i != null).ToArray();
		}
	}
}
