using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class HistoryAndWorkflowTests
	{
		private static int stage;

		/// <summary>The grid of the history shown under the editors of the detail view window.</summary>
		private static DataGridView HistoryGrid(Form dialog)
		{
			return ProgramDomain.AllControls(dialog).OfType<DataGridView>().FirstOrDefault(i => i.Columns.Cast<DataGridViewColumn>().Any(c => c.HeaderText == "FieldName"));
		}

		/// <summary>The changed fields' values the history lists, in its order (its group rows, one per saved edit, left out).</summary>
		private static string Texts(DataGridView grid)
		{
			return string.Join(", ", ProgramDomain.Column(grid, "Text").Where(i => i != ""));
		}

		// CC10: two saved edits of a Task show in its history, newest first, their values readable; Sort flips the order
		// (its caption follows).
		[Fact]
		public void TheHistoryOfATaskShowsItsSavedEditsAndSortFlipsIt()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					var name = dialog == null ? null : DetailViewTests.Editor(dialog, "Name");
					var history = dialog == null ? null : HistoryGrid(dialog);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if ((stage == 1 || stage == 4) && grid != null && DetailViewTests.DialogEnded)
					{
						ProgramDomain.OnRow(grid, 0);
						stage++;
					}
					else if ((stage == 2 || stage == 5) && name != null && name.Text != "")
					{
						ProgramDomain.Shown(name).Text = stage == 2 ? "First edit" : "Second edit";
						stage++;
					}
					else if ((stage == 3 || stage == 6) && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Save"))
						stage++;
					else if (stage == 7 && grid != null && DetailViewTests.DialogEnded && ProgramDomain.Column(grid, "Name")[0] == "Second edit")
					{
						ProgramDomain.OnRow(grid, 0);
						stage = 8;
					}
					else if (stage == 8 && history != null && history.RowCount == 2 && ProgramDomain.Click(dialog, "ExpandAllGroups"))
						stage = 9;
					else if (stage == 9 && history.RowCount > 3 && ProgramDomain.Item(dialog, "SortDescending") != null)
					{
						// the changed value of a row can be read on the screen
						var row = System.Array.FindIndex(ProgramDomain.Column(history, "Text"), i => i != "");
						var text = history.Columns.Cast<DataGridViewColumn>().First(i => i.HeaderText == "Text").Index;
						ProgramDomain.Record("readable", ProgramDomain.Inked(history, history.GetCellDisplayRectangle(text, row, false)));
						ProgramDomain.Record("newest", Texts(history));
						ProgramDomain.Record("title", ProgramDomain.Column(history, "SessionTitle")[1]);
						ProgramDomain.Click(dialog, "SortDescending");
						stage = 10;
					}
					else if (stage == 10 && ProgramDomain.Item(dialog, "SortAscending") != null)
					{
						ProgramDomain.Record("oldest", Texts(history));
						ProgramDomain.ClickButton("Cancel");
						stage = 11;
					}
					else if (stage == 11 && DetailViewTests.DialogEnded)
					{
						MainWindowTests.MainWindow().Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.StartsWith("Edit by 'Administrator' on ", program.Recorded<string>("title"));
				Assert.True(program.Recorded<bool>("readable"));
				Assert.Equal("Second edit, First edit", program.Recorded<string>("newest"));
				Assert.Equal("First edit, Second edit", program.Recorded<string>("oldest"));
			}
		}

		// CC4: Duplicate... of the popup menu, opened by a right click on one of two selected Tasks, asks for the fields to
		// copy and offers the folders (no target parent: Task is no tree); the copies get the chosen fields, the chosen folder
		// and the defaults of the others (Active), and are selected. After Exit and a restart, Duplicate... of the toolbar
		// offers the folder and the ticked fields chosen last; with the required Name unticked it is refused and stores nothing.
		[Fact]
		public void DuplicateCopiesTheChosenFieldsAndSelectsTheCopy()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					var fields = dialog == null ? null : ProgramDomain.AllControls(dialog).OfType<DataGridView>().FirstOrDefault(i => i.RowCount == 3);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && ProgramDomain.Item(window, "Duplicate...") != null)
					{
						ProgramDomain.Shown(grid).CurrentCell = grid.Rows[0].Cells[ColumnIndex(grid, "Code")];
						grid.Rows[1].Selected = true;
						var cell = grid.GetCellDisplayRectangle(ColumnIndex(grid, "Code"), 1, false);
						grid.BeginInvoke((System.Action)(() => typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid,
							new object[] { new MouseEventArgs(MouseButtons.Right, 1, cell.X + 2, cell.Y + 2, 0) })));
						stage = 2;
					}
					// a list read again in between loses the selection: the user selects the two rows again
					else if (stage == 2 && !(grid.CurrentCell.RowIndex == 0 && grid.Rows[1].Selected))
						stage = 1;
					else if (stage == 2)
					{
						// the popup opens where the right click was; its Duplicate... is taken once it shows enabled
						ProgramDomain.ShowPopup(grid, 1);
						var item = ProgramDomain.Items(grid.ContextMenuStrip.Items).FirstOrDefault(i => i.Text == "Duplicate..." && i.Enabled && i.Available);
						grid.ContextMenuStrip.Close();
						if (item != null)
						{
							window.BeginInvoke((System.Action)item.PerformClick);
							stage = 3;
						}
					}
					else if (stage == 3 && fields != null && ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "Folder")).OfType<ComboBox>().First().Items.Count > 0)
					{
						ProgramDomain.Record("fields", string.Join(", ", ProgramDomain.Column(fields, "DisplayName")));
						var folder = ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "Folder")).OfType<ComboBox>().First();
						ProgramDomain.Record("folders", string.Join(", ", folder.Items.Cast<object>()) + " | " + folder.Visible + " " + folder.Enabled + " | " + DetailViewTests.Editor(dialog, "TargetParent").Visible);
						// the user chooses Meetings in the Folder combo by keys (only a combo shown takes the focus)
						folder.Focus();
						for (var i = 0; i < folder.Items.Count && folder.Focused && folder.Text != "Meetings"; i++)
							OptionsTests.PressKey(folder, Keys.Down);
						ListTests.ClickCell(fields, System.Array.IndexOf(ProgramDomain.Column(fields, "DisplayName"), "Date"), "Check");
						stage = 4;
					}
					// the fields grid, read again on the choice, no longer offers the Folder
					else if (stage == 4 && ProgramDomain.ClickButton("OK", d => ProgramDomain.Record("chosen", string.Join(", ", ProgramDomain.Column(ProgramDomain.AllControls(d).OfType<DataGridView>().First(), "DisplayName")))))
						stage = 5;
					else if (stage == 5 && DetailViewTests.DialogEnded && grid.RowCount == 5 && grid.SelectedRows.Count == 2)
					{
						ProgramDomain.Record("copies", string.Join(", ", grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i)
							.Select(row => string.Join(" ", new[] { "Code", "Name", "Date", "Folder", "Active" }.Select(i => ProgramDomain.Column(grid, i)[row])))));
						ProgramDomain.Click(window, "Exit");
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Name, Date, Folder", program.Recorded<string>("fields"));
				Assert.Equal("General, Projects, Meetings | True True | False", program.Recorded<string>("folders"));
				Assert.Equal("Name, Date", program.Recorded<string>("chosen"));
				Assert.Equal("TSK4 Prepare the report  Meetings True, TSK5 Review the budget  Meetings True", program.Recorded<string>("copies"));

				using (var restarted = new ProgramDomain(program))
				{
					restarted.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
					{
						var window = MainWindowTests.MainWindow();
						var grid = DetailViewTests.Grid();
						var dialog = DetailViewTests.Dialog();
						var fields = dialog == null ? null : ProgramDomain.AllControls(dialog).OfType<DataGridView>().FirstOrDefault(i => i.RowCount > 0);
						if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
							stage = 1;
						else if (stage == 1 && grid != null && ProgramDomain.Item(window, "Duplicate...") != null)
						{
							ProgramDomain.Shown(grid).CurrentCell = grid.Rows[0].Cells[ColumnIndex(grid, "Code")];
							window.BeginInvoke((System.Action)ProgramDomain.Item(window, "Duplicate...").PerformClick);
							stage = 2;
						}
						else if (stage == 2 && fields != null && ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "Folder")).OfType<ComboBox>().First().Items.Count > 0)
						{
							ProgramDomain.Record("restarted", DetailViewTests.Editor(dialog, "Folder").Text + " | " + string.Join(", ", fields.Rows.Cast<DataGridViewRow>()
								.Select(r => ProgramDomain.Column(fields, "DisplayName")[r.Index] + " " + ProgramDomain.Column(fields, "Check")[r.Index])));
							// with the required Name unticked the copy is refused and nothing is stored
							ListTests.ClickCell(fields, System.Array.IndexOf(ProgramDomain.Column(fields, "DisplayName"), "Name"), "Check");
							stage = 3;
						}
						else if (stage == 3 && fields != null && ProgramDomain.Column(fields, "Check")[System.Array.IndexOf(ProgramDomain.Column(fields, "DisplayName"), "Name")] == "False")
						{
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("refused", MainWindowTests.Texts(f)));
							ProgramDomain.ClickButton("OK");
							stage = 4;
						}
						else if (stage == 4 && DetailViewTests.DialogEnded && ProgramDomain.VisibleForms().Length == 1 && ProgramDomain.Told<string>("refused") != null)
						{
							ProgramDomain.Record("stored", grid.RowCount);
							window.Close();
							stage = 0;
							return true;
						}
						return false;
					});
					Assert.True(restarted.Recorded<string>("error") == null, restarted.Recorded<string>("error"));
					Assert.Equal("Meetings | Name True, Date False", restarted.Recorded<string>("restarted"));
					Assert.Contains("Name: PropertyShouldBeNotEmpty", restarted.Recorded<string>("refused"));
					Assert.Equal(5, restarted.Recorded<int>("stored"));
				}
			}
		}

		private static int ColumnIndex(DataGridView grid, string header)
		{
			return grid.Columns.Cast<DataGridViewColumn>().First(i => i.HeaderText == header && i.Visible).Index;
		}

		// CC16: in Archive Mode, Archive Entity hides a Task from the normal list and Restore Entity brings it back.
		[Fact]
		public void ArchiveEntityHidesATaskAndRestoreEntityBringsItBack()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var codes = grid == null ? "" : string.Join(", ", ProgramDomain.Column(grid, "Code"));
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && ProgramDomain.Click(window, "Archive Mode"))
						stage = 2;
					else if (stage == 4 && codes == "TSK1, TSK3" && ProgramDomain.Click(window, "Archive Mode"))
					{
						ProgramDomain.Record("archived", codes);
						stage = 5;
					}
					else if ((stage == 2 || stage == 3 || stage == 5 || stage == 6) && codes.Contains("TSK2"))
					{
						// TSK2 is archived (restored), then Archive Mode is left once its row shows it
						var row = grid.Rows[System.Array.IndexOf(ProgramDomain.Column(grid, "Code"), "TSK2")];
						if (grid.CurrentCell == null || grid.CurrentCell.RowIndex != row.Index)
							ProgramDomain.Shown(grid).CurrentCell = row.Cells[0];
						else if ((stage == 2 || stage == 5) && ProgramDomain.Click(window, stage == 2 ? "Archive Entity" : "Restore Entity"))
							stage++;
						else if ((stage == 3 || stage == 6) && ProgramDomain.Item(window, stage == 3 ? "Restore Entity" : "Archive Entity") != null && ProgramDomain.Click(window, "Archive Mode"))
							stage++;
					}
					else if (stage == 7 && codes.Split(',').Length == 3)
					{
						ProgramDomain.Record("restored", string.Join(", ", ProgramDomain.Column(grid, "Code").OrderBy(i => i)));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("TSK1, TSK3", program.Recorded<string>("archived"));
				Assert.Equal("TSK1, TSK2, TSK3", program.Recorded<string>("restored"));
			}
		}
	}
}
