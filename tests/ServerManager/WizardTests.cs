using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;
using Allalio.Bf;
using Allalio.Bf.ServerManager.DatabaseWizard.Form;
using DevExpress.XtraWizard;
using Xunit;
using static AllalioBf.Tests.ServerManager.DatabaseTests;

namespace AllalioBf.Tests.ServerManager
{
	public class WizardTests
	{
		// Inside the program's domain: the step reached and the wizard pages seen (the admin window: DatabaseTests.window).
		private static int stage;
		private static List<string> pages = new List<string>();
		private static Guid created;
		private static bool clicking;
		private static int waited;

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

		/// <summary>Inside the program: the page of the open wizard with the title while it is shown, else null.</summary>
		private static BaseWizardPage Page(string title)
		{
			var wizard = ProgramDomain.VisibleForms().LastOrDefault();
			return wizard is BfcDatabaseWizardForm ? ProgramDomain.AllControls(wizard).OfType<BaseWizardPage>().FirstOrDefault(i => i.Visible && i.Text == title) : null;
		}

		private const string Name = "textFirebirdDatabaseName";

		/// <summary>Inside the program: types into the page's editor of the name.</summary>
		private static void Type(BaseWizardPage page, string editor, string text)
		{
			ProgramDomain.Shown(ProgramDomain.AllControls(ProgramDomain.AllControls(page).First(i => i.Name == editor)).OfType<TextBox>().First()).Text = text;
		}

		/// <summary>Inside the program: whether the wizard's Next button is enabled.</summary>
		private static bool NextEnabled()
		{
			return ProgramDomain.AllControls(ProgramDomain.VisibleForms().Last()).OfType<Button>().Any(i => i.Text == "Next >" && i.Enabled);
		}

		/// <summary>Inside the program: checks the page's choice with the text.</summary>
		private static void Choose(BaseWizardPage page, string text)
		{
			ProgramDomain.Shown(ProgramDomain.AllControls(page).OfType<RadioButton>().First(i => i.Text.Trim() == text)).Checked = true;
		}

		/// <summary>Inside the program: focuses the row of the page's list (the view made last) whose data object has the name.</summary>
		private static void Pick(BaseWizardPage page, string name)
		{
			var view = (Allalio.Bf.Client.Mvc.Views.IMvcTableView)Allalio.Bf.Client.Mvc.Host.MvcViewRegistry.Views.Last(i => !i.IsDisposed && i is Allalio.Bf.Client.Mvc.Views.IMvcTableView);
			var rows = ((System.Collections.IEnumerable)view.DataSource).Cast<object>().ToList();
			var grid = ProgramDomain.AllControls(page).OfType<DataGridView>().First();
			ProgramDomain.Shown(grid).CurrentCell = grid.Rows[rows.FindIndex(i => (string)i.GetType().GetProperty("Name").GetValue(i, null) == name)].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
		}

		/// <summary>The entities the sample database declares (its stored configuration).</summary>
		internal static string[] SampleEntities()
		{
			return Content("6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10").Element("Entities").Elements().Select(i => (string)i.Attribute("Name")).ToArray();
		}

		/// <summary>The stored content of a database (the server stand-in's data folder).</summary>
		internal static XElement Content(string id)
		{
			return XDocument.Load(Path.Combine(Environment.GetEnvironmentVariable("ALLALIO_SERVER_DATA"), "content", id + ".xml")).Root;
		}

