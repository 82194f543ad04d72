using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class LinksAndTemplatesTests
	{
		private static int stage;

		/// <summary>Chooses the item with the text in the combo editor of the dialog; false while it is not shown or does not list it.</summary>
		private static bool Choose(Form dialog, string name, string text)
		{
			var combo = ProgramDomain.AllControls(DetailViewTests.Editor(dialog, name)).OfType<ComboBox>().First();
			var index = combo.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(text);
			if (index < 0 || !combo.Visible || !combo.Enabled)
				return false;
			ProgramDomain.Shown(combo).SelectedIndex = index;
			return true;
		}

		/// <summary>The links list inside the detail view window.</summary>
		private static DataGridView LinksGrid(Form dialog)
		{
			return ProgramDomain.AllControls(dialog).OfType<DataGridView>().FirstOrDefault(i => i.Columns.Cast<DataGridViewColumn>().Any(c => c.HeaderText == "Title" && c.Visible));
		}

		// CC8, CC9, CC7: Link to... on TSK1 links it to TSK2; the links column of both Tasks shows the link, and a click on
		// TSK2's link opens TSK1, whose links list (shown by SubViews, alone) shows TSK2; a click on it opens TSK2.
		[Fact]
		public void LinkToLinksTwoTasksBothShowTheLinkAndItsClickOpensTheOther()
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
					// the user right-clicks TSK1's row; its popup's Link to... is taken once it shows enabled
					else if (stage == 1 && grid != null && window.Text == "Task" && grid.RowCount > 0)
					{
						var cell = grid.GetCellDisplayRectangle(grid.Columns.Cast<DataGridViewColumn>().First(i => i.Visible).Index, 0, false);
						ProgramDomain.Later(grid, () => typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(grid,
							new object[] { new MouseEventArgs(MouseButtons.Right, 1, cell.X + 2, cell.Y + 2, 0) }));
						stage = 11;
					}
					else if (stage == 11)
					{
						ProgramDomain.ShowPopup(grid, 0);
						var item = ProgramDomain.Items(grid.ContextMenuStrip.Items).FirstOrDefault(i => i.Text == "Link to..." && i.Enabled && i.Available);
						// what the step saw, for the message of a test that does not end
						ProgramDomain.Record("seen", grid.CurrentCell.RowIndex + " " + string.Join(", ", ProgramDomain.Items(grid.ContextMenuStrip.Items).Select(i => i.Text + (i.Enabled ? "" : "-"))));
						grid.ContextMenuStrip.Close();
						if (item != null)
						{
							grid.BeginInvoke((Action)item.PerformClick);
							stage = 2;
						}
					}
					else if (stage == 2 && dialog != null && Choose(dialog, "EntityType", "Task"))
					{
						ProgramDomain.Record("caption", dialog.Text);
						stage = 3;
					}
					else if (stage == 3 && Choose(dialog, "Entity", "Review the budget") && ProgramDomain.ClickButton("OK"))
						stage = 4;
					else if (stage == 4 && DetailViewTests.DialogEnded && ProgramDomain.Click(window, "Refresh"))
						stage = 5;
					else if (stage == 5 && ProgramDomain.Column(grid, "LinkItems")[1] != "")
					{
						ProgramDomain.Record("links", string.Join(" / ", ProgramDomain.Column(grid, "LinkItems")));
						ListTests.ClickCell(grid, 1, "LinkItems");
						stage = 6;
					}
					// the links list is one of the record's sub views: the status bar's SubViews shows it
					else if (stage == 6 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text == "TSK1" && LinksGrid(dialog) != null && ProgramDomain.Click(dialog, "Links"))
						stage = 10;
					else if (stage == 10 && LinksGrid(dialog).Visible && LinksGrid(dialog).RowCount > 0)
					{
						ProgramDomain.Record("record links", string.Join(", ", ProgramDomain.Column(LinksGrid(dialog), "Title")));
						// the lists shown and their toolbars, none drawn over another
						var shown = ProgramDomain.AllControls(dialog).OfType<DataGridView>().Where(i => i.Visible).ToList();
						var bars = ProgramDomain.AllControls(dialog).OfType<ToolStrip>().Where(i => i.Visible && !(i is MenuStrip) && !(i is StatusStrip))
							.Select(i => i.RectangleToScreen(i.ClientRectangle)).ToList();
						ProgramDomain.Record("shown", shown.Count + " " + bars.Count(i => bars.Count(j => j.IntersectsWith(i)) > 1));
						ListTests.ClickCell(LinksGrid(dialog), 0, "Title");
						stage = 7;
					}
					else if (stage == 7 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text == "TSK2")
					{
						ProgramDomain.Record("opened", "TSK1, then TSK2");
						ProgramDomain.ClickButton("Cancel");
						stage = 8;
					}
					else if (stage == 8 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text == "TSK1" && ProgramDomain.ClickButton("Cancel"))
						stage = 9;
					else if (stage == 9 && DetailViewTests.DialogEnded)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("AddLinkTo 'TSK1'", program.Recorded<string>("caption"));
				Assert.Equal("Review the budget / Prepare the report / ", program.Recorded<string>("links"));
				Assert.Equal("Review the budget", program.Recorded<string>("record links"));
				Assert.Equal("1 0", program.Recorded<string>("shown"));
				Assert.Equal("TSK1, then TSK2", program.Recorded<string>("opened"));
			}
		}
	}
}
