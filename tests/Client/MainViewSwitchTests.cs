using System;
using System.Collections.Generic;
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

		/// <summary>Opens the main window's menus along the path of item texts; the last item reached (null when one is missing or
		/// disabled) and the menus opened, to be closed.</summary>
		private static ToolStripItem Open(MvcRibbonForm window, string[] path, List<ToolStripDropDownItem> opened)
		{
			var items = window.Menu.Items;
			ToolStripItem item = null;
			for (var index = 0; index < path.Length; index++)
			{
				item = items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == path[index] && i.Enabled && i.Available);
				var drop = item as ToolStripDropDownItem;
				if (item == null || drop == null || index == path.Length - 1)
					break;
				drop.ShowDropDown();
				opened.Insert(0, drop);
				items = drop.DropDownItems;
			}
			return item;
		}

		/// <summary>The texts of the enabled items of the main window's menu item at the end of the path.</summary>
		internal static string MenuItems(MvcRibbonForm window, params string[] path)
		{
			var opened = new List<ToolStripDropDownItem>();
			var menu = Open(window, path, opened) as ToolStripDropDownItem;
			if (menu != null)
				menu.ShowDropDown();
			var texts = menu == null ? null : string.Join(" ", menu.DropDownItems.Cast<ToolStripItem>().Where(i => i.Available && i.Enabled && !(i is ToolStripSeparator)).Select(i => i.Text));
			if (menu != null)
				menu.HideDropDown();
			opened.ForEach(i => i.HideDropDown());
			return texts;
		}

		/// <summary>Clicks the main window's menu item at the end of the path, once the step has returned; false while there is none.</summary>
		internal static bool ClickMenu(MvcRibbonForm window, params string[] path)
		{
			var opened = new List<ToolStripDropDownItem>();
			var item = Open(window, path, opened);
			opened.ForEach(i => i.HideDropDown());
			if (item == null || item.Text != path.Last())
				return false;
			window.BeginInvoke((Action)item.PerformClick);
			return true;
		}

		/// <summary>Types the criteria into the editor General > Filter opens and clicks its OK, once the step has returned; false
		/// while there is no Filter.</summary>
		internal static bool Filter(MvcRibbonForm window, string criteria)
		{
			if (!ClickMenu(window, "General", "Filter"))
				return false;
			ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Shown(ProgramDomain.AllControls(f).OfType<TextBox>().First()).Text = criteria);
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
					else if (stage == 3 && ProgramDomain.Column(grid, "Active")[1] == "False" && ClickMenu(window, "QuickItems", "Create", "Task"))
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
	
		// CL15, CC31: the Navigation item lists the main views; admin opens the Permission list from it and adds a rule
		// for the group Staff on Role that lets neither read nor write; anna (in Staff) is not offered the Role list.
		[Fact]
		public void TheNavigationItemListsTheMainViewsTheUserMayRead()
		{
			using (var first = new ProgramDomain())
			{
				first.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && ClickMenu(window, "General", "Alltime", "Permission"))
					{
						ProgramDomain.Record("views", MenuItems(window, "General", "Alltime"));
						stage = 2;
					}
					else if (stage == 2 && window.Text.StartsWith("Permission") && ClickMenu(window, "QuickItems", "Create", "Permission"))
						stage = 3;
					else if (stage == 3 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "Role") && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						var role = ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "Role")).OfType<ComboBox>().First();
						ProgramDomain.Shown(role).SelectedItem = role.Items.Cast<object>().First(i => i.ToString() == "Staff");
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "EntityMetaName")).Text = "Role";
						ProgramDomain.ClickButton("OK");
						stage = 4;
					}
					else if (stage == 4 && DetailViewTests.DialogEnded && grid.RowCount == 2)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.Equal("User Folder Folder (Tree) Task Task (ServerMode) Role Notification Subscription File Permission E-mail template Archivation rule Task (Calendar) Work (Pivot) Work (Chart)",
					first.Recorded<string>("views"));

				using (var second = new ProgramDomain(first))
				{
					second.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple", "user:anna", "password:admin", "dbid:6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10" }, () =>
					{
						var window = MainWindowTests.MainWindow();
						if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
							stage = 1;
						else if (stage == 1 && DetailViewTests.Grid() != null)
						{
							ProgramDomain.Record("views", MenuItems(window, "QuickItems", "Details"));
							window.Close();
							stage = 0;
							return true;
						}
						return false;
					});
					Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
					Assert.Equal("User Folder Folder (Tree) Task Task (ServerMode) Notification Subscription File Permission E-mail template Archivation rule Task (Calendar) Work (Pivot) Work (Chart)",
						second.Recorded<string>("views"));
				}
			}
		}

		/// <summary>Presses the keys on the control as the user would: the keys go the way of a command key (to the window's shortcuts).</summary>
		internal static void Press(Control focused, Keys keys)
		{
			var message = Message.Create(focused.Handle, 0x104, (IntPtr)(int)(keys & Keys.KeyCode), IntPtr.Zero);
			focused.BeginInvoke((Action)(() => typeof(Control).GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(focused, new object[] { message, keys })));
		}

		private static string shown;

		/// <summary>The check items the list's popup offers (opened on its first row; the mouse goes back where it was, off
		/// the cells later lists show).</summary>
		private static string CheckItems(DataGridView grid)
		{
			var mouse = Cursor.Position;
			var items = ProgramDomain.Items(ProgramDomain.ShowPopup(grid, 0).Items).Where(i => i.Available && i.Enabled && i.Text.EndsWith("heckAll")).Select(i => i.Text).ToList();
			grid.ContextMenuStrip.Close();
			Cursor.Position = mouse;
			return string.Join(" ", items);
		}

		/// <summary>Clicks the item of the list's popup (opened on its first row; the mouse goes back where it was), once the
		/// step has returned.</summary>
		private static void ClickPopupItem(DataGridView grid, string text)
		{
			var mouse = Cursor.Position;
			var item = ProgramDomain.Items(ProgramDomain.ShowPopup(grid, 0).Items).First(i => i.Text == text && i.Available && i.Enabled);
			grid.ContextMenuStrip.Close();
			Cursor.Position = mouse;
			ProgramDomain.Later(grid, item.PerformClick);
		}

		/// <summary>The Active column of the list: the values, then whether each box is drawn ticked.</summary>
		private static string ActiveFlags(DataGridView grid)
		{
			return string.Join(" ", ProgramDomain.Column(grid, "Active")) + " | " + string.Join(" ", Enumerable.Range(0, grid.RowCount).Select(i => ListTests.DrawnTicked(grid, i, "Active")));
		}

		// CL15: Go Back (Alt+Left) returns to the views shown before, the last first; CheckAll / UncheckAll show in the
		// popup of a list with check boxes (Task's Active), not in the Role list; there UncheckAll unticks every Task but
		// the system-locked TSK3, whose refusal shows once, CheckAll ticks them again, each drawn at once.
		[Fact]
		public void GoBackReturnsToTheViewsShownBefore()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && ClickMenu(window, "General", "Alltime", "Folder"))
						stage = 2;
					else if (stage == 2 && window.Text.StartsWith("Folder") && ClickMenu(window, "General", "Alltime", "Role"))
						stage = 3;
					else if (stage == 3 && grid != null && window.Text.StartsWith("Role"))
					{
						shown = ViewName(window);
						ProgramDomain.Record("roleChecks", CheckItems(grid));
						grid.Focus();
						Press(grid, Keys.Alt | Keys.Left);
						stage = 4;
					}
					else if (stage == 4 && grid != null && !window.Text.StartsWith("Role"))
					{
						shown += " " + ViewName(window);
						Press(grid, Keys.Alt | Keys.Left);
						stage = 5;
					}
					else if (stage == 5 && grid != null && !window.Text.StartsWith("Folder"))
					{
						ProgramDomain.Record("views", shown + " " + ViewName(window) + " " + (ClickMenu(window, "General", "GoBack") ? "more" : "first"));
						ProgramDomain.Record("taskChecks", CheckItems(grid));
						ProgramDomain.AnswerNextDialog("OK", form => ProgramDomain.Record("refusal", MainWindowTests.Texts(form)));
						ClickPopupItem(grid, "UncheckAll");
						stage = 6;
					}
					else if (stage == 6 && AppDomain.CurrentDomain.GetData("recorded:refusal") != null && ProgramDomain.VisibleForms().Length == 1)
					{
						ProgramDomain.Record("unchecked", ActiveFlags(grid));
						ClickPopupItem(grid, "CheckAll");
						stage = 7;
					}
					else if (stage == 7)
					{
						ProgramDomain.Record("checked", ActiveFlags(grid) + " | " + AppDomain.CurrentDomain.GetData("recorded:dialogs"));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("IDBfRoleGridView.Grid IDBfFolder.Grid IDBfTask.Grid first", program.Recorded<string>("views"));
				Assert.Equal("", program.Recorded<string>("roleChecks"));
				Assert.Equal("CheckAll UncheckAll", program.Recorded<string>("taskChecks"));
				Assert.Contains("UpdateHaveFinishedWithSomeErrors 1, ObjectIsLockedBySystem", program.Recorded<string>("refusal"));
				Assert.Equal("False False True | False False True", program.Recorded<string>("unchecked"));
				Assert.Equal("True True True | True True True | 1", program.Recorded<string>("checked"));
			}
		}
	
		/// <summary>Moves the mouse onto the column's header (row -1) or cell and presses the right button there (as the window
		/// system tells the grid), once the step has returned.</summary>
		internal static void RightClickHeader(DataGridView grid, string header, int row = -1)
		{
			var column = grid.Columns.Cast<DataGridViewColumn>().First(i => i.HeaderText == header && i.Visible).Index;
			var cell = grid.GetCellDisplayRectangle(column, row, false);
			RightClick(grid, new System.Drawing.Point(cell.X + cell.Width / 2, cell.Y + cell.Height / 2));
		}

		/// <summary>Moves the mouse onto the control's point and presses the right (or left) button there (as the window system
		/// tells the control), once the step has returned.</summary>
		internal static void RightClick(Control control, System.Drawing.Point point, bool left = false)
		{
			Cursor.Position = control.PointToScreen(point);
			var at = (IntPtr)((point.Y << 16) | point.X);
			var wndProc = typeof(Control).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			control.BeginInvoke((Action)(() =>
			{
				wndProc.Invoke(control, new object[] { Message.Create(control.Handle, left ? 0x201 : 0x204, (IntPtr)(left ? 1 : 2), at) });
				wndProc.Invoke(control, new object[] { Message.Create(control.Handle, left ? 0x202 : 0x205, IntPtr.Zero, at) });
			}));
		}

		/// <summary>The filter editor (its dialog's loop has ended once it is disposed).</summary>
		private static Form filterEditor;

		// CL16, CC24: a right click on the Task list's User header opens the column's menu (not the rows' popup): its first
		// item, the logged-on user ("Me"), filters the list; General > Filter opens the filter editor with that filter, and
		// another filter typed there filters the list.
		[Fact]
		public void TheHeaderMenusMeAndTheFilterEditorFilterTheList()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var menu = grid == null ? null : grid.Columns.Cast<DataGridViewColumn>().Select(i => i.HeaderCell.ContextMenuStrip).FirstOrDefault(i => i != null && i.Visible);
					var editor = ProgramDomain.VisibleForms().FirstOrDefault(i => i.Text == "FilterEditor");
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && grid.RowCount == 3)
					{
						RightClickHeader(grid, "User");
						stage = 2;
					}
					else if (stage == 2 && menu != null)
					{
						ProgramDomain.Record("menu", string.Join(", ", menu.Items.Cast<ToolStripItem>().Select(i => i.Text)));
						var me = menu.Items[0];
						menu.Close();
						me.PerformClick();
						stage = 3;
					}
					else if (stage == 3 && grid.RowCount == 1 && ClickMenu(window, "General", "Filter"))
					{
						ProgramDomain.Record("me", string.Join(", ", ProgramDomain.Column(grid, "Code")));
						stage = 4;
					}
					else if (stage == 4 && editor != null)
					{
						filterEditor = editor;
						var text = ProgramDomain.AllControls(editor).OfType<TextBox>().First();
						ProgramDomain.Record("editor", text.Text);
						ProgramDomain.Shown(text).Text = "[Code] = 'TSK3'";
						ProgramDomain.ClickButton("OK");
						stage = 5;
					}
					else if (stage == 5 && filterEditor.IsDisposed && grid.RowCount == 1 && ProgramDomain.Column(grid, "Code")[0] == "TSK3")
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.StartsWith("Administrator, ", program.Recorded<string>("menu"));
				Assert.Equal("TSK1", program.Recorded<string>("me"));
				Assert.Equal("[User] = 'Administrator'", program.Recorded<string>("editor"));
			}
		}
	
		// CC13, CC34: the Role list opened by a url handed to the running client lists its kinds under Add; the Permission
		// list (from the view list), which has no kinds, adds a Permission by Add as the toolbar's button does.
		[Fact]
		public void AListOpenedByAHandedUrlOffersItsKindsUnderAdd()
		{
			var ended = false;
			using (var program = new ProgramDomain())
			{
				var second = new System.Threading.Thread(() =>
				{
					while (!Equals(program.Recorded<object>("ready"), true) && !ended)
						System.Threading.Thread.Sleep(50);
					if (!ended)
						new ProgramDomain(program).Run("Allalio.Bf.Client.App.exe", new[] { "/url:pritenex://findentity/ROL1" }, () => true, 10);
				}) { IsBackground = true };
				second.Start();
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null)
					{
						ProgramDomain.Record("ready", true);
						stage = 2;
					}
					else if (stage == 2 && window.Text.StartsWith("Role") && grid != null && MenuItems(window, "General", "Add") != "Add" && ClickMenu(window, "General", "Alltime", "Permission"))
					{
						ProgramDomain.Record("roles", MenuItems(window, "General", "Add"));
						stage = 3;
					}
					else if (stage == 3 && window.Text.StartsWith("Permission") && ClickMenu(window, "General", "Add", "Add"))
						stage = 4;
					else if (stage == 4 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						ProgramDomain.Record("created", dialog.Text + " " + DetailViewTests.Editor(dialog, "Code").Text);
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
				ended = true;
				second.Join(5000);

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("User Role Group Composite AdDomainUser AdDomainGroup", program.Recorded<string>("roles"));
				Assert.Equal("Permission [EditMode_New] PRM2", program.Recorded<string>("created"));
			}
		}
	
		// CL13, CC29: on a Task's Folder cell the rows' popup menu opens the Folder (Open Entity) and finds it in its list
		// (Find Entity).
		[Fact]
		public void ThePopupMenuOpensAndFindsTheEntityOfAReferenceCell()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					var popup = grid == null ? null : grid.ContextMenuStrip;
					var item = popup == null || !popup.Visible ? null : popup.Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text.StartsWith(stage == 2 ? "STR_OpenEntityByReference" : "STR_FindEntityByReference") && i.Enabled && i.Available);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if ((stage == 1 || stage == 4) && DetailViewTests.DialogEnded && grid != null && grid.RowCount == 3 && window.Text.StartsWith("Task"))
					{
						RightClickHeader(grid, "Folder", 1);
						stage++;
					}
					else if ((stage == 2 || stage == 5) && item != null)
					{
						shown = (stage == 2 ? "" : shown) + item.Text + "; ";
						ProgramDomain.Record("items", shown);
						grid.BeginInvoke((Action)item.PerformClick);
						stage++;
					}
					else if (stage == 3 && dialog != null && DetailViewTests.Editor(dialog, "Name").Text != "")
					{
						ProgramDomain.Record("opened", dialog.Text.Split(' ')[0] + " " + DetailViewTests.Editor(dialog, "Name").Text);
						dialog.Close();
						stage = 4;
					}
					else if (stage == 6 && window.Text.StartsWith("Folder") && grid != null && grid.CurrentCell != null)
					{
						ProgramDomain.Record("found", ProgramDomain.Column(grid, "Name")[grid.CurrentCell.RowIndex]);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("STR_OpenEntityByReference Projects; STR_FindEntityByReference Projects; ", program.Recorded<string>("items"));
				Assert.Equal("Folder Projects", program.Recorded<string>("opened"));
				Assert.Equal("Projects", program.Recorded<string>("found"));
			}
		}
	}
}
