using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Client.Mvc.Views.DetailView;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DatabaseDataRefresh;
using Allalio.Bf.Configuration.LoggerView;
using Allalio.Bf.Configuration.OptionsViews;
using AllalioBf.Tests.Client;
using Xunit;

namespace AllalioBf.Tests.ServerManager
{
	public class ConfigurationTests
	{
		private static readonly string[] OpenSampleArgs = { "host:localhost", "user:admin", "password:admin", "db:6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10" };

		// Inside the program's domain: the step reached.
		private static int stage;

		/// <summary>Inside the program: the row of the shown database options view, else null.</summary>
		internal static object OptionsRow()
		{
			var view = MvcViewRegistry.Views.LastOrDefault(i => !i.IsDisposed && i.ViewInfo != null && i.ViewInfo.IsViewDetail<IBfDatabaseOptionsView>());
			return view == null ? null : ((IMvcDetailView)view).DataRow;
		}

		/// <summary>Inside the program: the message and description of each row of the shown server events.</summary>
		private static string[] Events()
		{
			var view = MvcViewRegistry.Views.LastOrDefault(i => !i.IsDisposed && i.ViewInfo != null && i.ViewInfo.IsViewGrid<IDBfServerLogging>());
			return view == null ? new string[0] : ((IMvcTableView)view).DataSource.OfType<IDBfServerLogging>().Select(i => i.Message + " " + i.Description).ToArray();
		}

		private static object MaxFileSize()
		{
			var row = OptionsRow();
			return row == null ? null : row.GetType().GetProperty("MaxFileSize").GetValue(row, null);
		}

