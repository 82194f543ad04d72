using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class OptionsTests
	{
		private static int stage;

		// the list of the options page with the name (a view of favourites)
		private static DataGridView List(Form form, string name)
		{
			return ProgramDomain.AllControls(ProgramDomain.AllControls(form).First(i => i.Name == name)).OfType<DataGridView>().First();
		}

		/// <summary>
		/// Inside the program: focuses the control (the inner text box of an editor) and sends it the characters of the text as
		/// typed keys (WM_CHAR), after selecting what it shows (unless clicked into: then where the click left it).
		/// </summary>
		internal static void TypeKeys(Control control, string text, bool clicked = false)
		{
			var box = ProgramDomain.AllControls(ProgramDomain.Shown(control)).OfType<TextBoxBase>().FirstOrDefault() ?? control;
			if (!clicked)
				box.Focus();
			if (box is TextBoxBase && !clicked)
				((TextBoxBase)box).SelectAll();
			var wndProc = typeof(Control).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			foreach (var c in text)
				wndProc.Invoke(box, new object[] { Message.Create(box.Handle, 0x0102, (IntPtr)c, IntPtr.Zero) });
		}

		/// <summary>Inside the program: sends the key (WM_KEYDOWN) to the focused control, as pressed.</summary>
		internal static void PressKey(Control control, Keys key)
		{
			var wndProc = typeof(Control).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			wndProc.Invoke(control, new object[] { Message.Create(control.Handle, 0x0100, (IntPtr)key, IntPtr.Zero) });
		}

		/// <summary>Inside the program: types the times into the working time editors and leaves them (for the check box).</summary>
		private static void TypeWorkTime(Form form, string start, string end)
		{
			TypeKeys(DetailViewTests.Editor(form, "WorkTimeStart"), start);
			TypeKeys(DetailViewTests.Editor(form, "WorkTimeEnd"), end);
			DetailViewTests.Editor(form, "RefreshMainViewEnabled").Focus();
		}

		// CC19: Options opens from the main window's menu with the pages of the code; its working time fields are shown in
		// the window (scrolled to), and times are typed into them; a working time ending before it starts is refused with
		// the options' message; the favourite views are chosen by the available list's Add to Favorites and ordered by the
		// favourites' Move Up / Move Down and their keys (other keys in the list do no harm); the saved auto-refresh, working
		// time 08:00-17:00 and favourite views in their order are there again after a restart.
		[Fact]
		public void OptionsOpenAndRefuseAWorkingTimeEndingBeforeItStarts()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && DetailViewTests.Grid() != null && ProgramDomain.Item(window, "Options") != null)
					{
						ProgramDomain.AnswerNextDialog("OK", form =>
						{
							ProgramDomain.Record("options", form.Text + " | " + string.Join(",", ProgramDomain.AllControls(form).Where(i => i.Name == "RefreshMainViewEnabled" || i.Name == "WorkTimeStart" || i.Name == "FavoritesComment").Select(i => i.Name)));
							// the field below the others is scrolled into the window
							var start = DetailViewTests.Editor(form, "WorkTimeStart");
							((ScrollableControl)start.Parent).ScrollControlIntoView(start);
							ProgramDomain.Record("shown", start.Parent.ClientRectangle.Contains(start.Parent.RectangleToClient(start.RectangleToScreen(start.ClientRectangle))));
							TypeWorkTime(form, "17:00", "08:00");
						});
						ProgramDomain.AnswerNextDialog("OK", form => ProgramDomain.Record("refused", MainWindowTests.Texts(form)));
						ProgramDomain.AnswerNextDialog("OK", form =>
						{
							TypeWorkTime(form, "08:00", "17:00");
							ProgramDomain.Shown(DetailViewTests.Editor(form, "RefreshMainViewEnabled")).EditValue = true;
							// the view Folder of the available ones (on their page) is made a favourite by the list's Add to Favorites
							var available = List(form, "FavoritesAll");
							var page = ProgramDomain.AllControls(form).OfType<TabPage>().First(i => i.Contains(available));
							((TabControl)page.Parent).SelectedTab = page;
							// the list, filled before its page showed, draws its scroll bar along its right edge
							available.Refresh();
							var scroll = available.Controls.OfType<VScrollBar>().Single();
							ProgramDomain.Record("scroll", scroll.Visible && scroll.Right >= available.ClientSize.Width - 2 && scroll.Height > available.ClientSize.Height / 2);
							ProgramDomain.Shown(available).CurrentCell = available.Rows[Array.IndexOf(ProgramDomain.Column(available, "ViewName"), "Folder")].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
							// (the list's toolbar shows the state of its actions for the focused row, as its timer does)
							var list = (Allalio.Bf.Client.Mvc.MvcTemplateControl)form.Controls.Find("FavoritesAll", true)[0];
							((Allalio.Bf.Client.Mvc.Host.MvcTemplate)list.Template).Toolbar.UpdateState();
							ProgramDomain.Record("toolbar", string.Join(",", ProgramDomain.AllControls(list).OfType<ToolStrip>().SelectMany(i => i.Items.Cast<ToolStripItem>()).Where(i => i.Available).Select(i => i.Text)));
							ProgramDomain.Item(form, "Add to Favorites").PerformClick();
							ProgramDomain.Record("chosen", string.Join(",", ProgramDomain.Column(List(form, "FavoritesChecked"), "ViewName")) + " / " + ProgramDomain.Column(available, "ViewName").Contains("Folder"));
							// File too; on the page of the favourites, Folder (focused, first: no Move Up) goes down and up by the list's
							// Move Down / Move Up, and down by its key Ctrl+Down (Down, no shortcut there, changes nothing)
							ProgramDomain.Shown(available).CurrentCell = available.Rows[Array.IndexOf(ProgramDomain.Column(available, "ViewName"), "File")].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
							ProgramDomain.Item(form, "Add to Favorites").PerformClick();
							var favorites = List(form, "FavoritesChecked");
							page = ProgramDomain.AllControls(form).OfType<TabPage>().First(i => i.Contains(favorites));
							((TabControl)page.Parent).SelectedTab = page;
							ProgramDomain.Shown(favorites).CurrentCell = favorites.Rows[0].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
							favorites.Focus();
							var bar = ((Allalio.Bf.Client.Mvc.Host.MvcTemplate)((Allalio.Bf.Client.Mvc.MvcTemplateControl)form.Controls.Find("FavoritesChecked", true)[0]).Template).Toolbar;
							Func<string> order = () => string.Join(",", ProgramDomain.Column(favorites, "ViewName")) + (favorites.Visible && form.Visible ? "" : " hidden");
							Func<string, string> move = text => { bar.UpdateState(); var item = ProgramDomain.Item(form, text); if (item == null) return text + " off"; item.PerformClick(); return order(); };
							Func<Keys, string> press = keys => { typeof(Control).GetMethod("ProcessCmdKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
								.Invoke(favorites, new object[] { Message.Create(favorites.Handle, 0x100, (IntPtr)(int)(keys & Keys.KeyCode), IntPtr.Zero), keys }); return order(); };
							ProgramDomain.Record("moved", move("Move Up") + " " + move("Move Down") + " " + press(Keys.Down) + " " + move("Move Up") + " " + press(Keys.Control | Keys.Down));
						});
						// the options window is modal: the click returns once it is closed
						ProgramDomain.Click(window, "Options");
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("UserOptionsView | RefreshMainViewEnabled,FavoritesComment,WorkTimeStart", program.Recorded<string>("options"));
				Assert.Contains("InvalidWorkingTimeRange", program.Recorded<string>("refused"));
				Assert.True(program.Recorded<bool>("shown"));
				Assert.True(program.Recorded<bool>("scroll"));
				Assert.Contains("Add to Favorites", program.Recorded<string>("toolbar"));
				Assert.Equal("Folder / False", program.Recorded<string>("chosen"));
				Assert.Equal("Move Up off File,Folder File,Folder Folder,File File,Folder", program.Recorded<string>("moved"));

				// the saved options are read back at the next start
				using (var restart = new ProgramDomain(program))
				{
					restart.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
					{
						var window = MainWindowTests.MainWindow();
						if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
							stage = 1;
						// the favourite view is in the main window's Favorites, and opens there
						else if (stage == 1 && DetailViewTests.Grid() != null && MainViewSwitchTests.ClickMenu((Allalio.Bf.Client.Mvc.Common.MvcRibbonForm)window, "Favorites", "Folder"))
							stage = 2;
						else if (stage == 2 && window.Text.StartsWith("Folder") && DetailViewTests.Grid() != null && ProgramDomain.Item(window, "Options") != null)
						{
							ProgramDomain.Record("favorite", window.Text);
							ProgramDomain.AnswerNextDialog("Cancel", form => ProgramDomain.Record("kept", DetailViewTests.Editor(form, "RefreshMainViewEnabled").EditValue + " " + DetailViewTests.Editor(form, "WorkTimeStart").Text
								+ "-" + DetailViewTests.Editor(form, "WorkTimeEnd").Text + " " + string.Join(",", ProgramDomain.Column(List(form, "FavoritesChecked"), "ViewName"))));
							ProgramDomain.Click(window, "Options");
							window.Close();
							stage = 0;
							return true;
						}
						return false;
					});
					Assert.True(restart.Recorded<string>("error") == null, restart.Recorded<string>("error"));
					Assert.StartsWith("Folder", restart.Recorded<string>("favorite"));
					Assert.Equal("True " + DateTime.Today.AddHours(8).ToString("t") + "-" + DateTime.Today.AddHours(17).ToString("t") + " File,Folder", restart.Recorded<string>("kept"));
				}
			}
		}
	
		// the detail pane under the main window's list (the view of an additional view of its window), else null
		private static Allalio.Bf.Client.Mvc.MvcTemplateControl Pane(Form window)
		{
			return ProgramDomain.AllControls(window).OfType<Allalio.Bf.Client.Mvc.MvcTemplateControl>()
				.FirstOrDefault(i => i.Visible && i.Template.View.IsAdditionalView() && i.Template.View.IsDetailView());
		}

		// the text of the pane's Name editor, else null
		private static string PaneName(Control pane)
		{
			return pane == null ? null : ProgramDomain.AllControls(pane).OfType<DevExpress.XtraEditors.BaseEdit>().Where(i => i.Name == "Name").Select(i => i.Text).FirstOrDefault();
		}

		// CC19: the Folder list shows the focused Folder under it (its detail pane follows the focus); the options' list of
		// detail panels offers the list ticked; a click on its check box and OK removes the pane from the main window, and so
		// it stays after a restart.
		[Fact]
		public void AListsDetailPaneFollowsItsRowAndIsSwitchedOffInTheOptions()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var pane = window == null ? null : Pane(window);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && MainViewSwitchTests.ClickMenu(window, "General", "Alltime", "Folder"))
						stage = 2;
					else if (stage == 2 && ProgramDomain.Column(grid, "Name").Length > 1 && !string.IsNullOrEmpty(PaneName(pane)))
					{
						// the focus moves to the second Folder: the pane shows it
						ProgramDomain.Shown(grid).CurrentCell = grid.Rows[1].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
						stage = 3;
					}
					else if (stage == 3 && PaneName(pane) == ProgramDomain.Column(grid, "Name")[1])
					{
						ProgramDomain.Record("pane", ProgramDomain.Column(grid, "Name")[1] + " " + PaneName(pane));
						ProgramDomain.AnswerNextDialog("OK", form =>
						{
							var list = ProgramDomain.AllControls(ProgramDomain.AllControls(form).First(i => i.Name.Contains("DetailViewEnabled"))).OfType<DataGridView>().First();
							var enabled = list.Columns.Cast<DataGridViewColumn>().First(i => i.HeaderText == "Enabled" && i.Visible).Index;
							ProgramDomain.Record("listed", string.Join(",", ProgramDomain.Column(list, "ViewName").Zip(ProgramDomain.Column(list, "Enabled"), (v, e) => v + " " + e)));
							// a click on the check box of the Folder list's row
							var row = Array.IndexOf(ProgramDomain.Column(list, "ViewName"), "Folder");
							var cell = list.GetCellDisplayRectangle(enabled, row, false);
							typeof(Control).GetMethod("OnMouseClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(list,
								new object[] { new MouseEventArgs(MouseButtons.Left, 1, cell.X + cell.Width / 2, cell.Y + cell.Height / 2, 0) });
							ProgramDomain.Record("ticked", ProgramDomain.Column(list, "Enabled")[row]);
						});
						// the options window is modal: the click returns once it is closed
						ProgramDomain.Click(window, "Options");
						stage = 4;
					}
					else if (stage == 4 && grid != null && pane == null)
					{
						ProgramDomain.Record("after", MainViewSwitchTests.ViewName(window) + " " + ProgramDomain.AllControls(window).OfType<DevExpress.XtraEditors.BaseEdit>().Count(i => i.Visible));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Projects Projects", program.Recorded<string>("pane"));
				Assert.Equal("Folder True", program.Recorded<string>("listed"));
				Assert.Equal("False", program.Recorded<string>("ticked"));
				Assert.Equal("IDBfFolder.Grid 0", program.Recorded<string>("after"));

				// the switch is kept at the next start: the Folder list shows no pane, the options list it unticked
				using (var restart = new ProgramDomain(program))
				{
					restart.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
					{
						var window = MainWindowTests.MainWindow();
						var grid = DetailViewTests.Grid();
						if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
							stage = 1;
						else if (stage == 1 && grid != null && MainViewSwitchTests.ClickMenu(window, "General", "Alltime", "Folder"))
							stage = 2;
						else if (stage == 2 && grid != null && MainViewSwitchTests.ViewName(window) == "IDBfFolder.Grid" && grid.RowCount > 1)
						{
							ProgramDomain.AnswerNextDialog("Cancel", form =>
							{
								var list = ProgramDomain.AllControls(ProgramDomain.AllControls(form).First(i => i.Name.Contains("DetailViewEnabled"))).OfType<DataGridView>().First();
								ProgramDomain.Record("kept", (Pane(window) == null) + " " + string.Join(",", ProgramDomain.Column(list, "ViewName").Zip(ProgramDomain.Column(list, "Enabled"), (v, e) => v + " " + e)));
							});
							ProgramDomain.Click(window, "Options");
							window.Close();
							stage = 0;
							return true;
						}
						return false;
					});
					Assert.True(restart.Recorded<string>("error") == null, restart.Recorded<string>("error"));
					Assert.Equal("True Folder False", restart.Recorded<string>("kept"));
				}
			}
		}
}
}
