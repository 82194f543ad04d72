/*
 * Starts the client with only /multiple and no log-on arguments. It expects the connection wizard,
 * reports the wizard's active page, and presses Cancel. The assertions need no error and the
 * Welcome page.
 */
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
					// First throws if the wizard has no button whose text is Cancel. That
					// exception ends the step with an error.
					var cancel = wizard == null ? null : ProgramDomain.AllControls(wizard).OfType<Button>().First(i => i.Text == "Cancel");
					// Waits until the wizard is visible and Cancel can take focus, so the page
					// read next is the one the wizard settled on.
					if (cancel == null || !cancel.CanSelect)
						return false;
					ProgramDomain.Record("page", ((IBfcWizardForm)wizard).ActivePage.ToString());
					cancel.PerformClick();
					return true;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("Welcome", program.Recorded<string>("page"));
			}
		}
	}
}