		// SM8, SM5: the toolbar's wizard creates a blank Firebird database (its name page asks for a name first); the
		// new database is listed as a Firebird one and opens from the Databases menu.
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
							if (Wizard(new Dictionary<string, Action<BaseWizardPage>> { { "Enter database name", p => Type(p, Name, "Test1") } }))
								stage++;
							return false;
						case 2:
							var test1 = ProgramDomain.Item(window, "Test1");
							if (test1 == null)
								return false;
							created = Databases().First(i => i.Name == "Test1").Id;
							ProgramDomain.Record("provider", Databases().First(i => i.Name == "Test1").ProviderName);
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
				Assert.Equal("Firebird", program.Recorded<string>("provider"));
				Assert.True(program.Recorded<bool>("opened"));
			}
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
									{ "Enter database name", p => Type(p, Name, "Copy1") },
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
				Assert.True(manager.Recorded<string>("error") == null, manager.Recorded<string>("error"));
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
					Assert.Equal("TSK1, TSK2, TSK3", client.Recorded<string>("codes"));
				}
			}
		}

		// SM8, SM7: the wizard makes a database from a backup of Sample (with its records) and one from Sample's structure
		// only (with no records and no history of Sample's edited Task); the four databases, scrolled to their end in a
		// small window, stay there after a Backup.
		[Fact]
		public void WizardCreatesFromABackupAndFromAStructure()
		{
			using (var client = new ProgramDomain())
			using (var program = new ProgramDomain(client))
			{
				client.Run("Allalio.Bf.Client.App.exe", Client.DetailViewTests.LogOnArguments, () =>
				{
					var main = Client.MainWindowTests.MainWindow();
					var grid = Client.DetailViewTests.Grid();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && ProgramDomain.Click(main, "InplaceEdit"))
					{
						Client.ListTests.EditCell(grid, 0, "Name", "Edited");
						stage = 2;
					}
					else if (stage == 2 && ProgramDomain.Column(grid, "Name")[0] == "Edited")
					{
						main.Close();
						return true;
					}
					return false;
				});
				Assert.NotNull(Content("6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10").Element("History"));
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					switch (stage)
					{
						case 0:
							if (BackupTests.BackUpSample() && ClickLater("Database Creation Wizard"))
								stage++;
							return false;
						case 1:
							if (!Wizard(new Dictionary<string, Action<BaseWizardPage>>
								{
									{ "Choose the way to create a database", p => Choose(p, "Create a new database by restoring a backup file") },
									{ "Choose the backup to restore", p => Pick(p, "Before") },
									{ "Enter database name", p => Type(p, Name, "Restored") },
								}) || !ClickLater("Database Creation Wizard"))
								return false;
							pages.Clear();
							stage++;
							return false;
						case 2:
							if (!Wizard(new Dictionary<string, Action<BaseWizardPage>>
								{
									{ "Choose the way to create a database", p => Choose(p, "Create a new database by copying the structure of an existing database") },
									{ "Choose the database to copy", p => Pick(p, "Sample") },
									{ "Enter database name", p => Type(p, Name, "Structure") },
								}))
								return false;
							ProgramDomain.Record("restored", Databases().First(i => i.Name == "Restored").Id.ToString());
							ProgramDomain.Record("structure", Databases().First(i => i.Name == "Structure").Id.ToString());
							// the user makes the window small, so that two of the four databases show above the horizontal bar
							var grid = ProgramDomain.AllControls(window).OfType<DataGridView>().Last(i => i.Visible);
							window.Height -= grid.ClientSize.Height - grid.ColumnHeadersHeight - grid.RowTemplate.Height * 5 / 2 - SystemInformation.HorizontalScrollBarHeight;
							stage++;
							return false;
						case 3:
							// ... scrolls the list to its end by the scroll bar's down arrow, clicks the row shown first and backs it up
							grid = ProgramDomain.AllControls(window).OfType<DataGridView>().Last(i => i.Visible);
							var bar = grid.Controls.OfType<VScrollBar>().Single();
							if (!bar.Visible || bar.Value < bar.Maximum - bar.LargeChange + 1)
							{
								if (bar.Visible)
									Drag(bar, new System.Drawing.Point(bar.Width / 2, bar.Height - bar.Width / 2));
								return false;
							}
							FocusRow(ConfigurationTests.FirstShown(grid));
							ProgramDomain.Record("endShown", ConfigurationTests.FirstShown(grid));
							ProgramDomain.AnswerNextDialog("OK");
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("backedUp", true));
							if (ProgramDomain.Click(window, "Backup"))
								stage++;
							return false;
						case 4:
							// the list read again after the backup stays scrolled to its end
							grid = ProgramDomain.AllControls(window).OfType<DataGridView>().Last(i => i.Visible);
							if (ProgramDomain.Told<object>("backedUp") == null || ++waited < 10 || grid.RowCount < 4)
								return false;
							ProgramDomain.Record("refreshedShown", ConfigurationTests.FirstShown(grid));
							window.Close();
							return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				var restored = Content(program.Recorded<string>("restored"));
				Assert.Contains("TSK1", restored.Element("Records").Elements().SelectMany(i => i.Elements()).Select(i => i.Value));
				var structure = Content(program.Recorded<string>("structure"));
				Assert.Equal(SampleEntities(), structure.Element("Entities").Elements().Select(i => (string)i.Attribute("Name")));
				Assert.Empty(structure.Element("Records").Elements());
				Assert.Null(structure.Element("History"));
				Assert.Equal(2, program.Recorded<int>("endShown"));
				Assert.Equal(2, program.Recorded<int>("refreshedShown"));
			}
		}

		// SM8 branches: the MS SQL page (no server found here) takes a server name typed, wants a database name, and a user
		// and password for SQL Server authentication, and its summary shows the connection string with the server; the Firebird page wants a name, and a name in use
		// is refused by the server with the wizard back on the name page.
		[Fact]
		public void WizardWantsNamesAndShowsTheConnectionString()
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
							if ((Page("Welcome to Database Creation Wizard!") != null || Page("Choose the way to create a database") != null) && ProgramDomain.ClickButton("Next >"))
								return false;
							if (Page("Choose the database type") == null)
								return false;
							Choose(Page("Choose the database type"), "Microsoft SQL Server");
							ProgramDomain.ClickButton("Next >");
							stage++;
							return false;
						case 2:
							var sql = Page("Choose server settings");
							if (sql == null)
								return false;
							ProgramDomain.Record("sqlWithoutName", NextEnabled());
							ProgramDomain.Shown(ProgramDomain.AllControls(ProgramDomain.AllControls(sql).First(i => i.Name == "comboServerName")).OfType<ComboBox>().First()).Text = "SQLHOST";
							Type(sql, "textDatabasename", "Sql1");
							Choose(sql, "SQL Server Authentication");
							ProgramDomain.Record("sqlAuthWithoutUser", NextEnabled());
							Type(sql, "textUser", "sa");
							Type(sql, "textPassword", "secret");
							ProgramDomain.Record("sqlAuthWithUser", NextEnabled());
							ProgramDomain.ClickButton("Next >");
							stage++;
							return false;
						case 3:
							var summary = Page("Check the settings");
							if (summary == null)
								return false;
							ProgramDomain.Record("connection", ProgramDomain.AllControls(summary).First(i => i.Name == "labelConnectionString").Text);
							ProgramDomain.ClickButton("< Back");
							stage++;
							return false;
						case 4:
							if (Page("Choose server settings") != null)
								ProgramDomain.ClickButton("< Back");
							if (Page("Choose the database type") == null)
								return false;
							Choose(Page("Choose the database type"), "Firebird Embedded Server");
							ProgramDomain.ClickButton("Next >");
							stage++;
							return false;
						case 5:
							var name = Page("Enter database name");
							if (name == null)
								return false;
							Type(name, Name, "");
							ProgramDomain.Record("firebirdWithoutName", NextEnabled());
							Type(name, Name, "Sample");
							ProgramDomain.ClickButton("Next >");
							stage++;
							return false;
						case 6:
							if (Page("Check the settings") != null && ProgramDomain.ClickButton("Next >"))
								stage++;
							return false;
						case 7:
							if (ProgramDomain.VisibleForms().LastOrDefault() is BfcDatabaseWizardForm || !ProgramDomain.ClickButton("OK", f => ProgramDomain.Record("refused", Client.MainWindowTests.Texts(f))))
								return false;
							stage++;
							return false;
						case 8:
							if (Page("Enter database name") != null && ProgramDomain.ClickButton("Cancel"))
								stage++;
							return false;
						default:
							if (clicking)
								return false;
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.False(program.Recorded<bool>("sqlWithoutName"));
				Assert.False(program.Recorded<bool>("sqlAuthWithoutUser"));
				Assert.True(program.Recorded<bool>("sqlAuthWithUser"));
				Assert.Contains("databaseProvider=MSSQL2008;data source=SQLHOST;initial catalog=Sql1;User Id=sa;Password=secret", program.Recorded<string>("connection"));
				Assert.False(program.Recorded<bool>("firebirdWithoutName"));
				Assert.Contains("DatabaseWithNameAlreadyExists", program.Recorded<string>("refused"));
			}
		}

		// SM17: Sample migrates to a new database made by the wizard, with its records and its whole configuration: the
		// client opens it with its navigators.
		[Fact]
		public void MigrationCopiesTheConfigurationAndRecordsToANewDatabase()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					switch (stage)
					{
						case 0:
							if (!OpenDatabases() || FocusedDatabase() == null || FocusedDatabase().Name != "Sample" || !ClickLater("Migration to another database..."))
								return false;
							ProgramDomain.AnswerNextDialog("Yes", f => ProgramDomain.Record("copyData", Client.MainWindowTests.Texts(f)));
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("migrated", Client.MainWindowTests.Texts(f)));
							stage++;
							return false;
						default:
							if (!Wizard(new Dictionary<string, Action<BaseWizardPage>> { { "Enter database name", p => Type(p, Name, "Migrated") } }))
								return false;
							ProgramDomain.Record("id", Databases().First(i => i.Name == "Migrated").Id.ToString());
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Contains("CopyDatabaseDataYesNo", program.Recorded<string>("copyData"));
				Assert.Contains("MigrationDatabaseComplette Sample, Migrated", program.Recorded<string>("migrated"));
				var content = Content(program.Recorded<string>("id"));
				Assert.Equal(SampleEntities(), content.Element("Entities").Elements().Select(i => (string)i.Attribute("Name")));
				Assert.Contains("TSK1", content.Element("Records").Elements().SelectMany(i => i.Elements()).Select(i => i.Value));

				// the client opens the migrated database on its Task list, with the folder and date navigators beside it
				using (var client = new ProgramDomain(program))
				{
					client.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple", "user:admin", "password:admin", "dbid:" + program.Recorded<string>("id") }, () =>
					{
						var main = Client.MainWindowTests.MainWindow();
						if (ProgramDomain.ClickButton("TrialTryIt") || main == null)
							return false;
						var folders = ProgramDomain.AllControls(main).OfType<DevExpress.XtraTreeList.TreeList>().FirstOrDefault(i => i.Nodes.Count > 0);
						var dates = ProgramDomain.AllControls(main).OfType<DevExpress.XtraScheduler.DateNavigator>().FirstOrDefault();
						if ((folders == null || dates == null) && ++waited < 200)
							return false;
						Client.MainWindowTests.RecordMainWindow(main);
						ProgramDomain.Record("navigators", (folders != null) + " " + (dates != null));
						main.Close();
						return true;
					});
					Assert.True(client.Recorded<string>("error") == null, client.Recorded<string>("error"));
					Assert.Equal("TSK1, TSK2, TSK3", client.Recorded<string>("codes"));
					Assert.Equal("True True", client.Recorded<string>("navigators"));
				}
			}
		}
	}
}
