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
					ProgramDomain.Shown(ProgramDomain.AllControls(f).OfType<TextBox>().First()).Text = typed;
			});
		}

		/// <summary>Inside the program: with the database list open, backs Sample up as "Before"; false while the list is not there.</summary>
		internal static bool BackUpSample()
		{
			if (!OpenDatabases() || FocusedDatabase() == null || ProgramDomain.Item(window, "Backup") == null)
				return false;
			AnswerOk("named", "Before");
			AnswerOk("complete");
			return ProgramDomain.Click(window, "Backup");
		}

		/// <summary>The stored name of the sample database's task TSK1 (the server stand-in's data folder).</summary>
		private static XElement TaskName()
		{
			var content = XDocument.Load(Path.Combine(Environment.GetEnvironmentVariable("ALLALIO_SERVER_DATA"), "content", SampleId + ".xml"));
			return content.Descendants("Record").First(i => i.Elements("Value").Any(v => (string)v == "TSK1")).Elements("Value").First(i => (string)i.Attribute("Name") == "Name");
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
							ProgramDomain.Click(window, "Backup");
							ProgramDomain.Click(window, "Restore");
							BackUpSample();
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

		// SM14: after the task is changed, Restore of Sample from its backup (picked at the end of the backup list, longer
		// than the dialog) brings it back.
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
							if (!BackUpSample())
								return false;
							for (int i = 2; i <= 25; i++)
							{
								AnswerOk("named", "Later " + i);
								AnswerOk("complete");
								ProgramDomain.Click(window, "Backup");
							}
							// the task is changed as the client saves it (in the server's data)
							var name = TaskName();
							name.Value = "Changed";
							name.Document.Save(Path.Combine(Environment.GetEnvironmentVariable("ALLALIO_SERVER_DATA"), "content", SampleId + ".xml"));
							stage++;
							return false;
						case 1:
							ProgramDomain.Record("changed", TaskName().Value);
							window.BeginInvoke((Action)(() => ProgramDomain.Click(window, "Restore")));
							stage++;
							return false;
						case 2:
							// the backup list opens on the newest backup of Sample; the user scrolls to the oldest and picks it
							var list = ProgramDomain.VisibleForms().LastOrDefault(i => i.Text.StartsWith("SelectBackup "));
							var grid = list == null ? null : ProgramDomain.AllControls(list).OfType<DataGridView>().SingleOrDefault(i => i.RowCount == 25);
							if (grid == null || !ProgramDomain.ClickButton("OK", f => ProgramDomain.Record("list", f.Text + " " + ProgramDomain.Column(grid, "Name")[0])))
								return false;
							ProgramDomain.Shown(grid).CurrentCell = grid[Client.ListTests.ColumnIndex(grid, "Name"), 24];
							ProgramDomain.AnswerNextDialog("Yes");
							AnswerOk("restored");
							stage++;
							return false;
						case 3:
							if (AppDomain.CurrentDomain.GetData("recorded:restored") == null)
								return false;
							ProgramDomain.Record("name", TaskName().Value);
							ProgramDomain.SelectNode(window, "STR_ServerEvents");
							stage++;
							return false;
					}
					// SM22: the event log, longer than the pane, paged down; narrowed by Filter and widened again, it shows its rows
					// and its scroll bar's thumb at the top; clicks on headers sort it and its columns still fill it after Refresh
					var events = ProgramDomain.AllControls(window).OfType<DataGridView>().LastOrDefault(i => i.Visible && i.RowCount > 0);
					if (events == null || events.CurrentCell == null)
						return false;
					if (stage == 4 && events.RowCount == 28)
					{
						events.Focus();
						Client.OptionsTests.PressKey(events, Keys.PageDown);
						stage++;
					}
					else if (stage == 5 && ConfigurationTests.FirstShown(events) > 0)
					{
						ProgramDomain.AnswerNextDialog("OK", f => LicenseAndMailTests.FilterText(f).Text = "[Message] = 'DatabaseRestored'");
						ProgramDomain.Click(window, "Filter");
						stage++;
					}
					else if (stage == 6 && events.RowCount == 1)
					{
						ProgramDomain.AnswerNextDialog("OK", f => LicenseAndMailTests.FilterText(f).Text = "");
						ProgramDomain.Click(window, "Filter");
						stage++;
					}
					else if (stage == 7 && events.RowCount == 28)
					{
						ProgramDomain.Record("widened", ConfigurationTests.FirstShown(events) + " " + events.Controls.OfType<VScrollBar>().Single().Value);
						Client.ListTests.ClickHeader(events, "TimeStamp");
						stage++;
					}
					else if (stage == 8 && ProgramDomain.Column(events, "Message")[0] == "ClientConnected")
					{
						Client.ListTests.ClickHeader(events, "Message");
						stage++;
					}
					else if (stage == 9 && ProgramDomain.Column(events, "Message")[0] == "BackupCreated" && ProgramDomain.Click(window, "Refresh"))
						stage++;
					else if (stage == 10 && events.RowCount == 28)
					{
						ProgramDomain.Record("sortedBar", events.Controls.OfType<HScrollBar>().Single().Visible);
						window.Close();
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Changed", program.Recorded<string>("changed"));
				Assert.Equal("SelectBackup Sample Later 25", program.Recorded<string>("list"));
				Assert.Contains("Before", program.Recorded<string>("restored"));
				Assert.Equal("Prepare the report", program.Recorded<string>("name"));
				Assert.Equal("0 0", program.Recorded<string>("widened"));
				Assert.False(program.Recorded<bool>("sortedBar"));
			}
		}

		/// <summary>Inside the program: the open message box (Mono's), else null.</summary>
		private static Form Message()
		{
			return ProgramDomain.VisibleForms().LastOrDefault(i => i.GetType().Name == "MessageBoxForm");
		}

		/// <summary>Inside the program: answers the open message box with the button, recording its texts; false while none is open.</summary>
		private static bool Answer(string button, string key)
		{
			return Message() != null && ProgramDomain.ClickButton(button, f => ProgramDomain.Record(key, Client.MainWindowTests.Texts(f)));
		}

		/// <summary>Inside the program: the names in the backup list.</summary>
		private static string[] Backups()
		{
			var view = Allalio.Bf.Client.Mvc.Host.MvcViewRegistry.Views.Last(i => !i.IsDisposed && i.ViewInfo != null && Allalio.Bf.CfgViewModel.IsViewOf<Allalio.Bf.IBfcBackupListView>(i.ViewInfo));
			return ((System.Collections.IEnumerable)((Allalio.Bf.Client.Mvc.Views.IMvcTableView)view).DataSource).OfType<Allalio.Bf.IBfcBackupListView>().Select(i => i.Name).ToArray();
		}

		/// <summary>The file a backup is downloaded to (beside the test's data folders).</summary>
		private static string DownloadFile
		{
			get { return Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("ALLALIO_SERVER_DATA")), "Before.dbk"); }
		}

		/// <summary>A text file that is no backup (beside the test's data folders).</summary>
		private static string TextFile
		{
			get { return Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("ALLALIO_SERVER_DATA")), "notes.txt"); }
		}

		/// <summary>Inside the program: in the open file dialog, types the path and clicks the button; false while there is none.</summary>
		private static bool SaveOrOpen(string button, string path)
		{
			return ProgramDomain.VisibleForms().Any(i => i.Text == "EnterBackupFileName" || i.Text == "SelectBackupFileForUploadToServer")
				&& ProgramDomain.ClickButton(button, f => ProgramDomain.Shown(ProgramDomain.AllControls(f).OfType<ComboBox>().First(i => i.Text.EndsWith(".dbk") || i.Text == "")).Text = path);
		}

		/// <summary>Inside the program: clicks the item of the backup list once it is enabled (after the step has returned).</summary>
		private static bool ClickInList(string text)
		{
			var list = ProgramDomain.VisibleForms().LastOrDefault(i => i.Text.StartsWith("SelectBackup "));
			if (list == null || Message() != null || ProgramDomain.Item(list, text) == null)
				return false;
			list.BeginInvoke((Action)(() => ProgramDomain.Click(list, text)));
			return true;
		}

		// SM15: in the backup list (its toolbar's items drawn apart), a backup is downloaded to a .dbk file and deleted; a text file uploaded is refused as no
		// backup; the uploaded .dbk file is listed again and Sample is restored from it.
		[Fact]
		public void BackupFilesAreDownloadedDeletedAndUploaded()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					switch (stage)
					{
						case 0:
							if (!BackUpSample())
								return false;
							window.BeginInvoke((Action)(() => ProgramDomain.Click(window, "Restore")));
							stage += 2;
							return false;
						case 2:
							var list = ProgramDomain.VisibleForms().LastOrDefault(i => i.Text.StartsWith("SelectBackup "));
							if (list != null)
								ProgramDomain.Record("overlapping", WindowTests.Overlapping(list));
							if (ClickInList("Download  backup..."))
								stage++;
							return false;
						case 3:
							if (SaveOrOpen("Save", DownloadFile))
								stage++;
							return false;
						case 4:
							if (Answer("OK", "downloaded"))
								stage++;
							return false;
						case 5:
							if (ClickInList("Delete backup(s)"))
								stage++;
							return false;
						case 6:
							if (Answer("Yes", "delete"))
								stage++;
							return false;
						case 7:
							if (Backups().Length > 0 || !ClickInList("Upload backup..."))
								return false;
							File.WriteAllText(TextFile, "These are notes, no backup.");
							stage++;
							return false;
						case 8:
							if (SaveOrOpen("Open", TextFile))
								stage++;
							return false;
						case 9:
							if (Answer("OK", "invalid"))
								stage++;
							return false;
						case 10:
							if (Backups().Length == 0 && ClickInList("Upload backup..."))
								stage++;
							return false;
						case 11:
							if (SaveOrOpen("Open", DownloadFile))
								stage++;
							return false;
						case 12:
							if (!Answer("OK", "uploaded"))
								return false;
							ProgramDomain.Record("listed", string.Join(",", Backups()));
							stage++;
							return false;
						case 13:
							if (ProgramDomain.ClickButton("OK"))
								stage++;
							return false;
						case 14:
							if (Answer("Yes", "restore"))
								stage++;
							return false;
						case 15:
							if (Answer("OK", "restored"))
								stage++;
							return false;
						default:
							if (ProgramDomain.VisibleForms().Length > 1)
								return false;
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Empty(program.Recorded<string[]>("overlapping"));
				Assert.Contains("DownloadBackupHaveCompletted Before", program.Recorded<string>("downloaded"));
				Assert.Contains("DoYouWantToDeleteBackup Before", program.Recorded<string>("delete"));
				Assert.Contains("InvalidBackupFileFormat", program.Recorded<string>("invalid"));
				Assert.Contains("UploadBackupHaveCompletted Before", program.Recorded<string>("uploaded"));
				Assert.Equal("Before", program.Recorded<string>("listed"));
				Assert.Contains("Before", program.Recorded<string>("restored"));
			}
		}

		// SM16: the shared buffer folder asked for shows the server's folder; the folder set is shown at the next ask.
		[Fact]
		public void TheSharedBufferFolderIsSetAndShownAtTheNextAsk()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					if (!OpenDatabases() || ProgramDomain.Item(window, "Set shared buffer folder...") == null)
						return false;
					AnswerOk("first", Environment.GetEnvironmentVariable("ALLALIO_APPDATA"));
					ProgramDomain.AnswerNextDialog("Cancel", f => ProgramDomain.Record("next", Client.MainWindowTests.Texts(f)));
					ProgramDomain.Click(window, "Set shared buffer folder...");
					ProgramDomain.Click(window, "Set shared buffer folder...");
					window.Close();
					return true;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Contains(Path.Combine(Environment.GetEnvironmentVariable("ALLALIO_SERVER_DATA"), "backups"), program.Recorded<string>("first"));
				Assert.Contains(Environment.GetEnvironmentVariable("ALLALIO_APPDATA"), program.Recorded<string>("next"));
			}
		}
	}
}
