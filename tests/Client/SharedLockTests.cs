using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class SharedLockTests
	{
		private static int stage;

		// Edit locks of two programs on one data folder: admin edits TSK1 in the first start; anna's second start, its own
		// process, opens TSK1 (double-click on its row) read only, edited by Administrator; once admin has saved, anna
		// closes it, opens it again, renames it and saves (OK).
		[Fact]
		public void ATaskAdminEditsIsRefusedToAnnaInASecondStartUntilAdminSaves()
		{
			var ended = false;
			string failed = null, refused = null, edited = null;
			using (var first = new ProgramDomain())
			{
				var content = Path.Combine(Environment.GetEnvironmentVariable("ALLALIO_SERVER_DATA"), "content", "6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10.xml");
				var anna = new Thread(() =>
				{
					try
					{
						while (!Equals(first.Recorded<object>("editing"), true) && !ended)
							Thread.Sleep(50);
						if (ended)
							return;
						using (var second = new SecondProgram(SecondUserTests.AnnaArguments))
						{
							var trial = second.Wait("^TrialTryIt$");
							second.Click(trial, trial);
							var main = second.Wait("^Task$");
							var dialog = second.Until(() => second.Click(main, main, 420, 80, 2), "^Task \\[.*\\]$", main);
							refused = second.Text(dialog);
							first.Tell("annaRefused", true);
							while (!Equals(first.Recorded<object>("saved"), true) && !ended)
								Thread.Sleep(50);
							second.Click(dialog, second.Wait("^Cancel$", dialog));
							second.WaitClosed(dialog);
							dialog = second.Until(() => second.Click(main, main, 420, 80, 2), "^Task$", main);
							// typed into the Name box again (keys typed while the form still loads are lost) until the form is in edit mode
							edited = second.Text(second.Until(() =>
							{
								// the Name is below the editors the form shows at first: the user tabs to it from the Due above it
								second.Click(dialog, second.Wait("^Due$", dialog), 120, 7);
								second.Key("Tab", "Tab");
								second.Type("Prepare the report with anna");
							}, "^Task \\[EditMode_Edit\\]$", main));
							second.Click(dialog, second.Wait("^OK$", dialog));
							second.WaitClosed(dialog);
						}
					}
					catch (Exception ex)
					{
						failed = ex.ToString();
					}
					finally
					{
						first.Tell("annaEnded", true);
					}
				});
				anna.IsBackground = true;
				anna.Start();
				first.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					var name = dialog == null ? null : DetailViewTests.Editor(dialog, "Name");
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null)
					{
						ProgramDomain.OnRow(grid, 0);
						stage = 2;
					}
					else if (stage == 2 && name != null && name.Text == "Prepare the report")
					{
						ProgramDomain.Shown(name).Text = "Prepare the report for anna";
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.EndsWith("[EditMode_Edit]"))
					{
						ProgramDomain.Record("editing", true);
						stage = 4;
					}
					else if (stage == 4 && Equals(ProgramDomain.Told<object>("annaRefused"), true) && ProgramDomain.Click(dialog, "Save"))
						stage = 5;
					else if (stage == 5 && DetailViewTests.DialogEnded)
					{
						ProgramDomain.Record("saved", true);
						stage = 6;
					}
					else if (stage == 6 && Equals(ProgramDomain.Told<object>("annaEnded"), true))
					{
						MainWindowTests.MainWindow().Close();
						return true;
					}
					return false;
				}, 600);
				ended = true;
				anna.Join();
				Assert.True(failed == null, failed);
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.Equal("Task [STR_EditBy Administrator]", refused);
				Assert.Equal("Task [EditMode_Edit]", edited);
				Assert.Contains("Prepare the report with anna", File.ReadAllText(content));
			}
		}
	}
}
