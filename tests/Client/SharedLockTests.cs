using System.Threading;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class SharedLockTests
	{
		private static int stage;

		// Edit locks of two programs on one data folder: admin edits TSK1 in the first start; anna, in a second start with
		// /multiple, opens TSK1 read only, edited by Administrator; once admin has saved, anna edits and saves it.
		[Fact]
		public void ATaskAdminEditsIsRefusedToAnnaInASecondStartUntilAdminSaves()
		{
			var ended = false;
			string failed = null;
			using (var first = new ProgramDomain())
			using (var second = new ProgramDomain(first))
			{
				var anna = new Thread(() =>
				{
					while (!Equals(first.Recorded<object>("editing"), true) && !ended)
						Thread.Sleep(50);
					try
					{
						if (!ended)
							second.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple", "user:anna", "password:admin", "dbid:6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10" }, () =>
							{
								var grid = DetailViewTests.Grid();
								var dialog = DetailViewTests.Dialog();
								var name = dialog == null ? null : DetailViewTests.Editor(dialog, "Name");
								if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
									stage = 1;
								else if ((stage == 1 || stage == 3 && DetailViewTests.DialogEnded) && grid != null && dialog == null)
								{
									ProgramDomain.OnRow(grid, 0);
									stage++;
								}
								else if (stage == 2 && name != null && dialog.Text.EndsWith("]"))
								{
									ProgramDomain.Record("refused", dialog.Text);
									stage = 3;
								}
								else if (stage == 3 && Equals(ProgramDomain.Told<object>("adminSaved"), true) && dialog != null)
									dialog.Close();
								else if (stage == 4 && name != null && name.Text == "Prepare the report for anna")
								{
									name.Text = "Prepare the report with anna";
									stage = 5;
								}
								else if (stage == 5 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Save"))
								{
									ProgramDomain.Record("edited", dialog.Text);
									stage = 6;
								}
								else if (stage == 6 && DetailViewTests.DialogEnded)
								{
									MainWindowTests.MainWindow().Close();
									return true;
								}
								return false;
							});
					}
					catch (System.Exception ex)
					{
						failed = ex.ToString();
					}
					first.Tell("annaEnded", true);
				});
				// hands each program the other's signal
				var relay = new Thread(() =>
				{
					for (; !ended; Thread.Sleep(50))
					{
						if (second.Recorded<string>("refused") != null) first.Tell("annaRefused", true);
						if (Equals(first.Recorded<object>("saved"), true)) second.Tell("adminSaved", true);
					}
				});
				anna.IsBackground = relay.IsBackground = true;
				anna.Start();
				relay.Start();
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
						name.Text = "Prepare the report for anna";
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
				}, 90);
				ended = true;
				anna.Join();
				Assert.True(failed == null, failed);
				Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.Equal("Task [STR_EditBy Administrator]", second.Recorded<string>("refused"));
				Assert.Equal("Task [EditMode_Edit]", second.Recorded<string>("edited"));
			}
		}
	}
}
