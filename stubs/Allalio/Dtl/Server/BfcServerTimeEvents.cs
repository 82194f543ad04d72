// Stand-in for the maker's application server: time-event subscriptions, a notification when an entity's date has come.
using System;
using System.Linq;
using System.Xml.Linq;
using Allalio.Bf.Client.Mvc;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		static bool IsTimeEvent(XElement subscription)
		{
			return Convert.ToString(Value(subscription, "Kind")) == "TimeEvent";
		}

		/// <summary>
		/// At a select of notifications: each time-event subscription (EntityInfo, DateItem the date field, Filter, Offset) makes one
		/// notification for its user per record whose date (moved by the offset) has come; the record and its date are kept in the subscription's
		/// Raised value, so each comes once (again only when the date is changed).
		/// </summary>
		void RaiseTimeEvents(XElement content, string tableName)
		{
			if (!IsNotificationTable(tableName)) return;
			foreach (var subscription in Records(content).Where(r => IsOfTable(r, "Subscription") && IsTimeEvent(r)).ToList())
			{
				var entityName = Convert.ToString(Value(subscription, "EntityInfo"));
				var dateItem = Convert.ToString(Value(subscription, "DateItem"));
				var filter = Convert.ToString(Value(subscription, "Filter"));
				var raised = Convert.ToString(Value(subscription, "Raised"));
				var matching = string.IsNullOrEmpty(filter) ? null : Select(content, entityName, new object[] { "Id" }, CriteriaOperator.Parse(filter), null, false, 0, -1).Table
					.Cast<Allalio.Components.Data.AllalioDataRow>().Select(r => r[0]).ToList();
				foreach (var record in Records(content).Where(r => IsOfTable(r, entityName)).ToList())
				{
					var value = Value(record, dateItem);
					var date = value == null ? (DateTime?)null : ToDateTime(value);
					var key = (string)record.Attribute("EntityId") + "@" + (date ?? DateTime.MinValue).Ticks;
					if (date == null || EventTime(subscription, date.Value) > DateTime.Now || raised.Contains(key) || (matching != null && !matching.Contains(Value(record, "Id")))) continue;
					raised = (raised + " " + key).Trim();
					SetValue(subscription, "Raised", raised);
					var code = Convert.ToString(Value(record, "Code"));
					AddNotification(content, (Guid)Value(subscription, "User"), "TimeEvent", string.Format("{0} {1}: {2} {3:g} has come", entityName, code, dateItem, EventTime(subscription, date.Value)), code);
				}
			}
		}

		/// <summary>Adds an unread notification for the user.</summary>
		static void AddNotification(XElement content, Guid user, string kind, string text, string code)
		{
			var notification = new XElement("Record", new XAttribute("Entity", "NotificationRecord"), new XAttribute("Id", Guid.NewGuid()));
			notification.SetAttributeValue("EntityId", notification.Attribute("Id").Value);
			SetValue(notification, "User", user);
			SetValue(notification, "EventKind", kind);
			SetValue(notification, "Text", text);
			SetValue(notification, "Url", string.IsNullOrEmpty(code) ? null : BfdUrlBuilder.ViewEntity(code));
			SetValue(notification, "IsRead", false);
			content.Element("Records").Add(notification);
		}
	}
}
