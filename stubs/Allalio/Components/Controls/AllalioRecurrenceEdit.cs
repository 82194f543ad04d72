// Stand-in for the maker's framework: the editor of a repeating time (AllalioRecurrenceInfo) in a detail view: how often
// (none, daily, weekly, monthly), every how many, from when, how many times. Controllers set its initial values and whether
// the time of day is shown through control bindings (MvcControlBindingsConst.STR_RecurrenceEdit*).
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Allalio.Components.Controls
{
	public class AllalioRecurrenceEdit : BaseEdit
	{
		private ComboBox kind;
		private NumericUpDown interval, count;
		private DateTimePicker start;
		private bool showTime;

		/// <summary>The first occurrence a new schedule starts with (and ends at).</summary>
		public DateTimeOffset InitStart { get; set; }
		public DateTimeOffset InitEnd { get; set; }
		public bool InitAllDay { get; set; }
		/// <summary>The number of occurrences a new schedule has (a negative count: no limit).</summary>
		public int? InitCount { get; set; }

		/// <summary>Whether the start shows (and edits) the time of day.</summary>
		public bool ShowTime
		{
			get { return showTime; }
			set { showTime = value; if (start != null) start.Format = value ? DateTimePickerFormat.Custom : DateTimePickerFormat.Short; }
		}

		protected override Size DefaultSize { get { return new Size(420, 26); } }

		protected override Control CreateInnerControl()
		{
			var panel = new FlowLayoutPanel { WrapContents = false, Height = 26 };
			kind = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 80, Name = "Kind" };
			kind.Items.Add(string.Empty);
			foreach (var value in Enum.GetValues(typeof(AllalioRecurrenceKind)))
				kind.Items.Add(value);
			interval = new SpinEdit.NumberBox { Minimum = 1, Maximum = 1000, Width = 45, Name = "Interval" };
			start = new DateTimePicker { Format = DateTimePickerFormat.Short, CustomFormat = "g", Width = 120, Name = "Start" };
			count = new SpinEdit.NumberBox { Minimum = 0, Maximum = 100000, Width = 55, Name = "Count" };
			panel.Controls.Add(kind);
			panel.Controls.Add(new Label { Text = "every", AutoSize = true, Margin = new Padding(3, 6, 0, 0) });
			panel.Controls.Add(interval);
			panel.Controls.Add(new Label { Text = "from", AutoSize = true, Margin = new Padding(3, 6, 0, 0) });
			panel.Controls.Add(start);
			panel.Controls.Add(new Label { Text = "times", AutoSize = true, Margin = new Padding(3, 6, 0, 0) });
			panel.Controls.Add(count);
			kind.SelectedIndexChanged += (o, e) => OnUserChange(true);
			interval.ValueChanged += (o, e) => OnUserChange(false);
			start.ValueChanged += (o, e) => OnUserChange(false);
			count.ValueChanged += (o, e) => OnUserChange(false);
			return panel;
		}

		/// <summary>The schedule the parts show; a kind chosen for an empty schedule starts at the initial values.</summary>
		private void OnUserChange(bool kindChanged)
		{
			if (IsShowingValue)
				return;
			if (kind.SelectedIndex <= 0)
			{
				OnUserValue(new AllalioRecurrenceInfo());
				return;
			}
			var current = EditValue is AllalioRecurrenceInfo ? (AllalioRecurrenceInfo)EditValue : new AllalioRecurrenceInfo();
			DateTime first = start.Value, end = start.Value + (current.IsNull ? InitEnd - InitStart : current.FirstEnd - current.FirstStart);
			int times = (int)count.Value;
			if (kindChanged && current.IsNull)
			{
				first = InitStart.DateTime;
				end = InitEnd.DateTime;
				times = Math.Max(0, InitCount ?? 0);
			}
			if (!showTime && !(kindChanged && current.IsNull))
			{
				end = end - first.TimeOfDay;
				first = first.Date;
			}
			OnUserValue(new AllalioRecurrenceInfo(first, end, (AllalioRecurrenceKind)kind.SelectedItem, (int)interval.Value, times));
		}

		protected override void ShowValue(object value)
		{
			if (kind == null)
				return;
			var info = value is AllalioRecurrenceInfo ? (AllalioRecurrenceInfo)value : new AllalioRecurrenceInfo();
			kind.SelectedIndex = info.IsNull ? 0 : kind.Items.IndexOf(info.Kind);
			interval.Value = info.IsNull ? 1 : Math.Min(interval.Maximum, info.Interval);
			var first = info.IsNull ? InitStart.DateTime : info.FirstStart;
			if (first >= start.MinDate && first <= start.MaxDate)
				start.Value = first;
			count.Value = info.IsNull ? 0 : Math.Min(count.Maximum, info.OcurrenceCount);
			interval.Enabled = start.Enabled = count.Enabled = !info.IsNull && !Properties.ReadOnly;
			kind.Enabled = !Properties.ReadOnly;
		}

		protected override void OnPropertiesChanged()
		{
			base.OnPropertiesChanged();
			UpdateInnerControl();
		}

		public override string Text
		{
			get { return Convert.ToString(EditValue); }
			set { }
		}
	}
}
