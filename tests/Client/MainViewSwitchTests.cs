using System;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Common;
using Allalio.Bf.Client.Mvc.Host;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class MainViewSwitchTests
	{
		private static int stage;

		internal static string ViewName(MvcRibbonForm window)
		{
			return ((MvcTemplate)window.TemplateControl.Template).View.ViewInfo.ViewName;
		}

		/// <summary>The texts of the items of the main window's menu with the text.</summary>
		internal static string MenuItems(MvcRibbonForm window, string menu)
		{
			var top = window.Menu.Items.OfType<ToolStripMenuItem>().First(i => i.Text == menu);
			top.ShowDropDown();
			top.HideDropDown();
			return string.Join(" ", top.DropDownItems.Cast<ToolStripItem>().Where(i => i.Available && i.Enabled && !(i is ToolStripSeparator)).Select(i => i.Text));
		}

		/// <summary>Clicks the item with the text in the main window's menu item "menu", once the step has returned.</summary>
		internal static bool ClickMenu(MvcRibbonForm window, string menu, string text)
		{
			var top = window.Menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => i.Text == menu);
			if (top != null)
				top.ShowDropDown();
			var item = top == null ? null : ProgramDomain.Items(top.DropDownItems).ToList().FirstOrDefault(i => i.Text == text && i.Enabled && i.Available);
			if (top != null)
				top.HideDropDown();
			if (item == null)
				return false;
			window.BeginInvoke((Action)item.PerformClick);
			return true;
		}

		// CL15, CC31, CC33: after the main window switches to another view (Views > Task (ServerMode)) it keeps the
		// application menu's actions, Create opens a new Task and the Active box toggles.
		[Fact]
		public void ASwitchedMainViewKeepsTheMainWindowsActions()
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
					else if (stage == 1 && grid != null && ProgramDomain.Click(window, "Task (ServerMode)"))
						stage = 2;
					else if (stage == 2 && ViewName(window) != "IDBfTask.Grid" && grid != null && grid.RowCount == 3)
					{
						ProgramDomain.Record("application", ViewName(window) + ": " + MenuItems(window, "ApplicationMenu"));
						ListTests.ClickCell(grid, 1, "Active");
						stage = 3;
					}
					else if (stage == 3 && ProgramDomain.Column(grid, "Active")[1] == "False" && ClickMenu(window, "QuickItems", "Task"))
						stage = 4;
					else if (stage == 4 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						ProgramDomain.Record("created", dialog.Text);
						ProgramDomain.ClickButton("Cancel");
						stage = 5;
					}
					else if (stage == 5 && DetailViewTests.DialogEnded)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				var application = program.Recorded<string>("application");
				Assert.StartsWith("IDBfTask.ServerGrid: RefreshPermissions", application);
				foreach (var item in new[] { "CreateDashboard", "Archive Mode", "Language", "About", "Exit" })
					Assert.Contains(item, application);
				Assert.Equal("Task [EditMode_New]", program.Recorded<string>("created"));
			}
		}
	}
}
