/*
 * Drives the client through its dashboard and analytics views. Each test runs the app with a step
 * callback that moves a shared static stage counter on by at most one UI action per call, records
 * strings with ProgramDomain.Record, and returns true once it has closed the main window. The
 * assertions afterwards read those recordings, always checking first that no "error" was recorded.
 * The dashboard test runs the program twice, and the second ProgramDomain is built from the first
 * so that the restart finds the dashboard the first run created and renamed.
 */
using System;
using System.Linq;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class DashboardAndAnalyticsTests
	{
		/// <summary>
		/// Current stage of the running step. Every step sets it back to 0 before returning true,
		/// so the next Run, including the restart, starts from its first stage.
		/// </summary>
		private static int stage;

		// CC20: the application menu's CreateDashboard adds a dashboard and shows it in the main window with its one row;
		// EditDashboard renames it; at the next start it is shown again (the last view) and listed, and DeleteDashboard
		// removes it and shows the start view.
		[Fact]
		public void ADashboardIsCreatedRenamedKeptAndDeleted()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					// A branch fires only when its stage is current and its UI action succeeds. A
					// call that finds the screen not yet ready leaves the stage unchanged, and a
					// later call tries again.
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && DetailViewTests.Grid() != null && MainViewSwitchTests.ClickMenu(window, "ApplicationMenu", "CreateDashboard"))
						stage = 2;
					else if (stage == 2 && window.Text.StartsWith("Dashboard 1") && MainViewSwitchTests.ClickMenu(window, "General", "EditDashboard"))
					{
						// The main window's template holds the shown view. Casting it to the
						// detail view lets the step check that the new dashboard's data row is a
						// dashboard view, which is recorded as "Dashboard 1: True".
						var dashboard = (Allalio.Bf.Client.Mvc.Views.DetailView.IMvcDetailView)((Allalio.Bf.Client.Mvc.Host.MvcTemplate)window.TemplateControl.Template).View;
						ProgramDomain.Record("dashboard", window.Text + ": " + (dashboard.DataRow is Allalio.Bf.Configuration.Dashboard.IDBfDashboardView));
						// The answer is registered before the rename dialog opens: its first text
						// box is set to the new name and confirmed with OK. Stage 3 then waits for
						// the window title to follow.
						ProgramDomain.AnswerNextDialog("OK", form => ProgramDomain.Shown(ProgramDomain.AllControls(form).OfType<System.Windows.Forms.TextBox>().First()).Text = "Team board");
						stage = 3;
					}
					else if (stage == 3 && window.Text == "Team board")
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Dashboard 1: True", program.Recorded<string>("dashboard"));

				// Built from the first run, so the restart sees the dashboard saved there and is
				// expected to open it as the last view.
				using (var restart = new ProgramDomain(program))
				{
					restart.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
					{
						var window = MainWindowTests.MainWindow();
						if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
							stage = 1;
						else if (stage == 1 && window != null && window.Text == "Team board" && MainViewSwitchTests.ClickMenu(window, "General", "DeleteDashboard"))
						{
							// This is recorded before the delete confirmation is answered, so the
							// view list still ends with Team board.
							ProgramDomain.Record("kept", window.Text + ": " + MainViewSwitchTests.MenuItems(window, "General", "Alltime"));
							ProgramDomain.AnswerNextDialog("OK");
							stage = 2;
						}
						else if (stage == 2 && DetailViewTests.Grid() != null && window.Text != "Team board")
						{
							ProgramDomain.Record("deleted", window.Text + ": " + MainViewSwitchTests.MenuItems(window, "General", "Alltime"));
							window.Close();
							stage = 0;
							return true;
						}
						return false;
					});
					Assert.True(restart.Recorded<string>("error") == null, restart.Recorded<string>("error"));
					Assert.EndsWith("Work (Pivot) Work (Chart) Team board", restart.Recorded<string>("kept"));
					// The built-in views are listed alone, with Team board gone.
					Assert.Equal("Task: User Folder Folder (Tree) Task Task (ServerMode) Role Notification Subscription File Permission E-mail template Archivation rule Task (Calendar) Work (Pivot) Work (Chart)",
						restart.Recorded<string>("deleted"));
				}
			}
		}

		// CC21: the pivot grid of the Work registry (opened by its url) shows the hours the server summed per folder and day.
		[Fact]
		public void ThePivotShowsTheRegistrysSumsByDimension()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments.Concat(new[] { "/url:centriqs://viewentities/WorkPivot/" + Uri.EscapeDataString("[Hours] > 0") }).ToArray(), () =>
				{
					var window = MainWindowTests.MainWindow();
					// Only a pivot grid that already has rows counts, so the step waits until the
					// sums have been loaded.
					var pivot = window == null ? null : ProgramDomain.AllControls(window).OfType<DevExpress.XtraPivotGrid.PivotGridControl>().FirstOrDefault(i => i.RowCount > 0);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && pivot != null)
					{
						// Each row becomes its cells joined by spaces in invariant culture, and
						// rows are joined by "; ". An empty cell gives an empty string, which is
						// why the expected text ends "Reports 5 " with a trailing space.
						ProgramDomain.Record("pivot", window.Text + ": " + string.Join("; ", pivot.Rows.Cast<System.Windows.Forms.DataGridViewRow>().Select(r => string.Join(" ", r.Cells.Cast<System.Windows.Forms.DataGridViewCell>().Select(c => Convert.ToString(c.Value, System.Globalization.CultureInfo.InvariantCulture))))));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Work (Pivot): General 2 3.5; Reports 5 ", program.Recorded<string>("pivot"));
			}
		}

		// CC21: the analytics chart of the Work registry (opened by its url) draws the hours summed per folder.
		[Fact]
		public void TheChartShowsTheRegistrysSumsByDimension()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments.Concat(new[] { "/url:centriqs://viewentities/WorkChart/" + Uri.EscapeDataString("[Hours] > 0") }).ToArray(), () =>
				{
					var window = MainWindowTests.MainWindow();
					// A chart counts only once its data source is set.
					var chart = window == null ? null : ProgramDomain.AllControls(window).OfType<DevExpress.XtraCharts.ChartControl>().FirstOrDefault(i => i.DataSource != null);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && chart != null)
					{
						var series = chart.Series.Single();
						// The data source is read as a typed list. Its property descriptors,
						// looked up by the series' argument member and first value member, turn
						// each row into "argument value", for example "General 5.5".
						var columns = ((System.ComponentModel.ITypedList)chart.DataSource).GetItemProperties(null);
						var points = ((System.Collections.IEnumerable)chart.DataSource).Cast<object>().Select(r => columns[series.ArgumentDataMember].GetValue(r) + " "
							+ Convert.ToString(columns[series.ValueDataMembers[0]].GetValue(r), System.Globalization.CultureInfo.InvariantCulture));
						ProgramDomain.Record("chart", window.Text + ": " + series.Name + ": " + string.Join("; ", points));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				// General's 5.5 is the pivot's 2 and 3.5 summed over its days; Reports keeps its
				// single 5.
				Assert.Equal("Work (Chart): Hours: General 5.5; Reports 5", program.Recorded<string>("chart"));
			}
		}
	}
}
