using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace AllalioBf.Tests.Client
{
	public class DeliveryMethodTests
	{
		private static int stage;

		/// <summary>Opens SUB1, the second of the seed's subscriptions (the list shows their kinds only).</summary>
		private static void OpenSub1(DataGridView grid)
		{
			ProgramDomain.OnRow(grid, 1, Keys.Return);
		}

		// CC12: a subscription's delivery methods are read with it: the form's current method (the first, pop-up; the server
		// gives a subscription its methods off) is turned on, saved, and the subscription opened again shows it on.
		[Fact]
		public void ADeliveryMethodSetIsReadBackWithItsSubscription()
		{
			using (var program = new ProgramDomain())
			{
				program.Run("Allalio.Bf.Client.App.exe", DetailViewTests.LogOnArguments.Concat(new[] { "/url:pritenex://findentity/SUB1" }).ToArray(), () =>
				{
					var window = MainWindowTests.MainWindow();
					var grid = DetailViewTests.Grid();
					var dialog = DetailViewTests.Dialog();
					if (stage == 0 && ProgramDomain.ClickButton("TrialTryIt"))
						stage = 1;
					else if (stage == 1 && grid != null && window.Text.StartsWith("Subscription"))
					{
						OpenSub1(grid);
						stage = 2;
					}
					else if (stage == 2 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "DeliveryMethodActive"))
					{
						ProgramDomain.Record("before", DetailViewTests.Editor(dialog, "DeliveryMethodActive").EditValue);
						DetailViewTests.Editor(dialog, "DeliveryMethodActive").EditValue = true;
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.EndsWith("[EditMode_Edit]") && ProgramDomain.ClickButton("OK"))
						stage = 4;
					else if (stage == 4 && DetailViewTests.DialogEnded && grid != null)
					{
						OpenSub1(grid);
						stage = 5;
					}
					else if (stage == 5 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "DeliveryMethodActive"))
					{
						ProgramDomain.Record("after", DetailViewTests.Editor(dialog, "DeliveryMethodActive").EditValue);
						dialog.Close();
						stage = 6;
					}
					else if (stage == 6 && DetailViewTests.DialogEnded)
					{
						window.Close();
						stage = 0;
						return true;
					}
					return false;
				});
				Assert.True(program.Recorded<string>("error") == null, program.Recorded<string>("error"));
				Assert.Equal(false, program.Recorded<object>("before"));
				Assert.Equal(true, program.Recorded<object>("after"));
			}
		}
	}
}
