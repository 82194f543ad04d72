using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Alerter;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class NotificationTests
	{
		private static int stage;
		private static System.DateTime opened;

		/// <summary>Inside the program: the texts of the status bar's items.</summary>
		internal static string StatusBar(Form window)
		{
			return string.Join(", ", ProgramDomain.AllControls(window).OfType<StatusStrip>().SelectMany(i => i.Items.Cast<ToolStripItem>()).Select(i => i.Text).Where(i => i != ""));
		}

		/// <summary>Inside the program: the item of the alert's open menu, once the program's timer has enabled it.</summary>
		private static ToolStripItem MenuItem(string text)
		{
			var menu = Alert().ContextMenuStrip;
			menu.Show(Alert(), 5, 5);
			var item = menu.Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == text && i.Available && i.Enabled);
			if (item == null)
				menu.Close();
			return item;
		}

		/// <summary>Inside the program: clicks the enabled item of the window's toolbars (false while there is none).</summary>
		private static bool ToolbarClick(Form window, string text)
		{
			var item = ServerManager.WindowTests.Toolbars(window).SelectMany(i => i.Items.Cast<ToolStripItem>()).FirstOrDefault(i => i.Text == text && i.Enabled && i.Available);
			if (item != null)
				item.PerformClick();
			return item != null;
		}

		/// <summary>Inside the program: clicks the enabled item of the popup menu of the list's first row (false while there is none).</summary>
		private static bool PopupClick(DataGridView grid, string text)
		{
			var menu = ProgramDomain.ShowPopup(grid, 0);
			var item = menu.Items.Cast<ToolStripItem>().FirstOrDefault(i => i.Text == text && i.Enabled && i.Available);
			menu.Close();
			if (item != null)
				item.PerformClick();
			return item != null;
		}

		/// <summary>Inside the program: the IsRead cells of the notification list shown in the window.</summary>
		private static string Read(Form window)
		{
			var list = ProgramDomain.AllControls(window).OfType<DataGridView>().FirstOrDefault(i => i.Visible && i.Columns.Cast<DataGridViewColumn>().Any(c => c.HeaderText == "IsRead"));
			return list == null ? null : string.Join(", ", ProgramDomain.Column(list, "IsRead"));
		}

		internal static AlertForm Alert()
		{
			return ProgramDomain.VisibleForms().OfType<AlertForm>().FirstOrDefault();
		}

		// CL20, CC11, CC12: the seed's subscription of admin to Tasks named "Call the client": admin renames a Task so, the
		// server makes a notification, an alert pops up and the status bar counts one unread; the alert stays while its menu
		// is open (its actions show there, not on the window's toolbar); the alert's Open Entity opens the Task; its Mark as
		// Read closes it and the count goes to none; the status bar's button (in the main window's status bar only) opens the
		// notifications; MarkUnread and MarkRead change the row and the count, ShowUnreadOnly hides the read row while it is
		// on, MarkAllRead reads all; the notification opens in its form with its text, which is only read (no OK) and
		// Cancel closes. A second Task named so makes a second notification; ShowUnreadOnly on and off shows the read one
		// in its own place again.
		[Fact]
		public void AChangedTaskPopsUpAnAlertThatMarkAsReadCloses()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					var name = dialog == null ? null : ProgramDomain.AllControls(dialog).OfType<DevExpress.XtraEditors.BaseEdit>().FirstOrDefault(i => i.Name == "Name");
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null)
					{
						ProgramDomain.Record("before", StatusBar(window));
						ProgramDomain.OnRow(grid, 0);
						stage = 2;
					}
					else if (stage == 2 && name != null && name.Text == "Prepare the report")
					{
						// the notifications' status action is shown once, in the main window's status bar (the Task's window shows it nowhere)
						ProgramDomain.Record("status action", string.Join(", ", ProgramDomain.VisibleForms().SelectMany(f => ProgramDomain.AllControls(f).OfType<ToolStrip>()
							.Where(i => i.Items.Cast<ToolStripItem>().Any(t => t.Available && t.Text.StartsWith("YouNotHave"))).Select(i => (f == window ? "main " : "other ") + i.GetType().Name))));
						ProgramDomain.Shown(name).Text = "Call the client";
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Save"))
						stage = 4;
					else if (stage == 4 && DetailViewTests.DialogEnded && Alert() != null && !StatusBar(window).StartsWith("YouNotHave"))
					{
						var alert = Alert();
						ProgramDomain.Record("alert", alert.Text + ": " + MainWindowTests.Texts(alert));
						ProgramDomain.Record("unread", StatusBar(window));
						// the user opens the alert's menu and leaves it open past the alerts' delay (7 seconds)
						alert.ContextMenuStrip.Show(alert, 5, 5);
						opened = System.DateTime.Now;
						stage = 40;
					}
					else if (stage == 40 && System.DateTime.Now > opened.AddSeconds(9))
					{
						ProgramDomain.Record("stayed", Alert() != null && Alert().ContextMenuStrip.Visible);
						// the alert's actions are on its own menu, not on the window's toolbars
						ProgramDomain.Record("toolbar", ProgramDomain.AllControls(window).OfType<ToolStrip>().Where(i => !(i is MenuStrip) && !(i is StatusStrip))
							.SelectMany(i => i.Items.Cast<ToolStripItem>()).Count(i => i.Available && i.Text == "Mark as Read"));
						if (Alert() != null)
							Alert().ContextMenuStrip.Close();
						stage = 41;
					}
					else if (stage == 41 && MenuItem("Open Entity") != null)
					{
						window.BeginInvoke((System.Action)MenuItem("Open Entity").PerformClick);
						stage = 42;
					}
					else if (stage == 42 && name != null && name.Text == "Call the client")
					{
						ProgramDomain.Record("opened", dialog.Text.Split(' ')[0]);
						dialog.Close();
						stage = 43;
					}
					else if (stage == 43 && DetailViewTests.DialogEnded && Alert() != null && MenuItem("Mark as Read") != null)
					{
						ProgramDomain.Record("menu", string.Join(", ", Alert().ContextMenuStrip.Items.Cast<ToolStripItem>().Where(i => i.Available).Select(i => i.Text)));
						window.BeginInvoke((System.Action)MenuItem("Mark as Read").PerformClick);
						stage = 5;
					}
					else if (stage == 5 && Alert() == null && StatusBar(window).StartsWith("YouNotHave"))
					{
						ProgramDomain.AllControls(window).OfType<StatusStrip>().SelectMany(i => i.Items.OfType<ToolStripSplitButton>()).First(i => i.Text == "YouNotHaveUnreadNotifications").PerformButtonClick();
						stage = 6;
					}
					else if (stage == 6 && window.Text.StartsWith("Notification") && grid != null)
					{
						ProgramDomain.Record("grid", window.Text + ": " + string.Join(", ", ProgramDomain.Column(grid, "Text")) + " " + string.Join(", ", ProgramDomain.Column(grid, "IsRead")));
						stage = 60;
					}
					else if (stage == 60 && PopupClick(grid, "MarkUnread"))
						stage = 61;
					else if (stage == 61 && Read(window) == "False" && StatusBar(window).StartsWith("YouHaveUnreadNotifications 1"))
					{
						ProgramDomain.Record("marked unread", Read(window));
						stage = 610;
					}
					else if (stage == 610 && ToolbarClick(window, "ShowUnreadOnly"))
						stage = 62;
					else if (stage == 62 && ToolbarClick(window, "MarkRead"))
						stage = 63;
					else if (stage == 63 && Read(window) == "" && StatusBar(window).StartsWith("YouNotHave"))
					{
						ProgramDomain.Record("unread only", Read(window));
						stage = 630;
					}
					else if (stage == 630 && ToolbarClick(window, "ShowUnreadOnly"))
						stage = 64;
					else if (stage == 64 && Read(window) == "True" && PopupClick(grid, "MarkUnread"))
						stage = 65;
					else if (stage == 65 && Read(window) == "False" && StatusBar(window).StartsWith("YouHave") && ToolbarClick(window, "MarkAllRead"))
						stage = 66;
					else if (stage == 66 && Read(window) == "True" && StatusBar(window).StartsWith("YouNotHave"))
					{
						ProgramDomain.Record("all read", Read(window));
						// the notification opens in its form
						ProgramDomain.OnRow(grid, 0, Keys.Return);
						stage = 7;
					}
					else if (stage == 7 && dialog != null && DetailViewTests.Editor(dialog, "Text").Text != "")
					{
						ProgramDomain.Record("form", dialog.Text.Split(' ')[0] + ": " + DetailViewTests.Editor(dialog, "Text").Text + " / " + string.Join(", ", ProgramDomain.VisibleForms().Where(i => !(i is Allalio.Bf.Client.Mvc.Common.MvcRibbonForm)).Select(MainWindowTests.Texts))
							+ " / " + string.Join(", ", ProgramDomain.AllControls(dialog).OfType<Button>().Where(i => i.Visible).Select(i => i.Text)));
						ProgramDomain.ClickButton("Cancel");
						stage = 8;
					}
					// a second Task named so makes a second notification; ShowUnreadOnly on and off shows the read one in its place
					else if (stage == 8 && DetailViewTests.DialogEnded && MainViewSwitchTests.ClickMenu(window, "General", "GoBack"))
						stage = 80;
					else if (stage == 80 && window.Text.StartsWith("Task") && grid != null)
					{
						ProgramDomain.OnRow(grid, 1);
						stage = 81;
					}
					else if (stage == 81 && name != null && name.Text != "")
					{
						ProgramDomain.Shown(name).Text = "Call the client";
						stage = 82;
					}
					else if (stage == 82 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Save"))
						stage = 83;
					else if (stage == 83 && DetailViewTests.DialogEnded && StatusBar(window).StartsWith("YouHaveUnreadNotifications 1"))
					{
						ProgramDomain.AllControls(window).OfType<StatusStrip>().SelectMany(i => i.Items.OfType<ToolStripSplitButton>()).First(i => i.Text.StartsWith("YouHave")).PerformButtonClick();
						stage = 84;
					}
					else if (stage == 84 && window.Text.StartsWith("Notification") && grid.RowCount == 2)
					{
						ProgramDomain.Record("shown", string.Join(", ", ProgramDomain.Column(grid, "Text")));
						stage = 840;
					}
					else if (stage == 840 && ToolbarClick(window, "ShowUnreadOnly"))
						stage = 85;
					else if (stage == 85 && grid.RowCount == 1 && ToolbarClick(window, "ShowUnreadOnly"))
						stage = 86;
					else if (stage == 86 && grid.RowCount == 2)
					{
						ProgramDomain.Record("widened", string.Join(", ", ProgramDomain.Column(grid, "Text")));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.StartsWith("YouNotHaveUnreadNotifications", program.Recorded<string>("before"));
				Assert.Contains("Task TSK1 changed by Administrator: Name", program.Recorded<string>("alert"));
				Assert.StartsWith("YouHaveUnreadNotifications 1", program.Recorded<string>("unread"));
				Assert.Equal(0, program.Recorded<int>("toolbar"));
				Assert.StartsWith("Mark as Read", program.Recorded<string>("menu"));
				Assert.Equal("Task", program.Recorded<string>("opened"));
				Assert.Equal("main StatusStrip", program.Recorded<string>("status action"));
				Assert.Equal("Notification: Task TSK1 changed by Administrator: Name True", program.Recorded<string>("grid"));
				Assert.Equal("False", program.Recorded<string>("marked unread"));
				Assert.Equal("", program.Recorded<string>("unread only"));
				Assert.Equal("True", program.Recorded<string>("all read"));
				Assert.True(program.Recorded<bool>("stayed"), "the alert stays while its menu is open");
				Assert.Equal("Notification: Task TSK1 changed by Administrator: Name /  / Cancel", program.Recorded<string>("form"));
				Assert.Equal("Task TSK1 changed by Administrator: Name, Task TSK2 changed by Administrator: Name", program.Recorded<string>("shown"));
				Assert.Equal(program.Recorded<string>("shown"), program.Recorded<string>("widened"));
			}
		}
	}
}
