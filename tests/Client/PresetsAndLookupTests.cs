using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class PresetsAndLookupTests
	{
		private static int stage;

		// CC24 preset counter: the Task list's Presets offer the sample's counter preset "Filed" with the number of Tasks in a
		// folder, counted by the server for BfcEntityViewPresetsCounterProvider; choosing it leaves those Tasks. CC25: the User
		// combo of TSK1 (Administrator) leaves out the deleted Olga.
		[Fact]
		public void ACounterPresetShowsHowManyTasksItSelects()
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
					else if (stage == 1 && grid != null && ProgramDomain.Click(window, "Filed (2)"))
						stage = 2;
					else if (stage == 2 && grid.RowCount == 2)
					{
						ProgramDomain.Record("codes", string.Join(", ", ProgramDomain.Column(grid, "Code")));
						ProgramDomain.OnRow(grid, 0, Keys.Return);
						stage = 3;
					}
					else if (stage == 3 && dialog != null && ProgramDomain.AllControls(dialog).OfType<DevExpress.XtraEditors.BaseEdit>().Any(i => i.Name == "User" && i.Text == "Administrator"))
					{
						ProgramDomain.Record("users", string.Join(", ", ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "User")).OfType<ComboBox>().First().Items.Cast<object>()));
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
				Assert.Equal("TSK1, TSK2", program.Recorded<string>("codes"));
				Assert.Equal("Administrator, Anna", program.Recorded<string>("users"));
			}
		}
	}
}
