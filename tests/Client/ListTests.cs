using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class ListTests
	{
		private static int stage, firstPage;
		private static string active;
		private const BindingFlags Protected = BindingFlags.NonPublic | BindingFlags.Instance;

		internal static int ColumnIndex(DataGridView grid, string header)
		{
			return grid.Columns.Cast<DataGridViewColumn>().First(i => i.HeaderText == header && i.Visible).Index;
		}

		/// <summary>Clicks the cell once the step has returned.</summary>
		internal static void ClickCell(DataGridView grid, int row, string header)
		{
			ProgramDomain.Shown(grid).CurrentCell = grid[ColumnIndex(grid, header), row];
			// the cell is found where it is drawn when the click comes (a list read again lays its columns out again)
			ProgramDomain.Later(grid, () =>
			{
				var cell = grid.GetCellDisplayRectangle(ColumnIndex(grid, header), row, false);
				typeof(Control).GetMethod("OnMouseClick", Protected).Invoke(grid,
					new object[] { new MouseEventArgs(MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0) });
			});
		}

		/// <summary>Clicks the column's header (a sort: the mouse goes down and up, as a user's does) once the step has returned.</summary>
		internal static void ClickHeader(DataGridView grid, string header)
		{
			ProgramDomain.Later(ProgramDomain.Shown(grid), () =>
			{
				var column = grid.GetColumnDisplayRectangle(ColumnIndex(grid, header), false);
				foreach (var name in new[] { "OnMouseDown", "OnMouseUp", "OnMouseClick" })
					typeof(Control).GetMethod(name, Protected).Invoke(grid,
						new object[] { new MouseEventArgs(MouseButtons.Left, 1, column.X + column.Width / 2, grid.ColumnHeadersHeight / 2, 0) });
			});
		}

		/// <summary>Types the value into the cell and leaves it, once the step has returned.</summary>
		internal static void EditCell(DataGridView grid, int row, string header, string value)
		{
			grid.BeginInvoke((Action)(() =>
			{
				ProgramDomain.Shown(grid).CurrentCell = grid[ColumnIndex(grid, header), row];
				grid.BeginEdit(true);
				grid.EditingControl.Text = value;
				grid.EndEdit();
			}));
		}

		/// <summary>Presses the keys in the window (its shortcuts), once the step has returned.</summary>
		internal static void PressKeys(Form form, Keys keys)
		{
			form.BeginInvoke((Action)(() => typeof(Form).GetMethod("ProcessCmdKey", Protected).Invoke(form, new object[] { new Message(), keys })));
		}

		/// <summary>The text colour the grid gives the cell.</summary>
		private static Color ForeColor(DataGridView grid, int row, string header)
		{
			var args = new DataGridViewCellFormattingEventArgs(ColumnIndex(grid, header), row, grid[ColumnIndex(grid, header), row].Value, typeof(string), new DataGridViewCellStyle());
			typeof(DataGridView).GetMethod("OnCellFormatting", Protected).Invoke(grid, new object[] { args });
			return args.CellStyle.ForeColor;
		}

		/// <summary>Whether the cell's check box is drawn ticked (the mark's dark pixels in the box's middle).</summary>
		internal static bool DrawnTicked(DataGridView grid, int row, string header)
		{
			var cell = grid.GetCellDisplayRectangle(ColumnIndex(grid, header), row, false);
			using (var shot = new Bitmap(grid.Width, grid.Height))
			{
				grid.DrawToBitmap(shot, new Rectangle(Point.Empty, grid.Size));
				return Enumerable.Range(0, 25).Any(i => shot.GetPixel(cell.X + cell.Width / 2 + i % 5 - 2, cell.Y + cell.Height / 2 + i / 5 - 2).GetBrightness() < 0.2);
			}
		}

		// CC31: Create → Task opens a new Task ([EditMode_New], the next code); OK without its required name is refused,
		// with a name it saves the Task, which the list shows focused.
		[Fact]
		public void CreateMakesANewTask()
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
					else if (stage == 1 && grid != null && ProgramDomain.Item(window, "Create") != null)
					{
						// the Task of the Create menu (the Views menu lists a Task list too)
						var create = (ToolStripDropDownItem)ProgramDomain.Item(window, "Create");
						create.ShowDropDown();
						create.HideDropDown();
						window.BeginInvoke((System.Action)create.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Task").PerformClick);
						stage = 2;
					}
					else if (stage == 2 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						ProgramDomain.Record("created", dialog.Text + " " + DetailViewTests.Editor(dialog, "Code").Text);
						ProgramDomain.AnswerNextDialog("OK", form => { ProgramDomain.Record("message", MainWindowTests.Texts(form)); stage = 3; });
						ProgramDomain.ClickButton("OK");
					}
					else if (stage == 3 && ProgramDomain.VisibleForms().Length == 2)
					{
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "Write the plan";
						ProgramDomain.ClickButton("OK");
						stage = 4;
					}
					else if (stage == 4 && DetailViewTests.DialogEnded && grid.RowCount == 4)
					{
						ProgramDomain.Record("focused", ProgramDomain.Column(grid, "Code")[grid.CurrentCell.RowIndex] + " " + ProgramDomain.Column(grid, "Name")[grid.CurrentCell.RowIndex]);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Task [EditMode_New] TSK4", program.Recorded<string>("created"));
				Assert.Contains("Name: PropertyShouldBeNotEmpty", program.Recorded<string>("message"));
				Assert.Equal("TSK4 Write the plan", program.Recorded<string>("focused"));
			}
		}

		// CC33: a click on a Task's active-flag box makes it inactive: its row is greyed, and the flag is read back from
		// the server; the system-locked Task refuses it with the server's message; in inline edit mode a click ticks the
		// box again, drawn at once, and the locked Task's refusal shows once, its box drawn as stored, also after the row is left.
		[Fact]
		public void TheActiveFlagGreysATaskAndIsSaved()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null)
					{
						ProgramDomain.Record("before", ForeColor(grid, 1, "Name").Name);
						ClickCell(grid, 1, "Active");
						stage = 2;
					}
					else if (stage == 2 && ProgramDomain.Column(grid, "Active")[1] == "False" && ProgramDomain.Click(window, "Refresh"))
						stage = 3;
					else if (stage == 3)
					{
						ProgramDomain.Record("after", ProgramDomain.Column(grid, "Active")[1] + " " + ForeColor(grid, 1, "Name").Name + " " + ForeColor(grid, 0, "Name").Name);
						ProgramDomain.AnswerNextDialog("OK", form => { ProgramDomain.Record("refused", MainWindowTests.Texts(form)); stage = 4; });
						ClickCell(grid, 2, "Active");
						stage = 5;
					}
					else if (stage == 4 && ProgramDomain.VisibleForms().Length == 1 && ProgramDomain.Click(window, "Refresh"))
						stage = 6;
					else if (stage == 6)
					{
						ProgramDomain.Record("locked", ProgramDomain.Column(grid, "Active")[2]);
						stage = ProgramDomain.Click(window, "InplaceEdit") ? 7 : 6;
					}
					else if (stage == 7)
					{
						ClickCell(grid, 1, "Active");
						stage = 8;
					}
					else if (stage == 8 && ProgramDomain.Column(grid, "Active")[1] == "True")
					{
						ProgramDomain.Record("ticked", DrawnTicked(grid, 1, "Active") + " " + DrawnTicked(grid, 0, "Active") + " " + DrawnTicked(grid, 2, "Active"));
						ProgramDomain.AnswerNextDialog("OK", form => ProgramDomain.Record("refusedInPlace", MainWindowTests.Texts(form)));
						ClickCell(grid, 2, "Active");
						stage = 9;
					}
					else if (stage == 9 && AppDomain.CurrentDomain.GetData("recorded:refusedInPlace") != null && ProgramDomain.VisibleForms().Length == 1)
					{
						ProgramDomain.Record("lockedInPlace", DrawnTicked(grid, 2, "Active") + " " + ProgramDomain.Column(grid, "Active")[2]);
						// the user leaves the row: a click on the first Task's name
						ProgramDomain.Later(grid, () => grid.CurrentCell = grid[ColumnIndex(grid, "Name"), 0]);
						stage = 10;
					}
					else if (stage == 10 && ProgramDomain.Click(window, "Refresh"))
					{
						ProgramDomain.Record("left", ProgramDomain.VisibleForms().Length + " " + AppDomain.CurrentDomain.GetData("recorded:dialogs") + " " + DrawnTicked(grid, 2, "Active") + " " + ProgramDomain.Column(grid, "Active")[2]);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("0", program.Recorded<string>("before"));
				Assert.Equal("False GrayText 0", program.Recorded<string>("after"));
				Assert.Contains("ObjectIsLockedBySystem", program.Recorded<string>("refused"));
				Assert.Equal("True", program.Recorded<string>("locked"));
				Assert.Equal("True True True", program.Recorded<string>("ticked"));
				Assert.Contains("ObjectIsLockedBySystem", program.Recorded<string>("refusedInPlace"));
				Assert.Equal("True True", program.Recorded<string>("lockedInPlace"));
				// no second message: the window alone, two refusals answered in all
				Assert.Equal("1 2 True True", program.Recorded<string>("left"));
			}
		}

		// CC34: in inline edit mode a Task's name is edited in its cell and saved; the system-locked Task refuses it with
		// the server's message, an emptied name as the detail view does; Del asks, then deletes the focused Task. Of test
		// Tasks added, two selected are deleted together by General > Delete; no other row is selected then, and Delete
		// offers the focused Task alone.
		[Fact]
		public void TasksAreEditedInTheirCellsAndDeletedByDel()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && ProgramDomain.Click(window, "InplaceEdit"))
					{
						EditCell(grid, 1, "Name", "Budget review");
						stage = 2;
					}
					else if (stage == 2 && ProgramDomain.Column(grid, "Name")[1] == "Budget review" && ProgramDomain.Click(window, "Refresh"))
					{
						ProgramDomain.Record("edited", ProgramDomain.Column(grid, "Name")[1]);
						ProgramDomain.AnswerNextDialog("OK", form => { ProgramDomain.Record("refused", MainWindowTests.Texts(form)); stage = 4; });
						EditCell(grid, 2, "Name", "Stop the server");
						stage = 3;
					}
					else if (stage == 4 && ProgramDomain.VisibleForms().Length == 1 && ProgramDomain.Column(grid, "Name")[2] == "Keep the server running")
					{
						ProgramDomain.AnswerNextDialog("OK", form => { ProgramDomain.Record("empty", MainWindowTests.Texts(form)); stage = 7; });
						EditCell(grid, 0, "Name", "");
						stage = 6;
					}
					else if (stage == 7 && ProgramDomain.VisibleForms().Length == 1 && ProgramDomain.Column(grid, "Name")[0] == "Prepare the report")
					{
						ProgramDomain.Shown(grid).CurrentCell = grid[0, 1];
						ProgramDomain.AnswerNextDialog("Yes", form => ProgramDomain.Record("question", MainWindowTests.Texts(form)));
						PressKeys(window, Keys.Delete);
						stage = 5;
					}
					else if (stage == 5 && grid.RowCount == 2)
					{
						ProgramDomain.Record("codes", string.Join(", ", ProgramDomain.Column(grid, "Code")));
						window.BeginInvoke((Action)ProgramDomain.Item(window, "Add test entities").PerformClick);
						stage = 8;
					}
					else if (stage == 8 && ProgramDomain.ClickButton("Go", form => ProgramDomain.Shown(ProgramDomain.AllControls(form).OfType<DevExpress.XtraEditors.TextEdit>().First()).Text = "5"))
						stage = 9;
					else if (stage == 9 && ProgramDomain.VisibleForms().Length == 1 && ProgramDomain.Click(window, "Refresh"))
						stage = 10;
					else if (stage == 10 && grid.RowCount == 7)
					{
						// TSK5 and TSK6 selected, the focus on TSK6
						ProgramDomain.Shown(grid).CurrentCell = grid[0, 4];
						grid.Rows[3].Selected = true;
						stage = 11;
					}
					else if (stage == 11 && MainViewSwitchTests.ClickMenu(window, "General", "Delete"))
					{
						ProgramDomain.AnswerNextDialog("Yes", form => ProgramDomain.Record("two", MainWindowTests.Texts(form)));
						stage = 12;
					}
					else if (stage == 12 && grid.RowCount == 5 && MainViewSwitchTests.ClickMenu(window, "General", "Delete"))
					{
						ProgramDomain.Record("left", string.Join(", ", ProgramDomain.Column(grid, "Code")) + "; selected " + string.Join(", ", grid.SelectedRows.Cast<DataGridViewRow>().Select(i => ProgramDomain.Column(grid, "Code")[i.Index]).OrderBy(i => i)));
						ProgramDomain.AnswerNextDialog("No", form => { ProgramDomain.Record("next", MainWindowTests.Texts(form)); stage = 14; });
						stage = 13;
					}
					else if (stage == 14 && ProgramDomain.VisibleForms().Length == 1)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Budget review", program.Recorded<string>("edited"));
				Assert.Contains("ObjectIsLockedBySystem", program.Recorded<string>("refused"));
				Assert.Contains("Name: PropertyShouldBeNotEmpty", program.Recorded<string>("empty"));
				Assert.Contains("DoYouWantToDeleteEntity", program.Recorded<string>("question"));
				Assert.Equal("TSK1, TSK3", program.Recorded<string>("codes"));
				Assert.Contains("DoYouWantToDeleteSelectedObjects 2", program.Recorded<string>("two"));
				Assert.Equal("TSK1, TSK3, TSK4, TSK7, TSK8; selected TSK8", program.Recorded<string>("left"));
				Assert.Contains("DoYouWantToDeleteEntity", program.Recorded<string>("next"));
			}
		}

		// CC35, CC24: Add test entities (450) adds Tasks the list shows after Refresh (its popup menu on the bottom row shows
		// whole); the server-mode list of Tasks reads them a page (400) at a time, the next page when the grid is scrolled to its end;
		// sorted by a header click, it keeps its focused row focused and in sight.
		[Fact]
		public void TestTasksAreAddedAndTheServerModeListPagesThroughThem()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && ProgramDomain.Item(window, "Add test entities") != null)
					{
						window.BeginInvoke((Action)ProgramDomain.Item(window, "Add test entities").PerformClick);
						stage = 2;
					}
					else if (stage == 2 && ProgramDomain.ClickButton("Go", form => ProgramDomain.Shown(ProgramDomain.AllControls(form).OfType<DevExpress.XtraEditors.TextEdit>().First()).Text = "450"))
						stage = 3;
					else if (stage == 3 && ProgramDomain.VisibleForms().Length == 1 && ProgramDomain.Click(window, "Refresh"))
						stage = 4;
					else if (stage == 4 && grid.RowCount == 453 && ProgramDomain.Item(window, "Task (ServerMode)") != null)
					{
						ProgramDomain.Record("list", grid.RowCount + " " + ProgramDomain.Column(grid, "Code")[452]);
						// a popup menu opened on the bottom row shown shows whole on the screen
						var menu = ProgramDomain.ShowPopup(grid, ServerManager.ConfigurationTests.FirstShown(grid) + grid.DisplayedRowCount(false) - 1);
						ProgramDomain.Record("menu", Screen.FromControl(grid).Bounds.Contains(menu.Bounds));
						menu.Close();
						window.BeginInvoke((Action)ProgramDomain.Item(window, "Task (ServerMode)").PerformClick);
						stage = 5;
					}
					else if (stage == 5 && window.Text == "Task (ServerMode)" && grid.RowCount == 400)
					{
						// the user scrolls to the end (Ctrl+End)
						firstPage = grid.RowCount;
						ProgramDomain.OnRow(grid, 0, Keys.Control | Keys.End);
						stage = 6;
					}
					else if (stage == 6 && grid.RowCount == 453)
					{
						ProgramDomain.Record("pages", firstPage + " " + grid.RowCount);
						// the user ticks Active at row 430 (Space), then refreshes: the row stays focused
						active = ProgramDomain.Column(grid, "Active")[430];
						ProgramDomain.OnRow(grid, 430, Keys.Space);
						stage = 7;
					}
					else if (stage == 7 && grid.RowCount > 430 && ProgramDomain.Column(grid, "Active")[430] != active && ProgramDomain.Click(window, "Refresh"))
						stage = 8;
					else if (stage == 8)
					{
						ProgramDomain.Record("focused", grid.CurrentCell.RowIndex + " " + ProgramDomain.Column(grid, "Code")[grid.CurrentCell.RowIndex]);
						// the user sorts by Name (on the server): the row stays focused, in sight
						ClickHeader(grid, "Name");
						stage = 9;
					}
					else if (stage == 9 && ProgramDomain.Column(grid, "Code")[0] == "TSK3")
					{
						int row = grid.CurrentCell.RowIndex, first = ServerManager.ConfigurationTests.FirstShown(grid);
						ProgramDomain.Record("sorted", ProgramDomain.Column(grid, "Code")[row] + (row >= first && row < first + grid.DisplayedRowCount(false) ? " shown" : " out of sight"));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("453 TSK453", program.Recorded<string>("list"));
				Assert.True(program.Recorded<bool>("menu"));
				Assert.Equal("400 453", program.Recorded<string>("pages"));
				Assert.Equal("430 TSK431", program.Recorded<string>("focused"));
				Assert.Equal("TSK431 shown", program.Recorded<string>("sorted"));
			}
		}
	}
}
