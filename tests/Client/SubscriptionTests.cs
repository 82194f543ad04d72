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

		/// <summary>Inside the program: whether the grid draws something (other than its background) in the row's Kind cell.</summary>
		private static bool Drawn(DataGridView grid, int row)
		{
			var cell = grid.GetCellDisplayRectangle(grid.Columns.Cast<DataGridViewColumn>().First(i => i.HeaderText == "Kind").Index, row, false);
			using (var bitmap = new System.Drawing.Bitmap(grid.Width, grid.Height))
			{
				grid.DrawToBitmap(bitmap, new System.Drawing.Rectangle(0, 0, grid.Width, grid.Height));
				var background = bitmap.GetPixel(cell.X + 2, cell.Y + 2);
				for (var x = cell.X + 2; x < cell.Right - 2; x++)
					for (var y = cell.Y + 2; y < cell.Bottom - 2; y++)
						if (bitmap.GetPixel(x, y) != background)
							return true;
			}
			return false;
		}

		// CC12, CL19: the subscriptions list offers Add by kind; in the entity-changed form (a subscription data object) the
		// user chooses the entity Task in its list of the database's entities and, in the filter's editors of a change (the
		// kind of change, the fields' clauses Changed / ChangeTo), a change of the Name, and saves; a Task whose Name is
		// changed pops up an alert. The list shows each subscription's kind (its image).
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
						ProgramDomain.Record("rows", string.Join(", ", ProgramDomain.Column(grid, "Kind").Concat(ProgramDomain.Column(grid, "Filter"))));
						window.BeginInvoke((System.Action)add.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "Entity changed").PerformClick);
						stage = 2;
					}
					else if (stage == 2 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "Filter"))
					{
						// the user picks the entity Task in the entity list (keys down from its first entity) and types the filter
						var entities = ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "EntityInfo")).OfType<ComboBox>().First();
						ProgramDomain.Record("entities", string.Join(", ", entities.Items.Cast<object>()));
						entities.Focus();
						for (var i = 0; i < entities.Items.Count && entities.Text != "Task"; i++)
							OptionsTests.PressKey(entities, Keys.Down);
						// the filter: a change of the Task's Name (the column Name, its clause of a change), chosen by keys
						var filter = DetailViewTests.Editor(dialog, "Filter");
						var column = ProgramDomain.AllControls(ProgramDomain.AllControls(filter).First(i => i.Name == "FilterColumn")).OfType<ComboBox>().First();
						ProgramDomain.Record("columns", string.Join(", ", column.Items.Cast<object>()));
						column.Focus();
						for (var i = 0; i < column.Items.Count && column.Text != "Name"; i++)
							OptionsTests.PressKey(column, Keys.Down);
						var clause = ProgramDomain.AllControls(ProgramDomain.AllControls(filter).First(i => i.Name == "FilterClause")).OfType<ComboBox>().First();
						ProgramDomain.Record("clauses", string.Join(", ", clause.Items.Cast<object>()) + (column.Parent.Left < clause.Parent.Left ? "" : " (left of the columns)"));
						clause.Focus();
						for (var i = 0; i < clause.Items.Count && clause.Text != "FilterContext_PropertyChanged"; i++)
							OptionsTests.PressKey(clause, Keys.Down);
						ProgramDomain.Record("filter", filter.Text);
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.Contains("[EditMode_New]"))
					{
						ProgramDomain.Record("form", DetailViewTests.Editor(dialog, "Kind").Text);
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "DeliveryMethodActive")).EditValue = true;
						ProgramDomain.ClickButton("OK");
						stage = 40;
					}
					else if (stage == 40 && DetailViewTests.DialogEnded && grid != null && grid.RowCount == 4)
					{
						ProgramDomain.OnRow(grid, 3, Keys.Return);
						stage = 41;
					}
					else if (stage == 41 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "DeliveryMethodActive"))
					{
						ProgramDomain.Record("method", DetailViewTests.Editor(dialog, "CurrentDeliveryMethod").Text + " " + DetailViewTests.Editor(dialog, "DeliveryMethodActive").EditValue);
						dialog.Close();
						stage = 4;
					}
					else if (stage == 4 && DetailViewTests.DialogEnded && grid != null && SearchAndOptionsTests.Search(window, "report"))
					{
						ProgramDomain.Record("saved", string.Join(", ", ProgramDomain.Column(grid, "Kind")));
						ProgramDomain.Record("drawn", Drawn(grid, 3));
						stage = 5;
					}
					else if (stage == 5 && window.Text.Contains("report") && grid != null && grid.RowCount == 1)
					{
						ProgramDomain.OnRow(grid, 0, Keys.Return);
						stage = 6;
					}
					else if (stage == 6 && dialog != null && DetailViewTests.Editor(dialog, "Name").Text == "Prepare the report")
					{
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "Name")).Text = "Call the bank";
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
				Assert.Equal("EntityChanged, EntityChanged, TimeEvent, [Name] = 'Call the client', [Name] = 'Board meetings', [Code] = 'TSK2'", program.Recorded<string>("rows"));
				Assert.Contains("Folder, Notification", program.Recorded<string>("entities"));
				Assert.Contains("Task", program.Recorded<string>("entities"));
				Assert.Equal("EntityChanged", program.Recorded<string>("form"));
				Assert.Equal("PopUp True", program.Recorded<string>("method"));
				Assert.Contains("ActionKind", program.Recorded<string>("columns"));
				Assert.Equal("=, FilterContext_PropertyChanged, FilterContext_PropertyChangedTo", program.Recorded<string>("clauses"));
				Assert.Equal("Changed([Name])", program.Recorded<string>("filter"));
				Assert.Equal("EntityChanged, EntityChanged, TimeEvent, EntityChanged", program.Recorded<string>("saved"));
				Assert.True(program.Recorded<bool>("drawn"), "the new subscription's Kind is drawn");
				Assert.Contains("Task TSK1 changed by Administrator: Name", program.Recorded<string>("alert"));
			}
		}
	}
}
