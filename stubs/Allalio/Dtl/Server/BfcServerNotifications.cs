// Stand-in for the maker's application server: notifications of the users, made by their entity-changed subscriptions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Allalio.Bf.Client.Mvc;
using DevExpress.Data.Filtering;

namespace Allalio.Bf.Client.Connection
{
	/// <summary>A filter with the clauses of one change of an entity replaced by their values for it.</summary>
	sealed class ChangeClauses : Allalio.Components.Data.Filters.AllalioBaseCriteriaTransformationVisitor
	{
		readonly string kind;
		readonly ICollection<string> changed;

		public ChangeClauses(string kind, ICollection<string> changed)
		{
			this.kind = kind;
			this.changed = changed;
		}

		public override object Visit(OperandProperty theOperand)
		{
			return theOperand.PropertyName == Allalio.Components.Controls.FilterControl.CfgAdminExtensions.ActionKindFieldName ? new OperandValue(kind) : base.Visit(theOperand);
		}

		public override object Visit(FunctionOperator theOperator)
		{
			var name = theOperator.OperatorType == FunctionOperatorType.Custom ? Convert.ToString(((OperandValue)theOperator.Operands[0]).Value) : null;
			var field = theOperator.Operands.Count > 1 ? theOperator.Operands[1] as OperandProperty : null;
			if (field == null || (name != "Changed" && name != "ChangeTo")) return base.Visit(theOperator);
			var wasChanged = new BinaryOperator(new OperandValue(changed.Contains(field.PropertyName)), new OperandValue(true), BinaryOperatorType.Equal);
			return name == "Changed" ? (CriteriaOperator)wasChanged : CriteriaOperator.And(wasChanged, new BinaryOperator(new OperandProperty(field.PropertyName), Process(theOperator.Operands[2]), BinaryOperatorType.Equal));
		}
	}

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

		/// <summary>Marks the notifications of the user as read (or unread): the given ones, else all.</summary>
		void ChangeNotifications(XElement content, BfcAuthUserInfo user, bool isRead, Guid[] ids)
		{
			foreach (var record in Records(content).Where(r => IsOfTable(r, "NotificationRecord") && Equals(Value(r, "User"), user.UserId)
				&& (ids == null || ids.Contains((Guid)r.Attribute("Id")))))
				SetValue(record, "IsRead", isRead);
		}

		/// <summary>
		/// A saved change of an entity makes a notification for the user of each entity-changed subscription (a Subscription
		/// record) that names the entity and whose filter, if any, the changed entity matches; the filter's clauses of the change
		/// ([ActionKind], Changed([field]), ChangeTo([field], value)) are those of this change.
		/// </summary>
		void NotifySubscribers(XElement content, BfcAuthUserInfo user, Guid entityId, Dictionary<string, string> changes, Allalio.Bf.Dtl.BfdHystoryActionKind kind)
		{
			var record = EntityRecords(content, entityId).FirstOrDefault();
			if (record == null || changes.Count == 0) return;
			var entityName = (string)record.Attribute("Entity");
			foreach (var subscription in Records(content).Where(r => (string)r.Attribute("Entity") == "Subscription").ToList())
			{
				if (IsTimeEvent(subscription) || !string.Equals(Convert.ToString(Value(subscription, "EntityInfo")), entityName, StringComparison.OrdinalIgnoreCase)) continue;
				var filter = Convert.ToString(Value(subscription, "Filter"));
				if (!string.IsNullOrEmpty(filter) && Select(content, entityName, new object[] { "Id" }, new ChangeClauses(kind.ToString(), changes.Keys).Process(CriteriaOperator.Parse(filter)), null, false, 0, -1).Table
					.Cast<Allalio.Components.Data.AllalioDataRow>().All(r => !Equals(r[0], entityId))) continue;
				var code = Convert.ToString(Value(record, "Code"));
				AddNotification(content, (Guid)Value(subscription, "User"), Convert.ToString(Value(subscription, "Kind")),
					string.Format("{0} {1} changed by {2}: {3}", entityName, code, user.UserDisplayName ?? user.UserName, string.Join(", ", changes.Keys)), code);
			}
		}
	}
}
