using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class TimeEventUpdaterTests
	{
		private static int stage;

		/// <summary>Opens the time-event subscription SUB2 of the subscription list.</summary>
		private static void OpenTimeEventSubscription(DataGridView grid)
		{
			ProgramDomain.OnRow(grid, System.Array.IndexOf(ProgramDomain.Column(grid, "Kind"), "TimeEvent"));
		}

		// CC12, CL19: the seed's time-event subscription SUB2 opens from the subscription list in its form, with its date item
		// Due; its filter is set to TSK1 (whose Due has passed) and saved: the data changed, so the form asks whether to
		// reprocess (No), and TSK1's time event comes once. Opened again, its OffsetKind is changed first (by keys in the
		// list-only combo: no error box); an offset "abc" typed is refused (the editor keeps the focus). Its offset set to 2
		// days and saved: asked again, Yes runs the job TimeEventSubscriptionUpdater, so TSK1 is notified again, at the end of
		// the day 2 days after its Due. A save that leaves the data as it was (the subject) asks nothing.
		[Fact]
		public void AChangedTimeEventSubscriptionIsReprocessedByItsJob()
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
					else if (stage == 1 && grid != null && window.Text.StartsWith("Subscription") && ProgramDomain.Column(grid, "Kind").Contains("TimeEvent"))
					{
						OpenTimeEventSubscription(grid);
						stage = 2;
					}
					else if (stage == 2 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "Offset"))
					{
						ProgramDomain.Record("opened", string.Join(" ", new[] { "EntityInfo", "DateItem", "Filter", "Offset" }.Select(i => DetailViewTests.Editor(dialog, i).Text)));
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Filter")).Text = "[Code] = 'TSK1'";
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.EndsWith("[EditMode_Edit]"))
					{
						ProgramDomain.AnswerNextDialog("No", form => ProgramDomain.Record("question", MainWindowTests.Texts(form)));
						ProgramDomain.ClickButton("OK");
						stage = 4;
					}
					else if (stage == 4 && DetailViewTests.DialogEnded && alerts.Count == 1)
					{
						ProgramDomain.Record("first", MainWindowTests.Texts(alerts[0]));
						OpenTimeEventSubscription(grid);
						stage = 5;
					}
					else if (stage == 5 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "Offset"))
					{
						var offsetKind = ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "OffsetKind")).OfType<ComboBox>().First();
						ProgramDomain.Shown(offsetKind).Focus();
						OptionsTests.PressKey(offsetKind, Keys.Down);
						stage = 51;
					}
					// the change starts the edit; a box it brings shows by the next step
					else if (stage == 51 && dialog.Text.EndsWith("[EditMode_Edit]"))
						stage = 52;
					else if (stage == 52)
					{
						var box = string.Join(" ", ProgramDomain.VisibleForms().Where(i => i.Modal && !(i is Allalio.Bf.Client.Mvc.Common.MvcRibbonForm)).Select(MainWindowTests.Texts));
						ProgramDomain.Record("box", box);
						if (box != "")
							ProgramDomain.ClickButton("OK");
						stage = 53;
					}
					else if (stage == 53)
					{
						OptionsTests.TypeKeys(DetailViewTests.Editor(dialog, "Offset"), "abc");
						DetailViewTests.Editor(dialog, "Filter").Focus();
						stage = 50;
					}
					else if (stage == 50)
					{
						ProgramDomain.Record("refused", DetailViewTests.Editor(dialog, "Offset").ContainsFocus + " " + DetailViewTests.Editor(dialog, "Offset").Text);
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Offset")).Text = "2 Day";
						DetailViewTests.Editor(dialog, "Filter").Focus();
						stage = 6;
					}
					else if (stage == 6 && dialog.Text.EndsWith("[EditMode_Edit]"))
					{
						ProgramDomain.AnswerNextDialog("Yes");
						ProgramDomain.ClickButton("OK");
						stage = 7;
					}
					else if (stage == 7 && DetailViewTests.DialogEnded && alerts.Count == 2)
					{
						ProgramDomain.Record("second", MainWindowTests.Texts(alerts.Last()));
						ProgramDomain.Record("expected", new System.DateTime(2026, 12, 3, 23, 59, 0).ToString("g"));
						OpenTimeEventSubscription(grid);
						stage = 8;
					}
					else if (stage == 8 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "Offset"))
					{
						ProgramDomain.Record("reopened", DetailViewTests.Editor(dialog, "Filter").Text + " " + DetailViewTests.Editor(dialog, "Offset").Text + " " + DetailViewTests.Editor(dialog, "OffsetKind").Text
							+ " of " + string.Join(", ", ((DevExpress.XtraEditors.ComboBoxEdit)DetailViewTests.Editor(dialog, "OffsetKind")).Properties.Items.Cast<object>()));
						// the subject takes text once its delivery method is on (the seed's are off)
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "DeliveryMethodActive")).EditValue = true;
						stage = 80;
					}
					else if (stage == 80 && DetailViewTests.Editor(dialog, "Subject").Enabled)
					{
						ProgramDomain.Shown(ProgramDomain.AllControls(dialog).OfType<Allalio.Components.Controls.RtfEditor.RtfEdit>().First(i => i.Name == "Subject").InnerRichEditControl).Text = "Budget review";
						stage = 9;
					}
					else if (stage == 9 && dialog.Text.EndsWith("[EditMode_Edit]"))
					{
						ProgramDomain.ClickButton("OK");
						stage = 10;
					}
					else if (stage == 10 && DetailViewTests.DialogEnded)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Task Due [Code] = 'TSK2' 0 Minute", program.Recorded<string>("opened"));
				Assert.Equal("", program.Recorded<string>("box"));
				Assert.Equal("True abc", program.Recorded<string>("refused"));
				Assert.Contains("STR_SubscriptionWasChangedDoYouWantToReprocessOldEntities", program.Recorded<string>("question"));
				Assert.Contains("Task TSK1: Due", program.Recorded<string>("first"));
				Assert.Contains("Task TSK1: Due " + program.Recorded<string>("expected") + " has come", program.Recorded<string>("second"));
				Assert.Equal("[Code] = 'TSK1' 2 Day EndCurrentDayTime of Immediately, EndCurrentDayTime", program.Recorded<string>("reopened"));
				Assert.Equal(2, program.Recorded<int>("dialogs"));
			}
		}
	}
}
