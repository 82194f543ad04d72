using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Configuration;
using AllalioBf.Tests.Client;
using Xunit;

namespace AllalioBf.Tests.ServerManager
{
	public class WindowTests
	{
		private static readonly string[] ConnectArgs = { "host:localhost", "user:admin", "password:admin" };

		// Inside the program's domain: the step reached.
		private static int stage;

		private static TreeNode Root()
		{
			return ProgramDomain.AllControls(LicenseAndMailTests.Window).OfType<TreeView>().First().Nodes[0];
		}

		/// <summary>Inside the program: the toolbars of the window (not its menus and status bar).</summary>
		internal static ToolStrip[] Toolbars(Form form)
		{
			return ProgramDomain.AllControls(form).OfType<ToolStrip>().Where(i => !(i is MenuStrip) && !(i is StatusStrip) && i.Visible).ToArray();
		}

		/// <summary>Inside the program: the texts of the toolbars' items drawn over another item.</summary>
		internal static string[] Overlapping(Form form)
		{
			return Toolbars(form).SelectMany(strip =>
			{
				var shown = strip.Items.Cast<ToolStripItem>().Where(i => i.Available && i.Placement == ToolStripItemPlacement.Main).ToList();
				return shown.Where(i => shown.Any(o => o != i && o.Bounds.IntersectsWith(i.Bounds))).Select(i => i.Text);
			}).ToArray();
		}

		/// <summary>Inside the program: the tree's popup menu opened as a right click opens it.</summary>
		private static ContextMenuStrip Popup()
		{
			Control tree = ProgramDomain.AllControls(LicenseAndMailTests.Window).OfType<TreeView>().First();
			var control = tree;
			while (control.ContextMenuStrip == null)
				control = control.Parent;
			control.ContextMenuStrip.Show(tree, new System.Drawing.Point(10, 10));
			return control.ContextMenuStrip;
		}

		/// <summary>Inside the program: clicks the enabled item of the tree's popup menu.</summary>
		private static bool PopupClick(string text)
		{
			var menu = Popup();
			var item = ProgramDomain.Items(menu.Items).FirstOrDefault(i => i.Text == text && i.Enabled && i.Available);
			menu.Close();
			if (item == null)
				return false;
			item.PerformClick();
			return true;
		}

		// SM27: the window's menus come from the server manager's layouts; the tree's popup shows only its labelled items;
		// Collapse / Expand change the focused node, or the node right-clicked,
		// Help and About show their messages, the quick filter shows the rows of the focused value and all rows again,
		// the language and the skin chosen are kept, and Exit ends the program.
		[Fact]
		public void WindowActionsOfTheLayoutsDoTheirWork()
		{
			using (var first = new ProgramDomain())
			{
				first.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					var window = LicenseAndMailTests.Window;
					switch (stage)
					{
						case 0:
							if (!LicenseAndMailTests.Open("ServerManagerProperties (Administrator)") || !PopupClick("Collapse"))
								return false;
							window = LicenseAndMailTests.Window;
							ProgramDomain.Record("menus", LicenseAndMailTests.Window.MainMenuStrip.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
							ProgramDomain.Record("collapsed", !Root().IsExpanded);
							var popup = Popup();
							ProgramDomain.Record("popup", ProgramDomain.Items(popup.Items).Where(i => i.Available && !(i is ToolStripSeparator)).Select(i => i.Text).ToArray());
							popup.Close();
							PopupClick("Expand");
							ProgramDomain.Record("expanded", Root().IsExpanded);
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("help", MainWindowTests.Texts(f)));
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("about", MainWindowTests.Texts(f)));
							ProgramDomain.Click(window, "Help");
							ProgramDomain.Click(window, "About");
							ProgramDomain.SelectNode(window, "Databases");
							stage++;
							return false;
						case 1:
							var grid = LicenseAndMailTests.Grid();
							if (grid == null || grid.Rows.Count < 2)
								return false;
							ProgramDomain.Shown(grid).CurrentCell = grid.Rows.Cast<DataGridViewRow>().Single(i => (string)i.Cells["colName"].Value == "Archive").Cells["colName"];
							stage++;
							return false;
						case 2:
							if (ProgramDomain.Click(window, "FilterByValue"))
								stage++;
							return false;
						case 3:
							ProgramDomain.Record("filtered", LicenseAndMailTests.Rows(LicenseAndMailTests.Grid(), "colName"));
							if (ProgramDomain.Click(window, "ResetColumnFilter"))
								stage++;
							return false;
						// a right click on the root, with Databases focused, opens the menu for the root: Collapse collapses it
						case 4:
							ProgramDomain.Record("all", LicenseAndMailTests.Grid().Rows.Count);
							MainViewSwitchTests.RightClick(Root().TreeView, new System.Drawing.Point(Root().Bounds.X + 5, Root().Bounds.Y + Root().Bounds.Height / 2));
							stage++;
							return false;
						case 5:
							var menu = ProgramDomain.AllControls(window).Select(i => i.ContextMenuStrip).FirstOrDefault(i => i != null && i.Visible);
							if (menu == null)
								return false;
							menu.Close();
							menu.Items.Cast<ToolStripItem>().First(i => i.Text == "Collapse").PerformClick();
							ProgramDomain.Record("rootCollapsed", !Root().IsExpanded);
							stage++;
							return false;
						default:
							ProgramDomain.Click(window, CultureInfo.GetCultureInfo("ru-RU").NativeName);
							ProgramDomain.Click(window, "Caramel");
							ProgramDomain.Click(window, "Exit");
							stage = 0;
							return true;
					}
					return false;
				});
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.Equal(new[] { "ApplicationMenu", "General", "PageHeaderItems" }, first.Recorded<string[]>("menus"));
				Assert.True(first.Recorded<bool>("collapsed"));
				Assert.Equal(new[] { "Expand", "Collapse", "Refresh", "ConfigurationMode" }, first.Recorded<string[]>("popup"));
				Assert.True(first.Recorded<bool>("expanded"));
				Assert.Contains("Help", first.Recorded<string>("help"));
				Assert.Contains("ServerManager", first.Recorded<string>("about"));
				Assert.Equal(new[] { "Archive" }, first.Recorded<string[]>("filtered"));
				Assert.Equal(2, first.Recorded<int>("all"));
				Assert.True(first.Recorded<bool>("rootCollapsed"));

				using (var second = new ProgramDomain(first))
				{
					second.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
					{
						if (!LicenseAndMailTests.Open("Databases"))
							return false;
						ProgramDomain.Record("language", CultureInfo.CurrentUICulture.Name);
						ProgramDomain.Record("skin", MvcSkinsGallery.CurrentSkinName);
						LicenseAndMailTests.Window.Close();
						return true;
					});
					Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
					Assert.Equal("ru-RU", second.Recorded<string>("language"));
					Assert.Equal("Caramel", second.Recorded<string>("skin"));
				}
			}
		}
	}
}
