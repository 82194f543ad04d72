// Stand-in for the maker's application server: the delivery methods of the subscriptions (pop-up, e-mail), stored and read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Allalio.Bf.Configuration.Notifications;
using Allalio.Bf.Dtl.Data;
using Allalio.Bf.Dtl.Expressions.MemberInfo;
using Allalio.Components.Data;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		const string DeliveryMethodEntity = "SubscriptionDeliveryMethod";

		/// <summary>A subscription's delivery methods are records of its entity (EntityId), one per kind; the update replaces them.</summary>
		void UpdateDeliveryMethods(XElement content, BfdCommandSubscriptionDeliveryMethodsUpdate update)
		{
			DeliveryMethodRecords(content, update.SubscriptionEntityId).Remove();
			foreach (var item in update.Items) AddDeliveryMethod(content, update.SubscriptionEntityId, item);
		}

		/// <summary>Reads the delivery methods (IDBfSubsciptionDeliveryMethod); a subscription without them gets one per kind first
		/// (off, until the user turns them on). Kinds and text formats are answered as enum values.</summary>
		BfdSelectQueryResult SelectDeliveryMethods(XElement content, BfdSelectQuery query)
		{
			foreach (var subscription in Records(content).Where(r => (string)r.Attribute("Entity") == "Subscription").Select(r => (Guid)r.Attribute("EntityId")).ToList())
				if (!DeliveryMethodRecords(content, subscription).Any())
					foreach (BfDeliveryMethodKind kind in Enum.GetValues(typeof(BfDeliveryMethodKind)))
						AddDeliveryMethod(content, subscription, new BfdDeliveryMethodItem { Kind = kind });
			var result = Select(content, DeliveryMethodEntity, query.Columns.ToArray(), CombineCriteria(query.TableName, query.Criteria, query.Filters), null, false, 0, -1);
			foreach (var row in result.Table)
				for (var i = 0; i < result.Table.Columns.Count; i++)
					if (row[i] is Enum) row[i] = ((Enum)row[i]).ToEnumValue();
			return result;
		}

		static IEnumerable<XElement> DeliveryMethodRecords(XElement content, Guid subscriptionEntityId)
		{
			return EntityRecords(content, subscriptionEntityId).Where(r => (string)r.Attribute("Entity") == DeliveryMethodEntity);
		}

		void AddDeliveryMethod(XElement content, Guid subscriptionEntityId, BfdDeliveryMethodItem item)
		{
			var record = NewRecord(content, DeliveryMethodEntity, subscriptionEntityId, Guid.NewGuid());
			SetValue(record, "DeliveryMethodKind", item.Kind);
			SetValue(record, "DeliveryMethodActive", item.DeliveryMethodActive);
			SetValue(record, "TextFormat", item.TextFormat);
			SetValue(record, "Subject", item.Subject);
			SetValue(record, "Body", item.Body);
		}
	}
}
