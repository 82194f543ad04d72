using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Dtl.Data.AdminMailSettings;
using AllalioBf.Tests.Client;
using Xunit;

namespace AllalioBf.Tests.ServerManager
{
	public class LicenseAndMailTests
	{
		private static readonly string[] ConnectArgs = { "host:localhost", "user:admin", "password:admin" };

		// Inside the program's domain: the step reached and the admin window.
		private static int stage;
		private static Form window;

		/// <summary>Inside the program: the admin window (once Open found it).</summary>
		internal static Form Window { get { return window; } }

		/// <summary>Inside the program: the admin window connected at start, with the node selected.</summary>
		internal static bool Open(string node)
		{
			window = ProgramDomain.VisibleForms().FirstOrDefault(i => ProgramDomain.AllControls(i).OfType<TreeView>().Any(t => t.Nodes.Count > 0));
			if (window == null)
				return false;
			ProgramDomain.SelectNode(window, node);
			return true;
		}

		/// <summary>Inside the program: the items of a lookup field's menu (Open Entity, Find Entity, CreateNew ...) the window's toolbars show.</summary>
		internal static string LookupItems(Form form)
		{
			return string.Join(", ", WindowTests.Toolbars(form).SelectMany(i => i.Items.Cast<ToolStripItem>())
				.Where(i => i.Available && (i.Text == "Open Entity" || i.Text == "Find Entity" || i.Text.StartsWith("CreateNew"))).Select(i => i.Text));
		}

		/// <summary>Inside the program: the shown grid of the right view.</summary>
		internal static DataGridView Grid()
		{
			return ProgramDomain.AllControls(window).OfType<DataGridView>().LastOrDefault(i => i.Visible);
		}

		/// <summary>Inside the program: the cell texts of the grid's rows (visible columns).</summary>
		internal static string[] Rows(DataGridView grid, string column)
		{
			return grid.Rows.Cast<DataGridViewRow>().Select(i => Convert.ToString(i.Cells[column].Value)).ToArray();
		}

