using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class OptionsTests
	{
		private static int stage;

		// the list of the options page with the name (a view of favourites)
		private static DataGridView List(Form form, string name)
		{
			return ProgramDomain.AllControls(ProgramDomain.AllControls(form).First(i => i.Name == name)).OfType<DataGridView>().First();
		}

		// CC19: Options opens from the main window's menu with the pages of the code; a working time ending before it
		// starts is refused with the options' message; the saved auto-refresh, working time and favourite view are there
		// again after a restart.
		[Fact]
		public void OptionsOpenAndRefuseAWorkingTimeEndingBeforeItStarts()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && DetailViewTests.Grid() != null && ProgramDomain.Item(window, "Options") != null)
					{
						ProgramDomain.AnswerNextDialog("OK", form =>
						{
							ProgramDomain.Record("options", form.Text + " | " + string.Join(",", ProgramDomain.AllControls(form).Where(i => i.Name == "RefreshMainViewEnabled" || i.Name == "WorkTimeStart" || i.Name == "FavoritesComment").Select(i => i.Name)));
							DetailViewTests.Editor(form, "WorkTimeStart").EditValue = new DateTimeOffset(DateTime.Today.AddHours(18));
							DetailViewTests.Editor(form, "WorkTimeEnd").EditValue = new DateTimeOffset(DateTime.Today.AddHours(9));
						});
						ProgramDomain.AnswerNextDialog("OK", form => ProgramDomain.Record("refused", MainWindowTests.Texts(form)));
						ProgramDomain.AnswerNextDialog("OK", form =>
						{
							DetailViewTests.Editor(form, "WorkTimeEnd").EditValue = new DateTimeOffset(DateTime.Today.AddHours(20));
							DetailViewTests.Editor(form, "RefreshMainViewEnabled").EditValue = true;
							// a double click on a view of the available ones makes it a favourite
							var available = List(form, "FavoritesAll");
							ProgramDomain.OnRow(available, Array.IndexOf(ProgramDomain.Column(available, "ViewName"), "Folder"));
						});
						// the options window is modal: the click returns once it is closed
						ProgramDomain.Click(window, "Options");
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				}, 40);
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("UserOptionsView | RefreshMainViewEnabled,FavoritesComment,WorkTimeStart", program.Recorded<string>("options"));
				Assert.Contains("InvalidWorkingTimeRange", program.Recorded<string>("refused"));

				// the saved options are read back at the next start
				using (var restart = new ProgramDomain(program))
				{
					restart.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
					{
						var window = MainWindowTests.MainWindow();
						if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
							stage = 1;
						else if (stage == 1 && DetailViewTests.Grid() != null && ProgramDomain.Item(window, "Options") != null)
						{
							ProgramDomain.AnswerNextDialog("Cancel", form => ProgramDomain.Record("kept", DetailViewTests.Editor(form, "RefreshMainViewEnabled").EditValue + " " + DetailViewTests.Editor(form, "WorkTimeStart").EditValue
								+ " " + string.Join(",", ProgramDomain.Column(List(form, "FavoritesChecked"), "ViewName"))));
							ProgramDomain.Click(window, "Options");
							window.Close();
							stage = 0;
							return true;
						}
						return false;
					}, 40);
					Assert.True(restart.Recorded<string>("error") == null, restart.Recorded<string>("error"));
					Assert.Equal("True " + new DateTimeOffset(DateTime.Today.AddHours(18)) + " Folder", restart.Recorded<string>("kept"));
				}
			}
		}
	}
}
