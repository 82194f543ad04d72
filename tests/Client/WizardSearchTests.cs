using System.Linq;
using Allalio.Bf.Client.App.Wizard;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class WizardSearchTests
	{
		private static int stage;

		/// <summary>Goes on from the Welcome page; the wizard while it shows its server page, else null.</summary>
		private static IBfcWizardForm ServerPage()
		{
			var wizard = ProgramDomain.VisibleForms().OfType<BfcWizardForm>().FirstOrDefault();
			if (stage == 0 && wizard != null && ProgramDomain.ClickButton("Next >"))
				stage = 1;
			else if (stage == 1 && wizard != null && ((IBfcWizardForm)wizard).ActivePage == BfcWizardPage.ServerSearchMode)
				return wizard;
			return null;
		}

		// CL3: with no saved host, a server address that does not answer shows the connection error and the wizard
		// stays on its server page.
		[Fact]
		public void AnUnknownServerAddressShowsTheErrorAndStaysOnTheServerPage()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple" }, () =>
				{
					var wizard = ProgramDomain.VisibleForms().OfType<BfcWizardForm>().FirstOrDefault();
					var form = ServerPage();
					if (form != null)
					{
						form.InputServerButtonChecked = true;
						form.InputServerAddressText = "unknown-host.invalid";
						if (ProgramDomain.ClickButton("Next >"))
							stage = 2;
					}
					else if (stage == 2 && ProgramDomain.ClickButton("OK", i => ProgramDomain.Record("message", MainWindowTests.Texts(i))))
						stage = 3;
					else if (stage == 3 && wizard != null && ProgramDomain.VisibleForms().Last() == wizard)
					{
						ProgramDomain.Record("page", ((IBfcWizardForm)wizard).ActivePage.ToString());
						ProgramDomain.ClickButton("Cancel");
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Contains("Connection refused", program.Recorded<string>("message"));
				Assert.Equal("ServerSearchMode", program.Recorded<string>("page"));
			}
		}

		// CL4: the automatic search finds this machine's server (the server list of the network is asked through
		// Netapi32, each host probed) and goes on to its databases.
		[Fact]
		public void TheAutomaticSearchFindsThisMachine()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", new[] { "/multiple" }, () =>
				{
					var form = ServerPage();
					if (form != null)
					{
						form.AutoSearchButtonChecked = true;
						if (ProgramDomain.ClickButton("Next >"))
							stage = 2;
					}
					else if (stage == 2 && (form = ProgramDomain.VisibleForms().OfType<BfcWizardForm>().FirstOrDefault()) != null && form.ActivePage == BfcWizardPage.DatabaseChoice)
					{
						ProgramDomain.Record("server", form.DatabaseChoiceServerLabel);
						ProgramDomain.ClickButton("Cancel");
						stage = 0;
						return true;
					}
					return false;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal("localhost", program.Recorded<string>("server"));
			}
		}
	}
}
