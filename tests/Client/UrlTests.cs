using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class UrlTests
	{
		private static int stage;

		/// <summary>Called inside the program's domain: tells the test which url the running program waits for now.</summary>
		private static void Ready(int step)
		{
			ProgramDomain.Record("ready", step);
		}

		/// <summary>Inside a program: takes the trial, then closes the main window once its list is shown.</summary>
		private static bool EndOnceShown()
		{
			var window = MainWindowTests.MainWindow();
			if (ProgramDomain.ClickButton("TrialTryIt") || DetailViewTests.Grid() == null || window == null)
				return false;
			window.Close();
			return true;
		}

		// CL1, CL9–CL12: a first start with /url opens its Task once the main window is up; later starts (without
		// /multiple, also after a /multiple start has ended) hand their urls to the first and end at once: findentity focuses the Task in its list, createentity
		// opens a new Task, viewentities shows the list with the url's filter, an unknown code ends in the code's message.
		[Fact]
		public void AStartUrlOpensItsTaskAndLaterStartsHandTheirUrlsToTheFirst()
		{
			var urls = new[]
			{
				"pritenex://findentity/TSK2", "pritenex://createentity/Task",
				"centriqs://viewentities/Task/" + Uri.EscapeDataString("[Name] = 'Keep the server running'"), "centriqs://viewentity/TSK99"
			};
			var handedOff = new long[urls.Length];
			var ended = false;
			using (var program = new ProgramDomain())
			{
				var second = new Thread(() =>
				{
					for (var i = 0; i < urls.Length; i++)
					{
						while (!Equals(program.Recorded<object>("ready"), i + 1) && !ended)
							Thread.Sleep(50);
						// no url for a program that has ended (it would go to the next test's program)
						if (ended)
							return;
						// a /multiple program that has run and ended leaves the pipe to the first
						if (i == 0)
							new ProgramDomain(program).Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments.Concat(new[] { "/multiple" }).ToArray(), EndOnceShown, 30);
						var took = Stopwatch.StartNew();
						new ProgramDomain(program).Run("Allalio.Bf.Client.App.exe", new[] { "/url:" + urls[i] }, () => true, 10);
						handedOff[i] = took.ElapsedMilliseconds;
					}
				});
				second.IsBackground = true;
				second.Start();
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments.Concat(new[] { "/url:centriqs://viewentity/TSK1" }).ToArray(), () =>
				{
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && dialog != null && DetailViewTests.Editor(dialog, "Name").Text == "Prepare the report" && ProgramDomain.ClickButton("Cancel"))
					{
						ProgramDomain.Record("viewed", DetailViewTests.Editor(dialog, "Code").Text);
						stage = 2;
					}
					else if (stage == 2 && DetailViewTests.DialogEnded && grid != null && grid.CurrentCell.RowIndex == 0)
					{
						Ready(1);
						stage = 3;
					}
					else if (stage == 3 && grid.CurrentCell.RowIndex == 1)
					{
						ProgramDomain.Record("found", ProgramDomain.Column(grid, "Code")[1]);
						Ready(2);
						stage = 4;
					}
					else if (stage == 4 && dialog != null && dialog.Text.EndsWith("]") && ProgramDomain.ClickButton("Cancel"))
					{
						ProgramDomain.Record("created", dialog.Text + " " + DetailViewTests.Editor(dialog, "Code").Text);
						stage = 5;
					}
					else if (stage == 5 && DetailViewTests.DialogEnded)
					{
						Ready(3);
						stage = 6;
					}
					else if (stage == 6 && grid != null && grid.RowCount == 1)
					{
						ProgramDomain.Record("filtered", string.Join(", ", ProgramDomain.Column(grid, "Code")));
						ProgramDomain.AnswerNextDialog("OK", form => { ProgramDomain.Record("unknown", MainWindowTests.Texts(form)); stage = 8; });
						Ready(4);
						stage = 7;
					}
					else if (stage == 8)
					{
						MainWindowTests.MainWindow().Close();
						stage = 0;
						return true;
					}
					return false;
				});
				ended = true;
				second.Join(5000);

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("TSK1", program.Recorded<string>("viewed"));
				Assert.Equal("TSK2", program.Recorded<string>("found"));
				Assert.Equal("Task [EditMode_New] TSK4", program.Recorded<string>("created"));
				Assert.Equal("TSK3", program.Recorded<string>("filtered"));
				Assert.Contains("EntityWithCodeDoesntExist TSK99", program.Recorded<string>("unknown"));
				Assert.True(handedOff.All(i => i > 0 && i < 3000), string.Join(", ", handedOff));
				// one url server took the urls: no other found the pipe taken
				var log = Path.Combine(Environment.GetEnvironmentVariable("ALLALIO_APPDATA"), "Logs", "Allalio.Bf.Client.App.log");
				using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
					Assert.DoesNotContain("All pipe instances are busy", reader.ReadToEnd());
			}
		}

		// CL14: a click on a Task's link cell (an internal hyperlink) opens the Task it points to.
		[Fact]
		public void AHyperLinkCellOpensItsTask()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null)
					{
						ListTests.ClickCell(grid, 1, "Link");
						stage = 2;
					}
					else if (stage == 2 && dialog != null && DetailViewTests.Editor(dialog, "Name").Text != "" && ProgramDomain.ClickButton("Cancel"))
					{
						ProgramDomain.Record("opened", DetailViewTests.Editor(dialog, "Code").Text);
						stage = 3;
					}
					else if (stage == 3 && DetailViewTests.DialogEnded)
					{
						MainWindowTests.MainWindow().Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("TSK1", program.Recorded<string>("opened"));
			}
		}

		// CL16: the User column's quick filter offers the logged-on user ("Me") first, then the column's values; choosing it
		// keeps only admin's Tasks.
		[Fact]
		public void TheMeQuickFilterKeepsOnlyTheLoggedOnUsersTasks()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var grid = DetailViewTests.Grid();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && grid.RowCount == 3)
					{
						var menu = grid.Columns.Cast<System.Windows.Forms.DataGridViewColumn>().First(i => i.HeaderText == "User" && i.Visible).HeaderCell.ContextMenuStrip;
						menu.Show(grid, System.Drawing.Point.Empty);
						ProgramDomain.Record("offered", string.Join(", ", menu.Items.Cast<System.Windows.Forms.ToolStripItem>().Select(i => i.Text)));
						var me = menu.Items[0];
						menu.Close();
						me.PerformClick();
						stage = 2;
					}
					else if (stage == 2 && grid.RowCount == 1)
					{
						ProgramDomain.Record("mine", string.Join(", ", ProgramDomain.Column(grid, "Code")));
						MainWindowTests.MainWindow().Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Administrator, Administrator", program.Recorded<string>("offered"));
				Assert.Equal("TSK1", program.Recorded<string>("mine"));
			}
		}

		// CL10: a url that finds an archived Folder asks to change to archive mode; with OK the Folder is focused in its list.
		[Fact]
		public void FindingAnArchivedFolderAsksForArchiveMode()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments.Concat(new[] { "/url:pritenex://findentity/FLD4" }).ToArray(), () =>
				{
					var window = MainWindowTests.MainWindow();
					var list = window == null ? null : ((Allalio.Bf.Client.Mvc.Host.MvcTemplate)window.TemplateControl.Template).View as Allalio.Bf.Client.Mvc.Views.IMvcViewFocuseSupport;
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
					{
						ProgramDomain.AnswerNextDialog("OK", form => ProgramDomain.Record("question", MainWindowTests.Texts(form)));
						stage = 1;
					}
					else if (stage == 1 && list != null && !(list.HasFocusedValue() && list.GetFocusedKeyValue<Guid>() == new Guid("b7e1d3c2-4a5f-4e6b-8c9d-0a1b2c3d4e04")))
						ProgramDomain.Record("seen", window.Text + " " + (list.HasFocusedValue() ? list.GetFocusedKeyValue<Guid>().ToString() : "none") + " " + ProgramDomain.Told<object>("dialogs"));
					else if (stage == 1 && list != null)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Contains("To find the entity need to change acrhive mode.", program.Recorded<string>("question"));
			}
		}

		// CL13: in the search results, Enter opens the found Task's detail view and Ctrl+Enter finds it in the Task list.
		[Fact]
		public void EnterOpensAFoundTaskAndCtrlEnterFindsItInItsList()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && SearchAndOptionsTests.Search(window, "budget"))
						stage = 2;
					else if (stage == 2 && window.Text.Contains("budget") && grid.RowCount == 1)
					{
						ProgramDomain.OnRow(grid, 0, System.Windows.Forms.Keys.Return);
						stage = 3;
					}
					else if (stage == 3 && dialog != null && DetailViewTests.Editor(dialog, "Name").Text != "" && ProgramDomain.ClickButton("Cancel"))
					{
						ProgramDomain.Record("opened", DetailViewTests.Editor(dialog, "Code").Text);
						stage = 4;
					}
					else if (stage == 4 && DetailViewTests.DialogEnded)
					{
						ProgramDomain.OnRow(grid, 0, System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Return);
						stage = 5;
					}
					else if (stage == 5 && grid != null && !window.Text.Contains("budget") && grid.CurrentCell != null && grid.CurrentCell.RowIndex > 0)
					{
						ProgramDomain.Record("found", ProgramDomain.Column(grid, "Code")[grid.CurrentCell.RowIndex]);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("TSK2", program.Recorded<string>("opened"));
				Assert.Equal("TSK2", program.Recorded<string>("found"));
			}
		}

		/// <summary>The member list's rows ticked or unticked, one after the other.</summary>
		private static readonly int[] Clicks = { 1, 3, 3, 4 };

		/// <summary>The Refresh of the role's own bar (the one with Save), which reads the role and its member list again.</summary>
		private static System.Windows.Forms.ToolStripItem Reload(System.Windows.Forms.Form dialog)
		{
			return ProgramDomain.AllControls(dialog).OfType<System.Windows.Forms.ToolStrip>().SelectMany(i => i.Items.Cast<System.Windows.Forms.ToolStripItem>())
				.First(i => i.Text == "Refresh" && i.Available && i.Owner.Items.Cast<System.Windows.Forms.ToolStripItem>().Any(j => j.Text == "Save"));
		}

		/// <summary>The item of the member list's own bar (the one with CheckAll).</summary>
		private static System.Windows.Forms.ToolStripItem MemberItem(System.Windows.Forms.Form dialog, string text)
		{
			return ProgramDomain.AllControls(dialog).OfType<System.Windows.Forms.ToolStrip>().SelectMany(i => i.Items.Cast<System.Windows.Forms.ToolStripItem>())
				.First(i => i.Text == text && i.Available && i.Owner.Items.Cast<System.Windows.Forms.ToolStripItem>().Any(j => j.Text == "CheckAll"));
		}

		private static System.Windows.Forms.DataGridView list;

		// CL17: a role opened from its url lists the users to tick (BfcUserMembersCheckListViewController leaves out the deleted
		// user Olga, no member); ticking one makes them a member (kept by the server), which the list shows again after Refresh.
		// CC35, CC26: Add test entities (6) in the member list adds six users, listed after Refresh, ticked and unticked; the
		// list scrolled to its end keeps its place after Add Domain User/Group... and OK.
		[Fact]
		public void TickingAUserInARolesMemberListMakesThemAMember()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments.Concat(new[] { "/url:centriqs://viewentity/ROL1" }).ToArray(), () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					var members = dialog == null ? null : ProgramDomain.AllControls(dialog).OfType<System.Windows.Forms.DataGridView>().FirstOrDefault(i => i.RowCount >= 2);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && members != null && ProgramDomain.Column(members, "EntityItemTitle").Contains("Anna"))
					{
						ProgramDomain.Record("members", string.Join(", ", ProgramDomain.Column(members, "EntityItemTitle")) + ": " + string.Join(", ", ProgramDomain.Column(members, "Check")));
						dialog.BeginInvoke((Action)MemberItem(dialog, "Add test entities").PerformClick);
						stage = 10;
					}
					else if (stage == 10 && ProgramDomain.ClickButton("Go", form => ProgramDomain.Shown(ProgramDomain.AllControls(form).OfType<DevExpress.XtraEditors.TextEdit>().First()).Text = "6"))
						stage = 11;
					else if (stage == 11 && ProgramDomain.VisibleForms().Length == 2)
					{
						dialog.BeginInvoke((Action)Reload(dialog).PerformClick);
						stage = 12;
					}
					else if (stage == 12 && members != null && members.RowCount == 8)
					{
						ProgramDomain.Record("filled", string.Join(", ", ProgramDomain.Column(members, "EntityItemTitle")));
						list = members;
						stage = 120;
					}
					// scrolled to its end by the scroll bar's down arrow, the list keeps its place after a domain user is added
					else if (stage == 120)
					{
						var bar = list.Controls.OfType<System.Windows.Forms.VScrollBar>().Single();
						if (bar.Value < bar.Maximum - bar.LargeChange + 1)
							AllalioBf.Tests.ServerManager.DatabaseTests.Drag(bar, new System.Drawing.Point(bar.Width / 2, bar.Height - bar.Width / 2));
						else
						{
							ProgramDomain.Record("scrolled", AllalioBf.Tests.ServerManager.ConfigurationTests.FirstShown(list));
							dialog.BeginInvoke((Action)MemberItem(dialog, "Add Domain User/Group...").PerformClick);
							stage = 121;
						}
					}
					else if (stage == 121 && AllalioBf.Tests.ServerManager.UserTests.DomainNames(dialog) != null)
					{
						ProgramDomain.Shown(AllalioBf.Tests.ServerManager.UserTests.DomainNames(dialog)).SelectedIndex = 0;
						ProgramDomain.ClickButton("OK");
						stage = 122;
					}
					else if (stage == 122 && list.RowCount == 9)
					{
						ProgramDomain.Record("added", AllalioBf.Tests.ServerManager.ConfigurationTests.FirstShown(list));
						ListTests.ClickCell(list, Clicks[0], "Check");
						stage = 13;
					}
					// Anna ticked, Test DisplayName 2 ticked and unticked, Test DisplayName 3 ticked: a click once the one before shows
					else if (stage >= 13 && stage <= 16 && members != null && ProgramDomain.Column(members, "Check")[Clicks[stage - 13]] == (stage == 15 ? "False" : "True"))
					{
						if (stage < 16)
							ListTests.ClickCell(members, Clicks[stage - 12], "Check");
						stage = stage < 16 ? stage + 1 : 2;
					}
					else if (stage == 2 && members != null)
					{
						dialog.BeginInvoke((Action)Reload(dialog).PerformClick);
						stage = 3;
					}
					else if (stage == 3 && members != null && ProgramDomain.ClickButton("Cancel", form => ProgramDomain.Record("reloaded", string.Join(", ", ProgramDomain.Column(members, "Check")))))
						stage = 4;
					else if (stage == 4 && DetailViewTests.DialogEnded)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Administrator, Anna: False, False", program.Recorded<string>("members"));
				Assert.Equal("Administrator, Anna, " + string.Join(", ", Enumerable.Range(1, 6).Select(i => "Test DisplayName " + i)), program.Recorded<string>("filled"));
				Assert.NotEqual(0, program.Recorded<int>("scrolled"));
				Assert.Equal(program.Recorded<int>("scrolled"), program.Recorded<int>("added"));
				Assert.Equal("False, True, False, False, True, False, False, False, False", program.Recorded<string>("reloaded"));
			}
		}
	}
}
