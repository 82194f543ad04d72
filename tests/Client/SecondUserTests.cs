using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class SecondUserTests
	{
		internal static readonly string[] AnnaArguments = { "/multiple", "user:anna", "password:admin", "dbid:6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10" };
		private static int stage;
		private static int round;

		// CL1 /multiple, CL20, CC1, CC12 with two programs on one data folder, the second its own process as a user starts
		// it: admin (subscribed by the seed to Tasks named "Call the client") waits on the Task list; anna's second start
		// opens TSK1 (double-click on its row) and renames it so: admin opens TSK1 read only, edited by Anna; anna saves (OK),
		// admin's alert pops up with the change by Anna and the status bar counts one unread. Then, turn by turn, anna
		// renames and saves TSK1 and admin TSK2 while the other's notification poll runs: neither program crashes.
		[Fact]
		public void ATaskChangedByAnnaInASecondStartPopsUpAnAlertForAdmin()
		{
			const int rounds = 4;
			var ended = false;
			string failed = null, annaCrashes = null;
			var annaRan = false;
			using (var first = new ProgramDomain())
			{
				var adminAppData = Environment.GetEnvironmentVariable("ALLALIO_APPDATA");
				var anna = new Thread(() =>
				{
					try
					{
						while (!Equals(first.Recorded<object>("ready"), true) && !ended)
							Thread.Sleep(50);
						if (ended)
							return;
						using (var second = new SecondProgram(AnnaArguments))
						{
							var trial = second.Wait("^TrialTryIt$");
							second.Click(trial, trial);
							var main = second.Wait("^Task$");
							for (var turn = 1; turn <= rounds && !ended; turn++)
							{
								var dialog = second.Until(() => second.Click(main, main, 420, 80, 2), "^Task$", main);
								// the Name box, right of its label
								// typed into the Name box (again, while the form still loads and loses the keys) until the form is in edit mode
								second.Until(() =>
								{
									// the Name is below the editors the form shows at first: the user tabs to it from the Due above it
									second.Click(dialog, second.Wait("^Due$", dialog), 120, 7);
									second.Key("Tab", "Tab");
									second.Type(turn % 2 == 1 ? "Call the client" : "Prepare the report");
								}, "^Task \\[EditMode_Edit\\]$", main);
								if (turn == 1)
								{
									first.Tell("annaEditing", true);
									while (first.Recorded<string>("refused") == null && !ended)
										Thread.Sleep(50);
								}
								second.Click(dialog, second.Wait("^OK$", dialog));
								second.WaitClosed(dialog);
								first.Tell("annaSaved", turn);
								while (!Equals(first.Recorded<object>("adminSaved"), turn) && !ended)
									Thread.Sleep(50);
							}
							annaRan = second.Running;
							annaCrashes = string.Join(Environment.NewLine, second.Crashes.Select(File.ReadAllText));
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
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					var name = dialog == null ? null : DetailViewTests.Editor(dialog, "Name");
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null)
					{
						ProgramDomain.Record("ready", true);
						stage = 2;
					}
					else if (stage == 2 && Equals(ProgramDomain.Told<object>("annaEditing"), true) && dialog == null)
					{
						ProgramDomain.OnRow(grid, 0);
						stage = 3;
					}
					else if (stage == 3 && name != null && dialog.Text.EndsWith("]"))
					{
						// anna's unsaved typing is not seen
						ProgramDomain.Record("refused", dialog.Text + " " + name.Text);
						dialog.Close();
						stage = 4;
					}
					else if (stage == 4 && NotificationTests.Alert() != null && !NotificationTests.StatusBar(window).StartsWith("YouNotHave"))
					{
						ProgramDomain.Record("alert", NotificationTests.Alert().Text + ": " + MainWindowTests.Texts(NotificationTests.Alert()));
						ProgramDomain.Record("unread", NotificationTests.StatusBar(window));
						round = 1;
						stage = 5;
					}
					else if (stage == 5 && Equals(ProgramDomain.Told<object>("annaSaved"), round) && DetailViewTests.DialogEnded && dialog == null)
					{
						ProgramDomain.OnRow(grid, 1);
						stage = 6;
					}
					else if (stage == 6 && name != null && name.Text != "")
					{
						ProgramDomain.Shown(name).Text = "Review the plan " + round;
						stage = 7;
					}
					else if (stage == 7 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Save"))
						stage = 8;
					else if (stage == 8 && DetailViewTests.DialogEnded)
					{
						ProgramDomain.Record("adminSaved", round);
						stage = round++ < rounds ? 5 : 9;
					}
					else if (stage == 9 && Equals(ProgramDomain.Told<object>("annaEnded"), true))
					{
						window.Close();
						return true;
					}
					return false;
				}, 600);
				ended = true;
				anna.Join();
				Assert.True(failed == null, failed);
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.True(annaRan, "anna's program ended");
				Assert.True(annaCrashes == "", annaCrashes);
				var adminCrashes = Directory.GetFiles(adminAppData, "crash_*", SearchOption.AllDirectories);
				Assert.True(adminCrashes.Length == 0, string.Join(Environment.NewLine, adminCrashes.Select(File.ReadAllText)));
				Assert.Equal("Task [STR_EditBy Anna] Prepare the report", first.Recorded<string>("refused"));
				Assert.Contains("Task TSK1 changed by Anna: Name", first.Recorded<string>("alert"));
				Assert.StartsWith("YouHaveUnreadNotifications 1", first.Recorded<string>("unread"));
				Assert.Equal(rounds, first.Recorded<object>("adminSaved"));
			}
		}
	}
}
