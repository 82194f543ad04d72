using System.Linq;
using System.Windows.Forms;
using Allalio.Components.Controls.RtfEditor;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class TemplatesAndTimeEventTests
	{
		private static int stage;
		private static System.DateTime due, alerted;

		/// <summary>Selects the merge field "{User}" in the body and returns its font; null while the body does not hold it.</summary>
		private static System.Drawing.Font UserField(RtfEdit body)
		{
			var text = body.InnerRichEditControl;
			if (!text.Text.Contains("{User}"))
				return null;
			text.Select(text.Text.IndexOf("{User}"), 6);
			return text.SelectionFont;
		}

		// CL18: the e-mail template EMT1 opens with its Subject (plain text, the template controller's doing) and Body
		// rich editors; the user types a new subject and body (the body's text area shown under its toolbar) and saves; the
		// list shows the new subject and the body's text, and the template opened again shows the new body with the merge field
		// "{User}" made bold by the B button (a style alone changes the value; the braces of the field are kept).
		[Fact]
		public void AnEmailTemplateIsEditedAndKept()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments.Concat(new[] { "/url:pritenex://findentity/EMT1" }).ToArray(), () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					var body = dialog == null ? null : ProgramDomain.AllControls(dialog).OfType<RtfEdit>().FirstOrDefault(i => i.Name == "Body");
					var subject = dialog == null ? null : ProgramDomain.AllControls(dialog).OfType<RtfEdit>().FirstOrDefault(i => i.Name == "Subject");
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && window.Text.StartsWith("E-mail template"))
					{
						ProgramDomain.OnRow(grid, 0);
						stage = 2;
					}
					else if (stage == 2 && body != null && body.InnerRichEditControl.Text == "{Name} was changed by {User}.")
					{
						ProgramDomain.Record("opened", subject.InnerRichEditControl.Text + " / " + subject.Properties.DisableFormats + " " + body.Properties.DisableFormats);
						// the body's text area is shown below its toolbar, and the user types the subject and the body
						ProgramDomain.Record("area", body.InnerRichEditControl.Visible && body.InnerRichEditControl.Height >= 2 * body.InnerRichEditControl.Font.Height);
						OptionsTests.TypeKeys(subject, "Task {Code} was changed");
						OptionsTests.TypeKeys(body, "{Name} was changed by {User} today.");
						stage = 21;
					}
					// the field "{User}" selected and made bold by the body's B button
					else if (stage == 21 && UserField(body) != null && ProgramDomain.AllControls(body).OfType<ToolStrip>().Any(i => i.Visible && i.Items["styleBold"].Enabled))
					{
						ProgramDomain.AllControls(body).OfType<ToolStrip>().First().Items["styleBold"].PerformClick();
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Save"))
						stage = 4;
					else if (stage == 4 && DetailViewTests.DialogEnded && ProgramDomain.Column(grid, "Subject")[0] == "Task {Code} was changed")
					{
						ProgramDomain.Record("listed", ProgramDomain.Column(grid, "Body")[0]);
						ProgramDomain.OnRow(grid, 0);
						stage = 5;
					}
					else if (stage == 5 && body != null && body.InnerRichEditControl.Text != "")
					{
						ProgramDomain.Record("kept", body.InnerRichEditControl.Text.TrimEnd() + " " + UserField(body).Bold);
						dialog.Close();
						stage = 6;
					}
					else if (stage == 6 && DetailViewTests.DialogEnded)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Task {Code} changed / True False", program.Recorded<string>("opened"));
				Assert.True(program.Recorded<bool>("area"), "the body's text area is shown");
				Assert.Equal("{Name} was changed by {User} today.", program.Recorded<string>("listed"));
				Assert.Equal("{Name} was changed by {User} today. True", program.Recorded<string>("kept"));
			}
		}

		// CC12: the seed's time-event subscription SUB2 of admin (the Task TSK2, "Review the budget", its Due): the Task's
		// Due is set a few seconds ahead and saved; no alert comes before that time, one alert when it comes, and no
		// second one after.
		[Fact]
		public void ATimeEventSubscriptionDueSoonNotifiesOnce()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					var alerts = ProgramDomain.VisibleForms().OfType<DevExpress.XtraBars.Alerter.AlertForm>().ToList();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && window.Text.StartsWith("Task") && ProgramDomain.Column(grid, "Name").Contains("Review the budget"))
					{
						ProgramDomain.OnRow(grid, System.Array.IndexOf(ProgramDomain.Column(grid, "Name"), "Review the budget"));
						stage = 2;
					}
					else if (stage == 2 && dialog != null && DetailViewTests.Editor(dialog, "Name").Text == "Review the budget")
					{
						due = System.DateTime.Now.AddSeconds(8);
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Due")).Text = due.ToString();
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.Click(dialog, "Save"))
						stage = 4;
					else if (stage == 4 && DetailViewTests.DialogEnded)
					{
						ProgramDomain.Record("before", alerts.Count + " " + NotificationTests.StatusBar(window));
						stage = 5;
					}
					else if (stage == 5 && alerts.Count > 0)
					{
						alerted = System.DateTime.Now;
						ProgramDomain.Record("alert", MainWindowTests.Texts(alerts[0]));
						ProgramDomain.Record("early", alerted < due.AddSeconds(-1));
						stage = 6;
					}
					else if (stage == 6 && System.DateTime.Now > alerted.AddSeconds(3))
					{
						ProgramDomain.Record("after", alerts.Count + " " + NotificationTests.StatusBar(window));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.StartsWith("0 YouNotHaveUnreadNotifications", program.Recorded<string>("before"));
				Assert.Contains("Task TSK2: Due", program.Recorded<string>("alert"));
				Assert.False(program.Recorded<bool>("early"));
				Assert.StartsWith("1 YouHaveUnreadNotifications 1", program.Recorded<string>("after"));
			}
		}

		// CC12: Add -> "Time event" in the subscription list opens the time-event form; the user picks the entity Task (its
		// date field, Due, comes with it): the form starts at Immediately and one day, its OffsetKind combo offers the offset
		// kinds, EndCurrentDayTime is chosen there and saved; TSK1's Due (12/01 09:00) has passed, so the new subscription
		// notifies at once, for the end of the day after it, and opened again it keeps EndCurrentDayTime.
		[Fact]
		public void ATimeEventSubscriptionIsAddedByItsFormAndNotifies()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments.Concat(new[] { "/url:pritenex://findentity/SUB1" }).ToArray(), () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					var alerts = ProgramDomain.VisibleForms().OfType<DevExpress.XtraBars.Alerter.AlertForm>().ToList();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && window.Text.StartsWith("Subscription") && ProgramDomain.Item(window, "Add") != null)
					{
						var add = (ToolStripDropDownItem)ProgramDomain.Item(window, "Add");
						add.ShowDropDown();
						add.HideDropDown();
						window.BeginInvoke((System.Action)add.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Time event").PerformClick);
						stage = 2;
					}
					else if (stage == 2 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "DateItem") && dialog.Text.Contains("[EditMode_New]"))
					{
						var entity = (DevExpress.XtraEditors.ComboBoxEdit)DetailViewTests.Editor(dialog, "EntityInfo");
						ProgramDomain.Record("entities", string.Join(", ", entity.Properties.Items.Cast<object>()));
						ProgramDomain.Shown(entity).EditValue = new Allalio.Components.Data.AllalioLookupValue("Task", "Task");
						stage = 3;
					}
					else if (stage == 3 && DetailViewTests.Editor(dialog, "DateItem").Text != "")
					{
						var offsetKind = ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "OffsetKind")).OfType<ComboBox>().First();
						ProgramDomain.Record("form", string.Join(" ", new[] { "Kind", "DateItem", "OffsetKind", "Offset" }.Select(i => DetailViewTests.Editor(dialog, i).Text)));
						ProgramDomain.Record("kinds", offsetKind.Visible && offsetKind.Enabled ? string.Join(", ", offsetKind.Items.Cast<object>()) : "not shown");
						ProgramDomain.Shown(offsetKind).SelectedItem = offsetKind.Items.Cast<object>().FirstOrDefault(i => i.ToString() == "EndCurrentDayTime");
						ProgramDomain.ClickButton("OK");
						stage = 4;
					}
					else if (stage == 4 && DetailViewTests.DialogEnded && alerts.Count > 0)
					{
						ProgramDomain.Record("alert", MainWindowTests.Texts(alerts[0]));
						ProgramDomain.OnRow(grid, grid.RowCount - 1);
						stage = 5;
					}
					else if (stage == 5 && dialog != null && DetailViewTests.Editor(dialog, "DateItem").Text != "")
					{
						ProgramDomain.Record("reopened", DetailViewTests.Editor(dialog, "OffsetKind").Text + " " + DetailViewTests.Editor(dialog, "Offset").Text);
						dialog.Close();
						stage = 6;
					}
					else if (stage == 6 && DetailViewTests.DialogEnded)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Contains("Task", program.Recorded<string>("entities"));
				Assert.Equal("TimeEvent Due Immediately 1 Day", program.Recorded<string>("form"));
				Assert.Equal("Immediately, EndCurrentDayTime", program.Recorded<string>("kinds"));
				Assert.Contains(string.Format("Task TSK1: Due {0:g}", new System.DateTime(2026, 12, 2, 23, 59, 0)), program.Recorded<string>("alert"));
				Assert.Equal("EndCurrentDayTime 1 Day", program.Recorded<string>("reopened"));
			}
		}
	}
}
