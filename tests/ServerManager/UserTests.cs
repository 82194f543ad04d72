/*
 * Runs the server manager against a live server and checks the administrators list.
 * LicenseAndMailTests opens the list and reads it, and DetailViewTests reads the current dialog.
 * Each run is a switch on the static stage that does one action per call and returns false until
 * its last stage. Dialogs are either answered in advance with AnswerNextDialog or clicked once
 * VisibleForms shows them. Later runs, made from the first domain, log on with what earlier runs
 * changed. A failed later run therefore shows that a change did not last.
 */
using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.Mvc.Host;
using Allalio.Bf.Client.Mvc.Views;
using Allalio.Bf.Configuration;
using Allalio.Bf.Configuration.DataModel;
using AllalioBf.Tests.Client;
using Xunit;

namespace AllalioBf.Tests.ServerManager
{
	public class UserTests
	{
		// Inside the program's domain: the step reached.
		private static int stage;

		/// <summary>Inside the program: fills the reset password dialog.</summary>
		internal static void Passwords(Form dialog, string password, string confirmation)
		{
			// Fills the third and fourth TextBoxes in AllControls order, which are the two
			// new-password fields. It throws if there are fewer than four.
			var boxes = ProgramDomain.AllControls(dialog).OfType<TextBox>().ToArray();
			ProgramDomain.Shown(boxes[2]).Text = password;
			ProgramDomain.Shown(boxes[3]).Text = confirmation;
		}

		/// <summary>Inside the program: the list of names of the add-from-domain form, once it has its names.</summary>
		internal static ComboBox DomainNames(Form dialog)
		{
			// Returns null until the form's first ComboBox has items, so a step can call this
			// again and again while the names load. It also returns null when dialog is null.
			var names = dialog == null ? null : ProgramDomain.AllControls(dialog).OfType<ComboBox>().FirstOrDefault();
			return names != null && names.Items.Count > 0 ? names : null;
		}

