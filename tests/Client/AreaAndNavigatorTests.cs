/*
 * Drives the client application through four end-to-end scenarios of the Task list beside its
 * folder navigator and date navigator. Each test hands ProgramDomain.Run a callback that is called
 * again and again; the shared stage counter selects the branch to try, each branch waits for the
 * state it needs before acting, and returning true ends the run. Mouse and keyboard input is
 * raised by invoking Control's protected OnMouseClick, OnDragOver, OnDragDrop and OnKeyDown
 * through reflection, queued with BeginInvoke. Findings are stored with Record and checked by the
 * asserts after the run.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class AreaAndNavigatorTests
	{
		/// <summary>
		/// Step counter of whichever test is running; being static it carries over between tests,
		/// so every final branch sets it back to 0, the value each test's first branch matches.
		/// </summary>
		private static int stage;
		/// <summary>
		/// Reaches Control's protected event-raising methods, so clicks, keys and drags are
		/// simulated without real input.
		/// </summary>
		private const BindingFlags Protected = BindingFlags.NonPublic | BindingFlags.Instance;

		private static TreeList Navigator(Form window)
		{
			// The first TreeList that has nodes, so an empty tree is passed over; null until the
			// window exists, which lets the callbacks wait on tree != null.
			return window == null ? null : ProgramDomain.AllControls(window).OfType<TreeList>().FirstOrDefault(i => i.Nodes.Count > 0);
		}

		/// <summary>A point in the middle of the folder's node.</summary>
		private static System.Drawing.Point Middle(TreeList tree, string folder)
		{
			// Finds the node by the display text of its Name column; First throws when no node has
			// that name. Example: Bounds (10, 40, 100, 18) gives the client point (60, 49).
			var node = tree.AllNodes().First(i => i.GetDisplayText("Name") == folder);
			return new System.Drawing.Point(node.Bounds.X + node.Bounds.Width / 2, node.Bounds.Y + node.Bounds.Height / 2);
		}

		/// <summary>Clicks the folder's node (which focuses it) once the step has returned.</summary>
		private static void ClickFolder(TreeList tree, string folder)
		{
			// The point is computed before queuing. Calling OnMouseClick directly raises no
			// mouse-down, so the node under the point is focused by hand first.
			var point = Middle(ProgramDomain.Shown(tree), folder);
			// Queued on the tree's UI thread instead of run inside the step, so the effects are
			// seen by a later call of the callback.
			tree.BeginInvoke((Action)(() =>
			{
				tree.FocusedNode = tree.GetNodeAt(point) as TreeListNode;
				typeof(Control).GetMethod("OnMouseClick", Protected).Invoke(tree, new object[] { new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0) });
			}));
		}

		/// <summary>Drops what a drag of the grid's rows carries on the folder's node, as a drag with the mouse ends there.</summary>
		private static void DropOnFolder(DataGridView grid, TreeList tree, string folder)
		{
			// The drag payload comes from the grid's view, so the grid's parent must be the
			// template control; the row made current beforehand decides what is carried.
			var data = ((Allalio.Bf.Client.Mvc.Host.MvcGridViewBase)((Allalio.Bf.Client.Mvc.MvcTemplateControl)grid.Parent).Template.View).DragData();
			// DragEventArgs takes screen coordinates, while Middle and GetNodeAt work in the
			// tree's client coordinates.
			var point = tree.PointToScreen(Middle(tree, folder));
			// No mouse buttons or modifier keys are pressed (key state 0); Move and Copy are
			// allowed, and Effect starts at Move.
			var args = new DragEventArgs(data, 0, point.X, point.Y, DragDropEffects.Move | DragDropEffects.Copy, DragDropEffects.Move);
			tree.BeginInvoke((Action)(() =>
			{
				typeof(Control).GetMethod("OnDragOver", Protected).Invoke(tree, new object[] { args });
				// The drop follows only if the tree's DragOver handler leaves Effect at Move, so a
				// target the handler refuses gets no drop.
				if (args.Effect == DragDropEffects.Move)
					typeof(Control).GetMethod("OnDragDrop", Protected).Invoke(tree, new object[] { args });
			}));
		}

		// CC28: a Task dragged from the list onto a folder of the navigator gets that folder, also after Refresh.
		[Fact]
		public void ATaskDroppedOnAFolderGetsIt()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var tree = Navigator(window);
					// Stage 0 waits until the TrialTryIt button can be clicked.
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && grid.RowCount == 3 && tree != null)
					{
						// Making row 0's cell current in the current column selects TSK1 for the
						// drag.
						ProgramDomain.Shown(grid).CurrentCell = grid[grid.CurrentCell.ColumnIndex, 0];
						DropOnFolder(grid, tree, "Projects");
						stage = 2;
					}
					else if (stage == 2 && ProgramDomain.Column(grid, "Folder")[0] == "Projects")
					{
						// the system-locked TSK3 is refused with the server's message
						ProgramDomain.AnswerNextDialog("OK", form => { ProgramDomain.Record("refused", MainWindowTests.Texts(form)); stage = 4; });
						// The dialog answer is registered before the drop, and its callback moves
						// stage from 3 to 4; no branch matches 3, so the callback idles until the
						// refusal dialog has been answered.
						ProgramDomain.Shown(grid).CurrentCell = grid[grid.CurrentCell.ColumnIndex, 2];
						DropOnFolder(grid, tree, "Projects");
						stage = 3;
					}
					else if (stage == 4 && ProgramDomain.VisibleForms().Length == 1 && ProgramDomain.Click(window, "Refresh"))
						stage = 5;
					else if (stage == 5)
					{
						// Pairs each Code with its Folder after the Refresh; TSK3 refused has an
						// empty folder, hence its trailing space.
						ProgramDomain.Record("folders", string.Join(", ", ProgramDomain.Column(grid, "Code").Zip(ProgramDomain.Column(grid, "Folder"), (c, f) => c + " " + f)));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Contains("ObjectIsLockedBySystem", program.Recorded<string>("refused"));
				// TSK1 got Projects from the drop, TSK2 was already in Projects, and TSK3 kept no
				// folder after the reload.
				Assert.Equal("TSK1 Projects, TSK2 Projects, TSK3 ", program.Recorded<string>("folders"));
			}
		}

		/// <summary>Drops what a drag of the grid's rows carries on the day of the date navigator.</summary>
		private static void DropOnDay(DataGridView grid, DevExpress.XtraScheduler.DateNavigator calendar, DateTime day)
		{
			var data = ((Allalio.Bf.Client.Mvc.Host.MvcGridViewBase)((Allalio.Bf.Client.Mvc.MvcTemplateControl)grid.Parent).Template.View).DragData();
			// Probes the calendar every 2 pixels, row by row, and stops at the first point whose
			// hit is the cell of the wanted day; if that day is not shown, point stays Empty.
			var point = Point.Empty;
			for (var y = 0; y < calendar.Height && point.IsEmpty; y += 2)
				for (var x = 0; x < calendar.Width && point.IsEmpty; x += 2)
				{
					var hit = calendar.HitTest(x, y);
					if (hit.HitArea == MonthCalendar.HitArea.Date && hit.Time.Date == day) point = calendar.PointToScreen(new Point(x, y));
				}
			// Same drag and drop sequence as DropOnFolder, aimed at the day's screen point.
			var args = new DragEventArgs(data, 0, point.X, point.Y, DragDropEffects.Move | DragDropEffects.Copy, DragDropEffects.Move);
			calendar.BeginInvoke((Action)(() =>
			{
				typeof(Control).GetMethod("OnDragOver", Protected).Invoke(calendar, new object[] { args });
				if (args.Effect == DragDropEffects.Move)
					typeof(Control).GetMethod("OnDragDrop", Protected).Invoke(calendar, new object[] { args });
			}));
		}

		// CC28: a Task dragged from the list onto a day (drawn) of the date navigator gets that date; the days with Tasks are bold.
		[Fact]
		public void ATaskDroppedOnADayGetsThatDate()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					// Null until the main window exists, so stage 1 waits for it.
					var calendar = window == null ? null : ProgramDomain.AllControls(window).OfType<DevExpress.XtraScheduler.DateNavigator>().FirstOrDefault();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && grid.RowCount == 3 && calendar != null)
					{
						// the user pages to the Task's month
						calendar.SetDate(new DateTime(2026, 12, 1));
						// The bold dates are read only in the next step, once BoldedDates is no
						// longer empty after the paging.
						stage = 2;
					}
					else if (stage == 2 && calendar.BoldedDates.Length > 0)
					{
						ProgramDomain.Record("bold", string.Join(", ", calendar.BoldedDates.Select(i => i.ToString("yyyy-MM-dd"))));
						// the day the row is dropped on shows on the screen
						var day = Rectangle.Empty;
						// The union of every 2×2 probe that hits the day gives its cell: probes
						// from (10, 30) to (24, 42) give Rectangle(10, 30, 16, 14).
						for (var y = 0; y < calendar.Height; y += 2)
							for (var x = 0; x < calendar.Width; x += 2)
							{
								var hit = calendar.HitTest(x, y);
								if (hit.HitArea == MonthCalendar.HitArea.Date && hit.Time.Date == new DateTime(2026, 12, 3))
									day = day.IsEmpty ? new Rectangle(x, y, 2, 2) : Rectangle.Union(day, new Rectangle(x, y, 2, 2));
							}
						ProgramDomain.Record("drawn", ProgramDomain.Inked(calendar, day));
						// Row 1 (TSK2) is dropped on the day.
						ProgramDomain.Shown(grid).CurrentCell = grid[grid.CurrentCell.ColumnIndex, 1];
						DropOnDay(grid, calendar, new DateTime(2026, 12, 3));
						stage = 3;
					}
					else if (stage == 3 && ProgramDomain.Column(grid, "Date")[1] != "")
					{
						// Parsing the Date text and formatting it again keeps the check
						// independent of how the grid displays dates.
						ProgramDomain.Record("moved", ProgramDomain.Column(grid, "Code")[1] + " " + DateTime.Parse(ProgramDomain.Column(grid, "Date")[1]).ToString("yyyy-MM-dd"));
						// the system-locked TSK3 is refused as its edit is
						ProgramDomain.AnswerNextDialog("OK", form => { ProgramDomain.Record("refused", MainWindowTests.Texts(form)); stage = 5; });
						// As in the folder test, the dialog callback jumps stage from 4 to 5, so
						// stage 4 just waits for the refusal.
						ProgramDomain.Shown(grid).CurrentCell = grid[grid.CurrentCell.ColumnIndex, 2];
						DropOnDay(grid, calendar, new DateTime(2026, 12, 3));
						stage = 4;
					}
					else if (stage == 5 && ProgramDomain.VisibleForms().Length == 1 && ProgramDomain.Click(window, "Refresh"))
						stage = 6;
					else if (stage == 6)
					{
						// After the Refresh, TSK3's Date cell is still empty, hence the expected
						// "TSK3 ".
						ProgramDomain.Record("kept", ProgramDomain.Column(grid, "Code")[2] + " " + ProgramDomain.Column(grid, "Date")[2]);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("2026-12-01", program.Recorded<string>("bold"));
				Assert.True(program.Recorded<bool>("drawn"));
				Assert.Equal("TSK2 2026-12-03", program.Recorded<string>("moved"));
				Assert.Contains("ObjectIsLockedBySystem", program.Recorded<string>("refused"));
				Assert.Equal("TSK3 ", program.Recorded<string>("kept"));
			}
		}

		// CC27, CL10, CL13: the folder navigator beside the Task list: a click on a folder lists its Tasks only; a Task added
		// there gets that folder. After General > Alltime > Folder and back the navigator is new, as at the start, and the
		// list is not narrowed by the folder chosen before: Find Entity of TSK3 (Ctrl+Enter in the search results) finds it.
		[Fact]
		public void AFolderOfTheNavigatorFiltersTheTasksAndANewTaskGetsIt()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var tree = Navigator(window);
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && grid.RowCount == 3 && tree != null)
					{
						// A click on Projects should narrow the three rows to the one that stage 2
						// waits for.
						ClickFolder(tree, "Projects");
						stage = 2;
					}
					else if (stage == 2 && grid.RowCount == 1)
					{
						ProgramDomain.Record("filtered", string.Join(", ", ProgramDomain.Column(grid, "Code")));
						// Clicks the button part of the Add split button on the window's thread,
						// so the new-Task dialog opens after this step.
						window.BeginInvoke((Action)((ToolStripSplitButton)ProgramDomain.Item(window, "Add")).PerformButtonClick);
						stage = 3;
					}
					else if (stage == 3 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						// A filled Code editor shows that the new dialog is ready; its Folder
						// editor should already hold the navigator's folder.
						ProgramDomain.Record("new", DetailViewTests.Editor(dialog, "Folder").Text);
						dialog.Close();
						stage = 4;
					}
					else if (stage == 4 && DetailViewTests.DialogEnded && MainViewSwitchTests.ClickMenu(window, "General", "Alltime", "Folder"))
						stage = 5;
					else if (stage == 5 && window.Text.StartsWith("Folder") && grid != null && MainViewSwitchTests.ClickMenu(window, "General", "Alltime", "Task"))
						stage = 6;
					else if (stage == 6 && MainViewSwitchTests.ViewName(window) == "IDBfTask.Grid" && tree != null && grid != null)
					{
						// All three codes show that the folder chosen before no longer narrows the
						// list.
						ProgramDomain.Record("back", string.Join(", ", ProgramDomain.Column(grid, "Code")));
						stage = 7;
					}
					else if (stage == 7 && SearchAndOptionsTests.Search(window, "server"))
						stage = 8;
					else if (stage == 8 && window.Text.Contains("server") && grid.RowCount == 1)
					{
						// Ctrl+Enter on the single search result.
						ProgramDomain.OnRow(grid, 0, Keys.Control | Keys.Return);
						stage = 9;
					}
					else if (stage == 9 && grid != null && !window.Text.Contains("server") && grid.CurrentCell != null && ProgramDomain.Column(grid, "Code")[grid.CurrentCell.RowIndex] == "TSK3")
					{
						// A row count of 3 shows that TSK3 was found in the full list.
						ProgramDomain.Record("found", "TSK3 of " + grid.RowCount);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("TSK2", program.Recorded<string>("filtered"));
				Assert.Equal("Projects", program.Recorded<string>("new"));
				Assert.Equal("TSK1, TSK2, TSK3", program.Recorded<string>("back"));
				Assert.Equal("TSK3 of 3", program.Recorded<string>("found"));
			}
		}

		// CC29: with Projects chosen in the folder navigator, Enter on Meetings (reached by the arrow keys) opens that Folder,
		// whose Go To Related lists its Task (one dropped there before).
		[Fact]
		public void GoToRelatedListsTheFoldersTasksWhateverTheNavigatorShows()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var tree = Navigator(window);
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && grid.RowCount == 3 && tree != null)
					{
						// Drops TSK1 on Meetings first, so that Folder has a Task to list.
						ProgramDomain.Shown(grid).CurrentCell = grid[grid.CurrentCell.ColumnIndex, 0];
						DropOnFolder(grid, tree, "Meetings");
						stage = 2;
					}
					else if (stage == 2 && ProgramDomain.Column(grid, "Folder")[0] == "Meetings")
					{
						ClickFolder(tree, "Projects");
						stage = 3;
					}
					else if (stage == 3 && grid != null && grid.RowCount == 1)
					{
						// Focuses Meetings directly, then queues a KeyDown of Enter so the tree's
						// key handler opens the Folder.
						tree.FocusedNode = tree.AllNodes().First(i => i.GetDisplayText("Name") == "Meetings");
						tree.BeginInvoke((Action)(() => typeof(Control).GetMethod("OnKeyDown", Protected).Invoke(tree, new object[] { new KeyEventArgs(Keys.Return) })));
						stage = 4;
					}
					else if (stage == 4 && dialog != null && DetailViewTests.Editor(dialog, "Name").Text == "Meetings")
					{
						// Searches every tool strip of the dialog for a filled Go To Related menu;
						// returning false keeps stage 4 until its items have been added.
						var related = ProgramDomain.AllControls(dialog).OfType<ToolStrip>().SelectMany(i => ProgramDomain.Items(i.Items)).ToList().OfType<ToolStripDropDownItem>()
							.FirstOrDefault(i => i.Text == "Go To Related" && i.DropDownItems.Cast<ToolStripItem>().Any(j => j.Text.StartsWith("STR_")));
						if (related == null)
							return false;
						// Clicks the menu's first item.
						dialog.BeginInvoke((Action)related.DropDownItems[0].PerformClick);
						stage = 5;
					}
					else if (stage == 5 && grid != null && ProgramDomain.Column(grid, "Folder")[0] == "Meetings")
					{
						// Expected "TSK1 Meetings": the related list shows the Folder's Task,
						// although the navigator still has Projects chosen.
						ProgramDomain.Record("list", string.Join(", ", ProgramDomain.Column(grid, "Code").Zip(ProgramDomain.Column(grid, "Folder"), (c, f) => c + " " + f)));
						dialog.Close();
						stage = 6;
					}
					else if (stage == 6 && DetailViewTests.DialogEnded)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("TSK1 Meetings", program.Recorded<string>("list"));
			}
		}
	}
}
