using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class SubscriptionTests
	{
		private static int stage;

		/// <summary>The subscription list opened by the url that finds the seed's subscription SUB1.</summary>
		private static readonly string[] SubscriptionListArguments = DetailViewTests.LogOnArguments.Concat(new[] { "/url:pritenex://findentity/SUB1" }).ToArray();

		// CC12, CL19: the subscriptions list offers Add by kind; the entity-changed form (a subscription data object) is
		// filled with the entity Task and a filter and saved; a Task changed so that it matches pops up an alert.
		[Fact]
		public void ASubscriptionToChangedTasksIsAddedAndAMatchingChangeIsNotified()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", SubscriptionListArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && window.Text.StartsWith("Subscription") && ProgramDomain.Item(window, "Add") != null)
					{
						var add = (ToolStripDropDownItem)ProgramDomain.Item(window, "Add");
						add.ShowDropDown();
						add.HideDropDown();
						ProgramDomain.Record("kinds", string.Join(", ", add.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text)));
						ProgramDomain.Record("rows", string.Join(", ", ProgramDomain.Column(grid, "Kind")));
						window.BeginInvoke((System.Action)add.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Entity changed").PerformClick);
						stage = 2;
					}
					else if (stage == 2 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "Filter"))
					{
						// the user picks the entity Task and writes the filter
						DetailViewTests.Editor(dialog, "EntityInfo").EditValue = new Allalio.Components.Data.AllalioLookupValue("Task", "Task");
						DetailViewTests.Editor(dialog, "Filter").Text = "[Name] = 'Call the bank'";
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.Contains("[EditMode_New]"))
					{
						ProgramDomain.Record("form", DetailViewTests.Editor(dialog, "Kind").Text);
						ProgramDomain.ClickButton("OK");
						stage = 4;
					}
					else if (stage == 4 && DetailViewTests.DialogEnded && grid != null && grid.RowCount == 4)
					{
						ProgramDomain.Record("saved", string.Join(", ", ProgramDomain.Column(grid, "Kind")));
						SearchAndOptionsTests.Search(window, "report");
						stage = 5;
					}
					else if (stage == 5 && window.Text.Contains("report") && grid != null && grid.RowCount == 1)
					{
						ProgramDomain.OnRow(grid, 0, Keys.Return);
						stage = 6;
					}
					else if (stage == 6 && dialog != null && DetailViewTests.Editor(dialog, "Name").Text == "Prepare the report")
					{
						DetailViewTests.Editor(dialog, "Name").Text = "Call the bank";
						stage = 7;
					}
					else if (stage == 7 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.ClickButton("OK"))
						stage = 8;
					else if (stage == 8 && DetailViewTests.DialogEnded && ProgramDomain.VisibleForms().OfType<DevExpress.XtraBars.Alerter.AlertForm>().Any())
					{
						ProgramDomain.Record("alert", MainWindowTests.Texts(ProgramDomain.VisibleForms().OfType<DevExpress.XtraBars.Alerter.AlertForm>().First()));
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Entity changed, Time event", program.Recorded<string>("kinds"));
				Assert.Equal("EntityChanged, EntityChanged, TimeEvent", program.Recorded<string>("rows"));
				Assert.Equal("EntityChanged", program.Recorded<string>("form"));
				Assert.Equal("EntityChanged, EntityChanged, TimeEvent, EntityChanged", program.Recorded<string>("saved"));
				Assert.Contains("Task TSK1 changed by Administrator: Name", program.Recorded<string>("alert"));
			}
		}
	}
}
