/*
 * Starts the client three times. The first run goes through the wizard, and the next two reuse its
 * saved connection through NextStart: one answers a log-on prompt, the other is given the
 * credentials as arguments. NextStart records "wizard" whenever the wizard form shows and "logOn"
 * whenever a log-on is answered. The asserts require "wizard" to be absent both times and "logOn"
 * to appear only in the run without credentials.
 */
using System.Linq;
using Allalio.Bf.Client.App.Wizard;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class ReconnectTests
	{
		private static int stage;

		// CL2: after a first start through the wizard, the next start connects to the saved server and database by
		// itself and asks only for the log-on; given user: password: dbid: it logs on without asking.
		[Fact]
		public void NextStartsReconnectAndLogOnWithoutTheWizard()
		{
			using (var first = new ProgramDomain())
			{
				first.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple" }, MainWindowTests.FirstStart);
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));

				using (var second = new ProgramDomain(first))
				{
					second.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple" }, NextStart);
					Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
					Assert.Null(second.Recorded<string>("wizard"));
					Assert.Equal("asked", second.Recorded<string>("logOn"));
					Assert.Equal("IDBfTask.Grid", second.Recorded<string>("view"));
				}

				// Also built from the first run, not the second, so it starts from the state the
				// wizard run left.
				using (var third = new ProgramDomain(first))
				{
					third.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple", "user:admin", "password:admin", "dbid:6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10" }, NextStart);
					Assert.True(third.Recorded<string>("error") == null, third.Recorded<string>("error"));
					Assert.Null(third.Recorded<string>("wizard"));
					Assert.Null(third.Recorded<string>("logOn"));
					Assert.Equal("IDBfTask.Grid", third.Recorded<string>("view"));
				}
			}
		}

		private static bool NextStart()
		{
			if (ProgramDomain.VisibleForms().OfType<BfcWizardForm>().Any())
				ProgramDomain.Record("wizard", "shown");
			// LogOn is tried before the trial button. When it answers a prompt the stage stays 0,
			// so a later call can still click TrialTryIt.
			if (stage == 0 && MainWindowTests.LogOn("admin"))
				ProgramDomain.Record("logOn", "asked");
			else if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
				stage = 1;
			else if (stage == 1 && MainWindowTests.MainWindow() != null)
			{
				var window = MainWindowTests.MainWindow();
				// The main window is recorded before it is closed; both restarts expect its view
				// to be the Task grid.
				MainWindowTests.RecordMainWindow(window);
				window.Close();
				stage = 0;
				return true;
			}
			return false;
		}
	}
}
