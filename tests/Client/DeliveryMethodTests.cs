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

		/// <summary>Inside the program: records the delivery methods offered and the current one, and chooses e-mail (the last)
		/// by keys in the list-only combo.</summary>
		private static void ChooseEmail(Form dialog)
		{
			var method = (DevExpress.XtraEditors.ComboBoxEdit)DetailViewTests.Editor(dialog, "CurrentDeliveryMethod");
			ProgramDomain.Record("methods", string.Join(", ", method.Properties.Items.Cast<object>()) + " / " + method.EditValue);
			var combo = ProgramDomain.AllControls(method).OfType<ComboBox>().First();
			ProgramDomain.Shown(combo).Focus();
			OptionsTests.PressKey(combo, Keys.Down);
		}

		/// <summary>Inside the program: the texts of the message boxes shown over the forms.</summary>
		private static string Boxes()
		{
			return string.Join(" ", ProgramDomain.VisibleForms().Where(i => i.Modal && !(i is Allalio.Bf.Client.Mvc.Common.MvcRibbonForm)).Select(MainWindowTests.Texts));
		}

		// CC12, CL19: a subscription's delivery methods are read with it: the form shows the first (pop-up; the server gives a
		// subscription its methods off); e-mail is chosen (the first change of the stored subscription, by keys in the
		// list-only combo: no error box), turned on and saved; opened again, pop-up is still off and e-mail, chosen again, is on.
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
						ChooseEmail(dialog);
						stage = 20;
					}
					else if (stage == 20)
					{
						ProgramDomain.Record("before", DetailViewTests.Editor(dialog, "DeliveryMethodActive").EditValue);
						ProgramDomain.Shown(DetailViewTests.Editor(dialog, "DeliveryMethodActive")).EditValue = true;
						stage = 3;
					}
					else if (stage == 3 && dialog.Text.EndsWith("[EditMode_Edit]"))
						stage = 30;
					// a box the change brought shows by the step after its edit started
					else if (stage == 30)
					{
						ProgramDomain.Record("box", Boxes());
						if (Boxes() != "")
							ProgramDomain.ClickButton("OK");
						stage = 31;
					}
					else if (stage == 31 && ProgramDomain.ClickButton("OK"))
						stage = 4;
					else if (stage == 4 && DetailViewTests.DialogEnded && grid != null)
					{
						OpenSub1(grid);
						stage = 5;
					}
					else if (stage == 5 && dialog != null && ProgramDomain.AllControls(dialog).Any(i => i.Name == "DeliveryMethodActive"))
					{
						ProgramDomain.Record("popUpAfter", DetailViewTests.Editor(dialog, "DeliveryMethodActive").EditValue);
						ChooseEmail(dialog);
						stage = 50;
					}
					else if (stage == 50)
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
				Assert.Equal("", program.Recorded<string>("box"));
				Assert.Equal("PopUp, Email / PopUp", program.Recorded<string>("methods"));
				Assert.Equal(false, program.Recorded<object>("before"));
				Assert.Equal(false, program.Recorded<object>("popUpAfter"));
				Assert.Equal(true, program.Recorded<object>("after"));
			}
		}
	}
}
