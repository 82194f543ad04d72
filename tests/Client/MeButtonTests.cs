/*
 * Opens archivation rule ARC1 from a start url and switches its entity from Folder to Task. It
 * then picks the filter column User, clicks the button in the filter value editor, saves, and
 * reads the stored filter back from the list. The controls are looked up again on every call by
 * the Name of their parent editor, so each one is null until its editor is shown.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class MeButtonTests
	{
		private static int stage;

		// CL16 "Me" editor button: in the archivation rule ARC1, set to Tasks, the filter's User column gets a value editor
		// with the logged-on user's button (BfUserPropertyController); a click puts admin into the filter, which is saved.
		[Fact]
		public void TheMeButtonOfAFiltersUserColumnPutsTheLoggedOnUserIntoTheFilter()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments.Concat(new[] { "/url:pritenex://findentity/ARC1" }).ToArray(), () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					// With no dialog open, an empty array keeps the lookups below null instead of
					// failing.
					var controls = dialog == null ? new Control[0] : ProgramDomain.AllControls(dialog);
					var entity = controls.OfType<ComboBox>().FirstOrDefault(i => i.Parent != null && i.Parent.Name == "EntityMetaName");
					var column = controls.OfType<ComboBox>().FirstOrDefault(i => i.Parent != null && i.Parent.Name == "FilterColumn");
					var me = controls.OfType<Button>().FirstOrDefault(i => i.Parent != null && i.Parent.Name == "FilterValue");
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && window.Text.StartsWith("Archivation rule"))
					{
						ProgramDomain.OnRow(grid, 0);
						stage = 2;
					}
					else if (stage == 2 && entity != null && entity.Items.Count > 0 && entity.Text == "Folder")
					{
						ProgramDomain.Shown(entity).SelectedItem = entity.Items.Cast<object>().First(i => i.ToString() == "Task");
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.EndsWith("[EditMode_Edit]") && column != null && column.Items.Cast<object>().Any(i => i.ToString() == "User"))
					{
						ProgramDomain.Shown(column).SelectedItem = column.Items.Cast<object>().First(i => i.ToString() == "User");
						stage = 4;
					}
					else if (stage == 4 && me != null && me.CanSelect)
					{
						ProgramDomain.Record("button", me.Text);
						me.PerformClick();
						stage = 5;
					}
					else if (stage == 5 && DetailViewTests.Editor(dialog, "Filter").Text.StartsWith("[User]") && ProgramDomain.Click(dialog, "Save"))
						stage = 6;
					else if (stage == 6 && DetailViewTests.DialogEnded && ProgramDomain.Column(grid, "EntityMetaName")[0] == "Task")
					{
						ProgramDomain.Record("saved", ProgramDomain.Column(grid, "Filter")[0]);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Administrator", program.Recorded<string>("button"));
				Assert.Equal("[User] = {5a0c6a41-93f4-4d71-9c55-0b1e1c000002}", program.Recorded<string>("saved"));
			}
		}
	}
}
