using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class FilesAndLinksTests
	{
		private static int stage;

		/// <summary>The item texts a combo editor of the dialog lists.</summary>
		private static string[] Choices(Form dialog, string name)
		{
			return ProgramDomain.AllControls(DetailViewTests.Editor(dialog, name)).OfType<ComboBox>().First().Items.Cast<object>().Select(i => i.ToString()).ToArray();
		}

		// CC17: a Task's State offers its state and the targets of its transitions; a new state proposes the transition's
		// default reason, and the change is saved.
		[Fact]
		public void AStateChangeOffersItsTransitionsAndReasonsAndIsSaved()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if ((stage == 1 || stage == 4) && grid != null && DetailViewTests.DialogEnded)
					{
						ProgramDomain.OnRow(grid, 0);
						stage++;
					}
					else if (stage == 2 && dialog != null && Choices(dialog, "State").Length > 0 && ProgramDomain.Click(dialog, "Edit"))
						stage = 7;
					else if (stage == 7 && dialog.Text.EndsWith("[EditMode_Edit]"))
					{
						ProgramDomain.Record("states", string.Join(", ", Choices(dialog, "State")));
						var state = ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "State")).OfType<ComboBox>().First();
						state.SelectedIndex = System.Array.IndexOf(Choices(dialog, "State"), "In work");
						stage = 3;
					}
					else if (stage == 3 && Choices(dialog, "Reason").Length > 1 && DetailViewTests.Editor(dialog, "Reason").Text != "")
					{
						ProgramDomain.Record("reasons", string.Join(", ", Choices(dialog, "Reason")) + " / " + DetailViewTests.Editor(dialog, "Reason").Text);
						if (ProgramDomain.Click(dialog, "Save")) stage = 4;
					}
					else if (stage == 5 && dialog != null && Choices(dialog, "State").Length > 0)
					{
						ProgramDomain.Record("saved", DetailViewTests.Editor(dialog, "State").Text + " / " + DetailViewTests.Editor(dialog, "Reason").Text + " / " + string.Join(", ", Choices(dialog, "State")));
						ProgramDomain.ClickButton("Cancel");
						stage = 6;
					}
					else if (stage == 6 && DetailViewTests.DialogEnded)
					{
						MainWindowTests.MainWindow().Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("New, In work", program.Recorded<string>("states"));
				Assert.Equal("Planned, Urgent / Urgent", program.Recorded<string>("reasons"));
				Assert.Equal("In work / Urgent / In work, Done", program.Recorded<string>("saved"));
			}
		}
	}
}
