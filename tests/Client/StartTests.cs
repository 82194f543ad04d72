using System.Linq;
using System.Windows.Forms;
using Allalio.Bf.Client.App.Wizard;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class StartTests
	{
		// Client start without saved connection settings: the connection wizard opens on its Welcome page; Cancel
		// ends the program.
		[Fact]
		public void StartsWithTheWizardOnItsWelcomePageAndCancelEndsTheProgram()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple" }, () =>
				{
					var wizard = ProgramDomain.VisibleForms().OfType<BfcWizardForm>().FirstOrDefault();
					if (wizard == null)
						return false;
					ProgramDomain.Record("page", ((IBfcWizardForm)wizard).ActivePage.ToString());
					ProgramDomain.AllControls(wizard).OfType<Button>().First(i => i.Text == "Cancel").PerformClick();
					return true;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Welcome", program.Recorded<string>("page"));
			}
		}
	}
}
