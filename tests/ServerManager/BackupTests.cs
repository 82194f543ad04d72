using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Xunit;
using static AllalioBf.Tests.ServerManager.DatabaseTests;

namespace AllalioBf.Tests.ServerManager
{
	public class BackupTests
	{
		private static readonly string[] ConnectArgs = { "host:localhost", "user:admin", "password:admin" };
		private const string SampleId = "6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10";

		// Inside the program's domain: the step reached.
		private static int stage;

		/// <summary>Inside the program: answers the next dialog with OK, recording its texts under the key.</summary>
		private static void AnswerOk(string key, string typed = null)
		{
			ProgramDomain.AnswerNextDialog("OK", f =>
			{
				ProgramDomain.Record(key, Client.MainWindowTests.Texts(f));
				if (typed != null)
					ProgramDomain.AllControls(f).OfType<TextBox>().First().Text = typed;
			});
		}

		/// <summary>The stored name of the sample database's task TSK-1 (the server stand-in's data folder).</summary>
		private static XElement TaskName()
		{
			var content = XDocument.Load(Path.Combine(Environment.GetEnvironmentVariable("ALLALIO_SERVER_DATA"), "content", SampleId + ".xml"));
			return content.Descendants("Record").First(i => i.Elements("Value").Any(v => (string)v == "TSK-1")).Elements("Value").First(i => (string)i.Attribute("Name") == "Name");
		}

		// SM13, SM14: a backup without a name is not made, so Restore finds none; a named backup shows CreateBackupComplete.
		[Fact]
		public void BackupNeedsANameAndRestoreNeedsABackup()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					switch (stage)
					{
						case 0:
							if (OpenDatabases())
								stage++;
							return false;
						default:
							if (FocusedDatabase() == null || ProgramDomain.Item(window, "Backup") == null)
								return false;
							AnswerOk("unnamed", " ");
							AnswerOk("notFound");
							AnswerOk("named", "Before");
							AnswerOk("complete");
							ProgramDomain.Click(window, "Backup");
							ProgramDomain.Click(window, "Restore");
							ProgramDomain.Click(window, "Backup");
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Contains("EnterTheNameBackupForTheDatabase", program.Recorded<string>("unnamed"));
				Assert.Contains("NotFoundBackupsForSelectedDatabase", program.Recorded<string>("notFound"));
				Assert.Contains("CreateBackupComplete Before", program.Recorded<string>("complete"));
			}
		}

		// SM14: after the task is changed, Restore of Sample from its backup (picked in the backup list) brings it back.
		[Fact]
		public void RestoreBringsBackTheRecordsOfTheBackup()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					switch (stage)
					{
						case 0:
							if (OpenDatabases())
								stage++;
							return false;
						case 1:
							if (FocusedDatabase() == null || ProgramDomain.Item(window, "Backup") == null)
								return false;
							AnswerOk("named", "Before");
							AnswerOk("complete");
							ProgramDomain.Click(window, "Backup");
							// the task is changed as the client saves it (in the server's data)
							var name = TaskName();
							name.Value = "Changed";
							name.Document.Save(Path.Combine(Environment.GetEnvironmentVariable("ALLALIO_SERVER_DATA"), "content", SampleId + ".xml"));
							stage++;
							return false;
						case 2:
							ProgramDomain.Record("changed", TaskName().Value);
							window.BeginInvoke((Action)(() => ProgramDomain.Click(window, "Restore")));
							stage++;
							return false;
						case 3:
							// the backup list opens on the newest backup of Sample
							if (!ProgramDomain.ClickButton("OK", f => ProgramDomain.Record("list", f.Text)))
								return false;
							ProgramDomain.AnswerNextDialog("Yes");
							AnswerOk("restored");
							stage++;
							return false;
						default:
							if (AppDomain.CurrentDomain.GetData("recorded:restored") == null)
								return false;
							ProgramDomain.Record("name", TaskName().Value);
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Changed", program.Recorded<string>("changed"));
				Assert.Equal("SelectBackup", program.Recorded<string>("list"));
				Assert.Contains("Before", program.Recorded<string>("restored"));
				Assert.Equal("Prepare the report", program.Recorded<string>("name"));
			}
		}
	}
}