		// SM20: the LicenseKeys node lists no keys in its columns; adding a key is refused with the server's message,
		// and so is an empty key; nothing is listed afterwards.
		[Fact]
		public void LicenseKeysAreListedAndAddingAKeyIsRefused()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					switch (stage)
					{
						case 0:
							if (Open("LicenseKeys"))
								stage++;
							return false;
						case 1:
							var add = Grid() == null ? null : ProgramDomain.Item(window, "Add License Key");
							if (add == null)
								return false;
							ProgramDomain.Record("columns", Grid().Columns.Cast<DataGridViewColumn>().Where(i => i.Visible).Select(i => i.HeaderText).ToArray());
							ProgramDomain.AnswerNextDialog("Add", f => ProgramDomain.Shown(ProgramDomain.AllControls(f).OfType<TextBox>().First()).Text = "AAAA-BBBB-CCCC-DDDD");
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("refused", MainWindowTests.Texts(f)));
							ProgramDomain.AnswerNextDialog("Add");
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("refusedEmpty", MainWindowTests.Texts(f)));
							add.PerformClick();
							add.PerformClick();
							stage++;
							return false;
						default:
							if (Dialogs() < 4)
								return false;
							ProgramDomain.Record("rows", Grid().Rows.Count);
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal(new[] { "Key", "Kind", "ExpireDate", "FullLicense", "Description" }, program.Recorded<string[]>("columns"));
				Assert.Contains("InvalidLicenseKey", program.Recorded<string>("refused"));
				Assert.Contains("InvalidLicenseKey", program.Recorded<string>("refusedEmpty"));
				Assert.Equal(0, program.Recorded<int>("rows"));
			}
		}

		/// <summary>Inside the program: the number of dialogs answered so far.</summary>
		internal static int Dialogs()
		{
			return (AppDomain.CurrentDomain.GetData("recorded:dialogs") as int?) ?? 0;
		}

		/// <summary>Inside the program: the row of the shown mail settings view.</summary>
		private static BfdAdminMailSettingsViewDataRow MailRow()
		{
			var view = MvcViewRegistry.Views.LastOrDefault(i => !i.IsDisposed && i.ViewInfo != null && i.ViewInfo.IsViewDetail<IBfdAdminMailSettingsViewDataRow>());
			return view == null ? null : ((IMvcDetailView)view).DataRow as BfdAdminMailSettingsViewDataRow;
		}

		private static BfdAdminMailSettingsViewDataRow savedRow;

		// SM21: a test message with empty fields is refused by the check (not sent) and so is a Save with an empty sender;
		// once filled in, the sender is saved and shown when the settings are opened again (the editors shown before are
		// gone); the test message to a port
		// where no server listens reports the failure, which the mail events list shows; Ctrl+C copies the event.
		[Fact]
		public void MailSettingsAreSavedAndAFailedTestMessageIsRecorded()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					switch (stage)
					{
						case 0:
							if (Open("MailSettings"))
								stage++;
							return false;
						case 1:
							var sendEmpty = MailRow() == null ? null : ProgramDomain.Item(window, "Send test message");
							if (sendEmpty == null)
								return false;
							ProgramDomain.Record("toolbar", LookupItems(window));
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("refusedTest", MainWindowTests.Texts(f)));
							sendEmpty.PerformClick();
							ProgramDomain.Shown(DetailViewTests.Editor(window, "SmtpServer")).Text = "localhost";
							stage++;
							return false;
						case 2:
							var save = Dialogs() < 1 ? null : ProgramDomain.Item(window, "Save");
							if (save == null)
								return false;
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("refusedSave", MainWindowTests.Texts(f)));
							save.PerformClick();
							stage++;
							return false;
						case 3:
							if (Dialogs() < 2)
								return false;
							var listener = new TcpListener(IPAddress.Loopback, 0);
							listener.Start();
							ProgramDomain.Shown(DetailViewTests.Editor(window, "SmtpPort")).Text = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
							listener.Stop();
							ProgramDomain.Shown(DetailViewTests.Editor(window, "SenderAddress")).Text = "manager@example.com";
							savedRow = MailRow();
							if (!ProgramDomain.Click(window, "Save"))
								return false;
							ProgramDomain.SelectNode(window, "LicenseKeys");
							ProgramDomain.SelectNode(window, "MailSettings");
							stage++;
							return false;
						case 4:
							var row = MailRow();
							var send = row == null || row == savedRow ? null : ProgramDomain.Item(window, "Send test message");
							if (send == null)
								return false;
							ProgramDomain.Record("sender", row.SenderAddress);
							// the editors of the settings shown before are gone with their windows
							using (var xdotool = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("xdotool", "search --name ^SenderAddress$") { UseShellExecute = false, RedirectStandardOutput = true }))
								ProgramDomain.Record("senderWindows", xdotool.StandardOutput.ReadToEnd().Split('\n').Count(i => i != ""));
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("failure", MainWindowTests.Texts(f)));
							send.PerformClick();
							stage++;
							return false;
						default:
							var grid = Grid();
							if (grid.Rows.Count == 0)
								return false;
							ProgramDomain.Record("events", Rows(grid, "colMessage"));
							grid.Focus();
							ProgramDomain.Shown(grid).CurrentCell = grid.Rows[0].Cells[0];
							var message = Message.Create(grid.Handle, 0x100, (IntPtr)Keys.C, IntPtr.Zero);
							var processCmdKey = typeof(Form).GetMethod("ProcessCmdKey", BindingFlags.NonPublic | BindingFlags.Instance);
							ProgramDomain.Record("copied", processCmdKey.Invoke(window, new object[] { message, Keys.Control | Keys.C }));
							ProgramDomain.Record("clipboard", Clipboard.GetText());
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("", program.Recorded<string>("toolbar"));
				Assert.Contains("PropertyShouldBeNotEmpty", program.Recorded<string>("refusedTest"));
				Assert.Contains("SenderAddress", program.Recorded<string>("refusedSave"));
				Assert.Equal("manager@example.com", program.Recorded<string>("sender"));
				Assert.True(program.Recorded<int>("senderWindows") <= 1, program.Recorded<int>("senderWindows") + " SenderAddress windows");
				Assert.NotNull(program.Recorded<string>("failure"));
				Assert.Equal(new[] { "TestMailNotSent" }, program.Recorded<string[]>("events"));
				Assert.True(program.Recorded<bool>("copied"));
				Assert.Contains("TestMailNotSent", program.Recorded<string>("clipboard"));
			}
		}

		/// <summary>Inside the program: the text box of the filter editor.</summary>
		internal static TextBox FilterText(Form editor)
		{
			return ProgramDomain.Shown(ProgramDomain.AllControls(editor).OfType<TextBox>().First());
		}

		// SM22: the server events list this session's connect and log-on, newest first, in the columns of its layout;
		// Filter narrows the list to the rows its criteria fits, and an empty criteria shows them all again.
		[Fact]
		public void ServerEventsListTheSessionNewestFirst()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					if (stage == 0)
					{
						if (Open("STR_ServerEvents"))
							stage++;
						return false;
					}
					var grid = Grid();
					if (grid == null || grid.Rows.Count == 0)
						return false;
					if (stage == 1 && ProgramDomain.Item(window, "Filter") != null)
					{
						ProgramDomain.Record("columns", grid.Columns.Cast<DataGridViewColumn>().Select(i => i.HeaderText).ToArray());
						ProgramDomain.Record("messages", Rows(grid, "colMessage"));
						ProgramDomain.Record("times", grid.Rows.Cast<DataGridViewRow>().Select(i => (DateTime)i.Cells["colTimeStamp"].Value).ToArray());
						ProgramDomain.AnswerNextDialog("OK", f => FilterText(f).Text = "[Message] = 'ClientConnected'");
						ProgramDomain.Click(window, "Filter");
						stage++;
					}
					else if (stage == 2 && grid.Rows.Count == 1)
					{
						ProgramDomain.Record("filtered", Rows(grid, "colMessage"));
						ProgramDomain.AnswerNextDialog("OK", f => { ProgramDomain.Record("criteria", FilterText(f).Text); FilterText(f).Text = ""; });
						ProgramDomain.Click(window, "Filter");
						stage++;
					}
					else if (stage == 3 && grid.Rows.Count == 2)
					{
						window.Close();
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal(new[] { "Level", "TimeStamp", "Message", "Database", "ScopeName", "DatabaseUser" }, program.Recorded<string[]>("columns"));
				Assert.Equal(new[] { "UserLoggedOn", "ClientConnected" }, program.Recorded<string[]>("messages"));
				var times = program.Recorded<DateTime[]>("times");
				Assert.True(times[0] >= times[1]);
				Assert.Equal(new[] { "ClientConnected" }, program.Recorded<string[]>("filtered"));
				Assert.Equal("[Message] = 'ClientConnected'", program.Recorded<string>("criteria"));
			}
		}
	}
}
