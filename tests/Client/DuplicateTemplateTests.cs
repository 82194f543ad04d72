using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class DuplicateTemplateTests
	{
		private static int stage;

		/// <summary>The enabled items with the text of the window's first menu or toolbar that has any, in their order.</summary>
		private static ToolStripItem[] Items(Form window, string text)
		{
			return ProgramDomain.AllControls(window).OfType<ToolStrip>().Select(i => ProgramDomain.Items(i.Items)
				.Where(j => j.Text == text && j.Enabled && j.Available).ToArray()).FirstOrDefault(i => i.Length > 0) ?? new ToolStripItem[0];
		}

		// CC15: "Duplicate Template..." of the template list's popup menu, confirmed, makes a second template of the same name
		// holding a copy of the template's Task, and opens it in edit mode; Add from the copy prefills a new Task.
		[Fact]
		public void DuplicateTemplateMakesACopyThatPrefillsANewTask()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = EntityTemplateTests.ViewGrid(window, false);
					var templates = EntityTemplateTests.ViewGrid(window, true);
					var dialog = DetailViewTests.Dialog();
					var fields = dialog == null ? null : ProgramDomain.AllControls(dialog).OfType<DataGridView>().FirstOrDefault(i => i.RowCount == 3);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && grid.RowCount == 3 && templates != null)
					{
						ProgramDomain.Shown(grid).CurrentCell = grid[grid.CurrentCell.ColumnIndex, 0];
						EntityTemplateTests.DropOnEmptySpace(grid, templates);
						stage = 2;
					}
					else if (stage == 2 && ProgramDomain.ClickButton("OK", f => ProgramDomain.Shown(f.Controls.OfType<TextBox>().First()).Text = "Weekly report"))
						stage = 3;
					else if (stage == 3 && fields != null && ProgramDomain.ClickButton("OK"))
						stage = 4;
					else if (stage == 4 && DetailViewTests.DialogEnded && templates.RowCount == 1 && Items(window, "Weekly report").Length == 1)
					{
						ProgramDomain.Shown(templates).CurrentCell = templates[templates.Columns.Cast<DataGridViewColumn>().First(i => i.Visible).Index, 0];
						// the menu opened at the row's right end, near the screen's right edge, shows whole on the screen
						ProgramDomain.ShowPopup(templates, 0, true);
						ProgramDomain.Record("menu", Screen.FromControl(templates).Bounds.Contains(templates.ContextMenuStrip.Bounds));
						var item = ProgramDomain.Items(templates.ContextMenuStrip.Items).FirstOrDefault(i => i.Text == "Duplicate Template..." && i.Enabled && i.Available);
						templates.ContextMenuStrip.Close();
						if (item != null)
						{
							ProgramDomain.AnswerNextDialog("Yes", form => ProgramDomain.Record("question", MainWindowTests.Texts(form)));
							templates.BeginInvoke((Action)item.PerformClick);
							stage = 5;
						}
					}
					else if (stage == 5 && templates.RowCount == 2 && grid.RowCount == 1 && window.Text != "Task")
					{
						// the copy is focused and open in edit mode: the list shows the copy's Task
						var rows = Enumerable.Range(0, 2).Select(i => (Allalio.Bf.Configuration.EntityTemplates.IDBfEntityTemplate)((Allalio.Bf.Client.Mvc.Host.MvcGridViewBase)
							((Allalio.Bf.Client.Mvc.MvcTemplateControl)templates.Parent).Template.View).GetDataObject(i)).ToArray();
						ProgramDomain.Record("copy", string.Join(", ", rows.Select(i => i.Name + " " + i.ItemsCount)) + " | " + templates.CurrentCell.RowIndex + " | "
							+ ProgramDomain.Column(grid, "Code")[0] + " " + ProgramDomain.Column(grid, "Name")[0]);
						// a double-click on the copy closes its edit mode
						ProgramDomain.OnRow(templates, templates.CurrentCell.RowIndex);
						stage = 6;
					}
					else if (stage == 6 && window.Text == "Task" && grid.RowCount == 3 && Items(window, "Weekly report").Length == 2)
					{
						// the second choice of Add is the copy
						window.BeginInvoke((Action)Items(window, "Weekly report")[1].PerformClick);
						stage = 7;
					}
					else if (stage == 7 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						ProgramDomain.Record("new", DetailViewTests.Editor(dialog, "Code").Text + " " + DetailViewTests.Editor(dialog, "Name").Text);
						dialog.Close();
						stage = 8;
					}
					else if (stage == 8 && DetailViewTests.DialogEnded)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.True(program.Recorded<bool>("menu"));
				Assert.Contains("Weekly report", program.Recorded<string>("question"));
				Assert.Equal("Weekly report 1, Weekly report 1 | 1 | TSK5 Prepare the report", program.Recorded<string>("copy"));
				Assert.Equal("TSK6 Prepare the report", program.Recorded<string>("new"));
			}
		}
	}
}