		// SM25, SM24: the database options show MaxFileSize in MB; 5 saved, validated and committed with the backup
		// "BeforeApply" is shown after a restart (under the database's node, captioned with its arguments), and the
		// server's events list the backup and the commit; the client then refuses a 6 MB file.
		[Fact]
		public void DatabaseOptionsAreCommittedWithABackup()
		{
			using (var first = new ProgramDomain())
			{
				first.Run("Allalio.Bf.ServerManager.exe", OpenSampleArgs, () =>
				{
					switch (stage)
					{
						case 0:
							if (LicenseAndMailTests.Open("DatabaseOptionsView"))
								stage++;
							return false;
						case 1:
							if (MaxFileSize() == null)
								return false;
							ProgramDomain.Record("loaded", MaxFileSize());
							ProgramDomain.Record("toolbar", LicenseAndMailTests.LookupItems(LicenseAndMailTests.Window));
							OptionsRow().GetType().GetProperty("MaxFileSize").SetValue(OptionsRow(), 5L, null);
							stage++;
							return false;
						case 2:
							if (ProgramDomain.Click(LicenseAndMailTests.Window, "Save"))
								stage++;
							return false;
						case 3:
							var validate = ProgramDomain.Item(LicenseAndMailTests.Window, "Validate");
							if (validate == null)
								return false;
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("validated", MainWindowTests.Texts(f)));
							ProgramDomain.AnswerNextDialog("BackupContinue");
							validate.PerformClick();
							stage++;
							return false;
						case 4:
							if (ProgramDomain.Click(LicenseAndMailTests.Window, "Commit"))
								stage++;
							return false;
						default:
							LicenseAndMailTests.Window.Close();
							return true;
					}
				});
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.Equal(10L, first.Recorded<long>("loaded"));
				Assert.Equal("", first.Recorded<string>("toolbar"));
				Assert.Equal(2, first.Recorded<int>("dialogs"));
				Assert.Contains("ValidationCompleteThereAreNorErrorsHaveBeenFound", first.Recorded<string>("validated"));

				using (var second = new ProgramDomain(first))
				{
					stage = 0;
					second.Run("Allalio.Bf.ServerManager.exe", OpenSampleArgs, () =>
					{
						switch (stage)
						{
							case 0:
								if (LicenseAndMailTests.Open("DatabaseOptionsView"))
									stage++;
								return false;
							case 1:
								if (MaxFileSize() == null)
									return false;
								ProgramDomain.Record("committed", MaxFileSize());
								ProgramDomain.Record("database", ProgramDomain.AllControls(LicenseAndMailTests.Window).OfType<TreeView>().First().Nodes[1].Text);
								ProgramDomain.SelectNode(LicenseAndMailTests.Window, "STR_ServerEvents");
								stage++;
								return false;
							default:
								if (Events().Length == 0)
									return false;
								ProgramDomain.Record("events", Events());
								LicenseAndMailTests.Window.Close();
								return true;
						}
					});
					Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
					Assert.Equal(5L, second.Recorded<long>("committed"));
					Assert.Equal("DatabasePrefix Sample, Administrator", second.Recorded<string>("database"));
					var events = second.Recorded<string[]>("events");
					Assert.Contains("BackupCreated BeforeApply", events);
					Assert.True(Array.IndexOf(events, "ConfigurationCommitted ") < Array.IndexOf(events, "BackupCreated BeforeApply"));
				}

				// the client takes the committed size: a 6 MB file is refused
				using (var stream = System.IO.File.Create(big))
					stream.SetLength(6 * 1048576);
				using (var client = new ProgramDomain(first))
				{
					stage = 0;
					client.Run("Allalio.Bf.Client.App.exe", FilesTests.FileListArguments, () =>
					{
						var window = MainWindowTests.MainWindow();
						if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
							stage = 1;
						else if (stage == 1 && window != null && window.Text == "File" && DetailViewTests.Grid() != null && ProgramDomain.Item(window, "Create") != null)
						{
							var create = (ToolStripDropDownItem)ProgramDomain.Item(window, "Create");
							create.ShowDropDown();
							create.HideDropDown();
							window.BeginInvoke((Action)create.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "File").PerformClick);
							stage = 2;
						}
						else if (stage == 2 && FilesTests.FileDialog() != null && FilesTests.Choose(FilesTests.FileDialog(), big))
						{
							ProgramDomain.AnswerNextDialog("OK", f => { ProgramDomain.Record("refused", MainWindowTests.Texts(f)); stage = 4; });
							stage = 3;
						}
						else if (stage == 4 && FilesTests.FileDialog() != null)
						{
							FilesTests.FileDialog().Close();
							window.Close();
							return true;
						}
						return false;
					});
					System.IO.File.Delete(big);
					Assert.Equal("App InvalidFileSizeFileSize 5", client.Recorded<string>("refused"));
				}
			}
		}

		// the same in the test's and the program's domain
		private static readonly string big = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "allalio-six-mb.bin");

		/// <summary>Inside the program: the options and the entity check list of the open reprocess dialog (the number of
		/// ticked entities recorded first under the key given).</summary>
		private static void SetReprocess(bool options, bool entities, string ticked = null)
		{
			var view = (IMvcDetailView)MvcViewRegistry.Views.Last(i => !i.IsDisposed && i.ViewInfo != null && i.ViewInfo.IsViewDetail<IDBfDatabaseRefreshDetailView>());
			var row = (IDBfDatabaseRefreshDetailView)(object)view.DataRow;
			row.UpdateCalculatedProperties = row.UpdateFullTextSearchIndex = row.UpdateOlapData = options;
			var list = view.SubViews.Single().DataSource.OfType<IDBfDatabaseRefreshEntityCheckListView>().ToArray();
			ProgramDomain.Record("entities", list.Select(i => i.EntityMetaName).ToArray());
			if (ticked != null)
				ProgramDomain.Record(ticked, list.Count(i => i.Check));
			foreach (var item in list)
				item.Check = entities;
		}

		/// <summary>Inside the program: the row the grid shows first (the one drawn under its column headers).</summary>
		internal static int FirstShown(DataGridView grid)
		{
			return grid.HitTest(grid.RowHeadersWidth + 4, grid.ColumnHeadersHeight + 4).RowIndex;
		}

		// SM26: in the entity list scrolled down, and scrolled to its very end, a click on a box ticks off the row under the
		// mouse, and the rows stay where they were for the next click; sorted by name, the list shows the focused row.
		[Fact]
		public void AClickInTheScrolledEntityListTicksTheRowUnderTheMouse()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", OpenSampleArgs, () =>
				{
					var dialog = ProgramDomain.VisibleForms().LastOrDefault(i => i.Modal);
					var grid = dialog == null ? null : ProgramDomain.AllControls(dialog).OfType<DataGridView>().SingleOrDefault(i => i.RowCount > 0);
					var reprocess = stage == 0 && LicenseAndMailTests.Open("STR_ServerEvents") ? ProgramDomain.Item(LicenseAndMailTests.Window, "Reprocess Entity Data...") : null;
					if (reprocess != null)
					{
						LicenseAndMailTests.Window.BeginInvoke((Action)reprocess.PerformClick);
						stage = 1;
					}
					// the user pages down the list
					else if (stage == 1 && grid != null && grid.CurrentCell != null)
					{
						grid.Focus();
						OptionsTests.PressKey(grid, Keys.PageDown);
						stage = 2;
					}
					else if (stage == 2 && FirstShown(grid) > 0)
					{
						ProgramDomain.Record("clicked", ProgramDomain.Column(grid, "EntityMetaName")[FirstShown(grid)]);
						ProgramDomain.Record("shown", FirstShown(grid));
						// the mouse goes down on the box before the click, as a user's does
						var box = grid.GetCellDisplayRectangle(ListTests.ColumnIndex(grid, "Check"), FirstShown(grid), false);
						DatabaseTests.Drag(grid, new Point(box.X + box.Width / 2, box.Y + box.Height / 2));
						ListTests.ClickCell(grid, FirstShown(grid), "Check");
						stage = 3;
					}
					else if (stage == 3 && ProgramDomain.Column(grid, "Check").Contains("False"))
					{
						ProgramDomain.Record("unticked", string.Join(", ", ProgramDomain.Column(grid, "EntityMetaName").Where((name, i) => ProgramDomain.Column(grid, "Check")[i] == "False")));
						ProgramDomain.Record("shownAfter", FirstShown(grid));
						ProgramDomain.Record("barAfterTick", grid.Controls.OfType<HScrollBar>().Single().Visible);
						// the user widens the Check column a little: a horizontal bar shows while the vertical one does
						var border = grid.GetColumnDisplayRectangle(ListTests.ColumnIndex(grid, "Check"), false).Right - 1;
						DatabaseTests.Drag(grid, new Point(border, grid.ColumnHeadersHeight / 2), new Point(border + 8, grid.ColumnHeadersHeight / 2));
						stage = 4;
					}
					// the user pages down to the list's very end and ticks there
					else if (stage == 4 && grid.Controls.OfType<HScrollBar>().Single().Visible && grid.CurrentCell.RowIndex < grid.RowCount - 1)
						OptionsTests.PressKey(grid, Keys.PageDown);
					else if (stage == 4 && grid.Controls.OfType<HScrollBar>().Single().Visible)
					{
						ProgramDomain.Record("endShown", FirstShown(grid));
						ListTests.ClickCell(grid, FirstShown(grid), "Check");
						stage = 5;
					}
					else if (stage == 5 && ProgramDomain.Column(grid, "Check").Count(i => i == "False") == 2)
					{
						ProgramDomain.Record("endShownAfter", FirstShown(grid));
						// the user sorts the list by name descending (a second click): the focused row moves up, and the list shows it
						ListTests.ClickHeader(grid, "EntityMetaName");
						ListTests.ClickHeader(grid, "EntityMetaName");
						stage = 6;
					}
					else if (stage == 6 && ProgramDomain.Column(grid, "EntityMetaName")[0] == "Task" && grid.Controls.OfType<HScrollBar>().Single().Visible)
					{
						int row = grid.CurrentCell.RowIndex;
						ProgramDomain.Record("sorted", ProgramDomain.Column(grid, "EntityMetaName")[row] + (row >= FirstShown(grid) && row < FirstShown(grid) + grid.DisplayedRowCount(false) ? " shown" : " out of sight"));
						ProgramDomain.ClickButton("Cancel");
						stage = 7;
					}
					else if (stage == 7 && dialog == null)
					{
						LicenseAndMailTests.Window.Close();
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal(program.Recorded<string>("clicked"), program.Recorded<string>("unticked"));
				Assert.Equal(program.Recorded<int>("shown"), program.Recorded<int>("shownAfter"));
				// a tick is no column sized by the user: the columns still fill the list, with no horizontal bar
				Assert.False(program.Recorded<bool>("barAfterTick"));
				Assert.Equal(program.Recorded<int>("endShown"), program.Recorded<int>("endShownAfter"));
				Assert.Equal("Role shown", program.Recorded<string>("sorted"));
			}
		}

		// SM26: Reprocess Entity Data lists the entities by name (no internal columns) and UncheckAll clears their ticks;
		// it refuses no option and no entity with the code's messages; with all ticked the job
		// runs over the entities, reports done and is listed in the server's events.
		[Fact]
		public void ReprocessRefusesNothingTickedAndRunsOverTheEntities()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", OpenSampleArgs, () =>
				{
					switch (stage)
					{
						case 0:
							var reprocess = LicenseAndMailTests.Open("STR_ServerEvents") ? ProgramDomain.Item(LicenseAndMailTests.Window, "Reprocess Entity Data...") : null;
							if (reprocess == null)
								return false;
							ProgramDomain.AnswerNextDialog("OK", f =>
							{
								ProgramDomain.Record("columns", ProgramDomain.AllControls(f).OfType<DataGridView>().Single().Columns.Cast<DataGridViewColumn>().Where(i => i.Visible).Select(i => i.HeaderText).ToArray());
								ProgramDomain.Click(f, "UncheckAll");
								SetReprocess(false, true, "ticked");
							});
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("noOption", MainWindowTests.Texts(f)));
							ProgramDomain.AnswerNextDialog("OK", f => SetReprocess(true, false));
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("noEntity", MainWindowTests.Texts(f)));
							ProgramDomain.AnswerNextDialog("OK", f => SetReprocess(true, true));
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("done", MainWindowTests.Texts(f)));
							reprocess.PerformClick();
							stage++;
							return false;
						case 1:
							if (LicenseAndMailTests.Dialogs() < 6)
								return false;
							ProgramDomain.Click(LicenseAndMailTests.Window, "Refresh");
							stage++;
							return false;
						default:
							ProgramDomain.Record("events", Events());
							LicenseAndMailTests.Window.Close();
							return true;
					}
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal(WizardTests.SampleEntities().OrderBy(i => i, StringComparer.Ordinal), program.Recorded<string[]>("entities").OrderBy(i => i, StringComparer.Ordinal));
				Assert.Equal(new[] { "Check", "EntityMetaName" }, program.Recorded<string[]>("columns"));
				Assert.Equal(0, program.Recorded<int>("ticked"));
				Assert.Contains("STR_YouNeedToSelectAtLeastOneUpdateOptions", program.Recorded<string>("noOption"));
				Assert.Contains("STR_YouNeedToSelectAtLeastOnEntity", program.Recorded<string>("noEntity"));
				Assert.Contains("STR_ReprocessEntityDataHaveBeenCompleted", program.Recorded<string>("done"));
				Assert.Equal("JobCompleted DatabaseDataRefresh: " + string.Join(", ", WizardTests.SampleEntities().OrderBy(i => i, StringComparer.Ordinal)),
					"JobCompleted DatabaseDataRefresh: " + string.Join(", ", program.Recorded<string[]>("events")[0].Substring(34).Split(new[] { ", " }, StringSplitOptions.None).OrderBy(i => i, StringComparer.Ordinal)));
			}
		}
	}
}
