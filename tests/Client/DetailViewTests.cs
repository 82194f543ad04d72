using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Common;
using DevExpress.XtraEditors;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class DetailViewTests
	{
		internal static readonly string[] LogOnArguments = { "/multiple", "user:admin", "password:admin", "dbid:6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10" };
		private static int stage;
		private static System.DateTime shown;
		private static string refused;

		internal static DataGridView Grid()
		{
			var window = MainWindowTests.MainWindow();
			return window == null ? null : ProgramDomain.AllControls(window).OfType<DataGridView>().FirstOrDefault(i => i.RowCount > 0);
		}

		private static Form opened;

		/// <summary>The open detail view window (a modal window of the program).</summary>
		internal static Form Dialog()
		{
			var dialog = ProgramDomain.VisibleForms().OfType<MvcRibbonForm>().LastOrDefault(i => i.Modal);
			opened = dialog ?? opened;
			return dialog;
		}

		/// <summary>True once the last detail view window is closed and its loop has ended (it is disposed then).</summary>
		internal static bool DialogEnded
		{
			get { return opened == null || opened.IsDisposed; }
		}

		internal static BaseEdit Editor(Form form, string name)
		{
			return ProgramDomain.AllControls(form).OfType<BaseEdit>().First(i => i.Name == name);
		}

		// CC1: a Task opens from the list (double-click, Enter) to view; typing starts editing ([EditMode_Edit]), Save
		// writes it and the list shows it; Cancel discards a change; Lock and unlock; Delete asks and removes the Task.
		[Fact]
		public void ATaskIsViewedEditedSavedCancelledLockedAndDeleted()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", LogOnArguments, () =>
				{
					var grid = Grid();
					var dialog = Dialog();
					var name = dialog == null ? null : Editor(dialog, "Name");
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null)
					{
						ProgramDomain.OnRow(grid, 0);
						stage = 2;
					}
					else if (stage == 2 && name != null && name.Text == "Prepare the report")
					{
						ProgramDomain.Record("viewed", dialog.Text);
						ProgramDomain.Shown(name).Text = "Prepare the annual report";
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Save"))
					{
						ProgramDomain.Record("edited", dialog.Text);
						stage = 4;
					}
					else if (stage == 4 && DialogEnded && ProgramDomain.Column(grid, "Name")[0] == "Prepare the annual report")
					{
						ProgramDomain.OnRow(grid, 1, Keys.Return);
						stage = 5;
					}
					else if (stage == 5 && name != null && name.Text == "Review the budget")
					{
						ProgramDomain.Shown(name).Text = "Changed";
						stage = 6;
					}
					else if (stage == 6 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Cancel"))
						stage = 7;
					else if (stage == 7 && !dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Lock"))
					{
						ProgramDomain.Record("cancelled", name.Text);
						stage = 8;
					}
					else if (stage == 8 && ((ToolStripButton)ProgramDomain.Item(dialog, "Lock")).Checked && ProgramDomain.Click(dialog, "Lock"))
						stage = 9;
					else if (stage == 9 && !((ToolStripButton)ProgramDomain.Item(dialog, "Lock")).Checked)
					{
						ProgramDomain.AnswerNextDialog("Yes", form => ProgramDomain.Record("question", MainWindowTests.Texts(form)));
						ProgramDomain.Click(dialog, "Delete");
						stage = 10;
					}
					else if (stage == 10 && DialogEnded && grid.RowCount == 2)
					{
						ProgramDomain.Record("codes", string.Join(", ", ProgramDomain.Column(grid, "Code")));
						MainWindowTests.MainWindow().Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Task", program.Recorded<string>("viewed"));
				Assert.Equal("Task [EditMode_Edit]", program.Recorded<string>("edited"));
				Assert.Equal("Review the budget", program.Recorded<string>("cancelled"));
				Assert.Contains("STR_DoYouWantToDeleteThisEntity Review the budget", program.Recorded<string>("question"));
				Assert.Equal("TSK1, TSK3", program.Recorded<string>("codes"));
			}
		}

		// CC1: the system-locked Task opens read only, without Edit, Lock or Delete, and cannot be deleted from the list;
		// a Task whose required name is emptied is not saved: the message names the field. Its fields scrolled down to the
		// Name stay so when typing starts and after the refused save.
		[Fact]
		public void ALockedTaskCannotBeChangedAndARequiredFieldIsChecked()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", LogOnArguments, () =>
				{
					var grid = Grid();
					var dialog = Dialog();
					var name = dialog == null ? null : Editor(dialog, "Name");
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null)
					{
						ProgramDomain.OnRow(grid, 2);
						stage = 2;
					}
					else if (stage == 2 && name != null && name.Text == "Keep the server running" && ProgramDomain.ClickButton("Cancel",
						form => ProgramDomain.Record("locked", name.Properties.ReadOnly + " " + string.Join(" ", new[] { "Edit", "Lock", "Delete" }.Where(i => ProgramDomain.Item(form, i) != null)))))
						stage = 3;
					else if (stage == 3 && DialogEnded)
					{
						shown = System.DateTime.Now;
						stage = 4;
					}
					else if (stage == 4 && (ProgramDomain.Item(MainWindowTests.MainWindow(), "Delete") == null || System.DateTime.Now > shown.AddSeconds(10)))
					{
						// the list's actions follow the focused row at the next update of their state
						ProgramDomain.Record("listDelete", ProgramDomain.Item(MainWindowTests.MainWindow(), "Delete") == null ? "refused" : "offered");
						ProgramDomain.OnRow(grid, 0);
						stage = 5;
					}
					// the user scrolls the fields down to the Name: it stays in sight when typing starts and after the refused save
					else if (stage == 5 && name != null && name.Text == "Prepare the report")
					{
						((ScrollableControl)name.Parent).ScrollControlIntoView(name);
						ProgramDomain.Record("scrolled", ((ScrollableControl)name.Parent).AutoScrollPosition.Y);
						ProgramDomain.Shown(name).Text = "";
						stage = 6;
					}
					else if (stage == 6 && dialog.Text.EndsWith("[EditMode_Edit]"))
					{
						ProgramDomain.Record("typing", ((ScrollableControl)name.Parent).AutoScrollPosition.Y);
						ProgramDomain.AnswerNextDialog("OK", form => { ProgramDomain.Record("message", MainWindowTests.Texts(form)); stage = 7; });
						ProgramDomain.Click(dialog, "Save");
					}
					else if (stage == 7 && ProgramDomain.VisibleForms().Length == 2 && ProgramDomain.ClickButton("Cancel",
						form => ProgramDomain.Record("after", ((ScrollableControl)name.Parent).AutoScrollPosition.Y)))
						stage = 8;
					else if (stage == 8 && DialogEnded)
					{
						ProgramDomain.Record("names", string.Join(", ", ProgramDomain.Column(grid, "Name")));
						MainWindowTests.MainWindow().Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("True ", program.Recorded<string>("locked"));
				Assert.Equal("refused", program.Recorded<string>("listDelete"));
				Assert.Contains("Name: PropertyShouldBeNotEmpty", program.Recorded<string>("message"));
				Assert.True(program.Recorded<int>("scrolled") < 0, "the fields scroll");
				Assert.Equal(program.Recorded<int>("scrolled"), program.Recorded<int>("typing"));
				Assert.Equal(program.Recorded<int>("scrolled"), program.Recorded<int>("after"));
				Assert.Equal("Prepare the report, Review the budget, Keep the server running", program.Recorded<string>("names"));
			}
		}

		// CC2: two Tasks selected → Edit opens the multiple edit: fields where they differ show "DifferentValues"; a
		// Folder chosen there and a Name typed after a click into it are saved to both, the Codes left alone are kept. Edited again with another Folder and the required Name cleared, the save is
		// refused with the Name message (Cancel there, then Cancel of the form) and nothing is stored.
		[Fact]
		public void TwoTasksAreEditedAtOnce()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = Grid();
					var dialog = Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && ProgramDomain.Item(window, "Edit") != null)
					{
						ProgramDomain.Shown(grid).CurrentCell = grid.Rows[0].Cells[0];
						grid.Rows[1].Selected = true;
						window.BeginInvoke((System.Action)ProgramDomain.Item(window, "Edit").PerformClick);
						stage = 2;
					}
					else if (stage == 2 && dialog != null && Editor(dialog, "Name").Properties.NullText != "" && dialog.Text.StartsWith("MultipleEditOfEntity"))
					{
						ProgramDomain.Record("multiple", dialog.Text + ": " + string.Join(", ", new[] { "Name", "Date", "Folder", "Active" }.Select(i => i + " " + Editor(dialog, i).Properties.NullText)));
						MainViewSwitchTests.RightClick(ProgramDomain.AllControls(ProgramDomain.Shown(Editor(dialog, "Name"))).OfType<TextBox>().First(), new System.Drawing.Point(5, 5), true);
						stage = 20;
					}
					// a click into the Name and typing stores just the typed text on both
					else if (stage == 20 && Editor(dialog, "Name").ContainsFocus)
					{
						OptionsTests.TypeKeys(Editor(dialog, "Name"), "Abc", true);
						var folder = ProgramDomain.AllControls(Editor(dialog, "Folder")).OfType<ComboBox>().First();
						ProgramDomain.Shown(folder).SelectedIndex = folder.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("Projects");
						ProgramDomain.ClickButton("OK");
						stage = 3;
					}
					else if (stage == 3 && DialogEnded && ProgramDomain.Column(grid, "Folder")[0] == "Projects" && ProgramDomain.Item(window, "Edit") != null)
					{
						ProgramDomain.Record("folders", string.Join(", ", ProgramDomain.Column(grid, "Folder").Concat(ProgramDomain.Column(grid, "Name").Take(2)).Concat(ProgramDomain.Column(grid, "Code").Take(2))));
						ProgramDomain.Shown(grid).CurrentCell = grid.Rows[0].Cells[0];
						grid.Rows[1].Selected = true;
						window.BeginInvoke((System.Action)ProgramDomain.Item(window, "Edit").PerformClick);
						stage = 4;
					}
					else if (stage == 4 && dialog != null && Editor(dialog, "Date").Properties.NullText != "" && dialog.Text.StartsWith("MultipleEditOfEntity"))
					{
						var folder = ProgramDomain.AllControls(Editor(dialog, "Folder")).OfType<ComboBox>().First();
						ProgramDomain.Shown(folder).SelectedIndex = folder.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf("Meetings");
						// the user types into the Name and takes the text back out
						OptionsTests.TypeKeys(Editor(dialog, "Name"), "x");
						ProgramDomain.Shown(Editor(dialog, "Name")).Text = "";
						refused = null;
						ProgramDomain.AnswerNextDialog("Cancel", form => refused = MainWindowTests.Texts(form));
						ProgramDomain.ClickButton("OK");
						stage = 5;
					}
					// the form stays open after the refusal; its Cancel drops the edit
					else if (stage == 5 && refused != null && dialog != null && dialog.Enabled && ProgramDomain.ClickButton("Cancel"))
					{
						ProgramDomain.Record("refused", refused);
						stage = 6;
					}
					// (a save taken without the refusal ends the form)
					else if (stage == 5 && DialogEnded)
						stage = 6;
					else if (stage == 6 && DialogEnded)
					{
						ProgramDomain.Record("kept", string.Join(", ", ProgramDomain.Column(grid, "Name").Take(2).Concat(ProgramDomain.Column(grid, "Folder").Take(2))));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("MultipleEditOfEntity Task - TSK1,TSK2: Name DifferentValues, Date DifferentValues, Folder DifferentValues, Active ", program.Recorded<string>("multiple"));
				Assert.Equal("Projects, Projects, , Abc, Abc, TSK1, TSK2", program.Recorded<string>("folders"));
				Assert.Contains("ErrorApplyEntity Abc, Name: PropertyShouldBeNotEmpty", program.Recorded<string>("refused"));
				Assert.Equal("Abc, Abc, Projects, Projects", program.Recorded<string>("kept"));
			}
		}

		// CC3, CL9: a Task opened by itself (here from the start url) shows itself again after a change and Reload View;
		// it finds itself in its list: Find It, and once its window is closed the list has the Task focused; Archive Mode
		// then switches with no message.
		[Fact]
		public void FindItFocusesTheTaskInItsList()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", LogOnArguments.Concat(new[] { "/url:centriqs://viewentity/TSK2" }).ToArray(), () =>
				{
					var grid = Grid();
					var dialog = Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && dialog != null && Editor(dialog, "Name").Text == "Review the budget")
					{
						ProgramDomain.Shown(Editor(dialog, "Name")).Text = "Review the budget again";
						stage = 10;
					}
					else if (stage == 10 && ProgramDomain.Click(dialog, "Reload View"))
						stage = 11;
					else if (stage == 11 && dialog != null && Editor(dialog, "Name").Text == "Review the budget" && ProgramDomain.Click(dialog, "STR_FindItIn Task"))
					{
						ProgramDomain.Record("reloaded", Editor(dialog, "Code").Text + " " + Editor(dialog, "Name").Text);
						ProgramDomain.ClickButton("Cancel");
						stage = 2;
					}
					else if (stage == 2 && DialogEnded && grid != null && grid.CurrentCell.RowIndex == 1 && ProgramDomain.Click(MainWindowTests.MainWindow(), "Archive Mode"))
					{
						ProgramDomain.Record("focused", ProgramDomain.Column(grid, "Code")[grid.CurrentCell.RowIndex]);
						shown = System.DateTime.Now;
						stage = 3;
					}
					else if (stage == 3 && System.DateTime.Now > shown.AddSeconds(2))
					{
						ProgramDomain.Record("boxes", string.Join(", ", ProgramDomain.VisibleForms().Where(i => i.Modal).Select(MainWindowTests.Texts)));
						MainWindowTests.MainWindow().Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("TSK2 Review the budget", program.Recorded<string>("reloaded"));
				Assert.Equal("TSK2", program.Recorded<string>("focused"));
				Assert.Equal("", program.Recorded<string>("boxes"));
			}
		}
	}
}
