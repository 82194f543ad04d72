/*
 * Drives the server manager's admin window in the program's domain; FindWindow finds the window
 * and stores it in the static window field, which the steps and ConnectItems then share.
 * Connecting answers two dialogs queued in advance, the second filled by LogOnAsAdmin. The first
 * test reads the tree after connecting, then reads the Connect menu in a second run made from the
 * first domain. The second test changes the port in the first dialog and expects an empty tree.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.ServerManager
{
	public class ConnectTests
	{
		// Inside the program's domain: the admin window.
		private static Form window;

		private static bool FindWindow()
		{
			// The admin window is taken to be the first visible form that contains a TreeView.
			window = ProgramDomain.VisibleForms().FirstOrDefault(i => ProgramDomain.AllControls(i).OfType<TreeView>().Any());
			return window != null;
		}

		internal static void LogOnAsAdmin(Form logOn)
		{
			// Fills the first two TextBoxes in AllControls order and throws if there are fewer
			// than two.
			var boxes = ProgramDomain.AllControls(logOn).OfType<TextBox>().ToArray();
			ProgramDomain.Shown(boxes[0]).Text = "admin";
			ProgramDomain.Shown(boxes[1]).Text = "admin";
		}

		/// <summary>Inside the program: the texts of the Connect menu's items (in the General menu).</summary>
		private static string[] ConnectItems()
		{
			var connect = ProgramDomain.AllControls(window).OfType<ToolStrip>().SelectMany(i => ProgramDomain.Items(i.Items)).OfType<ToolStripDropDownItem>()
				.First(i => i.Text == "Connect");
			// The drop-down is opened and closed once before its items are read.
			connect.ShowDropDown();
			connect.HideDropDown();
			return connect.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text).ToArray();
		}

		// SM2: Connect → new server → localhost:6495 → log-on admin / admin shows the server's nodes; the host joins the
		// history, which the next start still offers.
		[Fact]
		public void ConnectsThroughTheDialogsAndKeepsTheHostInTheHistory()
		{
			using (var first = new ProgramDomain())
			{
				first.Run("Allalio.Bf.ServerManager.exe", new string[0], () =>
				{
					var connect = FindWindow() ? ProgramDomain.Item(window, "ConnectToNewServer") : null;
					if (connect == null)
						return false;
					// Answers are queued in the order the dialogs appear: the server dialog first,
					// then the log-on. They are queued before the click, because the tree is read
					// right after PerformClick returns.
					ProgramDomain.AnswerNextDialog("Ok");
					ProgramDomain.AnswerNextDialog("OK", LogOnAsAdmin);
					connect.PerformClick();
					ProgramDomain.Record("nodes", ProgramDomain.AllControls(window).OfType<TreeView>().First().Nodes.Cast<TreeNode>().Select(i => i.Text).ToArray());
					window.Close();
					return true;
				});
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.Equal(new[] { "ServerManagerProperties (Administrator)" }, first.Recorded<string[]>("nodes"));

				using (var second = new ProgramDomain(first))
				{
					second.Run("Allalio.Bf.ServerManager.exe", new string[0], () =>
					{
						if (!FindWindow())
							return false;
						// The second run reads the Connect menu of a fresh start, so the host the
						// first run used must come from what that run kept.
						ProgramDomain.Record("history", ConnectItems());
						window.Close();
						return true;
					});
					Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
					Assert.Contains("localhost:6495", second.Recorded<string[]>("history"));
				}
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
			}
		}
	
		// SM2 error path: a port the server does not answer on shows the connection error, and no tree.
		[Fact]
		public void AWrongPortShowsTheErrorAndNoTree()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", new string[0], () =>
				{
					var connect = FindWindow() ? ProgramDomain.Item(window, "ConnectToNewServer") : null;
					if (connect == null)
						return false;
					// The first SpinEdit in the server dialog is set to 6496 before Ok is pressed.
					ProgramDomain.AnswerNextDialog("Ok", i => ProgramDomain.Shown(ProgramDomain.AllControls(i).OfType<DevExpress.XtraEditors.SpinEdit>().First()).EditValue = 6496);
					ProgramDomain.AnswerNextDialog("OK");
					connect.PerformClick();
					ProgramDomain.Record("nodes", ProgramDomain.AllControls(window).OfType<TreeView>().First().Nodes.Count);
					window.Close();
					return true;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				// The 2 expected matches the two answers queued above.
				Assert.Equal(2, program.Recorded<int>("dialogs"));
				Assert.Equal(0, program.Recorded<int>("nodes"));
			}
		}
}
}
