using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraScheduler;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class CalendarTests
	{
		private static int stage;
		private static object movedRow;
		private static readonly DateTime date = new DateTime(2026, 12, 1);
		private const BindingFlags Protected = BindingFlags.NonPublic | BindingFlags.Instance;

		private static SchedulerControl Scheduler(Form window)
		{
			return window == null ? null : ProgramDomain.AllControls(window).OfType<SchedulerControl>().FirstOrDefault();
		}

		/// <summary>A point on the line-th appointment of a day in the scheduler's month view.</summary>
		private static Point DayCell(SchedulerControl scheduler, DateTime day, int line)
		{
			var first = scheduler.ActiveView.GetVisibleIntervals().Start;
			var index = (int)(day - first).TotalDays;
			float w = scheduler.ClientSize.Width / 7f, h = scheduler.ClientSize.Height / (float)(scheduler.ActiveView.GetVisibleIntervals().Count / 7);
			return new Point((int)((index % 7) * w + w / 2), (int)((index / 7) * h + (scheduler.Font.Height + 4) * line + scheduler.Font.Height / 2 + 4));
		}

		/// <summary>The subject of the first appointment shown on the day ("-" for none).</summary>
		private static string Shown(SchedulerControl scheduler, DateTime day)
		{
			var appointment = scheduler.AppointmentAt(DayCell(scheduler, day, 1));
			return appointment == null ? "-" : appointment.Subject;
		}

		// CC22: Views opens the Task calendar, which shows TSK1 on its date; dragged onto another day it keeps the new
		// date after Reload View.
		[Fact]
		public void TheCalendarShowsTasksOnTheirDatesAndAMovedTaskKeepsItsNewDate()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var scheduler = Scheduler(window);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && DetailViewTests.Grid() != null && ProgramDomain.Item(window, "Task (Calendar)") != null)
					{
						window.BeginInvoke((Action)ProgramDomain.Item(window, "Task (Calendar)").PerformClick);
						stage = 2;
					}
					else if (stage == 2 && window.Text == "Task (Calendar)" && scheduler != null)
					{
						// the user pages to the Task's month
						scheduler.Start = date;
						scheduler.Refresh();
						stage = 3;
					}
					else if (stage == 3 && Shown(scheduler, date) != "-")
					{
						ProgramDomain.Record("shown", Shown(scheduler, date) + " / " + Shown(scheduler, date.AddDays(2)));
						// the view's toolbar leaves what the window's menus and the tray's menu hold to them: Exit is in the window's menu only
						ProgramDomain.Record("exits", ProgramDomain.AllControls(window).OfType<ToolStrip>().Where(i => !(i is MenuStrip) && !(i is StatusStrip)).Sum(i => i.Items.Cast<ToolStripItem>().Count(t => t.Text == "Exit")));
						var from = DayCell(scheduler, date, 1);
						var to = DayCell(scheduler, date.AddDays(2), 1);
						movedRow = scheduler.AppointmentAt(from).SourceObject;
						typeof(Control).GetMethod("OnMouseDown", Protected).Invoke(scheduler, new object[] { new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0) });
						typeof(Control).GetMethod("OnMouseUp", Protected).Invoke(scheduler, new object[] { new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0) });
						stage = 4;
					}
					else if (stage == 4 && ProgramDomain.Click(window, "Reload View"))
						stage = 5;
					// the rows read again from the server
					else if (stage == 5 && scheduler.Storage.Appointments.Items.All(i => i.SourceObject != movedRow))
					{
						scheduler.Refresh();
						ProgramDomain.Record("moved", Shown(scheduler, date) + " / " + Shown(scheduler, date.AddDays(2)));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Prepare the report / -", program.Recorded<string>("shown"));
				Assert.Equal(0, program.Recorded<int>("exits"));
				Assert.Equal("- / Prepare the report", program.Recorded<string>("moved"));
			}
		}

		/// <summary>Months from one date to another.</summary>
		private static int Months(DateTime from, DateTime to)
		{
			return to.Year * 12 + to.Month - from.Year * 12 - from.Month;
		}

		// CC22: the calendar's actions: Next and Back page by the active view's period, ZoomIn and ZoomOut show less or more,
		// CalendarView offers the scheduler's views and switches to the chosen one, Today comes back to today; the actions on
		// resources and a date navigator, which the calendar has none of, are unavailable.
		[Fact]
		public void TheCalendarActionsPageZoomAndSwitchItsView()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var scheduler = Scheduler(window);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && DetailViewTests.Grid() != null && ProgramDomain.Item(window, "Task (Calendar)") != null)
					{
						window.BeginInvoke((Action)ProgramDomain.Item(window, "Task (Calendar)").PerformClick);
						stage = 2;
					}
					// the action states follow the program's timer: ZoomOut is off once they are shown
					else if (stage == 2 && window.Text == "Task (Calendar)" && scheduler != null && ProgramDomain.Item(window, "ZoomIn") != null && ProgramDomain.Item(window, "ZoomOut") == null)
					{
						ProgramDomain.Record("unavailable", string.Join(", ", new[] { "ZoomOut", "GroupType", "Resources", "DateNavigatorPosition" }.Where(i => ProgramDomain.Item(window, i) == null)));
						var shown = scheduler.Start;
						ProgramDomain.Click(window, "Next");
						var next = Months(shown, scheduler.Start);
						ProgramDomain.Click(window, "Back");
						ProgramDomain.Record("paged", scheduler.ActiveViewType + " " + next + " " + Months(shown, scheduler.Start));
						ProgramDomain.Click(window, "ZoomIn");
						stage = 3;
					}
					else if (stage == 3 && ProgramDomain.Item(window, "ZoomOut") != null)
					{
						var shown = scheduler.Start;
						ProgramDomain.Click(window, "Next");
						ProgramDomain.Record("zoomedIn", scheduler.ActiveViewType + " " + (scheduler.Start - shown).TotalDays);
						ProgramDomain.Click(window, "ZoomOut");
						// the choice lists its items when it opens
						var choice = (ToolStripDropDownItem)ProgramDomain.Item(window, "CalendarView");
						choice.ShowDropDown();
						choice.HideDropDown();
						var views = choice.DropDownItems.Cast<ToolStripMenuItem>().ToArray();
						ProgramDomain.Record("views", string.Join(", ", views.Select(i => i.Text + (i.Checked ? "*" : ""))));
						views.First(i => i.Text == "Day").PerformClick();
						shown = scheduler.Start;
						ProgramDomain.Click(window, "Next");
						ProgramDomain.Record("day", scheduler.ActiveViewType + " " + (scheduler.Start - shown).TotalDays);
						ProgramDomain.Click(window, "Today");
						ProgramDomain.Record("today", scheduler.Start == DateTime.Today);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("ZoomOut, GroupType, Resources, DateNavigatorPosition", program.Recorded<string>("unavailable"));
				Assert.Equal("Month 1 0", program.Recorded<string>("paged"));
				Assert.Equal("Week 7", program.Recorded<string>("zoomedIn"));
				Assert.Equal("Day, WorkWeek, Week, Month*", program.Recorded<string>("views"));
				Assert.Equal("Day 1", program.Recorded<string>("day"));
				Assert.True(program.Recorded<bool>("today"));
			}
		}
	}
}
