/*
 * Runs the server manager with ConnectArgs and the database helpers of DatabaseTests, which come
 * in through the using static. The first test copies a database's configuration through the
 * choose-database form. It checks the texts of both messages, then compares the stored content of
 * both databases part by part. The second starts an import and checks the program's log file.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static AllalioBf.Tests.ServerManager.DatabaseTests;

namespace AllalioBf.Tests.ServerManager
{
	public class CopyConfigurationTests
	{
		// Inside the program's domain: the step reached.
		private static int stage;

		// SM18: Sample's configuration is copied to Archive, picked in the database choice (which leaves Sample out);
		// Archive gets the whole configuration (entities, views, navigators, ...), not the records.
		[Fact]
		public void ConfigurationIsCopiedToThePickedDatabase()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					switch (stage)
					{
						case 0:
							// Nothing happens until the databases are open and one has focus. Then
							// the copy item is looked up.
							var copy = OpenDatabases() && FocusedDatabase() != null ? ProgramDomain.Item(window, "Copy configuration to database...") : null;
							if (copy == null)
								return false;
							// The click is posted, so the step returns before the choose-database
							// form appears.
							window.BeginInvoke((Action)copy.PerformClick);
							stage++;
							return false;
						case 1:
							var choice = ProgramDomain.VisibleForms().LastOrDefault(i => i.Text.StartsWith("ChooseDatabase "));
							var grid = choice == null ? null : ProgramDomain.AllControls(choice).OfType<DataGridView>().FirstOrDefault(i => i.Rows.Count > 0);
							if (grid == null)
								return false;
							// Each row gives its first cell equal to Archive or Sample, or null.
							// Joined, "Archive" means exactly one row, and it is Archive, so
							// Sample is not offered.
							ProgramDomain.Record("choice", string.Join(",", grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value).OfType<string>().FirstOrDefault(v => v == "Archive" || v == "Sample"))));
							// The question and the completion message are answered in order, and
							// both texts are recorded. The answers are queued before OK starts the
							// copy.
							ProgramDomain.AnswerNextDialog("Yes", f => ProgramDomain.Record("question", Client.MainWindowTests.Texts(f)));
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("copied", Client.MainWindowTests.Texts(f)));
							if (ProgramDomain.ClickButton("OK"))
								stage++;
							return false;
						default:
							// Waits until the completion text sits in the "recorded:copied"
							// AppDomain slot and only the main window is left.
							if (AppDomain.CurrentDomain.GetData("recorded:copied") == null || ProgramDomain.VisibleForms().Length > 1)
								return false;
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Archive", program.Recorded<string>("choice"));
				Assert.Contains("ConfigurationOfDatabaseWillBeCopiedToDatabase Sample, Archive", program.Recorded<string>("question"));
				Assert.Contains("CopyDatabaseCfgComplette Sample, Archive", program.Recorded<string>("copied"));
				var archive = WizardTests.Content("2d7b9e40-1c6a-4f0e-8a3b-7e5c9d1f0a22");
				// The target's entity names must equal the list SampleEntities gives, in the same
				// order.
				Assert.Equal(WizardTests.SampleEntities(), archive.Element("Entities").Elements().Select(i => (string)i.Attribute("Name")));
				var sample = WizardTests.Content("6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10");
				// Each part is compared by its whole XML string, so any difference in attributes
				// or order fails.
				foreach (var part in new[] { "Views", "Navigators", "RelatedSubViews", "CalendarViews", "StorageRegistries", "Enums", "SubscriptionEventKinds", "Options" })
					Assert.Equal(sample.Element(part).ToString(), archive.Element(part).ToString());
				// The Records element is present but empty, so records are not copied.
				Assert.Empty(archive.Element("Records").Elements());
			}
		}

		// SM19: the import from the task-manager module (Sample holds the solution it needs) ends in the code's message
		// that the module is not there, in the program's log; the program goes on.
		[Fact]
		public void ImportWithoutTheTaskManagerModuleEndsInItsMessage()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					if (!OpenDatabases() || FocusedDatabase() == null || !ProgramDomain.Click(window, "Import data from VIP Task Manager database"))
						return false;
					// One visible form means the click left no dialog open.
					ProgramDomain.Record("open", ProgramDomain.VisibleForms().Length);
					window.Close();
					return true;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal(1, program.Recorded<int>("open"));
				var log = Path.Combine(Environment.GetEnvironmentVariable("ALLALIO_APPDATA"), "Logs", "Allalio.Bf.ServerManager.log");
				// FileShare.ReadWrite lets the file be read while another handle may still have it
				// open for writing.
				using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					Assert.Contains("Cant load module Allalio.Tm.Client.", reader.ReadToEnd());
			}
		}
	}
}
