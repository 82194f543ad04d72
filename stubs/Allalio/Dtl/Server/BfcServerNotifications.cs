// Stand-in for the maker's application server: notifications of the users, made by their entity-changed subscriptions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Allalio.Bf.Client.Mvc;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>The user whose command is being executed (a select of notifications reads only that user's).</summary>
		BfcAuthUserInfo commandUser;

		static bool IsNotificationTable(string tableName)
		{
			return NameCandidates(tableName ?? string.Empty).Contains("NotificationRecord", StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>The records a select reads: of the notifications only those of the user executing the command.</summary>
		List<XElement> OwnNotifications(List<XElement> records, string tableName)
		{
			if (!IsNotificationTable(tableName) || commandUser == null) return records;
			return records.Where(r => Equals(Value(r, "User"), commandUser.UserId)).ToList();
		}

		/// <summary>Marks all notifications of the user as read (or unread).</summary>
		void ChangeNotifications(XElement content, BfcAuthUserInfo user, bool isRead)
		{
			foreach (var record in Records(content).Where(r => IsOfTable(r, "NotificationRecord") && Equals(Value(r, "User"), user.UserId)))
				SetValue(record, "IsRead", isRead);
		}

		/// <summary>
		/// A saved change of an entity makes a notification for the user of each entity-changed subscription (a Subscription
		/// record) that names the entity and whose filter, if any, the changed entity matches.
		/// </summary>
		void NotifySubscribers(XElement content, BfcAuthUserInfo user, Guid entityId, Dictionary<string, string> changes)
		{
			var record = EntityRecords(content, entityId).FirstOrDefault();
			if (record == null || changes.Count == 0) return;
			var entityName = (string)record.Attribute("Entity");
			foreach (var subscription in Records(content).Where(r => (string)r.Attribute("Entity") == "Subscription").ToList())
			{
				if (IsTimeEvent(subscription) || !string.Equals(Convert.ToString(Value(subscription, "EntityInfo")), entityName, StringComparison.OrdinalIgnoreCase)) continue;
				var filter = Convert.ToString(Value(subscription, "Filter"));
				if (!string.IsNullOrEmpty(filter) && Select(content, entityName, new object[] { "Id" }, CriteriaOperator.Parse(filter), null, false, 0, -1).Table
					.Cast<Allalio.Components.Data.AllalioDataRow>().All(r => !Equals(r[0], entityId))) continue;
				var code = Convert.ToString(Value(record, "Code"));
				AddNotification(content, (Guid)Value(subscription, "User"), Convert.ToString(Value(subscription, "Kind")),
					string.Format("{0} {1} changed by {2}: {3}", entityName, code, user.UserDisplayName ?? user.UserName, string.Join(", ", changes.Keys)), code);
			}
		}
	}
}
