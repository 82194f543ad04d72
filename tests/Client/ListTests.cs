using System.Linq;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class ListTests
	{
		private static int stage;

		// CC31: Create → Task opens a new Task ([EditMode_New], the next code); OK without its required name is refused,
		// with a name it saves the Task, which the list shows focused.
		[Fact]
		public void CreateMakesANewTask()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments, () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && ProgramDomain.Item(window, "Task") != null)
					{
						window.BeginInvoke((System.Action)ProgramDomain.Item(window, "Task").PerformClick);
						stage = 2;
					}
					else if (stage == 2 && dialog != null && DetailViewTests.Editor(dialog, "Code").Text != "")
					{
						ProgramDomain.Record("created", dialog.Text + " " + DetailViewTests.Editor(dialog, "Code").Text);
						ProgramDomain.AnswerNextDialog("OK", form => { ProgramDomain.Record("message", MainWindowTests.Texts(form)); stage = 3; });
						ProgramDomain.ClickButton("OK");
					}
					else if (stage == 3 && ProgramDomain.VisibleForms().Length == 2)
					{
						DetailViewTests.Editor(dialog, "Name").Text = "Write the plan";
						ProgramDomain.ClickButton("OK");
						stage = 4;
					}
					else if (stage == 4 && DetailViewTests.DialogEnded && grid.RowCount == 4)
					{
						ProgramDomain.Record("focused", ProgramDomain.Column(grid, "Code")[grid.CurrentCell.RowIndex] + " " + ProgramDomain.Column(grid, "Name")[grid.CurrentCell.RowIndex]);
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Task [EditMode_New] TSK4", program.Recorded<string>("created"));
				Assert.Contains("Name: PropertyShouldBeNotEmpty", program.Recorded<string>("message"));
				Assert.Equal("TSK4 Write the plan", program.Recorded<string>("focused"));
			}
		}
	}
}
