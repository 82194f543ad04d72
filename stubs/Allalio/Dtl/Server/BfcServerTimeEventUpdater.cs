// Stand-in for the maker's application server: a subscription's data and a time event's offset kept, the saved data
// read back before a save, and the job that reprocesses a changed time-event subscription (TimeEventSubscriptionUpdater).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using Allalio.Bf.Configuration.Filter;
using Allalio.Bf.Dtl.Data;
using Allalio.Components.Duration;

namespace Allalio.Bf.Client.Connection
{
	internal sealed partial class BfcServerStandIn
	{
		/// <summary>True for the values kept as text of their own: a duration ("2 Day") and a subscription's data.</summary>
		static bool IsKeptAsOwnText(Type type)
		{
			return type == typeof(AllalioDuration) || typeof(IBfdSubscriptionData).IsAssignableFrom(type);
		}

		static string OwnText(object value)
		{
			if (value is AllalioDuration)
				return ((AllalioDuration)value).Value.ToString(CultureInfo.InvariantCulture) + " " + ((AllalioDuration)value).Kind;
			using (var stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, value);
				return Convert.ToBase64String(stream.ToArray());
			}
		}

		static object FromOwnText(string text, Type type)
		{
			if (type == typeof(AllalioDuration))
			{
				var parts = text.Split(' ');
				return new AllalioDuration(double.Parse(parts[0], CultureInfo.InvariantCulture), (AllalioDurationValueKind)Enum.Parse(typeof(AllalioDurationValueKind), parts[1]));
			}
			using (var stream = new MemoryStream(Convert.FromBase64String(text)))
				return new BinaryFormatter().Deserialize(stream);
		}

		/// <summary>When a time-event subscription's event comes for a date: the date moved by its Offset (before the date when
		/// negative), at the end of that day for the offset kind EndCurrentDayTime.</summary>
		static DateTime EventTime(XElement subscription, DateTime date)
		{
			var offset = Value(subscription, "Offset") as AllalioDuration? ?? default(AllalioDuration);
			var time = offset.Kind == AllalioDurationValueKind.Month ? date.AddMonths((int)offset.Value)
				: date.AddMinutes(offset.Value * (offset.Kind == AllalioDurationValueKind.Week ? 10080 : offset.Kind == AllalioDurationValueKind.Day ? 1440 : offset.Kind == AllalioDurationValueKind.Hour ? 60 : 1));
			return Equals(Value(subscription, "OffsetKind"), BfTimeEventOffsetKind.EndCurrentDayTime) ? time.Date.AddDays(1).AddTicks(-1) : time;
		}

		/// <summary>The records as saved, for a BfdQueryInfo query (the time-event form compares the data it saves with them): an
		/// entity being edited has the records it had before its edit.</summary>
		XElement SavedContent(XElement content)
		{
			var saved = new XElement(content);
			foreach (var copy in editCopies.Where(c => Records(saved).Any(r => (Guid)r.Attribute("EntityId") == c.Key)))
				ReplaceRecords(saved, copy.Key, copy.Value);
			return saved;
		}

		/// <summary>The job TimeEventSubscriptionUpdater: the subscription forgets the events it raised, so the entities whose
		/// time has come are notified again.</summary>
		static void ResetTimeEvents(XElement content, Guid subscriptionId)
		{
			foreach (var subscription in Records(content).Where(r => IsOfTable(r, "Subscription") && (Guid)r.Attribute("EntityId") == subscriptionId))
				SetValue(subscription, "Raised", null);
		}
	}
}
