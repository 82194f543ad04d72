/*
 * Starts the server manager with no arguments and waits for the first visible form that holds a
 * TreeView. It records every control text and every tool strip item text, then closes that form.
 * The assertions expect the no-connection text and a Connect item.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.ServerManager
{
	public class StartTests
	{
		// SM1: Program.Main runs to the admin window (tree, actions, "no connection" text); closing it ends the program.
		[Fact]
		public void StartsToTheAdminWindowAndEndsWhenItIsClosed()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.ServerManager.exe", new string[0], () =>
				{
					var window = ProgramDomain.VisibleForms().FirstOrDefault(i => ProgramDomain.AllControls(i).OfType<TreeView>().Any());
					if (window == null)
						return false;
					var controls = ProgramDomain.AllControls(window);
					// The texts are collected from AllControls of the window, nested controls
					// included.
					ProgramDomain.Record("texts", controls.Select(i => i.Text).ToArray());
					ProgramDomain.Record("items", controls.OfType<ToolStrip>().SelectMany(i => ProgramDomain.Items(i.Items)).Select(i => i.Text).ToArray());
					window.Close();
					return true;
				});

				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Contains("ThereAreNoConnectionToServer", program.Recorded<string[]>("texts"));
				Assert.Contains("Connect", program.Recorded<string[]>("items"));
			}
		}
	}
}