		// SM23: the server administrators list the admin; the logged-on admin cannot be deleted; Reset password refuses a
		// confirmation that differs and sets the new one, which the next log-on needs. Add Domain User/Group... lists this
		// machine's user and groups (the domain is the machine): the user chosen is listed at once as DOMAIN\user and is
		// not offered Reset password, added again it is refused; a group is added too; OK with nothing chosen is refused.
		[Fact]
		public void AdministratorsPasswordIsResetAndTheLoggedOnAdminIsNotDeleted()
		{
			using (var first = new ProgramDomain())
			{
				first.Run("Allalio.Bf.ServerManager.exe", new[] { "host:localhost", "user:admin", "password:admin" }, () =>
				{
					var dialog = DetailViewTests.Dialog();
					// Null until the administrators window exists. It is found again on every
					// call, so it reflects the rows at that moment.
					var grid = LicenseAndMailTests.Window == null ? null : LicenseAndMailTests.Grid();
					switch (stage)
					{
						case 0:
							if (LicenseAndMailTests.Open("ServerManagerAdministrators"))
								stage++;
							return false;
						case 1:
							var reset = LicenseAndMailTests.Grid() == null ? null : ProgramDomain.Item(LicenseAndMailTests.Window, "Reset password...");
							if (reset == null)
								return false;
							ProgramDomain.Record("users", LicenseAndMailTests.Rows(LicenseAndMailTests.Grid(), "colLogin"));
							// The newest live view whose grid shows users. Its selection count
							// must be 1, the logged-on admin alone.
							var users = MvcViewRegistry.Views.Last(i => !i.IsDisposed && i.ViewInfo != null && i.ViewInfo.IsViewGrid<IDBfUser>());
							ProgramDomain.Record("selected", ((IMvcTableView)users).GetSelectedDataObjects().Length);
							// Recorded as false when the list holds only the logged-on admin, whom
							// the test expects not to be deletable.
							ProgramDomain.Record("delete", ProgramDomain.Item(LicenseAndMailTests.Window, "Delete") != null);
							// Three answers, in order: a reset with a different confirmation, OK
							// on the refusal (with its text recorded), then a reset with a
							// matching confirmation. resetDialogs must be 3, so the second reset
							// is accepted without another message.
							ProgramDomain.AnswerNextDialog("OK", f => Passwords(f, "secret", "secrets"));
							ProgramDomain.AnswerNextDialog("OK", f => ProgramDomain.Record("refused", MainWindowTests.Texts(f)));
							ProgramDomain.AnswerNextDialog("OK", f => Passwords(f, "secret", "secret"));
							reset.PerformClick();
							ProgramDomain.Record("resetDialogs", LicenseAndMailTests.Dialogs());
							stage++;
							return false;
						case 2:
						// Stages 2, 6 and 9 all open the add-from-domain form, after 2 being 3,
						// after 6 being 7 and after 9 being 10. It opens only when no dialog is
						// left, and the click is posted so the step returns first.
						case 6:
						case 9:
							var domainAdd = ProgramDomain.Item(LicenseAndMailTests.Window, "Add Domain User/Group...");
							if (domainAdd == null || !DetailViewTests.DialogEnded)
								return false;
							LicenseAndMailTests.Window.BeginInvoke((System.Action)domainAdd.PerformClick);
							stage++;
							return false;
						case 3:
							if (DomainNames(dialog) == null)
								return false;
							// The names are recorded before anything is chosen. Index 0 is
							// expected to be this machine's user, and the others group entries
							// with a DomainGroupFormat prefix.
							ProgramDomain.Record("names", DomainNames(dialog).Items.Cast<object>().Select(i => i.ToString()).ToArray());
							ProgramDomain.Shown(DomainNames(dialog)).SelectedIndex = 0;
							ProgramDomain.ClickButton("OK");
							stage++;
							return false;
						case 4:
							// Two rows means the chosen user was added next to admin.
							if (!DetailViewTests.DialogEnded || grid.RowCount != 2)
								return false;
							ProgramDomain.Record("added", LicenseAndMailTests.Rows(grid, "colLogin"));
							// Focuses the first visible cell of row 1, the added domain user, so
							// the toolbar follows that row.
							ProgramDomain.Shown(grid).CurrentCell = grid.Rows[1].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
							stage++;
							return false;
						case 5:
							// Delete follows the focus to the domain user (the logged-on admin has none)
							if (ProgramDomain.Item(LicenseAndMailTests.Window, "Delete") == null)
								return false;
							// Recorded while row 1 is focused. False means Reset password is not
							// offered for a domain user.
							ProgramDomain.Record("resetDomainUser", ProgramDomain.Item(LicenseAndMailTests.Window, "Reset password...") != null);
							stage++;
							return false;
						case 7:
							if (DomainNames(dialog) == null)
								return false;
							ProgramDomain.Shown(DomainNames(dialog)).SelectedIndex = 0;
							ProgramDomain.ClickButton("OK");
							// Stage 70 has no counterpart in the order of numbers. It lies between
							// 7 and 8 and waits for the refusal. The run goes 7, 70, 8, 80, 9, 10,
							// 100, 11, 12.
							stage = 70;
							return false;
						// the message over the form
						case 70:
							// Three forms means the main window, the add form and the refusal over
							// it. OK is clicked on the refusal and its text is recorded as
							// "again".
							if (ProgramDomain.VisibleForms().Length == 3 && ProgramDomain.ClickButton("OK", f => ProgramDomain.Record("again", MainWindowTests.Texts(f))))
								stage = 8;
							return false;
						case 8:
							if (ProgramDomain.VisibleForms().Length != 2)
								return false;
							// Two forms again means the refusal closed. Index 1 is the first group
							// entry.
							ProgramDomain.Shown(DomainNames(dialog)).SelectedIndex = 1;
							ProgramDomain.ClickButton("OK");
							stage = 80;
							return false;
						case 80:
							if (!DetailViewTests.DialogEnded || grid.RowCount != 3)
								return false;
							// Row 2 is the group. The test expects the domain name, a backslash
							// and the group name without its prefix; for example,
							// DomainGroupFormat G gives the domain, a backslash, and G.
							ProgramDomain.Record("group", LicenseAndMailTests.Rows(grid, "colLogin")[2]);
							stage = 9;
							return false;
						case 10:
							if (DomainNames(dialog) == null)
								return false;
							// OK with nothing chosen, so a message about an empty name should
							// appear.
							ProgramDomain.ClickButton("OK");
							stage = 100;
							return false;
						case 100:
							if (ProgramDomain.VisibleForms().Length == 3 && ProgramDomain.ClickButton("OK", f => ProgramDomain.Record("empty", MainWindowTests.Texts(f))))
								stage = 11;
							return false;
						case 11:
							// Cancel closes the add form after the empty-name refusal is
							// dismissed.
							if (ProgramDomain.VisibleForms().Length == 2 && ProgramDomain.ClickButton("Cancel"))
								stage++;
							return false;
						case 12:
							if (!DetailViewTests.DialogEnded)
								return false;
							LicenseAndMailTests.Window.Close();
							return true;
					}
					return false;
				});
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.Equal(new[] { "admin" }, first.Recorded<string[]>("users"));
				Assert.Equal(1, first.Recorded<int>("selected"));
				Assert.False(first.Recorded<bool>("delete"));
				Assert.Contains("DifferentPasswords", first.Recorded<string>("refused"));
				Assert.Equal(3, first.Recorded<int>("resetDialogs"));
				var names = first.Recorded<string[]>("names");
				// This is the prefix that the added rows must show, as in the domain name followed
				// by a backslash and the name.
				var domain = System.Environment.UserDomainName + "\\";
				Assert.Equal(System.Environment.UserName, names[0]);
				// Every entry after the first must be a group entry, and there must be at least
				// one, because stage 8 picks index 1.
				Assert.True(names.Length > 1 && names.Skip(1).All(i => i.StartsWith("DomainGroupFormat ")), string.Join(", ", names));
				Assert.Equal(new[] { "admin", domain + names[0] }, first.Recorded<string[]>("added"));
				Assert.False(first.Recorded<bool>("resetDomainUser"));
				Assert.Contains("UserAlreadyExists", first.Recorded<string>("again"));
				Assert.Equal(domain + names[1].Substring("DomainGroupFormat ".Length), first.Recorded<string>("group"));
				Assert.Contains("UserNameIsEmpty", first.Recorded<string>("empty"));

				using (var second = new ProgramDomain(first))
				{
					// This log-on uses the password set by the accepted reset, so the run works
					// only if that reset lasted.
					second.Run("Allalio.Bf.ServerManager.exe", new[] { "host:localhost", "user:admin", "password:secret" }, () =>
					{
						if (!LicenseAndMailTests.Open("ServerManagerAdministrators"))
							return false;
						// Only the first root node's text is read. It names the logged-on user's
						// display name in brackets.
						ProgramDomain.Record("root", ProgramDomain.AllControls(LicenseAndMailTests.Window).OfType<TreeView>().First().Nodes[0].Text);
						LicenseAndMailTests.Window.Close();
						return true;
					});
					Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
					Assert.Equal("ServerManagerProperties (Administrator)", second.Recorded<string>("root"));
				}
			}
		}

