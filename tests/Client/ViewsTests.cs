/*
 * Checks how a task list's reference cells open the referenced folder. ClickLink imitates a mouse
 * click on a grid cell, and the two tests walk staged steps from it. The first follows the
 * folder's Go To Related item back to a list of its tasks. The second adds a task from the
 * folder's own detail view. Every stage waits on what the windows show, records texts, and returns
 * false until it is done; the last stage closes the window and resets stage.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class ViewsTests
	{
		private static int stage;
		/// <summary>
		/// These flags let reflection reach Control's protected instance handlers OnMouseMove and
		/// OnMouseClick.
		/// </summary>
		private const BindingFlags Protected = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>Moves the mouse onto the cell and clicks it, once the step has returned.</summary>
		private static void ClickLink(DataGridView grid, int row, string header)
		{
			// Only a visible column with that header text counts. First throws if there is none.
			var column = grid.Columns.Cast<DataGridViewColumn>().First(i => i.HeaderText == header && i.Visible).Index;
			// With cutOverflow false, the whole cell rectangle is used. For a cell at X 100, width
			// 80, Y 40, height 20, the click lands at (140, 50).
			var cell = ProgramDomain.Shown(grid).GetCellDisplayRectangle(column, row, false);
			var args = new MouseEventArgs(MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0);
			// Both calls are posted to the grid's thread, so they run after the step returns. The
			// move goes first, then a click at the same point, as a real pointer would do.
			grid.BeginInvoke((Action)(() =>
			{
				typeof(Control).GetMethod("OnMouseMove", Protected).Invoke(grid, new object[] { args });
				typeof(Control).GetMethod("OnMouseClick", Protected).Invoke(grid, new object[] { args });
			}));
		}

		// CC29: a click on a Task's folder cell opens the Folder; its Go To Related lists the Folder's Tasks.
		[Fact]
		public void AReferenceCellOpensTheFolderAndGoToRelatedListsItsTasks()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null)
					{
						ClickLink(grid, 0, "Folder");
						stage = 2;
					}
					else if (stage == 2 && dialog != null && DetailViewTests.Editor(dialog, "Name").Text != "")
					{
						ProgramDomain.Record("opened", dialog.Text.Split(' ')[0] + " " + DetailViewTests.Editor(dialog, "Name").Text);
						// the Folder's own Go To Related (its list of Tasks has one too)
						var related = ProgramDomain.AllControls(dialog).OfType<ToolStrip>().SelectMany(i => ProgramDomain.Items(i.Items)).ToList().OfType<ToolStripDropDownItem>()
							.FirstOrDefault(i => i.Text == "Go To Related" && i.DropDownItems.Cast<ToolStripItem>().Any(j => j.Text.StartsWith("STR_")));
						// The step stays at stage 2, so the search repeats on the next call until
						// the menu is filled.
						if (related == null)
							return false;
						ProgramDomain.Record("related", string.Join(", ", related.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text)));
						// The first related entry is posted, so its click runs after the step has
						// returned.
						dialog.BeginInvoke((Action)related.DropDownItems[0].PerformClick);
						stage = 3;
					}
					else if (stage == 3 && grid != null && grid.RowCount == 1)
					{
						ProgramDomain.Record("list", window.Text + " " + string.Join(", ", ProgramDomain.Column(grid, "Code")));
						dialog.Close();
						stage = 4;
					}
					else if (stage == 4 && DetailViewTests.DialogEnded)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Folder General", program.Recorded<string>("opened"));
				Assert.Equal("STR_ShowEntitiesByProperty Task, [Folder] = 'General'", program.Recorded<string>("related"));
				Assert.Equal("Task TSK1", program.Recorded<string>("list"));
			}
		}

		/// <summary>
		/// Remembers the folder's dialog, so later stages can tell the task's own dialog apart from
		/// it and notice when focus returns to it.
		/// </summary>
		private static Form folderDialog;

		// CC30: the Folder's detail view lists its Tasks; a Task added there gets the Folder.
		[Fact]
		public void AFoldersDetailViewListsItsTasksAndAddsOne()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					// The first grid inside whichever dialog is current. It is found again on
					// every call, so it always belongs to the dialog shown at that moment.
					var related = dialog == null ? null : ProgramDomain.AllControls(dialog).OfType<DataGridView>().FirstOrDefault();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null)
					{
						ClickLink(grid, 0, "Folder");
						stage = 2;
					}
					else if (stage == 2 && related != null && related.RowCount == 1)
					{
						ProgramDomain.Record("listed", dialog.Text.Split(' ')[0] + ": " + string.Join(", ", ProgramDomain.Column(related, "Code")));
						folderDialog = dialog;
						// PerformButtonClick presses the main part of the Add split button, not
						// its drop-down. The click is posted so it runs after the step returns.
						dialog.BeginInvoke((Action)((ToolStripSplitButton)ProgramDomain.Item(dialog, "Add")).PerformButtonClick);
						stage = 3;
					}
					else if (stage == 3 && dialog != folderDialog && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						// Recorded before anything is typed, so "General" shows that the folder
						// was filled in for the new task.
						ProgramDomain.Record("new", DetailViewTests.Editor(dialog, "Folder").Text);
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "File the report";
						ProgramDomain.ClickButton("OK");
						stage = 4;
					}
					else if (stage == 4 && dialog == folderDialog && related.RowCount == 2)
					{
						ProgramDomain.Record("added", string.Join(", ", ProgramDomain.Column(related, "Name")));
						dialog.Close();
						stage = 5;
					}
					else if (stage == 5 && DetailViewTests.DialogEnded)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Folder: TSK1", program.Recorded<string>("listed"));
				Assert.Equal("General", program.Recorded<string>("new"));
				Assert.Equal("Prepare the report, File the report", program.Recorded<string>("added"));
			}
		}
	}
}
