/*
 * Runs two clients at the same time from domains that share the first. The test thread runs the
 * first client, and a background thread runs the second. The two hand off through values. The
 * first records "ready" once its role list shows four rows. The adder waits for that, adds a user
 * in the second client, then tells the first. The first clicks Refresh and records the Name column
 * once the list has five rows. Both shared flags are checked only after the first run returns and
 * the thread is joined.
 */
using System.Linq;
using System.Threading;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class SharedUsersTests
	{
		private static int stage;

		// Two programs on one data folder: admin's role list is open in the first start; a second start with
		// /multiple adds the user Jane there; Refresh in the first, still running, then lists Jane too.
		[Fact]
		public void AUserAddedInASecondStartIsListedByTheFirstAfterRefresh()
		{
			var ended = false;
			string failed = null;
			using (var first = new ProgramDomain())
			using (var second = new ProgramDomain(first))
			{
				var adder = new Thread(() =>
				{
					// Polls every 50 ms. ended lets the thread stop waiting if the first run
					// returned without ever recording "ready".
					while (!Equals(first.Recorded<object>("ready"), true) && !ended)
						Thread.Sleep(50);
					try
					{
						if (!ended)
							second.Run("Allalio.Bf.Client.App.exe", PermissionTests.RoleListArguments, () =>
							{
								var window = MainWindowTests.MainWindow();
								var grid = DetailViewTests.Grid();
								var dialog = DetailViewTests.Dialog();
								if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
									stage = 1;
								else if (stage == 1 && grid != null && window.Text.StartsWith("Role") && grid.RowCount == 4 && ProgramDomain.Item(window, "Add") != null)
								{
									PermissionTests.Add(window, "User");
									stage = 2;
								}
								else if (stage == 2 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "Password"))
								{
									ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Login")).Text = "jane";
									ProgramDomain.Shown(DetailViewTests.Editor(dialog, "DisplayName")).Text = "Jane";
									ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Password")).Text = "first";
									ProgramDomain.Shown(DetailViewTests.Editor(dialog, "ConfirmationPassword")).Text = "first";
									ProgramDomain.ClickButton("OK");
									stage = 3;
								}
								else if (stage == 3 && DetailViewTests.DialogEnded && grid.RowCount == 5)
								{
									window.Close();
									return true;
								}
								return false;
							});
					}
					catch (System.Exception ex)
					{
						failed = ex.ToString();
					}
					// This runs after a failure too, so the first run's stage 2, which waits for
					// this value, is always released. The exception text goes to failed for the
					// assertion below.
					first.Tell("janeAdded", true);
				});
				// As a background thread, it does not keep the process alive if it is still
				// waiting when the test ends.
				adder.IsBackground = true;
				adder.Start();
				first.Run("Allalio.Bf.Client.App.exe", PermissionTests.RoleListArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && window.Text.StartsWith("Role") && grid.RowCount == 4)
					{
						ProgramDomain.Record("ready", true);
						stage = 2;
					}
					else if (stage == 2 && Equals(ProgramDomain.Told<object>("janeAdded"), true) && ProgramDomain.Click(window, "Refresh"))
						stage = 3;
					else if (stage == 3 && grid.RowCount == 5)
					{
						ProgramDomain.Record("rows", string.Join(", ", ProgramDomain.Column(grid, "Name")));
						window.Close();
						return true;
					}
					return false;
				});
				// Set before Join, so a thread still waiting for "ready" leaves its loop and Join
				// returns.
				ended = true;
				adder.Join();
				Assert.True(failed == null, failed);
				Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.Equal("Managers, Staff, Administrator, Anna, Jane", first.Recorded<string>("rows"));
			}
		}
	}
}
