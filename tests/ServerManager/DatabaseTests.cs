using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.Database;
using Allalio;
using AllalioBf.Tests.Client;
using Xunit;

namespace AllalioBf.Tests.ServerManager
{
	public class DatabaseTests
	{
		internal static readonly string[] ConnectArgs = { "host:localhost", "user:admin", "password:admin" };

		// Inside the program's domain (statics are per domain): the step reached and the admin window.
		private static int stage;
		private static int waited;
		internal static Form window;
		private static DateTime closedAt;

		/// <summary>Inside the program: the focused row of the database list.</summary>
		internal static IDBfDatabaseGridView FocusedDatabase()
		{
			var view = MvcViewRegistry.Views.LastOrDefault(i => !i.IsDisposed && i.ViewInfo != null && i.ViewInfo.IsViewGrid<IDBfDatabaseGridView>());
			if (view == null)
				return null;
			return (IDBfDatabaseGridView)((Allalio.Bf.Client.Mvc.Views.IMvcTableView)view).GetFocusedDataObject();
		}

		/// <summary>Inside the program: the rows of the database list.</summary>
		internal static IDBfDatabaseGridView[] Databases()
		{
			var view = MvcViewRegistry.Views.Last(i => !i.IsDisposed && i.ViewInfo != null && i.ViewInfo.IsViewGrid<IDBfDatabaseGridView>());
			return ((System.Collections.IEnumerable)((Allalio.Bf.Client.Mvc.Views.IMvcTableView)view).DataSource).OfType<IDBfDatabaseGridView>().ToArray();
		}

		/// <summary>Inside the program: focuses the row of the list at the index, as a click on it does.</summary>
		internal static void FocusRow(int index)
		{
			var grid = ProgramDomain.AllControls(window).OfType<DataGridView>().Last(i => i.Visible && i.Rows.Count > index);
			ProgramDomain.Shown(grid).CurrentCell = grid.Rows[index].Cells[0];
		}

		/// <summary>Inside the program: the admin window connected at start, with the Databases node selected.</summary>
		internal static bool OpenDatabases()
		{
			window = ProgramDomain.VisibleForms().FirstOrDefault(i => ProgramDomain.AllControls(i).OfType<TreeView>().Any(t => t.Nodes.Count > 0));
			if (window == null)
				return false;
			ProgramDomain.SelectNode(window, "Databases");
			return true;
		}

		/// <summary>Inside the program, once the step has returned: presses the left button at the first point, moves it over the others and releases it.</summary>
		internal static void Drag(Control control, params Point[] points)
		{
			Action<string, Point> call = (name, point) => typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(control, new object[] { new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0) });
			ProgramDomain.Shown(control).BeginInvoke((Action)(() =>
			{
				call("OnMouseDown", points[0]);
				foreach (var point in points.Skip(1))
					call("OnMouseMove", point);
				call("OnMouseUp", points.Last());
			}));
		}

