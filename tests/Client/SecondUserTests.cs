using System.Linq;
using System.Threading;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class SecondUserTests
	{
		private static int stage;

		// CL20, CC12 with two programs on one data folder: admin (subscribed by the seed to Tasks named "Call the client")
		// waits on the Task list; a second start with /multiple logs on as anna and renames TSK1 so; admin's alert pops up
		// with the change by Anna and the status bar counts one unread.
		[Fact]
		public void ATaskChangedByAnnaInASecondStartPopsUpAnAlertForAdmin()
		{
			var ended = false;
			string failed = null;
			using (var first = new ProgramDomain())
			using (var second = new ProgramDomain(first))
			{
				var anna = new Thread(() =>
				{
					while (!Equals(first.Recorded<object>("ready"), true) && !ended)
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
								else if (stage == 1 && grid != null)
								{
									ProgramDomain.OnRow(grid, 0);
									stage = 2;
								}
								else if (stage == 2 && name != null && name.Text == "Prepare the report")
								{
									name.Text = "Call the client";
									stage = 3;
								}
								else if (stage == 3 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Save"))
									stage = 4;
								else if (stage == 4 && DetailViewTests.DialogEnded)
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
					// the first program ends (and writes the shared local settings) only after the second has
					first.Tell("annaEnded", true);
				});
				anna.IsBackground = true;
				anna.Start();
				first.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && DetailViewTests.Grid() != null)
					{
						ProgramDomain.Record("ready", true);
						stage = 2;
					}
					else if (stage == 2 && NotificationTests.Alert() != null && !NotificationTests.StatusBar(window).StartsWith("YouNotHave"))
					{
						var alert = NotificationTests.Alert();
						ProgramDomain.Record("alert", alert.Text + ": " + MainWindowTests.Texts(alert));
						ProgramDomain.Record("unread", NotificationTests.StatusBar(window));
						stage = 3;
					}
					else if (stage == 3 && Equals(ProgramDomain.Told<object>("annaEnded"), true))
					{
						window.Close();
						return true;
					}
					return false;
				}, 90);
				ended = true;
				anna.Join();
				Assert.True(failed == null, failed);
				Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.Contains("Task TSK1 changed by Anna: Name", first.Recorded<string>("alert"));
				Assert.StartsWith("YouHaveUnreadNotifications 1", first.Recorded<string>("unread"));
			}
		}
	}
}