		// SM23: with the sample database open, Add opens the user form; a confirmation that differs from the password is
		// refused with the code's message, so is the login of an existing user, and the corrected login is stored: the new
		// local user is listed with its mail; it opens for Edit (double-click) with
		// its values and a changed mail is listed; it logs on with its password at the next start and, an administrator,
		// resets its own password; then the admin filters it alone, clears the Filter (admin shows in its place again) and
		// deletes it.
		[Fact]
		public void ANewLocalUserIsAddedLogsOnAndIsDeleted()
		{
			using (var first = new ProgramDomain())
			{
				first.Run("Allalio.Bf.ServerManager.exe", new[] { "host:localhost", "user:admin", "password:admin", "db:6f3c2a1e-8d4b-4c7a-9e21-5b0d7f4a2c10" }, () =>
				{
					var dialog = DetailViewTests.Dialog();
					switch (stage)
					{
						case 0:
							if (LicenseAndMailTests.Open("ServerManagerAdministrators"))
								stage++;
							return false;
						case 1:
							// The as cast yields null if Add is present but is not a split button,
							// and the step keeps waiting.
							var add = LicenseAndMailTests.Grid() == null ? null : ProgramDomain.Item(LicenseAndMailTests.Window, "Add") as ToolStripSplitButton;
							if (add == null)
								return false;
							// PerformButtonClick presses the main part of Add. It is posted so the
							// user form opens after the step returns.
							LicenseAndMailTests.Window.BeginInvoke((System.Action)add.PerformButtonClick);
							stage++;
							return false;
						case 2:
							if (dialog == null || !ProgramDomain.AllControls(dialog).Any(i => i.Name == "Password"))
								return false;
							// a new user's password fields can be typed in
							ProgramDomain.Record("typeable", DetailViewTests.Editor(dialog, "Password").Enabled && DetailViewTests.Editor(dialog, "ConfirmationPassword").Enabled);
							// The login of an existing user and a confirmation that differs are
							// entered on purpose. The confirmation is refused first, and the
							// duplicate login is refused later, at stage 50.
							ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Login")).Text = "admin";
							ProgramDomain.Shown(DetailViewTests.Editor(dialog, "DisplayName")).Text = "Jane";
							ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Password")).Text = "secret";
							ProgramDomain.Shown(DetailViewTests.Editor(dialog, "ConfirmationPassword")).Text = "secrets";
							// The answer's callback moves stage to 4, not the step. Stage 3 has no
							// case, so calls that come before the refusal only return false.
							ProgramDomain.AnswerNextDialog("OK", f => { ProgramDomain.Record("refused", MainWindowTests.Texts(f)); stage = 4; });
							ProgramDomain.ClickButton("OK");
							stage++;
							return false;
						case 4:
							// Two forms means the refusal closed and the user form is on top
							// again.
							if (ProgramDomain.VisibleForms().Length != 2)
								return false;
							ProgramDomain.Shown(DetailViewTests.Editor(dialog, "ConfirmationPassword")).Text = "secret";
							// Test e-mail: the mail field's button sends BfdCommandCheckMail and says so
							var mail = (DevExpress.XtraEditors.ButtonEdit)DetailViewTests.Editor(dialog, "Mail");
							ProgramDomain.Shown(mail).Text = "jane@localhost";
							ProgramDomain.AnswerNextDialog("OK", f => { ProgramDomain.Record("tested", MainWindowTests.Texts(f)); stage = 5; });
							// The mail editor's button tagged TestEMail is pressed through a
							// posted call. The answer's callback then moves stage to 5, and stage
							// 40 has no case, so the step waits.
							mail.BeginInvoke((System.Action)(() => mail.PerformClick(mail.Properties.Buttons.Cast<DevExpress.XtraEditors.Controls.EditorButton>().First(i => "TestEMail".Equals(i.Tag)))));
							stage = 40;
							return false;
						case 5:
							ProgramDomain.ClickButton("OK");
							stage = 50;
							return false;
						// the server's refusal over the form; the login corrected is stored
						case 50:
							// Three forms means the duplicate-login refusal is over the user form.
							// Its text is recorded, and OK closes it.
							if (ProgramDomain.VisibleForms().Length == 3 && ProgramDomain.ClickButton("OK", f => ProgramDomain.Record("duplicate", MainWindowTests.Texts(f))))
								stage++;
							return false;
						case 51:
							if (ProgramDomain.VisibleForms().Length != 2)
								return false;
							// Only the login is changed. The other fields stay as they were when
							// the refusal came, and OK then stores the user.
							ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Login")).Text = "jane";
							ProgramDomain.ClickButton("OK");
							stage = 6;
							return false;
						case 6:
							// Two rows means the user was stored. Row 1 is the new user, and its
							// mail is read from colMail.
							if (!DetailViewTests.DialogEnded || LicenseAndMailTests.Grid().RowCount != 2)
								return false;
							ProgramDomain.Record("users", LicenseAndMailTests.Rows(LicenseAndMailTests.Grid(), "colLogin"));
							ProgramDomain.Record("mail", LicenseAndMailTests.Rows(LicenseAndMailTests.Grid(), "colMail")[1]);
							// Opens row 1 for Edit, which the test describes as a double-click.
							ProgramDomain.OnRow(LicenseAndMailTests.Grid(), 1);
							stage++;
							return false;
						case 7:
							// The Mail editor must be present and enabled, so the form has loaded
							// its values before they are read.
							if (dialog == null || !ProgramDomain.AllControls(dialog).Any(i => i.Name == "Mail") || !DetailViewTests.Editor(dialog, "Mail").Enabled)
								return false;
							ProgramDomain.Record("edited", DetailViewTests.Editor(dialog, "Login").Text + " " + DetailViewTests.Editor(dialog, "Mail").Text);
							ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Mail")).Text = "jane@example.org";
							stage++;
							return false;
						case 8:
							// OK is clicked only once the title ends in [EditMode_Edit], that is,
							// once the mail change is seen by the form.
							if (dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.ClickButton("OK"))
								stage++;
							return false;
						case 9:
							// The run ends only after the grid shows the changed mail in row 1.
							if (!DetailViewTests.DialogEnded || LicenseAndMailTests.Rows(LicenseAndMailTests.Grid(), "colMail")[1] != "jane@example.org")
								return false;
							LicenseAndMailTests.Window.Close();
							stage = 0;
							return true;
					}
					return false;
				});
				Assert.True(first.Recorded<string>("error") == null, first.Recorded<string>("error"));
				Assert.True(first.Recorded<bool>("typeable"));
				Assert.Contains("DifferentPasswords", first.Recorded<string>("refused"));
				Assert.Contains("UserAlreadyExists", first.Recorded<string>("duplicate"));
				Assert.Contains("STR_TestEmailMessageHaveBeenSentToTheMailAddress jane@localhost", first.Recorded<string>("tested"));
				Assert.Equal(new[] { "admin", "jane" }, first.Recorded<string[]>("users"));
				Assert.Equal("jane@localhost", first.Recorded<string>("mail"));
				Assert.Equal("jane jane@localhost", first.Recorded<string>("edited"));

				using (var second = new ProgramDomain(first))
				{
					// Logs on as the user the first run added, with its first password. Success
					// shows that the stored user and its password lasted.
					second.Run("Allalio.Bf.ServerManager.exe", new[] { "host:localhost", "user:jane", "password:secret" }, () =>
					{
						switch (stage)
						{
							case 0:
								if (!LicenseAndMailTests.Open("ServerManagerAdministrators"))
									return false;
								ProgramDomain.Record("root", ProgramDomain.AllControls(LicenseAndMailTests.Window).OfType<TreeView>().First().Nodes[0].Text);
								stage++;
								return false;
							case 1:
								var grid = LicenseAndMailTests.Grid();
								if (grid == null || grid.RowCount != 2)
									return false;
								// Row 1 is the user's own row. Focusing it lets that user reset
								// its own password.
								ProgramDomain.Shown(grid).CurrentCell = grid.Rows[1].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
								stage++;
								return false;
							case 2:
								var reset = ProgramDomain.Item(LicenseAndMailTests.Window, "Reset password...");
								if (reset == null)
									return false;
								ProgramDomain.AnswerNextDialog("OK", f => Passwords(f, "other", "other"));
								reset.PerformClick();
								stage++;
								return false;
							case 3:
								// One dialog and only the main window visible means the reset was
								// accepted at the first try.
								if (LicenseAndMailTests.Dialogs() != 1 || ProgramDomain.VisibleForms().Length != 1)
									return false;
								LicenseAndMailTests.Window.Close();
								stage = 0;
								return true;
						}
						return false;
					});
					Assert.True(second.Recorded<string>("error") == null, second.Recorded<string>("error"));
					Assert.Equal("ServerManagerProperties (Jane)", second.Recorded<string>("root"));
				}

				using (var third = new ProgramDomain(first))
				{
					third.Run("Allalio.Bf.ServerManager.exe", new[] { "host:localhost", "user:admin", "password:admin" }, () =>
					{
						var grid = LicenseAndMailTests.Window == null ? null : LicenseAndMailTests.Grid();
						switch (stage)
						{
							case 0:
								if (LicenseAndMailTests.Open("ServerManagerAdministrators"))
									stage++;
								return false;
							// a Filter that hid admin, cleared, shows admin in its place again
							case 1:
							case 11:
								// Stages 1 and 11 share this code. Stage 1 expects two rows and
								// applies criteria that keep only the added login. Stage 11
								// expects one row and applies empty criteria. After 1 comes 11,
								// and after 11 comes 12.
								if (grid == null || grid.RowCount != (stage == 1 ? 2 : 1) || ProgramDomain.Item(LicenseAndMailTests.Window, "Filter") == null)
									return false;
								var criteria = stage == 1 ? "[Login] = 'jane'" : "";
								// The answer fills the filter dialog's text with the criteria of
								// this stage, captured in the local criteria variable.
								ProgramDomain.AnswerNextDialog("OK", f => LicenseAndMailTests.FilterText(f).Text = criteria);
								ProgramDomain.Click(LicenseAndMailTests.Window, "Filter");
								stage = stage == 1 ? 11 : 12;
								return false;
							case 12:
								// Two rows again after the empty criteria. The order is then
								// recorded as "widened" and must put admin first.
								if (grid.RowCount != 2)
									return false;
								ProgramDomain.Record("widened", LicenseAndMailTests.Rows(grid, "colLogin"));
								ProgramDomain.Shown(grid).CurrentCell = grid.Rows[1].Cells.Cast<DataGridViewCell>().First(i => i.Visible);
								stage = 2;
								return false;
							case 2:
								// Delete is confirmed with Yes. The step tries again until the
								// click goes through.
								if (!ProgramDomain.Click(LicenseAndMailTests.Window, "Delete", "Yes"))
									return false;
								stage++;
								return false;
							case 3:
								// One row left means the added user is gone and admin remains.
								if (LicenseAndMailTests.Grid().RowCount != 1)
									return false;
								ProgramDomain.Record("left", LicenseAndMailTests.Rows(LicenseAndMailTests.Grid(), "colLogin"));
								LicenseAndMailTests.Window.Close();
								stage = 0;
								return true;
						}
						return false;
					});
					Assert.True(third.Recorded<string>("error") == null, third.Recorded<string>("error"));
					Assert.Equal(new[] { "admin", "jane" }, third.Recorded<string[]>("widened"));
					Assert.Equal(new[] { "admin" }, third.Recorded<string[]>("left"));
				}
			}
		}
	}
}