		// SM7, SM11: the Databases node lists the sample database; once the user widens the Name column past the pane, the
		// scroll bar's right arrow shows the last column; Deactivate (after its question) and Activate change its state.
		[Fact]
		public void DatabasesAreListedAndDeactivatedAndActivated()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					var grid = window == null ? null : ProgramDomain.AllControls(window).OfType<DataGridView>().LastOrDefault(i => i.Visible && i.RowCount > 0);
					var bar = grid == null ? null : (ScrollBar)typeof(DataGridView).GetProperty("HorizontalScrollBar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(grid);
					switch (stage)
					{
						case 0:
							if (OpenDatabases())
								stage++;
							return false;
						case 1:
							if (grid == null || grid.ColumnCount < 2)
								return false;
							var border = grid.GetColumnDisplayRectangle(0, false).Right - 1;
							Drag(grid, new Point(border, grid.ColumnHeadersHeight / 2), new Point(border + grid.Width / 2, grid.ColumnHeadersHeight / 2));
							stage++;
							return false;
						case 2:
							if (bar == null || !bar.Visible || !bar.Enabled)
								return false;
							Drag(bar, new Point(bar.Width - bar.Height / 2, bar.Height / 2));
							stage++;
							return false;
						case 3:
							if (bar.Value == 0)
								return false;
							var last = grid.GetColumnDisplayRectangle(grid.ColumnCount - 1, false);
							ProgramDomain.Record("lastColumnShown", last.Width > 0 && last.Right <= grid.ClientSize.Width);
							stage++;
							return false;
						case 4:
							ProgramDomain.Record("name", FocusedDatabase().Name);
							if (ProgramDomain.Click(window, "Deactivate", "Yes"))
								stage++;
							return false;
						case 5:
							// the list is read again after the change; until then the row may still be the old one
							if (FocusedDatabase().ActiveFlag.Value.ToStringSafe() != "NotActive" || !ProgramDomain.Click(window, "Activate"))
								return false;
							ProgramDomain.Record("deactivated", "NotActive");
							stage++;
							return false;
						default:
							if (FocusedDatabase().ActiveFlag.Value.ToStringSafe() != "Active")
								return false;
							ProgramDomain.Record("activated", "Active");
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.True(program.Recorded<bool>("lastColumnShown"));
				Assert.Equal("Sample", program.Recorded<string>("name"));
				Assert.NotNull(program.Recorded<string>("dialog"));
				Assert.Equal("NotActive", program.Recorded<string>("deactivated"));
				Assert.Equal("Active", program.Recorded<string>("activated"));
			}
		}
	
