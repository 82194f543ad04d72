using System;
using System.Linq;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class PresetsAndLookupTests
	{
		private static int stage;

		// CC24 preset counter: the Task list's Presets offer the sample's counter preset "Filed" with the number of Tasks in a
		// folder, counted by the server for BfcEntityViewPresetsCounterProvider; choosing it leaves those Tasks.
		[Fact]
		public void ACounterPresetShowsHowManyTasksItSelects()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && ProgramDomain.Click(window, "Filed (2)"))
						stage = 2;
					else if (stage == 2 && grid.RowCount == 2)
					{
						ProgramDomain.Record("codes", string.Join(", ", ProgramDomain.Column(grid, "Code")));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				}, 40);

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("TSK1, TSK2", program.Recorded<string>("codes"));
			}
		}
	}
}
