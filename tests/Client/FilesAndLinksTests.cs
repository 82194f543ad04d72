/*
 * Checks a Task's state change in its detail dialog. The step opens the first grid row, reads the
 * State choices, picks "In work", checks the proposed reasons and their default, picks "Planned"
 * and saves, then reopens the row to read what was stored. Stage numbers do not run in order:
 * stage 3 goes to 7 for the save, and the save returns to 4. Stage 4 shares the row-opening branch
 * with stage 1 and moves on to 5.
 */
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
			// Editor returns the named editor, and its first inner ComboBox holds the items. They
			// are turned into text so they can be joined for a record or searched with
			// Array.IndexOf.
			return ProgramDomain.AllControls(DetailViewTests.Editor(dialog, name)).OfType<ComboBox>().First().Items.Cast<object>().Select(i => i.ToString()).ToArray();
		}

		// CC17: a Task opened by a double-click offers its state and the targets of its transitions; a new state chosen at
		// once (without Edit) proposes the transition's default reason, another reason can be chosen, and the change is saved.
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
					else if (stage == 2 && dialog != null && Choices(dialog, "State").Length > 0 && !DetailViewTests.Editor(dialog, "State").Properties.ReadOnly)
					{
						ProgramDomain.Record("states", string.Join(", ", Choices(dialog, "State")));
						var state = ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "State")).OfType<ComboBox>().First();
						// Choosing a new state puts the dialog into edit mode, which stage 3
						// detects through the title ending in [EditMode_Edit].
						ProgramDomain.Shown(state).SelectedIndex = System.Array.IndexOf(Choices(dialog, "State"), "In work");
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.EndsWith("[EditMode_Edit]") && Choices(dialog, "Reason").Length > 1 && DetailViewTests.Editor(dialog, "Reason").Text != "" && !DetailViewTests.Editor(dialog, "Reason").Properties.ReadOnly)
					{
						ProgramDomain.Record("reasons", string.Join(", ", Choices(dialog, "Reason")) + " / " + DetailViewTests.Editor(dialog, "Reason").Text);
						var reason = ProgramDomain.AllControls(DetailViewTests.Editor(dialog, "Reason")).OfType<ComboBox>().First();
						ProgramDomain.Shown(reason).SelectedIndex = System.Array.IndexOf(Choices(dialog, "Reason"), "Planned");
						stage = 7;
					}
					else if (stage == 7 && DetailViewTests.Editor(dialog, "Reason").Text == "Planned" && ProgramDomain.Click(dialog, "Save"))
						stage = 4;
					else if (stage == 5 && dialog != null && Choices(dialog, "State").Length > 0)
					{
						// The reopened Task shows its new state and the chosen reason. Its State
						// choices are now that state plus its transition targets, "In work, Done".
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
				Assert.Equal("In work / Planned / In work, Done", program.Recorded<string>("saved"));
			}
		}
	}
}