		// SM10: Delete removes the focused database after the question; the others stay.
		[Fact]
		public void DeleteRemovesTheDatabase()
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
							if (FocusedDatabase() == null || FocusedDatabase().Name != "Sample" || !ProgramDomain.Click(window, "Delete Database", "Yes"))
								return false;
							stage++;
							return false;
						default:
							ProgramDomain.Record("left", string.Join(",", Databases().Select(i => i.Name)));
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.NotNull(program.Recorded<string>("dialog"));
				Assert.Equal("Archive", program.Recorded<string>("left"));
			}
		}

		// SM4: Disconnect empties the tree and shows "no connection" again.
		[Fact]
		public void DisconnectReturnsToNoConnection()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					switch (stage)
					{
						case 0:
							if (OpenDatabases() && ProgramDomain.Click(window, "Disconnect"))
								stage++;
							return false;
						default:
							var controls = ProgramDomain.AllControls(window);
							ProgramDomain.Record("nodes", controls.OfType<TreeView>().First().Nodes.Count);
							ProgramDomain.Record("texts", controls.Where(i => i.Visible).Select(i => i.Text).ToArray());
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal(0, program.Recorded<int>("nodes"));
				Assert.Contains("ThereAreNoConnectionToServer", program.Recorded<string[]>("texts"));
			}
		}

		// SM1 arguments, SM5, SM6: db:<id> opens the database as administrator at start (its node joins the tree);
		// Close Database closes it again: the right pane no longer shows its options, and no greyed tree actions are left on
		// the window's toolbar.
		[Fact]
		public void DatabaseOpenedFromTheCommandLineIsClosed()
		{
			using (var program = new ProgramDomain())
			{
				var args = ConnectArgs.Concat(new[] { "db:6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10" }).ToArray();
				program.Run("Allalio.Bf.ServerManager.exe", args, () =>
				{
					switch (stage)
					{
						case 0:
							if (!OpenDatabases())
								return false;
							ProgramDomain.Record("opened", RootNodes());
							stage++;
							return false;
						case 1:
							// the database's options node is selected when the database is closed
							ProgramDomain.SelectNode(window, "DatabaseOptionsView");
							if (!OptionsShown())
								return false;
							ProgramDomain.Record("options", true);
							if (ProgramDomain.Click(window, "Close Database", "Yes"))
								stage++;
							return false;
						default:
							if (++waited < 20)
								return false;
							ProgramDomain.Record("closed", RootNodes());
							ProgramDomain.Record("toolbar", WindowTests.Toolbars(window).SelectMany(i => i.Items.Cast<ToolStripItem>()).Where(i => i.Available).Select(i => i.Text).ToArray());
							ProgramDomain.Record("overlapping", WindowTests.Overlapping(window));
							ProgramDomain.Record("optionsLeft", OptionsShown());
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal(2, program.Recorded<int>("opened"));
				Assert.True(program.Recorded<bool>("options"));
				Assert.Equal(1, program.Recorded<int>("closed"));
				// the tree's Add / Remove are in its popup menu, not on the window's toolbar, and no item is drawn over another
				Assert.DoesNotContain("Add", program.Recorded<string[]>("toolbar"));
				Assert.DoesNotContain("Remove", program.Recorded<string[]>("toolbar"));
				Assert.Empty(program.Recorded<string[]>("overlapping"));
				Assert.False(program.Recorded<bool>("optionsLeft"));
			}
		}

		/// <summary>Inside the program: the right pane shows the options of the open database.</summary>
		private static bool OptionsShown()
		{
			return ProgramDomain.AllControls(window).Any(i => i.Name == "MaxFileSize" && i.Visible);
		}

		internal static int RootNodes()
		{
			return ProgramDomain.AllControls(window).OfType<TreeView>().First().Nodes.Count;
		}
	
		// SM12: Update database is offered only for a database older than the server, and brings it to the server's
		// version.
		[Fact]
		public void UpdateBringsAnOlderDatabaseToTheServersVersion()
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
							if (Databases().Length < 2)
								return false;
							ProgramDomain.Record("offeredForCurrent", ProgramDomain.Item(window, "Update database") != null);
							FocusRow(Array.FindIndex(Databases(), i => i.Name == "Archive"));
							stage++;
							return false;
						case 2:
							var update = FocusedDatabase().Name == "Archive" ? ProgramDomain.Item(window, "Update database") : null;
							if (update == null)
								return false;
							ProgramDomain.AnswerNextDialog("Yes");
							ProgramDomain.AnswerNextDialog("OK");
							update.PerformClick();
							stage++;
							return false;
						default:
							var archive = Databases().First(i => i.Name == "Archive");
							if (archive.NeedUpdate)
								return false;
							ProgramDomain.Record("version", archive.DatabaseVersion);
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal(2, program.Recorded<int>("dialogs"));
				Assert.False(program.Recorded<bool>("offeredForCurrent"));
				Assert.Equal("3.0.0.0", program.Recorded<string>("version"));
			}
		}
	
		/// <summary>Inside the program: sets MaxBackupsCount on the row of the open database properties view.</summary>
		private static void SetMaxBackupsCount(int count)
		{
			var view = MvcViewRegistry.Views.Last(i => !i.IsDisposed && i.ViewInfo != null && i.ViewInfo.IsViewDetail<IDBfDatabaseDetailView>());
			object row = ((Allalio.Bf.Client.Mvc.Views.DetailView.IMvcDetailView)view).DataRow;
			row.GetType().GetProperty("MaxBackupsCount").SetValue(row, count, null);
		}

		// SM9: Edit Properties refuses MaxBackupsCount 0 with the row's message and saves a valid value, shown when
		// the list is read again.
		[Fact]
		public void PropertiesRefuseAnInvalidBackupCountAndSaveAValidOne()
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
							var edit = FocusedDatabase() == null ? null : ProgramDomain.Item(window, "Edit Properties");
							if (edit == null)
								return false;
							ProgramDomain.AnswerNextDialog("OK", i => SetMaxBackupsCount(0));
							ProgramDomain.AnswerNextDialog("OK");
							ProgramDomain.AnswerNextDialog("OK", i => SetMaxBackupsCount(20));
							edit.PerformClick();
							stage++;
							return false;
						case 2:
							if (ProgramDomain.Click(window, "Refresh"))
								stage++;
							return false;
						default:
							var row = FocusedDatabase();
							ProgramDomain.Record("saved", row.GetType().GetProperty("MaxBackupsCount").GetValue(row, null));
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal(3, program.Recorded<int>("dialogs"));
				Assert.Equal(20, program.Recorded<int>("saved"));
			}
		}

		/// <summary>Inside the program: posts the key to the window that has the keyboard focus, as typing it does.</summary>
		private static void Type(Keys key)
		{
			var xplat = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
			var message = typeof(Control).Assembly.GetType("System.Windows.Forms.Msg");
			const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
			var focus = xplat.GetMethod("GetFocus", flags).Invoke(null, null);
			xplat.GetMethod("PostMessage", flags, null, new[] { typeof(IntPtr), message, typeof(IntPtr), typeof(IntPtr) }, null)
				.Invoke(null, new[] { focus, Enum.ToObject(message, 0x100), (IntPtr)(int)key, IntPtr.Zero });
		}

		/// <summary>Inside the program: the state of the properties dialog's backup fields and its schedule's kind.</summary>
		private static string BackupFields(Form dialog)
		{
			var kind = ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "RecurrenceInfo")).OfType<ComboBox>().First();
			return string.Join(",", new[] { "RecurrenceInfo", "BackupNamePrefix", "RestrictBackupsCount", "MaxBackupsCount", "Email" }
				.Select(i => i + (DetailViewTests.Editor(dialog, i).Enabled ? "+" : "-"))) + "," + kind.Text;
		}

		// SM9: the backup fields follow their switches (AutoBackup, RestrictBackupsCount); a daily schedule chosen with
		// AutoBackup, 4 typed into its "times" and left by Tab, is saved, shown in the list after Refresh and again in the
		// properties; so is a MaxBackupsCount typed and left by Tab, also after the same number was typed as shown.
		[Fact]
		public void ADailyBackupScheduleIsSavedAndShownAgain()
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
							var edit = FocusedDatabase() == null ? null : ProgramDomain.Item(window, "Edit Properties");
							if (edit == null)
								return false;
							ProgramDomain.AnswerNextDialog("OK", f =>
							{
								ProgramDomain.Record("off", BackupFields(f));
								ProgramDomain.Shown((DevExpress.XtraEditors.CheckEdit)DetailViewTests.Editor(f, "AutoBackup")).Checked = true;
								ProgramDomain.Record("on", BackupFields(f));
								var kind = ProgramDomain.AllControls(DetailViewTests.Editor(f, "RecurrenceInfo")).OfType<ComboBox>().First();
								ProgramDomain.Shown(kind).SelectedItem = kind.Items.Cast<object>().First(i => i.ToString() == "Daily");
								ProgramDomain.Shown(DetailViewTests.Editor(f, "BackupNamePrefix")).Text = "auto";
								// 4 typed into "times" and left by Tab, as the window takes the key
								Action<Control, string> typeAndTab = (field, number) =>
								{
									OptionsTests.TypeKeys(field, number);
									var box = ProgramDomain.AllControls(field).OfType<TextBox>().First();
									var tab = Message.Create(box.Handle, 0x100, (IntPtr)Keys.Tab, IntPtr.Zero);
									box.PreProcessMessage(ref tab);
								};
								var times = ProgramDomain.AllControls(DetailViewTests.Editor(f, "RecurrenceInfo")).OfType<NumericUpDown>().Last();
								var typed = times.CanSelect;
								typeAndTab(times, "4");
								ProgramDomain.Record("times", typed && times.Text == "4" && !times.ContainsFocus);
								// MaxBackupsCount: 20.00 typed as the box shows it, then 5, each left by Tab
								ProgramDomain.Shown((DevExpress.XtraEditors.CheckEdit)DetailViewTests.Editor(f, "RestrictBackupsCount")).Checked = true;
								var count = DetailViewTests.Editor(f, "MaxBackupsCount");
								ProgramDomain.Record("count", count.Enabled && count.CanSelect);
								typeAndTab(count, "20.00");
								typeAndTab(count, "5");
							});
							edit.PerformClick();
							stage++;
							return false;
						case 2:
							if (ProgramDomain.VisibleForms().Length == 1 && ProgramDomain.Click(window, "Refresh"))
								stage++;
							return false;
						case 3:
							if (ProgramDomain.Item(window, "Edit Properties") == null)
								return false;
							var grid = ProgramDomain.AllControls(window).OfType<DataGridView>().Last(i => i.Visible);
							ProgramDomain.Record("listed", ProgramDomain.Column(grid, "RecurrenceInfo")[0]);
							var row = FocusedDatabase();
							ProgramDomain.Record("saved", row.GetType().GetProperty("MaxBackupsCount").GetValue(row, null));
							ProgramDomain.AnswerNextDialog("Cancel", f => ProgramDomain.Record("again", BackupFields(f)));
							ProgramDomain.Item(window, "Edit Properties").PerformClick();
							stage++;
							return false;
						default:
							if (ProgramDomain.VisibleForms().Length != 1)
								return false;
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("RecurrenceInfo-,BackupNamePrefix-,RestrictBackupsCount-,MaxBackupsCount-,Email-,", program.Recorded<string>("off"));
				Assert.Equal("RecurrenceInfo+,BackupNamePrefix+,RestrictBackupsCount+,MaxBackupsCount-,Email-,", program.Recorded<string>("on"));
				Assert.True(program.Recorded<bool>("times"));
				Assert.StartsWith("Daily every 1 from ", program.Recorded<string>("listed"));
				Assert.EndsWith(", 4 times", program.Recorded<string>("listed"));
				Assert.True(program.Recorded<bool>("count"));
				Assert.Equal(5, program.Recorded<int>("saved"));
				Assert.Equal("RecurrenceInfo+,BackupNamePrefix+,RestrictBackupsCount+,MaxBackupsCount+,Email-,Daily", program.Recorded<string>("again"));
				Assert.Equal(2, program.Recorded<int>("dialogs"));
			}
		}

		// SM9, SM10: F4 and Del typed on the list (through the window's keys, as a user types them) open the properties of
		// each focused database in turn and ask before a delete, also after the first dialog has closed; each OK stores
		// AutoActivate as the user left it.
		[Fact]
		public void KeysOpenThePropertiesOfEachDatabaseAndAskBeforeADelete()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", ConnectArgs, () =>
				{
					var grid = window == null ? null : ProgramDomain.AllControls(window).OfType<DataGridView>().LastOrDefault(i => i.Visible);
					if (stage == 0)
					{
						if (OpenDatabases())
							stage++;
						return false;
					}
					if (grid == null || grid.RowCount != 2 || ProgramDomain.VisibleForms().Length != 1 || LicenseAndMailTests.Dialogs() != stage - 1)
						return false;
					// the user types a moment after the dialog has closed
					if (closedAt == DateTime.MinValue)
						closedAt = DateTime.Now;
					if (DateTime.Now - closedAt < TimeSpan.FromSeconds(0.5))
						return false;
					closedAt = DateTime.MinValue;
					if (stage == 5)
					{
						window.Close();
						return true;
					}
					// properties of Sample, of Archive, of Sample again, then Del on Archive (answered No)
					var row = stage == 2 || stage == 4 ? 1 : 0;
					if (stage == 1)
						grid.Focus();
					ProgramDomain.Shown(grid).CurrentCell = grid.Rows[row].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
					if (stage == 4)
						ProgramDomain.AnswerNextDialog("No", f => ProgramDomain.Record("asked", MainWindowTests.Texts(f)));
					else
					{
						// Sample's AutoActivate is unticked, then ticked again; Archive's (unticked) is left as it is
						var sample = stage != 2;
						ProgramDomain.AnswerNextDialog("OK", f =>
						{
							var autoActivate = (DevExpress.XtraEditors.CheckEdit)DetailViewTests.Editor(f, "AutoActivate");
							ProgramDomain.Record("opened", ProgramDomain.Told<string>("opened") + DetailViewTests.Editor(f, "Name").Text + (autoActivate.Checked ? "+," : "-,"));
							if (sample)
								ProgramDomain.Shown(autoActivate).Checked = !autoActivate.Checked;
						});
					}
					Type(stage == 4 ? Keys.Delete : Keys.F4);
					stage++;
					ProgramDomain.Record("stage", stage);
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error") + " opened: " + program.Recorded<string>("opened") + " stage " + program.Recorded<int>("stage"));
				Assert.Equal("Sample+,Archive-,Sample-,", program.Recorded<string>("opened"));
				var databases = System.Xml.Linq.XDocument.Load(System.IO.Path.Combine(Environment.GetEnvironmentVariable("ALLALIO_SERVER_DATA"), "databases.xml")).Root.Elements();
				Assert.Equal("System:true,Sample:true,Archive:false", string.Join(",", databases.Select(i => (string)i.Attribute("Name") + ":" + (string)i.Attribute("AutoStart"))));
				Assert.Contains("AllDataForSelectedDatabases", program.Recorded<string>("asked"));
				Assert.Equal(4, program.Recorded<int>("dialogs"));
			}
		}

		/// <summary>Inside the program: the question shown over the window (answered Yes), else null.</summary>
		private static string Question()
		{
			var question = ProgramDomain.VisibleForms().FirstOrDefault(i => i.Modal);
			if (question == null)
				return null;
			ProgramDomain.ClickButton("Yes");
			return MainWindowTests.Texts(question);
		}

		// SM5, SM6: the Databases menu lists the databases; picking Archive asks for the log-on and opens it as
		// administrator. Its options looked at, Close Database asks nothing; a changed MaxFileSize saved asks first.
		[Fact]
		public void DatabasesMenuOpensADatabaseAfterTheLogOn()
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
						case 4:
							var archive = ProgramDomain.Item(window, "Archive");
							if (archive == null)
								return false;
							ProgramDomain.AnswerNextDialog("OK", ConnectTests.LogOnAsAdmin);
							archive.PerformClick();
							stage++;
							return false;
						case 2:
						case 5:
							if (RootNodes() < 2)
								return false;
							ProgramDomain.Record("opened", ProgramDomain.AllControls(window).OfType<TreeView>().First().Nodes[1].Text);
							ProgramDomain.SelectNode(window, "DatabaseOptionsView");
							if (!OptionsShown())
								return false;
							if (stage == 5)
							{
								var options = ConfigurationTests.OptionsRow();
								options.GetType().GetProperty("MaxFileSize").SetValue(options, 5L, null);
							}
							stage++;
							return false;
						case 3:
						case 6:
							if (stage == 6 && !ProgramDomain.Click(window, "Save"))
								return false;
							// a question asked runs its loop after the step
							var close = ProgramDomain.Item(window, "Close Database");
							if (close == null)
								return false;
							window.BeginInvoke((Action)close.PerformClick);
							stage += 10;
							return false;
						default:
							var question = Question();
							if (question != null)
								ProgramDomain.Record(stage == 13 ? "looked" : "changed", question);
							if (RootNodes() > 1 || ProgramDomain.VisibleForms().Length > 1)
								return false;
							if (stage == 13)
							{
								stage = 4;
								return false;
							}
							window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("DatabasePrefix Archive, Administrator", program.Recorded<string>("opened"));
				Assert.Null(program.Recorded<string>("looked"));
				Assert.Contains("AllUnsavedChangingsWillBeLostDoYouWantToCintinue", program.Recorded<string>("changed"));
			}
		}
}
}
