using System.Linq;
using System.Windows.Forms;
using AllalioBf.Tests.ServerManager;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class PermissionTests
	{
		private static int stage;

		/// <summary>The role list opened by the url that finds the seed's role Managers.</summary>
		internal static readonly string[] RoleListArguments = DetailViewTests.LogOnArguments.Concat(new[] { "/url:pritenex://findentity/ROL1" }).ToArray();

		/// <summary>Inside the program: chooses the item of the Add action, once the step has returned.</summary>
		internal static void Add(Form window, string kind)
		{
			var add = (ToolStripDropDownItem)ProgramDomain.Item(window, "Add");
			add.ShowDropDown();
			add.HideDropDown();
			window.BeginInvoke((System.Action)add.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == kind).PerformClick);
		}

		/// <summary>Inside the program: focuses the row of that name.</summary>
		private static void Focus(DataGridView grid, string name)
		{
			ProgramDomain.Shown(grid).CurrentCell = grid.Rows[ProgramDomain.Column(grid, "Name").ToList().IndexOf(name)].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
		}

		// CC13: the users and roles list offers Add by role kind (the domain kinds too: the domain is this machine); a role and
		// a user are added in their forms (each refuses its empty required field first); the user's password is reset and logs
		// the user on at the next start; the signed-in admin cannot be deleted (Delete is disabled on its row), nor Anna while
		// she is logged on in a program of her own (the server refuses). Add > Group opens the add-from-domain form, whose
		// Cancel stores nothing; Add > AdDomainUser lists this machine's user and Add > AdDomainGroup its groups, OK adds the
		// one chosen at once; a deleted role and a deleted domain group leave the list at once; a user renamed in its form
		// is its role's owner by the new name after Refresh. A quick filter of the Name header narrows the list to
		// Anna and the Filter cleared shows the rows in their places again.
		[Fact]
		public void ARoleAndAUserAreAddedAndTheUsersPasswordIsReset()
		{
			using (var first = new ProgramDomain())
			using (var anna = new SecondProgram(SecondUserTests.AnnaArguments))
			{
				var trial = anna.Wait("^TrialTryIt$");
				anna.Click(trial, trial);
				anna.Wait("^Task$");
				first.Run("Allalio.Bf.Client.App.exe", RoleListArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					var quick = grid == null ? null : grid.Columns.Cast<DataGridViewColumn>().Select(i => i.HeaderCell.ContextMenuStrip).FirstOrDefault(i => i != null && i.Visible);
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 100;
					// the header's quick filter narrows the list to Anna; a cleared Filter shows the rows in their places
					else if (stage == 100 && grid != null && window.Text.StartsWith("Role") && grid.RowCount == 4)
					{
						ProgramDomain.Record("roles", string.Join(", ", ProgramDomain.Column(grid, "Name")));
						MainViewSwitchTests.RightClickHeader(grid, "Name");
						stage = 101;
					}
					else if (stage == 101 && quick != null)
					{
						quick.Close();
						quick.Items.Cast<ToolStripItem>().First(i => i.Text == "Anna").PerformClick();
						stage = 102;
					}
					else if (stage == 102 && grid.RowCount == 1 && MainViewSwitchTests.Filter(window, ""))
						stage = 103;
					else if (stage == 103 && grid.RowCount == 4)
					{
						ProgramDomain.Record("widened", string.Join(", ", ProgramDomain.Column(grid, "Name")));
						stage = 1;
					}
					else if (stage == 1 && grid != null && window.Text.StartsWith("Role") && grid.RowCount == 4 && ProgramDomain.Item(window, "Add") != null)
					{
						var add = (ToolStripDropDownItem)ProgramDomain.Item(window, "Add");
						add.ShowDropDown();
						add.HideDropDown();
						ProgramDomain.Record("kinds", string.Join(", ", add.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text)));
						Add(window, "Role");
						stage = 2;
					}
					else if (stage == 2 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "Name"))
					{
						ProgramDomain.AnswerNextDialog("OK", f => { ProgramDomain.Record("emptyName", MainWindowTests.Texts(f)); stage = 21; });
						ProgramDomain.ClickButton("OK");
						stage = 20;
					}
					else if (stage == 21 && ProgramDomain.VisibleForms().Length == 2)
					{
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "Editors";
						ProgramDomain.ClickButton("OK");
						stage = 3;
					}
					else if (stage == 3 && DetailViewTests.DialogEnded && grid.RowCount == 5)
					{
						Add(window, "User");
						stage = 4;
					}
					else if (stage == 4 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "Password"))
					{
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Login")).Text = "jane";
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "DisplayName")).Text = "Jane";
						ProgramDomain.ClickButton("OK");
						stage = 40;
					}
					// the message over the form
					else if (stage == 40 && ProgramDomain.VisibleForms().Length == 3 && ProgramDomain.ClickButton("OK", f => ProgramDomain.Record("emptyPassword", MainWindowTests.Texts(f))))
						stage = 41;
					else if (stage == 41 && ProgramDomain.VisibleForms().Length == 2)
					{
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Password")).Text = "first";
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "ConfirmationPassword")).Text = "first";
						ProgramDomain.ClickButton("OK");
						stage = 5;
					}
					else if (stage == 5 && DetailViewTests.DialogEnded && grid.RowCount == 6)
					{
						ProgramDomain.Record("rows", string.Join(", ", Enumerable.Range(0, grid.RowCount).Select(i => ProgramDomain.Column(grid, "Name")[i] + " " + ProgramDomain.Column(grid, "RoleKind")[i])));
						Focus(grid, "Administrator");
						stage = 6;
					}
					else if (stage == 6 && ProgramDomain.Item(window, "Delete") == null)
					{
						Focus(grid, "Anna");
						stage = 60;
					}
					else if (stage == 60 && ProgramDomain.Item(window, "Delete") != null)
					{
						ProgramDomain.AnswerNextDialog("Yes");
						ProgramDomain.AnswerNextDialog("OK", f => { ProgramDomain.Record("annaRefused", MainWindowTests.Texts(f)); stage = 61; });
						stage = 600;
						ProgramDomain.Click(window, "Delete");
					}
					else if (stage == 61 && ProgramDomain.VisibleForms().Length == 1 && grid.RowCount == 6)
					{
						Focus(grid, "Jane");
						stage = 7;
					}
					else if (stage == 7 && ProgramDomain.Item(window, "Reset Password") != null)
					{
						ProgramDomain.AnswerNextDialog("OK", f => { UserTests.Passwords(f, "secret", "secret"); stage = 8; });
						ProgramDomain.Click(window, "Reset Password");
					}
					// Add > Group opens the add-from-domain form, and Cancel there stores nothing
					else if (stage == 8 && DetailViewTests.DialogEnded && ProgramDomain.VisibleForms().Length == 1)
					{
						Add(window, "Group");
						stage = 9;
					}
					else if (stage == 9 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "Name"))
					{
						ProgramDomain.Record("group", dialog.Text);
						ProgramDomain.ClickButton("Cancel");
						stage = 10;
					}
					else if (stage == 10 && DetailViewTests.DialogEnded && ProgramDomain.VisibleForms().Length == 1)
					{
						Add(window, "AdDomainUser");
						stage = 100;
					}
					else if ((stage == 100 || stage == 102) && UserTests.DomainNames(dialog) != null)
					{
						ProgramDomain.Record(stage == 100 ? "domainUsers" : "domainGroup", UserTests.DomainNames(dialog).Items.Cast<object>().Select(i => i.ToString()).ToArray());
						ProgramDomain.Shown(UserTests.DomainNames(dialog)).SelectedIndex = 0;
						ProgramDomain.ClickButton("OK");
						stage++;
					}
					else if (stage == 101 && DetailViewTests.DialogEnded && grid.RowCount == 7)
					{
						Add(window, "AdDomainGroup");
						stage = 102;
					}
					else if (stage == 103 && DetailViewTests.DialogEnded && grid.RowCount == 8)
					{
						ProgramDomain.Record("domainRows", Enumerable.Range(6, 2).Select(i => ProgramDomain.Column(grid, "RoleCode")[i] + " " + ProgramDomain.Column(grid, "RoleKind")[i]).ToArray());
						Focus(grid, "Editors");
						stage = 11;
					}
					// a deleted role leaves the open list at once
					else if (stage == 11 && ProgramDomain.Item(window, "Delete") != null)
					{
						ProgramDomain.AnswerNextDialog("Yes");
						ProgramDomain.Click(window, "Delete");
						stage = 12;
					}
					else if (stage == 12 && grid.RowCount == 7)
					{
						ProgramDomain.Record("deleted", string.Join(", ", ProgramDomain.Column(grid, "Name")));
						Focus(grid, ProgramDomain.Column(grid, "Name").Last());
						stage = 13;
					}
					// so does a deleted domain group (removed as a user)
					else if (stage == 13 && ProgramDomain.Item(window, "Delete") != null)
					{
						ProgramDomain.AnswerNextDialog("Yes");
						ProgramDomain.Click(window, "Delete");
						stage = 14;
					}
					else if (stage == 14 && grid.RowCount == 6)
					{
						ProgramDomain.Record("groupDeleted", string.Join(", ", ProgramDomain.Column(grid, "Name")));
						ProgramDomain.OnRow(grid, ProgramDomain.Column(grid, "Name").ToList().IndexOf("Jane"));
						stage = 15;
					}
					// the user renamed in its form has its new name as the owner of its role after Refresh
					else if (stage == 15 && dialog != null && ProgramDomain.Click(dialog, "Edit"))
						stage = 16;
					else if (stage == 16 && dialog.Text.EndsWith("[EditMode_Edit]"))
					{
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "DisplayName")).Text = "Janet";
						ProgramDomain.ClickButton("OK");
						stage = 17;
					}
					else if (stage == 17 && DetailViewTests.DialogEnded && ProgramDomain.Column(grid, "Name").Contains("Janet") && ProgramDomain.Click(window, "Refresh"))
					{
						var row = ProgramDomain.Column(grid, "Name").ToList().IndexOf("Janet");
						ProgramDomain.Record("renamed", ProgramDomain.Column(grid, "Name")[row] + " " + ProgramDomain.Column(grid, "RoleOwner")[row]);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.Equal("Managers, Staff, Administrator, Anna", first.Recorded<string>("roles"));
				Assert.Equal("Managers, Staff, Administrator, Anna", first.Recorded<string>("widened"));
				Assert.Equal("User, Role, Group, Composite, AdDomainUser, AdDomainGroup", first.Recorded<string>("kinds"));
				Assert.Contains("Name: PropertyShouldBeNotEmpty", first.Recorded<string>("emptyName"));
				Assert.Contains("Password: PropertyShouldBeNotEmpty", first.Recorded<string>("emptyPassword"));
				Assert.Equal("Managers Role, Staff Group, Administrator User, Anna User, Editors Role, Jane User", first.Recorded<string>("rows"));
				Assert.Contains("UserIsLoggedOnAndCannotBeDeleted", first.Recorded<string>("annaRefused"));
				Assert.Equal("AddDomainUserGroup", first.Recorded<string>("group"));
				var domain = System.Environment.UserDomainName + "\\";
				var group = first.Recorded<string[]>("domainGroup")[0].Substring("DomainGroupFormat ".Length);
				Assert.Equal(new[] { System.Environment.UserName }, first.Recorded<string[]>("domainUsers"));
				Assert.Equal(new[] { domain + System.Environment.UserName + " AdDomainUser", domain + group + " AdDomainGroup" }, first.Recorded<string[]>("domainRows"));
				Assert.Equal("Managers, Staff, Administrator, Anna, Jane, " + System.Environment.UserName + ", " + group, first.Recorded<string>("deleted"));
				Assert.Equal("Managers, Staff, Administrator, Anna, Jane, " + System.Environment.UserName, first.Recorded<string>("groupDeleted"));
				Assert.Equal("Janet Janet", first.Recorded<string>("renamed"));

				using (var second = new ProgramDomain(first))
				{
					second.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple", "user:jane", "password:secret", "dbid:6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10" }, () =>
					{
						if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
							stage = 1;
						else if (stage == 1 && DetailViewTests.Grid() != null)
						{
							ProgramDomain.Record("loggedOn", MainWindowTests.MainWindow().Text);
							MainWindowTests.MainWindow().Close();
							stage = 0;
							return true;
						}
						return false;
					});
					Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
					Assert.Equal("Task", second.Recorded<string>("loggedOn"));
				}
			}
		}
	}
}
