using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf;
using Allalio.Bf.ServerManager.DatabaseWizard.Form;
using DevExpress.XtraWizard;
using Xunit;
using static AllalioBf.Tests.ServerManager.DatabaseTests;

namespace AllalioBf.Tests.ServerManager
{
	public class WizardTests
	{
		private static readonly string[] ConnectArgs = { "host:localhost", "user:admin", "password:admin" };

		// Inside the program's domain: the step reached and the wizard pages seen (the admin window: DatabaseTests.window).
		private static int stage;
		private static List<string> pages = new List<string>();
		private static Guid created;
		private static bool clicking;

		/// <summary>Inside the program: clicks the item once the step has returned (the wizard it opens is modal).</summary>
		private static bool ClickLater(string text)
		{
			var item = ProgramDomain.Item(window, text);
			if (item == null)
				return false;
			clicking = true;
			window.BeginInvoke((Action)(() =>
			{
				item.PerformClick();
				clicking = false;
			}));
			return true;
		}

		/// <summary>
		/// Inside the program: drives the open wizard one page at a time: fills the shown page by its title, then clicks
		/// Next (Finish on the last page). True once the wizard has closed after its last page and the click that opened it
		/// has returned.
		/// </summary>
		private static bool Wizard(Dictionary<string, Action<BaseWizardPage>> fill)
		{
			var wizard = ProgramDomain.VisibleForms().OfType<BfcDatabaseWizardForm>().FirstOrDefault();
			if (wizard == null)
				return pages.Contains("Congratulations!") && !clicking;
			var top = ProgramDomain.VisibleForms().Last();
			if (top != wizard)
				ProgramDomain.Record("message", Client.MainWindowTests.Texts(top) + string.Join("\n", System.IO.Directory.GetFiles(Environment.GetEnvironmentVariable("ALLALIO_APPDATA"), "crash*", System.IO.SearchOption.AllDirectories).Select(System.IO.File.ReadAllText)));
			var page = ProgramDomain.AllControls(wizard).OfType<BaseWizardPage>().First(i => i.Visible);
			if (pages.LastOrDefault() != page.Text)
			{
				pages.Add(page.Text);
				ProgramDomain.Record("pages", pages.ToArray());
				Action<BaseWizardPage> action;
				if (fill.TryGetValue(page.Text, out action))
					action(page);
			}
			ProgramDomain.ClickButton(page is CompletionWizardPage ? "Finish" : "Next >");
			return false;
		}

		private static void Type(BaseWizardPage page, string text)
		{
			ProgramDomain.AllControls(page).OfType<TextBox>().First(i => i.Enabled).Text = text;
		}

		// SM8, SM5: the toolbar's wizard creates a blank Firebird database (its name page asks for a name first); the
		// new database is listed and opens from the Databases menu.
		[Fact]
		public void WizardCreatesABlankDatabaseThatIsListedAndOpens()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					switch (stage)
					{
						case 0:
							if (OpenDatabases() && ClickLater("Database Creation Wizard"))
								stage++;
							return false;
						case 1:
							if (Wizard(new Dictionary<string, Action<BaseWizardPage>> { { "Enter database name", p => Type(p, "Test1") } }))
								stage++;
							return false;
						case 2:
							var test1 = ProgramDomain.Item(window, "Test1");
							if (test1 == null)
								return false;
							created = Databases().First(i => i.Name == "Test1").Id;
							ProgramDomain.AnswerNextDialog("OK", ConnectTests.LogOnAsAdmin);
							test1.PerformClick();
							stage++;
							return false;
						default:
							if (RootNodes() < 2)
								return false;
							// opened as administrator of the new database
							ProgramDomain.Record("opened", Allalio.Components.AllalioAppKernel.Kernel.Get<Allalio.Bf.Client.Connection.IBfcConnection>().AuthUserInfoForDb(created) != null);
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal(new[] { "Welcome to Database Creation Wizard!", "Choose the way to create a database", "Choose the database type",
					"Enter database name", "Check the settings", "Congratulations!" }, program.Recorded<string[]>("pages"));
				Assert.True(program.Recorded<bool>("opened"));
			}
		}

		private static void Choose(BaseWizardPage page, string text)
		{
			ProgramDomain.AllControls(page).OfType<RadioButton>().First(i => i.Text.Trim() == text).Checked = true;
		}

		/// <summary>Inside the program: focuses the row of the page's list (the view made last) whose data object has the name.</summary>
		private static void Pick(BaseWizardPage page, string name)
		{
			var view = (Allalio.Bf.Client.Mvc.Views.IMvcTableView)Allalio.Bf.Client.Mvc.Host.MvcViewRegistry.Views.Last(i => !i.IsDisposed && i is Allalio.Bf.Client.Mvc.Views.IMvcTableView);
			var rows = ((System.Collections.IEnumerable)view.DataSource).Cast<object>().ToList();
			var grid = ProgramDomain.AllControls(page).OfType<DataGridView>().First();
			grid.CurrentCell = grid.Rows[rows.FindIndex(i => (string)i.GetType().GetProperty("Name").GetValue(i, null) == name)].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
		}

		// SM8: the Databases menu's CreateNewDatabase item makes a copy of Sample with its records; the client opens the
		// copy on Sample's task.
		[Fact]
		public void WizardCopiesADatabaseWithItsRecords()
		{
			using (var manager = new ProgramDomain())
			{
				manager.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					switch (stage)
					{
						case 0:
							if (OpenDatabases() && ClickLater("CreateNewDatabase"))
								stage++;
							return false;
						case 1:
							if (!Wizard(new Dictionary<string, Action<BaseWizardPage>>
								{
									{ "Choose the way to create a database", p => Choose(p, "Create a new database by copying an existing database") },
									{ "Choose the database to copy", p => Pick(p, "Sample") },
									{ "Enter database name", p => Type(p, "Copy1") },
								}))
								return false;
							// the item's action ends on the server's node: back to the list
							OpenDatabases();
							stage++;
							return false;
						default:
							var copy = Databases().FirstOrDefault(i => i.Name == "Copy1");
							if (copy == null)
								return false;
							ProgramDomain.Record("copy", copy.Id.ToString());
							window.Close();
							return true;
					}
				});
				Assert.True(manager.Recorded<string>("error") == null, manager.Recorded<string>("error") + manager.Recorded<string>("message"));
				Assert.Contains("Choose the database to copy", manager.Recorded<string[]>("pages"));

				using (var client = new ProgramDomain(manager))
				{
					client.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple", "user:admin", "password:admin", "dbid:" + manager.Recorded<string>("copy") }, () =>
					{
						var main = Client.MainWindowTests.MainWindow();
						if (ProgramDomain.ClickButton("TrialTryIt") || main == null)
							return false;
						Client.MainWindowTests.RecordMainWindow(main);
						main.Close();
						return true;
					});
					Assert.True(client.Recorded<string>("error") == null, client.Recorded<string>("error"));
					Assert.Equal("TSK-1", client.Recorded<string>("codes"));
				}
			}
		}
	}
}
