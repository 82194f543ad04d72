// Stand-in for the maker's framework: durations (an amount with its unit), their display and editor modes, the
// date/time parts of time-event dates, and recurrence rules (for backup schedules).
using System;
using System.Globalization;

namespace Allalio.Components.Duration
{
	/// <summary>The unit of a duration amount.</summary>
	public enum AllalioDurationValueKind
	{
		Minute,
		Hour,
		Day,
		Week,
		Month
	}

	/// <summary>How a duration field is edited; None: the field is not a duration.</summary>
	public enum AllalioDurationEditorMode
	{
		None,
		Calendar,
		Working
	}

	/// <summary>How duration totals are shown.</summary>
	public enum AllalioDurationDisplaySummaryKind
	{
		PureHours,
		PureWorkingDays,
		PureWorkingWeeks,
		PureMonthHours
	}

	/// <summary>Which parts of a date a time event uses.</summary>
	[Flags]
	public enum AllalioTimeEventDateItemFlags
	{
		Clear = 0,
		Date = 1,
		Time = 2
	}

	/// <summary>An amount of time in a unit (e.g. 1 Day).</summary>
	[Serializable]
	public struct AllalioDuration : IEquatable<AllalioDuration>
	{
		private readonly double value;
		private readonly AllalioDurationValueKind kind;

		public AllalioDuration(double value, AllalioDurationValueKind kind)
		{
			this.value = value;
			this.kind = kind;
		}

		public double Value
		{
			get { return value; }
		}

		public AllalioDurationValueKind Kind
		{
			get { return kind; }
		}

		public bool Equals(AllalioDuration other)
		{
			return value.Equals(other.value) && kind == other.kind;
		}

		public override bool Equals(object obj)
		{
			return obj is AllalioDuration && Equals((AllalioDuration)obj);
		}

		public override int GetHashCode()
		{
			return value.GetHashCode() ^ (int)kind;
		}

		public static bool operator ==(AllalioDuration a, AllalioDuration b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(AllalioDuration a, AllalioDuration b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.CurrentCulture, "{0} {1}", value, kind);
		}
	}

	/// <summary>The duration settings of a database (implemented by the configuration).</summary>
	public interface ICfgDurationSettings
	{
	}

	/// <summary>The user's duration display options (implemented by the configuration).</summary>
	public interface ICfgDurationUserOptions
	{
	}
}

namespace Allalio.Components.Controls
{
	/// <summary>How often a recurrence repeats.</summary>
	public enum AllalioRecurrenceKind
	{
		Daily,
		Weekly,
		Monthly
	}

	/// <summary>
	/// A repeating time: the first occurrence (start and end), the repeat unit and interval, and the number of
	/// occurrences (0: no limit). The default value is the null recurrence.
	/// </summary>
	[Serializable]
	public struct AllalioRecurrenceInfo : IEquatable<AllalioRecurrenceInfo>
	{
		private readonly DateTime firstStart;
		private readonly DateTime firstEnd;
		private readonly AllalioRecurrenceKind kind;
		private readonly int interval;
		private readonly int ocurrenceCount;
		private readonly bool defined;

		public AllalioRecurrenceInfo(DateTime firstStart, DateTime firstEnd, AllalioRecurrenceKind kind, int interval, int ocurrenceCount)
		{
			this.firstStart = firstStart;
			this.firstEnd = firstEnd < firstStart ? firstStart : firstEnd;
			this.kind = kind;
			this.interval = Math.Max(1, interval);
			this.ocurrenceCount = Math.Max(0, ocurrenceCount);
			defined = true;
		}

		public bool IsNull
		{
			get { return !defined; }
		}

		public DateTime FirstStart
		{
			get { return firstStart; }
		}

		public DateTime FirstEnd
		{
			get { return firstEnd; }
		}

		public AllalioRecurrenceKind Kind
		{
			get { return kind; }
		}

		public int Interval
		{
			get { return interval; }
		}

		public int OcurrenceCount
		{
			get { return ocurrenceCount; }
		}

		/// <summary>The start of the n-th occurrence (0 = first).</summary>
		public DateTime OcurrenceStart(int n)
		{
			switch (kind)
			{
				case AllalioRecurrenceKind.Weekly: return firstStart.AddDays(7.0 * interval * n);
				case AllalioRecurrenceKind.Monthly: return firstStart.AddMonths(interval * n);
				default: return firstStart.AddDays((double)interval * n);
			}
		}

		/// <summary>The first occurrence start later than the time; DateTime.MaxValue when none is left (or for the null recurrence).</summary>
		public DateTime FindNextOcurrenceTimeAfter(DateTime time)
		{
			if (IsNull)
				return DateTime.MaxValue;
			int n = 0;
			if (time >= firstStart && kind != AllalioRecurrenceKind.Monthly)
			{
				double days = (time - firstStart).TotalDays / (kind == AllalioRecurrenceKind.Weekly ? 7.0 * interval : interval);
				n = Math.Max(0, (int)Math.Floor(days) - 1);
			}
			for (; ocurrenceCount == 0 || n < ocurrenceCount; n++)
			{
				var start = OcurrenceStart(n);
				if (start > time)
					return start;
				if (n > 1000000)
					break;
			}
			return DateTime.MaxValue;
		}

		public bool Equals(AllalioRecurrenceInfo other)
		{
			return defined == other.defined && firstStart == other.firstStart && firstEnd == other.firstEnd && kind == other.kind
				&& interval == other.interval && ocurrenceCount == other.ocurrenceCount;
		}

		public override bool Equals(object obj)
		{
			return obj is AllalioRecurrenceInfo && Equals((AllalioRecurrenceInfo)obj);
		}

		public override int GetHashCode()
		{
			return firstStart.GetHashCode() ^ ((int)kind << 3) ^ interval ^ (ocurrenceCount << 8);
		}

		public static bool operator ==(AllalioRecurrenceInfo a, AllalioRecurrenceInfo b)
		{
			return a.Equals(b);
		}

		public static bool operator !=(AllalioRecurrenceInfo a, AllalioRecurrenceInfo b)
		{
			return !a.Equals(b);
		}

		public override string ToString()
		{
			if (IsNull)
				return string.Empty;
			return string.Format(CultureInfo.CurrentCulture, "{0} every {1} from {2:g}{3}", kind, interval, firstStart,
				ocurrenceCount > 0 ? string.Format(CultureInfo.CurrentCulture, ", {0} times", ocurrenceCount) : string.Empty);
		}
	}
}

namespace Allalio.Components.Controls.RtfEditor
{
	/// <summary>How the commands of a command group are sent.</summary>
	public enum AllalioCommandGroupMode
	{
		/// <summary>Each command separately.</summary>
		Separate,
		/// <summary>All commands of the group wrapped into one packet.</summary>
		WrapPacket
	}
}
