using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.App.Wizard;
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Bf.Client.Mvc.Host;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class MainWindowTests
	{
		private const string SampleDatabaseId = "6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10";
		private static int stage;

		// CL3, CL5, CL6, CL7, CL15: a first start on a fresh data folder goes through the wizard's Local mode, the log-on
		// (a wrong password is refused with the server's message), the trial notice, then the main window shows the
		// sample database's start view with the menus of the program's main ribbon layout; closing saves the position.
		[Fact]
		public void FirstStartConnectsThroughTheWizardAndOpensTheStartView()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple" }, FirstStart);

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("LocalServer", program.Recorded<string>("mode"));
				Assert.Equal("Sample, Archive", program.Recorded<string>("databases"));
				Assert.Contains("InvalidUserNameOrPassword", program.Recorded<string>("logOnError"));
				Assert.Contains("ItIsTrialVersion 29", program.Recorded<string>("trial"));
				Assert.Equal("IDBfTask.Grid", program.Recorded<string>("view"));
				Assert.Equal("TSK1, TSK2, TSK3", program.Recorded<string>("codes"));
				Assert.Equal("ApplicationMenu General PageHeaderItems QuickItems", program.Recorded<string>("menus"));
				// the view's own actions are there; those of controllers not attached to a task list are not
				Assert.Contains("Refresh", program.Recorded<string>("generalItems"));
				Assert.DoesNotContain("MarkAllRead", program.Recorded<string>("generalItems"));
				Assert.Contains("Exit", program.Recorded<string>("applicationItems"));
				Assert.Single(Directory.GetFiles(Environment.GetEnvironmentVariable("ALLALIO_APPDATA"), "*.pos"));
			}
		}

		/// <summary>The step of a first start (wizard, log-on, trial) up to the main window, which it records and closes.</summary>
		internal static bool FirstStart()
		{
			var wizard = ProgramDomain.VisibleForms().OfType<BfcWizardForm>().FirstOrDefault();
			var page = wizard == null ? (BfcWizardPage?)null : ((IBfcWizardForm)wizard).ActivePage;
			if (stage == 0 && page == BfcWizardPage.Welcome && ProgramDomain.ClickButton("Next >"))
				stage = 1;
			else if (stage == 1 && page == BfcWizardPage.ServerSearchMode)
			{
				ProgramDomain.Record("mode", ((IBfcWizardForm)wizard).LocalServerButtonChecked ? "LocalServer" : "other");
				if (ProgramDomain.ClickButton("Next >"))
					stage = 2;
			}
			else if (stage == 2 && page == BfcWizardPage.DatabaseChoice)
			{
				ProgramDomain.Record("databases", string.Join(", ", ((IBfcWizardForm)wizard).ServerDatabaseInfos.Select(i => i.DatabaseName)));
				if (ProgramDomain.ClickButton("Next >"))
					stage = 3;
			}
			else if (stage == 3 && LogOn("wrong"))
				stage = 4;
			else if (stage == 4 && LogOnError() != "" && LogOn("admin"))
				stage = 5;
			else if (stage == 5 && page == BfcWizardPage.FinishPage && ProgramDomain.ClickButton("Finish"))
				stage = 6;
			else if (stage == 6 && ProgramDomain.ClickButton("TrialTryIt", form => ProgramDomain.Record("trial", Texts(form))))
				stage = 7;
			else if (stage == 7 && MainWindow() != null)
			{
				var window = MainWindow();
				RecordMainWindow(window);
				window.Close();
				stage = 0;
				return true;
			}
			return false;
		}

		/// <summary>Fills the log-on dialog with admin and the password and clicks OK; false while it is not open.</summary>
		internal static bool LogOn(string password)
		{
			if (LogOnError() == null)
				return false;
			return ProgramDomain.ClickButton("OK", form =>
			{
				ProgramDomain.Record("logOnError", LogOnError());
				var boxes = ProgramDomain.AllControls(form).OfType<TextBox>().ToArray();
				ProgramDomain.Shown(boxes[0]).Text = "admin";
				ProgramDomain.Shown(boxes[1]).Text = password;
			});
		}

		private static string LogOnError()
		{
			var form = ProgramDomain.VisibleForms().FirstOrDefault(i => i.Text == "UserAuthentication");
			return form == null ? null : ProgramDomain.AllControls(form).OfType<Label>().Last().Text;
		}

		/// <summary>The texts a dialog shows (Mono's message box draws its text itself).</summary>
		internal static string Texts(Form form)
		{
			var message = form.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			return string.Join(" ", ProgramDomain.AllControls(form).Where(i => !(i is Button) && !string.IsNullOrEmpty(i.Text)).Select(i => i.Text)
				.Concat(message == null ? new string[0] : new[] { (string)message.GetValue(form) }));
		}

		internal static MvcRibbonForm MainWindow()
		{
			return ProgramDomain.VisibleForms().OfType<MvcRibbonForm>().FirstOrDefault(i => i.TemplateControl != null);
		}

		internal static void RecordMainWindow(MvcRibbonForm window)
		{
			ProgramDomain.Record("view", ((MvcTemplate)window.TemplateControl.Template).View.ViewInfo.ViewName);
			var grid = ProgramDomain.AllControls(window).OfType<DataGridView>().First();
			var code = grid.Columns.Cast<DataGridViewColumn>().First(i => i.HeaderText == "Code").Index;
			ProgramDomain.Record("codes", string.Join(", ", grid.Rows.Cast<DataGridViewRow>().Select(i => i.Cells[code].Value)));
			var menus = window.Menu.Items.OfType<ToolStripMenuItem>().ToArray();
			ProgramDomain.Record("menus", string.Join(" ", menus.Select(i => i.Text)));
			ProgramDomain.Record("generalItems", string.Join(" ", menus.First(i => i.Text == "General").DropDownItems.OfType<ToolStripMenuItem>().Select(i => i.Text)));
			ProgramDomain.Record("applicationItems", string.Join(" ", menus.First(i => i.Text == "ApplicationMenu").DropDownItems.OfType<ToolStripMenuItem>().Select(i => i.Text)));
		}
	}
}
