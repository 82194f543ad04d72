/*
 * Tests rules edited in the client's permission and archivation lists, each opened by a find url
 * for a rule code. The permission test runs two programs. The admin run adds a read rule for the
 * group Staff. A second ProgramDomain, built from the first, then logs on as a member of that
 * group, checks what the rule lets it see, rewrites the Folder rule in the server's data file, and
 * refreshes permissions. Both tests step through the shared static stage, which is reset to 0 when
 * a step ends.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class PermissionRuleTests
	{
		private static int stage;

		/// <summary>
		/// Appends the find url for the given rule code to the admin log-on arguments.
		/// </summary>
		private static string[] Arguments(string url)
		{
			return DetailViewTests.LogOnArguments.Concat(new[] { "/url:pritenex://findentity/" + url }).ToArray();
		}

		/// <summary>Inside the program: chooses the entity kind of the list's Create action, once the step has returned.</summary>
		private static void Create(Form window, string kind)
		{
			// Showing and then hiding the drop-down fills its items. The item for the kind is
			// found by its text, and First throws if no item has that text.
			var create = (ToolStripDropDownItem)ProgramDomain.Item(window, "Create");
			create.ShowDropDown();
			create.HideDropDown();
			window.BeginInvoke((Action)create.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == kind).PerformClick);
		}

		/// <summary>Inside the program: whether the view list (General > Alltime) offers the view.</summary>
		private static bool Offered(string view)
		{
			// A null menu text counts as no views. Because the list is split at spaces, a view is
			// matched word by word: "Folder" is found both in "Folder" and in "Folder (Tree)".
			return (MainViewSwitchTests.MenuItems(MainWindowTests.MainWindow(), "General", "Alltime") ?? "").Split(' ').Contains(view);
		}

		// CC14: admin adds a rule for Anna's group Staff (the Role combo offers the groups, not the role Managers nor the
		// users): Read Tasks named "Review the budget" (the empty entity is refused first); anna, logged on, sees only that
		// Task, and with no Write rule it opens read-only; once the rule of her group on Folders lets her neither read nor
		// write them, RefreshPermissions no longer offers their list.
		[Fact]
		public void AReadRuleWithAFilterLeavesTheRolesUserOnlyTheMatchingTasksReadOnly()
		{
			using (var first = new ProgramDomain())
			{
				first.Run("Allalio.Bf.Client.App.exe", Arguments("PRM1"), () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && window.Text.StartsWith("Permission") && ProgramDomain.Item(window, "Create") != null)
					{
						Create(window, "Permission");
						stage = 2;
					}
					else if (stage == 2 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "ReadFilter") && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						// Only the visible, enabled combo of the Role editor is used. Its items
						// are recorded and expected to be just "Staff", a group.
						var role = ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "Role")).OfType<ComboBox>().First(i => i.Visible && i.Enabled);
						ProgramDomain.Record("roles", string.Join(", ", role.Items.Cast<object>()));
						ProgramDomain.Shown(role).SelectedItem = role.Items.Cast<object>().First(i => i.ToString() == "Staff");
						ProgramDomain.Shown((CheckEdit)DetailViewTests.Editor(dialog, "IsRead")).Checked = true;
						// The rule is first confirmed with no entity. The error box is answered
						// with OK, its texts are recorded, and its handler sets the stage to 21.
						// Stage 20 has no branch, so nothing moves until that handler runs.
						ProgramDomain.AnswerNextDialog("OK", f => { ProgramDomain.Record("empty", MainWindowTests.Texts(f)); stage = 21; });
						ProgramDomain.ClickButton("OK");
						stage = 20;
					}
					else if (stage == 21 && ProgramDomain.VisibleForms().Length == 2)
					{
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "EntityMetaName")).Text = "Task";
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "ReadFilter")).Text = "[Name] = 'Review the budget'";
						ProgramDomain.ClickButton("OK");
						stage = 3;
					}
					else if (stage == 3 && DetailViewTests.DialogEnded && grid.RowCount == 2)
					{
						ProgramDomain.Record("rules", string.Join(", ", Enumerable.Range(0, 2).Select(i => ProgramDomain.Column(grid, "Role")[i] + " " + ProgramDomain.Column(grid, "EntityMetaName")[i]
							+ " " + ProgramDomain.Column(grid, "ReadFilter")[i])));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.Contains("EntityMetaName: PropertyShouldBeNotEmpty", first.Recorded<string>("empty"));
				Assert.Equal("Staff", first.Recorded<string>("roles"));
				Assert.Equal("Staff Folder , Staff Task [Name] = 'Review the budget'", first.Recorded<string>("rules"));

				using (var second = new ProgramDomain(first))
				{
					// No url this time: the arguments log on directly as the group member, using
					// the same database id as the admin run.
					second.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple", "user:anna", "password:admin", "dbid:6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10" }, () =>
					{
						var grid = DetailViewTests.Grid();
						var dialog = DetailViewTests.Dialog();
						var name = dialog == null ? null : DetailViewTests.Editor(dialog, "Name");
						if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
							stage = 1;
						else if (stage == 1 && grid != null)
						{
							// The read rule's filter leaves only the matching Task in the grid.
							ProgramDomain.Record("tasks", string.Join(", ", ProgramDomain.Column(grid, "Name")));
							ProgramDomain.OnRow(grid, 0);
							stage = 2;
						}
						else if (stage == 2 && name != null && name.Text != "")
						{
							// Lists which of Edit, Save and Delete the dialog offers. None is
							// expected, since no Write rule covers Tasks.
							ProgramDomain.Record("readOnly", string.Join(" ", new[] { "Edit", "Save", "Delete" }.Where(i => ProgramDomain.Item(dialog, i) != null)));
							dialog.Close();
							stage = 3;
						}
						else if (stage == 3 && DetailViewTests.DialogEnded)
						{
							// the rule on Folders is changed to let anna neither read nor write them (in the server's data)
							ProgramDomain.Record("offered", Offered("Folder"));
							// The database's content file is found under the directory named by
							// the server data environment variable.
							var file = System.IO.Path.Combine(Environment.GetEnvironmentVariable("ALLALIO_SERVER_DATA"), "content", "6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10.xml");
							var content = System.Xml.Linq.XDocument.Load(file);
							// Finds the Value element holding PRM1 and sets its sibling IsWrite
							// value to false. First throws if either element is absent.
							content.Descendants("Value").First(i => (string)i == "PRM1").Parent.Elements("Value").First(i => (string)i.Attribute("Name") == "IsWrite").Value = "false";
							content.Save(file);
							// Stage 4 is reached only when the RefreshPermissions click succeeds.
							// Otherwise the file is edited and saved again on the next call.
							if (ProgramDomain.Click(MainWindowTests.MainWindow(), "RefreshPermissions"))
								stage = 4;
						}
						else if (stage == 4)
						{
							// Read after the refresh: the Folder view must no longer be offered,
							// though it was offered before the file changed.
							ProgramDomain.Record("refreshed", Offered("Folder"));
							MainWindowTests.MainWindow().Close();
							stage = 0;
							return true;
						}
						return false;
					});
					Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
					Assert.Equal("Review the budget", second.Recorded<string>("tasks"));
					Assert.Equal("", second.Recorded<string>("readOnly"));
					Assert.True(second.Recorded<bool>("offered"));
					Assert.False(second.Recorded<bool>("refreshed"));
				}
			}
		}

		// Archivation rules: the rule ARC1 opens with its Entity offering the entities that can be archived;
		// Task is chosen with a filter and saved, and the list shows it.
		[Fact]
		public void AnArchivationRuleOffersTheArchivableEntitiesAndIsSaved()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", Arguments("ARC1"), () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					var entity = dialog == null ? null : ProgramDomain.AllControls(dialog).OfType<ComboBox>().FirstOrDefault(i => i.Parent != null && i.Parent.Name == "EntityMetaName");
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && window.Text.StartsWith("Archivation rule"))
					{
						ProgramDomain.OnRow(grid, 0);
						stage = 2;
					}
					else if (stage == 2 && entity != null && entity.Items.Count > 0 && entity.Text == "Folder")
					{
						ProgramDomain.Record("entities", string.Join(", ", entity.Items.Cast<object>()));
						ProgramDomain.Shown(entity).SelectedItem = entity.Items.Cast<object>().First(i => i.ToString() == "Task");
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Filter")).Text = "[Name] = 'Review the budget'";
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Save"))
						stage = 4;
					else if (stage == 4 && DetailViewTests.DialogEnded && ProgramDomain.Column(grid, "EntityMetaName")[0] == "Task")
					{
						ProgramDomain.Record("saved", ProgramDomain.Column(grid, "EntityMetaName")[0] + " " + ProgramDomain.Column(grid, "Filter")[0]);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Folder, Task", program.Recorded<string>("entities"));
				Assert.Equal("Task [Name] = 'Review the budget'", program.Recorded<string>("saved"));
			}
		}
	}
}
