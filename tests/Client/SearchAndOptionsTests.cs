using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class SearchAndOptionsTests
	{
		private static int stage, clicks;
		private static DateTime clicked;
		private const BindingFlags Protected = BindingFlags.NonPublic | BindingFlags.Instance;

		/// <summary>Types the query into the search box of the main window's page header and presses the key on it, as the user
		/// does: a call opens the menu and clicks into the box; a later one, while the box keeps the focus in the open menu,
		/// types the keys (true then; the key once the step has returned). Keys go the way the message loop sends them
		/// while a menu is open: the menu first, then the box's command keys, then the box.</summary>
		internal static bool Search(Form form, string query, Keys key = Keys.F3)
		{
			var header = ((Allalio.Bf.Client.Mvc.Common.MvcRibbonForm)form).Menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == "PageHeaderItems");
			var box = header.DropDownItems.OfType<ToolStripTextBox>().First(i => i.Name == "Search");
			if (!header.DropDown.Visible)
				header.ShowDropDown();
			// a click into the box (again, when the program took the focus as it started); a box that does not keep it is a fault
			if (!box.Focused)
			{
				if (clicks++ > 3)
					throw new InvalidOperationException("the search box does not keep the focus");
				box.Focus();
				return false;
			}
			clicks = 0;
			Action<int, int> send = (code, value) =>
			{
				var message = new object[] { Message.Create(header.DropDown.Handle, code, (IntPtr)value, IntPtr.Zero) };
				if ((int)typeof(Control).GetMethod("PreProcessControlMessageInternal", Protected).Invoke(header.DropDown, message) == (int)PreProcessControlState.MessageProcessed)
					return;
				message[0] = Message.Create(box.TextBox.Handle, code, (IntPtr)value, IntPtr.Zero);
				if ((int)typeof(Control).GetMethod("PreProcessControlMessageInternal", Protected).Invoke(box.TextBox, message) != (int)PreProcessControlState.MessageProcessed)
					typeof(Control).GetMethod("WndProc", Protected).Invoke(box.TextBox, message);
			};
			box.SelectAll();
			// the key of a letter, digit or space, then the character it types
			foreach (var c in query)
			{
				if (char.IsLetterOrDigit(c) || c == ' ')
					send(0x100, char.ToUpperInvariant(c));
				send(0x102, c);
			}
			form.BeginInvoke((Action)(() => send(0x100, (int)key)));
			return true;
		}

		/// <summary>The text of the row's preview, its highlighted pieces in brackets.</summary>
		private static string Preview(DataGridView grid, int row)
		{
			var found = (Allalio.Bf.Dtl.Commands.IBfdBaseViewSearchResultRow)((DevExpress.XtraGrid.Views.Grid.GridView)((DevExpress.XtraGrid.GridControl)grid).MainView).GetRow(row);
			return string.Concat(found.ViewContent.Select(i => i.Highlighted ? "[" + i.Text + "]" : i.Text));
		}

		// CC18: F3 searches for the word of a Task's name and lists it with its preview (its content column shows the text); a
		// query with an open quote shows the warning of the search view; Get More Results adds the next 30 results; a Task
		// created in the program and a seeded Task renamed there are found with their text too.
		[Fact]
		public void SearchListsFoundTasksAndGetsMoreResults()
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
					// Create → Task, named; then TSK2 opened, renamed and saved
					else if (stage == 1 && grid != null && ProgramDomain.Item(window, "Create") != null)
					{
						var create = (ToolStripDropDownItem)ProgramDomain.Item(window, "Create");
						create.ShowDropDown();
						create.HideDropDown();
						ProgramDomain.Later(window, create.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Task").PerformClick);
						stage = 11;
					}
					else if (stage == 11 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "Send the invoice";
						ProgramDomain.ClickButton("OK");
						stage = 12;
					}
					else if (stage == 12 && DetailViewTests.DialogEnded && grid.RowCount == 4)
					{
						ProgramDomain.OnRow(grid, 1);
						stage = 13;
					}
					else if (stage == 13 && dialog != null && DetailViewTests.Editor(dialog, "Name").Text == "Review the budget")
					{
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "Review the budget invoice";
						stage = 14;
					}
					else if (stage == 14 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Save"))
						stage = 15;
					else if (stage == 15 && DetailViewTests.DialogEnded && ProgramDomain.Item(window, "Add test entities") != null)
					{
						window.BeginInvoke((Action)ProgramDomain.Item(window, "Add test entities").PerformClick);
						stage = 2;
					}
					else if (stage == 2 && ProgramDomain.ClickButton("Go", form => ProgramDomain.Shown(ProgramDomain.AllControls(form).OfType<DevExpress.XtraEditors.TextEdit>().First()).Text = "40"))
						stage = 3;
					else if (stage == 3 && ProgramDomain.VisibleForms().Length == 1 && Search(window, "report", Keys.Enter))
						stage = 4;
					else if (stage == 4 && window.Text.Contains("report") && grid.RowCount == 1 && grid.ContainsFocus)
					{
						ProgramDomain.Record("found", window.Text + " | " + ProgramDomain.Column(grid, "Code")[0] + " | " + Preview(grid, 0) + " | " + ProgramDomain.Column(grid, "ViewContent")[0]);
						stage = 45;
					}
					else if (stage == 45 && Search(window, "\"report"))
					{
						ProgramDomain.AnswerNextDialog("OK", form => ProgramDomain.Record("warning", MainWindowTests.Texts(form)));
						stage = 5;
					}
					else if (stage == 5 && AppDomain.CurrentDomain.GetData("recorded:warning") != null && ProgramDomain.VisibleForms().Length == 1 && Search(window, "Test Name"))
						stage = 6;
					else if (stage == 6 && grid != null && grid.RowCount == 30 && ProgramDomain.Click(window, "Get More Results"))
					{
						clicked = DateTime.Now;
						stage = 7;
					}
					// the action's state follows the program's timer: the step gives it 5 s to go
					else if (stage == 7 && grid.RowCount == 40 && (ProgramDomain.Item(window, "Get More Results") == null || DateTime.Now > clicked.AddSeconds(5)))
					{
						ProgramDomain.Record("more", ProgramDomain.Column(grid, "Title")[39] + " " + (ProgramDomain.Item(window, "Get More Results") == null));
						stage = 8;
					}
					else if (stage == 8 && Search(window, "invoice", Keys.Enter))
						stage = 9;
					else if (stage == 9 && window.Text.Contains("invoice") && grid.RowCount == 2 && grid.ContainsFocus)
					{
						ProgramDomain.Record("saved", string.Join(" | ", Enumerable.Range(0, 2).Select(i => Preview(grid, i) + " / " + ProgramDomain.Column(grid, "ViewContent")[i])));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("ResultsForQuery report | TSK1 | Code: TSK1; Name: Prepare the [report]; State: New | Code: TSK1; Name: Prepare the report; State: New", program.Recorded<string>("found"));
				Assert.Contains("InvalidSearchQuery SearchQueryCannotBeParsed: \"report", program.Recorded<string>("warning"));
				Assert.Equal("Test Name 40 True", program.Recorded<string>("more"));
				Assert.Equal("Code: TSK2; Link: centriqs://viewentity/TSK1; Name: Review the budget [invoice] / Code: TSK2; Link: centriqs://viewentity/TSK1; Name: Review the budget invoice"
					+ " | Code: TSK4; Name: Send the [invoice] / Code: TSK4; Name: Send the invoice", program.Recorded<string>("saved"));
			}
		}
	}
}
