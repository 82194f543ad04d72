using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class EntityTemplateTests
	{
		private static int stage;

		/// <summary>The grid of the window's template list (templates true) or of its Task list.</summary>
		internal static DataGridView ViewGrid(Form window, bool templates)
		{
			return window == null ? null : ProgramDomain.AllControls(window).OfType<DataGridView>().FirstOrDefault(i =>
				i.Parent is Allalio.Bf.Client.Mvc.MvcTemplateControl && ((Allalio.Bf.Client.Mvc.MvcTemplateControl)i.Parent).Template.View.ViewInfo != null
				&& ((Allalio.Bf.Client.Mvc.MvcTemplateControl)i.Parent).Template.View.ViewInfo.Caption == (templates ? "Templates" : "Task"));
		}

		/// <summary>Drops what a drag of the grid's rows carries on the empty space of the target grid, as a drag with the mouse ends there.</summary>
		internal static void DropOnEmptySpace(DataGridView grid, DataGridView target)
		{
			var data = ((Allalio.Bf.Client.Mvc.Host.MvcGridViewBase)((Allalio.Bf.Client.Mvc.MvcTemplateControl)grid.Parent).Template.View).DragData();
			var point = target.PointToScreen(new System.Drawing.Point(target.Width / 2, target.Height - 5));
			var args = new DragEventArgs(data, 0, point.X, point.Y, DragDropEffects.Move | DragDropEffects.Copy, DragDropEffects.Move);
			const BindingFlags Protected = BindingFlags.NonPublic | BindingFlags.Instance;
			target.BeginInvoke((Action)(() =>
			{
				typeof(Control).GetMethod("OnDragOver", Protected).Invoke(target, new object[] { args });
				if (args.Effect == DragDropEffects.Move)
					typeof(Control).GetMethod("OnDragDrop", Protected).Invoke(target, new object[] { args });
			}));
		}

		// CC15: a Task dragged onto the empty space of the template list makes a template of that name holding a copy of it
		// (the Task list still shows its own Tasks only); Add from the template prefills a new Task from the copy; a
		// double-click on the template opens its edit mode: the list shows the template's Tasks, the caption its name; Add Sub
		// Item adds a Task to it.
		[Fact]
		public void ATemplateMadeByDraggingATaskPrefillsANewTask()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = ViewGrid(window, false);
					var templates = ViewGrid(window, true);
					var dialog = DetailViewTests.Dialog();
					var fields = dialog == null ? null : ProgramDomain.AllControls(dialog).OfType<DataGridView>().FirstOrDefault(i => i.RowCount == 3);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && grid.RowCount == 3 && templates != null)
					{
						ProgramDomain.Shown(grid).CurrentCell = grid[grid.CurrentCell.ColumnIndex, 0];
						DropOnEmptySpace(grid, templates);
						stage = 2;
					}
					else if (stage == 2 && ProgramDomain.ClickButton("OK", f => ProgramDomain.Shown(f.Controls.OfType<TextBox>().First()).Text = "Weekly report"))
						stage = 3;
					else if (stage == 3 && fields != null)
					{
						// the duplicate options show the Folder combo to choose from
						var folder = DetailViewTests.Editor(dialog, "Folder");
						ProgramDomain.Record("folder", folder.Visible + " " + folder.Enabled);
						if (ProgramDomain.ClickButton("OK"))
							stage = 4;
					}
					else if (stage == 4 && DetailViewTests.DialogEnded && templates.RowCount == 1 && ProgramDomain.Item(window, "Weekly report") != null)
					{
						var template = (Allalio.Bf.Configuration.EntityTemplates.IDBfEntityTemplate)((Allalio.Bf.Client.Mvc.Host.MvcGridViewBase)((Allalio.Bf.Client.Mvc.MvcTemplateControl)templates.Parent).Template.View).GetDataObject(0);
						ProgramDomain.Record("lists", (template == null ? "?" : template.Name + " " + template.ItemsCount) + " | " + string.Join(", ", ProgramDomain.Column(grid, "Code")));
						window.BeginInvoke((Action)(() => ProgramDomain.Click(window, "Weekly report")));
						stage = 5;
					}
					else if (stage == 5 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						ProgramDomain.Record("new", DetailViewTests.Editor(dialog, "Code").Text + " " + DetailViewTests.Editor(dialog, "Name").Text);
						dialog.Close();
						stage = 6;
					}
					else if (stage == 6 && DetailViewTests.DialogEnded)
					{
						// a double-click on the template opens its edit mode
						var column = templates.Columns.Cast<DataGridViewColumn>().First(i => i.Visible).Index;
						var cell = templates.GetCellDisplayRectangle(column, 0, false);
						ProgramDomain.Shown(templates).CurrentCell = templates[column, 0];
						templates.BeginInvoke((Action)(() => typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(templates,
							new object[] { new MouseEventArgs(MouseButtons.Left, 2, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0) })));
						stage = 7;
					}
					else if (stage == 7 && grid.RowCount == 1 && window.Text != "Task" && ProgramDomain.Item(window, "Add Sub Item") != null)
					{
						ProgramDomain.Record("mode", ProgramDomain.Column(grid, "Name")[0] + " | " + window.Text);
						// Add Sub Item adds a Task to the template
						window.BeginInvoke((Action)ProgramDomain.Item(window, "Add Sub Item").PerformClick);
						stage = 8;
					}
					else if (stage == 8 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "Check the figures";
						ProgramDomain.ClickButton("OK");
						stage = 9;
					}
					else if (stage == 9 && DetailViewTests.DialogEnded && grid.RowCount == 2)
					{
						ProgramDomain.Record("added", string.Join(", ", ProgramDomain.Column(grid, "Name")) + " | " + ProgramDomain.VisibleForms().Length);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("True True", program.Recorded<string>("folder"));
				Assert.Equal("Weekly report 1 | TSK1, TSK2, TSK3", program.Recorded<string>("lists"));
				Assert.Equal("TSK5 Prepare the report", program.Recorded<string>("new"));
				Assert.Equal("Prepare the report | Task STR_Template Weekly report", program.Recorded<string>("mode"));
				Assert.Equal("Prepare the report, Check the figures | 1", program.Recorded<string>("added"));
			}
		}
	}
}
